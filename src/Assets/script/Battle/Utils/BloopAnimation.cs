/*
 * Plays a short squash on a transform. Its scale eases over 0.1 s from the stored rest scale to
 * rest × factor, then back again, using unscaled time so it still runs while the game is paused.
 * The static helpers look up the component on a GameObject and do nothing if it is absent.
 * Starting a bloop stops any UIButtonBloop or Zoop animation on the same object.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class BloopAnimation : MonoBehaviour {
    /// <summary>
    /// If this is unset, the component's own transform is used from the first bloop onward.
    /// </summary>
    public Transform m_TransformToBloop;
    private static readonly float BLOOP_DURATION = 0.1f;
    private static readonly float BLOOP_SCALE = 0.9f;

    private bool m_BloopIn;
    private bool m_BloopOut;
    private float m_Timer;
    private float m_BloopScale;
    /// <summary>
    /// This is captured only when a bloop starts from idle, so restarting during the grow-back
    /// phase keeps the original rest scale.
    /// </summary>
    private Vector3 m_LocalScale = Vector3.one;

    #region Public Methods

    public static void StopBlooping(GameObject gameObject) {
        BloopAnimation bloopAnimation = gameObject.GetComponent<BloopAnimation>();
        if (bloopAnimation == null) { return; }

        bloopAnimation.EndCurrentBloop();
    }

    public static void StartBloop(GameObject gameObject, float scale) {
        BloopAnimation bloopAnimation = gameObject.GetComponent<BloopAnimation>();
        if (bloopAnimation == null) { return; }

        bloopAnimation.BloopEvent(scale);
    }

    public static void StartBloop(GameObject gameObject) {
        StartBloop(gameObject, BLOOP_SCALE);
    }

    public void BloopEvent(float scale) {
        // A request made during the shrink phase is ignored; it neither restarts the bloop nor
        // changes its scale.
        if (m_BloopIn) {
            return;
        }

        if (m_TransformToBloop == null) {
            m_TransformToBloop = transform;
        }

        UIButtonBloop.StopBlooping(m_TransformToBloop.gameObject);
        ZoopAnimation.StopZooping(m_TransformToBloop.gameObject);

        if (m_BloopOut) {
            m_BloopOut = false;
            // Reversing mid grow-back maps elapsed time t to 0.1 − t into the shrink phase, so the
            // scale continues from where it is. Example: at 0.03 s the scale is 30% back toward
            // rest; a timer of 0.07 gives the same point.
            m_Timer = Mathf.Max(0, BLOOP_DURATION - m_Timer);
        }
        else {
            m_LocalScale = m_TransformToBloop.localScale;
            m_Timer = 0;
        }

        m_BloopIn = true;
        m_BloopScale = scale;
    }

    public void BloopEvent() {
        BloopEvent(BLOOP_SCALE);
    }

    #endregion

    #region MonoBehaviour API

    private void Update() {
        if (m_BloopIn) {
            m_Timer += Time.unscaledDeltaTime;
            // Vector3.Lerp clamps the fraction to 1, so a frame that overshoots the duration holds
            // the full shrink.
            m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale, m_LocalScale * m_BloopScale, m_Timer / BLOOP_DURATION);

            if (m_Timer > BLOOP_DURATION) {
                m_BloopIn = false;
                m_BloopOut = true;
                m_Timer = 0;
            }
        }
        else if (m_BloopOut) {
            m_Timer += Time.unscaledDeltaTime;
            m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale * m_BloopScale, m_LocalScale, m_Timer / BLOOP_DURATION);

            if (m_Timer > BLOOP_DURATION) {
                m_BloopOut = false;
                m_Timer = 0;
            }
        }
    }

    #endregion

    /// <summary>
    /// Snaps the transform straight back to its rest scale; does nothing when no bloop is running.
    /// </summary>
    private void EndCurrentBloop() {
        if (!m_BloopIn && !m_BloopOut) {
            return;
        }

        m_BloopIn = false;
        m_BloopOut = false;
        m_TransformToBloop.localScale = m_LocalScale;
    }
}
