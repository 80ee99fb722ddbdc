/*
 * Goal won by surviving until its time limit runs out. CompleteAfterInTime is set before
 * base.Awake, and base.Update marks the goal ready when the countdown reaches zero. Update then
 * completes it, refreshes mission state and saves.
 */
using UnityEngine;

public class CYETimeSurvivalGoal : CYEMissionGoal {

	[HideInInspector]
	public bool WasStart = false;

	static int MyHashType = typeof(CYETimeSurvivalGoal).ToString().GetHashCode();
	public static int GetMyHashType() {
		return CYETimeSurvivalGoal.MyHashType;
	}
	
	void Awake() {
		this.CompleteAfterInTime = true;
		base.Awake ();

		this.TypeHash = CYETimeSurvivalGoal.MyHashType;
	}

	void Start() {
		base.Start ();
		this.WasStart = true;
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

		if (this.ReadyToComplete && this.IsCompleted == false) {
			if (this.SetIsCompleted ()) {
				CYEMissionController.Get ().UpdateMissionGoalsState ();
				CYEGameStateController.Get ().SaveState ();

				this.CheckCanShowStuff ();
			}
		}
	}
}
