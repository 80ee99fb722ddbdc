// Registers the campaign's story map scene (StoryMap_1): its campaign description in the campaigns list, the story-map-only
// settings of CYEMAINCONFIG (only where still empty), and the scene built in code from StoryMap/ (world, camera, UI canvas,
// dialogue canvas, event system).
using UnityEngine;

namespace Host
{
	public static class StoryMapScenes
	{
		public const string Name = "StoryMap_1";

		public static void Register()
		{
			if (!BattlePrefabs.Peasants)
			{
				BattlePrefabs.Build();
			}
			StoryMapPrefabs.Build(Name);
			GameLists.CampaignsList.Campaigns.Add(StoryMapPrefabs.Campaign);

			CYEMainConfig config = MainConfigPrefab.Config;
			if (!config.InputSettings.StoryMapLineDrawerPrefab)
			{
				config.InputSettings.StoryMapLineDrawerPrefab = BattlePrefabs.LineDrawerP1;
			}
			// The input mode reads the lengths of the path sounds on the map and in battles.
			if (!config.InputSettings.AddingPathSound)
			{
				config.InputSettings.AddingPathSound = new AudioClip("AddingPath", 0.2f);
			}
			if (!config.InputSettings.DeletePathSound)
			{
				config.InputSettings.DeletePathSound = new AudioClip("DeletePath", 0.2f);
			}
			if (!config.GameplaySettings.AlmanachPrefab)
			{
				config.GameplaySettings.AlmanachPrefab = StoryMapPrefabs.Almanach;
			}
			if (!config.GameplaySettings.BeerTributeIconPrefab)
			{
				config.GameplaySettings.BeerTributeIconPrefab = StoryMapPrefabs.TributeIcon;
			}

			EngineLoop.RegisterScene(Name, Build);
		}

		static void Build()
		{
			StoryMapWorld.Build();
			CYEStoryMapUI ui = StoryMapCanvas.Build();
			StoryMapCanvas.BuildDialogue(ui);
			UiKit.EventSystem();
		}
	}
}
