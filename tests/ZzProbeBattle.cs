using Host;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Xunit;
namespace Tests
{
	public class ZzSpy : MonoBehaviour
	{
		void LateUpdate()
		{
			var t = CYEWorldController.Get().GetTileAt(new Vector3(1.5f, 2.5f));
			string q = ""; foreach (var sq in t.SquadsList) q += sq.name + " " + sq.Player + " people " + sq.People.Count + " inactive " + sq.InactivePeople.Count + "; ";
			System.IO.File.AppendAllText("/tmp/pb/items.txt", "spy tile squads: " + q + "\n");
			foreach (var d in Object.FindObjectsOfType<CYEDummyItemController>()) System.IO.File.AppendAllText("/tmp/pb/items.txt", "spy dummy parent " + (d.transform.parent ? d.transform.parent.name + " " + d.transform.parent.tag : "-") + "\n");
		}
	}
	public class ZzProbeBattle : GameTest
	{
		static string F = "/tmp/pb/p.txt";
		static void W(string s) { System.IO.File.AppendAllText(F, s + "\n"); }
		static void Squads()
		{
			foreach (CYESquadController s in CYEWorldController.Get().AllSquads)
				W("  squad " + s.name + " " + s.SquadType + " " + s.Player + " at " + s.transform.position + " people " + s.People.Count + " hp " + (s.PeopleHPSumValue + s.InactivePeopleHPSumValue));
			string t = "";
			for (int j = 3; j >= 0; j--) { for (int i = 0; i < 6; i++) { string o = Battle.Owner(i,j).ToString(); t += o.Substring(0,1) + o.Substring(o.Length-1) + " "; } t += "\n"; }
			W(t);
			foreach (CYEItem it in CYEWorldController.Get().AllItems) W("  item " + it.name + " " + it.transform.position + " owner " + it.OwnerPlayer);
			W("bar1: " + Bar("ItemsBarPlayer1"));
		}
		static string Bar(string bar) { string s = ""; GameObject b = Game.Find(bar); if (!b) return "-"; foreach (Button x in b.GetComponentsInChildren<Button>()) s += x.name + "=" + x.GetComponentInChildren<Text>().text + " "; return s; }
		static void End() { foreach (var e in EngineLoop.Exceptions) W("EXC " + e); }
		static void Place(string item, float x, float y) { W("click " + item + " " + Game.Click(item)); var p = new Vector3(x,y); Game.MouseMove(p); Game.MouseDown(p); new GameObject("spy").AddComponent<ZzSpy>(); Game.MouseUp(p); Game.Frames(2); }
		[Fact]
		public void Items()
		{
			F = "/tmp/pb/items.txt";
			Battle.OpenStory();
			Game.Click("Item_Landmine"); Game.Click("dummy");
			Battle.Start();
			var sw = new System.IO.StringWriter(); var o = System.Console.Out; var e = System.Console.Error; System.Console.SetOut(sw); System.Console.SetError(sw); EngineLoop.LogEnabled = true;
			Game.Click("Item_Dummy"); var p = new Vector3(1.5f, 2.5f); Game.MouseMove(p); Game.MouseDown(p); new GameObject("spy").AddComponent<ZzSpy>();
			for (int k = 0; k < 4; k++) {
				W("f" + k);
				foreach (var d in Object.FindObjectsOfType<CYEDummyItemController>()) W(" dummy " + d.name + " " + d.transform.position + " parent " + (d.transform.parent ? d.transform.parent.name + " tag " + d.transform.parent.tag : "-") + " squad " + (d.GetMySquad() ? d.GetMySquad().name + " " + d.GetMySquad().Player + " " + d.GetMySquad().People.Count : "none"));
				foreach (var d in Object.FindObjectsOfType<CYESquadController>()) if (d.SquadType == "Dummy") W(" dsquad " + d.name + " " + d.transform.position + " " + d.Player + " " + d.People.Count + " tag " + d.tag);
				Game.Frames(1);
			}
			EngineLoop.LogEnabled = false; System.Console.SetOut(o); System.Console.SetError(e); W("LOG\n" + sw.ToString());
			End();
		}
		[Fact]
		public void Portal()
		{
			F = "/tmp/pb/portal.txt";
			Battle.OpenLocal(); Battle.Start();
			Place("Item_Portal", 1.5f, 3.5f); Place("Item_Portal", 4.5f, 3.5f); Squads();
			Game.Frames(30);
			Battle.Send(0, 0,3, 1,3);
			for (int k = 0; k < 4; k++) { Game.Frames(30); W("f" + k); Squads(); }
			Place("Item_Smokescreen", 1.5f, 2.5f); Squads();
			Battle.Drag(0,2, 1,2); W(Game.Screen());
			Game.Frames(300); Squads();
			Battle.Drag(0,2, 1,2); W("after " + (Game.Find("SendCount_1") != null));
			End();
		}
	}
}
