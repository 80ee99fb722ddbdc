// Does what Unity's serialization does to a component saved in a scene or prefab: serialized fields (public or
// [SerializeField], not static, readonly or [NonSerialized]) are never null when the object loads: strings are empty,
// arrays and lists are empty, fields of [Serializable] classes hold an instance (nested ones too, up to 7 levels).
// Applied to the battle scenes' objects and prefabs after they are built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class UnityDefaults
	{
		public static void Apply(GameObject root)
		{
			foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (b)
				{
					Fill(b, 0);
				}
			}
		}

		static void Fill(object target, int depth)
		{
			if (target == null || depth > 7)
			{
				return;
			}
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f))
					{
						continue;
					}
					object value = f.GetValue(target);
					Type ft = f.FieldType;
					if (value == null)
					{
						value = MakeDefault(ft);
						if (value != null)
						{
							f.SetValue(target, value);
						}
					}
					if (value != null && IsSerializableClass(ft))
					{
						Fill(value, depth + 1);
					}
					else if (value != null && ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.IsDefined(typeof(SerializableAttribute), false) &&
						ft.Namespace == null)
					{
						Fill(value, depth + 1); // the boxed copy
						f.SetValue(target, value);
					}
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static object MakeDefault(Type ft)
		{
			if (ft == typeof(string))
			{
				return string.Empty;
			}
			if (ft.IsArray && ft.GetArrayRank() == 1 && IsSerializableElement(ft.GetElementType()))
			{
				return Array.CreateInstance(ft.GetElementType(), 0);
			}
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableElement(ft.GetGenericArguments()[0]))
			{
				return Activator.CreateInstance(ft);
			}
			if (ft == typeof(AnimationCurve))
			{
				return new AnimationCurve();
			}
			if (IsSerializableClass(ft))
			{
				return Activator.CreateInstance(ft, true);
			}
			return null;
		}

		static bool IsSerializableElement(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t) ||
				(t.IsValueType && !t.IsGenericType) || IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(t) && t != typeof(string) &&
				!t.IsArray && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t) &&
				t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}
	}
}
