// Stand-in for UnityEngine.ParticleSystem: keeps its settings and play state on Time.time; emits nothing visible.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		private enum State
		{
			NotStarted,
			Playing,
			Paused,
			Stopped
		}

		private bool m_Loop = true;
		private bool m_PlayOnAwake = true;
		private float m_Duration = 5f;
		private float m_StartLifetime = 5f;
		private float m_StartRotation;
		private Color m_StartColor = Color.white;
		private State m_State = State.NotStarted;
		private float m_PlayTime;
		private float m_StopTime;
		private float m_PauseTime;
		private float m_EmittedUntil = float.NegativeInfinity;
		private int m_Emitted;

		public ParticleSystem()
		{
		}

		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public float duration { get { return m_Duration; } set { m_Duration = value; } }
		public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
		public float startRotation { get { return m_StartRotation; } set { m_StartRotation = value; } }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }

		// A system left to play on awake counts as started the first time it is looked at.
		private void Resolve()
		{
			if (m_State == State.NotStarted && m_PlayOnAwake && gameObject != null && !gameObject.m_IsAsset && gameObject.activeInHierarchy)
			{
				m_State = State.Playing;
				m_PlayTime = Time.time;
			}
			if (m_State == State.Playing && !m_Loop && Time.time - m_PlayTime >= m_Duration)
			{
				m_State = State.Stopped;
				m_StopTime = m_PlayTime + m_Duration;
			}
		}

		// Playing while emitting or while emitted particles may still live.
		public bool isPlaying
		{
			get
			{
				Resolve();
				if (m_State == State.Playing) return true;
				if (m_State == State.Stopped) return Time.time - m_StopTime < m_StartLifetime;
				return false;
			}
		}

		// No particles are simulated: one stands for "some alive".
		public int particleCount
		{
			get
			{
				if (isPlaying || m_State == State.Paused) return 1 + m_Emitted;
				return Time.time < m_EmittedUntil ? m_Emitted : 0;
			}
		}

		public bool IsAlive()
		{
			return isPlaying || m_State == State.Paused || Time.time < m_EmittedUntil;
		}

		/// <summary>
		/// Acts on this system alone, while Unity's parameterless Play() also plays child particle
		/// systems.
		/// </summary>
		public void Play()
		{
			if (m_State == State.Paused)
			{
				m_PlayTime += Time.time - m_PauseTime;
			}
			else if (m_State != State.Playing)
			{
				m_PlayTime = Time.time;
			}
			m_State = State.Playing;
		}

		public void Stop()
		{
			Resolve();
			if (m_State == State.Playing || m_State == State.Paused)
			{
				m_State = State.Stopped;
				m_StopTime = Time.time;
			}
			else if (m_State == State.NotStarted)
			{
				m_State = State.Stopped;
				m_StopTime = float.NegativeInfinity;
			}
		}

		public void Pause()
		{
			Resolve();
			if (m_State == State.Playing)
			{
				m_State = State.Paused;
				m_PauseTime = Time.time;
			}
		}

		public void Clear()
		{
			m_Emitted = 0;
			m_EmittedUntil = float.NegativeInfinity;
			if (m_State == State.Stopped) m_StopTime = float.NegativeInfinity;
		}

		/// <summary>
		/// Only adds to a count, and every emitted particle expires together one startLifetime
		/// after the latest Emit, whereas Unity gives each particle its own lifetime from its
		/// emission.
		/// </summary>
		public void Emit(int count)
		{
			m_Emitted += count;
			m_EmittedUntil = Time.time + m_StartLifetime;
		}
	}
}
