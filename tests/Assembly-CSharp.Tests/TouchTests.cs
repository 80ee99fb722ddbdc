using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class TouchTests : GameTest
	{
		// One finger (id 0) on the centre of tile (i, j) in the given phase, for one frame.
		static void Finger(TouchPhase phase, int i, int j)
		{
			Touch touch = new Touch();
			touch.phase = phase;
			touch.position = Game.ToScreen(Host.BattleScene.TilePos(i, j));
			Input.SetTouches(touch);
			Game.Frames(1);
		}

		// J5 by touch: on a touch screen with no mouse the player's army takes a touch input controller; a finger dragged
		// from the squad to the next tile offers how many to send, and the tapped part walks there and takes the tile.
		// (Boot sets mousePresent / touchSupported, and the next Boot or the test's end resets them.)
		[Fact]
		public void FingerDraggedFromASquadSendsTheTappedPartToTheNextTile()
		{
			Game.Boot(DataDir, SystemLanguage.English, false, true);
			Battle.OpenLocal();
			Battle.Start();
			Assert.IsType<CYETouchInputController>(CYEWorldController.Get().GetHumanArmyController(CYE_PLAYER.PLAYER1).InputController);

			Finger(TouchPhase.Began, 0, 2);
			Finger(TouchPhase.Moved, 1, 2);
			Finger(TouchPhase.Ended, 1, 2);
			Input.SetTouches();
			Game.Frames(1);
			Assert.True(Game.Click("SendCount_5"));
			Game.Frames(60);

			Assert.Equal(5, Battle.People(CYE_PLAYER.PLAYER1, 0, 2));
			Assert.Equal(5, Battle.People(CYE_PLAYER.PLAYER1, 1, 2));
			Assert.Equal(CYE_PLAYER.PLAYER1, Battle.Owner(1, 2));
			NoScriptExceptions();
		}
	}
}
