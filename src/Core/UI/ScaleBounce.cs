using UnityEngine;

namespace Core.UI
{
	/// <summary>
	/// Keeps its target transforms gently bouncing in scale, to draw the eye to them.
	/// </summary>
	public class ScaleBounce : MonoBehaviour
	{
		public Transform[] m_TargetTransforms = new Transform[0];
		public float m_Amplitude = 0.1f;
		public float m_Period = 1f;

		private float m_Timer;

		private void Update()
		{
			m_Timer = Util.Mod(m_Timer + Time.unscaledDeltaTime, m_Period);
			float scale = 1f + m_Amplitude * Mathf.Abs(Mathf.Sin(m_Timer / m_Period * Mathf.PI));
			foreach (Transform t in m_TargetTransforms)
			{
				if (t != null)
				{
					t.localScale = Vector3.one * scale;
				}
			}
		}
	}
}
