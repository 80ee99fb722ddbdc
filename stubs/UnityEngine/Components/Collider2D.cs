// Stand-in for UnityEngine.Collider2D: base of the 2D shapes used for point tests (no physics simulation).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		private Vector2 m_Offset;
		private bool m_IsTrigger;

		public Collider2D()
		{
		}

		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		// World point into the collider's local space (z taken at the transform's depth).
		protected Vector2 ToLocal(Vector2 point)
		{
			Transform t = transform;
			Vector3 local = t.InverseTransformPoint(new Vector3(point.x, point.y, t.position.z));
			return new Vector2(local.x, local.y);
		}

		// Whether a world point lies inside the shape, whatever the enabled state.
		protected virtual bool ContainsPoint(Vector2 point)
		{
			return false;
		}

		// Local-space box around the shape, for the bounds.
		protected virtual Bounds LocalBounds()
		{
			return new Bounds(new Vector3(m_Offset.x, m_Offset.y, 0f), Vector3.zero);
		}

		public bool OverlapPoint(Vector2 point)
		{
			if (!isActiveAndEnabled) return false;
			return ContainsPoint(point);
		}

		public virtual Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Transform t = transform;
				Vector3 c = local.center;
				Vector3 e = local.extents;
				Bounds world = new Bounds(t.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 4; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? c.x - e.x : c.x + e.x, (i & 2) == 0 ? c.y - e.y : c.y + e.y, 0f);
					world.Encapsulate(t.TransformPoint(corner));
				}
				return world;
			}
		}
	}
}
