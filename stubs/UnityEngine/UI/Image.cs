// Stand-in for UnityEngine.UI.Image: the sprite shown by a UI element; draws nothing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// Sizes the element to the sprite's size in pixels.
		public void SetNativeSize()
		{
			if (m_Sprite == null || rectTransform == null)
				return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}
}
