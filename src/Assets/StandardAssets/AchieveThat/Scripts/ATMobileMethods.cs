using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;

#if NETFX_CORE || UNITY_WSA || UNITY_STANDALONE || UNITY_WEBPLAYER || UNITY_IOS || UNITY_ANDROID
using Trollpants;
using Trollpants.CloudOnce;
#endif

public class ATMobileMethods : ATMethods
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
		FakeServer.IncrementAchievement(id, numSteps);													// Increment the achievement on our fake sarver.
		ATAchievements.Achievement achievement = FakeServer.GetAchievement(id);							// Get the achievement.
		Type type = typeof(Trollpants.CloudOnce.Achievements);											// Create a type of this class.
		PropertyInfo prop = type.GetProperty(id);														// Create a property info and store the variable in it.
		MethodInfo getter = prop.GetGetMethod();														// Create a class and get the method.
		Trollpants.CloudOnce.Internal.UnifiedAchievement getValue = (Trollpants.CloudOnce.Internal.UnifiedAchievement) getter.Invoke (null, null); // Create a class and call the method we got and returned what it got.
		if (achievement != null)																		// If we have found the achievement.
		{
			Trollpants.CloudOnce.Cloud.Achievements.IncrementAchievement (getValue.ID, achievement.CurrentSteps, achievement.TotalSteps); // Increment the steps.
		}
	}

	// Reveal an achievement. Basically means remove it from hidden and mark it complete.
	public override void RevealAchievement(string id)
	{
		base.RevealAchievement(id);																		// Run the base component.
		Type type = typeof(Trollpants.CloudOnce.Achievements);											// Create a type of this class.
		PropertyInfo prop = type.GetProperty(id);														// Create a property info and store the variable in it.
		MethodInfo getter = prop.GetGetMethod();														// Create a class and get the method.
		Trollpants.CloudOnce.Internal.UnifiedAchievement getValue = (Trollpants.CloudOnce.Internal.UnifiedAchievement) getter.Invoke (null, null); // Create a class and call the method we got and returned what it got.
		Trollpants.CloudOnce.Cloud.Achievements.RevealAchievement (getValue.ID);						// Reveal the achievement.
		FakeServer.RevealAchievement(id);																// Reveal the achievement on our fake sarver.
	}

	// Set the steps of an achievement.
	public override void SetStepsAchievement(string id, int numSteps)
	{
		base.SetStepsAchievement(id, numSteps);															// Run the base component.
		FakeServer.SetStepsAchievement(id, numSteps);													// Set the steps of the achievement on our fake sarver.
		ATAchievements.Achievement achievement = FakeServer.GetAchievement(id);							// Get the achievement.
		Type type = typeof(Trollpants.CloudOnce.Achievements);											// Create a type of this class.
		PropertyInfo prop = type.GetProperty(id);														// Create a property info and store the variable in it.
		MethodInfo getter = prop.GetGetMethod();														// Create a class and get the method.
		Trollpants.CloudOnce.Internal.UnifiedAchievement getValue = (Trollpants.CloudOnce.Internal.UnifiedAchievement) getter.Invoke (null, null); // Create a class and call the method we got and returned what it got.
		if (achievement != null)																		// If we have found the achievement.
		{
			Trollpants.CloudOnce.Cloud.Achievements.IncrementAchievement (getValue.ID, achievement.CurrentSteps, achievement.TotalSteps);
		}
	}

	// Unlock an achievement.
	public override void UnlockAchievement(string id)
	{
		base.UnlockAchievement(id);																		// Run the base component.
		Type type = typeof(Trollpants.CloudOnce.Achievements);											// Create a type of this class.
		PropertyInfo prop = type.GetProperty(id);														// Create a property info and store the variable in it.
		MethodInfo getter = prop.GetGetMethod();														// Create a class and get the method.
		Trollpants.CloudOnce.Internal.UnifiedAchievement getValue = (Trollpants.CloudOnce.Internal.UnifiedAchievement) getter.Invoke (null, null); // Create a class and call the method we got and returned what it got.
		Trollpants.CloudOnce.Cloud.Achievements.UnlockAchievement (getValue.ID);						// Unlock the achievement.
		FakeServer.UnlockAchievement(id);																// Unlock the achievement on our fake sarver.
	}

	// Display the GameServices view.
	public override void DisplayAchievements()
	{
		base.DisplayAchievements();																		// Run the base component.
		if (!Trollpants.CloudOnce.Cloud.IsSignedIn) 													// If we are not signed in with Cloud Once.
		{
			Trollpants.CloudOnce.Cloud.SignIn();														// Sign in with Cloud Once.
		}
		Trollpants.CloudOnce.Cloud.Achievements.ShowOverlay ();											// Display the achievements.
	}
}
