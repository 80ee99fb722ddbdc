// Stand-in for UnityEngine.BoxCollider2D: a rectangle around the offset, turned and scaled with the transform.
namespace UnityEngine
{
	public sealed class BoxCollider2D : Collider2D
	{
		private Vector2 m_Size = new Vector2(1f, 1f);

		public BoxCollider2D()
		{
		}

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		protected override bool ContainsPoint(Vector2 point)
		{
			Vector2 p = ToLocal(point) - offset;
			return Mathf.Abs(p.x) <= Mathf.Abs(m_Size.x) * 0.5f && Mathf.Abs(p.y) <= Mathf.Abs(m_Size.y) * 0.5f;
		}

		protected override Bounds LocalBounds()
		{
			return new Bounds(new Vector3(offset.x, offset.y, 0f), new Vector3(m_Size.x, m_Size.y, 0f));
		}
	}
}
