// Stand-in for UnityEngine.Random: seeded pseudo-random numbers backed by System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static int s_Seed = Environment.TickCount;
		private static System.Random s_Rng = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		public static void InitState(int newSeed)
		{
			s_Seed = newSeed;
			// Numbers come from System.Random, so a given seed yields a different sequence here
			// than the same seed gives in Unity.
			s_Rng = new System.Random(newSeed);
		}

		// Inclusive [0, 1].
		public static float value
		{
			get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); }
		}

		// Float range: both ends inclusive.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Int range: max exclusive; with max < min the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max > min) return min + (int)(NextUInt((uint)((long)max - min)));
			return min - (int)(NextUInt((uint)((long)min - max)));
		}

		private static uint NextUInt(uint range)
		{
			return (uint)(s_Rng.NextDouble() * range) % range;
		}

		[Obsolete("Use Random.Range instead")]
		public static float RandomRange(float min, float max) { return Range(min, max); }

		[Obsolete("Use Random.Range instead")]
		public static int RandomRange(int min, int max) { return Range(min, max); }

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Rng.NextDouble() * Math.PI * 2.0;
				double r = Math.Sqrt(s_Rng.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = s_Rng.NextDouble() * 2.0 - 1.0;
				double angle = s_Rng.NextDouble() * Math.PI * 2.0;
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r), (float)z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				float r = (float)Math.Pow(s_Rng.NextDouble(), 1.0 / 3.0);
				return onUnitSphere * r;
			}
		}
	}
}
