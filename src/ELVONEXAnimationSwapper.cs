/*
 * Sets an Animator's Player integer parameter from the owner of the tile under this object at
 * Awake, and again on later SetPlayer calls.
 */
using UnityEngine;

public class CYEAnimationSwapper : MonoBehaviour
{
    Animator MyAnimator;

    CYE_PLAYER Player = CYE_PLAYER.NONE;


    void Awake()
    {
        CYETileController thisTileController = CYEWorldController.Get().GetTileControllerAt(transform.position);
        if (thisTileController)
        {
            SetPlayer(thisTileController.Player);
        }

        // The Animator is fetched after SetPlayer, so that first UpdateVis finds none. The
        // UpdateVis below applies the value.
        MyAnimator = gameObject.GetComponent<Animator>();

        UpdateVis();
    }

    void KillMyself()
    {
        Destroy(gameObject);
    }

    public void UpdateVis()
    {
        if (MyAnimator)
        {
            MyAnimator.SetInteger("Player", (int)Player);
        }
    }

    public void SetPlayer(CYE_PLAYER Player)
    {
        this.Player = Player;
        UpdateVis();
    }
}
