// Starts the game through the host for each test, each with its own save folder; the engine is one per process,
// so the tests run one after another.
using System;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataDir;

		protected GameTest()
		{
			DataDir = Path.Combine(Path.GetTempPath(), "cye-tests", Guid.NewGuid().ToString("N"));
			EngineLoop.LogEnabled = false;
			NewProcessStatics();
			Game.Boot(DataDir);
		}

		// Starts again on the same save (optionally in another system language, or with a gamepad and no mouse).
		protected void Restart(SystemLanguage language = SystemLanguage.English, bool gamepad = false)
		{
			NewProcessStatics();
			Game.Boot(DataDir, language, gamepad);
		}

		// A new process starts with the static flags that the game's OnApplicationQuit sets at their declared values
		// (the WasQuit flags false, the premium message findable), so a quit in one test does not carry into the next boot.
		static void NewProcessStatics()
		{
			foreach (Type type in typeof(CYEMainMenuUI).Assembly.GetTypes())
			{
				FieldInfo wasQuit = type.GetField("WasQuit", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				if (wasQuit != null && wasQuit.FieldType == typeof(bool))
					wasQuit.SetValue(null, false);
			}
			CYEPremiumSummaryMessage.CanFindInstance = true;
		}

		protected static void NoScriptExceptions()
		{
			Assert.Empty(EngineLoop.Exceptions);
		}

		public void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}
}
