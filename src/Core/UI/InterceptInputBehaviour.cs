using System.Collections.Generic;
using UnityEngine;

namespace Core.UI
{
	/// <summary>
	/// Marks a UI area (a popup, a blocker) that takes the taps on it from whatever lies below.
	/// </summary>
	public class InterceptInputBehaviour : MonoBehaviour
	{
		private static readonly List<InterceptInputBehaviour> s_Active = new List<InterceptInputBehaviour>();

		/// <summary>
		/// Whether an enabled interceptor covers the screen point; one without a RectTransform covers
		/// the whole screen.
		/// </summary>
		public static bool IgnoreInput(Vector3 screenPosition)
		{
			foreach (InterceptInputBehaviour intercept in s_Active)
			{
				RectTransform rt = intercept.transform as RectTransform;
				if (rt == null || Util.ScreenRectForRectTransform(rt).Contains(screenPosition))
				{
					return true;
				}
			}
			return false;
		}

		private void OnEnable()
		{
			s_Active.Add(this);
		}

		private void OnDisable()
		{
			s_Active.Remove(this);
		}
	}
}
