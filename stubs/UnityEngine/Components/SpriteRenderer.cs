// Stand-in for UnityEngine.SpriteRenderer and SpriteDrawMode: keeps sprite, colour and flips; draws nothing.
namespace UnityEngine
{
	public enum SpriteDrawMode
	{
		Simple = 0,
		Sliced = 1,
		Tiled = 2
	}

	public sealed class SpriteRenderer : Renderer
	{
		private Sprite m_Sprite;
		private Color m_Color = Color.white;
		private bool m_FlipX;
		private bool m_FlipY;
		private SpriteDrawMode m_DrawMode;
		private Vector2 m_Size;

		public SpriteRenderer()
		{
		}

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
		public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }
		public SpriteDrawMode drawMode { get { return m_DrawMode; } set { m_DrawMode = value; } }

		// In Simple mode the size is the sprite's; otherwise what was set.
		public Vector2 size
		{
			get
			{
				if (m_DrawMode == SpriteDrawMode.Simple && m_Sprite != null)
				{
					Vector3 s = m_Sprite.bounds.size;
					return new Vector2(s.x, s.y);
				}
				return m_Size;
			}
			set { m_Size = value; }
		}

		protected override Bounds LocalBounds()
		{
			if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
			Bounds b = m_Sprite.bounds;
			Vector3 c = b.center;
			Vector3 s = b.size;
			if (m_DrawMode != SpriteDrawMode.Simple)
			{
				s = new Vector3(m_Size.x, m_Size.y, 0f);
			}
			if (m_FlipX) c.x = -c.x;
			if (m_FlipY) c.y = -c.y;
			return new Bounds(c, s);
		}
	}
}
