// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a UI element's colour and raycast flag; draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		private float m_Alpha = 1f;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// The alpha the canvas renderer multiplies with; a fade is applied at once.
		public float crossFadeAlpha
		{
			get { return m_Alpha; }
		}

		/// <summary>
		/// Both timing arguments are ignored; Unity tweens over the duration.
		/// </summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			m_Alpha = alpha;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
