/*
 * Gives a pressed UI element a short squash. On pointer down, the target shrinks from its resting
 * scale to a fraction of it over BLOOP_DURATION, stays small while held, and eases back after
 * release or exit. The state lives in three flags, m_BloopIn, m_Hold and m_BloopOut. m_Timer
 * measures each phase in unscaled time, so the effect runs even when game time is paused, and
 * m_LocalScale keeps the resting scale that is restored at the end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
public class UIButtonBloop : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    private static readonly float BLOOP_DURATION = 0.1f;
    private static readonly float BLOOP_SCALE = 0.95f;
	/// <summary>
	/// At 0.995 a press on a button that is not interactable gives only a faint response, compared
	/// with 0.95 (95 percent) for a live button.
	/// </summary>
	private static readonly float NOT_INTERACTABLE_BLOOP_SCALE = 0.995f;

    private bool m_Hold = false;

    private bool m_BloopIn = false;
    private bool m_BloopOut = false;
    private float m_Timer = 0;
    private float m_BloopScale = 0;
    /// <summary>
    /// Captured only at the start of a fresh bloop, so a scale taken mid-animation is never treated
    /// as the resting scale.
    /// </summary>
    private Vector3 m_LocalScale = Vector3.one;

    public Transform m_TransformToBloop;
	public Button m_InheritInteractableFrom;
    /// <summary>
    /// Counted down in scaled time. While it is above zero, pointer presses are ignored.
    /// </summary>
    public float ignoreOnInstantiateTime = 0.0f;
    
    public static void StopBlooping(GameObject gameObject)
    {
        UIButtonBloop bloop = gameObject.GetComponent<UIButtonBloop>();
        if(bloop == null)
        {
            return;
        }

        bloop.EndCurrentBloop();
    }

    public void BloopEvent(float scale)
    {
        // Does nothing while the button is held or already shrinking.
        if(m_Hold) return;
        if(m_BloopIn) return;

        if(m_TransformToBloop == null)
        {
            m_TransformToBloop = transform;
        }

        // Stops other scale animations on the same object so they do not fight this one.
        BloopAnimation.StopBlooping(m_TransformToBloop.gameObject);
        ZoopAnimation.StopZooping(m_TransformToBloop.gameObject);

        // If this interrupts the ease-back, the timer is mirrored so the shrink resumes from the
        // current size. For example, 0.03 s into the ease-back becomes 0.07 s into the shrink,
        // which is the same point on the 0.1 s curve.
        if (m_BloopOut)
        {
            m_BloopOut = false;
            m_Timer = Mathf.Max(0, BLOOP_DURATION - m_Timer);
        }
        else
        {
            m_LocalScale = m_TransformToBloop.localScale;
            m_Timer = 0;
        }
        
        m_BloopIn = true;
        m_BloopScale = scale;
    }

    public void BloopEvent()
	{
		// With no linked button the bloop is always full. A linked button that is inactive or not
		// interactable gets the faint scale instead.
		if (m_InheritInteractableFrom == null || (m_InheritInteractableFrom.isActiveAndEnabled && m_InheritInteractableFrom.interactable))
			BloopEvent(BLOOP_SCALE);
		else
			BloopEvent(NOT_INTERACTABLE_BLOOP_SCALE);
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        if (ignoreOnInstantiateTime > 0)
            return;

        BloopEvent();
        // m_Hold is set after BloopEvent because BloopEvent returns early while m_Hold is true.
        m_Hold = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_Hold = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_Hold = false;
    }

    void OnDisable()
    {
        m_Hold = false;
        // Disabling the component snaps the target back to its resting scale.
        EndCurrentBloop();
    }

    void Update()
    {
        if(ignoreOnInstantiateTime > 0f) {
            ignoreOnInstantiateTime -= Time.deltaTime;
        }

        if(m_BloopIn)
        {
            m_Timer += Time.unscaledDeltaTime;
            // Vector3.Lerp clamps t to 0..1, so overshooting the duration on the last frame still
            // lands exactly on the shrunk scale.
            m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale, m_LocalScale * m_BloopScale, m_Timer / BLOOP_DURATION);
            if(m_Timer > BLOOP_DURATION)
            {
                m_BloopIn = false;
                m_BloopOut = true;
                m_Timer = 0;
            }
        }
        else if(m_Hold)
        {
            // This branch only runs after the shrink has finished, so the target holds at the
            // shrunk scale until release. The ease-back then starts.
            m_TransformToBloop.localScale = m_LocalScale * m_BloopScale;
        }
        else if(m_BloopOut)
        {
            m_Timer += Time.unscaledDeltaTime;
            m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale * m_BloopScale, m_LocalScale, m_Timer / BLOOP_DURATION);
            if(m_Timer > BLOOP_DURATION)
            {
                m_BloopOut = false;
                m_Timer = 0;
            }
        }
    }

    private void EndCurrentBloop()
    {
        // If nothing is in progress the scale is left alone, so the stored resting scale is not
        // applied again.
        if(!m_BloopIn && !m_Hold && !m_BloopOut)
        {
            return;
        }

        m_BloopIn = false;
        m_BloopOut = false;

        m_Hold = false;

        m_TransformToBloop.localScale = m_LocalScale;
    }
}
