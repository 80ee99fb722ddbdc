using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	// Reaching and reading a battle as a player does (host scenes: map 6x4, tile (i,j) centred at (i+0.5, j+0.5), P1 column 0
	// with peasants 10 at (0,1) and (0,2), archers 6 at (0,3); P2 column 5 with peasants 10 at (5,2) and 6 at (5,1)); shared
	// by the battle tests.
	static class Battle
	{
		// Main menu -> barbaric duel -> the local battle's button: two human players, each with a setup turn.
		public static void OpenLocal()
		{
			Assert.True(Game.Click("BarbaricDuelButton"));
			Assert.True(Game.Click("LocalMultiBattleButton(Clone)"));
			Game.Frames(60);
			Assert.Equal("Battle_Local_1", Game.SceneName());
		}

		// Main menu -> campaign -> the story map's battle and its "Let's fight": against the AI, in the campaign's save.
		public static void OpenStory()
		{
			Assert.True(Game.Click("ConquerButton"));
			Assert.True(Game.Click("StoryMap_1Button"));
			Game.Frames(60);
			Tap(4, 1);
			Game.Frames(120);
			for (int i = 0; i < 2; i++)
			{
				Assert.True(Game.Click("SkipDialogueButton"));
				Game.Frames(20);
			}
			Assert.True(Game.Click("LetsFightButton"));
			Game.Frames(30);
			Assert.Equal("Battle_AI_1", Game.SceneName());
		}

		// A battle the menu's own code loads by name (as CYEMainMenuUI's scene buttons do).
		public static void OpenByMenu(string scene)
		{
			CYEMainMenuUI.Get().OnButtonClick(scene);
			Game.Frames(60);
			Assert.Equal(scene, Game.SceneName());
		}

		// Every human player says ready; the clock starts.
		public static void Start()
		{
			while (Game.Click("ReadyButton"))
			{
			}
			Game.Frames(2);
			Assert.True(CYEMainSetupPhaseController.Get().IsGameStarted);
		}

		public static void Tap(float x, float y)
		{
			Game.MouseDown(new Vector3(x, y, 0f));
			Game.MouseUp(new Vector3(x, y, 0f));
		}

		// A mouse drag through the centres of the tiles given as (i, j) pairs.
		public static void Drag(params int[] tiles)
		{
			Game.MouseDown(Host.BattleScene.TilePos(tiles[0], tiles[1]));
			for (int k = 2; k < tiles.Length; k += 2)
				Game.MouseMove(Host.BattleScene.TilePos(tiles[k], tiles[k + 1]));
			Game.MouseUp(Host.BattleScene.TilePos(tiles[tiles.Length - 2], tiles[tiles.Length - 1]));
			Game.Frames(1);
		}

		// Drags and picks how many people go (0: all of them, the largest number offered).
		public static void Send(int count, params int[] tiles)
		{
			Drag(tiles);
			if (count == 0)
			{
				foreach (UnityEngine.UI.Button b in Object.FindObjectsOfType<UnityEngine.UI.Button>())
				{
					int n;
					if (b.gameObject.activeInHierarchy && b.name.StartsWith("SendCount_") && int.TryParse(b.name.Substring(10), out n))
						count = Mathf.Max(count, n);
				}
			}
			Assert.True(Game.Click("SendCount_" + count), "no SendCount_" + count + "\n" + Game.Screen());
		}

		public static CYE_PLAYER Owner(int i, int j)
		{
			return CYEWorldController.Get().GetTileAt(Host.BattleScene.TilePos(i, j)).Player;
		}

		// The squads of the player standing on tile (i, j).
		public static List<CYESquadController> Squads(CYE_PLAYER player, int i, int j)
		{
			List<CYESquadController> found = new List<CYESquadController>();
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
			{
				Vector3 p = s.transform.position;
				if (s && s.Player == player && Mathf.FloorToInt(p.x) == i && Mathf.FloorToInt(p.y) == j)
					found.Add(s);
			}
			return found;
		}

		// The people of the player's squads on tile (i, j).
		public static int People(CYE_PLAYER player, int i, int j)
		{
			int n = 0;
			foreach (CYESquadController s in Squads(player, i, j))
				n += s.People.Count;
			return n;
		}

		public static int SquadCount(CYE_PLAYER player)
		{
			int n = 0;
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				if (s && s.Player == player)
					n++;
			return n;
		}
	}

	public class BattleSetupTests : GameTest
	{
	}
}
