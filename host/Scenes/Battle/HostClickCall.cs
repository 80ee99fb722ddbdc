// Stands in for a button's persistent onClick call set in the Unity inspector: the target component and method name
// are fields, so the call survives Instantiate (listeners added at run time do not); wired on Awake.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class HostClickCall : MonoBehaviour
	{
		public Component Target;
		public string Method;
		public bool HasIntArg;
		public int IntArg;
		public bool HasStringArg;
		public string StringArg;

		void Awake()
		{
			Button button = GetComponent<Button>();
			if (button)
			{
				button.onClick.AddListener(Call);
			}
		}

		public void Call()
		{
			if (!Target || string.IsNullOrEmpty(Method))
			{
				return;
			}
			Type[] types = HasIntArg ? new[] { typeof(int) } : (HasStringArg ? new[] { typeof(string) } : Type.EmptyTypes);
			object[] args = HasIntArg ? new object[] { IntArg } : (HasStringArg ? new object[] { StringArg } : null);
			MethodInfo m = Target.GetType().GetMethod(Method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, types, null);
			if (m == null)
			{
				throw new MissingMethodException(Target.GetType().Name, Method);
			}
			m.Invoke(Target, args);
		}

		// Adds the call to a button object (in a prefab or a scene).
		public static HostClickCall Wire(GameObject button, Component target, string method)
		{
			HostClickCall call = button.AddComponent<HostClickCall>();
			call.Target = target;
			call.Method = method;
			return call;
		}

		public static HostClickCall Wire(GameObject button, Component target, string method, string arg)
		{
			HostClickCall call = Wire(button, target, method);
			call.HasStringArg = true;
			call.StringArg = arg;
			return call;
		}

		public static HostClickCall Wire(GameObject button, Component target, string method, int arg)
		{
			HostClickCall call = Wire(button, target, method);
			call.HasIntArg = true;
			call.IntArg = arg;
			return call;
		}
	}
}
