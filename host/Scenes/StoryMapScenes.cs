// Registers the campaign's story map scene (StoryMap_1): its campaign description in the campaigns list, the story-map-only
// settings of CYEMAINCONFIG (only where still empty), the scene built in code from StoryMap/ (world, the hint its
// conditions show, camera, UI canvas, dialogue canvas, event system), and the map's bonus battle scene (Battle_Bonus_1:
// an AI battle as the battle helper builds them, opening with a tutorial).
using UnityEngine;
using UnityEngine.EventSystems;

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
			if (!config.GraphicsSettings.ExplosionPrefab)
			{
				config.GraphicsSettings.ExplosionPrefab = StoryMapPrefabs.Explosion;
			}
			if (!config.GameplaySettings.StoryMapBannerPrefab)
			{
				config.GameplaySettings.StoryMapBannerPrefab = StoryMapPrefabs.Banner;
			}
			if (!config.GameplaySettings.BeerTributeIconPrefab)
			{
				config.GameplaySettings.BeerTributeIconPrefab = StoryMapPrefabs.TributeIcon;
			}

			EngineLoop.RegisterScene(Name, Build);
			// The bonus battle of the map: a battle against the AI built as the battle helper builds Battle_AI_1, with a tutorial first.
			EngineLoop.RegisterScene(StoryMapPrefabs.BonusBattleName, () => StoryMapTutorial.BuildBattle(StoryMapPrefabs.BonusBattleName));
		}

		static void Build()
		{
			StoryMapWorld.Build();
			StoryMapTutorial.BuildMapHint();
			CYEStoryMapUI ui = StoryMapCanvas.Build();
			CYEDialogueUI dialogue = StoryMapCanvas.BuildDialogue(ui.GamePanel);
			EventSystem eventSystem = UiKit.EventSystem();
			foreach (Component root in new Component[] { ui, dialogue, eventSystem })
			{
				UnityDefaults.Apply(root.gameObject);
			}
		}
	}
}
