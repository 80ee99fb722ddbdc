using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The economy's parts beyond capture, recruiting, food and the fort's boost (EconomyTests), and the dummy item.
	public class EconomyPartsTests : GameTest
	{
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		static float Food(CYE_PLAYER player)
		{
			CYEMainResourcesController r = CYEMainResourcesController.Get();
			// The quantity of the player's resource entry whose Type is "Food".
			return (player == P2 ? r.ResourcesQuantityForPlayer2 : r.ResourcesQuantityForPlayer1).Find(d => d.Type == "Food").Quantity;
		}

		static CYEBuildingController BuildingAt(int i, int j)
		{
			return CYEWorldController.Get().GetBuildingAt(Host.BattleScene.TilePos(i, j));
		}

		static float Sink(int i, int j)
		{
			// The tile sprite's local y is how deep the tile has sunk; 0 means level.
			return CYEWorldController.Get().GetTileAt(Host.BattleScene.TilePos(i, j)).transform.Find("Sprite").localPosition.y;
		}

		// The dummy (swapped into the bar in the setup phase) stands on its tile as the player's own one-person squad;
		// the enemy who comes is held there without taking the tile until the dummy's ten seconds are over.
		[Fact]
		public void DummyHoldsItsTileAgainstTheEnemyForItsTenSeconds()
		{
			Battle.OpenLocal();
			// The swap happens in the setup phase, before Battle.Start.
			Assert.True(Battle.ClickIn("ItemsBarPlayer1", "Item_Smokescreen"));
			Assert.True(Game.Click("dummy"));
			Battle.Start();
			Battle.UseItem(CYE_PLAYER.PLAYER1, "Dummy", 4, 2);
			Game.Frames(60);
			CYEDummyItemController dummy = Object.FindObjectOfType<CYEDummyItemController>();
			Assert.NotNull(dummy);
			CYESquadController own = dummy.ConnectedObject.GetComponent<CYESquadController>();
			Assert.Equal(CYE_PLAYER.PLAYER1, own.Player);
			Assert.Equal(1, own.People.Count);

			Battle.Send(0, 5, 2, 4, 2);
			Game.Frames(150);
			Assert.Equal(1, Battle.ItemsInWorld<CYEDummyItemController>());
			Assert.Equal(12, Battle.People(P2, 4, 2));
			// The tile still belongs to nobody while the dummy stands.
			Assert.Equal(CYE_PLAYER.NONE, Battle.Owner(4, 2));

			Game.Frames(120);
			// Once its time is over, the dummy is gone from the world's items and P2 holds the
			// tile.
			Assert.Equal(0, Battle.ItemsInWorld<CYEDummyItemController>());
			Assert.Equal(P2, Battle.Owner(4, 2));
			NoScriptExceptions();
		}

		// Taking the fort's tile leaves its ruin; the new owner's squad builds the fort again for one food (besides the
		// 0.1 food of each recruit of the hut meanwhile).
		[Fact]
		public void TakenFortFallsToARuinRebuiltForOneFood()
		{
			Battle.OpenLocal();
			Battle.Start();
			int hut = Battle.People(P2, 5, 2);
			float food = Food(P2);
			Battle.Send(0, 5, 1, 4, 0);
			Game.Frames(50);
			CYEBuildingController ruin = BuildingAt(4, 0);
			Assert.True(ruin.Incomplete);
			Assert.NotNull(ruin.GetComponent<CYEBuildingMorphBuilding>());
			Assert.Equal(P2, Battle.Owner(4, 0));

			Game.Frames(60);
			CYEBuildingController fort = BuildingAt(4, 0);
			Assert.False(fort.Incomplete);
			Assert.Equal(P2, fort.OwnerPlayer);
			Assert.NotNull(fort.GetComponent<CYEBoostBuilding>());
			Assert.Equal(6, Battle.People(P2, 4, 0));
			// The fort costs 1 food, plus 0.1 for each hut recruit meanwhile. Starting from 5 food
			// with 3 recruits, that leaves 5 − 1 − 0.3 = 3.7.
			Assert.Equal(food - 1f - 0.1f * (Battle.People(P2, 5, 2) - hut), Food(P2), 3);
			NoScriptExceptions();
		}

		// The rock on tile (5,3), a tile not enterable, keeps squads off it: a path there offers no people to send, one to the
		// next tile does.
		[Fact]
		public void LockedTileTakesNoSquad()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 5, 1, 4, 2);
			Game.Frames(60);
			Battle.Drag(4, 2, 5, 3);
			// The drag into (5, 3) offers no count button, so nothing can be sent there.
			Assert.Null(Game.Find("SendCount_6"));
			Battle.Send(0, 4, 2, 4, 3);
			Game.Frames(60);
			Assert.Equal(6, Battle.People(P2, 4, 3));
			Assert.Empty(Battle.Squads(P2, 5, 3));
			NoScriptExceptions();
		}

		// Subsidence: a tile sinks under its building, deeper than under a squad, and rises again when the squad leaves.
		[Fact]
		public void TilesSinkUnderBuildingsAndSquadsAndRiseWhenLeft()
		{
			Battle.OpenLocal();
			Battle.Start();
			Game.Frames(30);
			// Under a building the tile sinks 0.2; under the squad of peasants on (0, 2), 0.15.
			Assert.Equal(-0.2f, Sink(0, 1), 3);
			Assert.Equal(-0.15f, Sink(0, 2), 3);
			Assert.Equal(0f, Sink(1, 2), 3);

			Battle.Send(0, 0, 2, 1, 2);
			Game.Frames(60);
			// After the squad moves, (0, 2) rises back to 0 and (1, 2) sinks.
			Assert.Equal(0f, Sink(0, 2), 3);
			Assert.Equal(-0.15f, Sink(1, 2), 3);
			NoScriptExceptions();
		}

		// Day and night: a battle by day shows none of the time-of-day sets; the dragon's battle, at night, the night set.
		[Fact]
		public void NightBattleShowsOnlyTheNightSet()
		{
			Battle.OpenByMenu(Host.BattleScenes.DragonBattle);
			Game.Frames(2);
			Assert.NotNull(Game.Find("NightSet"));
			Assert.Null(Game.Find("MorningSet"));
			Assert.Null(Game.Find("EveningSet"));

			// Gives a fresh game, so the local battle is opened from the main menu.
			Restart();
			Battle.OpenLocal();
			Assert.Null(Game.Find("NightSet"));
			Assert.Null(Game.Find("MorningSet"));
			Assert.Null(Game.Find("EveningSet"));
			NoScriptExceptions();
		}

		// Cut off: archers leave through a portal to (4,3), step on to (4,2) and are beaten there; their tile (4,3), now
		// joined to no building or squad of theirs, falls to the enemy next to it.
		[Fact]
		public void TileCutOffFromItsPlayersBuildingsFallsToTheEnemy()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.UseItem(CYE_PLAYER.PLAYER1, "Portal", 1, 3);
			Battle.PutHeldItem(4, 3);
			Game.Frames(30);
			Battle.Send(0, 0, 3, 1, 3);
			Game.Frames(60);
			Battle.Send(0, 4, 3, 4, 2);
			Game.Frames(60);
			Battle.Send(0, 5, 2, 4, 2);
			Game.Frames(60);
			Assert.Equal(P2, Battle.Owner(4, 2));
			Assert.Equal(CYE_PLAYER.PLAYER1, Battle.Owner(4, 3));

			// The cut-off tile changes hands only after a delay, hence the 300 frames.
			Game.Frames(300);
			Assert.Equal(P2, Battle.Owner(4, 3));
			NoScriptExceptions();
		}
	}
}
