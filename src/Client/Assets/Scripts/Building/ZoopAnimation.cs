/*
 * Shows or hides an object with a short scale pop, plus a fade for UI objects, over ZOOP_DURATION
 * seconds of unscaled time. The static StartZoop and StopZooping route to the object's component,
 * or just toggle activation when it has none. ZoopEvent keeps the object active in either
 * direction and records the target state and scales. Update advances the scale each frame.
 * EndCurrentZoop snaps to the end, deactivates when hiding, and fires the stored callback only on
 * a natural finish.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ZoopAnimation : MonoBehaviour {
  public static readonly float ZOOP_DURATION = 0.15f;
  private static readonly float ZOOP_SCALE = 0.95f;

  public UITintable m_Fade = null;
  public Vector3 m_LocalScale = Vector3.one;
  public Transform m_ScaleTarget = null;

  private bool m_ActiveAfterZoop = false;
  private bool m_IsZooping = false;
  private float m_ZoopTimer = 0;
  private AnimationCurve m_ZoopCurve = null;
  private Vector3 m_OriginScale = Vector3.zero;
  private Vector3 m_DestinationScale = Vector3.zero;
  private System.Action m_OnComplete = null;

  /// <summary>
  /// Overshoots to 1.70 at 88% of the duration before settling at 1, which gives the pop on show;
  /// hiding uses the plain linear curve below.
  /// </summary>
  private AnimationCurve m_DefaultCurveIn = new AnimationCurve(
    new Keyframe( 0.00f, 0.00f ),
    new Keyframe( 0.88f, 1.70f ),
    new Keyframe( 1.00f, 1.00f )
  );

  private AnimationCurve m_DefaultCurveOut = AnimationCurve.Linear( 0, 0, 1, 1 );

  public static void StopZooping( GameObject gameObject ) {
    var zoop = gameObject.GetComponent<ZoopAnimation>();
    if ( zoop == null ) {
      return;
    }

    zoop.EndCurrentZoop( true );
  }

  public static void StartZoop( GameObject gameObject, bool active, System.Action onComplete = null ) {
    var zoop = gameObject.GetComponent<ZoopAnimation>();
    // If there's no zoop, just toggle the object immediately.
    if ( zoop == null ) {
      if ( onComplete != null ) {
        onComplete();
      }
      gameObject.SetActive( active );
      return;
    }

    zoop.m_OnComplete = onComplete;
    zoop.ZoopEvent( active );
  }

  /// <summary>
  /// Checks this object and its parents, so a child reports true while any ancestor is mid-zoop.
  /// </summary>
  public static bool CheckForZoop( GameObject gameObject ) {
    var zoops = gameObject.GetComponentsInParent<ZoopAnimation>();
    foreach ( ZoopAnimation zoop in zoops ) {
      if ( zoop.IsZooping() ) {
        return true;
      }
    }
    return false;
  }

  public bool IsZooping() {
    return m_IsZooping;
  }

  public void ToggleZoopEvent() {
    bool isActive = !this.gameObject.activeSelf;
    ZoopEvent( isActive );
  }

  public void ZoopEvent( bool active, bool forceReAnimate = false ) {
    ZoopEvent( active, ZOOP_SCALE, ( active ) ? m_DefaultCurveIn : m_DefaultCurveOut, forceReAnimate );
  }

  public void ZoopEvent( bool active, float zoopScale, AnimationCurve curve, bool forceReAnimate = false ) {
    // Returns early when a zoop is already heading to the same state, or when idle and already in
    // that state unless forceReAnimate is set. In the idle case a pending m_OnComplete still runs,
    // so a StartZoop caller still gets its callback.
    if ( ( m_IsZooping == true && m_ActiveAfterZoop == active ) ||
      ( forceReAnimate == false && ( m_IsZooping == false && this.gameObject.activeSelf == active ) ) ) {
      if ( m_IsZooping == false && m_OnComplete != null ) {
        var onComplete = m_OnComplete;
        m_OnComplete = null;
        onComplete();
      }
      return;
    }
    // Any zoop heading the other way ends as interrupted: its scale snaps to the end, and
    // m_OnComplete, just set by StartZoop, is kept for this new zoop.
    this.EndCurrentZoop( true );

    // Make sure this type of zooping supercedes blooping.
    UIButtonBloop.StopBlooping( this.gameObject );
    BloopAnimation.StopBlooping( this.gameObject );

    // Assume we want to fade if we're a UI object
    if ( m_Fade == null && this.GetComponent<RectTransform>() != null ) {
      m_Fade = this.gameObject.GetComponent<UITintable>();

      if ( m_Fade == null ) {
        m_Fade = this.gameObject.AddComponent<UITintable>();
      }
    }

    if ( m_ScaleTarget == null ) {
      m_ScaleTarget = this.transform;
    }

    this.gameObject.SetActive( true );
    m_ActiveAfterZoop = active;
    m_IsZooping = true;
    m_ZoopTimer = 0;
    m_ZoopCurve = curve;

    // With ZOOP_SCALE 0.95 and m_LocalScale of one, showing scales from 0.95 to 1 and hiding from
    // 1 to 0.95.
    if ( active ) {
      // If we're activating, we want to scale from lower to higher
      m_OriginScale = Vector3.one * zoopScale;
      m_DestinationScale = m_LocalScale;

      // Only set fade stuff if it's attached
      if ( m_Fade != null ) {
        m_Fade.SetAlpha( 0 );
        m_Fade.StartFadeIn( ZoopAnimation.ZOOP_DURATION );
      }
    } else {
      // If we're deactivating, we want to scale from higher to lower
      m_OriginScale = m_LocalScale;
      m_DestinationScale = Vector3.one * zoopScale;

      // Only set fade stuff if it's attached
      if ( m_Fade != null ) {
        m_Fade.SetAlpha( 1 );
        m_Fade.StartFadeOut( ZoopAnimation.ZOOP_DURATION );
      }
    }
  }

  private void Update() {
    if ( m_IsZooping == true ) {
      m_ZoopTimer += Time.unscaledDeltaTime;
      // After ending, this frame still writes a scale from the clamped progress of 1. Both default
      // curves evaluate to 1 there, which equals m_DestinationScale.
      if ( m_ZoopTimer > ZOOP_DURATION ) {
        EndCurrentZoop( false );
      }
      float zoopProgress = Mathf.Clamp01( m_ZoopTimer / ZOOP_DURATION );
      if ( m_ZoopCurve != null ) {
        zoopProgress = m_ZoopCurve.Evaluate( zoopProgress );
      }
      m_ScaleTarget.localScale = Vector3.LerpUnclamped( m_OriginScale, m_DestinationScale, zoopProgress );
    }
  }

  private void EndCurrentZoop( bool interrupted ) {
    if ( m_IsZooping != true ) {
      return;
    }

    m_IsZooping = false;

    if ( m_ActiveAfterZoop != true ) {
      this.gameObject.SetActive( false );
    }

    m_ScaleTarget.localScale = m_DestinationScale;

    if ( m_Fade != null ) {
      m_Fade.ImmediatelyFinishFade();
    }

    if ( interrupted == false && m_OnComplete != null ) {
      m_OnComplete();
      m_OnComplete = null;
    }
  }
}
