// Stand-in for UnityEngine.Collider and BoxCollider: 3D shapes kept as data, with world bounds.
namespace UnityEngine
{
	public class Collider : Component
	{
		private bool m_Enabled = true;
		private bool m_IsTrigger;

		public Collider()
		{
		}

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public sealed class BoxCollider : Collider
	{
		private Vector3 m_Center;
		private Vector3 m_Size = Vector3.one;

		public BoxCollider()
		{
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		public override Bounds bounds
		{
			// Unlike Unity, which gives empty bounds for a disabled collider or an inactive
			// object, this ignores enabled and activity.
			get
			{
				Transform t = transform;
				Vector3 e = m_Size * 0.5f;
				Bounds world = new Bounds(t.TransformPoint(m_Center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = m_Center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					world.Encapsulate(t.TransformPoint(corner));
				}
				return world;
			}
		}
	}
}
