using UnityEngine;

namespace Core
{
	public struct Circle2D
	{
		public Vector2 center;
		public float radius;

		public Circle2D(Vector2 center, float radius)
		{
			this.center = center;
			this.radius = radius;
		}

		/// <summary>
		/// Where the ray meets the circle, nearest first; none when it misses.
		/// </summary>
		public Vector2[] Intersection(Ray2D ray)
		{
			Vector2 d = ray.direction.normalized;
			Vector2 f = ray.origin - center;
			float b = Vector2.Dot(f, d);
			float c = f.sqrMagnitude - radius * radius;
			float disc = b * b - c;
			if (disc < 0f)
			{
				return new Vector2[0];
			}
			float root = Mathf.Sqrt(disc);
			float t0 = -b - root, t1 = -b + root;
			if (t1 < 0f)
			{
				return new Vector2[0];
			}
			if (t0 < 0f || disc == 0f)
			{
				return new Vector2[] { ray.origin + d * t1 };
			}
			return new Vector2[] { ray.origin + d * t0, ray.origin + d * t1 };
		}
	}
}
