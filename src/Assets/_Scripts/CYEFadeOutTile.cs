/*
 * Fades a tile's sprite out over FadeOutTime seconds once DoFadeOut is set and then destroys the
 * object; while fading, it also activates the tile's story battle object unless that object
 * carries a village or bonus battle controller.
 */
using UnityEngine;

public class CYEFadeOutTile : MonoBehaviour 
{
    [HideInInspector]
    public CYETileController MyTile;
    public float FadeOutTime = 1;
    public bool DoFadeOut = false;
    float FadeOutCounter = 0;

    SpriteRenderer MySpriteRenderer;

    Color MyDefaultColor;
    // Use this for initialization
    void Awake()
    {
        MySpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (MySpriteRenderer)
        {
            MyDefaultColor = MySpriteRenderer.color;
        }
    }

	void Start () 
	{
	
	}

    void Update()
    {
        if (DoFadeOut)
        {
            if (MyTile && MyTile.StoryBattleOnTile && !MyTile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>()
             && !MyTile.StoryBattleOnTile.GetComponent<CYEStoryMapBonusBattleController>())
             {
                MyTile.StoryBattleOnTile.gameObject.SetActive(true);
             }

            // Each frame adds at most 1/30 s, so a long frame cannot skip most of the fade; with
            // FadeOutTime 1 the fade takes at least 30 frames.
            FadeOutCounter += Mathf.Clamp(Time.deltaTime, 0, 1.0f / 30.0f);

            SetAlpha(1 - Mathf.Clamp(FadeOutCounter / FadeOutTime, 0, 1));

            if (FadeOutCounter > FadeOutTime)
            {
                Destroy(gameObject);
            }
        }
    }

    void SetAlpha(float alpha)
    {
        if (MySpriteRenderer)
        {
            // Only the alpha of the cached original colour changes, and GetOpacity reads it back
            // from here.
            MyDefaultColor.a = alpha;
            MySpriteRenderer.color = MyDefaultColor;
        }
    }

    public float GetOpacity()
    {
        return MyDefaultColor.a;
    }

    public void SetOpacity(float alpha)
    {
        // Sets the counter to match the given alpha so a running fade continues from there:
        // FadeOutTime 1 and alpha 0.25 give a counter of 0.75.
        FadeOutCounter = FadeOutTime * (1 - alpha);

        SetAlpha(alpha);
    }
}
