/*
 * Decides each frame whether a building-capture mission goal is met, using a building list that
 * falls back to every building on the map when the list is empty. Update turns the buildings into
 * their tiles, calls CheckCanBeCompleted and passes the result to UpdateGameState. UpdateGameState
 * marks the goal completed, refreshes the mission goals and saves game state. CheckCanBeCompleted
 * can also mark the goal as permanently unachievable, and after that Update stops checking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYECaptureBuildingGoal : CYEMissionGoal
{
    private static int MyHashType = "CYECaptureBuildingGoal".GetHashCode();
    public static int GetMyHashType()
    {
        return MyHashType;
    }

    private bool isForAllBuildings;

    [HideInInspector]
    public bool WasStart = false;
    public string RequairedSquadTypes = string.Empty;
    public bool MustRebuildOwnBuilding = true;

    public List<CYEBuildingController> BuildingObjects = new List<CYEBuildingController>();
    [HideInInspector]
    public List<CYETileController> BuildingTileObjects = new List<CYETileController>();

    [HideInInspector]
    public List<CYETileController> AllBuildingTileObjects = new List<CYETileController>();

    bool ThisIsFinalCheck;

    //------------------------------------------------------------------------------

    void Awake()
    {
        base.Awake();

        TypeHash = MyHashType;
        // Remove returns true as long as it found a null, so the empty loop strips every null
        // entry from the list.
        while (BuildingObjects.Remove(null))
        {
        }
        // The tile list is rebuilt from BuildingObjects in Update, so any tiles serialized with
        // the object are discarded here.
        BuildingTileObjects.Clear();
    }

    void Start()
    {
        base.Start();

        WasStart = true;
    }

    //-----------------------------------------------------------------------------

    public void DrawDebug()
    {
        if (!isActiveAndEnabled)
        {

            return;
        }
    }

    /// <summary>
    /// Counts the tiles whose building is not held by MyPlayer. Held means owned by MyPlayer on a
    /// MyPlayer tile and, when MustRebuildOwnBuilding is set, not incomplete. The goal is met only
    /// when no tile is counted and the squad-type filter dropped none. Example with three held
    /// tiles: CapturedBuilding 0, TotalNeededCaptured 3, result true. If one tile is enemy-held
    /// with no recorded death, CapturedBuilding is 1 and the result is false without failing the
    /// goal.
    /// </summary>
    public bool CheckCanBeCompleted(bool thisIsFinalCheck = false)
    {
        bool SomeoneHaveSquads = false;
        int CapturedBuilding = 0;
        int TotalNeededCaptured = 0;
        bool GoalCheck = false;

        // An enemy squad with living people, active or inactive, and CanMeleeWithHis unset sets
        // SomeoneHaveSquads; only while none exists are the recorded death tiles consulted.
        foreach (CYESquadController Squad in CYEWorldController.Get().AllSquads)
        {
            if (Squad.Player == EnemyPlayer && !Squad.CanMeleeWithHis && (Squad.PeopleHPSumValue + Squad.InactivePeopleHPSumValue) > 0)
            {
                SomeoneHaveSquads = true;
                break;
            }
        }

        for (int i = 0; i < BuildingTileObjects.Count; ++i)
        {
            CYETileController TileController = BuildingTileObjects[i];
            CYEBuildingController BuildingController = TileController.BuildingOnTile;

            if (!BuildingController)
            {
                continue;
            }

            bool wasBuild = false;

            if (BuildingController && (!MustRebuildOwnBuilding || !BuildingController.Incomplete) && BuildingController.OwnerPlayer == MyPlayer && TileController.Player == MyPlayer)
            {
                
            }
            else
            {
                bool isDeath = false;
                // With no such enemy squads left, a tile listed in LastPlayer2DeathsOnTiles does
                // not count against the goal.
                if (!SomeoneHaveSquads)
                {
                    foreach (CYETileController Tile in CYEWorldController.Get().LastPlayer2DeathsOnTiles)
                    {
                        if (Tile == TileController)
                        {
                            isDeath = true;
                            break;
                        }
                    }
                }

                if (!isDeath)
                {
                    wasBuild = true;
                    CapturedBuilding++;
                }
            }

            TotalNeededCaptured++;

            // When squad types are required, a tile not counted above loses its place in the total
            // if its building has no owning squad type, or one not found as a substring of
            // RequairedSquadTypes. Example: with "Archers" required, a held building owned by
            // "Knights" drops the total from 3 to 2, and the check below then fails the goal for
            // good.
            if (RequairedSquadTypes != string.Empty && !wasBuild)
            {
                if (BuildingController.OwnedBySquadType == string.Empty)
                {
                    TotalNeededCaptured--;
                }
                else if (!RequairedSquadTypes.Contains(BuildingController.OwnedBySquadType))
                {
                    TotalNeededCaptured--;
                }
            }
        }

        if (CapturedBuilding <= 0 && TotalNeededCaptured >= BuildingTileObjects.Count)
        {
            GoalCheck = true;
        }

        // This reads the ThisIsFinalCheck field, which an earlier call made with thisIsFinalCheck
        // true has set, not this call's argument.
        if ((ThisIsFinalCheck && !SomeoneHaveSquads) || (!GoalCheck && TotalNeededCaptured < BuildingTileObjects.Count))
        {
            SetPermanentlyCantBeAchieved();
            CanBeAchieved = false;

            return false;
        }

        if (thisIsFinalCheck)
        {
            ThisIsFinalCheck = true;
        }

        return GoalCheck;
    }
        

    /// <summary>
    /// SetIsCompleted is evaluated last, so it runs only for an achievable, unfinished goal that
    /// can complete; the mission refresh and save follow only when it returns true.
    /// </summary>
    public void UpdateGameState(bool canComplete)
    {
        //Check if Mission goal can be completed and mark it as completed
        if (!IsCompleted && PermanentlyCanBeAchieved && canComplete && SetIsCompleted())
        {
            CYEMissionController.Get().UpdateMissionGoalsState();
            CYEGameStateController.Get().SaveState();

            CheckCanShowStuff();
        }
    }

    void Update()
    {
        base.Update();

        //If we dont find any building or have chosen all
        if (BuildingObjects.Count <= 0 || isForAllBuildings)
        {
            // With an empty list, or once in all-buildings mode, the list is rebuilt from every
            // tile's building each frame, and the tile list is cleared so the next block
            // regenerates it.
            BuildingObjects.Clear();
            if (isForAllBuildings)
            {
                BuildingTileObjects.Clear();
            }

            isForAllBuildings = true;

            foreach (CYETileController TileController in CYEWorldController.Get().AllTiles)
            {
                if (TileController.BuildingOnTile)
                {
                    BuildingObjects.Add(TileController.BuildingOnTile);
                }
            }
        }

        //Check building children
        if (BuildingObjects.Count > 0 && BuildingTileObjects.Count <= 0)
        {
            // Tiles are collected only while the tile list is empty, so with a fixed building list
            // this happens once.
            foreach (CYEBuildingController BuildingController in BuildingObjects)
            {
                if (BuildingController)
                {
                    BuildingTileObjects.Add(BuildingController.Tile);
                }
            }
        }

        //Create AllBuildingTileObjects if need
        if (BuildingTileObjects.Count > 0 && AllBuildingTileObjects.Count <= 0)
        {
            // Filled only while empty, so it keeps the first non-empty tile set.
            AllBuildingTileObjects.AddRange(BuildingTileObjects);
        }

        //Check Complete
        if (!IsCompleted && CanBeAchieved && PermanentlyCanBeAchieved)
        {

            // Runs every frame until the goal completes or CheckCanBeCompleted clears
            // CanBeAchieved.
            bool canComplete = CheckCanBeCompleted();

            UpdateGameState(canComplete);

        }
    }

}
