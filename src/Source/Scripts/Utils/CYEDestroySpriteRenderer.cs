/*
 * Strips the sprite renderer and sprite sorter from its object and then removes itself, either in
 * Awake or after DestroyAfterTime seconds.
 */
using UnityEngine;

public class CYEDestroySpriteRenderer : MonoBehaviour {

    public bool DestroyOnAwake = true;
    public float DestroyAfterTime = 0;
    float Timer = 0;

    SpriteRenderer MySpriteRenderer;
    CYESpriteSorter MySpriteSorter;

    void Awake () {
        MySpriteRenderer = GetComponent<SpriteRenderer>();
        MySpriteSorter = GetComponent<CYESpriteSorter>();
        if (DestroyOnAwake) 
            DoDestroy();
    }

    void DoDestroy ()
    {
        if (MySpriteRenderer)
            Destroy(MySpriteRenderer);
        if (MySpriteSorter)
            Destroy(MySpriteSorter);
        Destroy(this);
    }


    void Update () {
        // A DestroyAfterTime of zero or less turns off the timed removal, leaving DestroyOnAwake
        // as the only trigger.
        if (DestroyAfterTime > 0) {
            Timer += Time.deltaTime;
            if (Timer >= DestroyAfterTime)
                DoDestroy();
        }
    }


}
