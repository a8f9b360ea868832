/*
 * Moves, turns and optionally scales the object from its start pose toward m_Target over
 * m_AnimationDuration seconds after m_Delay, shaped by m_AnimationCurve. Start records the origin
 * pose. OnEnable restarts the timer and applies the first frame, but only after Start has run. A
 * non-looping run ends by firing m_OnComplete once, then destroys or disables the object.
 */
using UnityEngine;

public class Zinger : MonoBehaviour {
  public Transform m_Target = null;
  public bool m_Loop = false;
  public float m_AnimationDuration = 1.0f;
  public bool m_DestroyOnComplete = false;
  public AnimationCurve m_AnimationCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );
  public float m_Delay = 0.0f;
  public float m_AnimationArc = 0.0f;
  public bool m_AnimateScale = false;
  public float m_StartScale = 1.0f;
  public float m_EndScale = 1.0f;
  [System.NonSerialized]
  public System.Action m_OnComplete = null;

  private Vector3 m_OriginPosition = Vector3.zero;
  private Quaternion m_OriginRotation = Quaternion.identity;
  private Vector3 m_OriginScale = Vector3.zero;
  private bool m_Initialized = false;
  private float m_Timer = 0.0f;

  private void Start() {
    m_OriginPosition = this.transform.position;
    m_OriginRotation = this.transform.rotation;
    m_OriginScale = this.transform.localScale;
    m_Initialized = true;
  }

  void OnEnable() {
    if ( m_Initialized != false ) {
      m_Timer = 0.0f;
      Update();
    }
  }

  void Update() {
    m_Timer += Time.deltaTime;
    if ( m_Timer < m_Delay ) {
      return;
    }
    float timer = m_Timer - m_Delay;

    // Progress is the time past the delay divided by the duration, clamped to 0..1 before the
    // curve. For example, a delay of 0.5, a duration of 1 and an m_Timer of 1.0 give 0.5.
    float curve = m_AnimationCurve.Evaluate( Mathf.Clamp01( timer / m_AnimationDuration ) );
    this.transform.position = Core.Util.LerpArc2( m_OriginPosition, m_Target.position, m_AnimationArc, curve );
    this.transform.rotation = Quaternion.Slerp( m_OriginRotation, m_Target.rotation, curve );
    this.transform.localScale = m_OriginScale * Mathf.LerpUnclamped( m_StartScale, m_EndScale, curve );

    // Looping wraps the timer over delay plus duration, so each cycle waits out the delay again
    // and m_OnComplete never fires.
    if ( m_Loop == true ) {
      m_Timer = m_Timer % ( m_AnimationDuration + m_Delay );
    } else if ( timer > m_AnimationDuration ) {
      if ( m_OnComplete != null ) {
        m_OnComplete();
        m_OnComplete = null;
      }
      if ( m_DestroyOnComplete == true ) {
        Destroy( this.gameObject );
      } else {
        this.enabled = false;
      }
    }
  }
}
