/*
 * Moves an object along a randomized arc from its start point toward a randomly picked
 * destination. When the flight ends it can roll, bounce or pin itself to a nearby object. When its
 * lifetime runs out it destroys either the whole object or only this component. Ini chooses the
 * destination, start velocity, lifetime and damping once, on whichever of Update or LateUpdate
 * runs first. Update then counts the lifetime down, while LateUpdate advances position
 * (CalculateNewPosition) and rotation (CalculateNewRotation) before adjusting sorting depth,
 * fades, the tile lookup and the shadow. IsStopped latches through SetIsStopped and switches
 * movement from the flight branch to the after-stop branch.
 */
using UnityEngine;

public class CYEParabolicMove : MonoBehaviour
{
    public bool DoUpdateSorter = true;
    public bool DoUpdateSpriteRenderer = true;
    public bool SetSorterToGroundAfterStop = false;
    /// <summary>
    /// Normalized flight progress, recomputed each LateUpdate: 1 at launch, falling to 0 when
    /// TimeOfLife reaches StopBeforeEndTimeOfLife.
    /// </summary>
    [HideInInspector]
    public float DeltaTime = 1.0f;
    public float DestinationPlaceWeight = 1;
    [HideInInspector]
    public GameObject MirrorObject;
    private CYETileController MyTileUnder;
    public bool CalculateVelocity = true;
    /// <summary>
    /// Point on the straight line from StartPos along FlyVector, taken at the pivot's x; while
    /// flying, the tile under the object is looked up here.
    /// </summary>
    [HideInInspector]
    public Vector2 CastedPos;
    [HideInInspector]
    public Vector2 PrevMirrorPos;
    [HideInInspector]
    public float CastedVectorAngle;
    public SpriteRenderer SpriteRend;
    public CYESpriteSorter Sorter;
    private bool WasIni = false;
    [HideInInspector]
    public Vector2 StartPos;
    [HideInInspector]
    public Vector2 CurrentPos;
    private Vector2 PrevPos;
    public float MinVelocityDownSpeed = 1;
    public float MaxVelocityDownSpeed = 1;
    private float VelocityDownSpeed = 1;
    public Vector3 ArrowHeadPivot = new Vector3(0, 0, 0);
    /// <summary>
    /// Pivot object created in Awake when the after-stop shake is nonzero. On stop the hierarchy is
    /// inverted so that rotating this pivot swings the sprite around ArrowHeadPivot.
    /// </summary>
    [HideInInspector]
    public GameObject ArrowObject;
    [HideInInspector]
    public bool HaveArrowObject = false;
    /// <summary>
    /// Downward acceleration, always applied as (Gravity + Mass); with the defaults that sum is -7.
    /// </summary>
    private float Gravity = -8;
    public float Mass = 1;
    public float Speed = 1;
    public Vector2 StartOffsetPosition;
    public Vector2 MinDestinationPlace;
    public Vector2 MaxDestinationPlace;
    public bool DestinationPlaceInLocal;
    [HideInInspector]
    public Vector2 DestinationPlace;
    public float MinTimeOfLife = 1;
    public float MaxTimeOfLife = 1;
    [HideInInspector]
    public float StartTimeOfLife = 1;
    [HideInInspector]
    public float TimeOfLife = 1;
    public bool DestroyObjectAfterEndOfLife = true;
    /// <summary>
    /// Flight ends once the remaining TimeOfLife falls to this value; the rest of the life is spent
    /// stopped.
    /// </summary>
    public float StopBeforeEndTimeOfLife = 0.15f;
    public float FadeOutBeforeEndTimeOfLife = 0.15f;
    public float FadeInTime = 0;
    private float FadeInCounter;
    public Vector2 MinStartVelocity;
    public Vector2 MaxStartVelocity;
    private Vector2 CurrentVelocity;
    public float RandomSpeedSpread = 0;
    [HideInInspector]
    public Vector2 FlyVector;
    [HideInInspector]
    public float Angle;
    private float LastAngle;
    public float AnglePhase;
    public bool RotateByParabola = true;
    public bool RescaleWhenRotateByParabola = true;
    public float MinAngleAnimation = 0;
    public float MaxAngleAnimation = 0;
    public Animator EnableAnimatorAfterStop;
    public bool RollAfterStop = false;
    public bool BounceAfterStop = false;
    private float StartBounceHeight = -1;
    private float BounceOffset = 0;
    private float PrevBounceOffset = 0;
    public float MinAngleShakeAfterStop = 0;
    public float MaxAngleShakeAfterStop = 0;
    private float AngleShakeAfterStop = 0;
    private Vector2 RollStartVelocity;
    private float AngleAnimation = 0;
    private float FinalAngle = 0;
    private PixelRotation PixRot;
    [HideInInspector]
    public float DefaultSpriteSorterAddZ;
    [HideInInspector]
    public float DefaultBeginSpriteSorterAddZ;
    private float PrevRot;
    private float PrevRotTime;
    [HideInInspector]
    public bool IsStopped;
    [HideInInspector]
    public GameObject PotentialParent;
    private bool OverwriteColorFromPotentialParentSprite;
    private Color PotentialParentSpriteColor = Color.white;
    [HideInInspector]
    public SpriteRenderer PotentialParentSprite;
    private bool WasPotentialParent = false;
    private Vector3 PotentialParentOffset = Vector3.zero;
    public GameObject ShadowObject;
    private Vector3 ShadowObjectOffset = Vector3.zero;
    private bool IsFirstLateUpdate = true;

    void Awake()
    {
        // OnDestroy removes this entry again.
        CYEWorldController.Get().AllParabolicMoves.Add(this);

        PixRot = GetComponent<PixelRotation>();
        // A disabled PixelRotation is treated as absent, so rotation falls back to
        // transform.rotation.
        if (PixRot && !PixRot.enabled)
        {
            PixRot = null;
        }

        if (DoUpdateSorter)
        {
            if (!Sorter)
            {
                Sorter = GetComponent<CYESpriteSorter>();
            }

            if (!Sorter)
            {
                Sorter = GetComponentInChildren<CYESpriteSorter>();
            }

            if (Sorter)
            {
                // Keeps the sorter's original offset; LateUpdate layers flight-dependent offsets
                // on top of it.
                DefaultSpriteSorterAddZ = Sorter.AddZToSorting;
            }
        }

        // The shake angle is chosen once. A nonzero value is what requires the pivot object
        // created below.
        AngleShakeAfterStop = Random.Range(MinAngleShakeAfterStop, MaxAngleShakeAfterStop);

        if (AngleShakeAfterStop != 0 && !ArrowObject)
        {
            ArrowObject = new GameObject("ArrowHead");
            // The pivot starts as a child, so it follows the flight until the stop inverts the
            // parenting.
            ArrowObject.transform.position = transform.position + ArrowHeadPivot;
            ArrowObject.transform.parent = transform;

            HaveArrowObject = true;
        }

        if (DoUpdateSpriteRenderer)
        {
            if (!SpriteRend)
            {
                SpriteRend = GetComponent<SpriteRenderer>();
            }

            if (!SpriteRend)
            {
                SpriteRend = GetComponentInChildren<SpriteRenderer>();
            }

            if (SpriteRend && ArrowObject)
            {
                // Hidden while a pivot exists. LateUpdate shows it again once DeltaTime drops
                // below 1 minus four capped frame steps, e.g. below about 0.867 at 30 fps.
                SpriteRend.enabled = false;
            }
        }

        if (RandomSpeedSpread > 0)
        {
            // The floor of 0.01 keeps the lifetime counting down even when a negative spread would
            // cancel the speed.
            Speed += Random.RandomRange(-RandomSpeedSpread, RandomSpeedSpread);
            if (Speed < 0.01f)
            {
                Speed = 0.01f;
            }
        }

        if (ShadowObject)
        {
            // World-space offset, re-applied later relative to the object's position flattened to
            // z = 0.
            ShadowObjectOffset = ShadowObject.transform.position - transform.position;
        }
    }

    void OnDestroy()
    {
        if (CYEWorldController.Get())
        {
            // Latching the stop here still lets the sorter snap to ground before the entry leaves
            // the world list. The animator is re-enabled because Ini switched it off.
            SetIsStopped();

            CYEWorldController.Get().AllParabolicMoves.Remove(this);

            if (EnableAnimatorAfterStop != null && !EnableAnimatorAfterStop.enabled)
            {
                EnableAnimatorAfterStop.enabled = true;
            }
        }

        if (ShadowObject)
        {
            ShadowObject.transform.position = new Vector3(transform.position.x, transform.position.y, 0) + ShadowObjectOffset;
        }

        if (ArrowObject && ArrowObject.gameObject)
        {
            Destroy(ArrowObject.gameObject);
            HaveArrowObject = false;
        }
    }
    public void Ini()
    {
        // StartPos is the world position plus StartOffsetPosition, and CurrentPos and PrevPos both
        // begin there.
        StartPos = transform.position;
        StartPos += StartOffsetPosition;
        PrevPos = CurrentPos = StartPos;

        DestinationPlace.x = Random.Range(MinDestinationPlace.x, MaxDestinationPlace.x);
        DestinationPlace.y = Random.Range(MinDestinationPlace.y, MaxDestinationPlace.y);
        // A local destination is relative to the object, with y shifted by the local sprite offset
        // of the tile found under it.
        if (DestinationPlaceInLocal)
        {
            DestinationPlace.x += transform.position.x;
            DestinationPlace.y += transform.position.y;

            MyTileUnder = CYEWorldController.Get().GetTileControllerAt(new Vector3(DestinationPlace.x, DestinationPlace.y, 0));
            if (MyTileUnder && MyTileUnder.TileSpriteRender)
            {
                DestinationPlace.y += MyTileUnder.SpriteLocalPosition.y;
            }
        }

        Vector2 currentVelocity = Vector2.zero;
        currentVelocity.x = Random.Range(MinStartVelocity.x, MaxStartVelocity.x);
        currentVelocity.y = Random.Range(MinStartVelocity.y, MaxStartVelocity.y);

        // Damping rate used for both CurrentVelocity and RollStartVelocity.
        VelocityDownSpeed = Random.Range(MinVelocityDownSpeed, MaxVelocityDownSpeed);

        StartTimeOfLife = TimeOfLife = Random.Range(MinTimeOfLife, MaxTimeOfLife);

        Vector2 distanceVector = (DestinationPlace - StartPos);
        float distance = distanceVector.magnitude;
        if (distance < 1.1f) distance = 1.1f;

        StartTimeOfLife = TimeOfLife *= Mathf.Clamp((0.7f + 0.3f * distance), 0, 1);
        VelocityDownSpeed /= Mathf.Clamp((0.7f + 0.3f * distance), 0, 1);
        Gravity *= Mathf.Clamp((0.5f + 0.5f * distance), 0, 1);
        Mass *= Mathf.Clamp((0.5f + 0.5f * distance), 0, 1);

        // Aims the launch: the random velocity gets the full displacement to the destination, and
        // y gets back (Gravity + Mass) * VelocityDownSpeed * 1.04. With -7 and 1 that adds 7.28.
        // PrevPos is put half a velocity behind the start so the first angle follows the launch
        // direction.
        if (CalculateVelocity)
        {
            currentVelocity.x = currentVelocity.x + (DestinationPlace.x - StartPos.x);
            currentVelocity.y = currentVelocity.y + (DestinationPlace.y - StartPos.y);

            currentVelocity.y -= (Gravity + Mass) * (VelocityDownSpeed * 1.04f);

            PrevPos = StartPos - currentVelocity * 0.5f;
        }
        else
        {
            PrevPos = -currentVelocity;
        }

        // LastAngle is seeded with the same value.
        LastAngle = Angle = CalculateAngle();

        CurrentVelocity = currentVelocity;
        AngleAnimation = Random.Range(MinAngleAnimation, MaxAngleAnimation);

        // A time of 1 gives K = 1 for any Speed of at least 0.125, so the first call snaps Angle
        // and places the transform instead of blending.
        CalculateNewRotation(1.0f);

        // The animator stays off during flight; the stopped branch of CalculateNewPosition turns
        // it back on.
        if (EnableAnimatorAfterStop != null && EnableAnimatorAfterStop.enabled)
        {
            EnableAnimatorAfterStop.enabled = false;
        }

        // Guarantees that Ini runs a single time, whichever frame callback arrives first.
        WasIni = true;
    }

    private float CalculateAngle()
    {
        // Measures the angle between up and the reverse of this frame's displacement, mirrored for
        // leftward motion. Moving down-right gives 45, and moving down-left gives 180 - 45 = 135.
        // AnglePhase is added before the mirror, so its sign flips for leftward flight.
        Vector2 FlyVectorLocal = (CurrentPos - PrevPos);
        float angle = Vector2.Angle(new Vector2(0, 1), -FlyVectorLocal);
        angle += AnglePhase;
        if (FlyVectorLocal.x < 0)
        {
            angle = 180 - angle;
        }

        return angle;
    }

    private void CalculateNewRotation(float time)
    {
        // Blend weight for this step: at 30 fps with Speed 1 it is 1/30 * 8 ≈ 0.267.
        float K = Mathf.Clamp(time * Speed * 8, 0, 1);

        PrevRotTime += Mathf.Min(Time.deltaTime, 1 / 30.0f);
        if (PrevRotTime > 0.5f / 30.0f)
        {
            PrevRot = gameObject.transform.rotation.eulerAngles.z;
            PrevRotTime -= 0.5f / 30.0f;
        }

        // Nothing is repositioned or rotated in a frame where the position did not change.
        if (PrevPos != CurrentPos)
        {
            // Angle eases toward the current travel direction and freezes once stopped or in the
            // final phase.
            if (!IsStopped && RotateByParabola && TimeOfLife > StopBeforeEndTimeOfLife)
            {
                float newAngle = CalculateAngle();
                Angle = Angle * (1 - K) + newAngle * K;
                LastAngle = Angle;
            }

            if (!IsStopped)
            {
                // FinalAngle accumulates the free spin on top of the travel angle.
                FinalAngle += AngleAnimation * K;
            }

            // BounceOffset lifts the drawn position without changing CurrentPos; the two-argument
            // Vector3 sets z to 0.
            gameObject.transform.position = new Vector3(CurrentPos.x, CurrentPos.y + BounceOffset);
            if (RotateByParabola)
            {
                if (PixRot)
                {
                    PixRot.Angle = Mathf.RoundToInt(FinalAngle + Angle);
                }
                else
                {
                    gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, FinalAngle + Angle));
                }
            }
            else if (AngleAnimation != 0)
            {
                gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, FinalAngle + Angle));
            }

            // The spin decays toward zero at rate 3 once stopped or snapped to ground, and at rate
            // 0.5 during flight.
            if (IsStopped || (Sorter && Sorter.SnapToGround))
            {
                AngleAnimation = Mathf.Lerp(AngleAnimation, 0, Time.deltaTime * 3);
            }
            else
            {
                AngleAnimation = Mathf.Lerp(AngleAnimation, 0, Time.deltaTime * 0.5f);
            }
        }

        if (!RollAfterStop && HaveArrowObject && AngleShakeAfterStop != 0)
        {
            if (IsStopped || (TimeOfLife <= StopBeforeEndTimeOfLife))
            {
                // Runs on the first stopped frame only: the pivot becomes a root and this object
                // its child.
                if (ArrowObject.transform.parent == transform)
                {
                    ArrowObject.transform.parent = null;
                    transform.parent = ArrowObject.transform;
                    

                    if (PotentialParent)
                    {
                        // The offset ignores z. The object pins to PotentialParent only if the
                        // pivot lies within 0.11 of it; otherwise the candidate is dropped.
                        PotentialParentOffset = ArrowObject.transform.position - PotentialParent.transform.position;
                        PotentialParentOffset.z = 0;
                        if (PotentialParentOffset.magnitude > 0.11f)
                        {
                            PotentialParent = null;
                        }

                        if (PotentialParent)
                        {
                            ArrowObject.transform.parent = PotentialParent.transform;
                            WasPotentialParent = true;
                        }
                    }
                }

                ArrowObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, FinalAngle + Angle + AngleShakeAfterStop));
                // The shake flips sign and shrinks by (1 - K) each frame: 10, then -7.33, then
                // 5.37 at K ≈ 0.267.
                AngleShakeAfterStop = -AngleShakeAfterStop * (1 - K);
            }
        }

        // Narrows x scale during flight. n is 1 for a purely vertical launch and 0 for a purely
        // horizontal one, and b follows the current rotation. A vertical launch at rotation 0
        // therefore gets x scale 1 - |1 * 1| = 0.
        if (!IsStopped && TimeOfLife > StopBeforeEndTimeOfLife && RotateByParabola && RescaleWhenRotateByParabola)
        {
            float n = Mathf.Cos((DestinationPlace - StartPos).normalized.x * Mathf.PI / 2);
            float b = Mathf.Cos(Mathf.Deg2Rad * (gameObject.transform.rotation.eulerAngles.z));
            gameObject.transform.localScale = new Vector3(1 - Mathf.Abs(b * n), 1, 1);
        }
        else
        {
            // After a stop the scale is left as it was.
            if (!IsStopped)
            {
                gameObject.transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }

    public void Update()
    {
        if (!WasIni)
        {
            Ini();
        }

        // Each step is capped at 1/30 s so a long frame cannot jump the arc; a zero step, as when
        // paused, skips the lifetime update.
        float deltatime = Mathf.Min(Time.deltaTime, 1 / 30.0f);
        if (deltatime <= 0) return;

        // Lifetime runs at Speed times the capped step: Speed 2 at 60 fps removes about 0.033 per
        // frame.
        TimeOfLife -= Mathf.Min(Time.deltaTime, 1 / 30.0f) * Speed;
        if (TimeOfLife <= 0)
        {
            if (DestroyObjectAfterEndOfLife)
            {
                Destroy(gameObject);
            }
            else
            {
                Destroy(this);
            }
        }
        else if (!DestroyObjectAfterEndOfLife && !RollAfterStop && !BounceAfterStop && TimeOfLife < StopBeforeEndTimeOfLife)
        {
            // Without rolling or bouncing, and when the object is kept, the component removes
            // itself as soon as the final phase begins, leaving the object where it landed.
            Destroy(this);
        }
    }

    public void LateUpdate()
    {
        if (!WasIni)
        {
            Ini();
        }

        // A zero time scale skips everything except initialization.
        if (Time.timeScale <= 0) return;

        if (SpriteRend && DeltaTime < 1.0f - Mathf.Min(Time.deltaTime, 1 / 30.0f) * 4.0f)
        {
            SpriteRend.enabled = true;
        }

        if (!IsStopped && Sorter)
        {
            // Close to landing (DeltaTime at most 0.05, or below 0.1 with no vertical change since
            // the last frame), the sorter snaps to ground.
            if (DeltaTime <= 0.05f || (DeltaTime < 0.1f && PrevPos.y == CurrentPos.y))
            {
                if (!Sorter.SnapToGround)
                {
                    SorterToGround();
                }
            }
        }

        // For example, StartTimeOfLife 1, stop 0.15 and TimeOfLife 0.575 give 0.425 / 0.85 = 0.5.
        DeltaTime = Mathf.Clamp((TimeOfLife - StopBeforeEndTimeOfLife) / (StartTimeOfLife - StopBeforeEndTimeOfLife), 0, 1);

        // Position must come first, because rotation compares PrevPos with CurrentPos and writes
        // the transform from CurrentPos.
        CalculateNewPosition(Mathf.Min(Time.deltaTime, 1 / 30.0f));

        CalculateNewRotation(Mathf.Min(Time.deltaTime, 1 / 30.0f));

        if (Sorter)
        {
            if (!IsStopped && !Sorter.SnapToGround)
            {
                if (!IsStopped && TimeOfLife > StopBeforeEndTimeOfLife)
                {
                    // The sorting offset dips mid-flight. In the first half the dip is the
                    // distance from the start times (1 - DeltaTime) * 2, and in the second half
                    // the distance to the destination times DeltaTime * 2, so it is 0 at both
                    // ends. For example, DeltaTime 0.75 at 2 units from the start gives a dip of
                    // 1.
                    float sub = 0.0f;
                    if (DeltaTime > 0.5f)
                    {
                        sub = (CurrentPos - StartPos).magnitude * (1 - DeltaTime) * 2;
                    }
                    else
                    {
                        sub = (CurrentPos - DestinationPlace).magnitude * DeltaTime * 2;
                    }
                    Sorter.AddZToSorting = DefaultBeginSpriteSorterAddZ * DeltaTime + DefaultSpriteSorterAddZ - sub;
                }
                else
                {
                    Sorter.AddZToSorting = DefaultBeginSpriteSorterAddZ * DeltaTime + DefaultSpriteSorterAddZ;
                }
            }
        }

        // Updated only after movement and rotation, so next frame's displacement spans exactly one
        // frame.
        PrevPos = CurrentPos;

        // Fade-in takes precedence over fade-out.
        if (SpriteRend && FadeInTime > 0 && FadeInCounter < FadeInTime)
        {
            FadeInCounter += Time.deltaTime;
            float alpha = FadeInCounter / FadeInTime;
            SpriteRend.color = new Color(SpriteRend.color.r, SpriteRend.color.g, SpriteRend.color.b, alpha);
        }
        else if (TimeOfLife < FadeOutBeforeEndTimeOfLife && SpriteRend && FadeOutBeforeEndTimeOfLife > 0)
        {
            // Alpha follows the remaining life: 0.075 left of a 0.15 fade gives 0.5.
            float alpha = TimeOfLife / FadeOutBeforeEndTimeOfLife;
            if (OverwriteColorFromPotentialParentSprite)
            {
                // Once attached, the sprite takes the parent sprite's color scaled by the fade.
                SpriteRend.color = new Color(PotentialParentSpriteColor.r, PotentialParentSpriteColor.g, PotentialParentSpriteColor.b, alpha * PotentialParentSpriteColor.a);
            }
            else
            {
                SpriteRend.color = new Color(SpriteRend.color.r, SpriteRend.color.g, SpriteRend.color.b, alpha);
            }
        }
        else if (IsStopped && SpriteRend)
        {
            if (OverwriteColorFromPotentialParentSprite)
            {
                SpriteRend.color = PotentialParentSpriteColor;
            }
            else
            {
                SpriteRend.color = new Color(SpriteRend.color.r, SpriteRend.color.g, SpriteRend.color.b, 1);
            }
        }

        Vector2 cilCurrentPos = CurrentPos;

        if (!IsStopped)
        {
            // Ground estimate: it starts 0.4 below the destination (t = 0 at launch) and moves
            // toward the current or pivot position with weight (1 - DeltaTime)^3, e.g. 0.125 at
            // half progress.
            cilCurrentPos = Vector2.Lerp(DestinationPlace + new Vector2(0, -0.4f), CurrentPos, Mathf.Pow(1 - DeltaTime, 3));
            if (HaveArrowObject)
            {
                cilCurrentPos = Vector2.Lerp(DestinationPlace + new Vector2(0, -0.4f), ArrowObject.transform.position, Mathf.Pow(1 - DeltaTime, 3));
            }

            FlyVector = cilCurrentPos - StartPos;
            if (FlyVector.x != 0 && ArrowObject)
            {
                // Slope of FlyVector. With FlyVector (2, -1) and the pivot 1 unit right of the
                // start, CastedPos.y is StartPos.y - 0.5.
                float K = FlyVector.y / FlyVector.x;
                if (HaveArrowObject)
                {
                    CastedPos = new Vector2(ArrowObject.transform.position.x, StartPos.y + (ArrowObject.transform.position.x - StartPos.x) * K);
                }
                else
                {
                    CastedPos = new Vector2(ArrowObject.transform.position.x, StartPos.y + (CurrentPos.x - StartPos.x) * K);
                }
            }
            else
            {
                // Fallback for a vertical FlyVector, or when there is no pivot.
                float flyVectorMagnitude = FlyVector.magnitude;
                CastedPos = StartPos + FlyVector * flyVectorMagnitude * (1 - DeltaTime);
            }

            CastedVectorAngle = Vector2.Angle(new Vector2(0, 1), -FlyVector);
            CastedVectorAngle -= AnglePhase;
        }

        if (!IsStopped)
        {
            // Once stopped the lookup uses cilCurrentPos. During flight it does too if no tile was
            // found, or if the tile is water under a pivot.
            MyTileUnder = CYEWorldController.Get().GetTileControllerAt(new Vector3(CastedPos.x, CastedPos.y, 0));
        }

        if (!MyTileUnder || ((MyTileUnder.IsWater && HaveArrowObject) || IsStopped))
        {
            MyTileUnder = CYEWorldController.Get().GetTileControllerAt(cilCurrentPos);
        }

        // On the first frame the sorter is forced to update even though the sprite may still be
        // hidden.
        if (IsFirstLateUpdate && Sorter)
        {
            Sorter.ForceUpdateForInvisible = true;
            Sorter.UpdateSorter();
            Sorter.ForceUpdateForInvisible = false;
        }

        if (ShadowObject)
        {
            if (IsStopped)
            {
                // When stopped, the shadow eases toward the object's position less half the bounce
                // offset, at rate deltaTime * 2. During flight it tracks the ground estimate.
                ShadowObject.transform.position = new Vector3(transform.position.x, 
                    Mathf.Lerp(ShadowObject.transform.position.y - ShadowObjectOffset.y, transform.position.y - BounceOffset * 0.5f, Time.deltaTime * 2), 0) + ShadowObjectOffset;
            }
            else
            {
                ShadowObject.transform.position = new Vector3(transform.position.x, cilCurrentPos.y, 0) + ShadowObjectOffset;
            }
        }
        IsFirstLateUpdate = false;
    }

    public void CalculateNewPosition(float time)
    {
        // Step weight, clamped so one call never applies more than a full unit of velocity.
        float K = Mathf.Clamp(time * Speed, 0, 1);

        if (!IsStopped && TimeOfLife > StopBeforeEndTimeOfLife)
        {
            // Half of the acceleration goes into position before the velocity step, and the full
            // amount goes into velocity. With -7 at K = 1/30, y drops by 0.117 and the velocity
            // falls by 0.233.
            CurrentPos.y += (Gravity + Mass) * K * 0.5f;

            CurrentPos.x += CurrentVelocity.x * K;
            CurrentPos.y += CurrentVelocity.y * K;
            CurrentVelocity.y += (Gravity + Mass) * K;

            if (DestinationPlaceWeight > 0)
            {
                // Below the destination height, y is pulled up by weight * time * Speed. Above it,
                // the downward pull grows as the gap closes and scales with remaining flight life
                // capped at 1.4. A gap of 0.3 at 30 fps drops y by about 0.033.
                if (CurrentPos.y < DestinationPlace.y)
                {
                    CurrentPos.y = Mathf.Lerp(CurrentPos.y, DestinationPlace.y, DestinationPlaceWeight * time * Speed);
                }
                else
                {
                    float dis = Mathf.Abs(CurrentPos.y - DestinationPlace.y);
                    CurrentPos.y -= time * Speed * (1 - Mathf.Clamp(dis, 0, 1)) * DestinationPlaceWeight * Mathf.Clamp(TimeOfLife - StopBeforeEndTimeOfLife, 0, 1.4f);
                }
                CurrentPos.x = Mathf.Lerp(CurrentPos.x, DestinationPlace.x, DestinationPlaceWeight * time * Speed);
            }
            // Recomputed on every flight step as 25-35% of the total displacement; the last flight
            // value seeds the roll after the stop.
            RollStartVelocity = (CurrentPos - StartPos) * Random.Range(0.25f, 0.35f);

            if (MyTileUnder && MyTileUnder.IsWater)
            {
                // Over water in the second half, within 0.5 above the tile sprite, the stop
                // happens near the end of flight. A sprite without a pivot sinks at 0.4 per second
                // and burns extra life while above CastedPos.
                if (CurrentPos.y <= MyTileUnder.SpritePosition.y + 0.5f && DeltaTime < 0.5f)
                {
                    if (TimeOfLife <= StopBeforeEndTimeOfLife + 0.05f)
                    {
                        SetIsStopped();
                    }
                    if (MyTileUnder.HaveTileSpriteRender && !HaveArrowObject)
                    {
                        if (CurrentPos.y > CastedPos.y)
                        {
                            CurrentPos.y -= Time.deltaTime * 0.4f;
                            DestinationPlace.y -= Time.deltaTime * 0.4f;
                            TimeOfLife -= Time.deltaTime * 0.5f;
                        }
                        else if (!MyTileUnder.IsWater && CurrentPos.y < CastedPos.y)
                        {
                            CurrentPos.y += Time.deltaTime * 0.1f;
                            DestinationPlace.y += Time.deltaTime * 0.1f;
                            TimeOfLife -= Time.deltaTime;
                        }
                    }
                }
            }
        }
        else
        {
            SetIsStopped();

            // Water cancels rolling and bouncing for the rest of the object's life.
            if (MyTileUnder && MyTileUnder.IsWater)
            {
                BounceAfterStop = false;
                RollAfterStop = false;
            }

            if (RollAfterStop || BounceAfterStop)
            {
                if (BounceAfterStop)
                {
                    // The sentinel -1 means the first stopped frame records the initial roll
                    // speed. bounceK then falls from 1 toward 0, giving an offset of 0.1 at
                    // bounceK 1 and 0.033 at bounceK 1/6.
                    if (StartBounceHeight == -1)
                    {
                        StartBounceHeight = RollStartVelocity.magnitude;
                    }

                    float bounceK = 0;
                    if (StartBounceHeight != 0)
                    {
                        bounceK = RollStartVelocity.magnitude / StartBounceHeight;
                    }

                    float sinK = Mathf.Sin(bounceK * 3 * Mathf.PI);
                    if (float.IsNaN(sinK)) sinK = 0;

                    BounceOffset = (0.5f + 0.5f * Mathf.Abs(sinK)) * bounceK * 0.2f;

                    PrevBounceOffset = BounceOffset;
                }

                CurrentPos.x += RollStartVelocity.x * K;
                CurrentPos.y += RollStartVelocity.y * K;

                // The roll slows by a per-frame Lerp toward zero using the same damping as flight.
                RollStartVelocity = Vector2.Lerp(RollStartVelocity, Vector2.zero, time * Speed * VelocityDownSpeed);
            }
            else if (HaveArrowObject)
            {
                if (PotentialParent)
                {
                    // A pinned pivot copies the parent sprite's color and sorts one step behind
                    // it.
                    if (PotentialParentSprite)
                    {
                        OverwriteColorFromPotentialParentSprite = true;
                        PotentialParentSpriteColor = PotentialParentSprite.color;
                        SpriteRend.sortingOrder = PotentialParentSprite.sortingOrder - 1;
                        
                    }

                    if (ArrowObject.transform.parent == null)
                    {
                        ArrowObject.transform.position = PotentialParent.transform.position;
                    }
                }
                else
                {
                    // If the object was pinned and the parent has since gone, it destroys itself
                    // and skips the rest of the step.
                    if (WasPotentialParent)
                    {
                        Destroy(gameObject);
                        return;
                    }
                }
            }

            if (EnableAnimatorAfterStop != null)
            {
                if (!EnableAnimatorAfterStop.enabled)
                {
                    EnableAnimatorAfterStop.enabled = true;
                }
                EnableAnimatorAfterStop.StartPlayback();
                // Playback speed follows this frame's travel: 0.05 units in 1/30 s gives 3.
                if(Time.deltaTime > 0)
                EnableAnimatorAfterStop.speed = (PrevPos - CurrentPos).magnitude / Time.deltaTime * 2;
            }
        }

        // Runs on every call, flying or stopped, decaying the flight velocity toward zero.
        CurrentVelocity = Vector2.Lerp(CurrentVelocity, Vector2.zero, time * Speed * VelocityDownSpeed);
    }
    void SorterToGround()
    {
        // Only with the option set and a known tile: water or grass gets a fixed small negative
        // offset plus a snap, and one forced update applies it immediately.
        if (SetSorterToGroundAfterStop && Sorter != null && TileUnder!=null)
        {
            if (TileUnder.IsWater || TileUnder.IsGrass)
            {
                Sorter.AddZToSorting = -0.009f;
                if (!Sorter.SnapToGround)
                {
                    Sorter.SnapToGround = true;
                    Sorter.ForceUpdateForInvisible = true;
                    Sorter.UpdateSorter();
                    Sorter.ForceUpdateForInvisible = false;
                }
            }
        }
    }
    void SetIsStopped()
    {
        // Latches once, so the ground snap inside runs on the first stop only.
        if (!IsStopped)
        {
            SorterToGround();

            IsStopped = true;
        }
    }
    public Vector2 GetNewPosition(float time)
    {
        // Advances the same simulation step that LateUpdate uses, mutating velocity, position and
        // stop state.
        CalculateNewPosition(time);
        return CurrentPos;
    }
    public Vector2 GetPosition()
    {
        return CurrentPos;
    }
    public float GetAngle()
    {
        return Angle;
    }

    public void SetStartPos(Vector2 newStartPos)
    {
        // Changes only the reference start. CurrentPos and the destination stay as they are, but
        // sorting, FlyVector and rescaling read the new value.
        StartPos = newStartPos;
    }

    /// <summary>
    /// The tile found by the latest lookup; it may be null.
    /// </summary>
    public CYETileController TileUnder
    {
        get
        {
            return MyTileUnder;
        }
    }

}
