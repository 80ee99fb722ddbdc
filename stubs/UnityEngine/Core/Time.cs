// Stand-in for UnityEngine.Time: frame time advanced by EngineLoop.Step with the step the host passes (never the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static double s_UnscaledTime;
		static double s_FixedTime;
		static float s_DeltaTime;
		static float s_UnscaledDeltaTime;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;
		static int s_FrameCount;
		static bool s_InFixedStep;

		internal static void Reset()
		{
			s_Time = 0;
			s_UnscaledTime = 0;
			s_FixedTime = 0;
			s_DeltaTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
			s_FrameCount = 0;
			s_InFixedStep = false;
		}

		internal static void BeginFrame(float dt)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_DeltaTime = dt * s_TimeScale;
			s_UnscaledTime += dt;
			s_Time += s_DeltaTime;
		}

		// True while a FixedUpdate step is due; during it deltaTime is fixedDeltaTime.
		internal static bool BeginFixedStep()
		{
			if (s_FixedDeltaTime <= 0f || s_FixedTime + s_FixedDeltaTime > s_Time + 1e-6)
			{
				return false;
			}
			s_FixedTime += s_FixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedStep()
		{
			s_InFixedStep = false;
		}

		public static float time
		{
			get { return s_InFixedStep ? (float)s_FixedTime : (float)s_Time; }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
		}

		public static float unscaledTime
		{
			get { return (float)s_UnscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value; }
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float realtimeSinceStartup
		{
			// realtimeSinceStartup here is the unscaled frame time, so it stays fixed within a
			// frame and moves only by the steps the host passes, unlike Unity, which reads the
			// real clock.
			get { return (float)s_UnscaledTime; }
		}
	}
}
