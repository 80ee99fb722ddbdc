/*
 * Switches the Animator to a per-player override controller when the owning player changes.
 */
using UnityEngine;

public class CYEAnimatorForSpecificPlayer : MonoBehaviour
{
    Animator MyAnimator;
    CYE_PLAYER Player;

    public AnimatorOverrideController Player1Animator;
    public AnimatorOverrideController Player2Animator;
    public AnimatorOverrideController NeutralAnimator;

    void Awake()
    {
        MyAnimator = GetComponent<Animator>();
    }

    public void SetPlayer(CYE_PLAYER player)
    {
        // Player starts at the enum's zero value, so a first call with that value changes nothing.
        if (Player != player)
        {
            Player = player;
            // The new player is stored even without an Animator, so a later call with the same
            // player will not retry.
            if (!MyAnimator)
            {
                return;
            }

            switch (Player)
            {
                case CYE_PLAYER.PLAYER1:
                    MyAnimator.runtimeAnimatorController = Player1Animator;
                    break;
                case CYE_PLAYER.PLAYER2:
                    MyAnimator.runtimeAnimatorController = Player2Animator;
                    break;
                case CYE_PLAYER.NONE:
                case CYE_PLAYER.NEUTRAL:
                    MyAnimator.runtimeAnimatorController = NeutralAnimator;
                    break;
            }
        }
    }
}
