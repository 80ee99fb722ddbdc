/*
 * Passes when the base condition passes and every enabled check finds something left to set up for
 * the setup-phase controller's current turn. Enabled checks read the controller's flags only once
 * the game panel is shown and the prepare splash is off with its timer run out.
 */
using UnityEngine;

public class CYEUIConditionSet : CYEConditionBase
{
    public bool CheckIsSomeItemToSetup;
    public bool CheckIsSomeSlotToSetup;

    public CYEUIConditionSet()
    {
    }

    public override void IniCondition()
    {
        base.IniCondition();
    }

    public override bool CheckCondition()
    {
        // Initialises on first use so the check works without a separate setup call.
        if (!WasIni)
        {
            IniCondition();
        }

        bool tmpRet = false;

        if (!base.CheckCondition())
        {
            return false;
        }

        // Starting from the negation makes a disabled check count as met, while an enabled check
        // fails unless the UI gate below lets its flag be read.
        bool tmpIsSomeItemToSetup = !CheckIsSomeItemToSetup;
        bool tmpIsSomeSlotToSetup = !CheckIsSomeSlotToSetup;

        if ((CYEIngameUI.Get())
            && (CYEMainSetupPhaseController.Get())
            && !CYEIngameUI.Get().IsPrepareSplashPanelActive()
            && !CYEIngameUI.Get().PrepareSplash.GetActive()
            && CYEIngameUI.Get().IsGamePanelActive()
            && CYEIngameUI.Get().PrepareSplashTimer <= 0)
        {
            if (CheckIsSomeItemToSetup)
            {
                // Item flags are kept per player, and any player other than PLAYER1 reads the
                // second player's flag.
                if (CYEMainSetupPhaseController.Get().CurrentPlayer == CYE_PLAYER.PLAYER1)
                {
                    tmpIsSomeItemToSetup = CYEMainSetupPhaseController.Get().IsSomeItemToSetupForPlayer1;
                }
                else
                {
                    tmpIsSomeItemToSetup = CYEMainSetupPhaseController.Get().IsSomeItemToSetupForPlayer2;
                }
            }
            if (CheckIsSomeSlotToSetup)
            {
                tmpIsSomeSlotToSetup = CYEMainSetupPhaseController.Get().IsSomeSlotToSetup;
            }
        }

        // For example, with the item check on, the slot check off and the current player's item
        // flag true, both locals are true and the result is true.
        if ((tmpIsSomeItemToSetup)
            && (tmpIsSomeSlotToSetup))
        {
            tmpRet = true;
        }

        return tmpRet;
    }
}
