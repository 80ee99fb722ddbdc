// Stand-in for UnityEngine.CircleCollider2D: a circle around the offset; the radius scales with the larger of x/y scale.
namespace UnityEngine
{
	public sealed class CircleCollider2D : Collider2D
	{
		private float m_Radius = 0.5f;

		public CircleCollider2D()
		{
		}

		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		private float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
		}

		private Vector2 WorldCenter()
		{
			Vector3 c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
			return new Vector2(c.x, c.y);
		}

		protected override bool ContainsPoint(Vector2 point)
		{
			float r = WorldRadius();
			return (point - WorldCenter()).sqrMagnitude <= r * r;
		}

		public override Bounds bounds
		{
			get
			{
				Vector2 c = WorldCenter();
				float r = WorldRadius();
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(r * 2f, r * 2f, 0f));
			}
		}
	}
}
