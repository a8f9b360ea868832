using UnityEngine;

namespace Core
{
	/// <summary>
	/// Helpers for debug messages.
	/// </summary>
	public static class DebugUtil
	{
		/// <summary>
		/// The object's path from its root, such as "Battle/Hero/Body".
		/// </summary>
		public static string GetScenePath(GameObject go)
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent)
			{
				path = t.name + "/" + path;
			}
			return path;
		}
	}
}
