// The parts of a battle scene that only look and sound (besides BattleScene's map, armies and UI), as a real scene holds them:
// the camera's position fixer, ambient sound and post-process switcher; the battle's music; margins around the map
// (margin tiles whose sprites combine with their neighbours, with a random decoration each) and the map's frame; drifting
// clouds; grass on the tiles with its wave animation; smoke over the buildings and their player-coloured animations;
// a windmill; text and mesh sorters on the map's texts; font presets on the in-game UI's texts. Assets() adds, where
// missing, the sprite sorters, voices and arrow trails of the shared prefabs and the config's sound, sprite-combine,
// font and rich-text data (the story map uses them too). Missing art is a blank placeholder.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Host
{
	public static class BattleDecor
	{
		public const string FontPreset = "ingame_text";

		public static void Add(GameObject world)
		{
			Assets();
			GameObject cameraObject = GameObject.FindWithTag("MainCamera");
			if (cameraObject)
			{
				CameraParts(cameraObject);
			}
			CYEBattleDescription description = Object.FindObjectOfType<CYEBattleDescription>();
			if (description && description.Musics.Count == 0)
			{
				description.Musics.Add(new AudioClip("BattleMusic", 120f));
			}
			Margins(world);
			Clouds(world);
			Grass(world);
			Buildings(world);
			Windmill(world, new Vector3(-1.5f, 2.5f, 0f));
			TextSorters(world);
			CYEIngameUI ui = Object.FindObjectOfType<CYEIngameUI>();
			if (ui)
			{
				foreach (Text text in ui.GetComponentsInChildren<Text>(true))
				{
					text.gameObject.AddComponent<CYEFontController>().PresetID = FontPreset;
				}
			}
		}

		// The camera keeps its place to the pixel after a shake; the scene's ambient sound plays at the effects volume.
		public static void CameraParts(GameObject cameraObject)
		{
			cameraObject.AddComponent<CYECameraPositionFixer>();
			PostEffectsBase effect = cameraObject.AddComponent<PostEffectsBase>();
			GameObject vignette = BattleKit.SpriteChild(cameraObject, "Vignette").gameObject;
			vignette.SetActive(false);
			CYEPostProcessSwitcher switcher = cameraObject.AddComponent<CYEPostProcessSwitcher>();
			CYEPostProcessSwitcher.PostProcessSet set = new CYEPostProcessSwitcher.PostProcessSet();
			set.NameID = "battle";
			set.PostEffects.Add(effect);
			set.ObjectsToShow.Add(vignette);
			switcher.PostProcessSets.Add(set);
			switcher.CurrrentPostProcessSetID = "battle";
			GameObject ambient = BattleKit.Child(cameraObject, "Ambient");
			AudioSource source = ambient.AddComponent<AudioSource>();
			source.clip = new AudioClip("AmbientBirds", 30f);
			source.loop = true;
			source.volume = 0.5f;
			source.Play();
		}

		// Margin tiles around the map (built by the world's CYEMarginGenerator once the camera is placed) and the map's frame.
		public static void Margins(GameObject world)
		{
			world.AddComponent<CYEMarginGenerator>().MarginPrefabObject = MarginTilePrefab;
			GameObject frame = BattleKit.Child(world, "MapFrame");
			CYEMarginRecompose recompose = frame.AddComponent<CYEMarginRecompose>();
			recompose.TopMargin = SortedSprite(frame, "TopMargin");
			recompose.BottomMargin = SortedSprite(frame, "BottomMargin");
			recompose.LeftMargin = SortedSprite(frame, "LeftMargin");
			recompose.RightMargin = SortedSprite(frame, "RightMargin");
		}

		public static void Clouds(GameObject world)
		{
			GameObject go = BattleKit.Child(world, "Clouds");
			CYECloudsGenerator clouds = go.AddComponent<CYECloudsGenerator>();
			clouds.CloudPrefab = CloudPrefab;
			clouds.CloudSprites.Add(BattleKit.Blank("Cloud1"));
			clouds.CloudSprites.Add(BattleKit.Blank("Cloud2"));
		}

		// Each tile's sprite gets three grass patches, one shown per owner: a full patch and a tuft that waves when the
		// grass animation (on the Tiles object) passes over it.
		static void Grass(GameObject world)
		{
			Transform tiles = world.transform.Find("Tiles");
			tiles.gameObject.AddComponent<CYEGrassAnimation>();
			foreach (CYETileController tile in tiles.GetComponentsInChildren<CYETileController>(true))
			{
				GameObject sprite = tile.GetComponentInChildren<SpriteRenderer>(true).gameObject;
				GrassPatch(sprite, "GrassBarbs", CYE_PLAYER.PLAYER1);
				GrassPatch(sprite, "GrassGeneria", CYE_PLAYER.PLAYER2);
				GrassPatch(sprite, "GrassNone", CYE_PLAYER.NONE);
			}
		}

		static void GrassPatch(GameObject tileSprite, string name, CYE_PLAYER player)
		{
			GameObject patch = BattleKit.Child(tileSprite, name);
			BattleKit.SpriteChild(patch, "Full").gameObject.AddComponent<CYEEnableForSpecificPlayer>().EnableForPlayer = player;
			SpriteRenderer tuft = BattleKit.SpriteChild(patch, "Tuft");
			tuft.gameObject.AddComponent<CYEEnableForSpecificPlayer>().EnableForPlayer = player;
			CYESpriteAnimator animator = tuft.gameObject.AddComponent<CYESpriteAnimator>();
			animator.PlayOnEnable = false;
			animator.AnimateOnce = true;
			animator.DelayBetweenFrames = 0.1f;
			animator.Sprites = Frames(name + "Tuft", 3);
		}

		// Chimney smoke over each building and its look following its owner (the tile broadcasts SetPlayer on a take-over).
		static void Buildings(GameObject world)
		{
			foreach (CYEBuildingController building in world.transform.Find("Buildings").GetComponentsInChildren<CYEBuildingController>(true))
			{
				Transform visual = building.transform.Find("VisualParts");
				if (!visual)
				{
					continue;
				}
				GameObject smoke = BattleKit.Child(visual.gameObject, "Smoke");
				smoke.transform.localPosition = new Vector3(0.2f, 0.4f, 0f);
				smoke.AddComponent<ParticleSystem>();
				smoke.AddComponent<ParticleSystemRenderer>();
				smoke.AddComponent<CYEParticleSorter>();
				foreach (SpriteRenderer sr in visual.GetComponentsInChildren<SpriteRenderer>(true))
				{
					if (sr.name == "Building")
					{
						sr.gameObject.AddComponent<Animator>().runtimeAnimatorController = PlayerAnimator("Neutral");
						CYEAnimatorForSpecificPlayer forPlayer = sr.gameObject.AddComponent<CYEAnimatorForSpecificPlayer>();
						forPlayer.Player1Animator = PlayerAnimator("Player1");
						forPlayer.Player2Animator = PlayerAnimator("Player2");
						forPlayer.NeutralAnimator = PlayerAnimator("Neutral");
					}
				}
			}
		}

		static AnimatorOverrideController PlayerAnimator(string name)
		{
			AnimatorOverrideController controller = new AnimatorOverrideController(new RuntimeAnimatorController(new AnimationClip("Idle", 1f)));
			controller.name = name;
			return controller;
		}

		// A windmill beside the map: blades and their shadow turn together.
		public static void Windmill(GameObject world, Vector3 position)
		{
			GameObject go = BattleKit.Child(world, "Windmill");
			go.transform.position = position;
			CYEComplexSpriteAnimator animator = go.AddComponent<CYEComplexSpriteAnimator>();
			animator.DelayBetweenFrames = 0.15f;
			foreach (string part in new[] { "Blades", "BladesShadow" })
			{
				CYEComplexSpriteAnimator.SpritePart sprites = new CYEComplexSpriteAnimator.SpritePart();
				sprites.SpriteRendererToAnimate = BattleKit.SpriteChild(go, part);
				sprites.Sprites = Frames(part, 4);
				animator.Parts.Add(sprites);
			}
		}

		// The map's texts (setup slots, resource quantities) are sorted with the sprites around them.
		static void TextSorters(GameObject world)
		{
			foreach (TextMesh text in world.GetComponentsInChildren<TextMesh>(true))
			{
				text.gameObject.AddComponent<CYETextSorter>();
				text.gameObject.AddComponent<CYEMeshSorter>();
			}
		}

		// ---- shared assets ----

		static GameObject MarginTilePrefab;
		static GameObject CloudPrefab;

		// Adds to the shared prefabs and the config what they lack; once per boot (the prefabs are built anew each boot).
		public static void Assets()
		{
			GameObject personAnim = BattlePrefabs.Person.transform.Find("Visual/Anim").gameObject;
			if (personAnim.GetComponent<CYESpriteSorter>())
			{
				return;
			}
			// people and flying arrows are sorted by their height on the map; an arrow settles on the ground when it lands
			personAnim.AddComponent<CYESpriteSorter>().SnapToGround = false;
			// CYEParabolicMove's arc is shaped for about a second of flight: shorter, the arrow stops in mid-air before its
			// target, so the flight of BattlePrefabs' arrow (0.6 s) is made a second long here
			CYEParabolicMove arrowFlight = BattlePrefabs.Arrow.GetComponent<CYEParabolicMove>();
			arrowFlight.MinTimeOfLife = arrowFlight.MaxTimeOfLife = Mathf.Max(arrowFlight.MaxTimeOfLife, 1f);
			CYESpriteSorter arrowSorter = BattlePrefabs.Arrow.AddComponent<CYESpriteSorter>();
			arrowSorter.SnapToGround = false;
			arrowSorter.CanCalculateHitTheGround = true;
			// (a child added to a prefab is built as an asset too)
			EngineLoop.BuildPrefab(() => BattleKit.Child(BattlePrefabs.Arrow, "Trail")).AddComponent<CYEGhostObject>().TrackedObject = BattlePrefabs.Arrow;

			Voices(BattlePrefabs.Peasants.GetComponent<CYESquadController>());
			MarginTilePrefab = BattlePrefabs.Prefab(BuildMarginTile);
			CloudPrefab = BattlePrefabs.Prefab(() =>
			{
				GameObject go = new GameObject("Cloud");
				go.AddComponent<SpriteRenderer>();
				return go;
			});
			Config(MainConfigPrefab.Config);
		}

		// The squads' voices when ordered and when they capture a building (the default squad's, which every squad takes
		// where it has none).
		static void Voices(CYESquadController squad)
		{
			if (squad.BarbarianVoiceSet.MoveOrder.Length == 0)
			{
				squad.BarbarianVoiceSet.MoveOrder = new[] { Voice("BarbarianMoveOrder") };
				squad.BarbarianVoiceSet.BuildingCapture = new[] { Voice("BarbarianBuildingCapture") };
			}
			if (squad.GeneriaVoiceSet.MoveOrder.Length == 0)
			{
				squad.GeneriaVoiceSet.MoveOrder = new[] { Voice("GeneriaMoveOrder") };
				squad.GeneriaVoiceSet.BuildingCapture = new[] { Voice("GeneriaBuildingCapture") };
			}
		}

		static CYESquadController.SingleVoice Voice(string name)
		{
			CYESquadController.SingleVoice voice = new CYESquadController.SingleVoice();
			voice.Sound = new AudioClip(name, 1f);
			return voice;
		}

		static void Config(CYEMainConfig config)
		{
			CYEAudioSettings audio = config.AudioSettings;
			if (!audio.BuildingTakingOverSound)
			{
				audio.BuildingTakingOverSound = new AudioClip("BuildingTakingOver", 2f);
			}
			if (audio.BuildingTakeOverFinishSounds == null || audio.BuildingTakeOverFinishSounds.Length == 0)
			{
				audio.BuildingTakeOverFinishSounds = new[] { new AudioClip("BuildingTakeOverFinish", 1.5f) };
			}
			if (audio.TileTakingOverSounds == null || audio.TileTakingOverSounds.Length == 0)
			{
				audio.TileTakingOverSounds = new[] { new AudioClip("TileTakingOver", 2f) };
			}
			if (audio.TileTakeOverFinishSounds == null || audio.TileTakeOverFinishSounds.Length == 0)
			{
				audio.TileTakeOverFinishSounds = new[] { new AudioClip("TileTakeOverFinish", 1f) };
			}
			if (audio.SquadPersonDeathSounds == null || audio.SquadPersonDeathSounds.Length == 0)
			{
				audio.SquadPersonDeathSounds = new[] { new AudioClip("PersonDeath", 0.5f) };
			}

			CYEGraphicsSettings graphics = config.GraphicsSettings;
			if (graphics.SpritesCombineContainers.Count == 0)
			{
				CYESpriteCombineContainer margins = new CYESpriteCombineContainer();
				margins.TypeName = "Margin";
				foreach (string name in CombineSpriteNames())
				{
					margins.SpritesContainer.Add(BattleKit.Blank("Margin" + name));
				}
				graphics.SpritesCombineContainers.Add(margins);
			}
			if (graphics.FontsPresets.Count == 0)
			{
				graphics.FontsPresets.Add(FontPresets("English", 22, 1));
				graphics.FontsPresets.Add(FontPresets("Polish", 20, 1));
			}
			if (graphics.RichTextPresets && graphics.RichTextPresets.Presets.Count == 0)
			{
				CYERichTextPresets.Preset red = new CYERichTextPresets.Preset();
				red.RichTextCode = "<color=#c83c32>{text}</color>";
				red.PresetCode = "[enemy]{text}[/enemy]";
				graphics.RichTextPresets.Presets.Add(red);
			}
		}

		static CYEFontController.FontPreset FontPresets(string language, int size, int lineSpacing)
		{
			CYEFontController.FontPreset presets = new CYEFontController.FontPreset();
			presets.Language = language;
			CYEFontController.FontPreset.Preset preset = new CYEFontController.FontPreset.Preset();
			preset.PresetID = FontPreset;
			preset.FontSize = size;
			preset.LineSpacing = lineSpacing;
			presets.Presets.Add(preset);
			return presets;
		}

		// The sprite names CYETileCombine picks from (after the type's prefix): single, big, whole tiles by their free
		// sides, and the quarters by their filled sides.
		static IEnumerable<string> CombineSpriteNames()
		{
			yield return "Single";
			yield return "Big";
			yield return "FC";
			string[] sides = { "T", "L", "B", "R" };
			for (int mask = 1; mask < 16; mask++)
			{
				string name = "F";
				for (int i = 0; i < 4; i++)
				{
					if ((mask & (1 << i)) != 0)
					{
						name += sides[i];
					}
				}
				yield return name;
			}
			foreach (string corner in new[] { "TL", "TR", "BL", "BR" })
			{
				yield return corner + "_FIX";
				string v = corner.Substring(0, 1);
				string h = corner.Substring(1, 1);
				foreach (string a in new[] { "", v })
				{
					foreach (string b in new[] { "", h })
					{
						yield return a + corner + b;
					}
				}
			}
		}

		// A margin tile: its sprite and side, the quarters that combine with the neighbouring margins, and one of three
		// decorations picked at random.
		static GameObject BuildMarginTile()
		{
			GameObject go = new GameObject("Margin");
			go.AddComponent<SpriteRenderer>().sprite = BattleKit.Blank("Margin");
			go.AddComponent<CYEMarginTile>();
			SortedSprite(go, "Side");
			GameObject combine = BattleKit.Child(go, "Combine");
			combine.AddComponent<SpriteRenderer>();
			CYETileCombine tileCombine = combine.AddComponent<CYETileCombine>();
			tileCombine.TileTypeName = "Margin";
			tileCombine.SpriteNamePrefix = "Margin";
			tileCombine.MainGameObject = go;
			tileCombine.SpriteRendererTL = BattleKit.SpriteChild(combine, "TL");
			tileCombine.SpriteRendererTR = BattleKit.SpriteChild(combine, "TR");
			tileCombine.SpriteRendererBL = BattleKit.SpriteChild(combine, "BL");
			tileCombine.SpriteRendererBR = BattleKit.SpriteChild(combine, "BR");
			GameObject decoration = BattleKit.Child(go, "Decoration");
			decoration.AddComponent<CYESimpleChildRandomizer>();
			foreach (string name in new[] { "Tree", "Rocks", "Bush" })
			{
				BattleKit.SpriteChild(decoration, name);
			}
			return go;
		}

		static SpriteRenderer SortedSprite(GameObject parent, string name)
		{
			SpriteRenderer sr = BattleKit.SpriteChild(parent, name);
			sr.gameObject.AddComponent<CYESpriteSorter>().SnapToGround = false;
			return sr;
		}

		static Sprite[] Frames(string name, int count)
		{
			Sprite[] frames = new Sprite[count];
			for (int i = 0; i < count; i++)
			{
				frames[i] = BattleKit.Blank(name + i);
			}
			return frames;
		}
	}
}
