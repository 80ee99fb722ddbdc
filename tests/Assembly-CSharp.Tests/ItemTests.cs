using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ItemTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		// The bars start with the free items; a landmine taken from the bar lies on its tile, arms, and blows up the
		// enemy who steps on it, hurting the squads next to it too.
		[Fact]
		public void LandmineFromTheBarBlowsUpTheEnemyWhoStepsOnIt()
		{
			Battle.OpenLocal();
			Battle.Start();
			// Each bar starts with two landmines.
			Assert.Equal(2, Battle.BarCount(P1, "Landmine"));
			Assert.Equal(2, Battle.BarCount(P2, "Landmine"));
			Battle.UseItem(P1, "Landmine", 4, 2);
			Assert.Equal(1, Battle.BarCount(P1, "Landmine"));
			Assert.Equal(1, Battle.ItemsInWorld<CYELandmineItemController>());
			// The 100 frames let the mine arm before anyone steps on it. The count on (5,1) is
			// read after arming so the blast's damage can be measured against it.
			Game.Frames(100);
			int neighbours = Battle.People(P2, 5, 1);

			Battle.Send(1, 5, 2, 4, 2);
			Game.Frames(60);
			Assert.Empty(Battle.Squads(P2, 4, 2));
			Assert.Equal(0, Battle.ItemsInWorld<CYELandmineItemController>());
			Assert.True(Battle.People(P2, 5, 1) < neighbours);
			// The blast leaves the mined tile (4,2) with no owner.
			Assert.Equal(CYE_PLAYER.NONE, Battle.Owner(4, 2));
			NoScriptExceptions();
		}

		// Two portals make a pair: a squad that walks into one comes out of the other.
		[Fact]
		public void SquadWalkingIntoAPortalComesOutOfItsPair()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.UseItem(P1, "Portal", 1, 3);
			// The first portal goes on (1,3) and its pair on (4,3). The two ends take a single
			// item from the bar.
			Battle.PutHeldItem(4, 3);
			Assert.Equal(1, Battle.BarCount(P1, "Portal"));
			Assert.Equal(2, Battle.ItemsInWorld<CYEPortalItemController>());
			Game.Frames(30);

			Battle.Send(0, 0, 3, 1, 3);
			Game.Frames(60);
			// The squad sent onto (1,3) is found at (4,3) and not at (1,3).
			Assert.Equal(6, Battle.People(P1, 4, 3));
			Assert.Empty(Battle.Squads(P1, 1, 3));
			NoScriptExceptions();
		}

		// A smokescreen closes its tile: no order can send a squad there until it burns out (10 s).
		[Fact]
		public void SmokescreenClosesItsTileUntilItBurnsOut()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.UseItem(P1, "Smokescreen", 1, 2);
			Assert.Equal(1, Battle.ItemsInWorld<CYESmokescreenItemController>());
			Battle.Drag(0, 2, 1, 2);
			// No send-count buttons appear, because the drag onto the smoke tile was refused.
			Assert.Null(Game.Find("SendCount_1"));

			// Frames(300) is taken to cover the smokescreen's 10 s.
			Game.Frames(300);
			Assert.Equal(0, Battle.ItemsInWorld<CYESmokescreenItemController>());
			Battle.Send(0, 0, 2, 1, 2);
			Game.Frames(60);
			Assert.Equal(10, Battle.People(P1, 1, 2));
			NoScriptExceptions();
		}

		// Booze (swapped into the bar in the setup phase) goes only on the player's own squad and doubles its attack for
		// five seconds; its use counts toward its achievement.
		[Fact]
		public void BoozeGoesOnlyOnTheOwnSquadAndDoublesItsAttackForFiveSeconds()
		{
			Battle.OpenLocal();
			// Clicking the Smokescreen slot and then "booze" swaps that slot for booze during
			// setup.
			Assert.True(Battle.ClickIn("ItemsBarPlayer1", "Item_Smokescreen"));
			Assert.True(Game.Click("booze"));
			Battle.Start();
			// Booze on the enemy's tile (5,2) and on (1,2) is refused: no booze appears in the
			// world and the bar keeps its count.
			Battle.UseItem(P1, "Booze", 5, 2);
			Battle.UseItem(P1, "Booze", 1, 2);
			Assert.Equal(0, Battle.ItemsInWorld<CYEBoozeItemController>());
			CYESquadController squad = Battle.Squads(P1, 0, 2)[0];
			Battle.UseItem(P1, "Booze", 0, 2);
			Assert.Equal(1, Battle.ItemsInWorld<CYEBoozeItemController>());
			Assert.Equal(1, Battle.BarCount(P1, "Booze"));
			Game.Frames(2);
			Assert.Equal(2f, squad.AttackMult);

			// At 132 frames after use the attack is still doubled, and at 152 it is back to 1. The
			// five seconds end between those two points.
			Game.Frames(130);
			Assert.Equal(2f, squad.AttackMult);
			Game.Frames(20);
			Assert.Equal(0, Battle.ItemsInWorld<CYEBoozeItemController>());
			Assert.Equal(1f, squad.AttackMult);

			// In battle: the booze counts a step of its achievement, kept in the save.
			Restart();
			ATAchievements.Achievement charlie = CYEGameStateController.Get().GameState.Achievements.Find(a => a.ID == "CHARLIE_SHEEN");
			Assert.Equal(1, charlie.CurrentSteps);
			Assert.NotEqual(ATAchievements.Achievement.STATE.UNLOCKED, charlie.State);
			NoScriptExceptions();
		}

		// A tent goes only on a building on the player's own tile and speeds up that hut's recruiting for five seconds.
		[Fact]
		public void TentGoesOnlyOnAnOwnBuildingAndSpeedsUpItsRecruitingForFiveSeconds()
		{
			Battle.OpenLocal();
			Assert.True(Battle.ClickIn("ItemsBarPlayer1", "Item_Smokescreen"));
			Assert.True(Game.Click("tent"));
			Battle.Start();
			// A tent on (1,0) and on (0,2) is refused. Only the player's own hut at (0,1) takes
			// it.
			Battle.UseItem(P1, "Tent", 1, 0);
			Battle.UseItem(P1, "Tent", 0, 2);
			Assert.Equal(0, Battle.ItemsInWorld<CYETentItemController>());
			Battle.UseItem(P1, "Tent", 0, 1);
			Assert.Equal(1, Battle.ItemsInWorld<CYETentItemController>());
			CYESpawnBuilding hut = CYEWorldController.Get().GetBuildingAt(Host.BattleScene.TilePos(0, 1)).GetComponent<CYESpawnBuilding>();
			Game.Frames(2);
			Assert.Equal(2f, hut.SpawnMultByTentItem);

			// At 152 frames after use the tent is gone, so its five seconds have run out.
			Game.Frames(150);
			Assert.Equal(0, Battle.ItemsInWorld<CYETentItemController>());
			Assert.Equal(1f, hut.SpawnMultByTentItem);
			NoScriptExceptions();
		}
	}
}
