using UnityEngine;
using System.Collections.Generic;

#if NETFX_CORE || UNITY_WSA || UNITY_IOS || UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBPLAYER || UNITY_ANDROID
using Trollpants;
using Trollpants.CloudOnce;
#endif

public class ATMethods : MonoBehaviour
{
	#region Variables

	// Is a reference to my achievethat component.
	[HideInInspector]
	public AchieveThat MyAchieveThat;
	#endregion

	// Setup any intialization variables.
	public virtual void Ini() { }

	// Get all achievements. Basically wraps all of service calls in one nice method.
	public virtual List<ATAchievements.Achievement> GetAllAchievements()
	{
		return null;
	}

	// Get a single achievement.
	public virtual ATAchievements.Achievement GetAchievement(string id)
	{
		return null;
	}

	// Increment an achievement.
	public virtual void IncrementAchievement(string id, int numSteps)
	{
	}

	// Reveal an achievement. Basically means remove it from hidden and mark it complete.
	public virtual void RevealAchievement(string id)
	{
	}

	// Set the steps of an achievement.
	public virtual void SetStepsAchievement(string id, int numSteps)
	{
	}

	// Unlock an achievement.
	public virtual void UnlockAchievement(string id)
	{
	}

	// Display the GameServices view.
	public virtual void DisplayAchievements()
	{

	}
}
