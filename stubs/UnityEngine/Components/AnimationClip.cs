// Stand-in for UnityEngine.AnimationClip: a named clip with a length; animates nothing.
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		private float m_Length;

		public AnimationClip()
		{
		}

		// Stand-in hook for the host: a clip of the given name and length in seconds.
		public AnimationClip(string name, float length)
		{
			this.name = name;
			m_Length = length;
		}

		public float length { get { return m_Length; } }
	}
}
