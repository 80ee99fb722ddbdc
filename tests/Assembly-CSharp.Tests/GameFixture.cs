// Starts the game through the host for each test, each with its own save folder; the engine is one per process,
// so the tests run one after another.
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Each test boots in its constructor and resets the engine in Dispose. Subclasses that
	/// re-implement IDisposable must still call Dispose.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataDir;

		protected GameTest()
		{
			// A new GUID folder per test keeps one test's save from reaching the next.
			DataDir = Path.Combine(Path.GetTempPath(), "cye-tests", Guid.NewGuid().ToString("N"));
			EngineLoop.LogEnabled = false;
			Game.Boot(DataDir);
		}

		// Closes the game as its window closing does and starts it again on the same save (optionally in another system
		// language, or with a gamepad and no mouse); Boot resets the static flags a new process starts with.
		protected void Restart(SystemLanguage language = SystemLanguage.English, bool gamepad = false)
		{
			Game.Boot(DataDir, language, gamepad);
		}

		protected static void NoScriptExceptions()
		{
			Assert.Empty(EngineLoop.Exceptions);
		}

		public void Dispose()
		{
			EngineLoop.Reset();
			// Only an IOException while deleting is ignored, and it leaves the folder behind. Any
			// other exception fails the test.
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}
}
