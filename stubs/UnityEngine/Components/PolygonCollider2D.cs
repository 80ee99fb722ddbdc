// Stand-in for UnityEngine.PolygonCollider2D: one or more closed paths; a point is inside by the even-odd rule.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class PolygonCollider2D : Collider2D
	{
		private List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };

		public PolygonCollider2D()
		{
		}

		public int pathCount
		{
			get { return m_Paths.Count; }
			set
			{
				while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
				while (m_Paths.Count > value && m_Paths.Count > 0) m_Paths.RemoveAt(m_Paths.Count - 1);
			}
		}

		// The first path.
		public Vector2[] points
		{
			get { return m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; }
			set
			{
				m_Paths.Clear();
				m_Paths.Add(value != null ? (Vector2[])value.Clone() : new Vector2[0]);
			}
		}

		public Vector2[] GetPath(int index)
		{
			return (Vector2[])m_Paths[index].Clone();
		}

		public void SetPath(int index, Vector2[] points)
		{
			if (index >= m_Paths.Count) pathCount = index + 1;
			m_Paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
		}

		protected override bool ContainsPoint(Vector2 point)
		{
			Vector2 p = ToLocal(point) - offset;
			bool inside = false;
			foreach (Vector2[] path in m_Paths)
			{
				int n = path.Length;
				if (n < 3) continue;
				for (int i = 0, j = n - 1; i < n; j = i++)
				{
					Vector2 a = path[i];
					Vector2 b = path[j];
					if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
					{
						inside = !inside;
					}
				}
			}
			return inside;
		}

		protected override Bounds LocalBounds()
		{
			bool any = false;
			Bounds b = new Bounds(new Vector3(offset.x, offset.y, 0f), Vector3.zero);
			foreach (Vector2[] path in m_Paths)
			{
				foreach (Vector2 v in path)
				{
					Vector3 q = new Vector3(v.x + offset.x, v.y + offset.y, 0f);
					if (!any)
					{
						b = new Bounds(q, Vector3.zero);
						any = true;
					}
					else
					{
						b.Encapsulate(q);
					}
				}
			}
			return b;
		}
	}
}
