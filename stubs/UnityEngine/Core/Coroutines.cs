// Stand-in for Unity's coroutine scheduler: runs each coroutine's IEnumerator stack and resumes it when its wait is over.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum Phase
		{
			AfterUpdate,
			EndOfFrame
		}

		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static void Reset()
		{
			s_Running.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Root = routine;
			c.m_MethodName = methodName;
			c.m_Stack.Add(routine);
			owner.m_CoroutineCount++;
			s_Running.Add(c);
			Advance(c);
			return c;
		}

		static void Finish(Coroutine c)
		{
			if (c.m_Done)
			{
				return;
			}
			c.m_Done = true;
			c.m_Owner.m_CoroutineCount--;
			s_Running.Remove(c);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine, string methodName)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Owner != owner)
				{
					continue;
				}
				if ((routine != null && c.m_Root == routine) || (coroutine != null && c == coroutine) || (methodName != null && c.m_MethodName == methodName))
				{
					Finish(c);
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (ReferenceEquals(c.m_Owner, owner))
				{
					Finish(c);
				}
			}
		}

		// Runs the coroutine until its next yield (nested IEnumerators run inline) and records what it waits for.
		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					EngineLoop.ReportException(e, c.m_Owner, "coroutine");
					Finish(c);
					return;
				}
				if (c.m_Done)
				{
					return;
				}
				if (!moved)
				{
					c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
					if (c.m_Stack.Count == 0)
					{
						Finish(c);
						ResumeWaitersOf(c);
						return;
					}
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.m_Stack.Add(nested);
					continue;
				}
				c.m_Wait = y;
				c.m_YieldFrame = Time.frameCount;
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null)
				{
					c.m_ResumeTime = Time.s_Time + ws.m_Seconds;
				}
				return;
			}
		}

		// A coroutine that yielded another one goes on as soon as that one ends.
		static void ResumeWaitersOf(Coroutine done)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (!c.m_Done && c.m_Wait == done && !c.m_Owner.m_Destroyed)
				{
					Advance(c);
				}
			}
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			object w = c.m_Wait;
			if (w is WaitForEndOfFrame)
			{
				return phase == Phase.EndOfFrame;
			}
			if (phase != Phase.AfterUpdate)
			{
				return false;
			}
			Coroutine other = w as Coroutine;
			if (other != null)
			{
				return other.m_Done;
			}
			if (Time.frameCount <= c.m_YieldFrame)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.s_Time + 1e-6 >= c.m_ResumeTime;
			}
			// Any other yielded value that is not an IEnumerator resumes after Update on a later
			// frame. Unity instead holds WaitForFixedUpdate until after FixedUpdate, and an
			// AsyncOperation until it completes.
			return true;
		}

		internal static void Run(Phase phase)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done)
				{
					continue;
				}
				if (c.m_Owner.m_Destroyed)
				{
					Finish(c);
					continue;
				}
				if (Ready(c, phase))
				{
					Advance(c);
				}
			}
		}
	}
}
