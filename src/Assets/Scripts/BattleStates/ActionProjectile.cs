using UnityEngine;

/// <summary>
/// A projectile of an action: flies from its origin to its destination in the given time along an arc
/// of the given height, facing where it goes, and is removed on impact.
/// </summary>
public class ActionProjectile : MonoBehaviour
{
	private Vector3 m_From;
	private Vector3 m_To;
	private float m_Arc;
	private float m_Duration;
	private float m_Timer;
	private bool m_Flying;

	public void setup(Vector3 from, Vector3 to, float arc, float time)
	{
		m_From = from;
		m_To = to;
		m_Arc = arc;
		m_Duration = time;
		m_Timer = 0f;
		m_Flying = true;

		transform.position = from;
		if(to != from)
		{
			transform.rotation = Quaternion.LookRotation(to - from);
		}
	}

	public void impact()
	{
		m_Flying = false;
		transform.position = m_To;
		Destroy(gameObject);
	}

	private void Update()
	{
		if(!m_Flying)
		{
			return;
		}

		m_Timer += Time.deltaTime;
		float t = m_Duration > 0f ? Mathf.Clamp01(m_Timer / m_Duration) : 1f;

		Vector3 position = Vector3.Lerp(m_From, m_To, t) + Vector3.up * (m_Arc * 4f * t * (1f - t));
		if(position != transform.position)
		{
			transform.rotation = Quaternion.LookRotation(position - transform.position);
		}
		transform.position = position;
	}
}
