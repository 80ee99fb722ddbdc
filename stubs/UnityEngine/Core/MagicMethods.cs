// Stand-in for Unity's script method lookup: finds Awake/Update/... and SendMessage targets by name, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class MagicMethods
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, MagicMethods> s_Cache = new Dictionary<Type, MagicMethods>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_ByName = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		public MethodInfo Awake;
		public MethodInfo OnEnable;
		public MethodInfo Start;
		public MethodInfo Update;
		public MethodInfo LateUpdate;
		public MethodInfo FixedUpdate;
		public MethodInfo OnGUI;
		public MethodInfo OnDisable;
		public MethodInfo OnDestroy;
		public MethodInfo OnApplicationQuit;
		public MethodInfo OnApplicationPause;
		public MethodInfo OnApplicationFocus;

		public static MagicMethods Get(Type type)
		{
			MagicMethods mm;
			if (s_Cache.TryGetValue(type, out mm))
			{
				return mm;
			}
			mm = new MagicMethods();
			mm.Awake = Find(type, "Awake", 0);
			mm.OnEnable = Find(type, "OnEnable", 0);
			mm.Start = Find(type, "Start", 0);
			mm.Update = Find(type, "Update", 0);
			mm.LateUpdate = Find(type, "LateUpdate", 0);
			mm.FixedUpdate = Find(type, "FixedUpdate", 0);
			mm.OnGUI = Find(type, "OnGUI", 0);
			mm.OnDisable = Find(type, "OnDisable", 0);
			mm.OnDestroy = Find(type, "OnDestroy", 0);
			mm.OnApplicationQuit = Find(type, "OnApplicationQuit", 0);
			mm.OnApplicationPause = Find(type, "OnApplicationPause", 1);
			mm.OnApplicationFocus = Find(type, "OnApplicationFocus", 1);
			s_Cache[type] = mm;
			return mm;
		}

		// The most derived method with that name and parameter count, public or not, below MonoBehaviour.
		static MethodInfo Find(Type type, string name, int paramCount)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
					{
						return m;
					}
				}
			}
			return null;
		}

		static MethodInfo[] MethodsNamed(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_ByName.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				s_ByName[type] = byName;
			}
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found))
			{
				return found;
			}
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						list.Add(m);
					}
				}
			}
			found = list.ToArray();
			byName[name] = found;
			return found;
		}

		// SendMessage / Invoke target: a one-parameter method taking the value when one is given, else a method without parameters.
		public static MethodInfo FindMessageTarget(Type type, string name, object value, bool hasValue)
		{
			MethodInfo[] methods = MethodsNamed(type, name);
			if (hasValue)
			{
				foreach (MethodInfo m in methods)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && Accepts(ps[0].ParameterType, value))
					{
						return m;
					}
				}
			}
			foreach (MethodInfo m in methods)
			{
				if (m.GetParameters().Length == 0)
				{
					return m;
				}
			}
			// Without a value, a method with one parameter is still returned as a last resort;
			// Unity's SendMessage does not call such a method but reports that it needs a
			// parameter.
			if (!hasValue)
			{
				foreach (MethodInfo m in methods)
				{
					return m;
				}
			}
			return null;
		}

		static bool Accepts(Type paramType, object value)
		{
			if (value == null)
			{
				return !paramType.IsValueType || Nullable.GetUnderlyingType(paramType) != null;
			}
			return paramType.IsInstanceOfType(value);
		}
	}
}
