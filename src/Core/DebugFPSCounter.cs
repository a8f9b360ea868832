using UnityEngine;

namespace Core
{
	/// <summary>
	/// Keeps frame-rate figures since the last reset: the shortest (m_High) and longest (m_Low) frame
	/// times, and how long frames ran above 5, 10, 15 and 30 frames a second.
	/// </summary>
	public class DebugFPSCounter : MonoBehaviour
	{
		protected float m_Low = 0.01f;
		protected float m_High = 0.1f;
		protected float m_TimeSinceStart;
		protected float m_TimeSpentAbove5FPS;
		protected float m_TimeSpentAbove10FPS;
		protected float m_TimeSpentAbove15FPS;
		protected float m_TimeSpentAbove30FPS;

		private void Update()
		{
			float frameTime = Time.unscaledDeltaTime;
			m_High = Mathf.Min(m_High, frameTime);
			m_Low = Mathf.Max(m_Low, frameTime);
			m_TimeSinceStart += frameTime;
			if (frameTime < 1f / 5f)
			{
				m_TimeSpentAbove5FPS += frameTime;
			}
			if (frameTime < 1f / 10f)
			{
				m_TimeSpentAbove10FPS += frameTime;
			}
			if (frameTime < 1f / 15f)
			{
				m_TimeSpentAbove15FPS += frameTime;
			}
			if (frameTime < 1f / 30f)
			{
				m_TimeSpentAbove30FPS += frameTime;
			}
		}
	}
}
