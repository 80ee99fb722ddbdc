using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AITests : GameTest
	{
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		/// <summary>
		/// Counts the tiles the player owns over the whole SizeX by SizeY board.
		/// </summary>
		static int Tiles(CYE_PLAYER player)
		{
			int n = 0;
			for (int i = 0; i < Host.BattleScene.SizeX; i++)
				for (int j = 0; j < Host.BattleScene.SizeY; j++)
					if (Battle.Owner(i, j) == player)
						n++;
			return n;
		}

		/// <summary>
		/// Sums active and inactive people of the player's squads, rounding each squad up, so HP
		/// sums of 3.2 and 0.5 count as 4. A squad that tests false is skipped.
		/// </summary>
		static int People(CYE_PLAYER player)
		{
			int n = 0;
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				if (s && s.Player == player)
					n += Mathf.CeilToInt(s.PeopleHPSumValue + s.InactivePeopleHPSumValue);
			return n;
		}

		// Left alone against the AI (the player looks at the map a moment, starts the story battle and gives no order),
		// the player sees it spread out: it sends squads to take tiles, holds the food field and gathers from it, keeps
		// recruiting in its hut, takes the archery range, makes archers and attacks the player's squads; no squad of it
		// ever stands on a tile not enterable.
		[Fact]
		public void AITakesTilesAndTheFoodFieldGathersAndRecruits()
		{
			Battle.OpenStory(() => Game.Frames(15));
			Battle.Start();
			// Starting counts for the AI; every later check measures growth from these.
			Assert.Equal(4, Tiles(P2));
			Assert.Equal(16, People(P2));
			Game.Frames(400);

			Assert.True(Tiles(P2) >= 7, "AI tiles " + Tiles(P2));
			// The AI must hold the food field at (3,1) and still have a squad standing on it.
			Assert.Equal(P2, Battle.Owner(3, 1));
			Assert.NotEmpty(Battle.Squads(P2, 3, 1));
			CYEResourcesInfoData food = CYEMainResourcesController.Get().ResourcesQuantityForPlayer2.Find(d => d.Type == "Food");
			Assert.True(food.TotalExtractedQuantity >= 3f, "AI gathered " + food.TotalExtractedQuantity);
			Assert.True(People(P2) > 20, "AI people " + People(P2));
			// The player gave no order, so the player's 4 starting tiles must be unchanged.
			Assert.Equal(4, Tiles(CYE_PLAYER.PLAYER1));

			bool archers = false, attacks = false;
			// At most 1200 further frames, ending at the first frame an attack is seen; archers
			// must have appeared by then.
			for (int f = 0; f < 1200 && !attacks; f++)
			{
				Game.Frames(1);
				foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				{
					if (!s || s.Player != P2)
						continue;
					// Checked on every frame for every AI squad, not only at the end.
					Assert.True(s.SquadTile.Enterable, s.name + " on a tile not enterable");
					archers |= s.SquadType == "Archer";
					// Since && binds tighter than ||, this is either a distant attack in progress
					// or combat on a tile that also holds a player 1 squad.
					attacks |= s.HelperDistantAttacks && s.HelperDistantAttacks.IsDuringDistantAttack() || s.IsDuringCombat && s.SquadTile.SquadsList.Exists(o => o.Player == CYE_PLAYER.PLAYER1);
				}
			}
			Assert.Equal(P2, Battle.Owner(1, 0));
			Assert.True(archers, "no AI archers");
			Assert.True(attacks, "no AI attack");
			NoScriptExceptions();
		}
	}
}
