/*
 * Computes a SpriteRenderer's sortingOrder from world position so that sprites lower on the map
 * draw in front. It also makes objects that come down on water or swamp tiles splash, and on water
 * they also sink and fade. UpdateSorter is the entry point: it returns early for destroyed or
 * invisible sorters, recomputes the order only when x, y or AddZToSorting changed, and then chains
 * into LateUpdateSorter, which runs the landing logic. The order can be shifted by edge polylines
 * on nearby building, story-battle and single-person sorters, and squad members get a
 * repositioning offset pushed to their controller. OnEnable and OnDisable add and remove the
 * sorter's linked-list node in CYESorterManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYESpriteSorter : MonoBehaviour
{
    /// <summary>
    /// Position used by the last recompute, and only its x and y are compared. The starting value
    /// makes the first pass count as a move unless the object sits exactly at that x and y.
    /// </summary>
    [HideInInspector]
    public Vector3 PreviousPosition = new Vector3(-666,-666,-666);


    /// <summary>
    /// Set by Start and at the end of every LateUpdateSorter pass. The landing checks compare
    /// against it to tell falling from rising and to measure how far the object moved between
    /// passes.
    /// </summary>
    [HideInInspector]
    public Vector3 PreviousPositionForHitTheGround = new Vector3(-666, -666, -666);

    private bool wasDestroy = false;

    /// <summary>
    /// Captured at the start of UpdateSorter and reused by LateUpdateSorter in the same pass.
    /// </summary>
    private Vector3 CurrentPosition;
    /// <summary>
    /// Tile that sorting and landing are measured against. Start sets it, and it is later replaced
    /// by the squad or tribute-icon tile, re-queried during landing, or assigned through TileUnder.
    /// </summary>
    private CYETileController MyTileUnder;
    public bool CanCheckResortings = false;
    public bool CanCalculateHitTheGround = false;
    /// <summary>
    /// First ancestor whose name contains "Visual". Its local y is removed from the sorting y so a
    /// raised visual still sorts by its base. The matching flag is cleared once the object is
    /// destroyed.
    /// </summary>
    private GameObject VisualParentObject;
    private bool HaveVisualParentObject = false;
    private CYESquadPersonController SquadPerson;
    private bool IsSquad = false;
    private CYETributeIcon BeerTributeIcon;
    private bool IsBeerTributeIcon = false;
    /// <summary>
    /// Colour captured on each landing pass while not drowning. It is the base that the drowning
    /// fade scales.
    /// </summary>
    private Color RendColorBeforeDrown = Color.white;

    // Just for caching (is it renderere 
    // GetComponent or not)
    private bool isRend = false;

    [HideInInspector]
    public SpriteRenderer Rend;
    /// <summary>
    /// While false, both update methods return early for renderers the camera does not see.
    /// </summary>
    [HideInInspector]
    public bool ForceUpdateForInvisible = false;

    private float CurrentSortingOrder = 0;
    /// <summary>
    /// Added to y before it becomes a sorting order, so a negative value moves the sprite in front.
    /// Changing it forces a recompute on the next UpdateSorter even without movement.
    /// </summary>
    public float AddZToSorting = 0.0f;

    /// <summary>
    /// Value of AddZToSorting at the last recompute. The starting value makes the first pass
    /// recompute unless AddZToSorting equals it.
    /// </summary>
    private float PrevAddZToSorting = -666;

    /// <summary>
    /// When true and the tile has a sprite renderer, the order comes from the tile row instead of
    /// the object's own y, so snapped objects on one tile share its depth.
    /// </summary>
    public bool SnapToGround = true;
    /// <summary>
    /// While false, landing switches SnapToGround on only for water tiles.
    /// </summary>
    private bool CanSnapToAllGroundTypes = true;

    private bool WasSplash = false;

    /// <summary>
    /// When set, a moved sprite that leaves the world bounds is put on the "Over2" sorting layer.
    /// </summary>
    public bool BringToFrontWhenOutOfBounds = false;
    [HideInInspector]
    public bool IsOutOfBounds = false;

    public bool HaveParentWithReflectInWater = false;
    public bool ReflectInWater = true;

    [HideInInspector]
    public Vector3 PositionOnStart = Vector3.zero;


    /// <summary>
    /// Polyline of offsets from this sorter's position. Other sorters use it in GetOffsetByEdge to
    /// draw behind the edge, and it needs at least two points to have any effect.
    /// </summary>
    public List<Vector3> PointsOfResortingEdges;
    /// <summary>
    /// Polyline of offsets from this sorter's position. Squad members whose x falls inside it get
    /// an offset by the edge height there.
    /// </summary>
    public List<Vector3> PointsOfRepositioningEdges;

    private CYEParabolicMove ParabolicMove;
    private bool HaveParabolicMove = false;


    private bool WasHitTheGround = false;


    /// <summary>
    /// Seconds since landing in water, sped up during the first 15% of DrowningTime.
    /// </summary>
    private float DrowningTimer = 0;
    /// <summary>
    /// DrowningTimer over DrowningTime, clamped to 0..1. It drives both the sinking speed and the
    /// colour fade.
    /// </summary>
    private float DrowningDelta = 0;
    private float DrowningTime = 1.5f;


    /// <summary>
    /// Public, so other code can set it to force a recompute. UpdateSorter also sets it when x or y
    /// differs from PreviousPosition, and clears it when it recomputes.
    /// </summary>
    [HideInInspector]
    public bool WasPositionChanged = false;
    private bool DoUpdate = false;

    [HideInInspector]
    public bool WasStart = false;

    /// <summary>
    /// Set by UpdateSorter and consumed by LateUpdateSorter, so each landing pass follows exactly
    /// one sorting pass.
    /// </summary>
    private bool WasUpdate = false;
    /// <summary>
    /// False until the first landing pass ends. The landing checks wait for it so that
    /// PreviousPositionForHitTheGround holds a position from an earlier pass.
    /// </summary>
    private bool WasFirstLateUpdate = false;
    private bool IsInManager = false;

    /// <summary>
    /// Node created once in Awake and passed to both AddSpriteSorter and RemoveSpriteSorter.
    /// IsInManager keeps it from being added or removed twice.
    /// </summary>
    private LinkedListNode<CYESpriteSorter> MeInManager;

    /// <summary>
    /// Replays initialisation and one sorting pass. Awake resets WasStart, so Start repeats its
    /// parent and tile search. Awake also drops the squad and icon references, so those flags end
    /// false unless they are set again.
    /// </summary>
    public void RefreshForEditor()
    {
        Awake();
        Start();
        UpdateSorter();
    }

    private void Awake()
    {

        if (true)
        {
            // When Awake runs again from RefreshForEditor, the existing node is kept, so the
            // manager keeps seeing the same node.
            if (MeInManager == null)
            {
                MeInManager = new LinkedListNode<CYESpriteSorter>(this);
            }   

            WasHitTheGround = false;

        }
        IsSquad = false;
        Rend = gameObject.GetComponent<SpriteRenderer>();
        if (Rend)
        {
            isRend = true;
            // Initial order from the raw position: (y + AddZToSorting) times 1000, negated and
            // shifted by one million, then integer x is subtracted. For y=2.5, x=3.7: -2500 -
            // 1000000 - 3 = -1002503. A higher y gives a lower order, so that sprite draws behind.
            Rend.sortingOrder = -(int)((transform.position.y + AddZToSorting)*1000) - 1000000;
            Rend.sortingOrder += -(int)(transform.position.x);
        } else
        {
            isRend = false;
        }
        WasStart = false;

        ParabolicMove = this.GetComponent<CYEParabolicMove>();
        if (ParabolicMove)
        {
            HaveParabolicMove = true;
        }

        // References are cleared here, so SetIsSquad and SetIsBeerTributeIcon must be called after
        // Awake to restore them.
        SquadPerson = null;
        BeerTributeIcon = null;

    }

    // Use this for initialization
    public void Start()
    {
        // Start is public and is also called from UpdateSorter and by splash spawning, so this
        // guard runs the parent and tile search only once.
        if (!WasStart)
        {
            Vector3 worldPosition = transform.position;

            // The parent of the "Visual" ancestor supplies the tile lookup position, so a raised
            // visual still finds the tile under its base.
            Transform p = transform.parent;
            while (p)
            {
                if (p.name.Contains("Visual"))
                {
                    VisualParentObject = p.gameObject;
                    HaveVisualParentObject = true;
                    worldPosition = p.parent.transform.position;
                    break;
                }
                p = p.parent;
            }

            if (CYEWorldController.Get())
            {
                CYETileController c = CYEWorldController.Get().GetTileControllerAt(worldPosition);
                if (c)
                {
                    MyTileUnder = c;
                }
            }

            GetSquadIfIs();
            GetBeerTributeIconIfIs();

            WasHitTheGround = false;
        }


        if (true)
        {
            if (!WasStart)
            {
                PositionOnStart = transform.position;
            }
        }
        // Reset on every call, so the next landing check compares against the position at this
        // call.
        PreviousPositionForHitTheGround = transform.position;

        WasStart = true;
    }

    void OnDestroy()
    {
        // Marking the sorter dead stops both update methods and makes OnDisable skip the manager.
        // The node is then removed only if it was registered.
        wasDestroy = true;
        if (IsInManager)
        {
            if (CYEWorldController.Get())
            {
                var sorterManager = CYESorterManager.Get();
                if (sorterManager)
                {
                    sorterManager.RemoveSpriteSorter(MeInManager);
                }
                
            }

            IsInManager = false;
        }
    }
    
    void OnApplicationQuit()
    {
        // Quitting also counts as destroyed, so OnDisable during shutdown leaves the manager
        // alone.
        wasDestroy = true;
    }

    void OnEnable()
    {
        // Registration is skipped when there is no world controller, after destruction, or during
        // a level load once the world controller has started and been destroyed.
        if (CYEWorldController.Get() == null || 
            wasDestroy ||
            (Application.isLoadingLevel && CYEWorldController.Get().WasStart && CYEWorldController.Get().WasDestroy))
        {
            return;
        }

        if (!IsInManager)
        {
            var sorterManager = CYESorterManager.Get();
            if (sorterManager)
            {
                sorterManager.AddSpriteSorter(MeInManager);
            }
            

            IsInManager = true;
        }

    }

    void OnDisable()
    {
        
        // During a level load after the world controller has started, the node stays in the
        // manager.
        if (CYEWorldController.Get() == null || 
            wasDestroy ||
            (Application.isLoadingLevel && CYEWorldController.Get().WasStart))
        {
            return;
        }
        if (IsInManager)
        {
            var sorterManager = CYESorterManager.Get();
            if (sorterManager)
            {
                sorterManager.RemoveSpriteSorter(MeInManager);
            }
            

            IsInManager = false;
        }
    }

    /// <summary>
    /// A CYEParabolicMove already held wins, and the argument is adopted only when none is held.
    /// The flag ends true only if a component is held.
    /// </summary>
    public void SetParabolicMove(CYEParabolicMove parabolic)
    {
        HaveParabolicMove = false;
        if (!ParabolicMove)
        {
            ParabolicMove = parabolic;
        }
        if (ParabolicMove)
        {
            HaveParabolicMove = true;
        }
    }

    /// <summary>
    /// A person already held wins over the argument. IsSquad ends true only if some person is held.
    /// </summary>
    public void SetIsSquad(CYESquadPersonController person)
    {
        IsSquad = false;
        if (!SquadPerson)
        {
            SquadPerson = person;
        }
        if (SquadPerson)
        {
            IsSquad = true;
        }
    }

    /// <summary>
    /// Only refreshes the flag from a reference already assigned; it does not search for one.
    /// </summary>
    private void GetSquadIfIs()
    {
        IsSquad = false;
        if (SquadPerson)
        {
            IsSquad = true;
        }
    }

    /// <summary>
    /// Unless a person is already held, this checks the parent, grandparent and great-grandparent
    /// in turn and stops at the first CYESquadPersonController found.
    /// </summary>
    private void GetSquadIfIsForEditor()
    {
        IsSquad = false;
        if (!SquadPerson)
        {
            if (transform.parent)
            {
                SquadPerson = transform.parent.GetComponent<CYESquadPersonController>();
                if (!SquadPerson)
                {
                    if (transform.parent.parent)
                    {
                        SquadPerson = transform.parent.parent.GetComponent<CYESquadPersonController>();
                        if (!SquadPerson)
                        {
                            if (transform.parent.parent.parent)
                            {
                                SquadPerson = transform.parent.parent.parent.GetComponent<CYESquadPersonController>();
                            }
                        }

                    }
                }
            }

            
        }
        if (SquadPerson)
        {
            IsSquad = true;
        }
    }

    /// <summary>
    /// Searches only this GameObject, and only when no icon is held yet.
    /// </summary>
    public void SetIsBeerTributeIcon()
    {
        IsBeerTributeIcon = false;
        if (!BeerTributeIcon)
        {
            BeerTributeIcon = this.GetComponent<CYETributeIcon>();
        }

        if (BeerTributeIcon)
        {
            IsBeerTributeIcon = true;
        }
    }

    private void GetBeerTributeIconIfIs()
    {
        IsBeerTributeIcon = false;
        if (BeerTributeIcon)
        {
            IsBeerTributeIcon = true;
        }
    }

    /// <summary>
    /// Returns how far to raise this sprite's sorting y so it draws behind another sorter's edge.
    /// Only active sorters with SnapToGround off count. Example: sorter at (10,5) with points
    /// (0,0),(2,-1), and this at (11,4.8). The segment holding x 11 (left end excluded) gives edge
    /// y 4.5 and local edge y -0.5. Since 4.8 lies between 4.5 and 5.1 (sorter y + 0.1), the result
    /// is 0.5. Below the edge, or outside every segment, it returns 0.
    /// </summary>
    private float GetOffsetByEdge(CYESpriteSorter sorter)
    {
        float AditionalY = 0;
        Vector3 point = this.transform.position;

        if (sorter && 
            (sorter.SnapToGround == false) &&
            (sorter.isActiveAndEnabled))
        {
            if (sorter.PointsOfResortingEdges.Count > 1)
            {
                Vector3 sorterPos = sorter.transform.position;
                for (int i = 1; i < sorter.PointsOfResortingEdges.Count; i++)
                {
                    Vector3 point1 = sorterPos + sorter.PointsOfResortingEdges[i - 1];
                    Vector3 point2 = sorterPos + sorter.PointsOfResortingEdges[i];

                    if (point.x > point1.x && point.x <= point2.x)
                    {
                        float Delta = point2.x - point1.x;
                        if (Delta == 0)
                        {
                            Delta = 0.00001f;
                        }
                        float deltaY = (point2.y - point1.y);
                        float dr = (point.x - point1.x) / Delta;
                        float dy = deltaY * dr;

                        float currY = sorter.PointsOfResortingEdges[i - 1].y + dy;


                        if (point.y >= (point1.y + dy) && point.y <= (sorterPos.y + 0.1f))
                        {
                            AditionalY -= currY;
                        }

                        break;
                    }
                }
            }
        }
        return AditionalY;
    }
    

    /// <summary>
    /// Landing pass that runs right after UpdateSorter. It needs WasUpdate, a started sorter with a
    /// renderer, visibility unless forced, and CanCalculateHitTheGround after the first pass. It
    /// detects the object coming down on its tile, spawns one splash on water or swamp, sinks and
    /// fades on water, and switches to the ground sorting order.
    /// </summary>
    public void LateUpdateSorter()
    {

        if (wasDestroy)
        {
            return;
        }

        if (!WasUpdate)
        {
            return;
        }
        WasUpdate = false;

        if (!WasStart || !isRend )
        {
            return;
        }

        if (!ForceUpdateForInvisible)
        {
            if (!Rend.isVisible)
            {
                return;

            }
        }


        if (WasFirstLateUpdate && CanCalculateHitTheGround)
        {

            // The component may have been destroyed while the flag stayed set; Unity's overloaded
            // null test catches that.
            if (HaveParabolicMove && !ParabolicMove)
            {
                HaveParabolicMove = false;
            }

            // A stopped parabolic move counts as landed whatever the height.
            bool IsParabolicCorrect = HaveParabolicMove && ParabolicMove.IsStopped;


            // Continue only when not rising: y did not grow since the last pass, x changed, the
            // arc stopped, or the object has already landed.
            if (CurrentPosition.y <= PreviousPositionForHitTheGround.y || PreviousPositionForHitTheGround.x != CurrentPosition.x
                || IsParabolicCorrect || WasHitTheGround) // not rize
            {
                // When re-querying the tile, the visual parent's parent y (or the visual's own y)
                // stands in for the base, so the raised sprite height does not pick a tile further
                // up.
                if (!MyTileUnder || WasPositionChanged || IsParabolicCorrect || WasHitTheGround)
                {
                    Vector3 warpedPos = CurrentPosition;
                    if (HaveVisualParentObject)
                    {
                        if (VisualParentObject.transform.parent)
                        {
                            warpedPos.y = VisualParentObject.transform.parent.position.y;
                        }
                        else
                        {
                            warpedPos.y = VisualParentObject.transform.position.y;
                        }
                    }

                    MyTileUnder = CYEWorldController.Get().GetTileControllerAt(warpedPos);
                }



                // Only objects within half a unit above the tile sprite position are treated as
                // near the ground.
                if (MyTileUnder && CurrentPosition.y <= (MyTileUnder.SpritePosition.y + 0.5f))
                {
                    if (MyTileUnder.WasSpritePositionChanged || 
                        MyTileUnder.SpriteLocalPosition.y < 0 ||
                        PreviousPositionForHitTheGround.x != CurrentPosition.x ||
                        MyTileUnder.IsWater || MyTileUnder.IsSwamp || WasHitTheGround || IsParabolicCorrect)
                    {

                        bool WasHit = false;


                        // Landing is decided once, except that an object with a parabolic move
                        // over water or swamp keeps being checked.
                        if ((WasHitTheGround == false) || (HaveParabolicMove && (MyTileUnder.IsWater || MyTileUnder.IsSwamp)))
                        {

                            if (MyTileUnder.HaveTileSpriteRender)
                            {
                                float CurrentInitialY = PositionOnStart.y;
         
                                if (HaveParabolicMove)
                                {
                                    if (!ParabolicMove)
                                    {
                                        HaveParabolicMove = false;
                                    }
                                    else
                                    {
                                        CurrentInitialY = ParabolicMove.DestinationPlace.y;
                                    }
                                }
                                // Landed when one of three holds. Without a parabolic move, y is
                                // below CurrentInitialY plus the tile sprite's local y plus 0.02.
                                // Or the arc stopped. Or, early in an arc (DeltaTime under 0.5),
                                // the object moved less than Time.deltaTime units since the last
                                // pass.
                                if ((!HaveParabolicMove && CurrentPosition.y < (CurrentInitialY + MyTileUnder.SpriteLocalPosition.y)+0.02f) ||
                                     IsParabolicCorrect ||
                                   (HaveParabolicMove && (ParabolicMove.DeltaTime < 0.5f) && (PreviousPositionForHitTheGround - CurrentPosition).magnitude < Time.deltaTime))
                                {
                                    WasHit = true;
                                }

                            }
                        }


                        if ((WasHitTheGround == false) || (HaveParabolicMove && (MyTileUnder.IsWater || MyTileUnder.IsSwamp)))
                        {
                            if (WasHit)
                            {
                                // Landing in water removes the arc component and adds CYEEmoKid
                                // with TimeToDie set to DrowningTime.
                                if (MyTileUnder.IsWater)
                                {
                                    if (HaveParabolicMove)
                                    {
                                        Destroy(ParabolicMove);
                                        ParabolicMove = null;
                                        HaveParabolicMove = false;
                                    }

                                    CYEEmoKid emo = gameObject.AddComponent<CYEEmoKid>();
                                    emo.TimeToDie = DrowningTime;

                                }

                                WasHitTheGround = true;
                            }
                        }

                        if (WasHitTheGround)
                        {
                            if (MyTileUnder.IsWater)
                            {
                                // The timer gains Time.deltaTime each pass, plus an extra share
                                // during the first 0.225 s (15% of 1.5 s) that shrinks as the
                                // timer grows. With dt 0.02, the first pass gives 0.02 + (1 -
                                // 0.02/0.225) * 0.02, about 0.038.
                                DrowningTimer += Time.deltaTime;

                                if (DrowningTimer < (DrowningTime*0.15f))
                                {
                                    DrowningTimer += (1 - (DrowningTimer / (DrowningTime * 0.15f))) * Time.deltaTime;
                                }

                                DrowningDelta = Mathf.Clamp(DrowningTimer, 0, DrowningTime) / DrowningTime;


                                // The splash spawns once. Its y is capped at 0.42 above the tile
                                // sprite, it is parented to the tile sprite object, started at
                                // once, and gets an AddZToSorting from its depth below the tile
                                // top (sprite y + 0.5). With sprite y 2 and splash y 2.42: -0.02 -
                                // 0.08 * 0.1 = -0.028.
                                if ((!WasSplash) && CYEMainConfig.Get().GraphicsSettings.WaterSplashEffectPrefab)
                                {
                                    if (IsSquad && SquadPerson)
                                    {
                                        SquadPerson.DrowningDelta = DrowningDelta;
                                    }

                                    Vector3 RevisedHitTheGroundPos = CurrentPosition;
                                    if (RevisedHitTheGroundPos.y  > TileUnder.SpritePosition.y+0.42f)
                                    {
                                        RevisedHitTheGroundPos.y = TileUnder.SpritePosition.y + 0.42f;
                                    }

                                    GameObject HitObj = Instantiate(CYEMainConfig.Get().GraphicsSettings.WaterSplashEffectPrefab, RevisedHitTheGroundPos, Quaternion.identity) as GameObject;
                                    if (HitObj)
                                    {
                                        CYESpriteSorter sorter = HitObj.GetComponent<CYESpriteSorter>();

                                        if (MyTileUnder.HaveTileSpriteObject)
                                        {
                                            HitObj.transform.parent = MyTileUnder.TileSpriteObject.transform;
                                        }

                                        if (sorter)
                                        {
                                            sorter.Start();

                                            sorter.AddZToSorting = -0.02f - ((MyTileUnder.SpritePosition.y + 0.5f) - RevisedHitTheGroundPos.y) * 0.1f;

                                            sorter.TileUnder = MyTileUnder;
                                            sorter.UpdateSorter();
                                        }

                                    }
                                    WasSplash = true;
                                }

                                // Sinking speed falls from about 0.4 to 0.1 units per second as
                                // DrowningDelta goes from 0 to 1.
                                if (DrowningDelta > 0)
                                {
                                    Vector3 p = transform.localPosition;
                                    p.y -= Time.deltaTime * (0.1f+(1-DrowningDelta)*0.3f);
                                    transform.localPosition = p;
                                }

                            }




                            // Swamp gets the same one-time splash as water but no sinking, and
                            // DrowningDelta stays unchanged.
                            if (MyTileUnder.IsSwamp)
                            {
                                if ((!WasSplash) && CYEMainConfig.Get().GraphicsSettings.SwampSplashEffectPrefab)
                                {
                                    Vector3 RevisedHitTheGroundPos = CurrentPosition;
                                    if (RevisedHitTheGroundPos.y > TileUnder.SpritePosition.y + 0.42f)
                                    {
                                        RevisedHitTheGroundPos.y = TileUnder.SpritePosition.y + 0.42f;
                                    }

                                    GameObject HitObj = Instantiate(CYEMainConfig.Get().GraphicsSettings.SwampSplashEffectPrefab, RevisedHitTheGroundPos, Quaternion.identity) as GameObject;
                                    if (HitObj)
                                    {
                                        CYESpriteSorter sorter = HitObj.GetComponent<CYESpriteSorter>();

                                        if (MyTileUnder.HaveTileSpriteObject)
                                        {
                                            HitObj.transform.parent = MyTileUnder.TileSpriteObject.transform;
                                        }

                                        if (sorter)
                                        {
                                            sorter.Start();

                                            sorter.AddZToSorting = -0.02f - ((MyTileUnder.SpritePosition.y + 0.5f) - RevisedHitTheGroundPos.y) * 0.1f;

                                            sorter.TileUnder = MyTileUnder;
                                            sorter.UpdateSorter();
                                        }

                                    }

                                    WasSplash = true;
                                }
                            }





                            // Mountains and swamps never snap, water always does, and other ground
                            // snaps only while CanSnapToAllGroundTypes is true. Turning
                            // SnapToGround on forces an UpdateSorter even when invisible, which
                            // re-enters LateUpdateSorter. SnapToGround already being true stops a
                            // second nesting.
                            if ((MyTileUnder.AreMountains == false) && (MyTileUnder.IsSwamp == false) && (MyTileUnder.IsWater || CanSnapToAllGroundTypes))
                            {
                                AddZToSorting = -0.009f;
                                if (SnapToGround == false)
                                {
                                    SnapToGround = true;

                                    // For squads, before placing
                                    ForceUpdateForInvisible = true;
                                    UpdateSorter();
                                    ForceUpdateForInvisible = false;
                                }

                            }
                        }
                    }
                }
            }


            // While drowning, ld = (1-d)^2 * 0.75 scales red and alpha, green keeps at least half,
            // and blue is untouched. At d=0.5, ld is 0.1875, so alpha drops to under a fifth.
            if (DrowningDelta > 0)
            {

                float ld = 1;
                ld = Mathf.Pow(1-DrowningDelta, 2) * 0.75f;
                Rend.color = new Color(RendColorBeforeDrown.r*ld,
                    RendColorBeforeDrown.g * (0.5f+0.5f*ld),
                    RendColorBeforeDrown.b * 1,
                    RendColorBeforeDrown.a*ld);
                
            }
            else
            {
                // Before drowning starts, the current colour is stored as the base for the fade.
                RendColorBeforeDrown = Rend.color;
            }

        }
        PreviousPositionForHitTheGround = CurrentPosition;
        WasFirstLateUpdate = true;
    }

    /// <summary>
    /// Sorting pass that can be called repeatedly. It returns early for destroyed sorters, objects
    /// without a SpriteRenderer, or invisible renderers unless forced, and it runs Start on first
    /// use. The order is recomputed only when position or AddZToSorting changed, and
    /// LateUpdateSorter runs afterwards either way.
    /// </summary>
    public void UpdateSorter()
    {
        if (wasDestroy)
        {
            return;
        }

        if (!isRend)
        {
            return;
        }

        if (!ForceUpdateForInvisible)
        {
            if (!Rend.isVisible)
            {
                return;
            }
        }

        if (!WasStart)
        {
            Start();
        }
        

        CurrentPosition = transform.position;

        // Only x and y are compared, so a change in z alone does not trigger a recompute.
        if (WasPositionChanged == false)
        {
            if (PreviousPosition.x != CurrentPosition.x ||
                PreviousPosition.y != CurrentPosition.y)
            {
                WasPositionChanged = true;
            }
        }

        // Once the moved sprite is outside GlobalBounds in x or y, it goes to the "Over2" layer.
        // IsOutOfBounds then stays true and the layer is not restored here.
        if ((BringToFrontWhenOutOfBounds) && (WasPositionChanged) && (CYEWorldController.Get()) && (CYEWorldController.Get().WasAwake))
        {
            if (IsOutOfBounds == false)
            {
                if (Rend.sortingLayerName != "Over2")
                {
                    Vector3 tmpPosition = CurrentPosition;
                    tmpPosition.z = CYEWorldController.Get().GlobalBounds.center.z;

                    if ((tmpPosition.x < CYEWorldController.Get().GlobalBounds.min.x) ||
                            (tmpPosition.x > CYEWorldController.Get().GlobalBounds.max.x) ||
                                (tmpPosition.y < CYEWorldController.Get().GlobalBounds.min.y) ||
                                    (tmpPosition.y > CYEWorldController.Get().GlobalBounds.max.y))
                    {
                        Rend.sortingLayerName = "Over2";
                        IsOutOfBounds = true;
                    }


                }
            }
        }

        DoUpdate = WasPositionChanged;
        if (!(PrevAddZToSorting == AddZToSorting))
        {
            DoUpdate = true;
        }

        if (DoUpdate)
        {

            WasPositionChanged = false;

            // The visual parent may have been destroyed; clearing the flag stops the offset below
            // from reading it.
            if (HaveVisualParentObject)
            {
                if (!VisualParentObject)
                {
                    HaveVisualParentObject = false;
                }
            }

            float EdgeSortingDelta = 0;
            float RepositioningDelta = 0;

            bool IseCalculatedByAByPhone = false;

            // Edge checks run for sorters with CanCheckResortings, for squad members with a
            // person, and for tribute icons whose component is active.
            if (CanCheckResortings || (IsSquad && (SquadPerson || IseCalculatedByAByPhone)) ||
                    (IsBeerTributeIcon && ((BeerTributeIcon.isActiveAndEnabled) || IseCalculatedByAByPhone)))
            {

                // Squad members and tribute icons measure against the tile their owner reports,
                // not the one found in Start.
                if (IsSquad && SquadPerson.HaveTileUnderPerson)
                { 
                    MyTileUnder = SquadPerson.TileUnderPerson;
                } else if (IsBeerTributeIcon && BeerTributeIcon.MyTile)
                {
                    MyTileUnder = BeerTributeIcon.MyTile;
                }


                if (MyTileUnder)
                {
                    CYEBuildingController myBuilding = MyTileUnder.BuildingOnTile;
                    CYEStoryMapBattleController myStoryBattle = MyTileUnder.StoryBattleOnTile;
                    CYESquadPersonController single = null;

                    // Sources are tried in order: building sorters, story-battle sorters, then
                    // lone squad members on the tile. The first nonzero offset wins.
                    if (EdgeSortingDelta == 0)
                    {
                        if (myBuilding)
                        {
                            if ((myBuilding.AllSpriteSorters != null) && (myBuilding.AllSpriteSorters.Length>0))
                            {
                                for (int i = 0; i < myBuilding.AllSpriteSorters.Length; i++)
                                {
                                    CYESpriteSorter sorter = myBuilding.AllSpriteSorters[i];
                                    if (sorter == null)
                                        continue;


                                    EdgeSortingDelta = GetOffsetByEdge(sorter);


                                    if (EdgeSortingDelta != 0)
                                        break;
                                }
                            }
                        }
                    }

                    if (EdgeSortingDelta == 0)
                    {
                        if (myStoryBattle)
                        {
                            if ((myStoryBattle.AllSpriteSorters != null) && (myStoryBattle.AllSpriteSorters.Length > 0))
                            {
                                for (int i = 0; i < myStoryBattle.AllSpriteSorters.Length; i++)
                                {
                                    CYESpriteSorter sorter = myStoryBattle.AllSpriteSorters[i];
                                    if (sorter == null)
                                        continue;


                                    EdgeSortingDelta = GetOffsetByEdge(sorter);


                                    if (EdgeSortingDelta != 0)
                                        break;
                                }
                            }
                        }
                    }

                    if (EdgeSortingDelta == 0)
                    {
                        if (MyTileUnder.SquadsList.Count > 0)
                        {
                            foreach (var s in MyTileUnder.SquadsList)
                            {
                                if (!s)
                                {
                                    continue;
                                }
                                single = null;
                                // A squad counts as single when it has exactly one active member,
                                // or else exactly one inactive member, flagged IsSinglePerson.
                                // This sorter's own person is skipped.
                                if (s.People.Count == 1)
                                {
                                    if (s.People.First.Value.IsSinglePerson)
                                    {
                                        single = s.People.First.Value;
                                    }
                                }
                                else if (s.InactivePeople.Count == 1)
                                {
                                    if (s.InactivePeople.First.Value.IsSinglePerson)
                                    {
                                        single = s.InactivePeople.First.Value;
                                    }
                                }
                                if (single)
                                {
                                    if (single.MySorter)
                                    {
                                        if (single.MySorter == this)
                                        {
                                            continue;
                                        }
                                        EdgeSortingDelta = GetOffsetByEdge(single.MySorter);
                                        if (EdgeSortingDelta != 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                        }

                    }

                    // Squad members also get an offset from the first tile sorter whose
                    // repositioning edge spans their x. It goes to SquadPerson.AdditionalOffsetPos
                    // and is also added to the sorting y.
                    if (IsSquad && MyTileUnder.AllSorters != null)
                    {
                        for (int j = 0; j < MyTileUnder.AllSorters.Length; j++)
                        {
                            CYESpriteSorter sorter = MyTileUnder.AllSorters[j];
                            if (sorter.Rend && sorter.isActiveAndEnabled)
                            {
                                if (sorter.PointsOfRepositioningEdges.Count > 1)
                                {
                                    Vector3 sorterPos = sorter.transform.position;
                                    for (int i = 1; i < sorter.PointsOfRepositioningEdges.Count; i++)
                                    {
                                        Vector3 point1 = sorterPos + sorter.PointsOfRepositioningEdges[i - 1];
                                        Vector3 point2 = sorterPos + sorter.PointsOfRepositioningEdges[i];

                                        if (CurrentPosition.x > point1.x && CurrentPosition.x <= point2.x)
                                        {
                                            float Delta = point2.x - point1.x;

                                            float deltaY = (point2.y - point1.y);
                                            float dr = (CurrentPosition.x - point1.x) / Delta;
                                            float dy = deltaY * dr;

                                            // RepositioningDelta becomes minus the edge's local y
                                            // at this x. Below the sorter's position it is scaled
                                            // by the distance below, capped at 0.5: being 0.25
                                            // below halves it.
                                            RepositioningDelta -= sorter.PointsOfRepositioningEdges[i - 1].y + dy;

                                            if (CurrentPosition.y < sorterPos.y)
                                            {
                                                float k = Mathf.Clamp(sorterPos.y - CurrentPosition.y, -0.5f, 0.5f) / 0.5f;
                                                RepositioningDelta *= k;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            if (RepositioningDelta != 0)
                            {
                                if (IsSquad)
                                {
                                    SquadPerson.AdditionalOffsetPos = new Vector3(0, -RepositioningDelta, 0);
                                }
                                break;
                            }
                        }
                    }
                }
            }


            // Snapped order uses the tile row: 0.5 plus tile y, minus the tile sprite's local y,
            // plus AddZToSorting. With tile y 3, local y 0.1 and AddZ -0.009 this gives 3.391, so
            // the order is -1003391, minus the tile sprite's integer x.
            if (SnapToGround && MyTileUnder && MyTileUnder.TileSpriteRender)
            {
                CurrentSortingOrder = -(int)((0.5f + (MyTileUnder.Position.y - MyTileUnder.TileSpriteRender.transform.localPosition.y) + AddZToSorting)*1000) - 1000000;

                CurrentSortingOrder += -(int)(MyTileUnder.TileSpriteRender.transform.position.x);

            }
            else
            {
                // Otherwise the object's own y is used. It is corrected by the tile sprite's and
                // the visual parent's local y, half the gap between the arc's cast and current y,
                // AddZToSorting, and the edge offsets.
                float tileRndDeltaY = 0;
                if (MyTileUnder && MyTileUnder.TileSpriteRender)
                {
                    tileRndDeltaY = -MyTileUnder.TileSpriteRender.transform.localPosition.y;
                }

                float VisualParentDeltaY = 0;
                float VisualParentDeltaX = 0;
                if (HaveVisualParentObject)
                {
                    VisualParentDeltaY =  -VisualParentObject.transform.localPosition.y;
                }

                float ParabolicYDelta = 0;
                if (HaveParabolicMove && ParabolicMove)
                {
                    ParabolicYDelta = (ParabolicMove.CastedPos.y - ParabolicMove.CurrentPos.y) * 0.5f;
                }

                float PKC = CurrentPosition.y + VisualParentDeltaY + tileRndDeltaY + VisualParentDeltaX + ParabolicYDelta +
                          AddZToSorting +
                          EdgeSortingDelta +
                          RepositioningDelta;

                 // Rounds up to four decimals before the truncating *1000. For example 1.23456
                 // becomes 1.2346, giving -1001234 before the x term, which uses integer (x + 1).
                 PKC = Mathf.Ceil(PKC*10000)/10000;
                CurrentSortingOrder = -(int)(PKC * 1000) - 1000000;
                CurrentSortingOrder += -(int)(CurrentPosition.x+1);

            }

            Rend.sortingOrder = (int)CurrentSortingOrder;

            // The person's shadow is placed one step lower so it draws just behind the sprite.
            if (IsSquad && SquadPerson.ShadowUnderPersonRenderer)
            {
                SquadPerson.ShadowUnderPersonRenderer.sortingOrder = this.Rend.sortingOrder - 1;
            }

            // Recorded only after a recompute, so the next change check compares against the
            // position that was last sorted.
            PreviousPosition = CurrentPosition;
            PrevAddZToSorting = AddZToSorting;
        }

        // Allows the following LateUpdateSorter call to run its landing pass.
        WasUpdate = true;

        LateUpdateSorter();
    }

    /// <summary>
    /// Splash spawning sets this so the new sorter uses the tile it landed on.
    /// </summary>
    public CYETileController TileUnder
    {
        get {
            return MyTileUnder;
        }
        set {
            MyTileUnder = value;
        }
    }
    /// <summary>
    /// Forwards to Behaviour.enabled.
    /// </summary>
    public bool enabled
    {
        get
        {
            return base.enabled;
        }

        set
        {
            base.enabled = value;
        }
    }

    public GameObject GetVisualParentObject()
    {
        return VisualParentObject;
    }

    public void SetCanSnapToAllGroundTypes(bool value)
    {
        CanSnapToAllGroundTypes = value;
    }

    /// <summary>
    /// Setting it makes the landing branch treat the object as already landed; clearing it lets the
    /// landing checks decide again.
    /// </summary>
    public void SetWasHitTheGround(bool value)
    {
        WasHitTheGround = value;
    }

}
