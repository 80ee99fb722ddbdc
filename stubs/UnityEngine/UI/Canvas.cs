// Stand-in for UnityEngine.Canvas: sorting settings and scale factor kept as data; draws nothing.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private bool m_OverrideSorting;
		[SerializeField] private string m_SortingLayerName = "Default";
		[SerializeField] private float m_ScaleFactor = 1f;

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public bool overrideSorting
		{
			get { return m_OverrideSorting; }
			set { m_OverrideSorting = value; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value; }
		}

		public float scaleFactor
		{
			get { return m_ScaleFactor; }
			set { m_ScaleFactor = value; }
		}

		// Nothing is laid out or drawn, so there is nothing to bring up to date.
		public static void ForceUpdateCanvases()
		{
		}
	}
}
