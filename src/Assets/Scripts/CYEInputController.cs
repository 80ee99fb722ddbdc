/*
 * Owns one input-mode object per CYEINPUTMODE value and forwards Update and LateUpdate to
 * whichever is current, with MAX meaning none. Awake builds the modes through the overridable
 * CreateInputModes and then calls AfterInit on each. Start picks an initial mode from whether a
 * world controller or a main menu exists. EnterMode runs OnExit on the old mode before OnEnter on
 * the new one, and ChangePlayer tells every mode that the owning player changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CYEUtils;
using UnityEngine.EventSystems;

public class CYEInputController : MonoBehaviour
{
    protected CYE_PLAYER Player;

    public EventSystem GlobalEventSystem;

    /// <summary>
    /// Five slots indexed by the mode's integer value; every slot must be filled, because Awake and
    /// ChangePlayer call into each element.
    /// </summary>
    protected CYEInputMode[] InputModes = new CYEInputMode[5];
    protected CYEINPUTMODE CurrentMode = CYEINPUTMODE.MAX;

    protected void Awake()
    {
        CreateInputModes();

        foreach (CYEInputMode mode in InputModes)
            mode.AfterInit();
    }

    void OnEnable()
    {
        if (CYEWorldController.Get())
            CYEWorldController.Get().AllInputControllers.Add(this);
    }

    void OnDisable()
    {
        if (CYEWorldController.Get())
            CYEWorldController.Get().AllInputControllers.Remove(this);
    }

    protected void Start()
    {
        GlobalEventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();

        // An initial mode is chosen only if no mode was entered before Start.
        if (CurrentMode == CYEINPUTMODE.MAX)
        {
            if (CYEWorldController.Get())
                EnterMode(CYEINPUTMODE.GAME);
            else if (CYEMainMenuUI.Get())
                EnterMode(CYEINPUTMODE.MAIN_MENU);
            else
                EnterMode(CYEINPUTMODE.NONE);
        }
    }

    public virtual void Init()
    {

    }

    public virtual void AfterInit()
    {

    }

    protected void Update()
    {
        if (CurrentMode != CYEINPUTMODE.MAX)
            InputModes[(int)CurrentMode].Update();
    }

    protected void LateUpdate()
    {
        if (CurrentMode != CYEINPUTMODE.MAX)
            InputModes[(int)CurrentMode].LateUpdate();
    }

    public void Init(CYE_PLAYER player)
    {
        ChangePlayer(player);
    }

    public virtual void ChangePlayer(CYE_PLAYER newPlayer)
    {
        Player = newPlayer;
        
        foreach (CYEInputMode mode in InputModes)
        {
            mode.UpdatePlayer();
        }
    }

    public void EnterMode(CYEINPUTMODE newMode)
    {
        // Re-entering the current mode is a no-op, so its OnExit and OnEnter are not rerun.
        if (newMode == CurrentMode)
            return;

        if (CurrentMode != CYEINPUTMODE.MAX)
            InputModes[(int)CurrentMode].OnExit();

        CurrentMode = newMode;

        if (CurrentMode != CYEINPUTMODE.MAX)
            InputModes[(int)CurrentMode].OnEnter();

        Debug.Log("EnterMode " + newMode);
    }

    public static void EnterModeForAllByPlayer(CYEINPUTMODE mode, CYE_PLAYER for_player)
    {
        // Only controllers on the world controller's own GameObject are visited, not
        // AllInputControllers; passing CYE_PLAYER.MAX skips the player filter and switches them
        // all.
        CYEInputController[] InputControllers = CYEWorldController.Get().GetComponents<CYEInputController>();
        if (InputControllers != null)
        {
            for (int i = 0; i < InputControllers.Length; ++i)
            {
                if (for_player != CYE_PLAYER.MAX)
                {
                    if (InputControllers[i].Player != for_player)
                        continue;
                }

                InputControllers[i].EnterMode(mode);
            }
        }
    }

    public CYEINPUTMODE GetCurrentMode()
    {
        return CurrentMode;
    }

    public CYEInputMode GetInputMode(CYEINPUTMODE input_mode)
    {
        return InputModes[(int)input_mode];
    }

    /// <summary>
    /// An override must fill all five slots, or the foreach in Awake throws on the empty one.
    /// </summary>
    protected virtual void CreateInputModes()
    {
        InputModes[(int)CYEINPUTMODE.GAME] = new CYEInputModeGame(CYEINPUTMODE.GAME, this);
        InputModes[(int)CYEINPUTMODE.SETUPPHASE] = new CYEInputModeSetupPhase(CYEINPUTMODE.SETUPPHASE, this);
        InputModes[(int)CYEINPUTMODE.ITEMS] = new CYEInputModeItems(CYEINPUTMODE.ITEMS, this);
        InputModes[(int)CYEINPUTMODE.MAIN_MENU] = new CYEInputModeMainManu(CYEINPUTMODE.MAIN_MENU, this);
        InputModes[(int)CYEINPUTMODE.NONE] = new CYEInputMode(CYEINPUTMODE.NONE, this);
    }

    public CYE_PLAYER OwningPlayer
    {
        get { return Player; }
    }
}
