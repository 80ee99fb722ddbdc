using UnityEngine;
using System.Collections.Generic;

public class ATAchievements
{
	[System.Serializable]
	public class Achievement
	{
		// The states ordered from the least to the most achieved.
		public enum STATE
		{
			HIDDEN,
			REVEALED,
			UNLOCKED
		}

		// Is the id of the achievement (the same on every service).
		public string ID = string.Empty;

		// Is the state of the achievement.
		public STATE State = STATE.REVEALED;

		// Are the steps done so far (for an incremental achievement).
		public int CurrentSteps = 0;

		// Are the steps needed to unlock it; 0 when it is unlocked at once.
		public int TotalSteps = 0;

		public Achievement()
		{
		}

		public Achievement(string id, int totalSteps, STATE state)
		{
			ID = id;
			TotalSteps = totalSteps;
			State = state;
		}

		// Is this an achievement unlocked step by step?
		public bool IsIncremental()
		{
			return TotalSteps > 0;
		}

		// Make a copy of this achievement.
		public Achievement Clone()
		{
			Achievement copy = new Achievement(ID, TotalSteps, State);
			copy.CurrentSteps = CurrentSteps;
			return copy;
		}

		// Add the steps to the achievement; it gets unlocked when all are done.
		public void AddSteps(int numSteps)
		{
			SetSteps(CurrentSteps + numSteps);
		}

		// Set the steps of the achievement (they never go back); it gets unlocked when all are done.
		public void SetSteps(int numSteps)
		{
			if (State == STATE.UNLOCKED)
			{
				return;
			}
			CurrentSteps = Mathf.Clamp(Mathf.Max(CurrentSteps, numSteps), 0, TotalSteps);
			if (State == STATE.HIDDEN && CurrentSteps > 0)
			{
				State = STATE.REVEALED;
			}
			if (CurrentSteps >= TotalSteps)
			{
				Unlock();
			}
		}

		// Unlock the achievement.
		public void Unlock()
		{
			State = STATE.UNLOCKED;
			CurrentSteps = TotalSteps;
		}

		// Merge another state of the same achievement into this one (the more achieved wins).
		public bool Merge(Achievement achievement)
		{
			if (achievement == null || achievement.ID != ID)
			{
				return false;
			}
			TotalSteps = Mathf.Max(TotalSteps, achievement.TotalSteps);
			CurrentSteps = Mathf.Max(CurrentSteps, achievement.CurrentSteps);
			if ((int)achievement.State > (int)State)
			{
				State = achievement.State;
			}
			return true;
		}
	}

	#region Variables

	// Is the achievethat component using this.
	private AchieveThat MyAchieveThat = null;

	// Is the database: every achievement of the game in its starting state.
	private List<Achievement> Database = new List<Achievement>();
	#endregion

	// Setup our achievements with the database.
	public void Ini(AchieveThat achieveThat)
	{
		MyAchieveThat = achieveThat;

		Database.Clear();
		Database.Add(new Achievement("FIRST_BEER", 0, Achievement.STATE.REVEALED));
		Database.Add(new Achievement("GANGBANG", 0, Achievement.STATE.REVEALED));
		Database.Add(new Achievement("HITEM_WITH_ECONOMY", 0, Achievement.STATE.REVEALED));
		Database.Add(new Achievement("EXPLODE_YOUR_ENEMIES", 0, Achievement.STATE.REVEALED));
		Database.Add(new Achievement("PLAYING_DIRTY", 10, Achievement.STATE.REVEALED));
		Database.Add(new Achievement("CHARLIE_SHEEN", 10, Achievement.STATE.REVEALED));
		Database.Add(new Achievement(CYEGameStateController.TotalRespectAchievementID, 100, Achievement.STATE.REVEALED));
		Database.Add(new Achievement(CYEGameStateController.TotalBeerAchievementID, 100, Achievement.STATE.REVEALED));

		MyAchieveThat.DebugLog("Achievements database: " + Database.Count);
	}

	// Get the starting state of an achievement from the database; an achievement not in it is unlocked at once.
	public Achievement GetAchievementDefinition(string id)
	{
		foreach (Achievement achievement in Database)
		{
			if (achievement.ID == id)
			{
				return achievement.Clone();
			}
		}
		return new Achievement(id, 0, Achievement.STATE.REVEALED);
	}

	// Get the starting state of every achievement of the database.
	public List<Achievement> GetAllAchievementDefinitions()
	{
		List<Achievement> list = new List<Achievement>();
		foreach (Achievement achievement in Database)
		{
			list.Add(achievement.Clone());
		}
		return list;
	}

	// Get the state of an achievement kept in the saved game state, or null when it was never touched.
	public Achievement GetAchievementSavedState(string id)
	{
		List<Achievement> saved = GetSavedAchievements();
		if (saved != null)
		{
			foreach (Achievement achievement in saved)
			{
				if (achievement != null && achievement.ID == id)
				{
					return achievement;
				}
			}
		}
		return null;
	}

	// Unlock an achievement: kept in the saved game state and reported to the service.
	public void Unlock(string id)
	{
		Achievement saved = GetOrAddSavedState(id);
		if (saved == null || saved.State == Achievement.STATE.UNLOCKED)
		{
			return;
		}

		saved.Unlock();
		MyAchieveThat.DebugLog("Unlock " + id);
		if (MyAchieveThat.Methods)
		{
			MyAchieveThat.Methods.UnlockAchievement(id);
		}
		CYEGameStateController.Get().SaveState();
	}

	// Increment the steps of an achievement; it gets unlocked when all are done.
	public void Increment(string id, int numSteps)
	{
		Achievement saved = GetOrAddSavedState(id);
		if (saved == null || saved.State == Achievement.STATE.UNLOCKED)
		{
			return;
		}

		if (!saved.IsIncremental())
		{
			Unlock(id);
			return;
		}

		saved.AddSteps(numSteps);
		MyAchieveThat.DebugLog("Increment " + id + " " + saved.CurrentSteps + "/" + saved.TotalSteps);
		if (MyAchieveThat.Methods)
		{
			MyAchieveThat.Methods.IncrementAchievement(id, numSteps);
		}
		UnlockIfAllStepsDone(saved);
	}

	// Set the steps of an achievement (they never go back); it gets unlocked when all are done.
	public void SetSteps(string id, int numSteps)
	{
		Achievement saved = GetOrAddSavedState(id);
		if (saved == null || saved.State == Achievement.STATE.UNLOCKED || !saved.IsIncremental() || numSteps <= saved.CurrentSteps)
		{
			return;
		}

		saved.SetSteps(numSteps);
		MyAchieveThat.DebugLog("Set steps " + id + " " + saved.CurrentSteps + "/" + saved.TotalSteps);
		if (MyAchieveThat.Methods)
		{
			MyAchieveThat.Methods.SetStepsAchievement(id, saved.CurrentSteps);
		}
		UnlockIfAllStepsDone(saved);
	}

	// Display the achievements of the service.
	public void Display()
	{
		if (MyAchieveThat.Methods)
		{
			MyAchieveThat.Methods.DisplayAchievements();
		}
	}

	// Report the unlock of an achievement whose steps are all done, else save its steps soon.
	private void UnlockIfAllStepsDone(Achievement saved)
	{
		if (saved.State == Achievement.STATE.UNLOCKED)
		{
			MyAchieveThat.DebugLog("Unlock " + saved.ID);
			if (MyAchieveThat.Methods)
			{
				MyAchieveThat.Methods.UnlockAchievement(saved.ID);
			}
			CYEGameStateController.Get().SaveState();
		}
		else
		{
			CYEGameStateController.Get().NotifySaveState(3);
		}
	}

	// Get the achievements list of the saved game state.
	private List<Achievement> GetSavedAchievements()
	{
		if (!CYEGameStateController.Get() || CYEGameStateController.Get().GameState == null)
		{
			return null;
		}
		if (CYEGameStateController.Get().GameState.Achievements == null)
		{
			CYEGameStateController.Get().GameState.Achievements = new List<Achievement>();
		}
		return CYEGameStateController.Get().GameState.Achievements;
	}

	// Get the saved state of an achievement, adding it from the database when it was never touched.
	private Achievement GetOrAddSavedState(string id)
	{
		if (id == null || id.Length <= 0)
		{
			return null;
		}

		Achievement saved = GetAchievementSavedState(id);
		if (saved == null)
		{
			List<Achievement> list = GetSavedAchievements();
			if (list == null)
			{
				return null;
			}
			saved = GetAchievementDefinition(id);
			list.Add(saved);
		}
		return saved;
	}
}
