// The campaign's data prefabs: the campaign description with its battles list, the story battles' descriptions (with their
// mission goals), the dialogues shown before and after the story battle, the dialogue actors, the beer tribute icon, the
// exclamation mark of unvisited battles, the explosion over a won battle, a village's banner and the almanach (categories and
// entries). Missing art is a blank placeholder.
using UnityEngine;

namespace Host
{
	public static class StoryMapPrefabs
	{
		public const string StoryBattleName = "Battle_AI_1";
		public const string BonusBattleName = "Battle_Bonus_1";
		public const string DialogueBeforeName = "Dialogue_Before_Battle_AI_1";
		public const string DialogueAfterName = "Dialogue_After_Battle_AI_1";

		public static CYECampaignDescription Campaign;
		public static CYEBattleDescription StoryBattle;
		public static CYEBattleDescription BonusBattle;
		public static CYEDialogueSet DialogueBefore;
		public static CYEDialogueSet DialogueAfter;
		public static GameObject DialogueActors;
		public static GameObject TributeIcon;
		public static GameObject ExclamationMark;
		public static GameObject Almanach;
		public static GameObject Explosion;
		public static GameObject Banner;

		public static void Build(string campaignSceneName)
		{
			StoryBattle = EngineLoop.BuildPrefab(() => BattleDescriptions.Build(StoryBattleName, null, null)).GetComponent<CYEBattleDescription>();
			BonusBattle = EngineLoop.BuildPrefab(() => BattleDescriptions.Build(BonusBattleName, null, null)).GetComponent<CYEBattleDescription>();
			Campaign = EngineLoop.BuildPrefab(() => CampaignDescription(campaignSceneName)).GetComponent<CYECampaignDescription>();
			DialogueActors = EngineLoop.BuildPrefab(BuildDialogueActors);
			DialogueBefore = EngineLoop.BuildPrefab(() => Dialogue(DialogueBeforeName,
				Chunk("chief", CYEDialogueActorSet.E_SIDE.LEFT, "The river village pays no beer. We march on them!"),
				Chunk("enemy", CYEDialogueActorSet.E_SIDE.RIGHT, "Come and try, barbarian."),
				Chunk("chief", CYEDialogueActorSet.E_SIDE.LEFT, "Crush them!"))).GetComponent<CYEDialogueSet>();
			DialogueAfter = EngineLoop.BuildPrefab(() => Dialogue(DialogueAfterName,
				Chunk("enemy", CYEDialogueActorSet.E_SIDE.RIGHT, "We yield! The road east is yours."),
				Chunk("chief", CYEDialogueActorSet.E_SIDE.LEFT, "And the beer too."))).GetComponent<CYEDialogueSet>();
			// The last battle of the campaign: its closing dialogue brings the epilogue (shown as the dialogue is added: the
			// dialogue's copy enables its ShowEpilogue child).
			EngineLoop.BuildPrefab(() => BattleKit.Child(DialogueAfter.gameObject, "ShowEpilogue")).AddComponent<CYEShowEpilogueScreen>();
			TributeIcon = EngineLoop.BuildPrefab(BuildTributeIcon);
			ExclamationMark = EngineLoop.BuildPrefab(() =>
			{
				GameObject go = new GameObject("ExclamationMark");
				go.AddComponent<SpriteRenderer>().sprite = BattleKit.Blank("ExclamationMark");
				return go;
			});
			Almanach = EngineLoop.BuildPrefab(BuildAlmanach);
			Explosion = EngineLoop.BuildPrefab(BuildExplosion);
			Banner = EngineLoop.BuildPrefab(BuildBanner);
			foreach (Component c in new Component[] { StoryBattle, BonusBattle, Campaign, DialogueBefore, DialogueAfter })
			{
				UnityDefaults.Apply(c.gameObject);
			}
			foreach (GameObject go in new[] { DialogueActors, TributeIcon, ExclamationMark, Almanach, Explosion, Banner })
			{
				UnityDefaults.Apply(go);
			}
		}

		static GameObject CampaignDescription(string sceneName)
		{
			GameObject go = new GameObject(sceneName);
			CYECampaignDescription campaign = go.AddComponent<CYECampaignDescription>();
			campaign.CampaignName = "The Barbarian Road";
			campaign.Description = "March east, take tribute, crush the river chieftain.";
			campaign.FirstBattleToPlay = StoryBattle;
			campaign.RequiredWinBattleToFinish = StoryBattle;
			// a respect for each goal of its battles
			campaign.TotalRespectCount = 6;
			CYEBattlesList battles = go.AddComponent<CYEBattlesList>();
			battles.Battles.Add(StoryBattle);
			battles.Battles.Add(BonusBattle);
			return go;
		}

		static GameObject BuildDialogueActors()
		{
			GameObject go = new GameObject("DialogueActors");
			// the actors' voices, played by the name each actor gives (VoiceOver)
			CYESoundPlayer voices = go.AddComponent<CYESoundPlayer>();
			voices.SoundsLists.Add(MainConfigPrefab.Sounds("chief_voice", CYESoundManager.VoiceGroup));
			voices.SoundsLists.Add(MainConfigPrefab.Sounds("enemy_voice", CYESoundManager.VoiceGroup));
			CYEDialogueActors actors = go.AddComponent<CYEDialogueActors>();
			actors.Actors.Add(Actor("chief", "Barbarian Chief", CYEDialogueActorSet.E_SIDE.LEFT, CYEDialogueActor.LabelColor.RED));
			actors.Actors.Add(Actor("enemy", "River Chieftain", CYEDialogueActorSet.E_SIDE.RIGHT, CYEDialogueActor.LabelColor.BLUE));
			return go;
		}

		static CYEDialogueActor Actor(string id, string name, CYEDialogueActorSet.E_SIDE side, CYEDialogueActor.LabelColor label)
		{
			CYEDialogueActor actor = new CYEDialogueActor();
			actor.ActorID = id;
			actor.ActorName = name;
			actor.ActorSprite = BattleKit.Blank(id + "Portrait");
			actor.DefaultSide = side;
			actor.Label = label;
			actor.VoiceOver = id + "_voice";
			return actor;
		}

		static CYEDialogueChunk Chunk(string actor, CYEDialogueActorSet.E_SIDE side, string statement)
		{
			CYEDialogueChunk chunk = new CYEDialogueChunk();
			chunk.ActorID = actor;
			chunk.Side = side;
			chunk.Statement = statement;
			chunk.SpriteName = string.Empty;
			return chunk;
		}

		static GameObject Dialogue(string name, params CYEDialogueChunk[] chunks)
		{
			GameObject go = new GameObject(name);
			CYEDialogueSet set = go.AddComponent<CYEDialogueSet>();
			foreach (string actor in new[] { "chief", "enemy" })
			{
				CYEDialogueActorSet actorSet = new CYEDialogueActorSet();
				actorSet.ActorID = actor;
				actorSet.VoiceOver = string.Empty;
				set.ActorSets.Add(actorSet);
			}
			set.Content.AddRange(chunks);
			return go;
		}

		// A beer tribute: clickable (collider), a jumping sprite with its shadow and the count text.
		static GameObject BuildTributeIcon()
		{
			GameObject go = new GameObject("BeerTributeIcon");
			go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
			CYETributeIcon icon = go.AddComponent<CYETributeIcon>();
			icon.TributeType = "Beer";
			GameObject visual = BattleKit.Child(go, "Visual");
			icon.MyVisaualObject = visual;
			icon.MySpriteRenderer = BattleKit.SpriteChild(visual, "Beer");
			icon.MyShadowRenderer = BattleKit.SpriteChild(go, "Shadow");
			BattleKit.TextMeshChild(go, "Count", "1");
			return go;
		}

		// A village's banner: its animator shows the player the swapper sets (neutral unguarded, the enemy's guarded, the
		// player's once won).
		static GameObject BuildBanner()
		{
			GameObject go = new GameObject("VillageBanner");
			go.AddComponent<SpriteRenderer>().sprite = BattleKit.Blank("VillageBanner");
			go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("VillageBanner", 1f));
			go.AddComponent<CYEAnimationSwapper>();
			return go;
		}

		// The explosion over a won battle (and a destroyed building): a short particle burst that removes itself when done.
		static GameObject BuildExplosion()
		{
			GameObject go = new GameObject("Explosion");
			ParticleSystem ps = go.AddComponent<ParticleSystem>();
			ps.loop = false;
			ps.duration = 0.4f;
			ps.startLifetime = 0.3f;
			go.AddComponent<CYEDestroyWhenNoParticles>().ParticleToWatch = ps;
			return go;
		}

		// The almanach: categories (hints whose children are hints) and their entries.
		static GameObject BuildAlmanach()
		{
			GameObject go = new GameObject("Almanach");
			go.AddComponent<CYEMainAlmanachController>();
			GameObject units = Hint(go, "units", "Units", string.Empty, string.Empty);
			Hint(units, "peasants", string.Empty, "Peasants", "Cheap and many: peasants take tiles fast. Hint: send them in big squads.");
			GameObject buildings = Hint(go, "places", "Places", string.Empty, string.Empty);
			Hint(buildings, "village", string.Empty, "Villages", "A village you take pays beer tribute. Hint: tap the beer to collect it, then spend it in the shop.");
			return go;
		}

		static GameObject Hint(GameObject parent, string nameID, string name, string title, string description)
		{
			GameObject go = BattleKit.Child(parent, nameID);
			CYEAlmanachHint hint = go.AddComponent<CYEAlmanachHint>();
			hint.NameID = nameID;
			hint.Name = name;
			hint.PageTitle = title;
			hint.IconSprite = BattleKit.Blank(nameID + "Icon");
			hint.StandardHintSet.Header = title;
			hint.StandardHintSet.Description = description;
			return go;
		}
	}
}
