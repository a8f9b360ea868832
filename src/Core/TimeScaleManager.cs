using UnityEngine;

namespace Core
{
	/// <summary>
	/// Owns Time.timeScale: the game speed (the base time scale) times the slowest live TimeScaleFX
	/// while nothing holds a pause, else 0. Get() is the live instance, if a scene has one; the base
	/// time scale and the effects apply without one too.
	/// </summary>
	public class TimeScaleManager : MonoBehaviour
	{
		private static TimeScaleManager s_Instance;
		private static float s_BaseTimeScale = 1f;

		private int m_PauseCount;

		public static TimeScaleManager Get()
		{
			return s_Instance;
		}

		public static void SetBaseTimeScale(float timeScale)
		{
			s_BaseTimeScale = timeScale;
			ApplyTimeScale();
		}

		public static float GetBaseTimeScale()
		{
			return s_BaseTimeScale;
		}

		/// <summary>
		/// The time scale sound plays at: the game's, except that a pause does not slow it.
		/// </summary>
		public static float GetAudioTimeScale()
		{
			return s_BaseTimeScale * TimeScaleFX.GetActiveTimeScale();
		}

		/// <summary>
		/// Holds a pause until the matching UnPause.
		/// </summary>
		public void Pause()
		{
			m_PauseCount++;
			ApplyTimeScale();
		}

		public void UnPause()
		{
			if (m_PauseCount > 0)
			{
				m_PauseCount--;
			}
			ApplyTimeScale();
		}

		/// <summary>
		/// This frame's time, unaffected by the time scale.
		/// </summary>
		public float RealDeltaTime()
		{
			return Time.unscaledDeltaTime;
		}

		private static bool IsPaused()
		{
			return s_Instance != null && s_Instance.m_PauseCount > 0;
		}

		internal static void ApplyTimeScale()
		{
			Time.timeScale = IsPaused() ? 0f : GetAudioTimeScale();
		}

		private void Awake()
		{
			s_Instance = this;
			ApplyTimeScale();
		}

		private void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
				ApplyTimeScale();
			}
		}
	}
}
