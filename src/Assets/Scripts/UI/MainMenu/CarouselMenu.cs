/// <summary>
/// A horizontal carousel that positions elements around a fractional position, m_WholeIndex plus
/// m_DeltaIndex, and scales them by their distance from it. Each Update reads mouse input, then
/// advances the position, then lays out every element. The position moves either by integrating
/// drag velocity or, while coasting, by interpolating toward a target index. Releasing a drag
/// averages recent velocities, turns them into a decelerated coasting distance and picks the final
/// index from it; ScrollToIndex sets up the same kind of coast directly. Setup must supply the
/// elements before Update runs, because Update indexes m_MenuElements.
/// </summary>
public class CarouselMenu : UnityEngine.MonoBehaviour {
    private UnityEngine.RectTransform[] m_MenuElements;
    private UnityEngine.Events.UnityAction<int> m_IndexUpdateAction;
    private UnityEngine.Events.UnityAction<int> m_ScrollCompleteAction;
    /// <summary>
    /// Integer part of the carousel position. m_DeltaIndex below is the fractional part, which
    /// UpdateIndex keeps within about ±1 by carrying into this field.
    /// </summary>
    private int m_WholeIndex;
    private float m_DeltaIndex;
    private float m_CoastingTimer;
    private float m_CoastingDuration;
    private float m_CoastFromIndex;
    private int m_CoastToIndex;
    private bool m_Locked;
    private bool m_InDrag;
    public bool m_Coasting;

    [UnityEngine.TooltipAttribute("% screen width.")]
    public float m_Spacing = 0.25f;
    public float m_SpacingAdjustment = -15f;
    public float m_MinScale = 0.9f;
    public float m_MaxScale = 2f;
    public float m_ScaleExponent = 2f;
    private UnityEngine.Vector3 m_TouchPosition = UnityEngine.Vector3.zero;
    private Velocity m_Velocity = new Velocity(0f);
    /// <summary>
    /// Velocities from the last frames, newest first, capped at AVERAGE_VELOCITY_FRAME_COUNT
    /// entries.
    /// </summary>
    private System.Collections.Generic.List<Velocity> m_VelocityHistory = new System.Collections.Generic.List<Velocity>(AVERAGE_VELOCITY_FRAME_COUNT);
    private bool m_Stopped = true;


    /// <summary>
    /// These Original properties are captured in Awake, so the starting tuning values stay readable
    /// after the public fields are changed.
    /// </summary>
    public float m_OriginalMinScale { get; private set; }

    public float m_OriginalMaxScale { get; private set; }

    public float m_OriginalSpacing { get; private set; }

    public float m_OriginalSpacingAdjustment { get; private set; }

    private static readonly int AVERAGE_VELOCITY_FRAME_COUNT = 3;
    private static readonly float SCROLLING_SPEED = 5f;
    private static readonly float MAX_SCROLL_DURATION = 1f;
    private static readonly float MIN_DECELERATION = 15f;
    private static readonly float MIN_NORMALIZED_COASTING_SPEED = 2f;
    private static readonly float MAX_NORMALIZED_COASTING_SPEED = 6f;
    private static readonly float DECELERATION_COEFFICIENT = 4f;
    /// <summary>
    /// Fraction of a slot a release must pass before the carousel moves to the next index instead
    /// of snapping back.
    /// </summary>
    private static readonly float STICKY_INDEX_DISTANCE = 0.07f;
    private static readonly float DRAG_TO_VELOCITY_COEFFICIENT = 0.6f;

    public void Setup( UnityEngine.RectTransform[] elements, UnityEngine.Events.UnityAction<int> indexUpdateAction = null ) {
        m_MenuElements = elements;
        m_IndexUpdateAction = indexUpdateAction;
        // Runs a full Update at once (input, movement and layout), so the elements are placed in
        // the same frame.
        Update();
    }

    public void ScrollToIndex( int index, UnityEngine.Events.UnityAction<int> completeAction = null ) {
        if ( m_Locked ) {
            return;
        }
        // Compared against the coast target while coasting. Asking for the current target calls
        // completeAction at once and leaves the running coast unchanged.
        if ( index == GetCurrentIndex() ) {
            if ( completeAction != null ) {
                completeAction.Invoke( index );
            }
            return;
        }
        index = UnityEngine.Mathf.Clamp( index, 0, m_MenuElements.Length - 1 );
        m_ScrollCompleteAction = completeAction;
        m_InDrag = false;
        m_Stopped = false;
        m_Coasting = true;
        m_CoastingTimer = 0f;
        float distance = UnityEngine.Mathf.Abs( index - m_WholeIndex - m_DeltaIndex ) * CalculateSegmentWidth();
        // The slot width cancels out, giving min(2 × slots / 5, 1) seconds. For example, 1 slot
        // takes 0.4 s and 3 slots take min(1.2, 1) = 1 s.
        m_CoastingDuration = UnityEngine.Mathf.Min( 2f * distance / ( SCROLLING_SPEED * CalculateSegmentWidth() ), MAX_SCROLL_DURATION );

        m_CoastFromIndex = UnityEngine.Mathf.Clamp( m_WholeIndex + m_DeltaIndex, 0f, m_MenuElements.Length - 1f );
        m_CoastToIndex = index;
    }

    public void Lock() {
        m_Locked = true;
    }

    public void Unlock() {
        m_Locked = false;
    }

    public bool IsLocked() {
        return m_Locked;
    }

    public bool IsStopped() {
        return m_Stopped;
    }

    public int GetCurrentIndex() {
        if ( m_Coasting ) {
            return m_CoastToIndex;
        }
        return m_WholeIndex;
    }

    private void Awake() {
        m_OriginalMaxScale = m_MaxScale;
        m_OriginalMinScale = m_MinScale;
        m_OriginalSpacing = m_Spacing;
        m_OriginalSpacingAdjustment = m_SpacingAdjustment;
    }

    private bool ValidMousePosition() {
        return Core.Util.ScreenRectForRectTransform( GetComponent<UnityEngine.RectTransform>() ).Contains( UnityEngine.Input.mousePosition ) && !Core.UI.InterceptInputBehaviour.IgnoreInput( UnityEngine.Input.mousePosition );
    }

    private float CalculateSegmentWidth() {
        // Converts the screen-based spacing into canvas units using the current element's canvas
        // scale. For example, 0.25 × 1080 − 15 = 255 at a canvas scale of 1.
        return ( m_Spacing * UnityEngine.Screen.width + m_SpacingAdjustment ) / Core.Util.GetCanvasScale( m_MenuElements[ m_WholeIndex ] );
    }

    private float CalculateOffset( int index ) {
        float offset = index - ( m_WholeIndex + m_DeltaIndex );
        return offset;
    }

    private void TouchStart() {
        if ( !ValidMousePosition() ) {
            return;
        }
        m_InDrag = true;
        m_Coasting = false;
        m_TouchPosition = UnityEngine.Input.mousePosition;
    }

    /// <summary>
    /// A positive direction rounds the projected position up after subtracting the sticky distance,
    /// and a negative one rounds it down after adding it. For example, from 2.0 a coast of 0.5
    /// slots gives ceil(2.43) = 3, while 0.05 slots gives ceil(1.98) = 2. With no direction, the
    /// carousel snaps to the neighbor only if it is already past the sticky distance.
    /// </summary>
    private int CalculateFinalIndex( float distance, float direction ) {
        float currentIndexFloat = m_WholeIndex + m_DeltaIndex;

        if ( direction > Core.Util.SUPER_LOW_PRECISION_EPSILON ) {
            int wholeIndex = UnityEngine.Mathf.CeilToInt( currentIndexFloat + distance / CalculateSegmentWidth() - STICKY_INDEX_DISTANCE );
            return UnityEngine.Mathf.Clamp( wholeIndex, 0, m_MenuElements.Length - 1 );
        } else if ( direction < -Core.Util.SUPER_LOW_PRECISION_EPSILON ) {
            int wholeIndex = UnityEngine.Mathf.FloorToInt( currentIndexFloat - distance / CalculateSegmentWidth() + STICKY_INDEX_DISTANCE );
            return UnityEngine.Mathf.Clamp( wholeIndex, 0, m_MenuElements.Length - 1 );
        }
        if ( m_DeltaIndex > STICKY_INDEX_DISTANCE ) {
            int wholeIndex = UnityEngine.Mathf.CeilToInt( currentIndexFloat );
            return UnityEngine.Mathf.Clamp( wholeIndex, 0, m_MenuElements.Length - 1 );
        } else if ( m_DeltaIndex < -STICKY_INDEX_DISTANCE ) {
            int wholeIndex = UnityEngine.Mathf.FloorToInt( currentIndexFloat );
            return UnityEngine.Mathf.Clamp( wholeIndex, 0, m_MenuElements.Length - 1 );
        }
        return m_WholeIndex;
    }

    private void TouchRelease() {
        if ( !m_InDrag ) {
            return;
        }
        m_InDrag = false;
        m_Coasting = true;
        m_CoastingTimer = 0f;

        Velocity averageVelocity = new Velocity( m_Velocity );
        // Only history entries whose direction matches the current velocity are summed.
        foreach ( Velocity velocity in m_VelocityHistory ) {
            if ( !Core.Util.Approximately( averageVelocity.m_Direction, velocity.m_Direction ) ) {
                // Directions don't match so don't average.
                continue;
            }
            if ( Core.Util.Approximately( averageVelocity.m_Direction, 0f ) ) {
                // Set the direction from the history so averaging works properly.
                averageVelocity.m_Direction = velocity.m_Direction;
            }
            averageVelocity.m_Speed += velocity.m_Speed;
        }
        // The sum is always divided by 4, so mismatched or missing frames lower the average. For
        // example, 800 now plus 800, 600 and −400 in the history gives 2200 / 4 = 550.
        averageVelocity.m_Speed = averageVelocity.m_Speed / ( AVERAGE_VELOCITY_FRAME_COUNT + 1 );
        m_VelocityHistory.Clear();
        m_Velocity.Clear();

        // Deceleration is the larger of speed × 4 and 15 slots per second², and the distance is
        // v²/2a. For example, with speed 550 and slot width 255, a = max(2200, 3825) = 3825, which
        // gives about 39.5 units, or 0.155 slots.
        float decceleration = UnityEngine.Mathf.Max( averageVelocity.m_Speed * DECELERATION_COEFFICIENT, MIN_DECELERATION * CalculateSegmentWidth() );
        float coastingDistance = averageVelocity.m_Speed * averageVelocity.m_Speed / ( 2f * decceleration );

        int finalIndex = CalculateFinalIndex( coastingDistance, averageVelocity.m_Direction );
        // Speed in slots per second, clamped to between 2 and 6. Continuing the example, 550 / 255
        // ≈ 2.16, so a 1-slot coast lasts about 0.46 s.
        float speed = UnityEngine.Mathf.Clamp( averageVelocity.m_Speed / CalculateSegmentWidth(), MIN_NORMALIZED_COASTING_SPEED, MAX_NORMALIZED_COASTING_SPEED );
        m_CoastingDuration = UnityEngine.Mathf.Abs( finalIndex - m_WholeIndex - m_DeltaIndex ) / speed;
        m_CoastFromIndex = m_WholeIndex + m_DeltaIndex;
        m_CoastToIndex = finalIndex;
    }

    private void UpdateDrag() {
        // The history records the previous frame's velocity before this frame's velocity replaces
        // it.
        m_VelocityHistory.Insert( 0, new Velocity( m_Velocity ) );
        if ( m_VelocityHistory.Count > AVERAGE_VELOCITY_FRAME_COUNT ) {
            m_VelocityHistory.RemoveAt( m_VelocityHistory.Count - 1 );
        }

        if ( ValidMousePosition() ) {
            // Per-frame pointer movement in canvas units; it is positive when the pointer moves
            // left, which raises the index.
            float distance = ( m_TouchPosition.x - UnityEngine.Input.mousePosition.x ) / Core.Util.GetCanvasScale( m_MenuElements[ m_WholeIndex ] );
            m_Velocity = new Velocity( distance * DRAG_TO_VELOCITY_COEFFICIENT / UnityEngine.Time.deltaTime );
            if ( !Core.Util.Approximately( distance, 0f ) ) {
                m_Stopped = false;
                m_Coasting = false;
            }
        } else {
            // While the pointer is outside the carousel or over intercepting UI, the drag
            // continues but adds no movement.
            m_Velocity = new Velocity( 0f );
        }
        // Resetting the reference point every frame makes the next distance a one-frame delta.
        m_TouchPosition = UnityEngine.Input.mousePosition;
    }

    private void HandleInput() {
        // The order of checks matters. A lock cancels any drag. A release is handled before a
        // press. A drag begins only when the pointer, held down, has moved beyond an epsilon from
        // where it was pressed.
        if ( m_Locked ) {
            m_InDrag = false;
        } else if ( UnityEngine.Input.GetMouseButtonUp( 0 ) ) {
            TouchRelease();
        } else if ( UnityEngine.Input.GetMouseButtonDown( 0 ) ) {
            m_TouchPosition = UnityEngine.Input.mousePosition;
        } else if ( !m_InDrag && UnityEngine.Input.GetMouseButton( 0 ) && UnityEngine.Vector3.Distance( UnityEngine.Input.mousePosition, m_TouchPosition ) > Core.Util.LOW_PRECISION_EPSILON ) {
            TouchStart();
        } else if ( m_InDrag ) {
            UpdateDrag();
        }
    }

    private void UpdateIndex() {
        float distance = m_Velocity.m_Speed * UnityEngine.Time.deltaTime;
        // The movement is converted into slots and signed by direction.
        m_DeltaIndex += distance * m_Velocity.m_Direction / CalculateSegmentWidth();

        // At either end the fractional offset and speed are zeroed, so dragging cannot pass the
        // first or last element.
        if ( m_WholeIndex == 0 && m_DeltaIndex < 0 ) {
            m_DeltaIndex = 0;
            m_Velocity.m_Speed = 0;
        } else if ( m_WholeIndex == m_MenuElements.Length - 1 && m_DeltaIndex > 0 ) {
            m_DeltaIndex = 0;
            m_Velocity.m_Speed = 0;
        }

        // Carries a full slot into the whole index, at most once per frame. For example, whole 2
        // with delta 1.02 becomes whole 3 with delta 0.02, and the callback receives 3.
        if ( UnityEngine.Mathf.Abs( m_DeltaIndex ) > 1 - Core.Util.EPSILON ) {
            int overflow = (int) UnityEngine.Mathf.Sign( m_DeltaIndex );
            m_DeltaIndex -= overflow;
            m_WholeIndex += overflow;
            if ( m_IndexUpdateAction != null ) {
                m_IndexUpdateAction.Invoke( m_WholeIndex );
            }
        }
    }

    private void UpdatePositions() {
        for ( int i = 0; i < m_MenuElements.Length; i++ ) {
            float offset = CalculateOffset( i );
            UnityEngine.Vector3 position = m_MenuElements[ i ].anchoredPosition;
            position.x = offset * CalculateSegmentWidth();
            m_MenuElements[ i ].anchoredPosition = position;

            float distToCenter = m_MenuElements.Length / 2f;
            // Scale falls from m_MaxScale at the center toward m_MinScale. For example, with 5
            // elements, offset 1 gives (1 − 1/2.5)² = 0.36, which is a scale of 0.9 + 1.1 × 0.36 ≈
            // 1.30.
            float dist = UnityEngine.Mathf.Pow( 1 - UnityEngine.Mathf.Clamp01( UnityEngine.Mathf.Abs( offset ) / distToCenter ), m_ScaleExponent );
            m_MenuElements[ i ].localScale = UnityEngine.Vector3.one * UnityEngine.Mathf.Lerp( m_MinScale, m_MaxScale, dist );
        }
    }

    private void Update() {
        HandleInput();

        // A stopped carousel skips movement but is still laid out every frame.
        if ( !IsStopped() ) {
            if ( m_Coasting ) {
                m_CoastingTimer += UnityEngine.Time.deltaTime;
                // The interpolated position is expressed relative to the current whole index,
                // which UpdateIndex may have moved during the coast.
                m_DeltaIndex = UnityEngine.Mathf.Lerp( m_CoastFromIndex, m_CoastToIndex, UnityEngine.Mathf.Clamp01( m_CoastingTimer / m_CoastingDuration ) ) - m_WholeIndex;
                if ( m_CoastingTimer > m_CoastingDuration ) {
                    m_Stopped = true;
                    m_Coasting = false;
                    m_WholeIndex = m_CoastToIndex;
                    m_DeltaIndex = 0f;

                    if ( m_ScrollCompleteAction != null ) {
                        // The callback is cleared before it is invoked, so a callback that calls
                        // ScrollToIndex keeps its new completion action.
                        UnityEngine.Events.UnityAction<int> completeAction = m_ScrollCompleteAction;
                        m_ScrollCompleteAction = null;
                        completeAction.Invoke( m_CoastToIndex );
                    }
                }
            }
            // Runs in the same frame as coasting, so any velocity left over still moves the
            // position.
            UpdateIndex();
        }
        UpdatePositions();
    }

    /// <summary>
    /// Stores speed as a magnitude and direction as −1, 0 or 1.
    /// </summary>
    private class Velocity {

        public float m_Speed;
        public float m_Direction;

        public Velocity( Velocity original ) {
            m_Speed = original.m_Speed;
            m_Direction = original.m_Direction;
        }

        public Velocity( float velocity ) {
            m_Speed = UnityEngine.Mathf.Abs( velocity );
            // Below EPSILON the direction stays 0, so near-still frames match no other direction
            // when averaging.
            if ( m_Speed > Core.Util.EPSILON ) {
                m_Direction = UnityEngine.Mathf.Sign( velocity );
            }
        }

        public void Clear() {
            m_Speed = 0f;
            m_Direction = 0f;
        }
    }
}
