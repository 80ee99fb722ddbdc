// Stand-in for UnityEngine.SystemLanguage: the operating system's language.
namespace UnityEngine
{
	public enum SystemLanguage
	{
		English = 10,
		French = 14,
		German = 15,
		Polish = 28,
		Russian = 30,
		Unknown = 42
	}
}
