/*
 * Evaluates a gameplay trigger over a list of tiles, covering tile ownership, buildings, the
 * squads on the tiles and their selection, combat, distant-attack and morph states, items lying on
 * the tiles and extracted resources. IniCondition prepares the tile list and records whether
 * squads were assigned, and CheckCondition calls it lazily. One pass over the tiles updates
 * counters and per-test IsMet flags, and the totals are compared afterwards. Each test that is
 * turned off by its field starts met. When every test holds, a selected squad found during the
 * pass becomes the current moved squad of its input, if that input has none.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYEStandardConditionSet : CYEConditionBase
{
    public List<CYETileController> Tiles = new List<CYETileController>();
    public Vector2 Cell = new Vector2(-1, -1);
    /// <summary>
    /// NEUTRAL accepts any tile owner.
    /// </summary>
    public CYE_PLAYER TileOwner = CYE_PLAYER.NEUTRAL;

    /// <summary>
    /// Empty accepts any building; otherwise a building matches when this string contains its name,
    /// so "Farm,Mill" matches a Mill.
    /// </summary>
    public string BuildingType = string.Empty;

    public CYESquadController SelectedSquad = null;
    /// <summary>
    /// Set at init to whether SelectedSquad was assigned; if that squad is later destroyed, the
    /// selection test stays unmet because the squad is only tested while it exists.
    /// </summary>
    private bool WasSomeSelectedSquad = false;
    public bool CheckIsAnySelectedSquad = false;
    public CYESquadController UnselectedSquad = null;
    private bool WasSomeUnselectedSquad = false;
    public bool CheckIsSomeUnselectedSquad = false;

    public CYE_PLAYER SquadPlayer = CYE_PLAYER.NEUTRAL;
    public string SquadType = string.Empty;

    public float MinSquadPeopleCount = 0.0f;

    public bool DuringCombat = false;
    public bool DuringDistantAttacking = false;
    public bool DuringDistantAttack = false;
    public bool DuringDistantAttackCooldown = false;
    public bool DuringBossExhausted = false;
    public bool UnderDistantAttack = false;

    /// <summary>
    /// -1 means no upper limit, and 0 means the counted squads must be empty; 0 also turns off the
    /// position filter on squads with inactive people.
    /// </summary>
    public float MaxSquadPeopleCount = -1.0f;
    public bool WasSquadMorph = false;
    public string PrevMorphedSquadType = string.Empty;

    public bool TryingGoOnUnachievableTile = false;
    public bool TryingGoOnFullSquad = false;
    public bool TryingMixDifferentSquadType = false;

    public CYEItem ThisItemIsNotExist;
    /// <summary>
    /// The first item found for ThisItemIsNotExist; it is renamed with a Tutorial prefix so later
    /// calls can find it by name.
    /// </summary>
    private CYEItem ThisItem;
    public bool CheckAboveItemWasUsed = false;
    public bool CheckAboveItemOnlyForFirst = false;
    private bool WasAboveItemUsed = false;

    public string RequiredResourceType = string.Empty;
    [HideInInspector]
    public float TotalExtractedQuantity = 0.0f;
    /// <summary>
    /// The extraction test runs only when this is above 0; with RequiredResourceType empty the test
    /// counts as met.
    /// </summary>
    public float RequiredTotalExtractedQuantity = -1.0f;

    public override void IniCondition()
    {
        base.IniCondition();

        UpdateTileList(Tiles);

        WasSomeSelectedSquad = SelectedSquad != null;
        WasSomeUnselectedSquad = UnselectedSquad != null;
    }

    void UpdateTileList(List<CYETileController> list)
    {
        while (list.Remove(null)){}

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

        if (!WasIni)
        {
            IniCondition();
        }

        bool res = false;

        if (!base.CheckCondition())
        {
            return false;
        }

        CYESquadController AnySquad = null;

        bool IsSelectedSquadMet = !(WasSomeSelectedSquad || CheckIsAnySelectedSquad);
        bool IsUnselectedSquadMet = !(WasSomeUnselectedSquad || CheckIsSomeUnselectedSquad);

        bool IsTilesPlayerMet = false;
        int EnterableTilesCount = 0;
        int EnterableAndMatchedTilesCount = 0;

        bool IsBuildingTypeMet = (BuildingType == string.Empty);
        int FinishedBuildingCount = 0;
        int BuildingTotalCount = 0;

        bool IsSquadsMet = false;
        float InTilesPeopleCount = 0.0f;

        bool IsDuringCombatMet = !DuringCombat;
        bool IsDuringDistantAttackMet = !DuringDistantAttack;
        bool IsDuringDistantAttackingMet = !DuringDistantAttacking;
        bool IsDuringDistantAttackCooldownMet = !DuringDistantAttackCooldown;
        bool IsDuringBossExhaustedMet = !DuringBossExhausted;
        bool IsUnderDistantAttackMet = !UnderDistantAttack;
        bool IsWasSquadMorphMet = !WasSquadMorph;
        bool IsTryingGoOnUnachievableTileMet = !TryingGoOnUnachievableTile;
        bool IsTryingGoOnFullSquadMet = !TryingGoOnFullSquad;
        bool IsTryingMixDifferentSquadTypeMet = !TryingMixDifferentSquadType;
        // Starts met unless CheckAboveItemWasUsed is set and no matching item has been seen yet.
        bool IsThisItemIsNotExistMet = (!CheckAboveItemWasUsed || WasAboveItemUsed);

        bool IsRequiredResourceTypeMet = (RequiredResourceType == string.Empty);

        foreach (CYETileController ctg in Tiles)
        {
            if (TryingGoOnUnachievableTile && ctg.IsClickedWhenUnachievable)
            {
                IsTryingGoOnUnachievableTileMet = true;
            }

            bool IsTileControllerPlayerMet = false;
            if (TileOwner == CYE_PLAYER.NEUTRAL || TileOwner == ctg.Player)
            {
                IsTileControllerPlayerMet = true;
            }

            // Only enterable tiles with an owner are counted, and the ownership test needs all of
            // them to match TileOwner. Example: tiles owned by NEUTRAL, PLAYER1 and PLAYER1 with
            // TileOwner PLAYER1 give 2 of 2, which passes; no owned tiles also passes.
            if (ctg.Enterable && ctg.Player != CYE_PLAYER.NEUTRAL)
            {
                EnterableTilesCount++;
                if (IsTileControllerPlayerMet)
                {
                    EnterableAndMatchedTilesCount++;
                }
            }

            bool IsNotNeededResourcesAlreadyBuild = false;
            if (ctg.BuildingOnTile)
            {
                // A tile counts when BuildingType contains its building's name, or the name of the
                // prefab its morph helper turns it into. The building is finished when the tile
                // owner matches and it is not Incomplete. The test needs every counted building
                // finished, so two Mills with one incomplete fail.
                if (BuildingType == string.Empty || BuildingType.Contains(ctg.BuildingOnTile.GetBuildingName) ||
                    (ctg.BuildingOnTile.HelperBuildingMorph && ctg.BuildingOnTile.HelperBuildingMorph.DestBuildingPrefab && BuildingType.Contains(ctg.BuildingOnTile.HelperBuildingMorph.DestBuildingPrefab.name)))
                {
                    BuildingTotalCount++;
                    if (IsTileControllerPlayerMet && !ctg.BuildingOnTile.Incomplete)
                    {
                        FinishedBuildingCount++;
                        // Marks this tile as holding a finished matching building, which the
                        // squad-morph test below requires.
                        IsNotNeededResourcesAlreadyBuild = true;
                    }
                }
            }

            // AnySquad keeps a selected squad for the hand-over at the end, and the last one found
            // in the pass wins.
            if (SelectedSquad && SelectedSquad.IsSelected)
            {
                IsSelectedSquadMet = true;
                AnySquad = SelectedSquad;
            }
            if (UnselectedSquad && !UnselectedSquad.IsSelected)
            {
                IsUnselectedSquadMet = true;
            }

            if (CheckIsAnySelectedSquad || CheckIsSomeUnselectedSquad)
            {
                foreach (CYESquadController ind in ctg.SquadsList)
                {
                    if (CheckIsAnySelectedSquad && ind.IsSelected)
                    {
                        AnySquad = ind;
                        IsSelectedSquadMet = true;
                    }
                    if (CheckIsSomeUnselectedSquad && !ind.IsSelected)
                    {
                        IsUnselectedSquadMet = true;
                    }
                }
            }

            if (ctg.SquadsList.Count > 0)
            {
                // Squads on a tile are examined when several tiles are listed, or for a single
                // tile only if its owner matches TileOwner.
                if (Tiles.Count > 1 || IsTileControllerPlayerMet)
                {
                    foreach (CYESquadController ind in ctg.SquadsList)
                    {
                        // Mixing test: a tile clicked while unachievable holds a SquadPlayer squad
                        // whose type differs from that player's currently controlled squad.
                        // CurrentControlledSquadForPlayer is indexed by the SquadPlayer enum
                        // value.
                        if (ctg.IsClickedWhenUnachievable && CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)SquadPlayer] && ind.Player == SquadPlayer
                            && TryingMixDifferentSquadType
                            && ind.SquadType != CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)SquadPlayer].SquadType
                            )
                        {
                            IsTryingMixDifferentSquadTypeMet = true;
                        }

                        if (TryingGoOnFullSquad && ctg.IsSendingPeople && CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)SquadPlayer])
                        {
                            CYESquadController csc = CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)SquadPlayer];
                            if (ind != csc && ind.PeopleHPSumValue > 0)
                            {
                                // ind_count is the controlled squad's total people HP, plus the
                                // other squad's total when the two can stand together. Enemy
                                // squads, and a NONE-owned dragon, skip the cap check. Example:
                                // cap 100, controlled squad 40, same-type squad 100 that can stand
                                // with it gives 140 > 100, and that squad alone is at the cap, so
                                // the test is met.
                                float ind_count = csc.InactivePeopleHPSumValue + csc.PeopleHPSumValue;
                                bool is_can_mix = false;
                                bool is_needed_check = false;
                                if (!csc.CanStandWithOtherSquad(ind, false))
                                {
                                }
                                else
                                {
                                    ind_count += ind.InactivePeopleHPSumValue + ind.PeopleHPSumValue;
                                }
                                if ((ind.Player != csc.Player && ind.Player != CYE_PLAYER.NONE) || (ind.Player == CYE_PLAYER.NONE && ind.ThisIsDragon))
                                {
                                    is_can_mix = true;
                                }
                                if (!is_can_mix && ind_count > CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad)
                                {
                                    is_needed_check = true;
                                }
                                if (ctg.IsClickedWhenUnachievable || is_needed_check)
                                {
                                    if (ind != CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)SquadPlayer]
                                    && ind.SquadType == CYEWorldController.Get().CurrentControlledSquadForPlayer[(int)SquadPlayer].SquadType
                                    && ind.PeopleHPSumValue + ind.InactivePeopleHPSumValue >= CYEMainConfig.Get().GameplaySettings.PeopleCapPerSquad)
                                    {
                                        IsTryingGoOnFullSquadMet = true;
                                    }
                                }
                            }
                        }

                        // The morph test does not depend on the squad being looped over. Any squad
                        // on a tile with a finished matching building and a recorded morph is
                        // enough, as long as the morph's player and previous type match.
                        if (WasSquadMorph && ctg.LastMorphedToAnotherSquad && IsNotNeededResourcesAlreadyBuild)
                        {
                            if (SquadPlayer == CYE_PLAYER.NEUTRAL || ctg.LastMorphedToAnotherSquad.Player == SquadPlayer)
                            {
                                if (PrevMorphedSquadType == string.Empty || PrevMorphedSquadType.Contains(ctg.LastMorphedToAnotherSquad.PreviousSquadType))
                                {
                                    IsWasSquadMorphMet = true;
                                }
                            }
                        }

                        if (ind.IsDuringCombat && ind.LastKilledPeopleCount > 0)
                        {
                            IsDuringCombatMet = true;
                        }

                        CYESquadDistantAttacks dacs = ind.GetActiveDistantAttacks();
                        if (dacs)
                        {
                            if (dacs.IsDuringDistantAttack())
                            {
                                // The attack counts only once TimeToFirstDistantAttack has dropped
                                // below -1.75, and the attacking variant also needs the squad to
                                // belong to SquadPlayer.
                                if (dacs.TimeToFirstDistantAttack < -1.75f)
                                {
                                    IsDuringDistantAttackMet = true;
                                }
                                if (DuringDistantAttacking && ind.Player == SquadPlayer)
                                {
                                    IsDuringDistantAttackingMet = true;
                                }
                            }

                            if (dacs.IsExhausted)
                            {
                                IsDuringDistantAttackCooldownMet = true;
                            }
                        }
                        if (ind.ThisIsDragon && ind.ThisDragon.IsExhausted && ind.People.Count > 0)
                        {
                            IsDuringBossExhaustedMet = true;
                        }

                        if (ind.IsUnderDistantAttack() && ind.People.Count > 0 && ind.LastKilledPeopleCount > 0)
                        {
                            IsUnderDistantAttackMet = true;
                        }

                        Vector3 pos_fix = ctg.transform.position; pos_fix.z = ind.AvargePeoplePosition.z;
                        if (SquadPlayer == CYE_PLAYER.NEUTRAL || ind.Player == SquadPlayer)
                        {
                            // A squad with inactive people is only counted when its average people
                            // position is within about 0.55 (squared distance 0.3) of the tile's
                            // centre, with z aligned first.
                            if (MaxSquadPeopleCount != 0 && ind.InactivePeople.Count > 0)
                            {
                                if (!((ind.AvargePeoplePosition - pos_fix).sqrMagnitude <= 0.3f))                                
                                {
                                    continue;
                                }
                            }
                            // SquadType is matched with Contains, the same way as BuildingType,
                            // and each counted squad adds its active plus inactive people HP.
                            if (SquadType == string.Empty || SquadType.Contains(ind.SquadType))
                            {
                                InTilesPeopleCount += ind.PeopleHPSumValue + ind.InactivePeopleHPSumValue;
                            }
                        }

                    }
                }
            }

            if (RequiredResourceType != string.Empty && RequiredTotalExtractedQuantity>0 && CYEMainResourcesController.Get())
            {
                // PLAYER1 reads its own resource list, and every other SquadPlayer value, NEUTRAL
                // included, reads the PLAYER2 list. TotalExtractedQuantity keeps the last matching
                // value read.
                foreach (CYEResourcesInfoData ind in SquadPlayer==CYE_PLAYER.PLAYER1? CYEMainResourcesController.Get().ResourcesQuantityForPlayer1: CYEMainResourcesController.Get().ResourcesQuantityForPlayer2)
                {
                    if (RequiredResourceType.Contains(ind.Type))
                    {
                        TotalExtractedQuantity = ind.TotalExtractedQuantity;
                        if (TotalExtractedQuantity >= RequiredTotalExtractedQuantity)
                        {
                            IsRequiredResourceTypeMet = true;
                            break;
                        }
                    }
                }
            }

            if (ThisItemIsNotExist)
            {
                // The test fails while a matching item lies on a listed tile. Before any find,
                // items are matched by NameID; the first match is kept in ThisItem and renamed,
                // and WasAboveItemUsed is set, after which only the renamed item is looked for.
                // With CheckAboveItemWasUsed the test needs that first find, and is met from the
                // next call on unless CheckAboveItemOnlyForFirst also makes it wait until ThisItem
                // no longer exists.
                if (!CheckAboveItemWasUsed || !WasAboveItemUsed || (CheckAboveItemOnlyForFirst && (ThisItem || WasAboveItemUsed)))
                {
                    if (CheckAboveItemOnlyForFirst && ThisItem)
                    {
                        if (ThisItem)
                        {
                            IsThisItemIsNotExistMet = false;
                        }
                    }
                    else
                    {
                        List<CYEItem> itms = CYEWorldController.Get().GetItemsAt(ctg.transform.position);
                        if (itms != null)
                        {
                            foreach (CYEItem itm in itms)
                            {
                                if (itm)
                                {
                                    bool test1 = (!WasAboveItemUsed && itm.NameID.Contains(ThisItemIsNotExist.NameID));
                                    bool test2 = false;
                                    if (!test1 && WasAboveItemUsed && itm.name.Contains("Tutorial" + ThisItemIsNotExist.name))
                                    {
                                        test2 = true;
                                    }

                                    if (test1 || test2)
                                    {
                                        if (!WasAboveItemUsed || test2)
                                        {
                                            if (!ThisItem)
                                            {
                                                ThisItem = itm;
                                                ThisItem.name = "Tutorial" + ThisItemIsNotExist.name;
                                            }
                                        }
                                        IsThisItemIsNotExistMet = false;
                                        WasAboveItemUsed = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (EnterableAndMatchedTilesCount >= EnterableTilesCount)
        {
            IsTilesPlayerMet = true;
        }
        if (FinishedBuildingCount >= BuildingTotalCount)
        {
            IsBuildingTypeMet = true;
        }
        // With MinSquadPeopleCount at 0 or less, the test passes when neither SquadType nor a
        // maximum is set, or when the maximum is 0 and nothing was counted. Otherwise something
        // must be counted within Min..Max. Example: SquadType set, Min 0 and Max -1 fails with 0
        // counted and passes with 12.
        if (MinSquadPeopleCount <= 0 && ((SquadType == string.Empty && MaxSquadPeopleCount == -1) || (MaxSquadPeopleCount == 0 && InTilesPeopleCount == 0)))
        {
            IsSquadsMet = true;
        }
        else if (InTilesPeopleCount > 0 && InTilesPeopleCount >= MinSquadPeopleCount)
        {
            if (MaxSquadPeopleCount == -1 || InTilesPeopleCount <= MaxSquadPeopleCount)
            {
                IsSquadsMet = true;
            }
        }

        if (IsSelectedSquadMet && IsUnselectedSquadMet && IsTilesPlayerMet && IsBuildingTypeMet && IsSquadsMet
            && IsDuringCombatMet && IsDuringDistantAttackMet && IsDuringDistantAttackingMet
            && IsDuringDistantAttackCooldownMet && IsDuringBossExhaustedMet
            && IsUnderDistantAttackMet && IsWasSquadMorphMet && IsTryingGoOnUnachievableTileMet
            && IsTryingGoOnFullSquadMet && IsTryingMixDifferentSquadTypeMet
            && IsThisItemIsNotExistMet && IsRequiredResourceTypeMet)
        {
            res = true;
            // The selected squad becomes its input's current moved squad only if that input has
            // none yet.
            if (AnySquad != null && AnySquad.CurrentInput!= null && !AnySquad.CurrentInput.GetCurrentMovedSquad())
            {
                AnySquad.CurrentInput.SetCurrentMovedSquad(AnySquad);
            }
        }

        return res;
    }
}
