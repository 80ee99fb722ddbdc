// Stand-in for UnityEngine.AnimatorOverrideController: a controller whose clips are replaced by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		private RuntimeAnimatorController m_Controller;
		private Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController()
		{
		}

		public AnimatorOverrideController(RuntimeAnimatorController controller)
		{
			m_Controller = controller;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public AnimationClip this[string name]
		{
			get
			{
				AnimationClip clip;
				// A name whose override was set to null gives null in this stub, unlike Unity,
				// which then gives the original clip; animationClips below does keep the original
				// for it.
				if (name != null && m_Overrides.TryGetValue(name, out clip)) return clip;
				return FindOriginal(name);
			}
			set
			{
				if (name != null) m_Overrides[name] = value;
			}
		}

		public AnimationClip this[AnimationClip clip]
		{
			get { return clip != null ? this[clip.name] : null; }
			set
			{
				if (clip != null) this[clip.name] = value;
			}
		}

		private AnimationClip FindOriginal(string name)
		{
			if (m_Controller == null) return null;
			foreach (AnimationClip c in m_Controller.animationClips)
			{
				if (c != null && c.name == name) return c;
			}
			return null;
		}

		public override AnimationClip[] animationClips
		{
			get
			{
				if (m_Controller == null) return new AnimationClip[0];
				AnimationClip[] clips = m_Controller.animationClips;
				for (int i = 0; i < clips.Length; i++)
				{
					AnimationClip replacement;
					if (clips[i] != null && m_Overrides.TryGetValue(clips[i].name, out replacement) && replacement != null)
					{
						clips[i] = replacement;
					}
				}
				return clips;
			}
		}
	}
}
