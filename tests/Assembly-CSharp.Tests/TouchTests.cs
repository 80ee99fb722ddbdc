using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class TouchTests : GameTest
	{
		// By touch: on a touch screen with no mouse the player's army takes a touch input controller; a finger dragged
		// (the host's press / drag / release) from the squad to the next tile offers how many to send, and the tapped part
		// walks there and takes the tile. (Boot sets mousePresent / touchSupported, and the next Boot or the test's end resets them.)
		[Fact]
		public void FingerDraggedFromASquadSendsTheTappedPartToTheNextTile()
		{
			// Passing false then true boots without a mouse but with touch, which is what gives
			// the army its touch controller.
			Game.Boot(DataDir, SystemLanguage.English, false, true);
			Battle.OpenLocal();
			Battle.Start();
			Assert.IsType<CYETouchInputController>(CYEWorldController.Get().GetHumanArmyController(CYE_PLAYER.PLAYER1).InputController);

			Game.MouseDown(BattleScene.TilePos(0, 2));
			Game.MouseMove(BattleScene.TilePos(1, 2));
			Game.MouseUp(BattleScene.TilePos(1, 2));
			// One frame lets the release be handled, so the send-count button exists before the
			// click.
			Game.Frames(1);
			Assert.True(Game.Click("SendCount_5"));
			// Sixty frames give the walk time to finish before the counts and owner are read.
			Game.Frames(60);

			Assert.Equal(5, Battle.People(CYE_PLAYER.PLAYER1, 0, 2));
			Assert.Equal(5, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Assert.Equal(CYE_PLAYER.PLAYER1, Battle.Owner(1, 2));
			NoScriptExceptions();
		}
	}
}
