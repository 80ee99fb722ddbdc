// Writes what the screen shows as text: the scene, the active UI under each root canvas, the visible texts, and on a battle map the tiles and squads.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class ScreenText
	{
		public static int PanelDepth = 3;

		public static string Describe()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("scene: " + SceneManager.GetActiveScene().name);
			foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
			{
				if (!canvas.gameObject.activeInHierarchy || IsNested(canvas))
					continue;
				sb.AppendLine("canvas " + canvas.name + ":");
				AppendTree(sb, canvas.transform, 1);
			}
			List<string> buttons = new List<string>();
			foreach (Button b in Object.FindObjectsOfType<Button>())
			{
				if (b.gameObject.activeInHierarchy && b.enabled)
					buttons.Add(b.interactable ? b.name : b.name + "(off)");
			}
			buttons.Sort();
			sb.AppendLine("buttons: " + string.Join(", ", buttons.ToArray()));
			foreach (Text t in Object.FindObjectsOfType<Text>())
			{
				if (t.gameObject.activeInHierarchy && t.enabled && !string.IsNullOrEmpty(t.text))
					sb.AppendLine("text " + t.name + ": " + t.text.Replace("\n", " | "));
			}
			AppendBattle(sb);
			return sb.ToString();
		}

		static bool IsNested(Canvas canvas)
		{
			Transform p = canvas.transform.parent;
			return p != null && p.GetComponentInParent<Canvas>() != null;
		}

		static void AppendTree(StringBuilder sb, Transform parent, int depth)
		{
			if (depth > PanelDepth)
				return;
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (!child.gameObject.activeSelf)
					continue;
				sb.Append(' ', depth * 2).AppendLine(child.name);
				AppendTree(sb, child, depth + 1);
			}
		}

		static void AppendBattle(StringBuilder sb)
		{
			CYEWorldController world = CYEWorldController.Get();
			if (world == null)
				return;
			if (world.AllTiles != null)
			{
				foreach (CYETileController tile in world.AllTiles)
				{
					if (tile)
						sb.AppendLine("tile " + (int)tile.TileIndex.x + "," + (int)tile.TileIndex.y + ": " + tile.Player);
				}
			}
			foreach (CYESquadController squad in world.AllSquads)
			{
				if (!squad)
					continue;
				CYETileController tile = world.GetTileAt(squad.transform.position);
				string at = tile ? (int)tile.TileIndex.x + "," + (int)tile.TileIndex.y : "-";
				sb.AppendLine("squad " + squad.name + ": " + squad.Player + " at " + at + " people " + squad.People.Count);
			}
		}
	}
}
