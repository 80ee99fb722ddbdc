/// <summary>
/// Input controller of a touch screen (no mouse): the fingers give the orders through the Touch input modes.
/// </summary>
public class CYETouchInputController : CYEInputController
{
	/// <summary>
	/// Fills one InputModes slot per CYEINPUTMODE, indexed by the enum value. NONE gets the plain
	/// base CYEInputMode rather than a touch variant.
	/// </summary>
	protected override void CreateInputModes()
	{
		InputModes[(int)CYEINPUTMODE.GAME] = new CYEInputModeGameTouch(CYEINPUTMODE.GAME, this);
		InputModes[(int)CYEINPUTMODE.SETUPPHASE] = new CYEInputModeSetupPhaseTouch(CYEINPUTMODE.SETUPPHASE, this);
		InputModes[(int)CYEINPUTMODE.ITEMS] = new CYEInputModeItemsTouch(CYEINPUTMODE.ITEMS, this);
		InputModes[(int)CYEINPUTMODE.MAIN_MENU] = new CYEInputModeMainManu(CYEINPUTMODE.MAIN_MENU, this);
		InputModes[(int)CYEINPUTMODE.NONE] = new CYEInputMode(CYEINPUTMODE.NONE, this);
	}
}
