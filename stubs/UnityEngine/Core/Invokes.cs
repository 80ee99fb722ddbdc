// Stand-in for Unity's delayed-call manager: MonoBehaviour.Invoke / InvokeRepeating / CancelInvoke on scaled time.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public double Due;
			public float Rate;
			public bool Cancelled;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Reset()
		{
			s_Entries.Clear();
		}

		internal static void Add(MonoBehaviour owner, string method, float time, float rate)
		{
			Entry e = new Entry();
			e.Owner = owner;
			e.Method = method;
			e.Due = Time.s_Time + time;
			e.Rate = rate;
			s_Entries.Add(e);
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
			{
				if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method))
				{
					e.Cancelled = true;
				}
			}
			s_Entries.RemoveAll(e => e.Cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
			{
				if (ReferenceEquals(e.Owner, owner) && !e.Cancelled && (method == null || e.Method == method))
				{
					return true;
				}
			}
			return false;
		}

		internal static void Run()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (e.Cancelled || e.Due > Time.s_Time + 1e-6)
				{
					continue;
				}
				if (e.Owner.m_Destroyed)
				{
					e.Cancelled = true;
					continue;
				}
				if (e.Rate > 0f)
				{
					e.Due += e.Rate;
				}
				else
				{
					e.Cancelled = true;
				}
				// A method that takes one parameter also passes this check, because
				// FindMessageTarget falls back to it when no value is given; Unity's Invoke only
				// calls methods without parameters.
				if (MagicMethods.FindMessageTarget(e.Owner.GetType(), e.Method, null, false) == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
					continue;
				}
				EngineLoop.CallByName(e.Owner, e.Method, null, false);
			}
			s_Entries.RemoveAll(e => e.Cancelled);
		}
	}
}
