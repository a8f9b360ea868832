/*
 * Stores an ordered list of Segments plus an optional boss segment, and moves a position along
 * their baked points. Segment lookups by index go through GetActiveSegment, which answers the last
 * index with the boss segment once mBossRail is set and a boss segment exists. CalculatePosition
 * spends a movement distance point by point and writes the result into the caller's transform and
 * indices, and CalculateRotation derives a level facing from nearby points. Organize renames and
 * reparents segments and waypoints so the scene hierarchy follows array order.
 */
using UnityEngine;
using Core;
using System;

[Serializable]
public class Rail : MonoBehaviour
{
	public bool mBossRail = false;
	public int mDefaultFormation = 0;
	[SerializeField]
	private Segment mBossSegment;
	[SerializeField]
	private Segment[] mSegments = new Segment[0];

	public Segment[] GetSegments()
	{
		return mSegments;
	}

	public void SetSegments(Segment[] segments)
	{
		mSegments = segments;
	}

	public Segment GetBossSegment()
	{
		return mBossSegment;
	}

	public void SetBossSegment(Segment bossSegment)
	{
		mBossSegment = bossSegment;
	}

	public int GetSegmentCount()
	{
		// A boss rail with no regular segments still reports one segment, the boss segment.
		if (mBossRail && mSegments.Length < 1 && mBossSegment != null) {
			return 1;
		}
		return mSegments.Length;
	}

	public Segment GetActiveSegment(int segmentIndex)
	{
		// On a boss rail the last index resolves to the boss segment, shadowing the last regular
		// one: with three regular segments, index 2 returns the boss segment.
		if (mBossRail && mBossSegment != null && segmentIndex == GetSegmentCount() - 1) {
			return mBossSegment;
		} else if (0 <= segmentIndex && segmentIndex < mSegments.Length) {
			return mSegments [segmentIndex];
		} else {
			Debug.LogError("Rail.GetSegment: Segment index " + segmentIndex + " is out of range.", this);
			return null;
		}
	}

	public void BuildSegment(int segmentIndex)
	{
		// An index GetActiveSegment cannot resolve yields null, and calling Build on it throws.
		GetActiveSegment (segmentIndex).Build ();
	}

	public void BuildBossSegment()
	{
		if (mBossSegment != null) {
			mBossSegment.Build ();
		}
	}

	public void BuildRail()
	{
		// Loops to mSegments.Length but resolves through GetActiveSegment, so on a boss rail the
		// final pass builds the boss segment instead of the last regular one.
		for (int segmentIndex=0; segmentIndex<mSegments.Length; segmentIndex++) {
			BuildSegment (segmentIndex);
		}
	}

	/// <param name="targetTransform">Translation value of the character. This is modified by movement.</param>
	/// <param name="segmentIndex">Segment index.</param>
	/// <param name="positionIndex">Waypoint index.</param>
	/// <param name="movement">Magnitude of movement along the spline.</param>
	public void CalculatePosition(ref LocalTransform targetTransform, ref int segmentIndex, ref int positionIndex, float movement)
	{
		// positionIndex names the next point ahead. A movement within EPSILON of zero snaps the
		// position onto that point instead of moving.
		Vector3 newPosition = targetTransform.mPosition;
		if (movement > 0.0f + Util.EPSILON) {
			// Move forward
			while (positionIndex < GetActiveSegment(segmentIndex).points.Length)
			{
				// Each pass jumps to the next point and spends that distance; on overshoot the
				// position backs off along the travel direction. Example: next point 3 away with
				// movement 2 leaves movement at -1 and the position 2 along the way, positionIndex
				// still on that point. Running out of points leaves the position on the last point
				// and positionIndex equal to the point count; forward motion does not step into
				// the next segment.
				Vector3 travelDisplacement = (GetActiveSegment (segmentIndex).points [positionIndex] - newPosition);
				newPosition = GetActiveSegment (segmentIndex).points [positionIndex];
				movement -= travelDisplacement.magnitude;
				if (movement < 0.0f - Util.EPSILON) {
					newPosition = newPosition + travelDisplacement.normalized * movement;
					movement -= travelDisplacement.normalized.magnitude * movement;
					break;
				}
				++positionIndex;
			}
		} else if (movement < 0.0f - Util.EPSILON) {
			// Move backward
			--positionIndex;
			ValidateIndices(ref segmentIndex, ref positionIndex);
			while (positionIndex >= 0)
			{
				Vector3 travelDisplacement = newPosition - GetActiveSegment(segmentIndex).points [positionIndex];
				newPosition = GetActiveSegment(segmentIndex).points [positionIndex];
				// Distances are added back to the negative movement; once it turns positive the
				// step overshot, and the position moves forward along travelDisplacement by that
				// amount.
				movement -= -travelDisplacement.magnitude;
				if (movement > 0.0f) {
					newPosition = newPosition + travelDisplacement.normalized * movement;
					movement -= travelDisplacement.normalized.magnitude * movement;
					break;
				}
				--positionIndex;
				ValidateIndices(ref segmentIndex, ref positionIndex);
			}
			// Having passed the first point of segment 0 with distance left, the position
			// continues beyond the rail start, opposite the facing computed at point 0.
			if (positionIndex < 0 && movement < 0.0f) {
				LocalTransform nextTransform = new LocalTransform (newPosition, targetTransform.mRotation);
				CalculateRotation (ref nextTransform, segmentIndex, 0);
				newPosition = newPosition + nextTransform.mForward * movement;
				movement -= nextTransform.mForward.magnitude * movement;
			}
		} else {
			// Stay in the same position
			ValidateIndices(ref segmentIndex, ref positionIndex);
			if (positionIndex >= 0 && positionIndex < GetActiveSegment(segmentIndex).points.Length) {
				newPosition = GetActiveSegment (segmentIndex).points [positionIndex];
			}
		}
		targetTransform.mPosition = newPosition;
	}

	/// <param name="targetTransform">Transform of the character. Its rotation is set to face along the spline.</param>
	/// <param name="segmentIndex">Segment index.</param>
	/// <param name="positionIndex">Waypoint index.</param>
	public void CalculateRotation(ref LocalTransform targetTransform, int segmentIndex, int positionIndex)
	{
		Vector3 newForward = Vector3.zero;
		// Looks first at earlier points for one at least 0.01 away and faces from it toward the
		// position; only if none is found does it look at later points.
		int indexOffset = Mathf.Min(positionIndex - 1, GetActiveSegment(segmentIndex).points.Length - 1);
		while (newForward.magnitude < 0.01f && indexOffset >= 0) {
			newForward = targetTransform.mPosition - GetActiveSegment(segmentIndex).points[indexOffset];
			indexOffset--;
		}

		indexOffset = positionIndex + 1;
		while (newForward.magnitude < 0.01f && indexOffset < GetActiveSegment(segmentIndex).points.Length) {
			newForward = GetActiveSegment(segmentIndex).points[indexOffset] - targetTransform.mPosition;
			indexOffset++;
		}

		// Match rotation of the waypoint at the start.
		//  This gets the rotation match correct when starting at the beggining of a segment or when
		//  having a smooth acceleration through a curve without snapping.
		if (newForward.magnitude < 0.01f) {
			// splineMap turns the point index into a waypoint index, whose own forward is used
			// when no nearby point gives a direction.
			int splineIndex = GetActiveSegment (segmentIndex).splineMap [positionIndex];
			Waypoint waypoint = GetActiveSegment (segmentIndex).mWaypoints [splineIndex];
			targetTransform.mRotation = Quaternion.LookRotation (waypoint.transform.forward, Vector3.up);
		} else {	
			newForward.y = 0.0f;
			targetTransform.mRotation = Quaternion.LookRotation (newForward.normalized, Vector3.up);
		}
	}

	/// <summary>
	/// Matches by GameObject instance ID and returns the first hit, skipping empty waypoint slots;
	/// on a miss both indices stay -1.
	/// </summary>
	public bool FindWaypoint(Waypoint waypoint, out int segmentIndex, out int waypointIndex)
	{
		segmentIndex  = -1;
		waypointIndex = -1;
		for (int segIndex = 0; segIndex < mSegments.Length; ++segIndex) {
			for (int wayIndex = 0; wayIndex < GetActiveSegment(segIndex).mWaypoints.Length; ++wayIndex) {
				if (GetActiveSegment(segIndex).mWaypoints[wayIndex] == null) {
					continue;
				}
				if (GetActiveSegment (segIndex).mWaypoints [wayIndex].gameObject.GetInstanceID () == waypoint.gameObject.GetInstanceID ()) {
					segmentIndex  = segIndex;
					waypointIndex = wayIndex;
					return true;
				}
			}
		}
		return false;
	}

	public void Organize()
	{
		for (int segIndex = 0; segIndex < mSegments.Length; ++segIndex) {
			// Segments become "<rail>.Sg<i>", with "_Boss" appended for the boss segment, and
			// waypoints "<segment>.Wp<j>"; SetAsLastSibling in index order makes child order match
			// array order.
			GetActiveSegment(segIndex).gameObject.name = this.gameObject.name + ".Sg" + segIndex;
			if (GetActiveSegment(segIndex) == mBossSegment) {
				GetActiveSegment(segIndex).gameObject.name += "_Boss";
			}
			GetActiveSegment(segIndex).transform.SetParent(this.transform);
			GetActiveSegment(segIndex).transform.SetAsLastSibling();
			
			for (int wayIndex = 0; wayIndex < GetActiveSegment(segIndex).mWaypoints.Length; ++wayIndex) {
				if (GetActiveSegment(segIndex).mWaypoints[wayIndex] == null) {
					continue;
				}
				GetActiveSegment(segIndex).mWaypoints [wayIndex].gameObject.name = GetActiveSegment(segIndex).gameObject.name + ".Wp" + wayIndex;
				
				GetActiveSegment(segIndex).mWaypoints [wayIndex].transform.SetParent (GetActiveSegment(segIndex).transform);
				GetActiveSegment(segIndex).mWaypoints [wayIndex].transform.SetAsLastSibling ();
			}
		}
	}

	private void ValidateIndices(ref int segmentIndex, ref int splineIndex)
	{
		// Clamps segmentIndex into range, then moves splineIndex across at most one segment
		// boundary. Example: segment 2, index -1, and segment 1 having 8 points gives segment 1,
		// index 7.
		if (segmentIndex < 0) {
			splineIndex = 0;
			segmentIndex = 0;
		}
		if (segmentIndex >= GetSegmentCount()) {
			segmentIndex = GetSegmentCount() - 1;
			// Past the last segment the index is pinned to that segment's final point.
			splineIndex = GetActiveSegment(segmentIndex).points.Length - 1;
		}
		if (splineIndex < 0 && segmentIndex > 0) {
			segmentIndex = segmentIndex - 1;
			splineIndex = splineIndex + GetActiveSegment(segmentIndex).points.Length;
		}
		if (splineIndex >= GetActiveSegment(segmentIndex).points.Length && segmentIndex < GetSegmentCount() - 1) {
			splineIndex = splineIndex - GetActiveSegment(segmentIndex).points.Length;
			segmentIndex = segmentIndex + 1;
		}
	}
}
