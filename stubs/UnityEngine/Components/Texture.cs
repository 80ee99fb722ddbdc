// Stand-in for UnityEngine.Texture, Texture2D and FilterMode: image size and settings, no pixels drawn.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public class Texture : Object
	{
		private int m_Width;
		private int m_Height;

		public Texture()
		{
		}

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }

		public FilterMode filterMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Pixels are not kept.
		public void SetPixel(int x, int y, Color color)
		{
		}

		/// <summary>
		/// Unity uploads the set pixels to the GPU here; this stub does nothing.
		/// </summary>
		public void Apply()
		{
		}
	}
}
