using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class BattleOrderTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;

		// A squad dragged along a path offers how many to send; the chosen part splits off, walks, and stops on the
		// first tile it does not own until it has taken it.
		[Fact]
		public void DraggedSquadSendsTheChosenPartWhichTakesTheFirstTileOnItsPath()
		{
			Battle.OpenLocal();
			Battle.Start();
			// The arguments are tile coordinate pairs along the path, from the squad's tile (0,2)
			// to (3,2).
			Battle.Drag(0, 2, 1, 2, 2, 2, 3, 2);
			// The send-count choice must be showing before 5 is picked.
			Assert.NotNull(Game.Find("SendCount_1"));
			Assert.True(Game.Click("SendCount_5"));
			Game.Frames(60);

			// Of the squad's 10 people, 5 stay and 5 reach (1,2).
			Assert.Equal(5, Battle.People(P1, 0, 2));
			Assert.Equal(5, Battle.People(P1, 1, 2));
			Assert.Equal(P1, Battle.Owner(1, 2));
			// The sent part stops on (1,2), the first tile it did not own, so (2,2) stays unowned
			// and empty.
			Assert.Equal(CYE_PLAYER.NONE, Battle.Owner(2, 2));
			Assert.Empty(Battle.Squads(P1, 2, 2));
			// The choice closes once a count is picked.
			Assert.Null(Game.Find("SendCount_1"));
			NoScriptExceptions();
		}

		// By gamepad: the stick moves the cursor onto the squad, A picks it, the stick draws the path, A ends it and
		// Y sends the half.
		[Fact]
		public void GamepadPicksASquadDrawsAPathAndSendsHalf()
		{
			Restart(SystemLanguage.English, true);
			Battle.OpenLocal();
			Battle.Start();
			Game.Stick(-1, 0, 13);
			Game.PadButton("A");
			Game.Stick(1, 0, 5);
			Game.PadButton("A");
			Game.PadButton("Y");
			Game.Frames(60);

			// The same 5 and 5 split as picking 5 by hand: Y sends half of 10.
			Assert.Equal(5, Battle.People(P1, 0, 2));
			Assert.Equal(5, Battle.People(P1, 1, 2));
			Assert.Equal(P1, Battle.Owner(1, 2));
			NoScriptExceptions();
		}

		// Path costs on the walking graph (as the drag's path finding asks them for a squad): the diagonal way is the
		// cheapest; a tile where a squad of another kind stands, or a tile nobody can enter, is gone round.
		[Fact]
		public void WalkingGraphRoutesAroundTilesASquadCannotPass()
		{
			Battle.OpenLocal();
			Battle.Start();
			CYEWorldController world = CYEWorldController.Get();
			// Costs are asked for the archer squad standing at (0,3).
			CYEFindPathCostEvaluatorForInput archers = new CYEFindPathCostEvaluatorForInput();
			archers.Squad = Battle.Squads(P1, 0, 3)[0];
			// Nothing is in the way yet, so the diagonal through (1,2) is cheapest.
			Assert.Equal("1,2 2,1", Route(world, archers, 2, 1));

			Battle.Send(0, 0, 2, 1, 2);
			Game.Frames(45);
			// With a squad of another kind now on (1,2), the path goes round it through (0,2) and
			// (1,1).
			Assert.Equal("0,2 1,1 2,1", Route(world, archers, 2, 1));
			// Closing (1,1) as well forces the way through (1,3) and (2,2).
			world.GetTileAt(Host.BattleScene.TilePos(1, 1)).Enterable = false;
			Assert.Equal("1,3 2,2 2,1", Route(world, archers, 2, 1));
			NoScriptExceptions();
		}

		/// <summary>
		/// Lists the path's tiles, start excluded, as "i,j" joined by spaces. Coordinates are
		/// truncated to ints, so a position of 1.7 names tile 1.
		/// </summary>
		static string Route(CYEWorldController world, CYEFindPathCostEvaluatorForInput evaluator, int i, int j)
		{
			Vector3 from = evaluator.Squad.transform.position;
			string route = "";
			foreach (CYEPathVertex v in world.WalkingGraph.FindPath(new Vector2((int)from.x, (int)from.y), new Vector2(i, j), P1, 1f, evaluator))
				route += (route.Length > 0 ? " " : "") + (int)v.Vertex.Position.x + "," + (int)v.Vertex.Position.y;
			return route;
		}

		// Orders go only to the player's own squads: against the AI, dragging the opponent's squad offers nothing to send,
		// and a drag that ends where it began sends nobody.
		[Fact]
		public void NoOrderForTheOpponentsSquadNorForADragBackToTheStart()
		{
			// The story battle has an AI opponent whose squad stands at (5,2).
			Battle.OpenStory();
			Battle.Start();
			Assert.NotEmpty(Battle.Squads(CYE_PLAYER.PLAYER2, 5, 2));
			Battle.Drag(5, 2, 4, 2);
			Assert.Null(Game.Find("SendCount_1"));

			// This drag goes out to (1,2) and back to (0,2); no choice may appear, and after 30
			// frames the squad must still be whole on (0,2).
			Battle.Drag(0, 2, 1, 2, 0, 2);
			Assert.Null(Game.Find("SendCount_1"));
			Game.Frames(30);
			Assert.Single(Battle.Squads(P1, 0, 2));
			Assert.Empty(Battle.Squads(P1, 1, 2));
			NoScriptExceptions();
		}
	}
}
