// Writes what the screen shows as text: the scene, the active UI under each root canvas (buttons and texts marked),
// the clickable buttons, the sounds playing, the selected UI object, and on a battle map the tiles (with the story map's
// fog over one), squads (with a fight, boost or talk cloud), a tutorial's finger and the player a story map village's banner shows.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class ScreenText
	{
		public static int PanelDepth = 8;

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
				if (b.gameObject.activeInHierarchy && b.enabled && Game.Clickable(b) && !HiddenByAnimation(b.transform) && !buttons.Contains(b.name))
					buttons.Add(b.name);
			}
			buttons.Sort();
			sb.AppendLine("buttons: " + string.Join(", ", buttons.ToArray()));
			List<string> sounds = new List<string>();
			foreach (CYESoundObject sound in Object.FindObjectsOfType<CYESoundObject>())
				sounds.Add(sound.name);
			if (sounds.Count > 0)
				sb.AppendLine("sounds: " + string.Join(", ", sounds.ToArray()));
			EventSystem es = EventSystem.current;
			if (es != null && es.currentSelectedGameObject != null)
				sb.AppendLine("selected: " + es.currentSelectedGameObject.name);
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
				if (!child.gameObject.activeSelf || IsLabel(child) || HiddenByAnimation(child))
					continue;
				sb.Append(' ', depth * 2).AppendLine(Describe(child));
				AppendTree(sb, child, depth + 1);
			}
		}

		// A panel hidden by its activation animation (CYEActivationAnimation) stays in the hierarchy but is not seen.
		static bool HiddenByAnimation(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				CYEActivationAnimation anim = t.GetComponent<CYEActivationAnimation>();
				if (anim != null && anim.LastState == CYEActivationAnimation.ACTIVE_STATE.ON_DEACTIVE)
					return true;
			}
			return false;
		}

		// A button's own label text is shown on the button's line.
		static bool IsLabel(Transform t)
		{
			return t.childCount == 0 && t.GetComponent<Text>() != null && t.parent != null && t.parent.GetComponent<Button>() != null
				&& t.parent.GetComponentInChildren<Text>() == t.GetComponent<Text>();
		}

		static string Describe(Transform t)
		{
			string line = t.name;
			Button b = t.GetComponent<Button>();
			if (b != null && b.enabled)
				line += Game.Clickable(b) ? " [button]" : " [button, off]";
			InputField field = t.GetComponent<InputField>();
			if (field != null)
				line += " [input \"" + field.text + "\"]";
			Text text = t.GetComponent<Text>();
			if (b != null)
				text = t.GetComponentInChildren<Text>();
			if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
				line += " \"" + text.text.Replace("\n", " | ") + "\"";
			return line;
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
					if (!tile)
						continue;
					Vector3 p = tile.transform.position;
					string building = tile.BuildingOnTile ? " building " + tile.BuildingOnTile.name : "";
					string fog = tile.FadeOutTile ? " fog " + tile.FadeOutTile.GetOpacity().ToString("0.##", CultureInfo.InvariantCulture) : "";
					sb.AppendLine("tile " + (int)tile.TileIndex.x + "," + (int)tile.TileIndex.y + " at (" + p.x.ToString("0.##", CultureInfo.InvariantCulture)
						+ " " + p.y.ToString("0.##", CultureInfo.InvariantCulture) + "): " + tile.Player + building + fog);
				}
			}
			foreach (CYESquadController squad in world.AllSquads)
			{
				if (!squad)
					continue;
				CYETileController tile = world.GetTileAt(squad.transform.position);
				string at = tile ? (int)tile.TileIndex.x + "," + (int)tile.TileIndex.y : "-";
				sb.AppendLine("squad " + squad.name + ": " + squad.Player + " at " + at + " people " + squad.People.Count + Looks(squad));
			}
			// a tutorial's finger: the tiles of the path it draws, and how many of them its line covers so far
			foreach (CYEFingerDrawPath finger in Object.FindObjectsOfType<CYEFingerDrawPath>())
			{
				List<string> tiles = new List<string>();
				foreach (CYETileController tile in finger.TilesList)
					tiles.Add((int)tile.TileIndex.x + "," + (int)tile.TileIndex.y);
				CYELineDrawer line = finger.GetComponentInChildren<CYELineDrawer>();
				Vector3 p = finger.transform.position;
				sb.AppendLine("finger at " + p.x.ToString("0.##", CultureInfo.InvariantCulture) + " " + p.y.ToString("0.##", CultureInfo.InvariantCulture) + " draws "
					+ string.Join(" > ", tiles.ToArray()) + ", its line over " + (line ? line.transform.childCount : 0) + " tiles so far");
			}
			// a story map village's banner: the player its animator is set to show
			foreach (CYEStoryMapVillage village in Object.FindObjectsOfType<CYEStoryMapVillage>())
			{
				CYEAnimationSwapper banner = village.GetComponentInChildren<CYEAnimationSwapper>();
				if (banner && banner.gameObject.activeInHierarchy)
					sb.AppendLine("village " + village.name + ": banner " + (CYE_PLAYER)banner.GetComponent<Animator>().GetInteger("Player"));
			}
		}

		// What is seen on a squad besides its people: a fight, a booster's boost on its attack, a talk cloud over it.
		static string Looks(CYESquadController squad)
		{
			string looks = squad.IsDuringCombat ? " fighting" : "";
			if (squad.AttackBoostMultByNeighbors > 1f)
				looks += " boosted x" + squad.AttackBoostMultByNeighbors.ToString("0.##", CultureInfo.InvariantCulture);
			if (squad.TalkCloud)
				looks += " talk cloud " + squad.TalkCloud.CurrentType;
			return looks;
		}
	}
}
