// Stand-in for UnityEngine.Resources: assets the host registered by path (prefabs are built with EngineLoop.BuildPrefab).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		internal static void Reset()
		{
			s_Assets.Clear();
		}

		// Host hook: what Resources.Load(path) returns.
		public static void Register(string path, Object asset)
		{
			s_Assets[path] = asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object found;
			if (!s_Assets.TryGetValue(path, out found) || found == null)
			{
				return null;
			}
			if (systemTypeInstance.IsInstanceOfType(found))
			{
				return found;
			}
			GameObject go = found as GameObject;
			return go != null ? go.GetComponent(systemTypeInstance) : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// A built-in asset the host did not register is a blank placeholder of the asked type.
		public static Object GetBuiltinResource(Type type, string path)
		{
			Object found = Load(path, type);
			if (found == null)
			{
				found = (Object)Activator.CreateInstance(type, true);
				found.name = path;
				s_Assets[path] = found;
			}
			return found;
		}

		// Every object of the type, inactive ones and prefabs included.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.AllObjectsAndAssets())
			{
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			foreach (Object o in s_Assets.Values)
			{
				if (o != null && !(o is GameObject) && type.IsInstanceOfType(o) && !found.Contains(o))
				{
					found.Add(o);
				}
			}
			return (Object[])EngineLoop.ToTypedArray(found, type);
		}
	}
}
