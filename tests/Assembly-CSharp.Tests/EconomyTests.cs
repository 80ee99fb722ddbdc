using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class EconomyTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		static float Food(CYE_PLAYER player)
		{
			CYEMainResourcesController r = CYEMainResourcesController.Get();
			return (player == P1 ? r.ResourcesQuantityForPlayer1 : r.ResourcesQuantityForPlayer2).Find(d => d.Type == "Food").Quantity;
		}

		static string FoodBar(CYE_PLAYER player)
		{
			return Game.Find(player == P1 ? "ResourcesPlayer1" : "ResourcesPlayer2").transform.Find("Resource1/Quantity").GetComponent<Text>().text;
		}

		// Peasants take the archery range's tile; the building becomes the player's and turns them into archers.
		[Fact]
		public void PeasantsTakingTheArcheryRangeBecomeArchers()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 0, 2, 1, 1);
			Game.Frames(90);
			Assert.Equal(P1, Battle.Owner(1, 1));
			// Taking the next tile leaves the range unowned; only its own tile passes it over.
			Assert.Equal(CYE_PLAYER.NONE, CYEWorldController.Get().GetBuildingAt(Host.BattleScene.TilePos(1, 0)).OwnerPlayer);

			Battle.Send(0, 1, 1, 1, 0);
			Game.Frames(60);
			Assert.Equal(P1, Battle.Owner(1, 0));
			CYEBuildingController range = CYEWorldController.Get().GetBuildingAt(Host.BattleScene.TilePos(1, 0));
			Assert.Equal(P1, range.OwnerPlayer);
			Assert.NotNull(range.GetComponent<CYESquadMorphBuilding>());
			CYESquadController squad = Assert.Single(Battle.Squads(P1, 1, 0));
			Assert.Equal("Archer", squad.SquadType);
			Assert.Equal(10, squad.People.Count);
			Assert.NotNull(squad.GetComponent<CYESquadDistantAttacks>());
			NoScriptExceptions();
		}

		// Recruiting: the hut adds people only to the squad standing on it, each costing its owner 0.1 food (the resource
		// bar follows), and stops when the food is gone.
		[Fact]
		public void HutRecruitsIntoItsSquadForFoodUntilTheFoodRunsOut()
		{
			Battle.OpenLocal();
			Battle.Start();
			int hut = Battle.People(P1, 0, 1);
			float food = Food(P1);
			Game.Frames(150);
			int recruits = Battle.People(P1, 0, 1) - hut;
			// 150 frames bring 3 to 6 recruits, each costing 0.1 food: 4 recruits take 0.4.
			Assert.InRange(recruits, 3, 6);
			Assert.Equal(food - 0.1f * recruits, Food(P1), 3);
			// The squad on (0, 2) gets none, because the hut recruits only into the squad on its
			// own tile.
			Assert.Equal(10, Battle.People(P1, 0, 2));

			Game.Frames(900);
			// 30 recruits at 0.1 food each come to 3 food; with the food at 0, recruiting has
			// stopped.
			Assert.Equal(hut + 30, Battle.People(P1, 0, 1));
			Assert.InRange(Food(P1), 0f, 0.01f);
			// The bar shows "0" even while up to 0.01 food may be left.
			Assert.Equal("0", FoodBar(P1));
			NoScriptExceptions();
		}

		// A squad on the food field gathers it: the field shrinks and the player's resources and bar grow (the hut's
		// recruiting spending some meanwhile).
		[Fact]
		public void SquadOnTheFoodFieldGathersItIntoItsPlayersResources()
		{
			Battle.OpenLocal();
			Battle.Start();
			CYEResourceController field = Object.FindObjectOfType<CYEResourceController>();
			Battle.Send(0, 0, 2, 1, 1);
			Game.Frames(50);
			Battle.Send(0, 1, 1, 2, 1);
			Game.Frames(50);
			Battle.Send(0, 2, 1, 3, 1);
			Game.Frames(60);
			float mine = Food(P1), theirs = Food(P2), left = field.Quantity;

			Game.Frames(150);
			float gathered = Food(P1) - mine;
			Assert.True(gathered >= 2.5f, "gathered " + gathered);
			Assert.True(field.Quantity <= left - 2.5f, "field " + left + " -> " + field.Quantity);
			// P2 can only spend food on its hut's recruits here, never gain it.
			Assert.True(Food(P2) <= theirs);
			// The bar shows the food rounded down: 4.7 shows as "4".
			Assert.Equal(Mathf.FloorToInt(Food(P1)).ToString(), FoodBar(P1));
			NoScriptExceptions();
		}

		// The fort boosts the attack of the player who holds it: its ten defenders beat ten attackers.
		[Fact]
		public void FortHoldersBeatAnEqualAttacker()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 0, 2, 1, 1);
			Battle.Send(0, 5, 2, 4, 1);
			Game.Frames(50);
			Battle.Send(0, 1, 1, 2, 1);
			Battle.Send(0, 4, 1, 4, 0);
			Game.Frames(60);
			Battle.Send(0, 2, 1, 3, 0);
			Game.Frames(60);
			Assert.Equal(P2, CYEWorldController.Get().GetBuildingAt(Host.BattleScene.TilePos(4, 0)).OwnerPlayer);
			Assert.Equal(10, Battle.People(P1, 3, 0));
			Assert.Equal(10, Battle.People(P2, 4, 0));

			Battle.Send(0, 3, 0, 4, 0);
			Game.Frames(100);
			Assert.Empty(Battle.Squads(P1, 4, 0));
			// Between 4 and all 10 of the defenders survive.
			Assert.InRange(Battle.People(P2, 4, 0), 4, 10);
			Assert.Equal(P2, Battle.Owner(4, 0));
			NoScriptExceptions();
		}
	}
}
