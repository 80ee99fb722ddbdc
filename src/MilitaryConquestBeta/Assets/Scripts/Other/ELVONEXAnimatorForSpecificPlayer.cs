using UnityEngine;

public class ELVONEXAnimatorForSpecificPlayer : MonoBehaviour
{
    Animator MyAnimator;
    ELVONEX_PLAYER Player;

    public AnimatorOverrideController Player1Animator;
    public AnimatorOverrideController Player2Animator;
    public AnimatorOverrideController NeutralAnimator;

    void Awake()
    {
        MyAnimator = GetComponent<Animator>();
    }

    public void SetPlayer(ELVONEX_PLAYER player)
    {
        if (Player != player)
        {
            Player = player;
            if (!MyAnimator)
            {
                return;
            }

            switch (Player)
            {
                case ELVONEX_PLAYER.PLAYER1:
                    MyAnimator.runtimeAnimatorController = Player1Animator;
                    break;
                case ELVONEX_PLAYER.PLAYER2:
                    MyAnimator.runtimeAnimatorController = Player2Animator;
                    break;
                case ELVONEX_PLAYER.NONE:
                case ELVONEX_PLAYER.NEUTRAL:
                    MyAnimator.runtimeAnimatorController = NeutralAnimator;
                    break;
            }
        }
    }
}
