/*
 * A path waypoint whose curve handles lie along its transform's forward axis, scaled by the two
 * influence fields. controlPoint is computed once and cached until ClearCachedValue is called. It
 * is the transform position, except that the last waypoint of a multi-waypoint segment, found
 * through the parent Rail, is pulled 10 units back along its flattened forward direction.
 * splineIndex is written by Segment.Build.
 */
using System;
using UnityEngine;
using Core;

[Serializable]
public class Waypoint : MonoBehaviour
{
    public Vector3 controlPoint
    {
        get
        {
            if (!this._controlPointCached)
            {
                this._controlPointCached = true;
                Rail rail;
                int segmentIndex;
                int waypointIndex;
                this._controlPoint = transform.position;
                if (this.FindParentRail(out rail, out segmentIndex, out waypointIndex))
                {
                    int wyptCount = rail.GetActiveSegment(segmentIndex).mWaypoints.Length;
                    // For example, index 3 in a 4-waypoint segment is pulled back, while a lone
                    // waypoint is not.
                    if (waypointIndex == wyptCount - 1 && wyptCount > 1)
                    {
                        this._controlPoint = transform.position + Util.Vector2To3(this.forward2D, 0f).normalized * -10f;
                    }
                }
            }
            return this._controlPoint;
        }
    }

    public Vector3 previousControlPoint
    {
        get
        {
            return this.controlPoint + -this.mBackwardInfluence * transform.forward;
        }
    }

    public Vector3 nextControlPoint
    {
        get
        {
            return this.controlPoint + this.mForwardInfluence * transform.forward;
        }
    }

    public Vector2 forward2D
    {
        get
        {
            return Util.Vector3To2(transform.forward).normalized;
        }
    }

    public Vector2 right2D
    {
        get
        {
            return Util.Vector3To2(transform.right).normalized;
        }
    }

    public Vector2 controlPoint2D
    {
        get
        {
            return Util.Vector3To2(this.controlPoint);
        }
    }

    public int splineIndex
    {
        get
        {
            return this.mSplineIndex;
        }
        set
        {
            this.mSplineIndex = value;
        }
    }

    public void ClearCachedValue()
    {
        this._controlPointCached = false;
    }

    /// <summary>
    /// Both indices start at -1 and are filled by the Rail. True only when a Rail exists above this
    /// object and both indices come back at 0 or more.
    /// </summary>
    public bool FindParentRail(out Rail rail, out int segmentIndex, out int waypointIndex)
    {
        rail = this.transform.GetComponentInParent<Rail>();
        segmentIndex = -1;
        waypointIndex = -1;
        if (rail == null)
        {
            return false;
        }
        rail.FindWaypoint(this, out segmentIndex, out waypointIndex);
        return segmentIndex >= 0 && waypointIndex >= 0;
    }

    private bool _controlPointCached;

    public float mForwardInfluence = 0.05f;

    public float mBackwardInfluence = 0.05f;

    /// <summary>
    /// Stays -1 until a segment build assigns it.
    /// </summary>
    private int mSplineIndex = -1;

    private Vector3 _controlPoint = Vector3.zero;
}
