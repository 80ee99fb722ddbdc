// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components, with active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_PendingInit;
		internal bool m_Destroying;
		internal bool m_DontDestroyOnLoad;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			m_Name = name;
			EngineLoop.RegisterGameObject(this);
			AttachTransform((Transform)EngineLoop.CreateComponentInstance(typeof(Transform)));
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// Used by Instantiate: a GameObject with the given kind of Transform, no components yet.
		internal GameObject(string name, Type transformType)
		{
			m_Name = name;
			EngineLoop.RegisterGameObject(this);
			AttachTransform((Transform)EngineLoop.CreateComponentInstance(transformType));
		}

		void AttachTransform(Transform t)
		{
			t.m_GameObject = this;
			m_Transform = t;
			m_Components.Add(t);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored as the tag. Unity throws when the tag is not defined in its tag
			// manager.
			set { m_Tag = value; }
		}

		/// <summary>
		/// Any int is stored here. Unity rejects layer values outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed)
				{
					return false;
				}
				Transform p = m_Transform.m_Parent;
				return p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			m_ActiveSelf = value;
			EngineLoop.RefreshTree(this);
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (m_Destroyed)
			{
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_Transform))
				{
					return m_Transform;
				}
				return ReplaceTransform(componentType);
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type need in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (need != null && GetComponent(need) == null)
					{
						AddComponent(need);
					}
				}
			}
			Component c = EngineLoop.CreateComponentInstance(componentType);
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				EngineLoop.Refresh(mb);
			}
			return c;
		}

		Transform ReplaceTransform(Type type)
		{
			Transform old = m_Transform;
			Transform nt = (Transform)EngineLoop.CreateComponentInstance(type);
			nt.m_GameObject = this;
			nt.m_LocalPosition = old.m_LocalPosition;
			nt.m_LocalRotation = old.m_LocalRotation;
			nt.m_LocalScale = old.m_LocalScale;
			nt.m_Parent = old.m_Parent;
			nt.m_Children = old.m_Children;
			if (old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = nt;
			}
			foreach (Transform child in nt.m_Children)
			{
				child.m_Parent = nt;
			}
			old.m_Children = new List<Transform>();
			old.m_Parent = null;
			old.m_Destroyed = true;
			m_Components[0] = nt;
			m_Transform = nt;
			return nt;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && EngineLoop.TypeNameMatches(c.GetType(), type))
				{
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			CollectComponents(type, found);
			return (Component[])EngineLoop.ToTypedArray(found, typeof(Component));
		}

		public T[] GetComponents<T>()
		{
			List<Component> found = new List<Component>();
			CollectComponents(typeof(T), found);
			return (T[])(object)EngineLoop.ToTypedArray(found, typeof(T));
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c is T)
				{
					results.Add((T)(object)c);
				}
			}
		}

		internal void CollectComponents(Type type, List<Component> found)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					found.Add(c);
				}
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return FindInChildren(m_Transform, type, includeInactive);
		}

		static Component FindInChildren(Transform t, Type type, bool includeInactive)
		{
			GameObject go = t.m_GameObject;
			if (!includeInactive && !go.activeInHierarchy)
			{
				return null;
			}
			Component c = go.GetComponent(type);
			if (c != null)
			{
				return c;
			}
			foreach (Transform child in t.m_Children)
			{
				c = FindInChildren(child, type, includeInactive);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(m_Transform, type, includeInactive, found);
			return (Component[])EngineLoop.ToTypedArray(found, typeof(Component));
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(m_Transform, typeof(T), includeInactive, found);
			return (T[])(object)EngineLoop.ToTypedArray(found, typeof(T));
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			CollectInChildren(m_Transform, typeof(T), includeInactive, found);
			foreach (Component c in found)
			{
				results.Add((T)(object)c);
			}
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren<T>(false, results);
		}

		static void CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> found)
		{
			GameObject go = t.m_GameObject;
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			go.CollectComponents(type, found);
			foreach (Transform child in t.m_Children.ToArray())
			{
				CollectInChildren(child, type, includeInactive, found);
			}
		}

		public Component GetComponentInParent(Type type)
		{
			return GetComponentInParent(type, false);
		}

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy)
				{
					continue;
				}
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T), false);
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInParent(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInParent(type, includeInactive, found);
			return (Component[])EngineLoop.ToTypedArray(found, typeof(Component));
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInParent(typeof(T), includeInactive, found);
			return (T[])(object)EngineLoop.ToTypedArray(found, typeof(T));
		}

		void CollectInParent(Type type, bool includeInactive, List<Component> found)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.activeInHierarchy)
				{
					t.m_GameObject.CollectComponents(type, found);
				}
			}
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			EngineLoop.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			EngineLoop.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			EngineLoop.SendMessage(this, methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			EngineLoop.SendMessage(this, methodName, value, true, options);
		}

		public void BroadcastMessage(string methodName)
		{
			EngineLoop.BroadcastMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			EngineLoop.BroadcastMessage(this, methodName, parameter, true, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			EngineLoop.BroadcastMessage(this, methodName, null, false, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			EngineLoop.BroadcastMessage(this, methodName, parameter, true, options);
		}

		// ---- find ----

		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in EngineLoop.LiveObjects())
				{
					if (go.m_Transform.m_Parent != null || go.m_Name != rootName)
					{
						continue;
					}
					Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
					if (t != null && t.m_GameObject.activeInHierarchy)
					{
						return t.m_GameObject;
					}
				}
				return null;
			}
			foreach (GameObject go in EngineLoop.LiveObjects())
			{
				if (go.m_Name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// An undefined tag finds nothing here and yields null, whereas Unity throws a
			// UnityException for a tag that is not defined.
			foreach (GameObject go in EngineLoop.LiveObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// An undefined tag yields an empty array here, whereas Unity throws for it.
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in EngineLoop.LiveObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}
}
