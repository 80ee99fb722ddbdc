// Stand-in for UnityEngine.TextMesh: keeps text, colour, font and style; draws nothing.
namespace UnityEngine
{
	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		private string m_Text = "";
		private Color m_Color = Color.white;
		private Font m_Font;
		private int m_FontSize;
		private float m_CharacterSize = 1f;
		private float m_OffsetZ;
		private FontStyle m_FontStyle;

		public TextMesh()
		{
		}

		public string text { get { return m_Text; } set { m_Text = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public float characterSize { get { return m_CharacterSize; } set { m_CharacterSize = value; } }
		public float offsetZ { get { return m_OffsetZ; } set { m_OffsetZ = value; } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
	}
}
