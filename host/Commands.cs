// Parses one input line of the host (see Help) and runs it through Game; lines starting with # are comments.
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
	public static class Commands
	{
		public const string Help = "commands: click NAME | press X Y | drag X Y | release X Y | key KEYCODE | button A|B|X|Y|LB|RB | stick X Y [FRAMES] | focus off|on | frames N | show | scene | restart [pad|touch] [LANGUAGE] | quit | " + Opponent.Help;

		public static bool QuitRequested { get; set; }

		// Runs one line; returns the text to print (may be empty).
		public static string Execute(string line)
		{
			// A null line counts as empty, and blank lines and lines starting with # return ""
			// without reaching the game.
			string trimmed = (line ?? "").Trim();
			if (trimmed.Length == 0 || trimmed.StartsWith("#"))
				return "";
			int space = trimmed.IndexOf(' ');
			// The command is the first word, lowercased, and the argument is the trimmed rest;
			// "Stick 0.5 -1 10" gives cmd "stick" and arg "0.5 -1 10".
			string cmd = (space < 0 ? trimmed : trimmed.Substring(0, space)).ToLowerInvariant();
			string arg = space < 0 ? "" : trimmed.Substring(space + 1).Trim();
			// The exception count is taken before the run so that only exceptions thrown while
			// this command ran are appended to its result.
			int errors = EngineLoop.Exceptions.Count;
			string result = Run(cmd, arg);
			for (int i = errors; i < EngineLoop.Exceptions.Count; i++)
				result += (result.Length > 0 ? "\n" : "") + "script exception: " + EngineLoop.Exceptions[i].GetType().Name + ": " + EngineLoop.Exceptions[i].Message;
			return result;
		}

		static string Run(string cmd, string arg)
		{
			switch (cmd)
			{
				case "click":
					return Game.Click(arg) ? "clicked " + arg : "no active, interactable button " + arg;
				case "press":
					Game.MouseDown(ParseVector(arg));
					return "";
				case "drag":
					Game.MouseMove(ParseVector(arg));
					return "";
				case "release":
					Game.MouseUp(ParseVector(arg));
					return "";
				case "key":
					KeyCode key;
					if (!Enum.TryParse(arg, true, out key))
						return "no key " + arg;
					Game.Key(key);
					return "";
				case "button":
					Game.PadButton(arg.ToUpperInvariant());
					return "";
				case "stick":
					// The argument is split the same way as in ParseVector, so the optional third
					// value is the number of frames to hold; it defaults to 1. A bad number throws
					// FormatException, which Program reports as bad input.
					string[] p = arg.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
					Vector3 v = ParseVector(arg);
					Game.Stick(v.x, v.y, p.Length > 2 ? int.Parse(p[2]) : 1);
					return "";
				case "restart":
					return Restart(arg);
				case "opponent":
					return Opponent.Run(arg);
				case "focus":
					if (arg != "off" && arg != "on")
						return "focus off|on";
					Game.Focus(arg == "on");
					return "";
				case "frames":
					int n;
					// A non-numeric or negative count is refused with the usage text, and no
					// frames run.
					if (!int.TryParse(arg, out n) || n < 0)
						return "frames N";
					Game.Frames(n);
					return "";
				case "show":
					return Game.Screen().TrimEnd();
				case "scene":
					return Game.SceneName();
				case "quit":
					// The flag is set before the window closes so that Program's read loop stops
					// after this line.
					QuitRequested = true;
					EngineLoop.CloseWindow();
					return "bye";
				default:
					// An unknown command prints the help text.
					return Help;
			}
		}

		// Closes the game and starts it again on the same save, optionally with a gamepad or a touch screen and in another system language.
		static string Restart(string arg)
		{
			bool pad = false, touch = false;
			SystemLanguage language = SystemLanguage.English;
			// Each word that is not pad or touch must name a SystemLanguage, case-insensitively. A
			// later language word replaces an earlier one, and the language stays English when
			// none is given.
			foreach (string word in arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (word.ToLowerInvariant() == "pad")
					pad = true;
				else if (word.ToLowerInvariant() == "touch")
					touch = true;
				else if (!Enum.TryParse(word, true, out language))
					return "no language " + word;
			}
			// Game.DataDir keeps the save folder, so the new boot reads the same save.
			Game.Boot(Game.DataDir, language, pad, touch);
			return "restarted: " + Game.SceneName() + (pad ? " (gamepad)" : "") + (touch ? " (touch)" : "") + " " + language;
		}

		static Vector3 ParseVector(string arg)
		{
			// Commas also separate values, so "1,5" means x 1 and y 5. A missing value becomes 0,
			// and the invariant culture reads "1.5" with a decimal point.
			string[] parts = arg.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			float x = parts.Length > 0 ? float.Parse(parts[0], CultureInfo.InvariantCulture) : 0f;
			float y = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 0f;
			return new Vector3(x, y, 0f);
		}
	}
}
