// Stand-in for UnityEngine.Font: a named font placeholder; has no glyphs.
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}
	}
}
