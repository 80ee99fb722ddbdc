// Stand-in for UnityEngine.Debug: writes log lines to the console; drawing calls do nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			// Always false here. Unity returns true in the Editor and in development builds.
			get { return false; }
		}

		static void Write(string kind, object message)
		{
			if (!EngineLoop.LogEnabled)
			{
				return;
			}
			string text = message != null ? message.ToString() : "Null";
			if (kind == null)
			{
				Console.Out.WriteLine(text);
			}
			else
			{
				Console.Error.WriteLine(kind + ": " + text);
			}
		}

		public static void Log(object message)
		{
			Write(null, message);
		}

		public static void Log(object message, Object context)
		{
			Write(null, message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(null, string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write("Warning", message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write("Warning", message);
		}

		public static void LogError(object message)
		{
			Write("Error", message);
		}

		public static void LogError(object message, Object context)
		{
			Write("Error", message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception", exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}
	}
}
