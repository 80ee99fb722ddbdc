/*
 * Evaluates a mission goal every frame. The goal completes once no living enemy squad stands in
 * the goal's area or a minimum kill count is reached, subject to optional side conditions. Start
 * fills AreaTiles, then Update calls CheckCanBeCompleted until the goal is completed or
 * CanBeAchieved or PermanentlyCanBeAchieved turns false. That check reads tiles, squads,
 * buildings, items and kill statistics from CYEWorldController. When a side condition breaks it
 * clears CanBeAchieved or calls SetPermanentlyCantBeAchieved, and it writes progress into
 * ChallengeText, CurrentKillsCount and the UI people panel. On completion, Update refreshes the
 * mission goal state and saves the game state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYECrushYourEnemiesGoal : CYEMissionGoal {

	/// <summary>
	/// Squad types split on ';'; when set, only kills by these types count toward the kill limits,
	/// and each type is looked up separately in the kill statistics.
	/// </summary>
	public string RequairedSquadTypes = string.Empty;
	/// <summary>
	/// Squad types split on ';'; any recorded kill by one of them for a player other than
	/// EnemyPlayer fails the goal permanently.
	/// </summary>
	public string ProhibitedSquadTypes = string.Empty;
	public bool FailIfUseOtherSquadType = false;
	/// <summary>
	/// When false, the prohibited-type check looks only at CheckKillsForPlayer instead of every
	/// non-enemy player.
	/// </summary>
	public bool IncludeOtherPlayerKills = true;
	public CYE_PLAYER CheckKillsForPlayer = CYE_PLAYER.NONE;

	/// <summary>
	/// Matched with Contains against the SquadType of the world's final strike squad for MyPlayer.
	/// </summary>
	public string RequairedFinalStrikeSquadType = string.Empty;

	/// <summary>
	/// Zero or below disables the check; otherwise the rounded-up HP sum of MyPlayer's counted
	/// squads in the area must reach this value.
	/// </summary>
	public int RequiredRmainingPeopleCount = 0;
	/// <summary>
	/// Empty counts all of MyPlayer's squads; otherwise a squad counts when its SquadType is a
	/// substring of this string.
	/// </summary>
	public string RequiredRmainingPeopleSquadType = string.Empty;
	[HideInInspector]
	public int RequiredRmainingPeopleCurrentCount = 0;

	public int RequiredMinimumKillsCount = 0;
	/// <summary>
	/// Negative disables the maximum; 0 or more sets a limit that fails the goal permanently once
	/// reached, counted only from 2 kills up.
	/// </summary>
	public int RequiredMaximumKillsCount = -1;
	/// <summary>
	/// Selects DistantKillsCount instead of KillsCount in every kill statistic read here.
	/// </summary>
	public bool InlcudeOnlyDistantKillsCount = false;
	[HideInInspector]
	public int CurrentKillsCount = 0;

	/// <summary>
	/// Left empty, it becomes the whole map, since Start fills it with every world tile.
	/// </summary>
	public List<CYETileController> AreaTiles = new List<CYETileController>();
	/// <summary>
	/// When set, every enterable enemy tile in the area must have held a squad at the previous
	/// check.
	/// </summary>
	public bool RequiredSeizedAllEnemyTiles = false;

	/// <summary>
	/// When set, a squad of MyPlayer must stand on the tile of every building in the world; with no
	/// buildings this condition is met.
	/// </summary>
	public bool SquatterMode = false;
	
	/// <summary>
	/// Enemy tiles holding squads as counted by the previous unpaused check; the current check
	/// compares against this older value.
	/// </summary>
	private int PreviousSquadsOnEnemyTilesCount = 0;

	[HideInInspector]
	public	bool	WasStart = false;

	static private int	MyHashType = "CYECrushYourEnemiesGoal".GetHashCode();

	/// <summary>
	/// Shared by all instances; starts at -1 and grows on each unpaused check that evaluates kills,
	/// and a goal updates the people count panel only once this counter has reached its SortID.
	/// </summary>
	protected static	int firstRunSortID = -1;

	static public	int GetMyHashType()
	{
		return MyHashType;
	}

	void	Awake() {

		base.Awake();

		this.TypeHash = MyHashType;

	}

	void	Start ()
	{
		base.Start();

		this.WasStart = true;

		// Fills AreaTiles before the first Update check, which filters squads by area only when
		// the list is not empty.
		this.UpdateTileList(this.AreaTiles);
	}

	/// <summary>
	/// Base placeholders are resolved first; count placeholders become empty when their limit is
	/// disabled, e.g. RequiredMaximumKillsCount -1 gives an empty string while 0 gives "0".
	/// </summary>
	public override	string	GetCompiledString(string source_string)
	{
		if(source_string == null || source_string == string.Empty) return string.Empty;

		string	result_string = base.GetCompiledString(source_string);
		result_string = result_string.Replace("[RequairedSquadTypes]", this.RequairedSquadTypes);
		result_string = result_string.Replace("[ProhibitedSquadTypes]", this.ProhibitedSquadTypes);
		result_string = result_string.Replace("[RequiredRmainingPeopleSquadType]", this.RequiredRmainingPeopleSquadType);
		result_string = result_string.Replace("[RequiredRmainingPeopleCount]", this.RequiredRmainingPeopleCount > 0 ? this.RequiredRmainingPeopleCount.ToString() : string.Empty);
		result_string = result_string.Replace("[RequiredMinimumKillsCount]", this.RequiredMinimumKillsCount > 0 ? this.RequiredMinimumKillsCount.ToString() : string.Empty);
		result_string = result_string.Replace("[RequiredMaximumKillsCount]", this.RequiredMaximumKillsCount >= 0 ? this.RequiredMaximumKillsCount.ToString() : string.Empty);

		return result_string;
	}

	/// <summary>
	/// Removes null entries in place and, if none remain, adds every tile from CYEWorldController,
	/// so a list whose tiles were all destroyed also falls back to the whole map.
	/// </summary>
	private void UpdateTileList(List<CYETileController> list)
	{
		while(list.Remove(null));

		if(list.Count <= 0)
		{
			int	all_tiles_count = CYEWorldController.Get().AllTiles.Length;
			for(int	q = 0; q < all_tiles_count; q++)
			{
				CYETileController	cur_a_tile = CYEWorldController.Get().AllTiles[q];

				bool	aready_exists = false;

				foreach(CYETileController cur_search_a_tile in list)
				{
					if(cur_search_a_tile && cur_search_a_tile == cur_a_tile)
					{
						aready_exists = true;
					}
				}

				if(!aready_exists)
				{
					list.Add(cur_a_tile);
				}
			}
		}
	}

	public void DrawDebug()
	{
		if(!this.isActiveAndEnabled)
		{
			return;
		}
	}

	/// <summary>
	/// Returns true when no living enemy squad remains in the area, or the minimum kill count is
	/// reached, while CanBeAchieved is still true; along the way it may clear CanBeAchieved or mark
	/// the goal permanently unachievable.
	/// </summary>
	public bool CheckCanBeCompleted()
	{
		bool	result = true;

		float	myPlayerRemaingPeopleCount = 0f;

		bool	enemyPlayerWasFound = false;
		bool	myPlayerWasFound = false;
		bool	filesSetComplete = false;

		bool			can_be_completed_by_squatters_mode = !this.SquatterMode;
		if(this.RequiredSeizedAllEnemyTiles)
		{
			int	found_squads_on_enemy_tiles_count = 0;
			int	enemy_tiles_count = 0;

			foreach(CYETileController cur_tile in this.AreaTiles)
			{
				if(cur_tile.IsRealEnterable)
				{
					if(cur_tile.Player == this.EnemyPlayer)
					{
						if(cur_tile.SquadsList.Count > 0)
						{
							found_squads_on_enemy_tiles_count++;
						}
						else
						{
						}
						enemy_tiles_count++;
					}
				}
			}

			// With no enemy tile occupied now, the text shows enemy tiles minus those occupied
			// last time, otherwise the total; e.g. 5 enemy tiles, 2 occupied last time and none
			// now gives "3".
			int	dif = enemy_tiles_count - this.PreviousSquadsOnEnemyTilesCount;
			if(found_squads_on_enemy_tiles_count > 0)
			{
				dif = enemy_tiles_count;
			}

			this.ChallengeText = dif.ToString();
			this.ChallengeTotalText = string.Empty;

			// Fails while the previous count is below the number of enemy tiles; with no enemy
			// tiles in the area, 0 < 0 is false and the condition holds.
			if(this.PreviousSquadsOnEnemyTilesCount < enemy_tiles_count)
			{
				result = false;
			}

			// The stored count is refreshed only while the game is unpaused and not finished, so a
			// pause freezes it.
			if(Time.timeScale > 0f && !CYEWorldController.Get().FinishedGame)
			{
				this.PreviousSquadsOnEnemyTilesCount = 0;
				foreach(CYETileController cur_tile in this.AreaTiles)
				{
					if(cur_tile.IsRealEnterable)
					{
						if(cur_tile.Player == this.EnemyPlayer)
						{
							if(cur_tile.SquadsList.Count > 0)
							{
							    this.PreviousSquadsOnEnemyTilesCount++;
							}
						}
					}
				}
			}
		}

		List<CYEBuildingController> center_building_list = new List<CYEBuildingController>();
		List<bool> center_building_checks_list = new List<bool>();
		// One flag per building, kept at the same index, records whether a squad of MyPlayer
		// stands on its tile.
		if(this.SquatterMode)
		{
			int	all_tiles_count = CYEWorldController.Get().AllTiles.Length;
			for(int	q = 0; q < all_tiles_count; q++)
			{
				CYETileController	cur_tile = CYEWorldController.Get().AllTiles[q];

				if(cur_tile && cur_tile.BuildingOnTile)
				{
					center_building_list.Add(cur_tile.BuildingOnTile);
					center_building_checks_list.Add(false);
				}
			}

			if(center_building_list.Count == 0)
			{
				can_be_completed_by_squatters_mode = true;
			}
		}

		foreach(CYESquadController cur_squad in CYEWorldController.Get().AllSquads)
		{
			// Squads with no people HP left, active or inactive, are ignored before any other
			// check.
			if(cur_squad.PeopleHPSumValue + cur_squad.InactivePeopleHPSumValue <= 0f)
			{
				continue;
			}

			bool	killed = cur_squad.IsKilled;

			if(cur_squad && !killed)
			{
				// Squads whose CanMeleeWithHis is true count for neither side.
				bool	is_corpse_squad = cur_squad.CanMeleeWithHis;
				if(is_corpse_squad)
				{
					continue;
				}

				if(this.AreaTiles.Count > 0)
				{
					bool	contains = false;

					foreach(CYETileController cur_search_tile in this.AreaTiles)
					{
						if(cur_search_tile == cur_squad.SquadTile)
						{
							contains = true;
							break;
						}
					}
					if(!contains)
					{
						continue;
					}
				}

				CYE_PLAYER	sq_player = cur_squad.Player;
				if(sq_player == this.EnemyPlayer)
				{
					enemyPlayerWasFound = true;
				}
				else if(sq_player == this.MyPlayer)
				{
					myPlayerWasFound = true;

					if(this.RequiredRmainingPeopleSquadType == string.Empty || this.RequiredRmainingPeopleSquadType.Contains(cur_squad.SquadType))
					{
						// Each squad's HP sum is rounded up before adding, e.g. 2.3 and 1.1 give 3
						// + 2 = 5.
						myPlayerRemaingPeopleCount += Mathf.Ceil(cur_squad.PeopleHPSumValue + cur_squad.InactivePeopleHPSumValue);
					}

					if(this.SquatterMode)
					{
						for(int	q = 0; q < center_building_list.Count; q++)
						{
							CYEBuildingController cur_building = center_building_list[q];
							if(cur_building.Tile == cur_squad.SquadTile)
							{
								center_building_checks_list[q] = true;
								break;
							}
						}
					}
				}
			}
		}

		while(center_building_checks_list.Remove(false));

		// Prohibited kills are checked for every player except EnemyPlayer; the break leaves only
		// the squad-type loop, so later players are still checked.
		if(this.ProhibitedSquadTypes != string.Empty)
		{
			string[]	prohibited_squad_types = this.ProhibitedSquadTypes.Split(';');

			CYE_PLAYER[] AllPlayersList = {CYE_PLAYER.PLAYER1, CYE_PLAYER.PLAYER2, CYE_PLAYER.NONE, CYE_PLAYER.NEUTRAL};
			for(int q = 0; q < AllPlayersList.Length; q++)
			{
				if(AllPlayersList[q] == this.EnemyPlayer)
				{
					continue;
				}

				if(!this.IncludeOtherPlayerKills && AllPlayersList[q] != this.CheckKillsForPlayer)
				{
					continue;
				}

				foreach(string cur_squad_type in prohibited_squad_types)
				{
					CYEWorldController.KillStatistics info = CYEWorldController.Get().GetKillStatistics(AllPlayersList[q], cur_squad_type);
					if(info != null)
					{
						if(this.InlcudeOnlyDistantKillsCount && info.DistantKillsCount > 0 || !this.InlcudeOnlyDistantKillsCount && info.KillsCount > 0)
						{
							this.SetPermanentlyCantBeAchieved();
							this.CanBeAchieved = false;
							break;
						}
					}
				}
			}
		}


		// Runs when any kill-related option is set; without RequairedSquadTypes the overall total
		// for CheckKillsForPlayer is used.
		if(this.RequiredMinimumKillsCount > 0 || this.RequiredMaximumKillsCount >= 0 || this.FailIfUseOtherSquadType || this.RequairedSquadTypes != string.Empty)
		{
			float	total_kills_count = 0;

			if(this.RequairedSquadTypes == string.Empty)
			{
				total_kills_count = CYEWorldController.Get().GetTotalKillsCount(this.CheckKillsForPlayer, this.InlcudeOnlyDistantKillsCount);
			}
			else
			{
				string[]	required_squad_types = this.RequairedSquadTypes.Split(';');

				foreach(string cur_squad_type in required_squad_types)
				{
					CYEWorldController.KillStatistics info = CYEWorldController.Get().GetKillStatistics(this.CheckKillsForPlayer, cur_squad_type);
					if(info != null)
					{
						if(this.InlcudeOnlyDistantKillsCount)
						{
							total_kills_count += info.DistantKillsCount;
						}
						else
						{
							total_kills_count += info.KillsCount;
						}
					}
				}

				// Required-type kills below all kills means another type scored a kill, which
				// fails the goal permanently.
				if(this.FailIfUseOtherSquadType && total_kills_count < CYEWorldController.Get().GetTotalKillsCount(this.CheckKillsForPlayer, this.InlcudeOnlyDistantKillsCount))
				{
					this.SetPermanentlyCantBeAchieved();
					this.CanBeAchieved = false;
				}
			}

			// Fractional totals are floored, e.g. 7.6 gives 7, and stored in CurrentKillsCount.
			total_kills_count = this.CurrentKillsCount = Mathf.FloorToInt(total_kills_count);

			if(this.RequiredMinimumKillsCount > 0 && total_kills_count >= this.RequiredMinimumKillsCount)
			{
				filesSetComplete = true;
			}

			// With a limit of 3, the third kill fails the goal; the total must also be above 1, so
			// a limit of 0 or 1 triggers only from the second kill.
			if(this.RequiredMaximumKillsCount >= 0 && total_kills_count > 1 && total_kills_count >= this.RequiredMaximumKillsCount)
			{
				this.SetPermanentlyCantBeAchieved();
				this.CanBeAchieved = false;
			}

			// The panel shows kills still needed, never below zero, e.g. minimum 10 and 4 kills
			// show 6.
			if(firstRunSortID >= this.SortID)
			{
				if(this.RequairedSquadTypes != string.Empty)
				{
					CYEIngameUI.Get().UpdatePeopleCountPanel(Mathf.Max(0, this.RequiredMinimumKillsCount - Mathf.CeilToInt(total_kills_count)), this.RequairedSquadTypes);
				}
				else
				{
					CYEIngameUI.Get().UpdatePeopleCountPanel(Mathf.Max(0, this.RequiredMinimumKillsCount - Mathf.CeilToInt(total_kills_count)), "People");
				}
			}
			
			if(Time.timeScale > 0f)
			{
				firstRunSortID++;
			}
		}
		else if(this.RequiredRmainingPeopleCount > 0)
		{
		}

		this.RequiredRmainingPeopleCurrentCount = Mathf.CeilToInt(myPlayerRemaingPeopleCount);

		// Below the required people count, the goal stays possible only if a building can morph
		// into a squad of the required type, neutral Peasants hold enough HP, or a tent item is
		// available; otherwise it fails permanently.
		if(this.RequiredRmainingPeopleCount > 0 && this.RequiredRmainingPeopleCurrentCount < this.RequiredRmainingPeopleCount)
		{
			bool	red_people_call_was_found = false;
			foreach(CYEBuildingController cur_building in CYEWorldController.Get().AllBuildings)
			{
				if(cur_building)
				{
					CYESquadMorphBuilding cur_morph_building = cur_building.HelperSquadMorph;
					// Without a direct squad morph, the squad morph on the building this building
					// morphs into is used.
					if(!cur_morph_building && cur_building.HelperBuildingMorph && cur_building.HelperBuildingMorph.DestBuildingPrefab)
					{
						cur_morph_building = cur_building.HelperBuildingMorph.DestBuildingPrefab.GetComponent<CYESquadMorphBuilding>();
					}
					
					if(cur_morph_building && cur_morph_building.DestSquadPrefab)
					{
						CYESquadController dest_squad_component = cur_morph_building.DestSquadPrefab.GetComponent<CYESquadController>();
						if(dest_squad_component)
						{
							if(this.RequiredRmainingPeopleSquadType != string.Empty)
							{
								if(this.RequiredRmainingPeopleSquadType.Contains(dest_squad_component.SquadType))
								{
									red_people_call_was_found = true;
									break;
								}
							}
							else
							{
								red_people_call_was_found = true;
								break;
							}
						}
					}
				}
			}

			if(!red_people_call_was_found)
			{
				// Example: 5 required and 2 present need 3; neutral Peasants with 2.4 HP round up
				// to 3, which is enough.
				float	need_peoples = this.RequiredRmainingPeopleCount - this.RequiredRmainingPeopleCurrentCount;
				bool	found = false;
				if(this.RequiredRmainingPeopleCurrentCount > 0 && need_peoples > 0)
				{
					float	red_peoples = 0f;
					foreach(CYESquadController cur_squad in CYEWorldController.Get().AllSquads)
					{
						if(cur_squad)
						{
							if(cur_squad.Player == CYE_PLAYER.NONE && cur_squad.SquadType == "Peasant")
							{
								red_peoples += cur_squad.InactivePeopleHPSumValue + cur_squad.PeopleHPSumValue;
							}
						}
					}

					if(Mathf.CeilToInt(red_peoples) >= Mathf.CeilToInt(need_peoples))
					{
						found = true;
					}
				}

				if(!found)
				{
					bool	found_recruitment_items = false;
					// Tents are considered only while MyPlayer still has people and may use items;
					// either an available tent in the items controller or a world tent item owned
					// by MyPlayer counts.
					if(this.RequiredRmainingPeopleCurrentCount > 0 && this.CanUseItems)
					{
						CYEItemsController	items_controller = CYEIngameUI.Get().GetItemsControllerForPlayer(this.MyPlayer);
						if(items_controller)
						{
							int	needed_tents_count = items_controller.GetAvailableItemsCountByType(typeof(CYETentItemController));
							if(needed_tents_count > 0)
							{
								found_recruitment_items = true;
							}
						}
						if(!found_recruitment_items)
						{
							foreach(CYEItem cur_item in CYEWorldController.Get().AllItems)
							{
								if(cur_item && cur_item.HelperTent && cur_item.OwnerPlayer == this.MyPlayer)
								{
									found_recruitment_items = true;
									break;
								}
							}
						}
					}

					if(!found_recruitment_items)
					{
						this.SetPermanentlyCantBeAchieved();
						this.CanBeAchieved = false;
					}
				}
			}
		}

		// The earlier removal of every false flag leaves one entry per occupied building, so equal
		// counts mean every building is occupied.
		if(this.SquatterMode && center_building_checks_list.Count == center_building_list.Count)
		{
			can_be_completed_by_squatters_mode = true;
		}

		// When the goal would succeed, unmet tile, squatter, people or final strike conditions
		// still clear CanBeAchieved, so the method returns false.
		if(!enemyPlayerWasFound || filesSetComplete)
		{
			if(!can_be_completed_by_squatters_mode)
			{
				this.CanBeAchieved = false;
			}

			if(!result || myPlayerRemaingPeopleCount < this.RequiredRmainingPeopleCount)
			{
				this.CanBeAchieved = false;
			}

			this.CheckForFinalStrike();
		}

		// With no enemy left in the area, unmet squatter or people conditions fail the goal
		// permanently.
		if(!can_be_completed_by_squatters_mode && !enemyPlayerWasFound)
		{
			this.SetPermanentlyCantBeAchieved();
		}

		if(!enemyPlayerWasFound && this.RequiredRmainingPeopleCount > 0 && myPlayerRemaingPeopleCount < this.RequiredRmainingPeopleCount)
		{
			this.SetPermanentlyCantBeAchieved();
		}

		// An unreached minimum kill count fails permanently once either side has no squad left in
		// the area.
		if(!enemyPlayerWasFound || !myPlayerWasFound)
		{
			if(this.RequiredMinimumKillsCount > 0 && !filesSetComplete)
			{
				this.SetPermanentlyCantBeAchieved();
			}
		}

		bool	ret = (!enemyPlayerWasFound || filesSetComplete) && this.CanBeAchieved;

		return ret;
	}

	/// <summary>
	/// Returns true and clears CanBeAchieved when MyPlayer is PLAYER1 or PLAYER2 and that player's
	/// final strike squad is missing or not of a required type; returns false in every other case,
	/// including any other MyPlayer.
	/// </summary>
	public bool	CheckForFinalStrike()
	{
		if(this.RequairedFinalStrikeSquadType != string.Empty)
		{
			if(this.MyPlayer == CYE_PLAYER.PLAYER1)
			{
				if(!CYEWorldController.Get().FinalStrikeSquadForPlayer1 || !this.RequairedFinalStrikeSquadType.Contains(CYEWorldController.Get().FinalStrikeSquadForPlayer1.SquadType))
				{
					this.CanBeAchieved = false;

					return true;
				}
			}

			if(this.MyPlayer == CYE_PLAYER.PLAYER2)
			{
				if(!CYEWorldController.Get().FinalStrikeSquadForPlayer2 || !this.RequairedFinalStrikeSquadType.Contains(CYEWorldController.Get().FinalStrikeSquadForPlayer2.SquadType))
				{
					this.CanBeAchieved = false;

					return true;
				}
			}
		}

		return false;
	}
	
	void Update () {

		base.Update();

		// Once the goal is completed or unachievable, evaluation stops.
		if(this.IsCompleted || !this.CanBeAchieved || !this.PermanentlyCanBeAchieved)
		{
			return;
		}

		bool	isCompleted = CheckCanBeCompleted();

		if (isCompleted && !this.IsCompleted)
		{
			{
				// Follow-up actions run only when SetIsCompleted returns true.
				if(this.SetIsCompleted())
				{
					CYEMissionController.Get().UpdateMissionGoalsState();

					CYEGameStateController.Get().SaveState();

                    this.CheckCanShowStuff();
				}
			}
		}
	}
}
