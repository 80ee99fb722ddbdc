// The host program: boots the game to the main menu, then runs the commands read from stdin, one a line,
// until quit, the game's own exit, or the end of input; each way the game's window closes as with quit.
// Arguments: [data folder for the save (default: a new temp folder)] [--log: show the game's Debug.Log lines]
using System;
using System.IO;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataDir = null;
			EngineLoop.LogEnabled = false;
			foreach (string arg in args)
			{
				if (arg == "--log")
					EngineLoop.LogEnabled = true;
				else
					dataDir = arg;
			}
			if (dataDir == null)
				dataDir = Path.Combine(Path.GetTempPath(), "cye-host-" + Guid.NewGuid().ToString("N"));

			PhotonNetwork.RPCSentToRemote += rpc => Console.WriteLine(Opponent.Describe(rpc));
			Game.Boot(dataDir);
			foreach (Exception e in EngineLoop.Exceptions)
				Console.WriteLine("script exception: " + e.GetType().Name + ": " + e.Message);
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
				if (EngineLoop.QuitRequested)
				{
					Console.WriteLine("the game quit");
					break;
				}
			}
			if (!Commands.QuitRequested)
				Console.WriteLine(Commands.Execute("quit"));
			return 0;
		}
	}
}
