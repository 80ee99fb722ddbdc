// Builds the CYEMAINCONFIG prefab that CYEMainConfig.Get() loads from Resources: the config with its settings
// objects filled with plain values, the rich text presets, the generic message box prefabs, and a child that
// creates the platform controller once (CYESingletonObjectInstantiator).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class MainConfigPrefab
	{
		// The prefab's config component (the live copy is CYEMainConfig.Get()).
		public static CYEMainConfig Config;

		public static GameObject Register()
		{
			GameObject prefab = EngineLoop.BuildPrefab(Build);
			Resources.Register("CYEMAINCONFIG", prefab);
			Config = prefab.GetComponent<CYEMainConfig>();
			return prefab;
		}

		static GameObject Build()
		{
			GameObject go = new GameObject("CYEMAINCONFIG");
			CYEMainConfig config = go.AddComponent<CYEMainConfig>();
			config.Version = "1.0";
			config.Revision = 1;
			config.BuildDate = "-";
			config.BuildAuthor = "host";
			config.MainMenuSceneName = MainMenuScene.Name;
			// the sounds the game plays by name through the config (CYEMainConfig.PlaySound), and for sound players without them
			go.AddComponent<CYESoundPlayer>().SoundsLists.AddRange(new[] { Sounds("checkbox_positive"), Sounds("beer_tribute_pick") });

			config.InputSettings = new CYEInputSettings();
			config.InputSettings.ToggleGraphicCursor = false;
			config.InputSettings.RedButtonSpriteState = SpriteSet();
			config.InputSettings.YellowButtonSpriteState = SpriteSet();
			config.InputSettings.GreyButtonSpriteState = SpriteSet();
			config.InputSettings.GenericMessageBox = MessageBoxPrefab.Build(true);
			config.InputSettings.GenericMessageBoxNoHeader = MessageBoxPrefab.Build(false);

			config.GameplaySettings = new CYEGameplaySettings();
			config.CombatSettings = new CYECombatSettings();

			config.DebugSettings = new CYEDebugSettings();
			config.DebugSettings.ShowResetGameButton = true;
			config.DebugSettings.ShowUISelectionRectangle = true;

			config.GraphicsSettings = new CYEGraphicsSettings();
			config.GraphicsSettings.RichTextPresets = go.AddComponent<CYERichTextPresets>();
			config.GraphicsSettings.RespectAchievedSprite = UiKit.Blank();
			config.GraphicsSettings.RespectUnachievedSprite = UiKit.Blank();

			config.AudioSettings = new CYEAudioSettings();
			config.AudioSettings.BeerTributePickSounds = new[] { new AudioClip("BeerTributePick", 1f) };

			GameObject platform = new GameObject("PlatformControllerInstantiator");
			platform.transform.SetParent(go.transform, false);
			CYESingletonObjectInstantiator instantiator = platform.AddComponent<CYESingletonObjectInstantiator>();
			instantiator.ObjectPrefab = SingletonPrefabs.PlatformController();
			instantiator.RequiredType = "CYEPlatformController";
			return go;
		}

		// A sound player's list of the given name, with one blank clip of that name (missing sound is a blank placeholder).
		public static CYESoundPlayer.SoundsListData Sounds(string type, string group = "")
		{
			CYESoundPlayer.SoundsListData list = new CYESoundPlayer.SoundsListData();
			list.Type = type;
			list.SoundGroup = group;
			list.SoundsList = new[] { new AudioClip(type, 1f) };
			return list;
		}

		static CYEInputSettings.ButtonSpriteStateSet SpriteSet()
		{
			CYEInputSettings.ButtonSpriteStateSet set = new CYEInputSettings.ButtonSpriteStateSet();
			set.NormalSprite = UiKit.Blank();
			SpriteState state = new SpriteState();
			state.highlightedSprite = UiKit.Blank();
			state.pressedSprite = UiKit.Blank();
			state.disabledSprite = UiKit.Blank();
			set.Set = state;
			return set;
		}
	}
}
