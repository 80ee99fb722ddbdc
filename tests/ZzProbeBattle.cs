using Host;
using UnityEngine;
using Xunit;
namespace Tests
{
	public class ZzProbeBattle : GameTest
	{
		static string F = "/tmp/pb/p.txt";
		static void W(string s) { System.IO.File.AppendAllText(F, s + "\n"); }
		static void Squads()
		{
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				W("  squad " + s.name + " " + s.SquadType + " " + s.Player + " at " + s.transform.position + " people " + s.People.Count + " tile " + (s.SquadTile? s.SquadTile.name : "-"));
			string t = "";
			for (int j = 3; j >= 0; j--) { for (int i = 0; i < 6; i++) { string o = Battle.Owner(i,j).ToString(); t += o.Substring(0,1) + o.Substring(o.Length-1) + " "; } t += "\n"; }
			W(t);
			W("kills P1 " + CYEWorldController.Get().GetTotalKillsCount(CYE_PLAYER.PLAYER1) + " distant " + CYEWorldController.Get().GetTotalKillsCount(CYE_PLAYER.PLAYER1, true) + " P2 " + CYEWorldController.Get().GetTotalKillsCount(CYE_PLAYER.PLAYER2));
		}
		static void End() { foreach (var e in EngineLoop.Exceptions) W("EXC " + e); }
		[Fact]
		public void Archers()
		{
			F = "/tmp/pb/arch.txt";
			Battle.OpenLocal(); Battle.Start();
			Battle.Send(6, 5,1, 4,1); Game.Frames(60); W("step1"); Squads();
			Battle.Send(6, 4,1, 3,1); Game.Frames(60); W("step2"); Squads();
			Battle.Send(6, 3,1, 2,1); for (int k=0;k<6;k++){ Game.Frames(20); W("step3 " + k); Squads(); }
			End();
		}
		[Fact]
		public void Range()
		{
			F = "/tmp/pb/range.txt";
			Battle.OpenLocal(); Battle.Start();
			Battle.Send(10, 0,2, 1,1); Game.Frames(90); Squads();
			Battle.Send(10, 1,1, 1,0); for (int k=0;k<8;k++){ Game.Frames(20); W("f " + k); Squads(); }
			End();
		}
		[Fact]
		public void Mine()
		{
			F = "/tmp/pb/mine.txt";
			Battle.OpenLocal(); Battle.Start();
			W("mine " + Game.Click("Item_Landmine"));
			Game.MouseMove(new Vector3(2.5f,2.5f)); Game.MouseDown(new Vector3(2.5f,2.5f)); Game.MouseUp(new Vector3(2.5f,2.5f));
			foreach (CYEItem it in CYEWorldController.Get().AllItems) W("item " + it.name + " " + it.transform.position + " owner " + it.OwnerPlayer);
			W(Game.Screen());
			Battle.Send(10, 5,2, 4,2, 3,2, 2,2); for (int k=0;k<10;k++){ Game.Frames(20); W("f " + k); Squads(); }
			foreach (CYEItem it in CYEWorldController.Get().AllItems) W("item " + it.name + " " + it.transform.position + " owner " + it.OwnerPlayer);
			End();
		}
	}
}
