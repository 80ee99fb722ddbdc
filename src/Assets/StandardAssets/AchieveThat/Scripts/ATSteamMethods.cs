using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR || UNITY_STANDALONE
using Steamworks;
#endif
public class ATSteamMethods : ATMethods
{
	#region Variables

	// Is the fake sarver.
	public ATFakeSarver FakeServer;
	#endregion

	// Setup out steam user stats related attributes.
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
		FakeServer.IncrementAchievement(id, numSteps);													// Increment the achievement on our fake sarver.
		ATAchievements.Achievement achievement = FakeServer.GetAchievement(id);							// Get the achievement.
#if UNITY_EDITOR || UNITY_STANDALONE
		if (achievement != null && CYEPlatformController.Get().SteamEnabled)
		{
			SteamUserStats.SetStat("S_" + achievement.ID, achievement.CurrentSteps);					// Set the progress to the achievement.
			SteamUserStats.StoreStats();																// Store the stats.
		}
#endif
	}

	// Reveal an achievement. Basically means remove it from hidden and mark it complete.
	public override void RevealAchievement(string id)
	{
		base.RevealAchievement(id);																		// Run the base component.
		FakeServer.RevealAchievement(id);																// Reveal the achievement on our fake sarver.
	}

	// Set the steps of an achievement.
	public override void SetStepsAchievement(string id, int numSteps)
	{
		base.SetStepsAchievement(id, numSteps);																			// Run the base component.
		FakeServer.SetStepsAchievement(id, numSteps);																	// Set the steps of the achievement on our fake sarver.
		ATAchievements.Achievement achievement = FakeServer.GetAchievement(id);											// Get the achievement.
#if UNITY_EDITOR || UNITY_STANDALONE
		if (achievement != null && CYEPlatformController.Get().SteamEnabled)
		{
			SteamUserStats.SetStat("S_" + achievement.ID, achievement.CurrentSteps);									// Set the progress to the achievement.
			SteamUserStats.StoreStats();																				// Store the stats.
		}
#endif
	}

	// Unlock an achievement.
	public override void UnlockAchievement(string id)
	{
		base.UnlockAchievement(id);																		// Run the base component.
		FakeServer.UnlockAchievement(id);																// Unlock the achievement on our fake sarver.
#if UNITY_EDITOR || UNITY_STANDALONE
		if (CYEPlatformController.Get().SteamEnabled)
		{
			SteamUserStats.SetAchievement(id);															// Set the achievement as unlocked on steam.
			SteamUserStats.StoreStats();																// Store the stats.
		}
#endif
	}

	// Display the GameServices view.
	public override void DisplayAchievements()
	{
		base.DisplayAchievements();																		// Run the base component.
	}
}
