using UnityEngine;
using System.Collections.Generic;

// Are the methods of the Mac App Store version: the achievements go to the fake sarver and are reported to Game Center.
public class ATMacAppStoreMethods : ATFakeMethods
{
	// Increment an achievement.
	public override void IncrementAchievement(string id, int numSteps)
	{
		base.IncrementAchievement(id, numSteps);														// Run the fake sarver's component.
		ReportProgress(GetAchievement(id));																// Report the progress to Game Center.
	}

	// Set the steps of an achievement.
	public override void SetStepsAchievement(string id, int numSteps)
	{
		base.SetStepsAchievement(id, numSteps);															// Run the fake sarver's component.
		ReportProgress(GetAchievement(id));																// Report the progress to Game Center.
	}

	// Unlock an achievement.
	public override void UnlockAchievement(string id)
	{
		base.UnlockAchievement(id);																		// Run the fake sarver's component.
		if (Social.localUser.authenticated)																// If we are signed in Game Center.
		{
			Social.ReportProgress(id, 100.0, OnReported);												// Report the achievement as done.
		}
	}

	// Display the Game Center view.
	public override void DisplayAchievements()
	{
		base.DisplayAchievements();																		// Run the fake sarver's component.
		if (Social.localUser.authenticated)																// If we are signed in Game Center.
		{
			Social.ShowAchievementsUI();																// Display the achievements.
		}
	}

	// Report the progress of an achievement in percent.
	private void ReportProgress(ATAchievements.Achievement achievement)
	{
		if (achievement == null || !Social.localUser.authenticated) return;
		double progress = (achievement.TotalSteps > 0) ? (100.0 * achievement.CurrentSteps / achievement.TotalSteps) : ((achievement.State == ATAchievements.Achievement.STATE.UNLOCKED) ? 100.0 : 0.0);
		Social.ReportProgress(achievement.ID, progress, OnReported);
	}

	// Is called when Game Center answered a report.
	private void OnReported(bool success)
	{
		if (!success && MyAchieveThat) MyAchieveThat.DebugLog("Game Center report failed.");
	}
}
