using UnityEngine;

namespace Core
{
	/// <summary>
	/// Helpers for effects and models.
	/// </summary>
	public static class FXUtil
	{
		/// <summary>
		/// Scales go (and so everything under it) by scale.
		/// </summary>
		public static void Scale(GameObject go, float scale)
		{
			go.transform.localScale = go.transform.localScale * scale;
		}
	}
}
