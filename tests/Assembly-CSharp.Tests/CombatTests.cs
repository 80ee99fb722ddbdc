using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class CombatTests : GameTest
	{
		const CYE_PLAYER P1 = CYE_PLAYER.PLAYER1;
		const CYE_PLAYER P2 = CYE_PLAYER.PLAYER2;

		static CYEWorldController World
		{
			get { return CYEWorldController.Get(); }
		}

		// Ten peasants attack six on the tile those hold (out of the archers' reach): people die on both sides, the six
		// are destroyed, and the survivors take the tile.
		[Fact]
		public void BiggerSquadDestroysTheSmallerOnItsTileAndTakesIt()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 0, 2, 1, 2);
			Battle.Send(0, 5, 1, 4, 1);
			Game.Frames(50);
			Battle.Send(0, 1, 2, 2, 2);
			Battle.Send(0, 4, 1, 3, 1);
			Game.Frames(50);
			Assert.Equal(P2, Battle.Owner(3, 1));
			// These are the six peasants from (5, 1), now on (3, 1).
			Assert.Equal(6, Battle.People(P2, 3, 1));

			Battle.Send(0, 2, 2, 3, 1);
			Game.Frames(120);
			Assert.Empty(Battle.Squads(P2, 3, 1));
			// Some of the ten died, but not all of them.
			Assert.InRange(Battle.People(P1, 3, 1), 1, 9);
			Assert.Equal(P1, Battle.Owner(3, 1));
			Assert.Equal(0f, World.GetTotalKillsCount(P1, true));
			Assert.True(World.GetTotalKillsCount(P1) >= 6f);
			Assert.True(World.GetTotalKillsCount(P2) > 0f);
			NoScriptExceptions();
		}

		// Archers kill from two tiles away without leaving their tile, and never lose a man doing it.
		[Fact]
		public void ArchersKillASquadTwoTilesAwayFromTheirOwnTile()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 5, 1, 4, 1);
			Game.Frames(50);
			Battle.Send(0, 4, 1, 3, 1);
			Game.Frames(50);
			Battle.Send(0, 3, 1, 2, 1);
			Game.Frames(300);

			Assert.Empty(Battle.Squads(P2, 2, 1));
			Assert.True(World.GetTotalKillsCount(P1, true) >= 6f);
			// The archers stay six on their own tile, and P2 kills nobody.
			Assert.Equal(6, Battle.People(P1, 0, 3));
			Assert.Equal(0f, World.GetTotalKillsCount(P2));
			NoScriptExceptions();
		}

		// A watchtower gives its shooting to the squad of the player who takes its tile: peasants there kill an enemy two
		// tiles away.
		[Fact]
		public void PeasantsHoldingAWatchtowerShootTwoTilesFar()
		{
			Battle.OpenLocal();
			Battle.Start();
			Battle.Send(0, 0, 2, 1, 2);
			Battle.Send(0, 5, 2, 4, 2);
			Game.Frames(50);
			Assert.Equal(0f, World.GetTotalKillsCount(P1, true));
			Battle.Send(0, 1, 2, 2, 3);
			Game.Frames(150);

			Assert.Equal(P1, Battle.Owner(2, 3));
			Assert.Equal(P1, World.GetBuildingAt(Host.BattleScene.TilePos(2, 3)).OwnerPlayer);
			Assert.True(World.GetTotalKillsCount(P1, true) >= 3f);
			// At most 7 of P2's squad are left there, in line with the three or more kills above.
			Assert.InRange(Battle.People(P2, 4, 2), 0, 7);
			NoScriptExceptions();
		}

		// The dragon nobody owns shoots the squads next to it; a squad that reaches it while it rests takes it over.
		[Fact]
		public void DragonShootsTheSquadsNextToItAndIsTakenOverByTheOneThatReachesIt()
		{
			Battle.OpenByMenu("Battle_Dragon_1");
			Battle.Start();
			CYESquadController dragon = Object.FindObjectOfType<CYESquadDragonBoss>().GetComponent<CYESquadController>();
			Battle.Send(0, 0, 2, 1, 2);
			Game.Frames(50);
			// On (1, 2) the squad is not yet next to the dragon, so nothing has been killed.
			Assert.Equal(0f, World.GetTotalKillsCount(CYE_PLAYER.NONE));
			Battle.Send(0, 1, 2, 2, 2);
			Game.Frames(50);
			Assert.True(World.GetTotalKillsCount(CYE_PLAYER.NONE) > 0f);
			Assert.Equal(CYE_PLAYER.NONE, dragon.Player);

			Battle.Send(0, 2, 2, 3, 3);
			Game.Frames(60);
			Assert.Equal(P1, dragon.Player);
			NoScriptExceptions();
		}
	}
}
