// Registers the campaign story map scenes (filled in by the story map scenes' author).
namespace Host
{
	public static class StoryMapScenes
	{
		public static void Register()
		{
		}
	}
}
