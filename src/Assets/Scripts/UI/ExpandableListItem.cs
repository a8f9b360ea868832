/*
 * Expands and collapses a list row between a closed and an open size, and shows the hidden content
 * only while open. ToggleState and SetState both record a target state and then run
 * SetStateRoutine. That routine marks the item as in transition and sets the base rect straight to
 * its final size. It then tweens the visible rect with DOTween, or sets it at once for instant
 * changes, and records the real state after the same delay. Each request also asks any ScrollBox
 * above the item to re-sort.
 */
using DG.Tweening;

public class ExpandableListItem : UnityEngine.MonoBehaviour {

    [UnityEngine.SerializeField]
    private UnityEngine.RectTransform m_RectTrans;

    [UnityEngine.SerializeField]
    private UnityEngine.RectTransform m_RectBase;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_HiddenExpandContent;

    [UnityEngine.SerializeField]
    private UnityEngine.Vector2 m_OpenPos;

    [UnityEngine.SerializeField]
    private UnityEngine.Vector2 m_ClosedPos;

    /// <summary>
    /// The actual state; it is inTransition while SetStateRoutine is between its start and its
    /// final assignment.
    /// </summary>
    private MenuState m_CurrentState = MenuState.closed;

    /// <summary>
    /// The requested state, set before the routine starts, so IsOpen is true as soon as opening is
    /// asked for.
    /// </summary>
    private MenuState m_CurrentTargetState = MenuState.closed;

    private void Awake() {
        // Starting with an instant close puts the rect at its closed size and hides the extra
        // content before the first frame.
        SetState( MenuState.closed, true );
    }

    public bool IsOpen() {
        return ( m_CurrentTargetState == MenuState.open || m_CurrentState == MenuState.open );
    }

    public void ToggleState() {
        // While the state is inTransition neither branch runs, so a toggle during the 0.08 s
        // animation only re-sorts the box.
        if ( m_CurrentState == MenuState.closed ) {
            m_CurrentTargetState = MenuState.open;
            StopCoroutine( "SetStateRoutine" );
            StartCoroutine( SetStateRoutine( MenuState.open, false ) );
        } else if ( m_CurrentState == MenuState.open ) {
            m_CurrentTargetState = MenuState.closed;
            StopCoroutine( "SetStateRoutine" );
            StartCoroutine( SetStateRoutine( MenuState.closed, false ) );
        }

        SortBox();
    }

    public void SetState( MenuState m, bool instant ) {
        m_CurrentTargetState = m;
        StopCoroutine( "SetStateRoutine" );
        // On an inactive object only the target is recorded: the rect sizes stay as they were and
        // no re-sort happens.
        if ( !gameObject.activeInHierarchy ) {
            return;
        }

        StartCoroutine( SetStateRoutine( m, instant ) );

        SortBox();
    }

    private void SortBox() {
        if ( GetComponentInParent<ScrollBox>() != null ) {
            GetComponentInParent<ScrollBox>().Sort( false );
        }
    }

    private System.Collections.IEnumerator SetStateRoutine( MenuState m, bool instant ) {
        // A second request made mid-animation returns here without resizing anything, although its
        // target state was already stored.
        if ( m_CurrentState != MenuState.inTransition ) {
            m_CurrentState = MenuState.inTransition;

            float waitTime = instant ? 0f : 0.08f;
            switch ( m ) {
                case MenuState.open:
                    // The coroutine runs up to its first yield inside StartCoroutine, so the base
                    // rect already has its final size when SortBox runs next.
                    m_RectBase.sizeDelta = m_OpenPos;
                    if ( instant ) {
                        m_RectTrans.sizeDelta = m_OpenPos;
                    } else {
                        m_RectTrans.DOSizeDelta( m_OpenPos, waitTime ).OnComplete( () => { if ( m_HiddenExpandContent ) { m_HiddenExpandContent.SetActive( true ); } } );
                    }
                    // Content is shown at the start of opening as well as in the tween's
                    // completion callback; when closing it is hidden at the start.
                    if ( m_HiddenExpandContent ) {
                        m_HiddenExpandContent.SetActive( true );
                    }
                    break;
                case MenuState.closed:
                    m_RectBase.sizeDelta = m_ClosedPos;
                    if ( instant ) {
                        m_RectTrans.sizeDelta = m_ClosedPos;
                    } else {
                        m_RectTrans.DOSizeDelta( m_ClosedPos, waitTime ).OnComplete( () => { if ( m_HiddenExpandContent ) { m_HiddenExpandContent.SetActive( false ); } } );
                    }
                    if ( m_HiddenExpandContent ) {
                        m_HiddenExpandContent.SetActive( false );
                    }
                    break;
            }

            if ( waitTime > 0f ) {
                yield return new UnityEngine.WaitForSeconds( waitTime );
            }
            // Set only after waiting as long as the tween lasts; an instant change completes
            // within the same call.
            m_CurrentState = m;
        }
    }

    public enum MenuState {
        inTransition,
        open,
        closed
    }
}
