// Registers the battle scenes (filled in by the battle scenes' author).
namespace Host
{
	public static class BattleScenes
	{
		public static void Register()
		{
		}
	}
}
