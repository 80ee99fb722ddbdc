using UnityEngine;

public class ELVONEXAnimationSwapper : MonoBehaviour
{
    Animator MyAnimator;

    ELVONEX_PLAYER Player = ELVONEX_PLAYER.NONE;


    void Awake()
    {
        ELVONEXTileController thisTileController = ELVONEXWorldController.Get().GetTileControllerAt(transform.position);
        if (thisTileController)
        {
            SetPlayer(thisTileController.Player);
        }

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

    public void SetPlayer(ELVONEX_PLAYER Player)
    {
        this.Player = Player;
        UpdateVis();
    }
}
