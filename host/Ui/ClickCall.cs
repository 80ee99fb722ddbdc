// Host stand-in for a Button's onClick call set in the Unity editor (a persistent listener): the target object,
// the public method's name and its argument. Unlike listeners added at run time it is copied by Instantiate
// (with the target remapped into the copy), so prefab buttons keep their calls.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class ClickCall : MonoBehaviour
	{
		public enum ArgKind
		{
			None,
			String,
			Int,
			Bool
		}

		public UnityEngine.Object Target;
		public string Method = string.Empty;
		public ArgKind Kind = ArgKind.None;
		public string StringArg = string.Empty;
		public int IntArg;
		public bool BoolArg;

		private bool Added;

		void Awake()
		{
			Button button = GetComponent<Button>();
			if (button && !Added)
			{
				Added = true;
				button.onClick.AddListener(Call);
			}
		}

		public void Call()
		{
			if (!Target)
				return;
			Type argType = Kind == ArgKind.String ? typeof(string) : Kind == ArgKind.Int ? typeof(int) : Kind == ArgKind.Bool ? typeof(bool) : null;
			Type[] types = argType == null ? Type.EmptyTypes : new Type[] { argType };
			MethodInfo method = Target.GetType().GetMethod(Method, BindingFlags.Public | BindingFlags.Instance, null, types, null);
			if (method == null)
			{
				Debug.LogError("ClickCall: no method " + Target.GetType().Name + "." + Method);
				return;
			}
			object arg = Kind == ArgKind.String ? (object)StringArg : Kind == ArgKind.Int ? (object)IntArg : (object)BoolArg;
			try
			{
				method.Invoke(Target, argType == null ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}
}
