/*
 * Makes a RectTransform hop. Over m_Duration seconds it moves from its Awake position toward
 * m_HopOffset following m_HopCurve, and scales between squash and stretch following m_ScaleCurve.
 * It can then wait and repeat. All timing uses unscaled time.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIHopAnimation : MonoBehaviour
{
    public bool m_Loop = true;
    public float m_LoopDelay = 0;
    public bool m_AnimateOnAwake = true;
    public float m_Duration = 1.0f;
    public Vector2 m_HopOffset = Vector3.zero;
    public Vector3 m_SquashScale = Vector3.one;
    public Vector3 m_StretchScale = Vector3.one;
    /// <summary>
    /// By default the element reaches the full offset halfway through the hop and comes back down
    /// by the end.
    /// </summary>
    public AnimationCurve m_HopCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1.0f), new Keyframe(1, 0));
    /// <summary>
    /// Negative values squash the element and positive values stretch it; the default flat curve
    /// leaves its scale unchanged.
    /// </summary>
    public AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    
    private RectTransform m_RectTransform;
    private float m_Timer = 0;
    private Vector2 m_OriginPosition = Vector3.zero;
    private Vector3 m_OriginScale = Vector3.one;
    private bool m_IsAnimating = true;

    /// <summary>
    /// Restarts the hop from the beginning, whether or not looping is enabled.
    /// </summary>
    public void Hop()
    {
        m_IsAnimating = true;
        m_Timer = 0;
    }

    void OnValidate()
    {
        m_HopCurve.keys[0].time = 0;
        m_HopCurve.keys[0].value = 0;
        m_HopCurve.keys[m_HopCurve.keys.Length - 1].time = 0;
        m_HopCurve.keys[m_HopCurve.keys.Length - 1].value = 0;

        m_ScaleCurve.keys[0].time = 0;
        m_ScaleCurve.keys[0].value = 0;
        m_ScaleCurve.keys[m_ScaleCurve.keys.Length - 1].time = 0;
        m_ScaleCurve.keys[m_ScaleCurve.keys.Length - 1].value = 0;
    }

    void Awake()
    {
        m_RectTransform = GetComponent<RectTransform>();
        // The position and scale captured here are written over on every animated frame.
        m_OriginPosition = m_RectTransform.anchoredPosition;
        m_OriginScale = m_RectTransform.localScale;
        m_IsAnimating = m_AnimateOnAwake;

    }

    void Update()
    {
        if (!m_IsAnimating)
        {
            if (m_Loop)
            {
                // The timer is not reset when a hop ends, so the delay is measured from the start
                // of the last hop. With a duration of 1 and a delay of 3, hops start 3 s apart
                // with a 2 s pause between them. A delay no longer than the duration gives no
                // pause at all.
                m_Timer += Time.unscaledDeltaTime;
                if (m_Timer > m_LoopDelay)
                {
                    Hop();
                }
            }
            return;
        }

        m_Timer += Time.unscaledDeltaTime;
        if(m_Timer > m_Duration)
        {
            // The final frame still applies the curves below, with t slightly above 1.
            m_IsAnimating = false;
        }

        float heightThing = m_HopCurve.Evaluate(m_Timer / m_Duration);
        m_RectTransform.anchoredPosition = Vector2.Lerp(m_OriginPosition, m_OriginPosition + m_HopOffset, heightThing);

        float scaleThing = m_ScaleCurve.Evaluate(m_Timer / m_Duration);
        if(scaleThing < 0)
        {
            // The absolute value means a curve value of -1 gives full squash.
            m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_SquashScale, Mathf.Abs(scaleThing));
        }
        else
        {
            m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_StretchScale, scaleThing);
        }
    }
}
