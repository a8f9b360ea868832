/*
 * Builds a sampled spline path through its waypoints. Build skips null waypoints and records each
 * waypoint's control point and its index in the point list, both in splineMap and on the waypoint.
 * It also inserts points sampled along the curve to the next waypoint and sums the straight gaps
 * into distance. Build has to run before points, distance or splineMap are read, and again after
 * waypoints move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Segment : MonoBehaviour
{
    public float distance
    {
        get
        {
            return this.mDistance;
        }
    }

    public Vector3[] points
    {
        get
        {
            return this.mSplinePoints;
        }
    }

    public Dictionary<int, int> splineMap
    {
        get
        {
            return this.mSplineMap;
        }
    }

    public void Build()
    {
        List<Vector3> list;
        list = new List<Vector3>();
        this.mSplineMap.Clear();
        for (int i = 0; i < this.mWaypoints.Length; i++)
        {
            if (this.mWaypoints[i]==null)
                continue;
            // Drops the waypoint's cached control point so moves since the last build are picked
            // up.
            this.mWaypoints[i].ClearCachedValue();
            this.mWaypoints[i].splineIndex = list.Count;
            this.mSplineMap.Add(list.Count, i);
            list.Add(this.mWaypoints[i].controlPoint);
            if (i + 1 < this.mWaypoints.Length && this.mWaypoints[i + 1] != null)
            {
                list.AddRange(this.InterpolateControlPoints(this.mWaypoints[i], this.mWaypoints[i + 1]));
            }
        }
        // The last waypoint is added again at its raw transform position, and its splineIndex and
        // map entry now point at this new index.
        if (this.mWaypoints.Length > 1 && this.mWaypoints[this.mWaypoints.Length - 1] != null)
        {
            this.mWaypoints[this.mWaypoints.Length - 1].splineIndex = list.Count;
            this.mSplineMap.Add(list.Count, this.mWaypoints.Length - 1);
            list.Add(this.mWaypoints[this.mWaypoints.Length - 1].transform.position);
        }
        float num = 0f;
        // Length is the sum of straight gaps between samples. For example, samples 0, 3 and 7
        // along a line give 7.
        for (int j = 1; j < list.Count; j++)
        {
            num += Vector3.Distance(list[j], list[j - 1]);
        }
        this.mDistance = num;
        this.mSplinePoints = list.ToArray();
    }

    /// <summary>
    /// Evaluates the cubic curve from wp0 to wp1, using their forward and backward handles, at
    /// alpha clamped to 0..1.
    /// </summary>
    private Vector3 SplinePoint(Waypoint wp0, Waypoint wp1, float alpha)
    {
        return WyptPath.PointOnPath(new Vector3[]
        {
            wp0.controlPoint, wp0.nextControlPoint, wp1.previousControlPoint, wp1.controlPoint
        }, Mathf.Clamp01(alpha));
    }

    /// <summary>
    /// Places samples about 0.0375 to 0.05 apart. The step starts at 0.01, and a step whose gap
    /// reaches 0.05 is undone and halved. A gap of at least 0.0375 is accepted, and passing u 1
    /// adds the curve's end point.
    /// </summary>
    private List<Vector3> InterpolateControlPoints(Waypoint wp0, Waypoint wp1)
    {
        List<Vector3> list = new List<Vector3>();
        float num = 0f;
        list.Add(wp0.controlPoint);
        while (num < 1f)
        {
            float num2 = num;
            float num3 = 0.01f;
            while (num2 < 1f)
            {
                num2 += num3;
                float num4 = Vector3.Distance(this.SplinePoint(wp0, wp1, num), this.SplinePoint(wp0, wp1, num2));
                if (num4 >= 0.05f)
                {
                    num2 -= num3;
                    num3 /= 2f;
                }
                else if (num4 >= 0.0375f)
                {
                    break;
                }
            }
            list.Add(this.SplinePoint(wp0, wp1, Mathf.Clamp01(num2)));
            num = num2;
        }
        return list;
    }

    private const float MAX_INTERVAL_LENGTH = 0.05f;

    private float mDistance;

    public int mLerpPassCount = 20;

    public Waypoint[] mWaypoints = new Waypoint[0];

    private Vector3[] mSplinePoints = new Vector3[0];

    /// <summary>
    /// Maps an index in points back to that waypoint's index in mWaypoints.
    /// </summary>
    private Dictionary<int, int> mSplineMap = new Dictionary<int, int>();
}
