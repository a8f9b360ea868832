using System;
using UnityEngine;

/// <summary>
/// Transform helpers used by the loading screen and UI.
/// </summary>
public static class TransformExtensions
{
	/// <summary>
	/// Calls action on the transform and on every transform below it.
	/// </summary>
	public static void ApplyRecursively(this Transform transform, Action<Transform> action)
	{
		action(transform);
		foreach (Transform child in transform)
		{
			child.ApplyRecursively(action);
		}
	}
}
