// Stand-in for UnityEngine.AudioSource: keeps its settings and whether it is playing, on Time.time; plays nothing.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_Clip;
		private float m_Volume = 1f;
		private float m_Pitch = 1f;
		private bool m_Loop;
		private bool m_Mute;
		private float m_SpatialBlend;
		private float m_MinDistance = 1f;
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartTime;
		private float m_PausedAt;
		private float m_OneShotEnd = float.NegativeInfinity;

		public AudioSource()
		{
		}

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
		public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }

		private float ClipSeconds()
		{
			if (m_Clip == null) return 0f;
			float p = Mathf.Abs(m_Pitch);
			return p > 0f ? m_Clip.length / p : float.PositiveInfinity;
		}

		// Playing from Play until the clip's length has passed on Time.time (or for ever when looping), or Stop.
		public bool isPlaying
		{
			get
			{
				if (m_Paused) return false;
				if (Time.time < m_OneShotEnd) return true;
				if (!m_Playing) return false;
				if (m_Loop && m_Clip != null) return true;
				if (Time.time - m_StartTime < ClipSeconds()) return true;
				m_Playing = false;
				return false;
			}
		}

		// Playback position in seconds.
		public float time
		{
			get
			{
				if (!m_Playing && !m_Paused) return 0f;
				float t = (m_Paused ? m_PausedAt : Time.time) - m_StartTime;
				float len = m_Clip != null ? m_Clip.length : 0f;
				t *= Mathf.Abs(m_Pitch);
				if (m_Loop && len > 0f) t = Mathf.Repeat(t, len);
				return Mathf.Min(t, len);
			}
			set
			{
				float p = Mathf.Abs(m_Pitch);
				m_StartTime = (m_Paused ? m_PausedAt : Time.time) - (p > 0f ? value / p : 0f);
			}
		}

		public void Play()
		{
			if (m_Clip == null) return;
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Time.time;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		/// <summary>
		/// volumeScale is ignored and the clip is not kept. A one-shot only keeps isPlaying true
		/// until the latest one ends, so a 2 s clip at pitch 2 ends 1 s later.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			float p = Mathf.Abs(m_Pitch);
			float end = Time.time + (p > 0f ? clip.length / p : 0f);
			if (end > m_OneShotEnd) m_OneShotEnd = end;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_OneShotEnd = float.NegativeInfinity;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			m_Paused = true;
			m_PausedAt = Time.time;
		}
	}
}
