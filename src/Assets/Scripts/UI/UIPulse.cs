/*
 * Loops an Image's alpha between m_AlphaMax and m_AlphaMin over each 1.25 s period.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPulse : MonoBehaviour
{
    private static readonly float PULSE_PERIOD = 1.25f;

    public float m_AlphaMin = 0;
    public float m_AlphaMax = 1;

    private Image m_Image;
    private float m_Timer = 0;

    void Start()
    {
        m_Image = GetComponent<Image>();
    }

    void LateUpdate()
    {
        m_Timer = Core.Util.Mod(m_Timer + Time.deltaTime, PULSE_PERIOD);

        float half = PULSE_PERIOD * 0.5f;
        // t goes 1 at 0 s, 0 at 0.625 s and back to 1 at 1.25 s.
        float t = Mathf.Abs(m_Timer - half) / half;

        UITintable.SetBaseColor(m_Image, Core.Util.NewColor(m_Image.color, Mathf.Lerp(m_AlphaMin, m_AlphaMax, t)));
    }
}
