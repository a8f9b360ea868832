using UnityEngine;

/// <summary>
/// Activates its target GameObject once the delay (in seconds) has passed.
/// </summary>
public class DelayedEnable : MonoBehaviour
{
    public float m_Delay;
    public GameObject m_Target;

    private float m_Timer;

    private void Update()
    {
        if (m_Target == null)
        {
            return;
        }

        m_Timer += Time.deltaTime;
        if (m_Timer >= m_Delay)
        {
            m_Target.SetActive(true);
            enabled = false;
        }
    }
}
