/*
 * Drives show and hide transitions for an object. SetNewActivationState either plays the
 * OnActive/OnDeactive clip or sets an "IsVisible" trigger and bool. It also plays the matching
 * sound through CYEMainConfig and records the outcome in LastState; objects without an Animator
 * are simply activated or deactivated. Awake caches the Animator and hint component, and OnEnable
 * requests the visible state. Start, Update and SetNewActivationState each push one manual
 * animator step until WasFirstUpdateForAnimator is set. The static IsObjectActive and
 * SetObjectActive let callers treat any GameObject the same way, whether or not it carries this
 * component.
 */
using UnityEngine;
using UnityEngine.UI;


public class CYEActivationAnimation : MonoBehaviour
{
    /**
    There are some states of UI over which animations will be played
    States are: ON_ACTIVE, IDLE, ON_DEACTIVE
    **/    

    //Animation clip for ON_ACTIVE state
    public AnimationClip OnActiveAnimation;

    //Animation clip for ON_DEACTIVE state
    public AnimationClip OnDeactiveAnimation;

    //Animation clip for IDLE state
    public AnimationClip IdleAnimation;

    //You could play sounds on associated animation events.  
    //Sound name used when this UI's state changed from ON_DEACTIVE to ON_ACTIVE
    public string OnActiveSoundType = string.Empty;

    //Sound name used when this UI's state changed from ON_ACTIVE to ON_DEACTIVE
    public string OnDeactiveSoundType = string.Empty;

    //Set there an object which must be active before playing changing state sounds
    public GameObject RequiredActiveObjectToPlaySounds;

    //UI animator
    private Animator MyAnimator = null;

    private CYEHintBox HintHelper;

    /// <summary>
    /// When false, SetNewActivationState returns false at its first check and changes nothing.
    /// OnDestroy clears it, and so does SetNewActivationState when hints are disallowed on a
    /// hint-box object; only SetCanUpdate(true) sets it back.
    /// </summary>
    private bool CanUpdate = true;
    /// <summary>
    /// Set once the animator has received its first manual Update; Start, Update and
    /// SetNewActivationState check it so that step is not repeated every frame.
    /// </summary>
    private bool WasFirstUpdateForAnimator = false; //IMPORTANT: this is for optimization to achieve significantly better performance.

    //Last state for UI
    public ACTIVE_STATE LastState = ACTIVE_STATE.IDLE;

    /// <summary>
    /// SetNewActivationState only ever assigns ON_ACTIVE or ON_DEACTIVE; IDLE is the value before
    /// its first call.
    /// </summary>
    public enum ACTIVE_STATE
    {
        ON_ACTIVE,
        IDLE,
        ON_DEACTIVE,
    }

    /// <summary>
    /// Set at the end of the first OnEnable, so the SetVisibleState call made inside that first
    /// OnEnable does not take the first-step branch in SetNewActivationState.
    /// </summary>
    private bool WasFirstEnabled = false;

    // Use this for initialization
    void Awake()
    {
        MyAnimator = this.GetComponent<Animator>();
        // Looked up only here; when present, SetNewActivationState consults
        // CYEHintBox.CanShowHints before acting.
        HintHelper = this.GetComponent<CYEHintBox>();
    }

    // Use this for initialization
    void Start()
    {
        if (WasFirstUpdateForAnimator == false && MyAnimator)
        {
            //pre-first animation update
            MyAnimator.Update(0.016666668f);
            WasFirstUpdateForAnimator = true;
        }
    }

    void OnEnable()
    {
        if (!MyAnimator)
        {
            MyAnimator = this.GetComponent<Animator>();
        }

        // Every enable requests the visible state, so re-enabling the object goes through the show
        // animation and sound checks in SetNewActivationState.
        SetVisibleState();
        WasFirstEnabled = true;
    }

    public void SetCanUpdate(bool value)
    {
        CanUpdate = value;
    }

    void OnDestroy()
    {
        CanUpdate = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (WasFirstUpdateForAnimator == false && MyAnimator)
        {
            //pre-first animation update
            MyAnimator.Update(0.016666668f);
            WasFirstUpdateForAnimator = true;
        }
    }

    public void ForceHide()
    {
        // Bypasses animation, sound and LastState, so LastState may still read ON_ACTIVE
        // afterwards; IsObjectActive checks the active flag first and reports false.
        this.gameObject.SetActive(false);
    }

    public void ForceShow()
    {
        // Activating runs OnEnable, which calls SetVisibleState, so this still goes through the
        // show transition.
        this.gameObject.SetActive(true);
    }

    public void SetHideState()
    {
        SetNewActivationState(false);
    }

    public void SetVisibleState()
    {
        SetNewActivationState(true);
    }

    public void DisableAnimator()
    {
        if (MyAnimator)
        {
            // MyAnimator stays assigned, so SetNewActivationState keeps taking the animator branch
            // afterwards.
            MyAnimator.enabled = false;
        }
    }

    /// <summary>
    /// Returns true only when an Animator exists and is initialized and the transition was handed
    /// to it. Early exits, objects without an Animator and uninitialized animators give false.
    /// LastState is still updated on every call that passes the first three checks.
    /// </summary>
    public bool SetNewActivationState(bool new_is_active)
    {
        if (!CanUpdate)
        {
            return false;
        }

        if (!CYEMainConfig.Get())
        {
            return false;
        }

        if (!this.gameObject)
        {
            return false;
        }

        if (WasFirstEnabled && WasFirstUpdateForAnimator == false && MyAnimator && this.gameObject.GetActive() && MyAnimator.isActiveAndEnabled && MyAnimator.isInitialized)
        {
            //pre-first animation update
            MyAnimator.Update(0.016666668f);
            WasFirstUpdateForAnimator = true;
        }

        bool result = false;
        
        // On a hint-box object, disallowed hints clear CanUpdate: the sounds below are skipped,
        // the animator section still runs for this call, and every later call exits at the first
        // check.
        if (HintHelper)
        {
            if (!CYEHintBox.CanShowHints())
            {
                SetCanUpdate(false);
            }
        }

        //play sounds
        if (CanUpdate && (RequiredActiveObjectToPlaySounds == null || RequiredActiveObjectToPlaySounds.GetActive()))
        {
            // Sounds fire only on a change, so two SetVisibleState calls in a row play
            // OnActiveSoundType once, because the second sees LastState ON_ACTIVE. An empty name
            // disables that sound.
            if (new_is_active && LastState != ACTIVE_STATE.ON_ACTIVE && OnActiveSoundType != string.Empty)
            {
                CYEMainConfig.Get().PlaySound(OnActiveSoundType);
            }

            if (new_is_active == false && !(LastState == ACTIVE_STATE.ON_DEACTIVE) && OnDeactiveSoundType != string.Empty)
            {
                CYEMainConfig.Get().PlaySound(OnDeactiveSoundType);
            }
        }

        //set anim state
        if (MyAnimator)
        {
            if (new_is_active)
            {
                // SetActive(true) runs OnEnable, which re-enters SetNewActivationState(true)
                // before LastState is updated here. If the animator is initialized, that inner
                // call plays the clip and leaves LastState ON_ACTIVE, so the check below skips
                // Play in this outer call.
                if (this.gameObject.GetActive() == false)
                {
                    this.gameObject.SetActive(true);

                    if (MyAnimator.isInitialized)
                    {
                        MyAnimator.Update(0.016666668f);
                        WasFirstUpdateForAnimator = true;
                    }
                }

                if (MyAnimator.isInitialized)
                {
                    if (OnActiveAnimation)
                    {
                        if (LastState != ACTIVE_STATE.ON_ACTIVE)
                        {
                            // The clip's name is passed as an Animator state name, so the
                            // controller needs a state with exactly that name.
                            MyAnimator.Play(OnActiveAnimation.name);
                        }
                    }
                    else
                    {
                        // Without a clip, both a trigger and a bool named IsVisible are set, with
                        // the bool carrying the direction.
                        MyAnimator.SetTrigger("IsVisible");
                        MyAnimator.SetBool("IsVisible", true);
                    }

                    result = true;
                }
            }
            else
            {
                if (MyAnimator.isInitialized)
                {
                    if (OnDeactiveAnimation)
                    {
                        if (LastState != ACTIVE_STATE.ON_DEACTIVE)
                        {
                            MyAnimator.Play(OnDeactiveAnimation.name);
                        }
                    }
                    else
                    {
                        MyAnimator.SetTrigger("IsVisible");
                        MyAnimator.SetBool("IsVisible", false);
                    }

                    result = true;
                }
                else
                {
                    // An uninitialized animator cannot take the hide transition here, so the
                    // object is deactivated directly instead.
                    if (this.gameObject.GetActive())
                    {
                        this.gameObject.SetActive(false);
                    }
                }
            }
        }
        else //without animator
        {
            // Without an Animator the request maps straight onto the active flag; activating also
            // runs OnEnable and its nested SetVisibleState call, and result stays false.
            if (this.gameObject.GetActive() != new_is_active)
            {
                this.gameObject.SetActive(new_is_active);
            }
        }

        // Recorded even when the animator path did nothing, for example with an uninitialized
        // animator.
        if (new_is_active)
        {
            LastState = ACTIVE_STATE.ON_ACTIVE;
        }
        else
        {
            if (new_is_active == false)
            {
                LastState = ACTIVE_STATE.ON_DEACTIVE;
            }
        }

        return result;
    }

    /// <summary>
    /// An active object carrying this component counts only while LastState is ON_ACTIVE, so an
    /// object still playing its hide clip reads false. Objects without the component use their
    /// active flag alone.
    /// </summary>
    public static bool IsObjectActive(GameObject panel)
    {
        if (!panel)
        {
            return false;
        }

        if (panel.GetActive())
        {
            CYEActivationAnimation CYEAnim = panel.GetComponent<CYEActivationAnimation>();
            if (CYEAnim)
            {
                return CYEAnim.LastState == ACTIVE_STATE.ON_ACTIVE;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// With the component present, the request goes through SetNewActivationState so its animation
    /// and sound rules apply; otherwise the object is toggled, calling SetActive only when the flag
    /// differs.
    /// </summary>
    public static void SetObjectActive(GameObject panel, bool value)
    {
        if (!panel)
        {
            return;
        }

        CYEActivationAnimation CYEAnim = panel.GetComponent<CYEActivationAnimation>();
        if (value)
        {
            if (CYEAnim)
            {
                CYEAnim.SetNewActivationState(true);
            }
            else
            {
                if (panel.GetActive() == false)
                {
                    panel.SetActive(true);
                }
            }
        }
        else
        {
            if (CYEAnim)
            {
                CYEAnim.SetNewActivationState(false);
            }
            else
            {
                if (panel.GetActive())
                {
                    panel.SetActive(false);
                }
            }
        }
    }
}
