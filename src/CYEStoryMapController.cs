/*
 * Builds a scrolling story map from the "StoryPath" and "Tiles" hierarchies and drives the main
 * camera and squad over it. On the first LateUpdate, RebuildWorldMap numbers path markers, battles
 * and areas, collects area border edges, snaps markers onto tiles and links them, and puts the
 * squad back at its saved position or battle. Every frame after that, UpdateCameraPos eases the
 * camera x toward an explicit target, the player squads' mean x, or a held drag position. Update
 * paces RebuildDrawPath so the drawn route grows by one marker per interval, up to the first
 * battle whose area is locked. UpdateFadeTiles covers areas with fading overlays, and
 * MoveSquadOnBestFreeTile with CanEnterTile choose where the squad steps after a battle.
 * StoryMapPaths, DrawPath, the path counters and the camera fields are shared state that these
 * methods read and write across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CYEStoryMapController : MonoBehaviour
{
    /// <summary>
    /// Horizontal direction the camera leads in, set only through SetLastMoveDir; UpdateCameraPos
    /// eases LerpedLastMoveDir toward it and multiplies the result by CameraOffsetForMoveDir.
    /// </summary>
    float LastMoveDir = 0.0f;
    float LerpedLastMoveDir = 0.0f;
    /// <summary>
    /// Right-hand world x limit the camera may reveal; -666 means no limit is set.
    /// LerpedMaxXVisiblePos eases toward it, and the same -666 check starts that field at the
    /// global bounds' max x.
    /// </summary>
    [HideInInspector]
    public float MaxXVisiblePos = -666.0f;
    float LerpedMaxXVisiblePos = -666.0f;
    /// <summary>
    /// World units the camera leads ahead of the player; with LerpedLastMoveDir at 1 and this at 4,
    /// the camera aims at PlayerPosX + 4.
    /// </summary>
    public float CameraOffsetForMoveDir = 4.0f;

    [HideInInspector]
    public List<CYEStoryMapBattleController> AllStoryMapBattles = new List<CYEStoryMapBattleController>();
    /// <summary>
    /// Filled by RebuildWorldMap in child order of "Tiles". That order sets each area's
    /// WorldMapAreaID and decides which area counts as "previous" in UpdateFadeTiles.
    /// </summary>
    [HideInInspector]
    public List<CYEStoryMapAreaController> StoryMapAreas = new List<CYEStoryMapAreaController>();
    /// <summary>
    /// Border segments between tiles of an area and cells outside it, kept without exact duplicates
    /// and drawn by OnDrawGizmos.
    /// </summary>
    List<CYEStoryMapEdgeOfArea> StoryMapEdgesOfAreas = new List<CYEStoryMapEdgeOfArea>();
    /// <summary>
    /// Path markers in route order, each already reparented under its tile; RebuildDrawPath walks
    /// this list from the start.
    /// </summary>
    List<CYEStoryMapPathController> StoryMapPaths = new List<CYEStoryMapPathController>();
    /// <summary>
    /// DrawPath.Count after the last RebuildDrawPath. RebuildDrawPath draws at most one more vertex
    /// than this when it grows the route step by step.
    /// </summary>
    int PrevStoryMapPathsCount = 0;
    /// <summary>
    /// Value of TotalStoryMapPathsCount when the current growth animation began; Update uses it as
    /// the baseline for pacing.
    /// </summary>
    int PrevTotalStoryMapPathsCount = 0;
    /// <summary>
    /// Number of markers RebuildDrawPath visited before stopping at a locked area, counting the
    /// stop itself.
    /// </summary>
    int TotalStoryMapPathsCount = 0;
    CYELineDrawer LineDrawer;
    /// <summary>
    /// CYELineDrawer.PathVertex entries, handed to LineDrawer.SetPath after each rebuild.
    /// </summary>
    ArrayList DrawPath = new ArrayList();
    /// <summary>
    /// Tile of the last battle marker RebuildDrawPath reached. LateUpdate moves the squad there
    /// once if it ends up off the route, then clears this field.
    /// </summary>
    CYETileController LastPossibleTile;
    /// <summary>
    /// Camera position captured in Awake; before the first rebuild, ReposSquad keeps the camera x
    /// at or right of this.
    /// </summary>
    Vector3 DefaultCameraPos;
    public CYESquadController CurrentSquad;
    [HideInInspector]
    public CYEStoryMapBattleController CurrentBattle;
    /// <summary>
    /// Stays false in the editor until play starts, so OnDrawGizmos keeps rebuilding in debug mode
    /// and area labels stay visible. At runtime this flag blanks those labels.
    /// </summary>
    bool WasAwake = false;
    [HideInInspector]
    public bool WasFirstRebuild = false;
    bool WasLateUpdate = false;

    /// <summary>
    /// Area queued for unlocking; LateUpdate unlocks it, redraws the whole route and clears this
    /// field.
    /// </summary>
    [HideInInspector]
    public CYEStoryMapAreaController AreaToUnlock;

    /// <summary>
    /// Camera x before smoothing; UpdateCameraPos moves it toward a target and clamps it, then
    /// eases CurrentCameraPosition toward it.
    /// </summary>
    [HideInInspector]
    public float CameraPosX;
    [HideInInspector]
    public float PrevCameraPosX;
    /// <summary>
    /// Camera x held while KeepDrag is set; 0 means no value has been captured yet, so an actual
    /// hold position of exactly 0 gets recaptured.
    /// </summary>
    [HideInInspector]
    public float NextCameraPosX = 0.0f;

    /// <summary>
    /// Mean x of the player squads, set in Update; -666 means unknown, and then the camera does not
    /// follow the player.
    /// </summary>
    [HideInInspector]
    public float PlayerPosX = -666.0f;
    /// <summary>
    /// Explicit camera target x that takes priority over PlayerPosX; -666 means none, which
    /// ResetTarget restores.
    /// </summary>
    [HideInInspector]
    public float TargetPosX = -666.0f;
    [HideInInspector]
    public bool IsSomeFreshTarget = false;

    /// <summary>
    /// While set, the lerped camera path holds CameraPosX at NextCameraPosX except while DuringDrag
    /// is set. The flag also keeps DragMapSwitchTime from growing.
    /// </summary>
    [HideInInspector]
    public bool KeepDrag = false;
    [HideInInspector]
    public bool DuringDrag = false;
    /// <summary>
    /// Seconds in the range 0..2. Divided by 2, it becomes the per-call fraction by which
    /// CameraPosX moves toward its target.
    /// </summary>
    float DragMapSwitchTime = 1.0f;
    /// <summary>
    /// Count of lerped UpdateCameraPos calls to wait after a snap (doLerp false) before
    /// DragMapSwitchTime may start growing again.
    /// </summary>
    int DragMapTick = 0;

    /// <summary>
    /// CurrentCameraPosition as it stood at the end of the previous LateUpdate.
    /// </summary>
    [HideInInspector]
    public Vector3 LastCameraPosition;
    /// <summary>
    /// Camera position being smoothed; LateUpdate writes it to Camera.main once, at its very end.
    /// </summary>
    [HideInInspector]
    public Vector3 CurrentCameraPosition;

    /// <summary>
    /// Reused scratch vector for the eased camera goal, so no new vector is made each frame.
    /// </summary>
    Vector3 NewCameraPos = new Vector3();
    /// <summary>
    /// Squad's position at Start; ReposSquad falls back to the tile here when the requested
    /// position has no tile.
    /// </summary>
    Vector3 DefaultSquadPos = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Recomputed each Update and forced on in LateUpdate while the battle panel is open; it raises
    /// the easing rates in UpdateCameraPos.
    /// </summary>
    bool DoFastCameraMove = false;

    public GameObject StoryBattlesContainer;

    static Comparison<CYETileController> cs = null;

    /// <summary>
    /// Must carry a CYEFadeOutTile component; if it is unset, UpdateFadeTiles does nothing.
    /// </summary>
    public GameObject FadeTilePrefab;
    [HideInInspector]
    public bool DoUpdateFadeTiles;

    public GameObject ExclamationMarkPrefab;

    public float UnlocekdAreaTileMorphSpeed = 0.5f;

    void Awake()
    {
        this.WasAwake = true;

        // The line drawer is created once and parented to this object, so it shows the route that
        // RebuildDrawPath passes to SetPath.
        this.LineDrawer = GameObject.Instantiate(CYEMainConfig.Get().InputSettings.StoryMapLineDrawerPrefab).GetComponent<CYELineDrawer>();
        this.LineDrawer.transform.parent = this.transform;

        this.CurrentCameraPosition = this.DefaultCameraPos = Camera.main.transform.position;

        // Respect points are reset and then summed from every visited battle's
        // ObtainedRespectPoints, so loading the map again does not count them twice.
        CYEGameStateController.Get().CurrentCampaign.RespectPoints = 0;
        if (CYEGameStateController.Get().CurrentCampaign.VisitedBattles != null)
        {
            foreach (CYEBattleState state in CYEGameStateController.Get().CurrentCampaign.VisitedBattles)
            {
                CYEGameStateController.Get().CurrentCampaign.RespectPoints += state.ObtainedRespectPoints;
            }
        }        
    }

    void Start()
    {
        // AllSquads is a linked list, and the first entry is taken as the controlled squad;
        // LateUpdate re-reads it every frame.
        if (CYEWorldController.Get().AllSquads.Count > 0)
        {
            this.CurrentSquad = CYEWorldController.Get().AllSquads.First.Value;
            
            if(this.CurrentSquad != null)
            {
                this.DefaultSquadPos = this.CurrentSquad.transform.position;
            }
        }
        if(this.CurrentSquad != null && this.CurrentSquad.SquadTile != null)
        {
            this.CurrentBattle = this.CurrentSquad.SquadTile.StoryBattleOnTile;
        }
    }

    /// <summary>
    /// Teleports the current squad onto the tile at newPos, firing exit and enter on the tiles and
    /// shifting its people by the same offset. If no tile lies at newPos, it uses the tile at
    /// DefaultSquadPos and stores that as the campaign's last position. If there is no tile there
    /// either, it logs an error and changes nothing.
    /// </summary>
    void ReposSquad(Vector3 newPos)
    {
        if (this.CurrentSquad != null)
        {
            CYETileController oldTile = CYEWorldController.Get().GetTileControllerAt(newPos);
            if (oldTile == null)
            {
                oldTile = CYEWorldController.Get().GetTileControllerAt(this.DefaultSquadPos);
                if (oldTile != null)
                {
                    newPos = oldTile.transform.position;
                    CYEGameStateController.Get().CurrentCampaign.LastWorldMapPlayerPos = oldTile.transform.position;
                }
                else
                {
                    Debug.LogError("No Tile For New Squad Pos " + newPos);
                    return;
                }
            }
            
            // oldTile is reused here for the tile the squad stands on now, which is the one it
            // leaves; the lookup above only checked the destination.
            oldTile = CYEWorldController.Get().GetTileControllerAt(this.CurrentSquad.transform.position);
            Vector3 moveOffset = newPos - this.CurrentSquad.transform.position;

            Debug.Log("ReposSquad: newPos " + newPos);

            // Exit must fire before the position changes and enter after it, so each tile sees the
            // squad's position consistent with the event.
            if (oldTile != null)
            {
                oldTile.OnSquadExit(this.CurrentSquad);
            }

            this.CurrentSquad.transform.position = newPos;
            
            CYETileController newTile = CYEWorldController.Get().GetTileControllerAt(this.CurrentSquad.transform.position);
            if (newTile != null)
            {
                newTile.OnSquadEnter(this.CurrentSquad);
            }

            this.CurrentSquad.UpdateSquadTile();
            
            // Each person's position, StartPos and DestPos move by the same offset, so a walk
            // already in progress continues relative to the new tile. For example, moving from
            // (2,0) to (5,1) adds (3,1) to all three.
            foreach (CYESquadPersonController p in this.CurrentSquad.People)
            {
                p.transform.position += moveOffset;
                p.StartPos += moveOffset;
                p.DestPos += moveOffset;
            }
            foreach (CYESquadPersonController p in this.CurrentSquad.InactivePeople)
            {
                p.transform.position += moveOffset;
                p.StartPos += moveOffset;
                p.DestPos += moveOffset;
            }
        }

        if(this.CurrentSquad != null)
        {
            // Before the first rebuild, the camera x becomes the larger of the Awake camera x and
            // the squad x, so the view never starts left of its scene position.
            if (!WasFirstRebuild)
            {
                this.CurrentCameraPosition = new Vector3(Mathf.Max(this.DefaultCameraPos.x, this.CurrentSquad.transform.position.x), this.CurrentCameraPosition.y, this.CurrentCameraPosition.z);
            }
            else if (!IsInitialized())
            {
                this.CurrentCameraPosition = new Vector3(this.CurrentSquad.transform.position.x, this.CurrentCameraPosition.y, this.CurrentCameraPosition.z);
            }
            if (this.CurrentSquad.SquadFlag != null)
            {
                this.CurrentSquad.SquadFlag.transform.position = this.CurrentSquad.transform.position;
            }
            // Recomputes the people's mean position right away; Update reads AvargePeoplePosition
            // for PlayerPosX on the next frame.
            this.CurrentSquad.CalculateAvargePeoplePosition(true);
        }
    }

    void Update()
    {
        // Everything below needs the map that the first LateUpdate builds, so nothing runs until
        // then.
        if (!this.WasFirstRebuild)
        {
            return;
        }

        this.DoFastCameraMove = false;
        if (this.CurrentSquad == null ||
            (this.CurrentSquad != null && this.CurrentSquad.IsDuringControll))
        {
            this.DoFastCameraMove = true;
        }

        // PlayerPosX starts at the current squad's x, which is kept only when no player squad
        // qualifies in the loop below; the first qualifying squad replaces it, because its weight
        // is 0.
        if(this.CurrentSquad != null)
        {
            this.PlayerPosX = this.CurrentSquad.transform.position.x;

            if(this.CurrentSquad.People.Count <= 0)
            {
                CYEWorldController.Get().StoryMapController.ResetTarget();
            }
        }

        // Running mean over PLAYER1 squads not under control: new = (old * n + x) / (n + 1). For
        // squads at 4 and 8, the first gives 4 and the second gives (4 * 1 + 8) / 2 = 6.
        int playerSquadsCount = 0;
        foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
        {
            if (s.Player == CYE_PLAYER.PLAYER1 &&
                !s.IsDuringControll)
            {
                this.PlayerPosX = (this.PlayerPosX * playerSquadsCount + s.AvargePeoplePosition.x) / (playerSquadsCount + 1);

                playerSquadsCount++;
            }
        }
                
        // When there is no squad, or its tile has no battle, the campaign's current battle is
        // cleared so the next load does not restore to a battle.
        if (this.CurrentSquad == null ||
            (this.CurrentSquad.SquadTile && this.CurrentSquad.SquadTile.StoryBattleOnTile == null))
        {
            if (CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID != null)
            {
                CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID = String.Empty;
                CYEGameStateController.Get().CurrentCampaign.IsCurrentStoryBattle = false;
            }
        }

        if (this.CurrentSquad != null && this.CurrentSquad.SquadTile)
        {
            // Saved every frame; the first LateUpdate after a load uses it to put the squad and
            // camera back.
            CYEGameStateController.Get().CurrentCampaign.LastWorldMapPlayerPos = this.CurrentSquad.transform.position;

            if (CYEStoryMapUI.Get() && CYEStoryMapUI.Get().IsBattlePanelActive())
            {
                // The battle panel closes once the squad has left the battle tile or has no active
                // people left.
                if (this.CurrentSquad.SquadTile.StoryBattleOnTile == null ||
                    this.CurrentSquad.ActiveCount <= 0.0f)
                {
                    CYEStoryMapUI.Get().SetGamePanelActive(true);

                    Debug.Log("HideBattlePanel() 2");
                    CYEStoryMapUI.Get().HideBattlePanel();
                }
            }

            // EarnBeerTributes is called on every Update while the squad stands on a village
            // battle tile.
            if (this.CurrentSquad.SquadTile != null &&
                this.CurrentSquad.SquadTile.StoryBattleOnTile != null &&
                this.CurrentSquad.SquadTile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>() != null)
            {
                CYEStoryMapVillage village = this.CurrentSquad.SquadTile.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>();

                bool earnedBeerTributes = village.EarnBeerTributes();
            }
        }

        if (this.DoRebuildDrawPath)
        {
            // Each frame adds at most 1/30 s, so one long frame cannot reveal several markers at
            // once.
            this.RebuildDrawPathCounter += Mathf.Clamp(Time.deltaTime, 0.0f, 1.0f / 30.0f);
            if (this.RebuildDrawPathCounter >= CurrentNewPathBuildingInterval)
            {
                this.RebuildDrawPathCounter -= CurrentNewPathBuildingInterval;
                // The interval grows with the share of new markers already drawn, squared. With
                // NewPathBuildingInterval 0.35, 4 new markers and 2 drawn: ratio 0.5, squared
                // 0.25, interval 0.35 + 0.25 * 0.25 = 0.4125. A count of 0 or less becomes 1, so
                // the division is never by zero.
                float newPathsCount = this.TotalStoryMapPathsCount - this.PrevTotalStoryMapPathsCount;
                if (newPathsCount <= 0.0f) newPathsCount = 1.0f;
                float defPathsCount = this.PrevStoryMapPathsCount - this.PrevTotalStoryMapPathsCount;
                CurrentNewPathBuildingInterval = Mathf.Lerp(NewPathBuildingInterval, 0.6f, Mathf.Pow(Mathf.Clamp(defPathsCount / newPathsCount, 0.0f, 1.0f), 2.0f));
                // The argument is true here, since the early return ensures the first rebuild is
                // done, so each call reveals at most one more marker.
                this.RebuildDrawPath(IsInitialized());
            }
        }
        else
        {
            // While no growth is running, the drawn count stays in sync with DrawPath, so the next
            // growth starts from what is shown.
            if (IsInitialized())
            {
                this.LastIgnoreCount = 0;
                this.PrevStoryMapPathsCount = DrawPath.Count;
            }
        }
    }

    /// <summary>
    /// Starts the step-by-step growth of the drawn route from the current total as its baseline. It
    /// does nothing while no path markers have been collected.
    /// </summary>
    public void SetNewRebuildDrawPathTime()
    {
        if (this.StoryMapPaths != null && this.StoryMapPaths.Count > 0)
        {
            this.PrevTotalStoryMapPathsCount = this.TotalStoryMapPathsCount;
            this.DoRebuildDrawPath = true;
            CurrentNewPathBuildingInterval = NewPathBuildingInterval;
            this.RebuildDrawPathCounter = 0.0f;
            this.LastIgnoreCount = 0;
        }
    }

    void LateUpdate()
    {
        // The area is unlocked here, and the route redrawn in full, before any camera or squad
        // work in this frame.
        if (this.AreaToUnlock)
        {
            this.AreaToUnlock.SetIsUnlockedState(true, true);
            CYEWorldController.Get().StoryMapController.RebuildDrawPath(true);
            this.AreaToUnlock = null;
        }

        if (CYEWorldController.Get().AllSquads.Count > 0)
        {
            this.CurrentSquad = CYEWorldController.Get().AllSquads.First.Value;
        }

        // With the squad's People list empty, the sign of its x offset from the previous tile
        // becomes the lead direction: positive leads right, negative leads left.
        if (this.CurrentSquad != null &&
            this.CurrentSquad.PreviousTile != null && this.CurrentSquad.People.Count <= 0)
        {
            float x = this.CurrentSquad.transform.position.x - this.CurrentSquad.PreviousTile.transform.position.x;
            if (x != 0)
            {
                this.SetLastMoveDir(x);
            }
        }
        // While the battle panel is open and the game is not paused, the camera leads right and
        // eases fast.
        if (this.CurrentSquad != null &&
            CYEStoryMapUI.Get() &&
            CYEStoryMapUI.Get().BattlePanel &&
            CYEStoryMapUI.Get().IsBattlePanelActive() && Time.timeScale > 0.0f)
        {
            this.SetLastMoveDir(1.0f);
            this.DoFastCameraMove = true;
        }

        UpdateCameraPos();

        if (this.CurrentSquad != null  && this.CurrentSquad.SquadTile)
        {
            this.CurrentBattle = this.CurrentSquad.SquadTile.StoryBattleOnTile;
        }

        if (!this.WasFirstRebuild)
        {
            // The first rebuild runs here rather than in Start, so every other object's Start has
            // already run.
            this.RebuildWorldMap();

            // A saved position whose z is 666 counts as none saved, and the squad is then placed
            // on the battle named CurrentBattleNameID, if set.
            if(this.CurrentSquad != null && CYEGameStateController.Get().CurrentCampaign.LastWorldMapPlayerPos.z != 666.0f)
            {
                ReposSquad(CYEGameStateController.Get().CurrentCampaign.LastWorldMapPlayerPos);

                this.CameraPosX = CYEGameStateController.Get().CurrentCampaign.LastWorldMapPlayerPos.x;
                this.CurrentCameraPosition = new Vector3(this.CameraPosX, this.CurrentCameraPosition.y, this.CurrentCameraPosition.z);
                UpdateCameraPos(false);
            }
            else if(CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID != null && CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID != String.Empty)
            {
                // The battle is found by comparing each container child's GameObject name with the
                // saved ID.
                foreach (Transform tr in this.StoryBattlesContainer.transform)
                {
                    CYEStoryMapBattleController battle = tr.GetComponent<CYEStoryMapBattleController>();
                    if (battle.name == CYEGameStateController.Get().CurrentCampaign.CurrentBattleNameID)
                    {
                        ReposSquad(battle.transform.position);

                        this.CameraPosX = battle.transform.position.x;
                        this.CurrentCameraPosition = new Vector3(this.CameraPosX, this.CurrentCameraPosition.y, this.CurrentCameraPosition.z);
                        UpdateCameraPos(false);
                        break;
                    }
                }
            }
            
            this.WasFirstRebuild = true;
        }

        this.LastCameraPosition = this.CurrentCameraPosition;

        if(this.DoUpdateFadeTiles)
        {
            this.UpdateFadeTiles();
            this.DoUpdateFadeTiles = false;
        }

        // Once per RebuildDrawPath, a squad standing on an enemy tile outside any unlocked area,
        // with no active battle and no path marker there, is moved back to the last reachable
        // battle tile.
        if (this.WasFirstRebuild &&
            this.LastPossibleTile != null &&
            this.CurrentSquad && this.CurrentSquad.SquadTile &&
            this.CurrentSquad.SquadTile.Player != this.CurrentSquad.Player &&
            !this.CurrentSquad.SquadTile.IsUnlockedStoryMapArea)
        {
            if (this.CurrentSquad.SquadTile.StoryBattleOnTile == null ||
                (this.CurrentSquad.SquadTile.StoryBattleOnTile != null &&
                 !this.CurrentSquad.SquadTile.StoryBattleOnTile.isActiveAndEnabled))
            {
                if (this.CurrentSquad.SquadTile.StoryMapPathController == null)
                {
                    this.ReposSquad(this.LastPossibleTile.transform.position);
                    this.CameraPosX = this.LastPossibleTile.transform.position.x;
                    this.CurrentCameraPosition = new Vector3(this.CameraPosX, this.CurrentCameraPosition.y, this.CurrentCameraPosition.z);
                    this.LastPossibleTile = null;
                }
            }
        }

        if (WasFirstRebuild)
        {
            WasLateUpdate = true;
        }

        // The camera is written only here, once per frame, after all moves and snaps above.
        Camera.main.transform.position = this.CurrentCameraPosition;
    }

    /// <summary>
    /// Eases CameraPosX toward TargetPosX, or toward PlayerPosX plus the lead offset, then clamps
    /// it to the world bounds and eases CurrentCameraPosition toward it. A call with doLerp false
    /// pauses the x easing and makes the position step nearly jump. Only unscaled time is used, so
    /// the camera still moves while the game is paused.
    /// </summary>
    public void UpdateCameraPos(bool doLerp = true)
    {
        // Nothing happens before the first rebuild or in the first 0.1 unscaled seconds after the
        // world woke.
        if (!WasFirstRebuild ||
            CYEWorldController.Get().UnscaledTimeSinceAwake <= 0.1f)
        {
            return;
        }

        // A snap zeroes DragMapSwitchTime and delays its regrowth by four lerped calls, so divider
        // starts at 0 and the x easing resumes gradually.
        if (!doLerp)
        {
            DragMapTick = 4;
            DragMapSwitchTime = 0.0f;
        }
        else
        {
            DragMapTick--;
        }

        // DragMapSwitchTime grows toward 2 only when the tick has expired, the call is lerped and
        // no drag is held; otherwise it shrinks toward 0. For example, one second after growth
        // resumes, divider is 0.5, so CameraPosX covers half the remaining distance each call.
        if (DragMapTick <= 0 &&
           doLerp && !KeepDrag)
        {
            DragMapSwitchTime += Time.unscaledDeltaTime;
            if (DragMapSwitchTime >= 2.0f)
            {
                DragMapSwitchTime = 2.0f;
            }
        }
        else 
        {
            DragMapSwitchTime = Mathf.Clamp(DragMapSwitchTime - Time.unscaledDeltaTime, 0.0f, 2.0f);
        }
        float divider = DragMapSwitchTime / 2.0f;

        // The lead direction eases at 4 per second in fast mode and 2 otherwise, so flipping
        // direction swings the camera smoothly.
        this.LerpedLastMoveDir = Mathf.Lerp(this.LerpedLastMoveDir, this.LastMoveDir, Time.unscaledDeltaTime * ((this.DoFastCameraMove) ? 4 : 2));

        if (this.TargetPosX != -666.0f)
        {
            this.CameraPosX = Mathf.Lerp(this.CameraPosX, this.TargetPosX, divider);
        }
        else
        {
            this.IsSomeFreshTarget = false;
            if (this.PlayerPosX != -666.0f)
            {
                this.CameraPosX = Mathf.Lerp(this.CameraPosX, this.PlayerPosX + this.CameraOffsetForMoveDir * this.LerpedLastMoveDir, divider);
            }
        }

        // On the first held call NextCameraPosX captures the current x; later held calls pin
        // CameraPosX to it unless a drag is in progress.
        if (doLerp && KeepDrag)
        {
            if (this.NextCameraPosX != 0.0f)
            {
                if (!DuringDrag)
                {
                    this.CameraPosX = this.NextCameraPosX;
                }
            }
            else
            {
                this.NextCameraPosX = this.CameraPosX;
            }
        }

        // Visible width in world units, measured between the screen's bottom-left and top-right
        // corners.
        float visiblePosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)).x - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;

        // The camera centre stays at least a third of the view width inside the global bounds on
        // each side. For bounds 0..100 and width 30, CameraPosX is clamped to about 10..90.
        float clampCamPosX = Mathf.Clamp(this.CameraPosX, CYEWorldController.Get().GlobalBounds.min.x + visiblePosition * 0.333f, CYEWorldController.Get().GlobalBounds.max.x - visiblePosition * 0.3333f);
        this.CameraPosX = clampCamPosX;

        if (this.LerpedMaxXVisiblePos <= -666.0f)
        {
            this.LerpedMaxXVisiblePos = CYEWorldController.Get().GlobalBounds.max.x;
        }
        // With the battle panel closed, a second clamp against LerpedMaxXVisiblePos can only pull
        // the camera left. The limit eases toward MaxXVisiblePos by at most 1/60 of the gap per
        // call.
        if (CYEStoryMapUI.Get() && !CYEStoryMapUI.Get().IsBattlePanelActive())
        {
            clampCamPosX = Mathf.Clamp(this.CameraPosX, CYEWorldController.Get().GlobalBounds.min.x + visiblePosition * 0.333f, this.LerpedMaxXVisiblePos - visiblePosition * 0.3333f);
            if (clampCamPosX < this.CameraPosX)
            {
                this.CameraPosX = clampCamPosX;
            }

            if (this.MaxXVisiblePos != -666.0f)
            {
                this.LerpedMaxXVisiblePos = Mathf.Lerp(this.LerpedMaxXVisiblePos, this.MaxXVisiblePos, Mathf.Clamp(Time.unscaledDeltaTime * 3.0f, 0.0f, 1.0f / 60.0f));
            }
        }
        else
        {
            // With the panel open or no UI, the limit is raised to at least the camera's right
            // third, so it never pulls the camera back.
            this.LerpedMaxXVisiblePos = Mathf.Max(this.MaxXVisiblePos, this.CurrentCameraPosition.x + visiblePosition * 0.3333f);
        }

        this.NewCameraPos.x = this.CameraPosX;
        this.NewCameraPos.y = this.CurrentCameraPosition.y;
        this.NewCameraPos.z = this.CurrentCameraPosition.z;

        // The rate factor is the distance to the goal times 0.1, floored at 1. At 30 units away it
        // is 3, giving dt * 3 * 3 per frame in fast mode, so far targets close quickly.
        float camMoveLerpTime = Mathf.Max((this.CurrentCameraPosition - this.NewCameraPos).magnitude, 10.0f) * 0.1f;
        if(doLerp)
        {
            this.CurrentCameraPosition = Vector3.Lerp(this.CurrentCameraPosition, this.NewCameraPos, Mathf.Clamp(Time.unscaledDeltaTime * camMoveLerpTime * (this.DoFastCameraMove ? 3 : 2), 0.0f, 1.0f));
        }
        else
        {
            // A snap leaves divider at 0, so the multiplier is 100. At 60 frames per second that
            // gives 0.0167 * 1 * 100 ≈ 1.67, clamped to 1, which is an instant jump.
            this.CurrentCameraPosition = Vector3.Lerp(this.CurrentCameraPosition, this.NewCameraPos, Mathf.Clamp(Time.unscaledDeltaTime * camMoveLerpTime * (1.0f + (99.0f * (1.0f - divider))), 0.0f, 1.0f));
        }
    }

    /// <summary>
    /// Rebuilds all map data from the scene. It numbers the active path markers and maps battles
    /// onto them, collects areas, their tiles and border edges, fills the gap between consecutive
    /// markers when they are far apart, and snaps each marker onto its tile, moving it under that
    /// tile. With onlyDebug it changes no battles, moves no markers, and only draws debug lines
    /// between them.
    /// </summary>
    public void RebuildWorldMap(bool onlyDebug = false)
    {
        this.DrawPath.Clear();
        this.StoryMapAreas.Clear();
        this.StoryMapEdgesOfAreas.Clear();
        this.StoryMapPaths.Clear();

        // A child named "StoryPath" is required, because its childCount is read before the null
        // check further down.
        Transform storyPath = this.gameObject.transform.FindChild("StoryPath");
        int childrenCount = storyPath.childCount;

        int battleIdCounter = 0;
        int pathIdCounter = 0;
        for (int i = 0; i < childrenCount; i++)
        {
            CYEStoryMapPathController pathController = ((Component)storyPath.transform.GetChild(i)).GetComponent<CYEStoryMapPathController>();
            if (pathController != null && pathController.isActiveAndEnabled)
            {
                pathController.name = "Path " + pathIdCounter.ToString();
                pathIdCounter++;
                pathController.BattleID = -1;
                // Battle markers take BattleID 0, 1, 2… in child order, and battle n is the n-th
                // child of StoryBattlesContainer. Each battle is moved onto its marker, and its
                // required respect is only ever raised to the marker's value.
                if (pathController.IsBattle)
                {
                    pathController.BattleID = battleIdCounter;
                    battleIdCounter++;
                    if (!onlyDebug)
                    {
                        Transform battleTransform = null;
                        if (pathController.BattleID < this.StoryBattlesContainer.transform.childCount)
                        {
                            battleTransform = this.StoryBattlesContainer.transform.GetChild(pathController.BattleID);
                        }
                        if (battleTransform != null)
                        {
                            CYEStoryMapBattleController battleController = battleTransform.GetComponent<CYEStoryMapBattleController>();
                            if (battleController != null)
                            {
                                battleController.Reposition(pathController.transform.position);
                                if(pathController.RequairedRespectPoints > battleController.RequairedRespectPoints)
                                {
                                    battleController.RequairedRespectPoints = pathController.RequairedRespectPoints;
                                    battleController.UpdateTexts();
                                }
                            }
                        }
                    }
                }
            }
        }

        // Only direct children of the "Tiles" object are taken as areas; a child without an area
        // component still adds null, which the loops below skip.
        Transform tilesContainer = GameObject.Find("Tiles").transform;
        foreach (Transform tilesArea in tilesContainer)
        {
            CYEStoryMapAreaController tilesAreaController = tilesArea.GetComponent<CYEStoryMapAreaController>();
            if (tilesArea != null &&
                tilesArea.parent != null && tilesArea.parent.name == "Tiles")
            {
                StoryMapAreas.Add(tilesAreaController);
            }
        }
        CYEStoryMapBattleController currentVisitedBattle = null;

        // IDs run 0, 1, 2… over non-null areas, and each area is renamed to its ID.
        int areaIdCounter = -1;
        foreach (CYEStoryMapAreaController areaController in this.StoryMapAreas)
        {
            if (areaController == null)
            {
                continue;
            }

            areaIdCounter++;
            areaController.WorldMapAreaID = areaIdCounter;
            areaController.name = areaIdCounter.ToString();
            areaController.TilesInArea.Clear();

            Transform tilesInArea = areaController.transform.FindChild("StoryTiles");
            if (tilesInArea == null)
            {
                continue;
            }

            Vector3 textTilesMidPos = Vector3.zero;
            int textTilesMidPosTilesCount = 0;
            foreach (Transform tileInArea in tilesInArea)
            {
                CYETileController tileController = tileInArea.GetComponent<CYETileController>();
                if (tileController)
                {
                    areaController.TilesInArea.Add(tileController);

                    if (tileController.StoryBattleOnTile)
                    {
                        // A regular battle, one that is neither bonus nor village, gets the area
                        // it stands in as its StoryAreaToUnlock.
                        if (!tileController.StoryBattleOnTile.GetComponent<CYEStoryMapBonusBattleController>() &&
                            !tileController.StoryBattleOnTile.GetComponent<CYEStoryMapVillage>())
                        {
                            tileController.StoryBattleOnTile.StoryAreaToUnlock = areaController;
                        }
                        tileController.StoryBattleOnTile.UpdateBattleState();

                        // After the loop this holds the last won battle in area and tile order,
                        // used below to place a squad that is off the route.
                        if (tileController.StoryBattleOnTile.BattleState != null &&
                            tileController.StoryBattleOnTile.BattleState.WasWon)
                        {
                            currentVisitedBattle = tileController.StoryBattleOnTile;
                        }
                    }

                    if (areaController.IsUnlocked)
                    {
                        tileController.IsUnlockedStoryMapArea = true;
                    }

                    textTilesMidPos += tileController.transform.position;
                    textTilesMidPosTilesCount++;

                    int pX = 0;
                    int pY = 0;
                    // Visits the four side neighbours only: skipping |pX| == |pY| drops the centre
                    // and the diagonals.
                    for (pX = -1; pX <= 1; pX++)
                    {
                        for (pY = -1; pY <= 1; pY++)
                        {
                            if (Mathf.Abs(pX) == Mathf.Abs(pY)) continue;

                            Vector3 areaCheckTilePos = tileController.transform.position + new Vector3(pX, pY, 0.0f);
                            CYETileController tileControllerInArea = null;
                            foreach (Transform tileInAreaMore in tilesInArea)
                            {
                                if (tileInArea != tileInAreaMore && tileInAreaMore.position == areaCheckTilePos)
                                {
                                    tileControllerInArea = tileInAreaMore.GetComponent<CYETileController>();
                                    break;
                                }
                            }
                            // A missing same-area neighbour marks a border. Rotating the
                            // centre-to-centre segment 90° about its midpoint turns it into the
                            // shared side: tile (0,0) with neighbour (1,0) gives the edge
                            // (0.5,-0.5) to (0.5,0.5).
                            if (!tileControllerInArea)
                            {
                                CYEStoryMapEdgeOfArea edge = new CYEStoryMapEdgeOfArea();
                                edge.Start = tileController.transform.position;
                                edge.End = areaCheckTilePos;

                                Vector3 edgeCenter = (edge.Start + edge.End) * 0.5f;
                                edge.Start = CYEWorldController.RotatePointAroundPivot(edge.Start, edgeCenter, Quaternion.Euler(0.0f, 0.0f, 90.0f));
                                edge.End = CYEWorldController.RotatePointAroundPivot(edge.End, edgeCenter, Quaternion.Euler(0.0f, 0.0f, 90.0f));

                                bool isg = true;
                                // Only exact matches in the same direction count as duplicates.
                                foreach (CYEStoryMapEdgeOfArea ea in this.StoryMapEdgesOfAreas)
                                {
                                    if (ea.Start == edge.Start && ea.End == edge.End)
                                    {
                                        isg = false;
                                        break;
                                    }
                                }
                                if (isg)
                                {
                                    StoryMapEdgesOfAreas.Add(edge);
                                }
                            }
                        }
                    }
                }
            }

            // Labels that are direct children of the area show its name at the mean tile position
            // in the editor; at runtime their text is cleared.
            if (textTilesMidPosTilesCount > 0)
            {
                textTilesMidPos /= textTilesMidPosTilesCount;

                TextMesh[] texts = areaController.gameObject.GetComponentsInChildren<TextMesh>();
                if (texts.Length > 0)
                {
                    foreach (TextMesh text in texts)
                    {
                        if (text.transform.parent != areaController.transform)
                            continue;

                        if(this.WasAwake)
                        {
                            text.text = String.Empty;
                        }
                        else
                        {
                            text.text = areaController.gameObject.name;
                            text.transform.position = textTilesMidPos;
                        }
                    }
                }
            }
        }

        if (storyPath != null &&
            storyPath.gameObject.GetActive())
        {
            bool DrawedFirstPath = false;
            CYEStoryMapPathController previousPath = null;
            Vector3 previousPathDir = Vector3.zero;

            bool DrawedFirstPath2 = false;
            CYEStoryMapPathController nextPath = null;
            Vector3 nextPathDir = Vector3.zero;

            bool dCorrection = false;

            childrenCount = storyPath.transform.GetChildCount();

            // When two consecutive active markers are more than √2 apart, a clone of the earlier
            // one goes on the tile √2 units toward the later one. It is inserted at index i with
            // its links cleared and becomes the new "previous", so the same later marker is
            // checked again until the gap is at most one diagonal step.
            if (!onlyDebug)
            {
                CYEStoryMapPathController prevController = null;

                for (int i = 0; i < childrenCount; i++)
                {
                    CYEStoryMapPathController pathController = ((Component)storyPath.transform.GetChild(i)).GetComponent<CYEStoryMapPathController>();
                    if (pathController != null && pathController.isActiveAndEnabled)
                    {
                        if (prevController)
                        {
                            Vector3 directCorrection = pathController.transform.position - prevController.transform.position;

                            if (directCorrection.magnitude > Mathf.Sqrt(2.0f))
                            {
                                Vector3 betweenPathPos = prevController.transform.position + directCorrection.normalized * Mathf.Sqrt(2.0f);

                                CYETileController middleCorrection = CYEWorldController.Get().GetTileControllerAt(betweenPathPos);
                                if (middleCorrection)
                                {
                                    GameObject newMiddlePath = GameObject.Instantiate(prevController.gameObject, middleCorrection.transform.position, Quaternion.identity) as GameObject;
                                    if (newMiddlePath)
                                    {
                                        newMiddlePath.transform.parent = storyPath.transform;
                                        newMiddlePath.transform.SetSiblingIndex(i);

                                        CYEStoryMapPathController newMiddlePathController = newMiddlePath.GetComponent<CYEStoryMapPathController>();

                                        newMiddlePathController.PreviousPath = null;
                                        newMiddlePathController.NextPath = null;
                                        childrenCount++;

                                        prevController = newMiddlePathController;

                                        continue;
                                    }
                                }
                            }
                        }

                        prevController = pathController;
                    }
                }
            }

            Color debugColor = Color.white;

            // previousPath and nextPath come from a marker's own links when those are set, and
            // otherwise carry over from earlier iterations.
            for (int i = 0; i < childrenCount; i++)
            {
                CYEStoryMapPathController pathController = ((Component)storyPath.transform.GetChild(i)).GetComponent<CYEStoryMapPathController>();
                if (pathController != null && pathController.isActiveAndEnabled)
                {
                    if (pathController.PreviousPath)
                    {
                        CYEStoryMapPathController previousPC = pathController.PreviousPath.GetComponent<CYEStoryMapPathController>();
                        if (previousPC)
                        {
                            previousPath = previousPC;
                        }
                    }
                    if (previousPath)
                    {
                        previousPathDir = previousPath.transform.position;
                        DrawedFirstPath = true;
                    }

                    if(pathController.NextPath)
                    {
                        CYEStoryMapPathController nextPC = pathController.NextPath.GetComponent<CYEStoryMapPathController>();
                        if (nextPC)
                        {
                            nextPath = nextPC;
                        }
                    }
                    if (nextPath)
                    {
                        nextPathDir = nextPath.transform.position;
                        DrawedFirstPath2 = true;
                    }

                    // Debug mode draws each segment shortened by 0.2 at both ends, lasting one
                    // second.
                    if (onlyDebug)
                    {
                        Vector3 dirPoint1 = Vector3.zero;
                        Vector3 dirPoint2 = Vector3.zero;
                        if (DrawedFirstPath)
                        {
                            dirPoint1 = pathController.transform.position;
                            dirPoint2 = previousPathDir;
                        }
                        if (DrawedFirstPath2)
                        {
                            dirPoint1 = pathController.transform.position;
                            dirPoint2 = nextPathDir;
                        }
                        if (DrawedFirstPath || DrawedFirstPath2)
                        {
                            Vector3 dir = dirPoint2 - dirPoint1;
                            float length = dir.magnitude;
                            dir = dir.normalized;

                            Debug.DrawLine(dirPoint1 + dir * 0.2f, dirPoint1 + dir * (length - 0.2f), debugColor, 1.0f);
                        }

                        previousPathDir = pathController.transform.position;
                        DrawedFirstPath = true;
                    }
                    else
                    {
                        // The marker is snapped to the tile grid before the tile lookup, so only a
                        // marker that lands on a tile is added.
                        pathController.transform.position = CYEWorldController.Get().SnapToEveryTile(pathController.transform.position);

                        CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(pathController.transform.position);

                        CYELineDrawer.PathVertex pathVertex = new CYELineDrawer.PathVertex();

                        pathVertex.Position = pathController.transform.position;
                        pathVertex.Correct = true;

                        if (tileController)
                        {
                            if (!dCorrection)
                            {
                                this.DrawPath.Add(pathVertex);
                            }

                            // Reparenting removes the marker from StoryPath's children, so
                            // childrenCount and i go down by one to read the next marker at the
                            // same index. CanEnterTile relies on this parent being the tile.
                            pathController.transform.parent = tileController.gameObject.transform;

                            tileController.StoryMapPathController = pathController;
                            childrenCount--;
                            i--;
                            StoryMapPaths.Add(pathController);
                            if (pathController.MySpriteRenderer)
                            {
                                pathController.MySpriteRenderer.gameObject.SetActive(false);
                            }
                            // The previous and current markers are linked in both directions here,
                            // overwriting any links set in the scene.
                            if (previousPath)
                            {
                                pathController.PreviousPath = previousPath.gameObject;
                                previousPath.NextPath = pathController.gameObject;
                            }
                        }
                    }

                    previousPath = pathController;
                }
            }
        }

        // When the squad stands on an enemy tile that matches no route vertex, it moves to the
        // last won battle, or else to the first vertex.
        if (this.CurrentSquad && this.CurrentSquad.SquadTile && this.CurrentSquad.SquadTile.Player != this.CurrentSquad.Player && this.DrawPath.Count > 0)
        {
            bool foundP = false;
            CYELineDrawer.PathVertex foundP1 = null;
            CYELineDrawer.PathVertex foundP2 = null;
            // foundP2 keeps the first vertex and foundP1 ends on the matching vertex or the last
            // one.
            foreach (CYELineDrawer.PathVertex pv in this.DrawPath)
            {
                if (foundP2 == null) foundP2 = pv;
                foundP1 = pv;
                if (pv.Position.x == this.CurrentSquad.transform.position.x &&
                    pv.Position.y == this.CurrentSquad.transform.position.y)
                {
                    foundP = true;
                    break;
                }
            }
            if (!foundP && foundP1 != null)
            {
                Vector3 repos = foundP1.Position;

                if(currentVisitedBattle != null)
                {
                    Debug.Log(currentVisitedBattle);
                    repos = currentVisitedBattle.transform.position;
                }
                else if(foundP2 != null)
                {
                    repos = foundP2.Position;
                }

                this.ReposSquad(repos);
            }
        }

        // The route is drawn at once: in full before the first rebuild, and one step past the
        // previous count after it.
        if (this.DrawPath.Count > 0)
        {
            if (LineDrawer)
            {
                this.RebuildDrawPath(IsInitialized());
            }
        }

        this.DoUpdateFadeTiles = true;
    }

    /// <summary>
    /// Time gathered toward the next growth step; Update subtracts each interval, so any remainder
    /// carries over.
    /// </summary>
    float RebuildDrawPathCounter = 0.0f;
    int LastIgnoreCount = 0;
    bool DoRebuildDrawPath = false;
    /// <summary>
    /// Interval in use for the current growth, recomputed by Update after each step and reset by
    /// SetNewRebuildDrawPathTime.
    /// </summary>
    float CurrentNewPathBuildingInterval = 0.35f;
    public float NewPathBuildingInterval = 0.35f;

    /// <summary>
    /// Rebuilds DrawPath by walking StoryMapPaths and stopping after the first marker whose
    /// battle's unlock area is still locked. With checkTilePlayer it draws at most
    /// PrevStoryMapPathsCount + 1 vertices, so repeated calls grow the line one marker at a time
    /// and stop growing once the count no longer changes.
    /// </summary>
    public void RebuildDrawPath(bool checkTilePlayer = false)
    {
        this.DrawPath.Clear();

        int nextSquadIgnore = this.PrevStoryMapPathsCount + 1;
        this.TotalStoryMapPathsCount = 0;

        bool finishedDrawing = false;
        
        foreach (CYEStoryMapPathController pathController in this.StoryMapPaths)
        {
            // Every marker in StoryMapPaths was added only when a tile was found under it, so the
            // lookup is expected to succeed.
            CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(pathController.transform.position);

            if (pathController.IsBattle && pathController.BattleID >= 0)
            {
                this.LastPossibleTile = tileController;
            }

            // Trace with PrevStoryMapPathsCount 3: the counter starts at 4 and lets 4 vertices
            // through before finishedDrawing is set, one more than before.
            if (!finishedDrawing && checkTilePlayer)
            {
                if (nextSquadIgnore <= 0)
                {
                    finishedDrawing = true;
                }
                nextSquadIgnore--;
            }

            if (!finishedDrawing)
            {
                CYELineDrawer.PathVertex pathVertex = new CYELineDrawer.PathVertex();

                pathVertex.Position = pathController.transform.position;
                pathVertex.Correct = true;

                this.DrawPath.Add(pathVertex);
            }

            // The total counts visited markers, drawn or not, up to and including the stop.
            this.TotalStoryMapPathsCount++;

            // The loop ends after the marker whose battle still guards a locked area, so that
            // battle is the last point reachable.
            if (tileController.StoryBattleOnTile != null
                && tileController.StoryBattleOnTile.StoryAreaToUnlock
                && !tileController.StoryBattleOnTile.StoryAreaToUnlock.IsUnlocked)
            {
                break;
            }
        }

        // A zero baseline is taken as the first run and set to this total, so Update's pacing
        // ratio starts at zero.
        if (this.PrevTotalStoryMapPathsCount == 0)
        {
            this.PrevTotalStoryMapPathsCount = this.TotalStoryMapPathsCount;
        }

        // A sound plays at the newest vertex only after the first rebuild and only when the line
        // grew.
        if (checkTilePlayer && this.WasFirstRebuild && this.DrawPath.Count > this.PrevStoryMapPathsCount)
        {
            CYESoundManager.Get().SpawnSound(CYEMainConfig.Get().InputSettings.AddingPathSound, ((CYELineDrawer.PathVertex)this.DrawPath[this.DrawPath.Count - 1]).Position, 1.0f, true, false, 0.0f, 0.0f, String.Empty, true, false);
        }
        // Growth goes on while the count changes. With 5 markers reachable and 3 drawn, calls draw
        // 4, then 5, then 5 again, and the unchanged count ends it.
        if (checkTilePlayer)
        {
            if (this.DrawPath.Count != this.PrevStoryMapPathsCount)
            {
                this.DoRebuildDrawPath = true;
            }
            else
            {
                this.DoRebuildDrawPath = false;
            }
        }
        this.PrevStoryMapPathsCount = this.DrawPath.Count;

        if (LineDrawer)
        {
            this.LineDrawer.SetPath(this.DrawPath);
        }
    }

    /// <summary>
    /// Places and removes fading overlays over areas, in StoryMapAreas order. An area is covered
    /// when the area before it is locked or just unlocked. Covered tiles next to the first such
    /// area, or next to unlocked tiles, get opacity 0.8, and the overlays are then stepped once
    /// more.
    /// </summary>
    public void UpdateFadeTiles()
    {
        if (!this.FadeTilePrefab)
        {
            return;
        }

        int currentAreaId = -1;
        bool fadeOut = false;
        CYEStoryMapAreaController lastUnlockedArea = null;
        CYEStoryMapAreaController fadeArea = null;
        bool foundLastUnlockedArea = false;
        bool fadeOutJustUnlockedArea = false;

        List<CYEFadeOutTile> FadeTiles = new List<CYEFadeOutTile>();

        int rightMapsUnlocked = 0;

        // A disabled margin generator is treated as absent, so no overlays are added along the
        // margins.
        CYEMarginGenerator marginGenerator = CYEWorldController.Get().GetComponent<CYEMarginGenerator>();
        if (marginGenerator != null && !marginGenerator.isActiveAndEnabled)
        {
            marginGenerator = null;
        }

        foreach (CYEStoryMapAreaController areaController in this.StoryMapAreas)
        {
            if (areaController == null)
            {
                continue;
            }

            currentAreaId++;
            if (fadeOut)
            {
                // Removes destroyed overlays, which compare equal to null, so an area whose
                // overlays are gone gets new ones.
                while (areaController.FadeTiles.Remove(null))
                { }

                if (areaController.FadeTiles.Count <= 0)
                {
                    foreach (CYETileController tileController in areaController.TilesInArea)
                    {
                        if (tileController)
                        {
                            GameObject fadeTileGo = GameObject.Instantiate(this.FadeTilePrefab, tileController.transform.position, Quaternion.identity) as GameObject;
                            CYEFadeOutTile fadeTile = fadeTileGo.GetComponent<CYEFadeOutTile>();
                            fadeTile.MyTile = tileController;
                            tileController.FadeOutTile = fadeTile;
                            areaController.FadeTiles.Add(fadeTile);

                            if (tileController.StoryBattleOnTile)
                            {
                                tileController.StoryBattleOnTile.gameObject.SetActive(false);
                            }

                            if (areaController.FadeTiles.Count > 0 && marginGenerator)
                            {
                                // k takes the values -1, 0 and 1: k 0 counts margin tiles directly
                                // right of the tile, while -1 and 1 extend overlays downward and
                                // upward into the margin.
                                int k = -1;
                                for (int i = 1; k <= i; k++)
                                {
                                    bool withoutMargin = true;
                                    foreach (CYEMarginTile marginTile in marginGenerator.AllMarginTiles)
                                    {
                                        if (!marginTile)
                                        {
                                            continue;
                                        }

                                        Vector3 mmPos = tileController.transform.position + new Vector3(0.0f, k, 0.0f);

                                        if (k == 0)
                                        {//right margin
                                            if (marginTile.transform.position.x == mmPos.x + 1.0f &&
                                                marginTile.transform.position.y == tileController.transform.position.y)
                                            {
                                                rightMapsUnlocked++;
                                                fadeArea = areaController;
                                            }
                                        }

                                        if (k == 0) continue;
                                        if (marginTile.transform.position.x == mmPos.x &&
                                          marginTile.transform.position.y == mmPos.y)
                                        {
                                            // The first pass places an overlay one step into the
                                            // margin unconditionally. Each later pass places one
                                            // only while a margin tile is found at the next step,
                                            // so the column follows the margin and then stops.
                                            while (fadeTileGo)
                                            {
                                                fadeTileGo = null;
                                                CYEMarginTile existingMarginTile = null;

                                                if (!withoutMargin)
                                                {
                                                    foreach (CYEMarginTile marginTileCheck in marginGenerator.AllMarginTiles)
                                                    {
                                                        if (marginTileCheck.transform.position.x == mmPos.x &&
                                                            marginTileCheck.transform.position.y == mmPos.y)
                                                        {
                                                            existingMarginTile = marginTileCheck;
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (withoutMargin || existingMarginTile)
                                                {
                                                    fadeTileGo = GameObject.Instantiate(this.FadeTilePrefab, mmPos, Quaternion.identity) as GameObject;
                                                    fadeTile = fadeTileGo.GetComponent<CYEFadeOutTile>();
                                                    areaController.FadeTiles.Add(fadeTile);

                                                    withoutMargin = false;
                                                }
                                                mmPos += new Vector3(0.0f, k, 0.0f);
                                            }
                                            if (tileController.transform.position.x < CYEWorldController.Get().GlobalBounds.max.x)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                FadeTiles.AddRange(areaController.FadeTiles);

                // Only the first covered area after the first locked or just unlocked area gets
                // this edge shading; lastUnlockedArea is cleared afterwards.
                if (lastUnlockedArea != null)
                {
                    foreach (CYEFadeOutTile fadeTile in areaController.FadeTiles)
                    {
                        bool neighHadActiveTile = false;

                        // Any of the eight neighbours that lies in that area, or that is a tile
                        // flagged unlocked, makes this overlay 0.8 opaque; setting i to 2 ends
                        // both loops.
                        for (int i = -1; i <= 1; i++)
                        {
                            for (int k = -1; k <= 1; k++)
                            {
                                if (i == 0 && k == 0) continue;

                                Vector3 neighTilePos = fadeTile.transform.position + new Vector3(i, k, 0.0f);
                                CYETileController neighTile = null;
                                foreach (CYETileController lastUnlockedTile in lastUnlockedArea.TilesInArea)
                                {
                                    if (lastUnlockedTile.transform.position.x == neighTilePos.x &&
                                        lastUnlockedTile.transform.position.y == neighTilePos.y)
                                    {
                                        neighTile = lastUnlockedTile;
                                        break;
                                    }
                                }
                                if (!neighTile)
                                {
                                    neighTile = CYEWorldController.Get().GetTileControllerAt(neighTilePos);
                                    if (neighTile)
                                    {
                                        if (!neighTile.IsUnlockedStoryMapArea)
                                        {
                                            neighTile = null;
                                        }
                                    }
                                }
                                if (neighTile)
                                {
                                    neighHadActiveTile = true;
                                    i = 2;
                                    break;
                                }
                            }
                        }

                        if (neighHadActiveTile)
                        {
                            fadeTile.SetOpacity(0.8f);
                        }
                    }

                    lastUnlockedArea = null;
                }
            }

            // An area that is not covered, or one that follows a just-unlocked area, tells its
            // overlays to fade out and forgets them.
            if (!fadeOut || fadeOutJustUnlockedArea)
            {
                if (areaController.FadeTiles.Count > 0)
                {
                    foreach (CYEFadeOutTile fadeTile in areaController.FadeTiles)
                    {
                        if (fadeTile)
                        {
                            fadeTile.DoFadeOut = true;
                        }
                    }
                    areaController.FadeTiles.Clear();
                }

                fadeOutJustUnlockedArea = false;
            }

            if (currentAreaId >= 0)
            {
                // A locked or just-unlocked area sets up covering for the area after it; the first
                // one found also becomes lastUnlockedArea.
                if (!areaController.IsUnlocked || areaController.IsJustUnlocked)
                {
                    if (!foundLastUnlockedArea)
                    {
                        lastUnlockedArea = areaController;
                        foundLastUnlockedArea = true;
                    }
                    if (areaController.IsJustUnlocked)
                    {
                        fadeOutJustUnlockedArea = true;
                    }
                    fadeOut = true;
                    continue;
                }
            }

            fadeOut = false;
        }

        // When the right-margin hits reach the world's height, one overlay stretched over the
        // margin strip right of the global bounds is added, centred between the two max x values.
        if (rightMapsUnlocked >= CYEWorldController.Get().GlobalBounds.size.y && marginGenerator && fadeArea)
        {
            Vector3 pos = CYEWorldController.Get().GlobalBounds.center;
            pos.x = (CYEWorldController.Get().GlobalBounds.max.x + marginGenerator.MarginBounds.max.x) * 0.5f;

            Vector2 oldSize = new Vector2(marginGenerator.MarginBounds.max.x - CYEWorldController.Get().GlobalBounds.max.x, marginGenerator.MarginBounds.size.y);

            GameObject fadeTileGo = GameObject.Instantiate(this.FadeTilePrefab, pos, Quaternion.identity) as GameObject;
            fadeTileGo.transform.localScale = new Vector3(fadeTileGo.transform.localScale.x * oldSize.x, fadeTileGo.transform.localScale.y * oldSize.y, fadeTileGo.transform.localScale.z);
            CYEFadeOutTile fadeTile = fadeTileGo.GetComponent<CYEFadeOutTile>();
            fadeArea.FadeTiles.Add(fadeTile);
        }

        //smooth
        foreach (CYEFadeOutTile checkedFadeTile in FadeTiles)
        {
            // An overlay at 0.9 or more next to one at exactly 0.8 drops to 0.9, giving a
            // single-step gradient away from unlocked ground.
            for (int i = -1; i <= 1; i++)
            {
                for (int k = -1; k <= 1; k++)
                {
                    if (i == 0 && k == 0) continue;

                    Vector3 neighTilePos = checkedFadeTile.transform.position + new Vector3(i, k, 0.0f);
                    CYEFadeOutTile neighFadeTile = null;
                    foreach (CYEStoryMapAreaController areaController in this.StoryMapAreas)
                    {
                        foreach (CYEFadeOutTile allFadeTile in areaController.FadeTiles)
                        {
                            if (allFadeTile.transform.position.x == neighTilePos.x &&
                                allFadeTile.transform.position.y == neighTilePos.y)
                            {
                                neighFadeTile = allFadeTile;
                                break;
                            }
                        }
                        if (neighFadeTile)
                        {
                            break;
                        }
                    }
                    if (neighFadeTile && neighFadeTile != checkedFadeTile && checkedFadeTile.GetOpacity() >= 0.9f && neighFadeTile.GetOpacity() == 0.8f)
                    {
                        checkedFadeTile.SetOpacity(0.9f);
                        k = 2;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// After a battle, moves a squad that stands on a battle tile with people onto a neighbouring
    /// tile. A just-won battle that unlocks an area first sends it along the next route marker.
    /// Otherwise the best-scoring tile is tried, then the previous tile, then down, right, up and
    /// left; each attempt runs only while InactivePeople is still empty after the previous
    /// StartMovement. StartMovement returns the squad to keep using.
    /// </summary>
    public void MoveSquadOnBestFreeTile(bool isJustWin = false)
    {
        Debug.Log("MoveSquadOnBestFreeTile()");

        if (this.CurrentSquad != null &&
            this.CurrentSquad.SquadTile && this.CurrentSquad.SquadTile.StoryBattleOnTile &&
            this.CurrentSquad.People.Count > 0)
        {
            bool unlockArea = this.CurrentSquad.SquadTile.StoryBattleOnTile.StoryAreaToUnlock &&
                              this.CurrentSquad.SquadTile.StoryBattleOnTile.BattleState != null &&
                              this.CurrentSquad.SquadTile.StoryBattleOnTile.BattleState.WasWon;
            
            if (unlockArea)
            {
                if (isJustWin)
                {
                    if (this.CurrentSquad.SquadTile.StoryMapPathController && this.CurrentSquad.SquadTile.StoryMapPathController.NextPath)
                    {
                        CYETileController nextTile = CYEWorldController.Get().GetTileControllerAt(this.CurrentSquad.SquadTile.StoryMapPathController.NextPath.transform.position);
                        // The next route tile is handed to the squad's player only if it holds no
                        // battle and is really enterable.
                        if (nextTile && !nextTile.StoryBattleOnTile && nextTile.IsRealEnterable)
                        {
                            nextTile.ChangePlayer(this.CurrentSquad.Player, false);
                        }
                        this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.SquadTile.StoryMapPathController.NextPath.transform.position, this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
                    }
                }
            }

            if (this.CurrentSquad.InactivePeople.Count <= 0)
            {
                List<CYETileController> foundAroundTiles = new List<CYETileController>();
                int goCheck = 0;
                int i = 0;
                int k = 0;
                // Rows are scanned from y +1 to -1, and within each row the x offsets come in the
                // order +1, -1, 0.
                for (i = 1; i >= -1; i--)
                {
                    for (k = 2; k >= 0; k--)
                    {
                        int i2r = 0;
                        if (k == 0) i2r = 0;
                        else if (k == 1) i2r = -1;
                        else if (k == 2) i2r = 1;

                        if (i2r == 0 && i == 0) continue;

                        Vector3 neighPoint = this.CurrentSquad.transform.position + new Vector3(i2r, i, 0.0f);
                        CYETileController tileController = CYEWorldController.Get().GetTileControllerAt(neighPoint);
                        if (tileController && tileController.Enterable && CanEnterTile(this.CurrentSquad.SquadTile, tileController, this.CurrentSquad))
                        {
                            // Later accepted tiles get 0.1 more per earlier accepted one, which
                            // breaks ties toward tiles found later.
                            float filterPointsNum = goCheck * 0.1f;
                            if (this.CurrentSquad.SquadTile.StoryMapPathController && this.CurrentSquad.SquadTile.StoryMapPathController.NextPath)
                            {
                                if (this.CurrentSquad.SquadTile.StoryMapPathController.NextPath.transform.position.x == tileController.transform.position.x &&
                                    this.CurrentSquad.SquadTile.StoryMapPathController.NextPath.transform.position.y == tileController.transform.position.y)
                                {
                                    // The next route tile may be chosen only when the battle
                                    // unlocked an area, and then it earns one extra point.
                                    if (!unlockArea) continue;
                                    else filterPointsNum += 1.0f;
                                }
                            }
                            // An enemy-owned tile with a marker is allowed only when it is the
                            // current marker's previous one.
                            if (tileController.StoryMapPathController && tileController.Player != this.CurrentSquad.Player &&
                                this.CurrentSquad.SquadTile.StoryMapPathController && this.CurrentSquad.SquadTile.StoryMapPathController.PreviousPath)
                            {
                                if (this.CurrentSquad.SquadTile.StoryMapPathController.PreviousPath.transform.position.x != tileController.transform.position.x ||
                                    this.CurrentSquad.SquadTile.StoryMapPathController.PreviousPath.transform.position.y != tileController.transform.position.y)
                                {
                                    continue;
                                }
                            }
                            // Score example: an owned tile with a marker and no battle, found
                            // first, scores 0 + 1 + 2 + 1 = 4.
                            tileController.FreeDirPoints = filterPointsNum;
                            if (tileController.Player == this.CurrentSquad.Player)
                            {
                                tileController.FreeDirPoints += 1.0f;
                            }
                            else if (tileController.Player == CYE_PLAYER.NONE)
                            {
                                tileController.FreeDirPoints += 0.5f;
                            }
                            else if (tileController.Player == CYE_PLAYER.NEUTRAL)
                            {
                                tileController.FreeDirPoints += 0.25f;
                            }
                            if (!tileController.StoryBattleOnTile)
                            {
                                tileController.FreeDirPoints += 2.0f;
                            }
                            if (tileController.StoryMapPathController)
                            {
                                tileController.FreeDirPoints += 1.0f;
                            }
                            foundAroundTiles.Add(tileController);
                            goCheck++;
                        }
                    }
                }
                Vector3 reposSquadDir = new Vector3(0.0f, -1.0f, 0.0f);
                if (foundAroundTiles.Count > 0)
                {
                    // Sorted highest first by 100 times the score gap, cut to an int, so gaps
                    // under 0.01 count as ties.
                    foundAroundTiles.Sort(delegate(CYETileController a, CYETileController b)
                    {
                        return (int)(100.0f * ((b.FreeDirPoints) - (a.FreeDirPoints)));
                    });
                    reposSquadDir = foundAroundTiles[0].transform.position - this.CurrentSquad.transform.position;
                }
                if (this.CurrentSquad.InactivePeople.Count <= 0)
                {
                    this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.transform.position + reposSquadDir, this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
                }
            }

            if (this.CurrentSquad.InactivePeople.Count <= 0 && this.CurrentSquad.PreviousTile && this.CurrentSquad.PreviousTile != this.CurrentSquad.SquadTile)
            {
                this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.PreviousTile.transform.position, this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
            }
            if (this.CurrentSquad.InactivePeople.Count <= 0)
            {
                this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.transform.position + new Vector3(0.0f, -1.0f, 0.0f), this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
            }
            if (this.CurrentSquad.InactivePeople.Count <= 0)
            {
                this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.transform.position + new Vector3(1.0f, 0.0f, 0.0f), this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
            }
            if (this.CurrentSquad.InactivePeople.Count <= 0)
            {
                this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.transform.position + new Vector3(0.0f, 1.0f, 0.0f), this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
            }
            if (this.CurrentSquad.InactivePeople.Count <= 0)
            {
                this.CurrentSquad = this.CurrentSquad.StartMovement(this.CurrentSquad.transform.position + new Vector3(-1.0f, 0.0f, 0.0f), this.CurrentSquad.InactivePeopleHPSumValue + this.CurrentSquad.PeopleHPSumValue, false);
            }
        }
    }

    /// <summary>
    /// Decides whether a squad may step between two tiles on the story map. The route check applies
    /// when the destination is unowned, not morphing and not an active village or bonus, or when
    /// the source is unowned and not one. Then a move is allowed only when a marker on one tile
    /// links to a marker on the other, or the marker's tile and the other tile are both owned. Any
    /// other map, or a null argument, allows the move.
    /// </summary>
    public bool CanEnterTile(CYETileController fromTile, CYETileController toTile, CYESquadController squad)
    {
        if (CYEWorldController.IsStoryMap)
        {
            if (fromTile != null && toTile != null && squad != null)
            {
                CYEStoryMapPathController toPath = toTile.StoryMapPathController;
                CYEStoryMapPathController fromPath = fromTile.StoryMapPathController;

                bool freeTileIsNotVillageOrBonus = ((toTile.StoryBattleOnTile == null || (toTile.StoryBattleOnTile != null && !toTile.StoryBattleOnTile.isActiveAndEnabled)) ||
                                                    (!toTile.StoryBattleOnTile.IsVillage && !toTile.StoryBattleOnTile.IsBonusBattle));

                bool secondFreeTileIsNotVillageOrBonus = ((fromTile.StoryBattleOnTile == null || (fromTile.StoryBattleOnTile != null && !fromTile.StoryBattleOnTile.isActiveAndEnabled)) ||
                                                    (!fromTile.StoryBattleOnTile.IsVillage && !fromTile.StoryBattleOnTile.IsBonusBattle));

                if ((toTile.Player != squad.Player && !toTile.DuringMorph && freeTileIsNotVillageOrBonus) || (fromTile.Player != squad.Player && secondFreeTileIsNotVillageOrBonus))
                {
                    // Runs at most twice: the destination's marker is dropped when neither of its
                    // neighbours lies on fromTile and, for each one, its tile or fromTile is
                    // unowned.
                    while (true)
                    {
                        if (toPath != null)
                        {
                            if ((toPath.PreviousPath == null || toPath.PreviousPath.transform.parent != fromTile.transform && (toPath.PreviousPath.transform.parent.GetComponent<CYETileController>().Player != squad.Player || fromTile.Player != squad.Player)) &&
                                (toPath.NextPath == null || toPath.NextPath.transform.parent != fromTile.transform && (toPath.NextPath.transform.parent.GetComponent<CYETileController>().Player != squad.Player || fromTile.Player != squad.Player)))
                            {
                                toPath = null;
                                continue;
                            }
                        }
                        break;
                    }

                    // Without a usable destination marker, the source marker must pass the same
                    // test toward toTile, and a source with no marker cannot move.
                    if (toPath == null)
                    {
                        if (fromPath != null)
                        {
                            if ((fromPath.PreviousPath == null || fromPath.PreviousPath.transform.parent != toTile.transform && (fromPath.PreviousPath.transform.parent.GetComponent<CYETileController>().Player != squad.Player || toTile.Player != squad.Player)) &&
                                (fromPath.NextPath == null || fromPath.NextPath.transform.parent != toTile.transform && (fromPath.NextPath.transform.parent.GetComponent<CYETileController>().Player != squad.Player || toTile.Player != squad.Player)))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // From an unowned battle tile, the squad may not step onto an unowned tile whose
                // marker comes right after the battle's marker.
                if (fromTile.StoryBattleOnTile != null && fromTile.Player != squad.Player && secondFreeTileIsNotVillageOrBonus)
                {
                    if (toTile.Player != squad.Player && !toTile.DuringMorph && secondFreeTileIsNotVillageOrBonus)
                    {
                        if (toPath != null && toPath.PreviousPath != null && toPath.PreviousPath.transform.parent == fromTile.transform)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// In the editor Awake has not run, so the map is rebuilt in debug mode on each gizmo pass
    /// before the orange border edges are drawn.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!this.WasAwake)
        {
            this.RebuildWorldMap(true);
        }

        foreach (CYEStoryMapEdgeOfArea edge in this.StoryMapEdgesOfAreas)
        {
            Debug.DrawLine(edge.Start, edge.End, new Color(1.0f, 0.5f, 0.0f, 1.0f));
        }
    }

    void OnDestroy()
    {
        this.StoryMapAreas.Clear();
        this.StoryMapEdgesOfAreas.Clear();
        this.StoryMapPaths.Clear();
        this.DrawPath.Clear();
        // Destroy here removes the CYELineDrawer component from its object.
        if (this.LineDrawer)
        {
            Destroy(this.LineDrawer);
        }
    }
    
    /// <summary>
    /// Becomes true after the first LateUpdate rebuild.
    /// </summary>
    public bool IsInitialized()
    {
        return (this.WasFirstRebuild == true);
    }

    public void SetLastMoveDir(float value)
    {
        this.LastMoveDir = value;
    }

    /// <summary>
    /// Handing control back to player-following: TargetPosX goes back to the -666 value meaning "no
    /// target".
    /// </summary>
    public void ResetTarget()
    {
        this.IsSomeFreshTarget = false;
        this.TargetPosX = -666.0f;
    }
}
