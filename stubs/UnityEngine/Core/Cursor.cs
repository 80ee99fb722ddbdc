// Stand-in for UnityEngine.Cursor and CursorMode: the mouse cursor's visibility and image (kept, not drawn).
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;

		/// <summary>
		/// This stub ignores every argument and keeps no image, while Unity changes the cursor.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
