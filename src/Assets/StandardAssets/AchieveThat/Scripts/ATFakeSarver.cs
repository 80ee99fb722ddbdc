using UnityEngine;
using System.Collections.Generic;

// Is a fake achievements service: keeps the service's side of the achievements here, for test mode and for
// the platforms whose service we only report to.
public class ATFakeSarver : MonoBehaviour
{
	#region Variables

	// Is a reference to my achievethat component.
	[HideInInspector]
	public AchieveThat MyAchieveThat;

	// Are the achievements as the service knows them.
	private List<ATAchievements.Achievement> Achievements = new List<ATAchievements.Achievement>();
	#endregion

	// Setup the service with the achievements database and what was already achieved in the saved game state.
	public void Ini()
	{
		Achievements.Clear();
		if (!MyAchieveThat || MyAchieveThat.Achievements == null)
		{
			return;
		}

		Achievements = MyAchieveThat.Achievements.GetAllAchievementDefinitions();
		foreach (ATAchievements.Achievement achievement in Achievements)
		{
			ATAchievements.Achievement saved = MyAchieveThat.Achievements.GetAchievementSavedState(achievement.ID);
			if (saved != null)
			{
				achievement.Merge(saved);
			}
		}
		MyAchieveThat.DebugLog("Fake Sarver ready with " + Achievements.Count + " achievements.");
	}

	// Get all achievements.
	public List<ATAchievements.Achievement> GetAllAchievements()
	{
		return Achievements;
	}

	// Get a single achievement.
	public ATAchievements.Achievement GetAchievement(string id)
	{
		foreach (ATAchievements.Achievement achievement in Achievements)
		{
			if (achievement.ID == id)
			{
				return achievement;
			}
		}
		return null;
	}

	// Increment an achievement.
	public void IncrementAchievement(string id, int numSteps)
	{
		ATAchievements.Achievement achievement = GetOrAddAchievement(id);
		if (achievement != null)
		{
			achievement.AddSteps(numSteps);
		}
	}

	// Reveal an achievement.
	public void RevealAchievement(string id)
	{
		ATAchievements.Achievement achievement = GetOrAddAchievement(id);
		if (achievement != null && achievement.State == ATAchievements.Achievement.STATE.HIDDEN)
		{
			achievement.State = ATAchievements.Achievement.STATE.REVEALED;
		}
	}

	// Set the steps of an achievement.
	public void SetStepsAchievement(string id, int numSteps)
	{
		ATAchievements.Achievement achievement = GetOrAddAchievement(id);
		if (achievement != null)
		{
			achievement.SetSteps(numSteps);
		}
	}

	// Unlock an achievement.
	public void UnlockAchievement(string id)
	{
		ATAchievements.Achievement achievement = GetOrAddAchievement(id);
		if (achievement != null)
		{
			achievement.Unlock();
		}
	}

	// Get an achievement, adding it from the database when the service does not know it yet.
	private ATAchievements.Achievement GetOrAddAchievement(string id)
	{
		if (id == null || id.Length <= 0)
		{
			return null;
		}
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement == null)
		{
			achievement = (MyAchieveThat && MyAchieveThat.Achievements != null) ? MyAchieveThat.Achievements.GetAchievementDefinition(id) : new ATAchievements.Achievement(id, 0, ATAchievements.Achievement.STATE.REVEALED);
			Achievements.Add(achievement);
		}
		return achievement;
	}
}
