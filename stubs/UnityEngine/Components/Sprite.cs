// Stand-in for UnityEngine.Sprite and SpriteMeshType: a rectangle of a texture with a pivot; no pixels.
namespace UnityEngine
{
	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1
	}

	public sealed class Sprite : Object
	{
		private Texture2D m_Texture;
		private Rect m_Rect;
		private Vector2 m_Pivot;
		private float m_PixelsPerUnit = 100f;
		private Vector4 m_Border;

		// A blank placeholder: a 100x100 pixel sprite (one unit), pivot in the centre.
		public Sprite()
		{
			m_Texture = new Texture2D(100, 100);
			m_Rect = new Rect(0f, 0f, 100f, 100f);
			m_Pivot = new Vector2(50f, 50f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
			s.m_Border = border;
			return s;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		}

		public Texture2D texture { get { return m_Texture; } }

		// Rectangle in the texture, in pixels.
		public Rect rect { get { return m_Rect; } }

		public Rect textureRect { get { return m_Rect; } }

		// Pivot in pixels from the rect's bottom-left corner.
		public Vector2 pivot { get { return m_Pivot; } }

		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

		public Vector4 border { get { return m_Border; } }

		// Local bounds in world units around the pivot.
		public Bounds bounds
		{
			get
			{
				Vector2 size = new Vector2(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit);
				Vector2 center = new Vector2((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit);
				return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
			}
		}
	}
}
