// Stand-in for UnityEngine.AudioClip: a named sound of some length; holds no samples.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		private float m_Length;

		// A blank placeholder of length zero.
		public AudioClip()
		{
		}

		// Stand-in hook for the host: a clip of the given name and length in seconds.
		public AudioClip(string name, float length)
		{
			this.name = name;
			m_Length = length;
		}

		public float length { get { return m_Length; } }
	}
}
