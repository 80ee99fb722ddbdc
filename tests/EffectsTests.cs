using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class EffectsTests : GameTest
	{
		static void W(string s) { System.IO.File.AppendAllText("/tmp/probe/fx.txt", s + "\n"); }
		static void Cam(string tag) { Camera c = Camera.main; var smc = CYEWorldController.Get() ? CYEWorldController.Get().StoryMapController : null; W(tag + " cam " + c.transform.position.x.ToString("0.000") + "," + c.transform.position.y.ToString("0.000") + " size " + c.orthographicSize + " smc.CameraPosX " + (smc ? smc.CameraPosX.ToString("0.00") + " squad " + (smc.CurrentSquad ? smc.CurrentSquad.transform.position.x.ToString("0.00") : "none") + " fades " + UnityEngine.Object.FindObjectsOfType<CYEFadeOutTile>().Length : "-")); }

		[Fact]
		public void Probe()
		{
			Game.Click("ConquerButton");
			Game.Frames(5);
			Game.Click("StoryMap_1Button");
			for (int i = 0; i < 12; i++) { Game.Frames(5); Cam("f" + i * 5); }
			Game.MouseDown(new Vector3(2, 2, 0)); Game.MouseUp(new Vector3(2, 2, 0));
			for (int i = 0; i < 20; i++) { Game.Frames(5); Cam("m" + i * 5); }
			Game.MouseDown(new Vector3(3, 0.5f, 0));
			for (int i = 0; i < 10; i++) { Game.MouseMove(new Vector3(3 + i * 0.5f, 0.5f, 0)); Cam("d" + i); }
			Game.MouseUp(new Vector3(8, 0.5f, 0));
			for (int i = 0; i < 10; i++) { Game.Frames(5); Cam("r" + i * 5); }
			Game.MouseDown(new Vector3(3, 0.5f, 0));
			for (int i = 0; i < 10; i++) { Game.MouseMove(new Vector3(3 - i * 0.5f, 0.5f, 0)); Cam("e" + i); }
			Game.MouseUp(new Vector3(-2, 0.5f, 0));
			for (int i = 0; i < 10; i++) { Game.Frames(5); Cam("s" + i * 5); }
			foreach (var e in EngineLoop.Exceptions) W("EXC " + e);
		}
	}
}
