// The host program: boots the game to the main menu, then runs the commands read from stdin, one a line, until quit or end of input.
using System;
using System.IO;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "cye-host-" + Guid.NewGuid().ToString("N"));
			Game.Boot(dataDir);
			Console.WriteLine("ready: " + Game.SceneName() + " (" + Commands.Help + ")");
			string line;
			while (!Commands.QuitRequested && (line = Console.ReadLine()) != null)
			{
				string result;
				try
				{
					result = Commands.Execute(line);
				}
				catch (FormatException e)
				{
					result = "bad input: " + e.Message;
				}
				if (result.Length > 0)
					Console.WriteLine(result);
			}
			return 0;
		}
	}
}
