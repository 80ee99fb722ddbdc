// Stand-in for UnityEngine.Light: keeps its intensity; lights nothing.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		private float m_Intensity = 1f;

		public Light()
		{
		}

		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
	}
}
