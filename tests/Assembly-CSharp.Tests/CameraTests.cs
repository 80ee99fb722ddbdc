using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class CameraTests : GameTest
	{
		// Taking a building shakes the battle camera; when the shake is over the camera stands exactly where it stood.
		[Fact]
		public void TakingABuildingShakesTheCameraThenItSettlesWhereItWas()
		{
			Duel.Start();
			Transform cam = Camera.main.transform;
			Vector3 rest = cam.position;
			Duel.Send(0, 1, 1, 0, 10);
			int shaken = 0;
			// Runs until the camera has moved at least once and is back at rest, for at most 300
			// frames.
			for (int i = 0; i < 300 && (shaken == 0 || cam.position != rest); i++)
			{
				Game.Frames(1);
				if (cam.position != rest)
					shaken++;
			}
			Assert.Equal(CYE_PLAYER.PLAYER1, Duel.Owner(1, 0));
			Assert.True(shaken > 10);
			// Assert.Equal compares every component exactly, so the camera must come back to its
			// very spot, not just near it.
			Assert.Equal(rest, cam.position);
			NoScriptExceptions();
		}

		// The battle camera zooms in whole steps to show the map at the window's size: a bigger window gets a closer camera
		// at once, and the old zoom comes back with the old size.
		[Fact]
		public void ResizingTheWindowZoomsTheBattleCamera()
		{
			Duel.Start();
			Camera cam = Camera.main;
			// Half the screen height in pixels, at 50 pixels a unit, divided by the zoom: 720 / 2
			// / 50 / 2 = 3.6.
			Assert.Equal(720 / 2f / 50f / 2f, cam.orthographicSize, 3);
			UnityEngine.Screen.width = 1920;
			UnityEngine.Screen.height = 1080;
			Game.Frames(2);
			Assert.Equal(3.5f, cam.GetComponent<CYECameraController>().Multiplier);
			// 1080 / 2 / 50 / 3.5 ≈ 3.086.
			Assert.Equal(1080 / 2f / 50f / 3.5f, cam.orthographicSize, 3);
			UnityEngine.Screen.width = 1280;
			UnityEngine.Screen.height = 720;
			Game.Frames(2);
			Assert.Equal(720 / 2f / 50f / 2f, cam.orthographicSize, 3);
			NoScriptExceptions();
		}

		// On the campaign map a drag pans the camera, but however far the player drags either way the camera stays over the map.
		[Fact]
		public void DraggingTheCampaignMapFarKeepsTheCameraOverIt()
		{
			Game.Click("ConquerButton");
			Game.Frames(5);
			Assert.True(Game.Click("StoryMap_1Button"));
			Game.Frames(60);
			Bounds map = CYEWorldController.Get().GlobalBounds;
			Transform cam = Camera.main.transform;
			float least = cam.position.x, most = cam.position.x;
			// Two drags in x, from 3 to 8 and from 6 to -2, each far enough to push past one edge
			// of the map.
			foreach (float[] drag in new[] { new[] { 3f, 8f }, new[] { 6f, -2f } })
			{
				Game.MouseDown(new Vector3(drag[0], 0f, 0f));
				for (int step = 1; step <= 8; step++)
				{
					Game.MouseMove(new Vector3(Mathf.Lerp(drag[0], drag[1], step / 8f), 0f, 0f));
					least = Mathf.Min(least, cam.position.x);
					most = Mathf.Max(most, cam.position.x);
				}
				Game.MouseUp(new Vector3(drag[1], 0f, 0f));
				// The position is still sampled for 60 frames after the release, in case the
				// camera keeps moving.
				for (int i = 0; i < 60; i++)
				{
					Game.Frames(1);
					least = Mathf.Min(least, cam.position.x);
					most = Mathf.Max(most, cam.position.x);
				}
			}
			// This proves the camera moved at all, so the bounds checks below do not pass with a
			// camera standing still.
			Assert.True(most - least > 0.5f);
			Assert.InRange(least, map.min.x, map.max.x);
			Assert.InRange(most, map.min.x, map.max.x);
			NoScriptExceptions();
		}
	}
}
