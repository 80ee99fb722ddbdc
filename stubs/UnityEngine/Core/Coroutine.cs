// Stand-in for UnityEngine.Coroutine: a running coroutine; yield it from another coroutine to wait for its end.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
		internal object m_Wait;
		internal double m_ResumeTime;
		internal int m_YieldFrame;
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}
}
