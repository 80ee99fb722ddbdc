/*
 * Decides whether a campaign story-map trigger is met by checking a list of tiles, the shop UI and
 * the map's areas. CheckCondition runs IniCondition lazily to prepare the tile list, then makes
 * one pass over the tiles. Each enabled flag starts unmet and becomes met when any listed tile
 * satisfies it, so different tiles may satisfy different flags, while disabled flags start met.
 * The result is true only when every flag holds, and the respect-point case also swaps the story
 * map's battle panel for the game panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYECampaignMapConditionSet : CYEConditionBase {

    public List<CYETileController> Tiles = new List<CYETileController>();
    /// <summary>
    /// Grid index of one extra tile that is added to Tiles at init; a negative component turns this
    /// off. Components are truncated to int, so (2.7, 1.2) selects tile (2, 1).
    /// </summary>
    public Vector2 Cell = new Vector2(-1, -1);

    /// <summary>
    /// Area ID that must be unlocked; -1 or less turns the area check off.
    /// </summary>
    public int IsAreaIDUnlocked = -1;

    public bool TryingGoOnUnachievableTile = false;

    public bool CheckIsSomeBuyedStuff = false;
    public bool NotEnoughRespectPoints = false;

    public bool IsVisitedStoryBattle = false;
    public bool IsNotVisitedStoryBattle = false;

    public bool IsWonStoryBattle = false;
    public bool IsNotWonStoryBattle = false;

    public bool CheckOnlyOnceThenDeactivate = false;
    /// <summary>
    /// With CheckOnlyOnceThenDeactivate set, only the first evaluation that reaches the flag tests
    /// counts. WasCheck is set after it whatever the result, and the next call deactivates the
    /// GameObject and returns false.
    /// </summary>
    private bool WasCheck = false;

    public override void IniCondition()
    {
        base.IniCondition();

        UpdateTileList(Tiles);
    }

    void UpdateTileList(List<CYETileController> list)
    {
        // Remove returns true while it finds a null, so this loop strips every null entry.
        while (list.Remove(null)){}

        // The Cell tile is appended only if it is not already listed. Example: Tiles empty and
        // Cell (3, 5) gives a list holding just that tile, so the all-tiles fallback below does
        // not run.
        if (Cell.x >= 0 && Cell.y >= 0 && CYEWorldController.Get())
        {
            CYETileController ctg = null;
            ctg = CYEWorldController.Get().GetTileAtIndex((int)Cell.x, (int)Cell.y);

            foreach (CYETileController wtil in list)
            {
                if (wtil && wtil == ctg)
                {
                    ctg = null;
                    break;
                }
            }

            if (ctg)
            {
                list.Add(ctg);
            }

        }

        // A list still empty at this point is filled from AllTiles, so an empty Tiles with Cell
        // (-1, -1) watches the whole map.
        if (list.Count == 1 && list[0])
        {

        }
        else if (list.Count <= 0)
        {
            foreach (CYETileController wtc in CYEWorldController.Get().AllTiles)
            {

                bool debug_skip = false;
                foreach (CYETileController wtil in list)
                {
                    if (wtil && wtil == wtc)
                    {
                        debug_skip = true;
                    }
                }
                if (!debug_skip)
                {
                    list.Add(wtc);
                }
            }
        }
    }

    public void DrawDebug()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
    }

    public override bool CheckCondition()
    {
        // The early returns up to the base gate come before WasCheck is set, so a paused game or
        // an unstarted setup phase does not use up a once-only check.
        if (!CYEWorldController.Get().StoryMapController.IsInitialized())
        {
            return false;
        }

        if (!WasIni)
        {
            IniCondition();
        }

        if (Time.timeScale <= 0)
        {
            return false;
        }

        bool res = false;

        if (!base.CheckCondition())
        {
            return false;
        }
        if (CheckOnlyOnceThenDeactivate && WasCheck)
        {
            gameObject.SetActive(false);
            return false;
        }

        bool IsMetTryingGoOnUnachievableTile = !TryingGoOnUnachievableTile;
        bool IsMetCheckIsSomeBuyedStuff = !CheckIsSomeBuyedStuff;
        bool IsMetNotEnoughRespectPoints = !NotEnoughRespectPoints;

        bool IsMetIsVisitedStoryBattle = !IsVisitedStoryBattle;
        bool IsMetIsNotVisitedStoryBattle = !IsNotVisitedStoryBattle;

        bool IsMetIsWonStoryBattle = !IsWonStoryBattle;
        bool IsMetIsNotWonStoryBattle = !IsNotWonStoryBattle;

        bool IsMetIsAreaIDUnlocked = IsAreaIDUnlocked <= -1;

        if (CheckIsSomeBuyedStuff && CYEShopUI.Get() && CYEShopUI.Get().JustBuyedSomeStuff)
        {
            IsMetCheckIsSomeBuyedStuff = true;
        }

        foreach (CYETileController ctg in Tiles)
        {
            if (!IsMetTryingGoOnUnachievableTile && TryingGoOnUnachievableTile)
            {
                if (ctg.IsClickedWhenUnachievable && ctg.Player != CYE_PLAYER.PLAYER1)
                {
                    IsMetTryingGoOnUnachievableTile = true;
                }
            }
            // Respect-point case: the tile's story battle needs more respect than the campaign
            // has, the current squad stands on this tile with no inactive people and has just
            // reached it, and the battle is not locked by the free-account status.
            if (!IsMetNotEnoughRespectPoints && NotEnoughRespectPoints && ctg.StoryBattleOnTile && CYEGameStateController.Get().CurrentCampaign.RespectPoints < ctg.StoryBattleOnTile.RequairedRespectPoints
                && CYEWorldController.Get().StoryMapController.CurrentSquad.SquadTile == ctg
                && CYEWorldController.Get().StoryMapController.CurrentSquad.InactivePeople.Count <= 0
                && CYEWorldController.Get().StoryMapController.CurrentSquad.IsJustReachTile
                && !ctg.StoryBattleOnTile.IsBattleLockedByFreeAccountStatus()
                )
            {
                IsMetNotEnoughRespectPoints = true;
            }

            if (ctg.StoryBattleOnTile)
            {
                if (!IsMetIsVisitedStoryBattle && IsVisitedStoryBattle)
                {
                    if (ctg.StoryBattleOnTile.WasVisited)
                    {
                        IsMetIsVisitedStoryBattle = true;
                    }
                }
                if (!IsMetIsNotVisitedStoryBattle && IsNotVisitedStoryBattle)
                {
                    if (!ctg.StoryBattleOnTile.WasVisited)
                    {
                        IsMetIsNotVisitedStoryBattle = true;
                    }
                }

                // Won means the tile is owned by PLAYER1 or its battle state says WasWon. Not-won
                // means a battle state that is not won, or no state on a tile PLAYER1 does not
                // own, so a PLAYER1 tile with no battle state counts only as won.
                if (!IsMetIsWonStoryBattle && IsWonStoryBattle)
                {
                    if (ctg.Player == CYE_PLAYER.PLAYER1)
                    {
                        IsMetIsWonStoryBattle = true;
                    }
                    else
                    {
                        if (ctg.StoryBattleOnTile.BattleState != null && ctg.StoryBattleOnTile.BattleState.WasWon)
                        {
                            IsMetIsWonStoryBattle = true;
                        }
                    }
                }
                if (!IsMetIsNotWonStoryBattle && IsNotWonStoryBattle)
                {
                    if ((ctg.StoryBattleOnTile.BattleState == null && ctg.Player != CYE_PLAYER.PLAYER1) 
                        || (ctg.StoryBattleOnTile.BattleState != null && !ctg.StoryBattleOnTile.BattleState.WasWon))
                    {
                        IsMetIsNotWonStoryBattle = true;
                    }
                }
            }
        }

        // The first area whose WorldMapAreaID matches decides; if none matches, the check stays
        // unmet.
        if (!IsMetIsAreaIDUnlocked && IsAreaIDUnlocked >= 0)
        {
            foreach (CYEStoryMapAreaController smac in CYEWorldController.Get().StoryMapController.StoryMapAreas)
            {
                if (smac.WorldMapAreaID == IsAreaIDUnlocked)
                {
                    if (smac.IsUnlocked)
                    {
                        IsMetIsAreaIDUnlocked = true;
                    }
                    break;
                }
            }
        }

        // Example: Tiles holds A and B, with IsVisitedStoryBattle and IsNotWonStoryBattle set; A
        // is visited and won, B is not won, so each flag is met by a different tile and the result
        // is true.
        if (IsMetTryingGoOnUnachievableTile && IsMetCheckIsSomeBuyedStuff && IsMetIsVisitedStoryBattle
          && IsMetIsNotVisitedStoryBattle && IsMetIsWonStoryBattle 
          && IsMetIsNotWonStoryBattle && IsMetIsAreaIDUnlocked && IsMetNotEnoughRespectPoints)
        {
            if (IsMetNotEnoughRespectPoints && NotEnoughRespectPoints)
            {
                CYEStoryMapUI.Get().SetGamePanelActive(true);
                if (CYEStoryMapUI.Get().IsBattlePanelActive())
                {
                    CYEStoryMapUI.Get().SetBattlePanelActive(false);
                }
            }
            res = true;
        }

        WasCheck = true;

        return res;
    }
}
