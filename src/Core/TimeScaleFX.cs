using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// A short change of game speed (a slow motion), on an object of its own that goes when it ends.
	/// While any are alive the slowest one scales the base time scale (see TimeScaleManager).
	/// </summary>
	public class TimeScaleFX : MonoBehaviour
	{
		private static readonly List<TimeScaleFX> s_Active = new List<TimeScaleFX>();

		public float m_TimeScale = 1f;
		public float m_Duration;
		public bool m_RealTime;

		private float m_Timer;

		/// <summary>
		/// Runs the game at timeScale for duration seconds, counted in real time if realTime, else in
		/// game time.
		/// </summary>
		public static TimeScaleFX SpawnTimeScaleFX(float timeScale, float duration, bool realTime)
		{
			TimeScaleFX fx = new GameObject("TimeScaleFX").AddComponent<TimeScaleFX>();
			fx.m_TimeScale = timeScale;
			fx.m_Duration = duration;
			fx.m_RealTime = realTime;
			TimeScaleManager.ApplyTimeScale();
			return fx;
		}

		/// <summary>
		/// The scale of the slowest live effect; 1 when there is none.
		/// </summary>
		public static float GetActiveTimeScale()
		{
			float timeScale = 1f;
			foreach (TimeScaleFX fx in s_Active)
			{
				timeScale = Mathf.Min(timeScale, fx.m_TimeScale);
			}
			return timeScale;
		}

		private void OnEnable()
		{
			s_Active.Add(this);
			TimeScaleManager.ApplyTimeScale();
		}

		private void OnDisable()
		{
			s_Active.Remove(this);
			TimeScaleManager.ApplyTimeScale();
		}

		private void Update()
		{
			m_Timer += m_RealTime ? Time.unscaledDeltaTime : Time.deltaTime;
			if (m_Timer >= m_Duration)
			{
				Destroy(gameObject);
			}
		}
	}
}
