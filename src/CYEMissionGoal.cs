/*
 * Base behaviour for a mission goal. Each frame, Update ticks the countdowns and recomputes
 * CanBeAchieved and ReadyToComplete from the time limit, the squad size cap and the item ban.
 * Subclasses call it first, then decide completion through SetIsCompleted.
 * SetPermanentlyCantBeAchieved latches failure and shows the failure UI and notification once.
 * Start replaces Name and Description with localized, placeholder-filled text, and
 * CheckCanShowStuff shows the success UI once after a completion made in this session.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CYEGoalReward {
	public string Name = "Respect";
	public float Quantity = 1f;
}

public class CYEMissionGoal : MonoBehaviour {

	public int SortID = 0;
	[HideInInspector]
	public bool Warning;

	[HideInInspector]
	public bool IsCompleted = false;
	[HideInInspector]
	public bool WasCompleted = false;
	public string NameID;

	public string Name;
	public string Description;
	public bool IsMainGoal;
	public float InTime = 0;

	[HideInInspector]
	public bool CompleteAfterInTime = false;
	[HideInInspector]
	public float InTimeCounter = 0f;

	public float TakeYourTime = 0;
	[HideInInspector]
	public float TakeYourTimeCounter = 0f;
	[HideInInspector]
	public bool ReadyToComplete = false;

	[HideInInspector]
	public bool CanBeAchieved = true;

	[HideInInspector]
	public bool PermanentlyCanBeAchieved = true;

	[HideInInspector]
	public bool PrevPermanentlyCanBeAchieved = true;

	public CYEStuffToShow StuffToShow;
	public CYEStuffToShow StuffToShowOnFail;
	public CYEStuffToShow StuffToShowOnFailAfterContinue;
	[HideInInspector]
	public bool ShowMessageBox = true;

	[HideInInspector]
	public List<CYEGoalReward> Rewards = new List<CYEGoalReward>();

	public bool CanUseItems = true;
	public bool WithoutRecruiting = false;
	public int RequiredMaxPeoplePerSquad = 0;

	[HideInInspector]
	public int PeopleCountInMyBiggestSquad = 0;

	[HideInInspector]
	public static CYEMissionGoal LastCompletedGoal = null;

	[HideInInspector]
	public CYE_PLAYER EnemyPlayer = CYE_PLAYER.PLAYER2;

	private bool WasShowStuff = false;

	[HideInInspector]
	public int TypeHash = typeof(CYEMissionGoal).ToString().GetHashCode();

	[HideInInspector]
	public string ChallengeText;

	[HideInInspector]
	public string ChallengeTotalText;

	[HideInInspector]
	public CYE_PLAYER MyPlayer;

	public void Awake() {
		if (this.Rewards.Count <= 0) {
			CYEGoalReward newReward = new CYEGoalReward();
			this.Rewards.Add (newReward);
		}
		this.InTimeCounter = this.InTime;
		// A timed goal that does not complete when its time runs out starts unachievable.
		// Subclasses that complete on expiry set CompleteAfterInTime before calling this method.
		if (this.InTime > 0 && this.CompleteAfterInTime == false) {
			this.CanBeAchieved = false;
		}

		this.TakeYourTimeCounter = this.TakeYourTime;
	}

	public void Start() {
		this.Name = this.GetCompiledName ();
		this.Description = this.GetCompiledDescription ();
	}

	public virtual string GetCompiledName() {
		return this.GetCompiledString(this.Name);
	}

	public virtual string GetCompiledDescription() {
		return this.GetCompiledString (this.Description);
	}

	public virtual string GetCompiledString(string source_string){
		if (source_string == null) {
			return string.Empty;
		} else if (source_string == string.Empty) {
			return string.Empty;
		}
		string retStr = string.Empty;

		// Each '+'-separated piece is looked up under "Goals/" plus the piece, and an empty lookup
		// result keeps the raw piece. So "Intro+Extra", with only Intro translated, gives that
		// translation followed by "Extra".
		string[] splitter = source_string.Split('+');

		foreach (string loc_id in splitter) {
			var k = loc_id;
			k = I2.Loc.ScriptLocalization.Get ("Goals/" + k, false);
			if (k != "") {
				retStr += k;
			} else {
				retStr += loc_id;
			}
		}

		retStr = CompileString (retStr);

		return retStr;
	}


	public string CompileString(string str2compile){
		string tmpstr = str2compile;

		tmpstr = tmpstr.Replace ("[InTime]", this.InTime.ToString());
		tmpstr = tmpstr.Replace ("[InTimeMinutes]", ((int)(this.InTime/60f)).ToString());
		tmpstr = tmpstr.Replace ("[InTimeSeconds]", this.InTime.ToString());
		// The digital form splits the time into minutes and rounded seconds: InTime 125 gives
		// "02:05". For the same value, [InTimeMinutes] gives "2" and [InTimeSeconds] repeats the
		// raw value.
		var minutes = Mathf.FloorToInt(this.InTime / 60F);
		var seconds = Mathf.RoundToInt(this.InTime - minutes * 60);
		tmpstr = tmpstr.Replace ("[InTimeDigital]", string.Format("{0:00}:{1:00}", minutes, seconds).ToString());

		tmpstr = tmpstr.Replace ("[TakeYourTime]", this.TakeYourTime.ToString());
		tmpstr = tmpstr.Replace ("[TakeYourTimeMinutes]",((int)(this.TakeYourTime / 60f)).ToString());
		tmpstr = tmpstr.Replace ("[TakeYourTimeSeconds]", this.TakeYourTime.ToString());
		minutes = Mathf.FloorToInt(this.TakeYourTime / 60F);
		seconds = Mathf.RoundToInt(this.TakeYourTime - minutes * 60);
		tmpstr = tmpstr.Replace ("[TakeYourTimeDigital]", string.Format("{0:00}:{1:00}", minutes, seconds).ToString());

		tmpstr = tmpstr.Replace ("[RequiredMaxPeoplePerSquad]", this.RequiredMaxPeoplePerSquad.ToString());
		return tmpstr;
	}

	public void CheckCanShowStuff() {
		// Runs only for a goal completed in this session (WasCompleted marks an earlier
		// completion) and only while time runs. The flag is set even when ShowUIStuff returns
		// false, so the stuff is offered once, and time pauses only if it was shown.
		if (!this.WasShowStuff) {
			if (this.IsCompleted) {
				if (!this.WasCompleted) {
					if (Time.timeScale > 0) {
						if (this.StuffToShow) {
							if (CYEWorldController.Get ().ShowUIStuff (this.StuffToShow)) {
								Time.timeScale = 0;
							}
							this.WasShowStuff = true;
						}
					}
				}
			}
		}
	}

	public void SetPermanentlyCantBeAchieved() {
		if (this.IsCompleted) {
			return;
		}
		if (this.PermanentlyCanBeAchieved == true) {
			Debug.Log ("SetPermanentlyCantBeAchieved");
		}
		this.PermanentlyCanBeAchieved = false;
		this.CanBeAchieved = false;

		// PrevPermanentlyCanBeAchieved makes the failure reaction a one-time event. The fail UI
		// (only while active and not paused) and the notification run on the first failure, and
		// later calls only reassert the flags.
		if (this.PermanentlyCanBeAchieved == false && this.PrevPermanentlyCanBeAchieved == true) {
			if (this.isActiveAndEnabled) {
				if (Time.timeScale > 0) {
					if (this.StuffToShowOnFail) {
						if (CYEWorldController.Get ().ShowUIStuff (this.StuffToShowOnFail)) {
							Time.timeScale = 0;
						}
						this.WasShowStuff = true;
					}
					if (this.StuffToShowOnFailAfterContinue) {
						CYEIngameUI.Get ().StuffsToShowAfterContinue.Add (this.StuffToShowOnFailAfterContinue);
					}
				}
			}
			CYEIngameUI.Get ().CreateNewNotify ("\"" + this.Name + "\"" + " Goal Can't be achieved.");
			this.PrevPermanentlyCanBeAchieved = false;
		}
		
	}

	public void Update() {
		// Countdowns stop once the goal is completed or the game is finished. After failure or
		// game end the goal stays unachievable and nothing below runs.
		if (! this.IsCompleted && ! CYEWorldController.Get ().FinishedGame) {
			this.UpdateCounters ();
		}
		if (this.PermanentlyCanBeAchieved == false || CYEWorldController.Get ().FinishedGame == true) {
			this.CanBeAchieved = false;
			return;
		}

		this.CheckCanShowStuff ();

		this.PeopleCountInMyBiggestSquad = 0;

		var isSquadWithPeopleMoreThanRequired = false;

		if (this.RequiredMaxPeoplePerSquad > 0) {

			foreach (CYESquadController cur_squad in CYEWorldController.Get().AllSquads) {
				if (cur_squad.Player != this.MyPlayer || cur_squad.CanMeleeWithHis == true) {
					continue;
				}
				// A squad's people count is the rounded-up sum of its active and inactive HP
				// values. For example, 4.2 + 1.1 = 5.3 counts as 6, which fails a goal capped at
				// 5. Squads of other players, or with CanMeleeWithHis set, are not counted.
				var curPeopleInSquad = Mathf.CeilToInt (cur_squad.PeopleHPSumValue + cur_squad.InactivePeopleHPSumValue);
				if (curPeopleInSquad > this.RequiredMaxPeoplePerSquad) {
					isSquadWithPeopleMoreThanRequired = true;
				}

				if (curPeopleInSquad > this.PeopleCountInMyBiggestSquad) {
					this.PeopleCountInMyBiggestSquad = curPeopleInSquad;
				}
			}
		}
		if (isSquadWithPeopleMoreThanRequired) {
			this.CanBeAchieved = false;
			this.SetPermanentlyCantBeAchieved ();
		}

		if (!this.CanUseItems) {
			if (CYEIngameUI.Get ().GetItemsControllerForPlayer (this.MyPlayer).LastSpawnedItem != null) {
				this.CanBeAchieved = false;
				this.SetPermanentlyCantBeAchieved ();
				return;
			}
		}

		if (InTime > 0) {
			// On expiry, a goal with CompleteAfterInTime becomes ready to complete and any other
			// timed goal fails. Before expiry, or with no time limit, the goal is achievable but
			// not ready.
			if (InTimeCounter <= 0) {
				if (CompleteAfterInTime == true) {
					this.CanBeAchieved = true;
					this.ReadyToComplete = true;
				} else {
					this.CanBeAchieved = false;
					this.SetPermanentlyCantBeAchieved ();
					return;
				}
			} else {
				this.CanBeAchieved = true;
				this.ReadyToComplete = false;
			}
		} else {
			this.CanBeAchieved = true;
			this.ReadyToComplete = false;
		}
	}


	void UpdateCounters() {
		if (Time.timeScale > 0) {
			if (this.InTime > 0) {
				this.InTimeCounter -= Time.deltaTime;
			}
		}
		if (this.TakeYourTime > 0) {
			this.TakeYourTimeCounter -= Time.deltaTime;
		}
	}

	public bool CheckCanBeAchievedNow() {

		// While the TakeYourTime counter is above zero the goal cannot be completed.
		if (this.TakeYourTime > 0) {
			if (this.TakeYourTimeCounter > 0) {
				return false;
			}
		}
		return true;
	}

	public bool SetIsCompleted() {
		// A completion attempt before TakeYourTime runs out fails the goal permanently instead. On
		// success, the notification wording tells a repeat from a first completion, and the static
		// LastCompletedGoal records this goal.
		if (this.CheckCanBeAchievedNow ()) {
			if (WasCompleted) {
				CYEIngameUI.Get ().CreateNewNotify ("\"" + this.Name + "\"" + " Goal Achieved!");
			} else {
				CYEIngameUI.Get ().CreateNewNotify ("New " + "\"" + this.Name  + "\"" + " Goal Achieved!");
			}
			LastCompletedGoal = this;
			CYEIngameUI.Get ().ShowFirstSuccessSplash = true;
			return this.IsCompleted = true;
		} else {
			this.SetPermanentlyCantBeAchieved ();
		}
		return false;
	}

	public void SetWasCompleted() {
		// Records an earlier completion so that CheckCanShowStuff will not show the success UI
		// again.
		this.WasCompleted = true;
		this.WasShowStuff = true;
	}

}
