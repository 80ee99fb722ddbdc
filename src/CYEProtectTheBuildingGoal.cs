/*
 * Goal won by still holding a building when its time limit runs out. It is lost as soon as the
 * building's tile belongs to EnemyPlayer.
 */
using UnityEngine;

public class CYEProtectTheBuildingGoal : CYEMissionGoal {

	public CYEBuildingController BuildingObject;
	private CYETileController BuildingTileObject;

	[HideInInspector]
	public bool WasStart = false;

	static int MyHashType = typeof(CYEProtectTheBuildingGoal).ToString().GetHashCode();
	public static int GetMyHashType() {
		return CYEProtectTheBuildingGoal.MyHashType;
	}
	
	void Awake() { 
		// Set before base.Awake so that the timed goal is not made unachievable at start.
		this.CompleteAfterInTime = true;
		base.Awake ();

		this.TypeHash = CYEProtectTheBuildingGoal.MyHashType;
	}

	void Start() {
		base.Start ();
		this.WasStart = true;
	}

	void Update() {
		base.Update ();

		// The tile is remembered so that, if the building reference is lost, whatever building now
		// stands on that tile is picked up.
		if (this.BuildingObject) {
			this.BuildingTileObject = this.BuildingObject.Tile;
		} else {
			if (this.BuildingTileObject) {
				this.BuildingObject = this.BuildingTileObject.BuildingOnTile;
			}
		}

		if (this.IsCompleted)
			return;

		if (this.CanBeAchieved == false)
			return;

		if (!PermanentlyCanBeAchieved) {
			return;
		}

		if (!this.BuildingTileObject)
			return;
		
		if (!this.BuildingObject)
			return;

		if (this.BuildingObject) {
			if (this.BuildingObject.Tile.Player == this.EnemyPlayer) {
				this.CanBeAchieved = false;
				this.SetPermanentlyCantBeAchieved ();
			} else {
				// base.Update sets ReadyToComplete once the countdown reaches zero. A successful
				// completion then refreshes mission state and saves.
				if (this.IsCompleted == false && this.CanBeAchieved && this.ReadyToComplete && this.SetIsCompleted ()) {
					CYEMissionController.Get ().UpdateMissionGoalsState ();
					CYEGameStateController.Get ().SaveState ();

					this.CheckCanShowStuff ();
				}
			}
		}
	}

}
