/*
 * Moves a group of characters along a Rail one segment at a time and keeps them arranged by a
 * Formation. A spine of LocalTransforms is sampled along the rail. Entry 0 is the controller's own
 * position, advanced each frame by an eased distance, and entry i is found by passing a distance
 * of -i to Rail.CalculatePosition. Each member's placement index maps through the Formation to a
 * point between two spine entries. StartMovement arms a segment, Update advances the spine and
 * members until the segment's points run out, and EndMovement then steps the segment index. Queued
 * formations blend in while moving or are applied at once when idle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Timers;

[System.Serializable]
public class CharacterMovementController : MonoBehaviour
{
	public static readonly float SPEED = 10f;
	/// <summary>
	/// Only bit 9 is cleared, so ground queries hit every layer except layer 9.
	/// </summary>
	public static readonly int LAYER_MASK = ~(1 << 9); // 1) IT HAS TO HIT ALMOST EVERYTHING TO SOLVE THE "STANDING ON AIR" PROBLEM.
	// 2) NO INTERACTION WITH UI.
	private static readonly float MIN_SPEED = 0.1f;
	private static readonly string START_WALKING_ANIMATION_TRIGGER = "startWalk";
	private static readonly string END_WALKING_ANIMATION_TRIGGER = "stopWalk";

	/// <summary>
	/// Per-member state. mPlayingRunAnimation records the last walk trigger sent, so the same
	/// trigger is not sent twice in a row.
	/// </summary>
	public class Character
	{
		public Character( Transform transform )
		{
			mTransform = transform;
			// This may be null when the member has no Animator below it; SetMovementAnimation
			// skips such members.
			mAnimator = transform.GetComponentInChildren<Animator>();
		}

		public bool mPlayingRunAnimation = false;
		public Animator mAnimator = null;
		public Transform mTransform = null;
		public int mPlacementIndex = 0;
	}

	/// <summary>
	/// Creates a new GameObject carrying this component, builds the rail and sizes the spine from
	/// the formation. UpdateSpine runs while not moving, so FrameDistance is zero and the spine is
	/// placed without advancing. The duration is distance over SPEED; for example, a 25-unit first
	/// segment gives 2.5 seconds.
	/// </summary>
	public static CharacterMovementController SetupController( Rail rail, Formation formation, AnimationCurve easeCurve )
	{
		CharacterMovementController retVal = ( new GameObject( "MC_" + rail.name ) ).AddComponent<CharacterMovementController>();
		retVal.mRail = rail;
		retVal.mRail.BuildRail();
		retVal.mFormation = formation;
		retVal.mEaseCurve = easeCurve;

		retVal.mSpine = new LocalTransform[retVal.mFormation.CalcualteSpineLength()];
		retVal.UpdateSpine();

		if ( retVal.mRail.GetSegmentCount() > 0 )
		{
			retVal.mTotalDuration = retVal.mRail.GetActiveSegment( 0 ).distance / SPEED;
		}

		return retVal;
	}

	public Formation GetFormation()
	{
		return mFormation;
	}

	/// <summary>
	/// Queues the formation rather than replacing the current one. When idle, UpdateSpine applies
	/// the last queued formation at once and drops the rest; when moving, the head of the queue is
	/// blended in.
	/// </summary>
	public void SetFormation( Formation formation )
	{
		mFormationQueue.Add( formation );
		UpdateSpine();
	}

	public int GetCurrentSegmentIndex()
	{
		return mSegmentIndex;
	}

	public bool IsMoving()
	{
		return mMoving;
	}

	/// <summary>
	/// The duration that the current movement still has left.</summary>
	public float GetMovementDurationRemaining()
	{
		if ( mSegmentIndex < mRail.GetSegmentCount() )
		{
			// Clamped at zero because mCurrentDuration can overshoot the total by the last frame's
			// deltaTime.
			return Mathf.Max( 0f, mTotalDuration - mCurrentDuration );
		}

		return 0f;
	}

	public float GetMovementDuration()
	{
		return mTotalDuration;
	}

	public bool IsFinishedRail()
	{
		return mSegmentIndex >= mRail.GetSegmentCount();
	}

	/// <summary>
	/// Uses the segment's last waypoint, turned by the rail's rotation at the segment's last point.
	/// It falls back to the controller's own transform once past the last segment or when the
	/// segment has no waypoints.
	/// </summary>
	public Core.SimpleTransform CalculateSegmentEndOrientation()
	{
		if ( mSegmentIndex < mRail.GetSegmentCount() && mRail.GetActiveSegment( mSegmentIndex ).mWaypoints.Length > 0 )
		{
			Segment segment = mRail.GetActiveSegment( mSegmentIndex );
			LocalTransform retVal = new LocalTransform( segment.mWaypoints[segment.mWaypoints.Length - 1].transform );
			mRail.CalculateRotation( ref retVal, mSegmentIndex, segment.points.Length - 1 );
			return new Core.SimpleTransform( retVal.mPosition, retVal.mRotation );
		}
		else
		{
			return new Core.SimpleTransform( this.transform );
		}
	}

	public Core.SimpleTransform CalculateSegmentStartOrientation()
	{
		if ( mSegmentIndex < mRail.GetSegmentCount() && mRail.GetActiveSegment( mSegmentIndex ).mWaypoints.Length > 0 )
		{
			Segment segment = mRail.GetActiveSegment( mSegmentIndex );
			LocalTransform retVal = new LocalTransform( segment.mWaypoints[0].transform );
			mRail.CalculateRotation( ref retVal, mSegmentIndex, 0 );
			return new Core.SimpleTransform( retVal.mPosition, retVal.mRotation );
		}
		else
		{
			return new Core.SimpleTransform( this.transform );
		}
	}

	/// <summary>
	/// Returns two entries, the current transform and the segment's end, or only the current
	/// transform in the fallback case.
	/// </summary>
	public LocalTransform[] CalculateSegmentOrientations()
	{
		if ( mSegmentIndex < mRail.GetSegmentCount() && mRail.GetActiveSegment( mSegmentIndex ).mWaypoints.Length > 0 )
		{
			Segment segment = mRail.GetActiveSegment( mSegmentIndex );
			LocalTransform[] retVal = new LocalTransform[2] { new LocalTransform( this.transform ), new LocalTransform( segment.mWaypoints[segment.mWaypoints.Length - 1].transform ) };
			mRail.CalculateRotation( ref retVal[1], mSegmentIndex, segment.points.Length - 1 );
			return retVal;
		}
		else
		{
			return new LocalTransform[1] { new LocalTransform( this.transform ) };
		}
	}

	public Character GetMember( int index )
	{
		return mCharacters[index];
	}

	public int GetMemberCount()
	{
		return mCharacters.Length;
	}

	/// <summary>
	/// Rebuilds the array with one more entry. SetMovementAnimation then matches the new member to
	/// the group's state, so a member added mid-move gets startWalk.
	/// </summary>
	public void AddMember( Transform member, int positionIndex )
	{
		Character member2 = new Character( member );
		member2.mPlacementIndex = positionIndex;

		List<Character> newList = new List<Character>( mCharacters );
		newList.Add( member2 );
		mCharacters = newList.ToArray();

		SetMovementAnimation( mMoving );
	}

	/// <summary>
	/// Ignored while moving. It advances without walking: the point index resets, the new segment's
	/// duration is set (zero past the end), and the spine is re-sampled there.
	/// </summary>
	public void IncrementSegmentIndex()
	{
		if ( IsMoving() || mSegmentIndex > mRail.GetSegmentCount() )
		{
			return;
		}

		++mSegmentIndex;
		mPositionIndex = 0;
		mTotalDuration = 0f;

		if ( mSegmentIndex < mRail.GetSegmentCount() )
		{
			mTotalDuration = mRail.GetActiveSegment( mSegmentIndex ).distance / SPEED;
		}

		UpdateSpine();
	}

	/// <summary>
	/// Puts members straight onto their formation spots, then onto the ground. Members whose
	/// placement index is beyond the formation's count stay where they are.
	/// </summary>
	public void SnapMembersToPositions()
	{
		for ( int memberIndex = 0; memberIndex < mCharacters.Length; ++memberIndex )
		{
			if ( mCharacters[memberIndex].mPlacementIndex >= mFormation.GetPlacementCount() )
			{
				continue;
			}

			mCharacters[memberIndex].mTransform.position = mFormation.GetWorldPosition( mSpine, mCharacters[memberIndex].mPlacementIndex );
			mCharacters[memberIndex].mTransform.rotation = mFormation.GetWorldRotation( mSpine, mCharacters[memberIndex].mPlacementIndex );
			mCharacters[memberIndex].mTransform.position = Core.Util.FindGround( mCharacters[memberIndex].mTransform.position, Vector3.up, LAYER_MASK );
		}
	}

	/// <param name="millisecondDelay">In milliseconds!</param>
	public void StartMovement( int millisecondDelay )
	{
		if ( mMoving || mSegmentIndex >= mRail.GetSegmentCount() )
		{
			return;
		}

		// The walk animation starts now, even during the delay, and only when the segment has a
		// non-negligible duration. mDelay is also used by Update, which stops the walk animation
		// that many seconds before the segment ends. For example, 500 ms gives 0.501 s, and 0
		// still gives 0.001 s.
		mPositionIndex = 0;
		mTotalDuration = mRail.GetActiveSegment( mSegmentIndex ).distance / SPEED;
		mCurrentDuration = 0f;
		mDelay = ( millisecondDelay + 1 ) / 1000f;
		SetMovementAnimation( mTotalDuration > Core.Util.LOW_PRECISION_EPSILON );

		if ( millisecondDelay > 0 )
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread. The handler only sets
			// mMoving, which Update reads on the next frame.
			mDelayTimer.Interval = millisecondDelay;
			mDelayTimer.Elapsed += OnStartDelayElapsed;
			mDelayTimer.Start();
		}
		else
		{
			mMoving = true;
		}
	}

	/// <summary>
	/// Sends a trigger only to members whose recorded state differs, so repeating a call with the
	/// same value sends nothing.
	/// </summary>
	private void SetMovementAnimation( bool moving )
	{
		for ( int memberIndex = 0; memberIndex < mCharacters.Length; ++memberIndex )
		{
			if ( mCharacters[memberIndex].mAnimator == null ||
				 mCharacters[memberIndex].mPlayingRunAnimation == moving )
			{
				continue;
			}

			mCharacters[memberIndex].mAnimator.SetTrigger( moving ? START_WALKING_ANIMATION_TRIGGER : END_WALKING_ANIMATION_TRIGGER );
			mCharacters[memberIndex].mPlayingRunAnimation = moving;
		}
	}

	/// <summary>
	/// Stopping the timer makes it fire once per StartMovement.
	/// </summary>
	private void OnStartDelayElapsed( object sender, ElapsedEventArgs e )
	{
		mDelayTimer.Stop();
		mMoving = true;
	}

	/// <summary>
	/// The spine is updated before the members, because MoveCharacters reads the new spine.
	/// Movement ends once past the last segment or once the point index has passed the segment's
	/// last point.
	/// </summary>
	void Update()
	{
		if ( mMoving )
		{
			if ( mSegmentIndex >= mRail.GetSegmentCount() )
			{
				EndMovement();
			}
			else if ( mPositionIndex < mRail.GetActiveSegment( mSegmentIndex ).points.Length )
			{
				// This is true only on the frame where the remaining time crosses mDelay. For
				// example, total 2, current 1.45, deltaTime 0.06 and mDelay 0.501 give 0.55 >
				// 0.501 and 0.49 <= 0.501, so the walk animation stops there.
				if ( ( mTotalDuration - mCurrentDuration ) > mDelay &&
					 ( mTotalDuration - mCurrentDuration - Time.deltaTime ) <= mDelay )
				{
					SetMovementAnimation( false );
				}

				UpdateSpine();
				MoveCharacters();
			}
			else
			{
				EndMovement();
			}
		}
	}

	/// <summary>
	/// Advancing the segment here means the next StartMovement uses the following segment; after
	/// the last one, IsFinishedRail becomes true.
	/// </summary>
	private void EndMovement()
	{
		SetMovementAnimation( false );
		++mSegmentIndex;
		mMoving = false;
	}

	private float FrameDistance()
	{
		/// make a linear parameter that measures the percentage of total time that has elapsed during this momevement.
		/// get the ease value at this linear parameter. this will be our normal percentage of movement that we should be at.
		/// get the ease value at the current linear parameter plus the framerate, i.e. where we will be next frame.
		/// subtract to get the difference. that is the percentage of movement to travel this frame.
		/// multiply that by the total distance to travel that segment. that is the amount this character should move this frame.
		if ( !IsMoving() || Core.Util.Approximately( mTotalDuration, 0f ) )
		{
			return 0f;
		}

		float currentAlpha = Mathf.Clamp01( mCurrentDuration / mTotalDuration );
		// The clock advances inside this method, so each call uses up one frame's time;
		// UpdateSpine calls it once per frame.
		mCurrentDuration += Time.deltaTime;
		float targetAlpha = Mathf.Clamp01( mCurrentDuration / mTotalDuration );

		float easeDiff = mEaseCurve.Evaluate( targetAlpha ) - mEaseCurve.Evaluate( currentAlpha );

		float retVal = easeDiff * mRail.GetActiveSegment( mSegmentIndex ).distance;
		// For example, take a linear curve, a 20-unit segment, a 2 s total and deltaTime 0.1.
		// Alpha goes from 0.5 to 0.55, so the group moves 1 unit and mSpeedScale = (1/0.1)/10 = 1.
		// The MIN_SPEED floor keeps the group moving where the curve is flat.
		mSpeedScale = ( ( retVal / Time.deltaTime ) / SPEED );
		return Mathf.Max( retVal, MIN_SPEED * Time.deltaTime );
	}

	private void UpdateSpine()
	{
		if ( mFormationQueue.Count > 0 )
		{
			if ( IsMoving() )
			{
				// The blend rate follows mSpeedScale, so at full speed a formation change takes
				// about one second. Past 1, the head formation becomes current and the spine is
				// resized for it.
				mFormationBlendAlpha = mFormationBlendAlpha + Time.deltaTime * mSpeedScale;
				int newFormationSpineLength = mFormationQueue[0].CalcualteSpineLength();
				if ( mFormationBlendAlpha > 1f )
				{
					mSpine = new LocalTransform[newFormationSpineLength];
					mFormationBlendAlpha = 0f;
					mFormation = mFormationQueue[0];
					mFormationQueue.RemoveAt( 0 );
				}
				else if ( mSpine.Length < newFormationSpineLength )
				{
					// During a blend the spine only grows, so that both formations' spine indices
					// stay in range.
					mSpine = new LocalTransform[newFormationSpineLength];
				}
			}
			else
			{
				// When idle, the newest queued formation is applied at once and the older ones are
				// discarded.
				mSpine = new LocalTransform[mFormationQueue[mFormationQueue.Count - 1].CalcualteSpineLength()];
				mFormationBlendAlpha = 0f;
				mFormation = mFormationQueue[mFormationQueue.Count - 1];
				mFormationQueue.Clear();
			}
		}

		// Entry 0 starts from the current transform and is moved by this frame's eased distance;
		// the controller's transform then follows it.
		mSpine[0] = new LocalTransform( transform );
		mRail.CalculatePosition( ref mSpine[0], ref mSegmentIndex, ref mPositionIndex, FrameDistance() );
		mRail.CalculateRotation( ref mSpine[0], mSegmentIndex, mPositionIndex );

		transform.position = mSpine[0].mPosition;
		transform.rotation = mSpine[0].mRotation;

		for ( int spineIndex = 1; spineIndex < mSpine.Length; ++spineIndex )
		{
			// Copies of the indices are used so that stepping back by spineIndex does not change
			// the head's place on the rail.
			int workSegmentIndex = mSegmentIndex;
			int workPositionIndex = mPositionIndex;

			mSpine[spineIndex] = new LocalTransform( mSpine[0] );
			mRail.CalculatePosition( ref mSpine[spineIndex], ref workSegmentIndex, ref workPositionIndex, -1 * spineIndex );
			mRail.CalculateRotation( ref mSpine[spineIndex], workSegmentIndex, workPositionIndex );
		}
	}

	private void MoveCharacters()
	{
		Formation currentFormation = mFormation;

		for ( int memberIndex = 0; memberIndex < mCharacters.Length; ++memberIndex )
		{
			if ( mCharacters[memberIndex].mPlacementIndex >= currentFormation.GetPlacementCount() )
			{
				continue;
			}

			Vector3 endPosition = currentFormation.GetWorldPosition( mSpine, mCharacters[memberIndex].mPlacementIndex );
			Quaternion endRotation = currentFormation.GetWorldRotation( mSpine, mCharacters[memberIndex].mPlacementIndex );
			Vector3 endForward = mSpine[currentFormation.GetSpineIndex( mCharacters[memberIndex].mPlacementIndex )].mForward;

			if ( mFormationQueue.Count > 0 )
			{
				Formation targetFormation = mFormationQueue[0];
				// While a blend is running, members with no spot in the target formation are
				// skipped and do not move.
				if ( mCharacters[memberIndex].mPlacementIndex >= targetFormation.GetPlacementCount() )
				{
					continue;
				}

				endPosition = Vector3.Lerp( endPosition, targetFormation.GetWorldPosition( mSpine, mCharacters[memberIndex].mPlacementIndex ), mFormationBlendAlpha );
				endRotation = Quaternion.Slerp( endRotation, targetFormation.GetWorldRotation( mSpine, mCharacters[memberIndex].mPlacementIndex ), mFormationBlendAlpha );
				endForward = Vector3.Lerp( mSpine[currentFormation.GetSpineIndex( mCharacters[memberIndex].mPlacementIndex )].mForward, mSpine[targetFormation.GetSpineIndex( mCharacters[memberIndex].mPlacementIndex )].mForward, mFormationBlendAlpha );
			}

			if ( mCharacters[memberIndex].mTransform == null )
			{
				/// not sure why, but this is getting hit sometimes. think it might be because we didn't account for zoom in combat?
				continue;
			}

			Vector3 targetDirection = endPosition - mCharacters[memberIndex].mTransform.position;
			// If the target is ahead of or level with the spine's forward direction, the member
			// snaps to it. If it is behind, only the part along the member's right axis is
			// applied, so members do not step backward along the path.
			if ( Vector3.Dot( endForward.normalized, targetDirection.normalized ) >= 0f )
			{
				mCharacters[memberIndex].mTransform.position = endPosition;
			}
			else
			{
				mCharacters[memberIndex].mTransform.position += ( mCharacters[memberIndex].mTransform.right * Vector3.Dot( mCharacters[memberIndex].mTransform.right, targetDirection.normalized ) ) * targetDirection.magnitude;
			}
			mCharacters[memberIndex].mTransform.rotation = endRotation;
			// The ground query runs last, so the final height comes from FindGround rather than
			// from the formation's y offset.
			mCharacters[memberIndex].mTransform.position = Core.Util.FindGround( mCharacters[memberIndex].mTransform.position, Vector3.up, LAYER_MASK );
		}
	}

	/// <summary>
	/// OnDrawGizmos.
	/// </summary>
	void OnDrawGizmos()
	{
		// Green spheres and lines show the spine; blue spheres show where the current formation's
		// placements land on it.
		Gizmos.color = Color.green;
		for ( int spineIndex = 0; spineIndex < mSpine.Length; ++spineIndex )
		{
			Gizmos.DrawSphere( mSpine[spineIndex].mPosition, 0.25f );

			if ( spineIndex > 0 )
			{
				Gizmos.DrawLine( mSpine[spineIndex].mPosition, mSpine[spineIndex - 1].mPosition );
			}
		}

		Gizmos.color = Color.blue;
		for ( int placementIndex = 0; placementIndex < mFormation.GetPlacementCount(); ++placementIndex )
		{
			Gizmos.DrawSphere( mFormation.GetWorldPosition( mSpine, placementIndex ), 0.5f );
		}
	}

	// ----------------------------------------------- PRIVATE MEMBERS ---------------------------------
	private Rail mRail = null;
	private AnimationCurve mEaseCurve = null;
	private Character[] mCharacters = new Character[] { };
	private Formation mFormation = null;
	private List<Formation> mFormationQueue = new List<Formation>();
	/// <summary>
	/// Sized from the formation's spine length. Formation lookups need both spineIndex and
	/// spineIndex+1 in range, or they return zero or identity.
	/// </summary>
	private LocalTransform[] mSpine = new LocalTransform[] { };

	private int mSegmentIndex = 0;
	/// <summary>
	/// The point within the current segment's points, advanced by Rail.CalculatePosition.
	/// </summary>
	private int mPositionIndex = 0;
	/// <summary>
	/// This frame's eased speed relative to SPEED; it sets the formation blend rate.
	/// </summary>
	private float mSpeedScale = 1f;

	private float mTotalDuration = 0;
	private float mCurrentDuration = 0;
	private float mDelay = 0;
	private float mFormationBlendAlpha = 0f;

	private bool mMoving = false;

	private Timer mDelayTimer = new Timer();
}
