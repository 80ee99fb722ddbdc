// The campaigns list prefab (CYECampaignsList) shared by the main menu and the game state controller.
// Boot builds it empty before the scenes register; StoryMapScenes.Register adds campaign descriptions to
// GameLists.CampaignsList.Campaigns, BattleScenes.Register adds battle descriptions to LocalMultiBattles / OnlineMultiBattles
// and builds BattlesList, the battles against the AI that the main menu lists (CYEMainMenuUI.BattlesListPrefab).
using UnityEngine;

namespace Host
{
	public static class GameLists
	{
		public static CYECampaignsList CampaignsList;
		public static CYEBattlesList BattlesList;

		public static CYECampaignsList Build()
		{
			GameObject go = EngineLoop.BuildPrefab(() => new GameObject("CampaignsList"));
			CampaignsList = go.AddComponent<CYECampaignsList>();
			return CampaignsList;
		}
	}
}
