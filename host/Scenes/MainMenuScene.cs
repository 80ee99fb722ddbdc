// The main menu scene, built in code.
using UnityEngine;

namespace Host
{
	public static class MainMenuScene
	{
		public const string Name = "NewMainMenu";

		public static void Register()
		{
			EngineLoop.RegisterScene(Name, Build);
		}

		static void Build()
		{
		}
	}
}
