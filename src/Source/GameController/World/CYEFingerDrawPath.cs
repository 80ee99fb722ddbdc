/*
 * Shows a finger tracing a path of tiles while a line is drawn behind it, in an endless loop.
 * Awake keeps the inspector tile list as OriginalTilesList. Ini restores TilesList from it, and
 * can trim the list and prepend a path found from the leading player's nearest squad, before
 * resetting timers. LateUpdate calls Ini once, advances CurrentAnimTime after a start wait, and
 * moves the finger through the Target/NewPos smoothing chain. It also redraws the line through the
 * tiles reached so far, marks passed tiles, and restarts through Ini after the end wait. The line
 * drawer is a child instance of LineDrawerPrefab.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class CYEFingerDrawPath : MonoBehaviour
{
    /// <summary>
    /// Static, so one evaluator is shared by every instance. Ini overwrites its Finger, Squad and
    /// inner evaluator right before each FindPath.
    /// </summary>
    protected static CYEFindPathCostEvaluatorForFinger CostEvaluatorForFinger = new CYEFindPathCostEvaluatorForFinger();

    /// <summary>
    /// When true, Ini starts the trace at the leading player's closest squad and walks a found path
    /// to the tile list.
    /// </summary>
    public bool StartFromClosestSquad = false;
    /// <summary>
    /// When empty, any squad type is allowed. Otherwise a squad's SquadType must be contained in
    /// this string.
    /// </summary>
    public string ClosestSquadType = string.Empty;
    private CYESquadController ClosestSquad = null;

    private CYELineDrawer LineDrawer = null;
    public CYELineDrawer LineDrawerPrefab = null;

    public SpriteRenderer FingerSpriteRender = null;
    private Animator MyAnimator = null;
    private Vector3 Target = Vector3.zero;
    private Vector3 NewPos = Vector3.zero;

    private float AnimTime = 1;
    private Color DefaultColor = Color.white;

    public float DrawSpeed = 1;
    public float WaitBeforeStartTime = 1;
    public float WaitAfterEndTime = 1;

    /// <summary>
    /// Holds the authored tiles. Because Ini trims and prepends tiles, TilesList is rebuilt from
    /// this list on every Ini.
    /// </summary>
    private List<CYETileController> OriginalTilesList = new List<CYETileController>();
    public List<CYETileController> TilesList = new List<CYETileController>();
    private float CurrentAnimTime = 0.0f;
    private float WaitBeforeStartTimer = 0.0f;
    private float WaitAfterEndTimer = 0.0f;
    
    private int CurrentTileID = 0;
    private int PrevTileID = 0;

    void Awake()
    {
        // The copy is taken before any Ini changes TilesList, so every restart begins from the
        // inspector list.
        OriginalTilesList.Clear();

        foreach (CYETileController TileItr in TilesList)
            OriginalTilesList.Add(TileItr);

        if (FingerSpriteRender)
        {
            MyAnimator = FingerSpriteRender.GetComponent<Animator>();

            DefaultColor = FingerSpriteRender.color;
        }
    }

    void Start()
    {
        // The drawer is parented to this finger so it lives under the same transform.
        LineDrawer = Instantiate(LineDrawerPrefab);
        LineDrawer.transform.parent = transform;
    }

    /// <summary>
    /// Restores the tile list and, in closest-squad mode, chooses a squad and the first tile to
    /// keep, then links the two with a walking path. Finally it resets timers and puts the finger
    /// on the first tile.
    /// </summary>
    void Ini()
    {
        TilesList.Clear();
        foreach (CYETileController TileItr in OriginalTilesList)
            TilesList.Add(TileItr);

        if (StartFromClosestSquad && TilesList.Count > 0)
        {
            ClosestSquad = null;
            float ClosestDistance = 66666;
            int DestIndex = -1;
            int DestMatchIndex = -1;

            // Tiles are scanned from last to first. Each tile is tested against every active squad
            // of the leading player that passes the type filter.
            for (int TilesItr = TilesList.Count - 1; TilesItr >= 0; TilesItr--)
            {
                foreach (CYESquadController SquadItr in CYEWorldController.Get().AllSquads)
                {
                    if (SquadItr.isActiveAndEnabled == false)
                        continue;

                    if (SquadItr.Player != CYEWorldController.Get().GetLeadingPlayer())
                        continue;

                    if (ClosestSquadType != string.Empty && ClosestSquadType.Contains(SquadItr.SquadType) == false)
                        continue;

                    Vector3 TilePosition = TilesList[TilesItr].transform.position;

                    // The tile's z is replaced by the squad's, so distances are measured in the
                    // plane.
                    TilePosition.z = SquadItr.transform.position.z;

                    if (ClosestSquad != null)
                    {
                        // The search stops once the current best squad is farther than the best
                        // distance from both this tile and the first tile. DestIndex then becomes
                        // the index of that squad's own tile in the authored list if present, else
                        // a tile it was standing on, else the next index. Setting TilesItr to -1
                        // also ends the outer loop.
                        if ((ClosestSquad.transform.position - TilePosition).magnitude > ClosestDistance)
                        {
                            if ((ClosestSquad.transform.position - TilesList[0].transform.position).magnitude > ClosestDistance)
                            {
                                bool Match = false;
                                int MatchItr = 0;

                                foreach (CYETileController ItrItr in OriginalTilesList)
                                {
                                    if (ItrItr == ClosestSquad.SquadTile)
                                    {
                                        Match = true;

                                        break;
                                    }

                                    MatchItr++;
                                }

                                if (Match)
                                    DestIndex = MatchItr;
                                else if (DestMatchIndex != -1)
                                    DestIndex = DestMatchIndex;
                                else
                                    DestIndex++;

                                TilesItr = -1;

                                break;
                            }
                        }
                    }

                    // A squad becomes the best when none is set, when it is nearer this tile than
                    // the current best, or when the current best is within ClosestDistance of this
                    // tile. DestMatchIndex keeps the tile index only when the squad stands on that
                    // tile.
                    if (ClosestSquad == null || (SquadItr.transform.position - TilePosition).magnitude < (ClosestSquad.transform.position - TilePosition).magnitude || (ClosestSquad.transform.position - TilePosition).magnitude < ClosestDistance)
                    {
                        ClosestSquad = SquadItr;

                        ClosestDistance = (ClosestSquad.transform.position - TilePosition).magnitude;

                        DestIndex = TilesItr;

                        if (SquadItr.SquadTile == TilesList[TilesItr])
                            DestMatchIndex = TilesItr;
                        else
                            DestMatchIndex = -1;
                    }
                }

                if (TilesItr == -1)
                    break;
            }

            if (ClosestSquad && ClosestSquad.SquadTile)
            {
                if (DestIndex >= 0)
                {
                    // DestIndex is clamped to the last index, and the tiles before it are dropped
                    // so the trace begins at the chosen tile.
                    if (DestIndex >= TilesList.Count)
                        DestIndex = TilesList.Count - 1;

                    TilesList.RemoveRange(0, DestIndex);
                }

                if (TilesList.Count > 0)
                {
                    List<CYEPathVertex> Path = null;

                    Vector2 ClosestIndex2 = ClosestSquad.SquadTile.TileIndex;
                    Vector2 DestIndex2 = TilesList[0].TileIndex;
    
                    // The input evaluator is created fresh for this squad and wrapped by the
                    // shared finger evaluator.
                    CYEFindPathCostEvaluatorForInput CostEvaluatorForInput = new CYEFindPathCostEvaluatorForInput();
                    CostEvaluatorForInput.Squad = ClosestSquad;
    
                    CostEvaluatorForFinger.Finger = this;
                    CostEvaluatorForFinger.Squad = ClosestSquad;
                    CostEvaluatorForFinger.CostEvaluatorForInput = CostEvaluatorForInput;

                    // Searches the walking graph from the squad's tile to the new first tile, for
                    // the squad's player.
                    Path = CYEWorldController.Get().WalkingGraph.FindPath(ClosestIndex2, DestIndex2, ClosestSquad.Player, 1.0f, CostEvaluatorForFinger);

                    List<CYETileController> PathList = new List<CYETileController>();

                    if (Path != null)
                    {
                        // Every path vertex except the last is taken, with its z set to the
                        // squad's, and the resulting tiles are put in front of the list.
                        for (int PathItr = 0; PathItr < Path.Count - 1; PathItr++)
                        {
                            CYEPathVertex PathVertexItr = Path[PathItr];

                            PathVertexItr.Vertex.Position.z = ClosestSquad.transform.position.z;

                            PathList.Add(PathVertexItr.Vertex.Tile);
                        }
                    }

                    if (PathList.Count > 0)
                        TilesList.InsertRange(0, PathList);

                    // The squad's own tile becomes the first entry if it isn't already, so the
                    // trace starts under the squad.
                    if (ClosestSquad && ClosestSquad.SquadTile != TilesList[0])
                        TilesList.Insert(0, ClosestSquad.SquadTile);
                }
            }
        }

        // One pass covers one unit of CurrentAnimTime per tile. Each unit lasts DrawSpeed seconds.
        AnimTime = (float)TilesList.Count;

        // Ini can run before Start, so the drawer is created here if it doesn't exist yet.
        if (!LineDrawer)
        {
            LineDrawer = Instantiate(LineDrawerPrefab);
            LineDrawer.transform.parent = transform;
        }

        if (TilesList.Count > 1)
            NewPos = Target = TilesList[0].transform.position;

        CurrentAnimTime = 0.0f;
        CurrentTileID = 0;

        WaitBeforeStartTimer = 0.0f;
        WaitAfterEndTimer = 0.0f;

        if (CurrentTileID >= 0 && CurrentTileID < TilesList.Count && TilesList.Count > 0)
        {
            transform.position = TilesList[CurrentTileID].transform.position;
            NewPos = Target = TilesList[CurrentTileID].transform.position;
        }

        if (MyAnimator)
            MyAnimator.Play("FingerUpToDown");
    }

    void OnDrawGizmos()
    {
    }

    public void DrawDebug()
    {
        if (isActiveAndEnabled == false)
            return;
    }

    bool WasFirstIni = false;

    void LateUpdate()
    {
        // Ini runs once here, and its result is not checked. A list left too short simply fails
        // the test below each frame.
        if (!WasFirstIni)
        {
            Ini();

            WasFirstIni = true;
        }

        // Needs at least two authored tiles, a non-empty list, a positive DrawSpeed and a line
        // drawer.
        if (OriginalTilesList.Count > 1 && TilesList.Count > 0 && DrawSpeed > 0 && LineDrawer)
        {
            // Because AnimTime equals the count, this is CurrentAnimTime + 1, clamped to the last
            // index. With 6 tiles and CurrentAnimTime 2.4, it is 3.
            CurrentTileID = (int)Mathf.Clamp(CurrentAnimTime/AnimTime*(float)TilesList.Count + 1.0f, 0, (float)(TilesList.Count - 1));

            if (WaitBeforeStartTimer < WaitBeforeStartTime)
            {
                WaitBeforeStartTimer += Time.deltaTime;

                if (WaitBeforeStartTimer > WaitBeforeStartTime)
                    WaitBeforeStartTimer = WaitBeforeStartTime;
            }
            else if(CurrentTileID <= 1){
                // On the first segment, time advances in proportion to CurrentAnimTime + 0.1. It
                // starts at a tenth of normal speed and reaches full speed at 0.9.
                CurrentAnimTime += Time.deltaTime / DrawSpeed * (CurrentAnimTime + 0.1f);
            }
            else{
                CurrentAnimTime += Time.deltaTime / DrawSpeed;
            }

            // At the last tile the end wait runs. Ini restarts the loop once CurrentAnimTime has
            // reached AnimTime and the wait is over.
            if (CurrentTileID >= TilesList.Count - 1 || TilesList.Count <= 0)
            {
                WaitAfterEndTimer += Time.deltaTime;

                if (CurrentAnimTime >= AnimTime || TilesList.Count <= 0)
                {
                    if (WaitAfterEndTimer >= WaitAfterEndTime)
                        Ini();
                }

                // Alpha is the gap between AnimTime plus both end-wait values and CurrentAnimTime,
                // clamped to 0..1. With AnimTime 5, WaitAfterEndTime 1, a timer of 0.5 and
                // CurrentAnimTime 5.2, the gap is 1.3, so the finger stays fully visible.
                if (TilesList.Count > 1)
                    FingerSpriteRender.color = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, DefaultColor.a * Mathf.Clamp(Mathf.Abs((AnimTime + WaitAfterEndTime + WaitAfterEndTimer) - CurrentAnimTime), 0f, 1f));
            }

            // A single tile makes the finger fade out. Before the last tile, alpha ramps up over
            // the first 0.25 of CurrentAnimTime plus start-wait time; 0.1 gives 40% of the
            // default.
            if (TilesList.Count <= 1)
                FingerSpriteRender.color = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, Mathf.Lerp(FingerSpriteRender.color.a, 0f, Time.deltaTime / DrawSpeed));
            else if(CurrentTileID < TilesList.Count - 1)
                FingerSpriteRender.color = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, DefaultColor.a * Mathf.Clamp(Mathf.Clamp(CurrentAnimTime+WaitBeforeStartTimer, 0, 0.25f)/0.25f, 0f, 1f));

            // The tile just behind the finger gets SubsidenceBySquadPersons set. While travelling
            // this is the tile before the current one; during the first 0.25 s of the end wait it
            // is the second-to-last tile.
            if (CurrentTileID == TilesList.Count - 1 && TilesList.Count > 1 && WaitAfterEndTimer < 0.25f)
                TilesList[TilesList.Count - 2].SubsidenceBySquadPersons = true;
            else if (CurrentTileID > 0 && TilesList.Count > 0 && (CurrentTileID + 1) <= (TilesList.Count - 1))
                TilesList[CurrentTileID - 1].SubsidenceBySquadPersons = true;

            if (TilesList.Count > 1)
            {
                // This uses the same smoothing chain as the other finger controller. It starts
                // only past index 0 and has no step that snaps NewPos back to Target.
                if (CurrentTileID > 0 && CurrentAnimTime > 0)
                {
                    // Target eases toward the current tile. For the first two indices a second,
                    // stronger ease makes it catch up faster.
                    Target = Vector3.Lerp(Target, TilesList[CurrentTileID].transform.position, 4*Time.deltaTime/DrawSpeed);

                    if (CurrentTileID <= 1)
                        Target = Vector3.Lerp(Target, TilesList[CurrentTileID].transform.position, 8*Time.deltaTime/DrawSpeed);

                    Vector3 CalcDirection = (Target - NewPos);

                    float CalcDelta = Time.deltaTime / (DrawSpeed * 1.05f);

                    // Near the start the step is scaled by CurrentAnimTime + 0.4, so it starts at
                    // 40% of normal.
                    if (CurrentTileID <= 1)
                        CalcDelta *= (CurrentAnimTime + 0.4f);

                    // When more than 0.2 from Target, NewPos moves at constant speed. Closer than
                    // that, it covers 3 steps' worth of the remaining gap.
                    if (CalcDirection.magnitude > 0.2f)
                        NewPos += CalcDirection.normalized * CalcDelta * 1.5f;
                    else
                        NewPos += CalcDirection*(Mathf.Pow(3.0f, 1.0f) * CalcDelta);

                    Debug.DrawLine(Target + new Vector3(-0.01f,0.01f,-2.5f), NewPos + new Vector3(-0.01f,0.01f,-2.5f), Color.yellow);

                    // The finger moves at constant speed only past index 1 and when more than 0.2
                    // from NewPos. Otherwise it lerps with factor 3 near the start and 6 later.
                    if ((NewPos - transform.position).magnitude > 0.2f && CurrentTileID > 1)
                        transform.position += (NewPos - transform.position).normalized * CalcDelta * 0.9f;
                    else
                    {
                        transform.position = Vector3.Lerp(transform.position, NewPos, (CurrentTileID <= 1 ? Mathf.Pow(3.0f, 1.0f) : Mathf.Pow(6.0f, 1.0f))*Time.deltaTime);
                    }
                }

                // The line is rebuilt when the index changes, and also every frame near the start
                // or at the end. It runs from tile 0 to the current tile.
                if (PrevTileID != CurrentTileID || CurrentTileID <= 1 || CurrentTileID == TilesList.Count - 1)
                {
                    System.Collections.ArrayList PathList = new System.Collections.ArrayList();

                    for (int TileIndexItr = 0; TileIndexItr <= CurrentTileID; TileIndexItr++)
                    {
                        CYELineDrawer.PathVertex PathVertex = new CYELineDrawer.PathVertex();
                        PathVertex.Position = TilesList[TileIndexItr].transform.position;
                        PathVertex.Correct = false;

                        // Past index 1, and until the last DrawSpeed units of the pass, the
                        // current tile is left out while the finger is more than 0.5 from it. This
                        // keeps the line from running ahead of the finger.
                        if (TileIndexItr > 1 && CurrentAnimTime < AnimTime - DrawSpeed && TileIndexItr == CurrentTileID)
                        {
                            Vector3 CalcVector = transform.position - PathVertex.Position;

                            if (CalcVector.magnitude > 0.5f)
                                break;
                        }

                        PathList.Add(PathVertex);
                    }

                    LineDrawer.SetPath(PathList);

                    PrevTileID = CurrentTileID;
                }

                // At the last tile the lift animation plays once 0.2 s of the end wait has passed,
                // or at once if there is no end wait. The first two indices keep playing the press
                // animation.
                if (CurrentTileID >= TilesList.Count - 1)
                {
                    if (WaitAfterEndTime <= 0 || WaitAfterEndTimer > 0.2f)
                    {
                        if (MyAnimator)
                            MyAnimator.Play("FingerDownToUp");
                    }
                }

                if (CurrentTileID <= 1)
                {
                    if (MyAnimator)
                        MyAnimator.Play("FingerUpToDown");
                }

                // At index 1 the drawer's first child is shown if it has a SpriteRenderer, and the
                // other sprite children only after CurrentAnimTime passes 0.7. ArrowIndex counts
                // every child, not only those with sprites.
                if (CurrentTileID == 1)
                {
                    int ArrowIndex = 0;
                    foreach (Transform TransfItr in LineDrawer.transform)
                    {
                        if (TransfItr.GetComponent<SpriteRenderer>())
                        {
                            if (ArrowIndex == 0)
                                TransfItr.GetComponent<SpriteRenderer>().enabled = true;
                            else
                                TransfItr.GetComponent<SpriteRenderer>().enabled = CurrentAnimTime > 0.7f;
                        }

                        ArrowIndex++;
                    }
                }
            }
        }

        DrawDebug();
    }

    void OnDestroy()
    {
        Destroy(LineDrawer);
    }
}
