// The tutorial shown at the start of the map's bonus battle: a canvas with CYETutorialUI and its panel (header, content,
// image, OK and next buttons), the dialogue canvas (the world shows tutorials only where a CYEDialogueUI is), and the tutorial set (CYETutorialSet, two pages) that the battle's world shows before the
// battle (CYEWorldController.StuffToShowBeforeMainWin). CYETutorialUI runs in battles only (it hides and shows the in-game
// UI's game panel), so it is built into the battle scene, before the battle's own objects.
using UnityEngine;

namespace Host
{
	public static class StoryMapTutorial
	{
		public const string SetName = "Tutorial_Bonus_Battle";

		// Builds the bonus battle scene: the tutorial first (its Start collects the tutorial sets before the world's Start shows one).
		public static void BuildBattle(string sceneName)
		{
			CYETutorialSet tutorial = Build();
			BattleScene.Build(sceneName, BattleKind.AI);
			CYEWorldController world = Object.FindObjectOfType<CYEWorldController>();
			CYEIngameUI ingame = Object.FindObjectOfType<CYEIngameUI>();
			UnityDefaults.Apply(StoryMapCanvas.BuildDialogue(ingame ? ingame.GamePanel : null).gameObject);
			if (world)
			{
				world.StuffToShowBeforeMainWin = tutorial;
			}
		}

		static CYETutorialSet Build()
		{
			GameObject canvas = UiKit.Canvas("TutorialUI");
			CYETutorialUI ui = canvas.AddComponent<CYETutorialUI>();
			GameObject panel = UiKit.Node(canvas.transform, "TutorialPanel", false);
			Transform simple = UiKit.Node(panel.transform, "SimplePanel").transform;
			UiKit.Text(simple, "HeaderText", string.Empty);
			UiKit.Text(simple, "ContentText", string.Empty);
			UiKit.Image(simple, "TutorialImage");
			UiKit.Button(simple, "OKButton", "OK", ui, "OnNextClick");
			UiKit.Button(simple, "NextButton", "NEXT", ui, "OnNextClick");

			GameObject setObject = new GameObject(SetName);
			setObject.transform.SetParent(canvas.transform, false);
			CYETutorialSet set = setObject.AddComponent<CYETutorialSet>();
			set.Content.Add(Page("Bonus battle", "Drag from your squad to a tile to send it there."));
			set.Content.Add(Page("Bonus battle", "Take the enemy's squads out to win, then go back to the map."));
			UnityDefaults.Apply(canvas);
			return set;
		}

		static CYETutorialChunk Page(string header, string description)
		{
			CYETutorialChunk chunk = new CYETutorialChunk();
			chunk.Header = header;
			chunk.Description = description;
			return chunk;
		}
	}
}
