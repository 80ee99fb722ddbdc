// Stand-in for UnityEngine.UI.CanvasScaler: passes its scale factor to the Canvas on the same object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] private float m_ScaleFactor = 1f;
		[SerializeField] private float m_ReferencePixelsPerUnit = 100f;

		public float scaleFactor
		{
			get { return m_ScaleFactor; }
			set
			{
				m_ScaleFactor = Mathf.Max(0.01f, value);
				Canvas canvas = GetComponent<Canvas>();
				if (canvas != null)
					canvas.scaleFactor = m_ScaleFactor;
			}
		}

		public float referencePixelsPerUnit
		{
			get { return m_ReferencePixelsPerUnit; }
			set { m_ReferencePixelsPerUnit = value; }
		}
	}
}
