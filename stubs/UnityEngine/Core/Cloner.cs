// Stand-in for Unity's Instantiate: deep copy of a GameObject tree; references into the original tree point into the copy.
//
// Fields of game scripts are copied as Unity serialises them (public and not [NonSerialized], or [SerializeField];
// not readonly; arrays, List<T> and [Serializable] classes/structs deep-copied; other fields keep the new instance's
// defaults). Fields declared in the engine stand-ins (UnityEngine, Plugins) are all copied: Object references remapped,
// arrays/lists and engine or [Serializable] class instances copied, other instances shared. Delegates are never copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		sealed class FieldPlan
		{
			public FieldInfo Field;
			public bool Engine;
		}

		static readonly Dictionary<Type, FieldPlan[]> s_Plans = new Dictionary<Type, FieldPlan[]>();
		static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();
		static readonly object Skip = new object();

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Component srcComponent = original as Component;
			GameObject srcRoot = srcComponent != null ? srcComponent.gameObject : original as GameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (srcRoot == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, original.GetType(), map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			EngineLoop.BeginDefer();
			try
			{
				List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
				GameObject root = CloneTree(srcRoot.transform, null, map, pairs);
				root.m_Name = srcRoot.name + "(Clone)";
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
				}
				Transform t = root.m_Transform;
				Transform src = srcRoot.m_Transform;
				// no parent or world space: the original's world pose; under a parent otherwise: its local pose
				if (parent == null || worldPositionStays)
				{
					t.m_LocalPosition = src.position;
					t.m_LocalRotation = src.rotation;
				}
				if (parent != null)
				{
					t.SetParent(parent, worldPositionStays);
				}
				if (hasPose)
				{
					t.position = position;
					t.rotation = rotation;
				}
				return srcComponent != null ? (Object)map[srcComponent] : root;
			}
			finally
			{
				EngineLoop.EndDefer();
			}
		}

		static GameObject CloneTree(Transform src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject srcGo = src.m_GameObject;
			GameObject go = new GameObject(srcGo.m_Name, src.GetType());
			go.tag = srcGo.tag;
			go.layer = srcGo.layer;
			go.hideFlags = srcGo.hideFlags;
			go.m_ActiveSelf = srcGo.m_ActiveSelf;
			map[srcGo] = go;
			Transform t = go.m_Transform;
			map[src] = t;
			pairs.Add(new KeyValuePair<Component, Component>(src, t));
			t.m_LocalPosition = src.m_LocalPosition;
			t.m_LocalRotation = src.m_LocalRotation;
			t.m_LocalScale = src.m_LocalScale;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			foreach (Component c in srcGo.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component copy = EngineLoop.CreateComponentInstance(c.GetType());
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)copy).m_Enabled = b.m_Enabled;
				}
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.m_Children)
			{
				CloneTree(child, t, map, pairs);
			}
			return go;
		}

		// ---- field copy ----

		static bool IsEngineAssembly(Assembly a)
		{
			return a == typeof(Object).Assembly || a.GetName().Name == "Plugins";
		}

		static bool IsFrameworkAssembly(Assembly a)
		{
			string n = a.GetName().Name;
			return a == typeof(object).Assembly || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard";
		}

		// The core classes keep their own state (hierarchy, enabled, lifecycle); Instantiate sets it itself.
		static bool IsCoreBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
		}

		static FieldPlan[] GetPlan(Type type)
		{
			FieldPlan[] plan;
			if (s_Plans.TryGetValue(type, out plan))
			{
				return plan;
			}
			List<FieldPlan> list = new List<FieldPlan>();
			for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
			{
				bool engine = IsEngineAssembly(t.Assembly);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						continue;
					}
					if (!engine)
					{
						if (f.IsInitOnly || f.IsNotSerialized)
						{
							continue;
						}
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						{
							continue;
						}
						Type ft = f.FieldType;
						if (ft.IsInterface || ft == typeof(object) || (ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft)))
						{
							continue;
						}
					}
					FieldPlan p = new FieldPlan();
					p.Field = f;
					p.Engine = engine;
					list.Add(p);
				}
			}
			plan = list.ToArray();
			s_Plans[type] = plan;
			return plan;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			foreach (FieldPlan p in GetPlan(type))
			{
				object v = CopyValue(p.Field.GetValue(src), p.Engine, map);
				if (v != Skip)
				{
					p.Field.SetValue(dst, v);
				}
			}
		}

		// Types whose values hold no references to remap: copied as they are.
		static bool IsPlain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
			{
				return true;
			}
			if (!t.IsValueType)
			{
				return false;
			}
			bool plain;
			if (s_Plain.TryGetValue(t, out plain))
			{
				return plain;
			}
			s_Plain[t] = true;
			plain = true;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!IsPlain(f.FieldType))
				{
					plain = false;
					break;
				}
			}
			s_Plain[t] = plain;
			return plain;
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		static object CopyValue(object v, bool engine, Dictionary<object, object> map)
		{
			// A null field stays null in the copy. Unity's serializer instead gives a null
			// game-script field of a [Serializable] class type a new default instance.
			if (v == null)
			{
				return null;
			}
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type vt = v.GetType();
			if (IsPlain(vt))
			{
				return v;
			}
			if (v is Delegate)
			{
				return Skip;
			}
			// Structs are copied whether or not they are [Serializable]: whole when plain,
			// otherwise field by field. For game-script fields, Unity copies only [Serializable]
			// structs and its own built-in types, and leaves other struct fields at their default.
			if (vt.IsValueType)
			{
				object box = Activator.CreateInstance(vt);
				CopyFields(v, box, vt, map);
				return box;
			}
			object existing;
			if (map.TryGetValue(v, out existing))
			{
				return existing;
			}
			if (vt.IsArray)
			{
				Type et = vt.GetElementType();
				if (vt.GetArrayRank() != 1 || (!engine && (et.IsArray || IsList(et))))
				{
					return engine ? v : Skip;
				}
				Array srcArray = (Array)v;
				if (IsPlain(et))
				{
					return srcArray.Clone();
				}
				Array dstArray = Array.CreateInstance(et, srcArray.Length);
				for (int i = 0; i < srcArray.Length; i++)
				{
					object e = CopyValue(srcArray.GetValue(i), engine, map);
					if (e != Skip)
					{
						dstArray.SetValue(e, i);
					}
				}
				return dstArray;
			}
			if (IsList(vt))
			{
				Type et = vt.GetGenericArguments()[0];
				if (!engine && (et.IsArray || IsList(et)))
				{
					return Skip;
				}
				IList srcList = (IList)v;
				IList dstList = (IList)Activator.CreateInstance(vt);
				foreach (object item in srcList)
				{
					object e = CopyValue(item, engine, map);
					if (e != Skip)
					{
						dstList.Add(e);
					}
				}
				return dstList;
			}
			bool custom = !IsFrameworkAssembly(vt.Assembly) && (IsEngineAssembly(vt.Assembly) || (vt.IsSerializable && !vt.IsGenericType));
			if (!custom || vt.IsAbstract)
			{
				return engine ? v : Skip;
			}
			// The copy takes the value's runtime type. Unity's serializer uses the field's
			// declared type, so a subclass instance held in a game-script field comes back there
			// as the base class.
			object copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(vt, true)
				: RuntimeHelpers.GetUninitializedObject(vt);
			// Recording the copy before its fields keeps shared instances shared and ends cycles.
			// Unity's serializer writes such instances inline, so each field gets its own copy,
			// and nesting stops at a fixed depth.
			map[v] = copy;
			CopyFields(v, copy, vt, map);
			return copy;
		}
	}
}
