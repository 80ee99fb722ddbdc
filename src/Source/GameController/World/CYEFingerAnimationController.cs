/*
 * Animates a hint finger that travels from one point to another and loops. The points come either
 * from the inspector-set PositionsList or, when DoForSmoothController is on, from squad-count
 * buttons of the world's first CYESquadSmoothCountController. LateUpdate picks and checks that
 * controller each frame, then calls Ini once to build the positions and reset timers. Each pass
 * waits, moves the finger and waits again, and Ini restarts the loop. Movement is smoothed in two
 * stages: Target eases toward the current point, NewPos chases Target, and the transform chases
 * NewPos. The sprite's colour is copied to ImageRender on every frame that passes the early
 * returns.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class CYEFingerAnimationController : MonoBehaviour
{
    /// <summary>
    /// When true, positions are rebuilt from the smoothing controller's buttons, and the finger is
    /// shown only while that controller is valid. When false, PositionsList is used as authored.
    /// </summary>
    public bool DoForSmoothController = false;
    /// <summary>
    /// Indexes into SmoothController.PredefinedListOfButtons for the start and destination points.
    /// Skipped buttons are counted too, and -1 matches none.
    /// </summary>
    public int StartSmoothControllerButtonID = -1;
    public int DestSmoothControllerButtonID = -1;
    /// <summary>
    /// Squad count the finger should point at. Ini looks for a button whose rounded-up count equals
    /// it, or otherwise for a spot between the nearest lower and higher counts.
    /// </summary>
    public int DestSmoothControllerCount = -1;
    private CYESquadSmoothCountController SmoothController = null;
    private Vector3 Target = Vector3.zero;
    private Vector3 NewPos = Vector3.zero;
    /// <summary>
    /// Fraction of the last segment's length within which the finger counts as arrived. With a
    /// 2-unit segment and 0.1, it must be within 0.2.
    /// </summary>
    public float MarginToFinish = 0.1f;

    /// <summary>
    /// When this list has entries, the controller is kept only while the last point of its path
    /// lies on one of these tiles, with x and y compared exactly.
    /// </summary>
    public List<CYETileController> DestTilesRequired = new List<CYETileController>();

    public SpriteRenderer FingerSpriteRender = null;
    public Image ImageRender = null;
    private Animator MyAnimator = null;

    /// <summary>
    /// Ini sets this to the number of positions, so CurrentAnimTime runs from 0 up to that count
    /// over one pass.
    /// </summary>
    private float AnimTime = 1;
    private Color DefaultFingerColor = Color.white;

    /// <summary>
    /// Elapsed time is divided by this, so larger values slow the animation. Zero or less skips the
    /// movement branch entirely.
    /// </summary>
    public float DrawSpeed = 1;
    public float WaitBeforeStartTime = 1;
    public float WaitAfterEndTime = 1;

    public List<Vector3> PositionsList = new List<Vector3>();
    private float CurrentAnimTime = 0.0f;
    private float WaitBeforeStartTimer = 0.0f;
    private float WaitAfterEndTimer = 0.0f;

    private int CurrentID = 0;
    private int PrevID = 0;

    void Awake()
    {
        if (FingerSpriteRender)
        {
            DefaultFingerColor = FingerSpriteRender.color;
            MyAnimator = FingerSpriteRender.GetComponent<Animator>();
        }
    }

    void Start()
    {
    }

    public void DrawDebug()
    {
        if (isActiveAndEnabled == false)
            return;
    }

    /// <summary>
    /// Cleared whenever a new smoothing controller is accepted, so Ini rebuilds the positions for
    /// it.
    /// </summary>
    bool WasFirstIni = false;

    void LateUpdate()
    {
        // Only the first entry of AllSquadSmoothCountControllers is considered. It is dropped
        // again until its WasIni is set, and accepting it clears WasFirstIni.
        if (DoForSmoothController && !SmoothController)
        {
            if (CYEWorldController.Get().AllSquadSmoothCountControllers.Count > 0)
                SmoothController = CYEWorldController.Get().AllSquadSmoothCountControllers[0];

            if (SmoothController)
            {
                if (!SmoothController.WasIni)
                    SmoothController = null;
                else
                    WasFirstIni = false;
            }
        }

        if (DoForSmoothController)
        {
            // The destination check runs only when DestTilesRequired has entries and the
            // controller has an Entry; otherwise the controller is kept as is. An empty path drops
            // the controller.
            if (SmoothController && DestTilesRequired.Count > 0 && SmoothController.Entry != null)
            {
                if (SmoothController.Entry.Path.Count <= 0)
                    SmoothController = null;
                else{
                    bool Enabled = false;
                    Vector3 PathNext = SmoothController.Entry.Path[SmoothController.Entry.Path.Count - 1];
                    foreach (CYETileController TileItr in DestTilesRequired)
                    {
                        if (TileItr.transform.position.x == PathNext.x && TileItr.transform.position.y == PathNext.y)
                        {
                            Enabled = true;

                            break;
                        }
                    }

                    if (!Enabled)
                        SmoothController = null;
                }
            }

            // The finger is shown only while a controller exists and TimeFromLastSmooth is still
            // below its DragTimeToStartSmooth.
            FingerSpriteRender.gameObject.SetActive(SmoothController != null && SmoothController.TimeFromLastSmooth < SmoothController.DragTimeToStartSmooth);
        }

        if (DoForSmoothController && !SmoothController)
            return;

        // Ini runs until it succeeds. While it returns false, the sprite is hidden and the frame
        // ends, so Ini is tried again next frame.
        if (!WasFirstIni)
        {
            if(!Ini()){
                FingerSpriteRender.gameObject.SetActive(false);
                return;
            }
            WasFirstIni = true;
        }

        if (PositionsList.Count > 1 && DrawSpeed > 0)
        {
            // Because AnimTime equals the count, this reduces to CurrentAnimTime + 1, clamped to
            // the last index. With two positions CurrentID is 1 from the start, so the finger
            // heads for the destination at once. With five positions and CurrentAnimTime 2.3, it
            // is 3.
            CurrentID = (int)Mathf.Clamp(CurrentAnimTime/AnimTime*(float)PositionsList.Count + 1.0f, 0, (float)(PositionsList.Count - 1));

            // Animation time does not advance until the start wait is over. The timer is capped at
            // WaitBeforeStartTime, so the movement test below, which needs it to be at least that
            // value, passes exactly.
            if (WaitBeforeStartTimer < WaitBeforeStartTime)
            {
                WaitBeforeStartTimer += Time.deltaTime;

                if (WaitBeforeStartTimer > WaitBeforeStartTime)
                    WaitBeforeStartTimer = WaitBeforeStartTime;
            }
            else{
                CurrentAnimTime += Time.deltaTime / DrawSpeed;
            }

            // Arrival means being at the last index and within MarginToFinish of the last segment.
            // Only then does the end wait run, and once CurrentAnimTime has reached AnimTime and
            // the wait is over, Ini restarts the loop.
            if (
                (
                    (CurrentID >= PositionsList.Count - 1) &&
                    (transform.position - PositionsList[PositionsList.Count - 1]).magnitude <= (PositionsList[PositionsList.Count - 2] - PositionsList[PositionsList.Count - 1]).magnitude * MarginToFinish)
                    || PositionsList.Count <= 0
                )
            {
                WaitAfterEndTimer += Time.deltaTime;

                if (CurrentAnimTime >= AnimTime || PositionsList.Count <= 0)
                {
                    if (WaitAfterEndTimer >= WaitAfterEndTime)
                    {
                        Ini();

                        return;
                    }
                }
            }

            // Until the end wait starts, alpha eases toward the default at rate 10 per second,
            // while RGB stays at the default.
            if (CurrentID <= PositionsList.Count - 1 && WaitAfterEndTimer <= 0)
            {
                FingerSpriteRender.color = new Color(DefaultFingerColor.r, DefaultFingerColor.g, DefaultFingerColor.b, Mathf.Lerp(FingerSpriteRender.color.a, DefaultFingerColor.a, Time.deltaTime * 10));
            }

            if (PositionsList.Count > 1)
            {
                // The finger moves only after the start wait, once some animation time has passed,
                // and during the first quarter of the end wait.
                if (
                    CurrentID >= 0 && CurrentAnimTime > 0 &&
                    WaitAfterEndTimer <= WaitAfterEndTime * 0.25f &&
                    WaitBeforeStartTimer >= WaitBeforeStartTime)
                {
                    // Target eases toward the current point. For the first two indices a second,
                    // stronger ease is added so the start is quicker.
                    Target = Vector3.Lerp(Target, PositionsList[CurrentID], Mathf.Clamp(4*Time.deltaTime/DrawSpeed, 0, 1));

                    if (CurrentID <= 1)
                        Target = Vector3.Lerp(Target, PositionsList[CurrentID], Mathf.Clamp(8*Time.deltaTime/DrawSpeed, 0, 1));

                    Vector3 CalcDirection = (Target - NewPos);

                    float CalcDelta = Time.deltaTime / (DrawSpeed * 1.05f);

                    // Near the start the step is scaled by CurrentAnimTime + 0.4, so it begins at
                    // 40% and grows with time.
                    if (CurrentID <= 1)
                        CalcDelta *= (CurrentAnimTime + 0.4f);

                    // When more than 0.2 from Target, NewPos moves at constant speed. Closer than
                    // that, it moves by 3 steps' worth of the remaining gap, slowing as it
                    // arrives.
                    if (CalcDirection.magnitude > 0.2f)
                        NewPos += CalcDirection.normalized * CalcDelta * 1.5f;
                    else
                        NewPos += CalcDirection*(Mathf.Pow(3.0f, 1.0f) * CalcDelta);

                    // If NewPos ends up farther from the finger than Target is, it is snapped to
                    // Target so it does not overshoot.
                    if ((transform.position - NewPos).magnitude > (transform.position - Target).magnitude)
                        NewPos = Target;

                    Debug.DrawLine(Target + new Vector3(-0.01f,0.01f,-2.5f), NewPos + new Vector3(-0.01f,0.01f,-2.5f), Color.yellow);

                    // The transform moves at constant speed only when it is more than 0.2 from
                    // NewPos and past index 1. Otherwise it lerps with factor 3 near the start and
                    // 6 later. With two positions CurrentID never passes 1, so it always lerps.
                    if ((NewPos - transform.position).magnitude > 0.2f && CurrentID > 1)
                        transform.position += (NewPos - transform.position).normalized * CalcDelta * 0.9f;
                    else
                    {
                        transform.position = Vector3.Lerp(transform.position, NewPos, Mathf.Clamp((CurrentID <= 1 ? Mathf.Pow(3.0f, 1.0f) : Mathf.Pow(6.0f, 1.0f))*Time.deltaTime, 0, 1));
                    }
                }
                else if (WaitAfterEndTimer >= WaitAfterEndTime * 0.75f && PositionsList[PositionsList.Count-1] != PositionsList[PositionsList.Count-2])
                {
                    // From three quarters of the end wait onward, alpha fades to zero. This is
                    // skipped when the last two positions coincide, as when Ini points at one
                    // exact-count button.
                    FingerSpriteRender.color = new Color(DefaultFingerColor.r, DefaultFingerColor.g, DefaultFingerColor.b, Mathf.Lerp(FingerSpriteRender.color.a, 0f, Time.deltaTime*10));
                }

                if (PrevID != CurrentID || CurrentID <= 1 || CurrentID == PositionsList.Count - 1)
                {
                    PrevID = CurrentID;
                }

                // At the last index the lift animation plays once 0.2 s of the end wait has
                // passed, or at once if there is no end wait. Index 0 plays the press animation.
                if (CurrentID >= PositionsList.Count - 1)
                {
                    if (WaitAfterEndTime <= 0 || WaitAfterEndTimer > 0.2f)
                    {
                        if (MyAnimator)
                            MyAnimator.Play("FingerDownToUp");
                    }
                }

                if (CurrentID == 0)
                {
                    if (MyAnimator)
                        MyAnimator.Play("FingerUpToDown");
                }
            }
        }
        else{
            // With fewer than two positions or a non-positive DrawSpeed, the finger stays still
            // and fades to opaque white.
            FingerSpriteRender.color = new Color(1, 1, 1, Mathf.Lerp(FingerSpriteRender.color.a, 1f, Time.deltaTime*10)); 
        }

        // ImageRender is dereferenced here, so it must be assigned.
        ImageRender.color = FingerSpriteRender.color;
    }

    /// <summary>
    /// In smoothing mode, rebuilds PositionsList from the buttons, then resets the timers and
    /// places the finger on the first position. Returns false when there are no positions, which
    /// LateUpdate treats as not ready.
    /// </summary>
    bool Ini()
    {
        if (DoForSmoothController && SmoothController)
        {
            PositionsList.Clear();

            // (666,666,666) marks a position not yet found. An end keeps this value if no usable
            // button supplied it.
            Vector3 StartPosCurrCoord = new Vector3(666, 666, 666);
            Vector3 DestPosCurrCoord = new Vector3(666, 666, 666);
            CYESquadCountButtonController ButtonLessCount = null;
            CYESquadCountButtonController ButtonGreatCount = null;
            CYESquadCountButtonController ButtonExactCount = null;

            int ItrButton = 0;
            // ItrButton counts every button, including those skipped as inactive or carrying
            // CYEGraphicIgnoreRaycast, so the button IDs index the full list.
            foreach (CYESquadCountButtonController ItrButtonItr in SmoothController.PredefinedListOfButtons)
            {
                if (ItrButtonItr.isActiveAndEnabled == false || ItrButtonItr.GetComponent<CYEGraphicIgnoreRaycast>() != null)
                {
                    ItrButton++;

                    continue;
                }

                if (StartSmoothControllerButtonID == ItrButton && StartPosCurrCoord == new Vector3(666, 666, 666))
                    StartPosCurrCoord = ItrButtonItr.transform.position;

                if (DestSmoothControllerButtonID == ItrButton)
                    DestPosCurrCoord = ItrButtonItr.transform.position;

                // Counts are rounded up before comparing, so 6.2 matches a destination of 7.
                float ButtonItrCurrCount = Mathf.CeilToInt(ItrButtonItr.SquadCountToSent);

                // The first exact match wins. Until one is found, the button at index 0 is left
                // out, and the closest counts below and above the destination are kept. With
                // counts 3, 6 and 9 and a destination of 7, Less is 6 and Great is 9.
                if (ButtonItrCurrCount == DestSmoothControllerCount)
                {
                    if (ButtonExactCount == null)
                        ButtonExactCount = ItrButtonItr;
                }
                else if (DestSmoothControllerCount > 0 && ItrButton != 0 && ButtonExactCount == null)
                {
                    if (ButtonItrCurrCount < DestSmoothControllerCount)
                    {
                        if (ButtonLessCount == null || ButtonItrCurrCount > ButtonLessCount.SquadCountToSent)
                            ButtonLessCount = ItrButtonItr;
                    }

                    if (ButtonItrCurrCount > DestSmoothControllerCount)
                    {
                        if (ButtonGreatCount == null || ButtonItrCurrCount < ButtonGreatCount.SquadCountToSent)
                            ButtonGreatCount = ItrButtonItr;
                    }
                }

                ItrButton++;
            }

            // An exact button makes start and destination the same spot, so the finger taps it
            // without travelling.
            if (ButtonExactCount)
            {
                StartPosCurrCoord = DestPosCurrCoord = ButtonExactCount.transform.position;
            }
            else if (DestSmoothControllerCount > 0 && ButtonLessCount && ButtonGreatCount)
            {
                // Without an exact button, the destination is the midpoint of the two neighbours,
                // pushed half as far again away from PivotPostition. A midpoint of (2,0) with the
                // pivot at the origin gives (3,0).
                DestPosCurrCoord = (ButtonLessCount.transform.position + ButtonGreatCount.transform.position) * 0.5f;

                DestPosCurrCoord = DestPosCurrCoord + 0.5f * (DestPosCurrCoord - SmoothController.PivotPostition);
            }

            // Both ends must be found for anything to be added. Otherwise the list stays empty and
            // Ini fails.
            if (StartPosCurrCoord != new Vector3(666, 666, 666) && DestPosCurrCoord != new Vector3(666, 666, 666))
            {
                PositionsList.Add(StartPosCurrCoord);
                PositionsList.Add(DestPosCurrCoord);
            }
        }

        if (PositionsList.Count <= 0)
            return false;

        // A pass covers AnimTime units of CurrentAnimTime, each lasting DrawSpeed seconds, so two
        // positions with DrawSpeed 1 give a two-second pass.
        AnimTime = (float)PositionsList.Count;

        if (PositionsList.Count > 1)
            NewPos = Target = PositionsList[0];

        CurrentAnimTime = 0.0f;
        CurrentID = 0;

        WaitBeforeStartTimer = 0.0f;
        WaitAfterEndTimer = 0.0f;

        if (CurrentID >= 0 && CurrentID < PositionsList.Count && PositionsList.Count > 0)
        {
            transform.position = PositionsList[CurrentID];
            NewPos = Target = PositionsList[CurrentID];
        }

        if (MyAnimator)
            MyAnimator.Play("FingerUpToDown");

        return true;
    }

    void OnDestroy()
    {
    }
}
