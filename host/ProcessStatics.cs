// A restart is a new process: the static flags that the game's OnApplicationQuit / OnDestroy set go back to their
// declared values (every WasQuit false, every CanFindInstance true), so a closed game does not carry into the next boot.
using System;
using System.Reflection;

namespace Host
{
	public static class ProcessStatics
	{
		public static void Reset()
		{
			foreach (Type type in typeof(CYEMainMenuUI).Assembly.GetTypes())
			{
				Set(type, "WasQuit", false);
				Set(type, "CanFindInstance", true);
			}
		}

		static void Set(Type type, string name, bool value)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null && field.FieldType == typeof(bool) && !field.IsLiteral && !field.IsInitOnly)
				field.SetValue(null, value);
		}
	}
}
