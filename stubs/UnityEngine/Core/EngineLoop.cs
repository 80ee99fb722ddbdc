// Stand-in for the Unity player's frame loop and object bookkeeping; the host drives the game through it.
//
// Host hooks (all static):
//   EngineLoop.Reset()                                   forget every object, scene, prefab, timer and input state (between tests)
//   EngineLoop.CloseWindow()                             the player's window closes: OnApplicationQuit to every object (once), then
//                                                        every object destroyed (OnDisable, OnDestroy), PlayerPrefs written
//   EngineLoop.RegisterScene(string name, Action build)  a scene = code creating its objects; build index = registration order
//   EngineLoop.LoadScene(string name)                    load a scene at once (startup); in-game loads go through
//                                                        Application.LoadLevel / SceneManager.LoadScene and happen at frame end
//   EngineLoop.Step(float deltaTime)                     run exactly one frame: Start, FixedUpdate, Update, Invoke and coroutine
//                                                        timers, LateUpdate, OnGUI, WaitForEndOfFrame, end-of-frame destroys, pending scene load
//   EngineLoop.RunFrames(int frames, float deltaTime)    Step that many times
//   EngineLoop.BuildPrefab(Func<GameObject> build)       objects created inside build are assets (prefabs): no Awake/Update, not found
//                                                        by Find/FindObjectsOfType, survive scene loads; Instantiate makes live copies
//   Resources.Register(string path, Object asset)        what Resources.Load(path) returns
//   EngineLoop.Exceptions                                exceptions thrown by scripts (also written to Console.Error)
//   EngineLoop.LogEnabled                                Debug.Log output on/off
//   EngineLoop.QuitRequested, EngineLoop.OpenedURLs      what Application.Quit / OpenURL asked for
//   EngineLoop.SendApplicationPause(bool), SendApplicationFocus(bool)
//   Input.SetKey(KeyCode, bool), SetMouseButton(int, bool), SetMousePosition(Vector3), SetMouseScrollDelta(Vector2),
//   SetAxis(string, float), SetButton(string, bool), SetTouches(params Touch[]), SetJoystickNames(params string[]),
//   Input.touchSupported / mousePresent: the state the next Step sees; GetKeyDown/Up etc. come from the change between frames
//   Application.persistentDataPath, platform, systemLanguage; Screen.width, height, resolutions: settable
//   Debug.Log goes to Console.Out, warnings and errors to Console.Error
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool LogEnabled = true;
		public static bool QuitRequested { get; internal set; }

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<GameObject> s_Assets = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
		static readonly List<GameObject> s_Deferred = new List<GameObject>();
		static int s_DeferDepth;
		static int s_AssetDepth;
		static bool s_InStep;
		static bool s_QuitSent;

		static readonly List<string> s_SceneNames = new List<string>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static string s_ActiveScene = "";
		static string s_PendingScene;
		static LoadSceneMode s_PendingMode;
		internal static bool s_Loading;

		// ---- host hooks ----

		public static void Reset()
		{
			s_DeferDepth = 0;
			DestroyAll();
			foreach (GameObject go in s_Objects)
			{
				MarkDestroyed(go);
			}
			foreach (GameObject go in s_Assets)
			{
				MarkDestroyed(go);
			}
			s_Objects.Clear();
			s_Assets.Clear();
			s_Behaviours.Clear();
			s_PendingStart.Clear();
			s_Destroys.Clear();
			s_Deferred.Clear();
			s_DeferDepth = 0;
			s_AssetDepth = 0;
			s_InStep = false;
			s_QuitSent = false;
			s_SceneNames.Clear();
			s_Scenes.Clear();
			s_ActiveScene = "";
			s_PendingScene = null;
			s_Loading = false;
			Exceptions.Clear();
			OpenedURLs.Clear();
			QuitRequested = false;
			Coroutines.Reset();
			Invokes.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Application.Reset();
			Screen.Reset();
		}

		public static void CloseWindow()
		{
			if (!s_QuitSent)
			{
				s_QuitSent = true;
				SendToAll("OnApplicationQuit", null);
			}
			DestroyAll();
			PlayerPrefs.Flush();
		}

		static void DestroyAll()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
				{
					DestroyGameObject(go);
				}
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_Destroyed = true;
			foreach (Component c in go.m_Components)
			{
				c.m_Destroyed = true;
			}
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!s_Scenes.ContainsKey(name))
			{
				s_SceneNames.Add(name);
			}
			s_Scenes[name] = build;
		}

		public static void LoadScene(string name)
		{
			LoadSceneNow(name, LoadSceneMode.Single);
		}

		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			s_AssetDepth++;
			try
			{
				return build();
			}
			finally
			{
				s_AssetDepth--;
			}
		}

		public static void RunFrames(int frames, float deltaTime)
		{
			for (int i = 0; i < frames; i++)
			{
				Step(deltaTime);
			}
		}

		public static void Step(float deltaTime)
		{
			if (s_InStep)
			{
				throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
			}
			s_InStep = true;
			try
			{
				Time.BeginFrame(deltaTime);
				RunStarts();
				while (Time.BeginFixedStep())
				{
					RunPhase(2);
					Time.EndFixedStep();
				}
				RunPhase(0);
				Invokes.Run();
				Coroutines.Run(Coroutines.Phase.AfterUpdate);
				RunPhase(1);
				// OnGUI runs once per frame here. Unity calls it at least twice per frame (layout
				// and repaint) and again for each input event.
				RunPhase(3);
				Coroutines.Run(Coroutines.Phase.EndOfFrame);
				// A Destroy with no delay takes effect only here, after LateUpdate, OnGUI and
				// WaitForEndOfFrame coroutines. Unity destroys the object after the current Update
				// loop and before rendering, so there OnGUI and end-of-frame coroutines no longer
				// see it.
				RunDestroys();
				if (s_PendingScene != null)
				{
					string scene = s_PendingScene;
					s_PendingScene = null;
					LoadSceneNow(scene, s_PendingMode);
				}
				// After Application.Quit, OnApplicationQuit is sent but nothing is destroyed, and
				// later Step calls keep running the game. A Unity player would instead disable and
				// destroy its objects and exit. Here only CloseWindow does the destroying.
				if (QuitRequested && !s_QuitSent)
				{
					s_QuitSent = true;
					SendToAll("OnApplicationQuit", null);
				}
				s_Objects.RemoveAll(g => g.m_Destroyed);
				s_Behaviours.RemoveAll(b => b.m_Destroyed);
				Input.EndFrame();
				// PlayerPrefs are written at the end of every frame here. Unity writes them on
				// PlayerPrefs.Save and at quit, not every frame.
				PlayerPrefs.Flush();
			}
			finally
			{
				s_InStep = false;
			}
		}

		public static void SendApplicationPause(bool paused)
		{
			SendToAll("OnApplicationPause", paused);
		}

		public static void SendApplicationFocus(bool focused)
		{
			SendToAll("OnApplicationFocus", focused);
		}

		// ---- frame phases ----

		static void RunStarts()
		{
			for (int round = 0; round < 100 && s_PendingStart.Count > 0; round++)
			{
				MonoBehaviour[] pending = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				bool any = false;
				foreach (MonoBehaviour b in pending)
				{
					if (b.m_Destroyed || b.m_Started)
					{
						continue;
					}
					if (!b.m_OnEnableCalled)
					{
						s_PendingStart.Add(b);
						continue;
					}
					b.m_Started = true;
					any = true;
					object result = Call(b, MagicMethods.Get(b.GetType()).Start, null);
					System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
					if (routine != null && !b.m_Destroyed)
					{
						b.StartCoroutine(routine);
					}
				}
				if (!any)
				{
					break;
				}
			}
		}

		// kind: 0 Update, 1 LateUpdate, 2 FixedUpdate, 3 OnGUI (once a frame, after LateUpdate)
		static void RunPhase(int kind)
		{
			MonoBehaviour[] list = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in list)
			{
				if (b.m_Destroyed || !b.m_Started || !b.m_OnEnableCalled)
				{
					continue;
				}
				Action fn = kind == 0 ? b.m_UpdateFn : (kind == 1 ? b.m_LateUpdateFn : (kind == 2 ? b.m_FixedUpdateFn : b.m_OnGUIFn));
				if (fn == null)
				{
					continue;
				}
				try
				{
					fn();
				}
				catch (Exception e)
				{
					ReportException(e, b, kind == 0 ? "Update" : (kind == 1 ? "LateUpdate" : (kind == 2 ? "FixedUpdate" : "OnGUI")));
				}
			}
		}

		static void SendToAll(string method, object arg)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (!b.m_Destroyed && b.m_OnEnableCalled)
				{
					MagicMethods mm = MagicMethods.Get(b.GetType());
					MethodInfo m = method == "OnApplicationQuit" ? mm.OnApplicationQuit : (method == "OnApplicationPause" ? mm.OnApplicationPause : mm.OnApplicationFocus);
					if (m != null)
					{
						Call(b, m, m.GetParameters().Length == 1 ? new object[] { arg } : null);
					}
				}
			}
		}

		// ---- object registry ----

		internal static void RegisterGameObject(GameObject go)
		{
			if (s_AssetDepth > 0)
			{
				go.m_IsAsset = true;
				s_Assets.Add(go);
				return;
			}
			s_Objects.Add(go);
			if (s_DeferDepth > 0)
			{
				go.m_PendingInit = true;
				s_Deferred.Add(go);
			}
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			for (int i = 0; i < s_Objects.Count; i++)
			{
				GameObject go = s_Objects[i];
				if (!go.m_Destroyed)
				{
					yield return go;
				}
			}
		}

		internal static IEnumerable<GameObject> AllObjectsAndAssets()
		{
			foreach (GameObject go in LiveObjects())
			{
				yield return go;
			}
			for (int i = 0; i < s_Assets.Count; i++)
			{
				if (!s_Assets[i].m_Destroyed)
				{
					yield return s_Assets[i];
				}
			}
		}

		internal static Array ToTypedArray<E>(List<E> list, Type type)
		{
			Array arr = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				arr.SetValue(list[i], i);
			}
			return arr;
		}

		internal static Component CreateComponentInstance(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new ArgumentException("AddComponent asking for invalid type " + type);
			}
			return (Component)Activator.CreateInstance(type, true);
		}

		internal static bool TypeNameMatches(Type t, string name)
		{
			return t.Name == name || t.FullName == name;
		}

		// Objects created while deferred get Awake/OnEnable only when the outermost deferral ends
		// (scene build, Instantiate), so the fields are all set first as in Unity.
		internal static void BeginDefer()
		{
			s_DeferDepth++;
		}

		internal static void EndDefer()
		{
			s_DeferDepth--;
			if (s_DeferDepth > 0)
			{
				return;
			}
			while (s_Deferred.Count > 0)
			{
				GameObject[] list = s_Deferred.ToArray();
				s_Deferred.Clear();
				foreach (GameObject go in list)
				{
					go.m_PendingInit = false;
				}
				foreach (GameObject go in list)
				{
					if (go.m_Destroyed)
					{
						continue;
					}
					foreach (Component c in go.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null)
						{
							Refresh(mb);
						}
					}
				}
			}
		}

		// ---- lifecycle ----

		// Brings a behaviour's Awake / OnEnable / OnDisable calls in line with its current state.
		internal static void Refresh(MonoBehaviour b)
		{
			if (b.m_Destroyed || b.m_InAwake)
			{
				return;
			}
			GameObject go = b.m_GameObject;
			if (go == null || go.m_IsAsset || go.m_PendingInit)
			{
				return;
			}
			bool active = go.activeInHierarchy && !go.m_Destroying && !b.m_Destroying;
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				MagicMethods mm = MagicMethods.Get(b.GetType());
				b.m_UpdateFn = MakeAction(b, mm.Update);
				b.m_LateUpdateFn = MakeAction(b, mm.LateUpdate);
				b.m_FixedUpdateFn = MakeAction(b, mm.FixedUpdate);
				b.m_OnGUIFn = MakeAction(b, mm.OnGUI);
				s_Behaviours.Add(b);
				s_PendingStart.Add(b);
				b.m_InAwake = true;
				try
				{
					Call(b, mm.Awake, null);
				}
				finally
				{
					b.m_InAwake = false;
				}
				if (b.m_Destroyed)
				{
					return;
				}
				active = go.activeInHierarchy && !go.m_Destroying && !b.m_Destroying;
			}
			bool shouldEnable = active && b.m_Enabled;
			if (shouldEnable && !b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = true;
				Call(b, MagicMethods.Get(b.GetType()).OnEnable, null);
			}
			else if (!shouldEnable && b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = false;
				Call(b, MagicMethods.Get(b.GetType()).OnDisable, null);
			}
			if (!active && b.m_CoroutineCount > 0)
			{
				Coroutines.StopAll(b);
			}
		}

		internal static void RefreshTree(GameObject root)
		{
			if (root == null || root.m_IsAsset || root.m_Destroyed)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root.m_Transform, tree);
			foreach (GameObject go in tree)
			{
				if (go.m_PendingInit || go.m_Destroyed)
				{
					continue;
				}
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						Refresh(mb);
					}
				}
			}
		}

		internal static void CollectTree(Transform t, List<GameObject> tree)
		{
			tree.Add(t.m_GameObject);
			foreach (Transform child in t.m_Children)
			{
				CollectTree(child, tree);
			}
		}

		static Action MakeAction(MonoBehaviour b, MethodInfo m)
		{
			// An Update, LateUpdate, FixedUpdate or OnGUI that takes parameters or returns a value
			// is silently never called here. Unity reports a script error for such a method that
			// takes parameters.
			if (m == null || m.ReturnType != typeof(void) || m.GetParameters().Length != 0)
			{
				return null;
			}
			return (Action)Delegate.CreateDelegate(typeof(Action), b, m);
		}

		internal static object Call(MonoBehaviour b, MethodInfo m, object[] args)
		{
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				ReportException(e.InnerException ?? e, b, m.Name);
			}
			catch (Exception e)
			{
				ReportException(e, b, m.Name);
			}
			return null;
		}

		internal static void ReportException(Exception e, Object context, string where)
		{
			Exceptions.Add(e);
			string owner = context != null ? context.GetType().Name + "." + where + " on '" + context.name + "'" : where;
			Console.Error.WriteLine("Exception in " + owner + ": " + e);
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float t)
		{
			s_Destroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
		}

		static void RunDestroys()
		{
			for (int round = 0; round < 100; round++)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_Destroys.Count; i++)
				{
					if (s_Destroys[i].Value <= Time.s_Time + 1e-6)
					{
						due.Add(s_Destroys[i].Key);
						s_Destroys.RemoveAt(i);
						i--;
					}
				}
				if (due.Count == 0)
				{
					return;
				}
				foreach (Object o in due)
				{
					if (!o.m_Destroyed)
					{
						DestroyNow(o);
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				DestroyComponent(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed || go.m_Destroying)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go.m_Transform, tree);
			foreach (GameObject g in tree)
			{
				g.m_Destroying = true;
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						Refresh(mb);
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_Awoken && !mb.m_Destroyed)
					{
						Call(mb, MagicMethods.Get(mb.GetType()).OnDestroy, null);
					}
				}
			}
			Transform t = go.m_Transform;
			if (t.m_Parent != null)
			{
				t.m_Parent.m_Children.Remove(t);
				t.m_Parent = null;
			}
			foreach (GameObject g in tree)
			{
				g.m_Destroyed = true;
				foreach (Component c in g.m_Components)
				{
					c.m_Destroyed = true;
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
					{
						Coroutines.StopAll(mb);
						Invokes.Cancel(mb, null);
					}
				}
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !mb.m_Destroying)
			{
				mb.m_Destroying = true;
				Refresh(mb);
				if (mb.m_Awoken)
				{
					Call(mb, MagicMethods.Get(mb.GetType()).OnDestroy, null);
				}
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
			}
			if (c.m_GameObject != null)
			{
				c.m_GameObject.m_Components.Remove(c);
			}
			c.m_Destroyed = true;
		}

		// ---- scenes ----

		internal static string ActiveSceneName
		{
			get { return s_ActiveScene; }
		}

		internal static int SceneIndex(string name)
		{
			return s_SceneNames.IndexOf(name);
		}

		internal static int SceneCount
		{
			get { return s_SceneNames.Count; }
		}

		internal static bool IsLoading
		{
			get { return s_PendingScene != null || s_Loading; }
		}

		internal static void RequestLoad(string name, LoadSceneMode mode)
		{
			if (!s_Scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			s_PendingScene = name;
			s_PendingMode = mode;
		}

		internal static void RequestLoad(int index, LoadSceneMode mode)
		{
			if (index < 0 || index >= s_SceneNames.Count)
			{
				Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			RequestLoad(s_SceneNames[index], mode);
		}

		static void LoadSceneNow(string name, LoadSceneMode mode)
		{
			Action build;
			if (!s_Scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			s_Loading = true;
			try
			{
				if (mode == LoadSceneMode.Single)
				{
					foreach (GameObject go in s_Objects.ToArray())
					{
						if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad)
						{
							DestroyGameObject(go);
						}
					}
					s_ActiveScene = name;
				}
				BeginDefer();
				try
				{
					build();
				}
				catch (Exception e)
				{
					ReportException(e, null, "building scene '" + name + "'");
				}
				finally
				{
					EndDefer();
				}
			}
			finally
			{
				s_Loading = false;
			}
		}

		// ---- messages ----

		internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			if (go != null && !go.m_Destroyed && go.activeInHierarchy)
			{
				received = SendToObject(go, methodName, value, hasValue);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal static void BroadcastMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			if (go != null && !go.m_Destroyed && go.activeInHierarchy)
			{
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go.m_Transform, tree);
				foreach (GameObject g in tree)
				{
					if (g.activeInHierarchy && SendToObject(g, methodName, value, hasValue))
					{
						received = true;
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		static bool SendToObject(GameObject go, string methodName, object value, bool hasValue)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				MethodInfo m = MagicMethods.FindMessageTarget(mb.GetType(), methodName, value, hasValue);
				if (m != null)
				{
					received = true;
					CallWithValue(mb, m, value);
				}
			}
			return received;
		}

		static object CallWithValue(MonoBehaviour mb, MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			return Call(mb, m, args);
		}

		// Calls a method by name (Invoke, StartCoroutine(string)); returns its result.
		internal static object CallByName(MonoBehaviour mb, string methodName, object value, bool hasValue)
		{
			MethodInfo m = MagicMethods.FindMessageTarget(mb.GetType(), methodName, value, hasValue);
			if (m == null)
			{
				return null;
			}
			return CallWithValue(mb, m, value);
		}
	}
}
