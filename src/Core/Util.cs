using UnityEngine;

namespace Core
{
	public static partial class Util
	{
		/// <summary>
		/// The ground-plane (x, z) part of a vector.
		/// </summary>
		public static Vector2 Vector3To2(Vector3 v)
		{
			return new Vector2(v.x, v.z);
		}
	}
}
