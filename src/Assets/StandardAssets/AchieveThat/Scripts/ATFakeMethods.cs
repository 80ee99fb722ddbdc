using UnityEngine;
using System.Collections.Generic;

// Are the methods of the test mode: the achievements go to the fake sarver only.
public class ATFakeMethods : ATMethods
{
	#region Variables

	// Is the fake sarver.
	public ATFakeSarver FakeServer;
	#endregion

	// Setup our related attributes.
	public override void Ini()
	{
		base.Ini();																						// Do the base initialize.
	}

	// Get all achievements.
	public override List<ATAchievements.Achievement> GetAllAchievements()
	{
		if (FakeServer)																					// If we do have an fake sarver.
		{
			return FakeServer.GetAllAchievements();														// Return a list of all achievements.
		}
		return null;																					// Return nothing that was an error.
	}

	// Get a single achievement.
	public override ATAchievements.Achievement GetAchievement(string id)
	{
		if (FakeServer)																					// If we do have an fake sarver.
		{
			return FakeServer.GetAchievement(id);														// Return a single achievement.
		}
		return null;																					// Return nothing that was an error.
	}

	// Increment an achievement.
	public override void IncrementAchievement(string id, int numSteps)
	{
		base.IncrementAchievement(id, numSteps);														// Run the base component.
		if (FakeServer) FakeServer.IncrementAchievement(id, numSteps);									// Increment the achievement on our fake sarver.
	}

	// Reveal an achievement.
	public override void RevealAchievement(string id)
	{
		base.RevealAchievement(id);																		// Run the base component.
		if (FakeServer) FakeServer.RevealAchievement(id);												// Reveal the achievement on our fake sarver.
	}

	// Set the steps of an achievement.
	public override void SetStepsAchievement(string id, int numSteps)
	{
		base.SetStepsAchievement(id, numSteps);															// Run the base component.
		if (FakeServer) FakeServer.SetStepsAchievement(id, numSteps);									// Set the steps of the achievement on our fake sarver.
	}

	// Unlock an achievement.
	public override void UnlockAchievement(string id)
	{
		base.UnlockAchievement(id);																		// Run the base component.
		if (FakeServer) FakeServer.UnlockAchievement(id);												// Unlock the achievement on our fake sarver.
	}

	// Display the achievements: in test mode they are written to the log.
	public override void DisplayAchievements()
	{
		base.DisplayAchievements();																		// Run the base component.
		List<ATAchievements.Achievement> all = GetAllAchievements();
		if (all == null || !MyAchieveThat) return;
		foreach (ATAchievements.Achievement achievement in all)
		{
			MyAchieveThat.DebugLog(achievement.ID + ": " + achievement.State + " (" + achievement.CurrentSteps + "/" + achievement.TotalSteps + ")");
		}
	}
}
