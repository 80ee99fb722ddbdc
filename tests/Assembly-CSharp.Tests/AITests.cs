using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AITests : GameTest
	{
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		static int Tiles(CYE_PLAYER player)
		{
			int n = 0;
			for (int i = 0; i < Host.BattleScene.SizeX; i++)
				for (int j = 0; j < Host.BattleScene.SizeY; j++)
					if (Battle.Owner(i, j) == player)
						n++;
			return n;
		}

		static int People(CYE_PLAYER player)
		{
			int n = 0;
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				if (s && s.Player == player)
					n += Mathf.CeilToInt(s.PeopleHPSumValue + s.InactivePeopleHPSumValue);
			return n;
		}

		// J10: left alone against the AI, the player sees it spread out: it sends squads to take tiles, holds the food
		// field and gathers from it, and keeps recruiting in its hut.
		[Fact]
		public void AITakesTilesAndTheFoodFieldGathersAndRecruits()
		{
			Battle.OpenStory();
			Battle.Start();
			Assert.Equal(4, Tiles(P2));
			Assert.Equal(16, People(P2));
			Game.Frames(400);

			Assert.True(Tiles(P2) >= 7, "AI tiles " + Tiles(P2));
			Assert.Equal(P2, Battle.Owner(3, 1));
			Assert.NotEmpty(Battle.Squads(P2, 3, 1));
			CYEResourcesInfoData food = CYEMainResourcesController.Get().ResourcesQuantityForPlayer2.Find(d => d.Type == "Food");
			Assert.True(food.TotalExtractedQuantity >= 3f, "AI gathered " + food.TotalExtractedQuantity);
			Assert.True(People(P2) > 20, "AI people " + People(P2));
			Assert.Equal(4, Tiles(CYE_PLAYER.PLAYER1));
			NoScriptExceptions();
		}
	}
}
