using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The local battle (Battle_Local_1) as two players on one machine reach it from the main menu, past the setup phase;
	// its map is BattleScene's 6x4 tiles, tile (i, j) centred at (i + 0.5, j + 0.5). Shared by the camera, sound and effects tests.
	static class Duel
	{
		/// <summary>
		/// The two Ready clicks end player 1's setup and then player 2's. The battle clock only
		/// runs once both have clicked.
		/// </summary>
		public static void Start()
		{
			Assert.True(Game.Click("BarbaricDuelButton"));
			Game.Frames(5);
			Assert.True(Game.Click("LocalMultiBattleButton(Clone)"));
			// Scene loading takes a varying number of frames, so this polls for up to 300. If the
			// scene never loads, the Ready click's assert fails instead.
			for (int i = 0; i < 300 && Game.SceneName() != "Battle_Local_1"; i++)
				Game.Frames(1);
			// Ten more frames let the new scene settle before its Ready button is clicked.
			Game.Frames(10);
			Assert.True(Game.Click("ReadyButton"));
			Game.Frames(5);
			Assert.True(Game.Click("ReadyButton"));
			Game.Frames(5);
		}

		/// <summary>
		/// Gives the centre of a tile with z = 0. For example, Tile(2, 3) is (2.5, 3.5, 0).
		/// </summary>
		public static Vector3 Tile(int i, int j)
		{
			return new Vector3(i + 0.5f, j + 0.5f, 0f);
		}

		// Drags the squad on one tile to a neighbouring tile and sends that many of its people.
		public static void Send(int fromX, int fromY, int toX, int toY, int people)
		{
			// The send-count buttons appear only a frame after the mouse is released, so one frame
			// runs before SendCount_N is clicked.
			Game.MouseDown(Tile(fromX, fromY));
			Game.MouseMove(Tile(toX, toY));
			Game.MouseUp(Tile(toX, toY));
			Game.Frames(1);
			Assert.True(Game.Click("SendCount_" + people));
		}

		public static CYE_PLAYER Owner(int i, int j)
		{
			return CYEWorldController.Get().GetTileAt(Tile(i, j)).Player;
		}

		public static CYESquadController SquadAt(int i, int j)
		{
			// Squads are matched by tile, not by exact position, so a squad anywhere on the tile
			// counts. `s &&` skips destroyed squads. The result is null when the tile has no
			// squad.
			return CYEWorldController.Get().AllSquads.FirstOrDefault(s => s && CYEWorldController.Get().GetTileAt(s.transform.position) == CYEWorldController.Get().GetTileAt(Tile(i, j)));
		}

		// Runs frames until the condition holds (at most that many); true when it did.
		public static bool RunUntil(System.Func<bool> done, int frames)
		{
			// `done` is checked before each frame, so no frame runs when it already holds. It is
			// checked once more for the result.
			for (int i = 0; i < frames && !done(); i++)
				Game.Frames(1);
			return done();
		}
	}

	public class EffectsTests : GameTest
	{
		static string SpriteName(SpriteRenderer r)
		{
			// A renderer without a sprite gives an empty name instead of throwing.
			return r.sprite ? r.sprite.name : "";
		}

		// Each frame the battle sorts its people by their height on the map (lower in front) and again as they walk,
		// the grass on the tiles waves frame by frame, the windmill's parts turn together and the clouds drift.
		[Fact]
		public void BattleMapIsSortedAndAnimatedEveryFrame()
		{
			Duel.Start();
			AssertSortedByHeight();
			// This is the front-most order of the squad on (0,1) before it moves. All ten people
			// walk down to (1,0), one row lower, so each must end up drawn above it.
			int frontBefore = Duel.SquadAt(0, 1).People.Max(p => p.MySorter.Rend.sortingOrder);
			SpriteRenderer blades = Game.Find("World/Windmill/Blades").GetComponent<SpriteRenderer>();
			SpriteRenderer shadow = Game.Find("World/Windmill/BladesShadow").GetComponent<SpriteRenderer>();
			// The leftmost cloud is tracked. It has to drift more than half a tile within the 90
			// frames.
			Transform cloud = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("Cloud")).OrderBy(r => r.transform.position.x).First().transform;
			float cloudX = cloud.position.x;
			HashSet<string> grass = new HashSet<string>();
			HashSet<string> windmill = new HashSet<string>();

			Duel.Send(0, 1, 1, 0, 10);
			for (int i = 0; i < 90; i++)
			{
				Game.Frames(1);
				foreach (CYESpriteAnimator tuft in Object.FindObjectsOfType<CYESpriteAnimator>())
					grass.Add(SpriteName(tuft.GetComponent<SpriteRenderer>()).Replace("GrassBarbs", "").Replace("GrassGeneria", "").Replace("GrassNone", ""));
				// Blades and shadow are recorded as a pair each frame. A shadow out of step with
				// its blades makes a pair the Equal below rejects, and all four pairs must be seen
				// within 90 frames.
				windmill.Add(SpriteName(blades) + "/" + SpriteName(shadow));
			}

			CYESquadController walked = Duel.SquadAt(1, 0);
			Assert.Equal(10, walked.People.Count);
			Assert.All(walked.People, p => Assert.True(p.MySorter.Rend.sortingOrder > frontBefore));
			AssertSortedByHeight();
			Assert.Superset(new HashSet<string> { "Tuft0", "Tuft1", "Tuft2" }, grass);
			Assert.Equal(new HashSet<string> { "Blades0/BladesShadow0", "Blades1/BladesShadow1", "Blades2/BladesShadow2", "Blades3/BladesShadow3" }, windmill);
			Assert.True(cloud.position.x > cloudX + 0.5f);
			NoScriptExceptions();
		}

		// People lower on the map are drawn in front of people higher up (sorting orders are larger in front).
		static void AssertSortedByHeight()
		{
			CYESquadPersonController[] people = Object.FindObjectsOfType<CYESquadPersonController>();
			// More than 30 people guards against the ordering check passing on an almost empty
			// scene.
			Assert.True(people.Length > 30);
			foreach (CYESquadPersonController a in people)
				foreach (CYESquadPersonController b in people)
					if (a.transform.position.y < b.transform.position.y - 0.1f)
						Assert.True(a.MySorter.Rend.sortingOrder > b.MySorter.Rend.sortingOrder);
		}

		// Around the map margin tiles are laid (none on it), each showing the sprite its neighbours call for: the side
		// towards the map open, a margin among margins whole; one decoration each; the frame lies on the map's edges.
		[Fact]
		public void MapIsFramedByMarginsThatCombineWithTheirNeighbours()
		{
			Duel.Start();
			Bounds map = CYEWorldController.Get().GlobalBounds;
			CYEMarginTile[] margins = Object.FindObjectsOfType<CYEMarginTile>();
			Assert.NotEmpty(margins);
			// The z is taken from the map's bounds so that only x and y decide whether a margin
			// lies on the map.
			Assert.DoesNotContain(margins, m => map.Contains(new Vector3(m.transform.position.x, m.transform.position.y, map.center.z)));
			System.Func<float, float, string> look = (x, y) =>
			{
				// Single fails if two margins share a position or none lies there. The "quarters"
				// result means the whole sprite is disabled.
				CYETileCombine combine = margins.Single(m => m.transform.position == new Vector3(x, y, 0f)).GetComponentInChildren<CYETileCombine>();
				SpriteRenderer whole = combine.GetComponent<SpriteRenderer>();
				return whole.enabled ? SpriteName(whole) : "quarters";
			};
			Assert.Equal("MarginFR", look(-0.5f, 2.5f));
			Assert.Equal("MarginFL", look(6.5f, 1.5f));
			Assert.Equal("MarginFB", look(3.5f, 4.5f));
			Assert.Equal("MarginFT", look(2.5f, -0.5f));
			Assert.Equal("quarters", look(-0.5f, -0.5f));
			Assert.Contains(look(-3.5f, 2.5f), new[] { "MarginFC", "MarginBig" });
			Assert.All(margins, m => Assert.Equal(1, m.transform.Find("Decoration").childCount));
			Assert.Equal(new Vector3(map.center.x, map.max.y, 0f), Game.Find("World/MapFrame/TopMargin").transform.position);
			Assert.Equal(new Vector3(map.max.x, map.max.y, 0f), Game.Find("World/MapFrame/RightMargin").transform.position);
			NoScriptExceptions();
		}

		// A squad that walks into its neighbour joins it: one of the two flags goes back to the pool, hidden, for the next squad.
		[Fact]
		public void JoiningSquadsReturnAFlagToThePool()
		{
			Duel.Start();
			CYEPoolManager pool = CYEPoolManager.Get();
			int pooled = pool.SquadFlags.Count;
			Duel.Send(0, 1, 0, 2, 10);
			Assert.True(Duel.RunUntil(() => Duel.SquadAt(0, 2).People.Count == 20, 120));
			Assert.True(pool.SquadFlags.Count > pooled);
			Assert.All(pool.SquadFlags, flag =>
			{
				Assert.False(flag.activeSelf);
				Assert.Equal(pool.transform, flag.transform.parent);
			});
			NoScriptExceptions();
		}

		// Archers shoot at an enemy two tiles away: each arrow rises, falls and lands near its target on the ground
		// (stopped, sorted with the ground), and is gone soon after.
		[Fact]
		public void ArrowsFlyOnAnArcAndLandByTheirTarget()
		{
			Duel.Start();
			for (int x = 5; x > 2; x--)
			{
				Duel.Send(x, 2, x - 1, 2, 10);
				int next = x - 1;
				Assert.True(Duel.RunUntil(() => Duel.SquadAt(next, 2) && Duel.SquadAt(next, 2).Player == CYE_PLAYER.PLAYER2 && Duel.SquadAt(next, 2).People.Count == 10, 200));
			}
			Assert.True(Duel.RunUntil(() => Object.FindObjectOfType<CYEParabolicMove>(), 120));
			CYEParabolicMove arrow = Object.FindObjectOfType<CYEParabolicMove>();
			float startY = arrow.transform.position.y;
			float top = startY;
			for (int i = 0; i < 60 && !arrow.IsStopped; i++)
			{
				Game.Frames(1);
				top = Mathf.Max(top, arrow.transform.position.y);
			}
			Assert.True(arrow.IsStopped);
			Assert.True(top > startY + 0.2f);
			Assert.Equal(CYEWorldController.Get().GetTileAt(Duel.Tile(2, 2)), CYEWorldController.Get().GetTileAt(arrow.transform.position));
			Assert.True(Duel.RunUntil(() => arrow.Sorter.SnapToGround, 3));
			Assert.True(Duel.RunUntil(() => !arrow, 30));
			NoScriptExceptions();
		}

		// Text presets: the in-game texts take the font size the config gives the language, and rich-text codes in a text
		// become the rich text they stand for.
		[Fact]
		public void TextsTakeTheirLanguagesFontPresetAndRichTextCodes()
		{
			Duel.Start();
			Assert.Equal(22, Game.Find<UnityEngine.UI.Text>("TimeText").fontSize);
			CYERichTextPresets presets = CYEMainConfig.Get().GraphicsSettings.RichTextPresets;
			Assert.Equal("<color=#c83c32>River Chieftain</color> yields", presets.ReplaceInText("[enemy]River Chieftain[/enemy] yields"));

			Restart(SystemLanguage.Polish);
			Duel.Start();
			Assert.Equal(20, Game.Find<UnityEngine.UI.Text>("TimeText").fontSize);
			NoScriptExceptions();
		}
	}
}
