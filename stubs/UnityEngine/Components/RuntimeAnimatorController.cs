// Stand-in for UnityEngine.RuntimeAnimatorController: the clips an Animator can play.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		private AnimationClip[] m_Clips;

		public RuntimeAnimatorController()
		{
			m_Clips = new AnimationClip[0];
		}

		// Stand-in hook for the host: a controller holding the given clips.
		public RuntimeAnimatorController(params AnimationClip[] clips)
		{
			m_Clips = clips != null ? (AnimationClip[])clips.Clone() : new AnimationClip[0];
		}

		public virtual AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
	}
}
