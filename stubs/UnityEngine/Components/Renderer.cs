// Stand-in for UnityEngine.Renderer: base of all renderers; keeps what is set, draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_Enabled = true;
		private int m_SortingOrder;
		private int m_SortingLayerID;
		private Material m_SharedMaterial;
		private bool m_MaterialInstanced;
		private bool m_UseLightProbes = true;
		private ReflectionProbeUsage m_ReflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

		public Renderer()
		{
		}

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public bool useLightProbes { get { return m_UseLightProbes; } set { m_UseLightProbes = value; } }

		public ReflectionProbeUsage reflectionProbeUsage { get { return m_ReflectionProbeUsage; } set { m_ReflectionProbeUsage = value; } }

		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

		public string sortingLayerName
		{
			get { return SortingLayer.IDToName(m_SortingLayerID); }
			set { m_SortingLayerID = SortingLayer.NameToID(value); }
		}

		// Visible when enabled on an active object (nothing is culled here).
		public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return m_SharedMaterial; }
			set
			{
				m_SharedMaterial = value;
				m_MaterialInstanced = false;
			}
		}

		// Reading material gives this renderer its own copy of the shared material, as in Unity.
		public Material material
		{
			get
			{
				if (m_SharedMaterial != null && !m_MaterialInstanced)
				{
					Material copy = new Material(m_SharedMaterial);
					copy.name = m_SharedMaterial.name + " (Instance)";
					m_SharedMaterial = copy;
					m_MaterialInstanced = true;
				}
				return m_SharedMaterial;
			}
			set
			{
				sharedMaterial = value;
			}
		}

		// World bounds of LocalBounds() through the transform.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Transform t = transform;
				Vector3 c = local.center;
				Vector3 e = local.extents;
				Bounds world = new Bounds(t.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3(
						(i & 1) == 0 ? c.x - e.x : c.x + e.x,
						(i & 2) == 0 ? c.y - e.y : c.y + e.y,
						(i & 4) == 0 ? c.z - e.z : c.z + e.z);
					world.Encapsulate(t.TransformPoint(corner));
				}
				return world;
			}
		}

		// Bounds in local space; renderers with a known size override it.
		protected virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}
}
