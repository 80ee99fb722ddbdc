using UnityEngine;
using System.Collections.Generic;

public class CYECampaignsList : MonoBehaviour {

	// List of campaign definitions adjusted via the CYECampaignDescription inspector in Unity to be included in the game.
	public List<CYECampaignDescription> Campaigns = new List<CYECampaignDescription>();

	// List of skirmish or multiplayer battles to be included in the game.
	public List<CYEBattleDescription> LocalMultiBattles = new List<CYEBattleDescription>();

	// List of applicable online (Photon) multiplayer battles.
	public List<CYEBattleDescription> OnlineMultiBattles = new List<CYEBattleDescription>();

	// Get the list of online (Photon) battles that are allowed for the current user.
	// Users with free accounts only get the battles marked as available for free accounts.
	public List<CYEBattleDescription> GetOnlyAvailableOnlineMultiBattles()
	{
		// If there is no game state controller, the full list is returned. That branch returns the
		// field itself, so a caller's changes alter OnlineMultiBattles.
		if (CYEGameStateController.Get() && CYEGameStateController.Get().IsFreeAccount())
		{
			// Start with an empty list of battle descriptions.
			List<CYEBattleDescription> availableOnlines = new List<CYEBattleDescription>();

			// Iterate through all defined online battles to find the ones that are available for free users.
			foreach(CYEBattleDescription battle in OnlineMultiBattles)
			{
				// Null entries are dropped here but stay in the full list returned to non-free
				// accounts.
				if (battle && battle.AvailableOnFreeAccountStatus)
				{
					availableOnlines.Add(battle);
				}
			}

			// Provide the list of battle descriptions that apply to the current user status.
			return availableOnlines;
		}
		else
		{
			// user is a breed member, provide the whole list of online battle descriptions.
			return OnlineMultiBattles;
		}
	}
}
