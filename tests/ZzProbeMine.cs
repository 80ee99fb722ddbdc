using Host;
using UnityEngine;
using Xunit;
namespace Tests
{
	public class ZzProbeMine : GameTest
	{
		static void W(string s) { System.IO.File.AppendAllText("/tmp/probe/p2.txt", s + "\n"); }
		[Fact]
		public void Probe()
		{
			Map.Open();
			W("cam " + Camera.main.transform.position + " ortho " + Camera.main.orthographicSize);
			Map.Tap(2, 2, 90);
			W("cam " + Camera.main.transform.position + " squad " + Map.SquadAt());
			foreach (CYETributeIcon t in CYEWorldController.Get().AllTributeIcons) W("trib " + t.transform.position + " active " + t.gameObject.activeInHierarchy + " " + t.TributeCount);
			Map.Tap(2, 2, 30);
			W("beer " + Map.Campaign.BeerCount);
			foreach (CYETributeIcon t in CYEWorldController.Get().AllTributeIcons) W("trib " + t.transform.position + " active " + t.gameObject.activeInHierarchy + " " + t.TributeCount);
			Map.Tap(4, 1, 120);
			W("cam " + Camera.main.transform.position + " squad " + Map.SquadAt());
			W(Game.Screen());
			foreach (var e in EngineLoop.Exceptions) W("EXC " + e);
		}
	}
}
