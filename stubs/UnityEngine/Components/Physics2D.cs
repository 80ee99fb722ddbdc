// Stand-in for UnityEngine.Physics2D: point queries against the enabled 2D colliders on active objects.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		// Colliders containing the point, sorted by increasing z.
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth, float maxDepth)
		{
			List<Collider2D> found = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!c.isActiveAndEnabled) continue;
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float z = c.transform.position.z;
				if (z < minDepth || z > maxDepth) continue;
				// Trigger colliders are always included here, whereas Unity includes them only
				// while Physics2D.queriesHitTriggers is true, which is its default.
				if (c.OverlapPoint(point)) found.Add(c);
			}
			List<Collider2D> sorted = new List<Collider2D>();
			foreach (Collider2D c in found)
			{
				int i = 0;
				float z = c.transform.position.z;
				while (i < sorted.Count && sorted[i].transform.position.z <= z) i++;
				sorted.Insert(i, c);
			}
			return sorted.ToArray();
		}

		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
		{
			return OverlapPointAll(point, layerMask, float.NegativeInfinity, float.PositiveInfinity);
		}

		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			return OverlapPointAll(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
		}

		// The overlapping collider with the lowest z, or null.
		public static Collider2D OverlapPoint(Vector2 point, int layerMask, float minDepth, float maxDepth)
		{
			Collider2D[] all = OverlapPointAll(point, layerMask, minDepth, maxDepth);
			return all.Length > 0 ? all[0] : null;
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask)
		{
			return OverlapPoint(point, layerMask, float.NegativeInfinity, float.PositiveInfinity);
		}

		public static Collider2D OverlapPoint(Vector2 point)
		{
			return OverlapPoint(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
		}
	}
}
