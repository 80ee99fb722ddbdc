using Host;
using Xunit;

namespace Tests
{
	public class MainMenuTests : GameTest
	{
		[Fact]
		public void StartShowsTheMainMenu()
		{
			Assert.Equal(CYEMainConfig.Get().MainMenuSceneName, Game.SceneName());
			Assert.NotNull(CYEMainMenuUI.Get());
			Assert.NotNull(CYEGameStateController.Get().GameState);
			NoScriptExceptions();
		}
	}
}
