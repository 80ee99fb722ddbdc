using System;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	public class StoryMapTests : GameTest
	{
		readonly ITestOutputHelper Out;
		public StoryMapTests(ITestOutputHelper o) { Out = new F(); }
		class F : ITestOutputHelper { public void WriteLine(string m){ System.IO.File.AppendAllText("/tmp/probe/out.txt", m+"\n"); } public void WriteLine(string f, params object[] a){ WriteLine(string.Format(f,a)); } }

		static void Tap(float x, float y)
		{
			Game.MouseDown(new Vector3(x, y, 0));
			Game.MouseUp(new Vector3(x, y, 0));
		}

		[Fact]
		public void Probe()
		{
			Game.Click("ConquerButton");
			Game.Frames(5);
			Game.Click("StoryMap_1Button");
			Game.Frames(60);
			Out.WriteLine(Game.Screen());
			Tap(2, 2); Game.Frames(90);
			Tap(2, 2); Game.Frames(30);
			Out.WriteLine(Game.Screen());
			Tap(2, 0); Game.Frames(120);
			Out.WriteLine(Game.Screen());
			Tap(1, 1); Game.Frames(60);
			Tap(4, 1); Game.Frames(120);
			Out.WriteLine(Game.Screen());
			Game.Click("DialoguePanelButton"); Out.WriteLine(Game.Screen());
			Game.Click("DialoguePanelButton"); Out.WriteLine(Game.Screen());
			foreach (var e in EngineLoop.Exceptions) Out.WriteLine("EXC " + e);
		}
	}
}
