/*
 * Goal for taking an area. It completes when every building on the area tiles holds a squad of
 * MyPlayer and, optionally, every enterable enemy-owned area tile is occupied. It fails when the
 * area lacks either an EnemyPlayer squad or a MyPlayer squad. If AreaTiles is empty, Start fills
 * it with every tile in the world.
 */
using UnityEngine;
using System.Collections.Generic;

public class CYESquatterGoal : CYEMissionGoal
{
	public List<CYETileController> AreaTiles = new List<CYETileController> ();

	public bool RequiredSeizedAllEnemyTiles = false;

	private int PreviousSquadsOnEnemyTilesCount = 0;

	[HideInInspector]
	public bool WasStart = false;

	static int MyHashType = typeof(CYESquatterGoal).ToString().GetHashCode();
	public static int GetMyHashType() {
		return CYESquatterGoal.MyHashType;
	}

	void Awake() {
		base.Awake ();

		this.TypeHash = CYESquatterGoal.MyHashType;
	}

	void Start() {
		base.Start ();
		this.WasStart = true;

		this.UpdateTileList (this.AreaTiles);
	}

	void UpdateTileList(List<CYETileController> list) {
		// just add if dont be there
		while (list.Remove (null)) {
		}
		if (list.Count <= 0) {
			foreach (CYETileController cur_col in CYEWorldController.Get().AllTiles) {
				var bfind = false;
				foreach (CYETileController cur_tile in list) {
					if (cur_tile) {
						if (cur_tile == cur_col) {
							bfind = true;
						}
					}
				}
				if (!bfind) {
					list.Add (cur_col);
				}
			}
		}
	}

	public void DrawDebug()
	{
		if (this.isActiveAndEnabled == false) {
			return;
		}
	}

	bool CheckCanBeCompleted() {
		var retBool = true;
		
		var AttackingPlayerPeopleSum = 0f;

		bool isAttackingSquadsExists = false;
		bool isDefenderSquadsExists = false;
		bool isNoOnePeopleExists = false;


		if (this.RequiredSeizedAllEnemyTiles) {
			var enemy_tiles_count = 0;
			var curCountSquadsOnEnemyTiles = 0;
			foreach (CYETileController cur_col in this.AreaTiles) {
				if (cur_col.Enterable && cur_col.Player == this.EnemyPlayer) {
					if (cur_col.SquadsList.Count > 0) {
						foreach (CYESquadController cur_squad in cur_col.SquadsList) {
							if (!cur_squad.CanMeleeWithHis) {
								curCountSquadsOnEnemyTiles++;
								break;
							}
						}
					}
					enemy_tiles_count++;
				}
			}

			// The tile condition must hold on two consecutive frames. With 3 enemy tiles, the
			// stored count from the previous frame must also be 3, so tiles seized this frame only
			// pass on the next one. The current count needs a squad without CanMeleeWithHis, while
			// the stored count accepts any squad.
			if (this.PreviousSquadsOnEnemyTilesCount < enemy_tiles_count || curCountSquadsOnEnemyTiles < enemy_tiles_count) {
				retBool = false;
			}

			// The stored count is refreshed only while time runs and the game is not finished.
			if (Time.timeScale > 0 && !CYEWorldController.Get().FinishedGame) {
				this.PreviousSquadsOnEnemyTilesCount = 0;
				foreach (CYETileController cur_col in this.AreaTiles) {
					if (cur_col.Enterable && cur_col.Player == this.EnemyPlayer) {
						if (cur_col.SquadsList.Count > 0) {
							this.PreviousSquadsOnEnemyTilesCount++;
						}
					}
				}
			}
		}

		var BuildingsOnAreaTileList = new List<CYEBuildingController> ();
		// Parallel to the building list: entry i becomes true when a MyPlayer squad with people
		// stands on the tile of building i.
		var ThisBuildingWasChecked = new List<bool> ();
		foreach (CYETileController curAreaTile in this.AreaTiles) {
			if (curAreaTile) {
				if (curAreaTile.BuildingOnTile) {
					BuildingsOnAreaTileList.Add (curAreaTile.BuildingOnTile);
					ThisBuildingWasChecked.Add (false);
				}
			}
		}

		if (BuildingsOnAreaTileList.Count == 0) {
			isNoOnePeopleExists = true;
		}

		foreach (CYESquadController curSquad in CYEWorldController.Get().AllSquads) {
			if (curSquad.PeopleHPSumValue + curSquad.InactivePeopleHPSumValue <= 0) {
				continue;
			}

			if (curSquad && !curSquad.IsKilled) {
				// When area tiles are set, squads outside them are ignored.
				if (AreaTiles.Count > 0) {
					var bBreak = false;
					foreach (CYETileController curAreaTile in AreaTiles) {
						if (curAreaTile == curSquad.SquadTile) {
							bBreak = true;
							break;
						}
					}
					if (bBreak == false) {
						continue;
					}
				}

				if (curSquad.Player == this.EnemyPlayer) {
					isAttackingSquadsExists = true;
				} else if (curSquad.Player == this.MyPlayer) {
					isDefenderSquadsExists = true;

					AttackingPlayerPeopleSum += Mathf.Ceil (curSquad.PeopleHPSumValue + curSquad.InactivePeopleHPSumValue);

					if (curSquad.People.Count > 0) {
						for (int i = 0; i < BuildingsOnAreaTileList.Count; i++) {
							if (BuildingsOnAreaTileList [i].Tile == curSquad.SquadTile) {
								ThisBuildingWasChecked [i] = true;
								break;
							}
						}
					}
				}
			}
		}

		// Removing every false leaves only the reached buildings, so equal counts mean every
		// building holds a MyPlayer squad.
		while (ThisBuildingWasChecked.Remove (false)) {
		}

		if (ThisBuildingWasChecked.Count == BuildingsOnAreaTileList.Count) {
			isNoOnePeopleExists = true;
		}

		// Failing here also clears CanBeAchieved, so the check below then returns false.
		if (!isAttackingSquadsExists || !isDefenderSquadsExists) {
			this.SetPermanentlyCantBeAchieved ();
		}

		if (isNoOnePeopleExists && retBool && this.CanBeAchieved) {
			return true;
		}


		return false;
	}

	void Update() {
		base.Update ();

		if (this.IsCompleted)
			return;

		if (this.CanBeAchieved == false)
			return;

		if (!PermanentlyCanBeAchieved) {
			return;
		}

		var curCompleted = this.CheckCanBeCompleted ();
		if (curCompleted) {
			if (this.IsCompleted == false) {
				if (this.SetIsCompleted ()) {
					CYEMissionController.Get ().UpdateMissionGoalsState ();
					CYEGameStateController.Get ().SaveState ();

					this.CheckCanShowStuff ();
				}
			}
		}
	}
}
