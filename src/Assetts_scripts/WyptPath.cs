/*
 * Evaluates, measures and draws curves defined by arrays of control points.
 */
using UnityEngine;

public static class WyptPath
{
    /// <summary>
    /// Repeatedly blends neighbouring points by u on a copy, leaving p unchanged. For example,
    /// points 0 and 10 at u 0.3 give 3.
    /// </summary>
    public static Vector3 PointOnPath(Vector3[] p, float u)
    {
        u = Mathf.Clamp01(u);
        Vector3[] array = new Vector3[p.Length];
        for (int i = 0; i < p.Length; i++)
        {
            array[i] = p[i];
        }
        for (int j = 1; j < array.Length; j++)
        {
            for (int k = 0; k < array.Length - j; k++)
            {
                array[k] = (1f - u) * array[k] + u * array[k + 1];
            }
        }
        return array[0];
    }

    /// <summary>
    /// Approximates length by summing PATH_SEGMENTS straight chords. With 20 segments, u steps by
    /// 0.05.
    /// </summary>
    public static float GetLength(Vector3[] p)
    {
        float num = 0f;
        Vector3 a = WyptPath.PointOnPath(p, 0f);
        for (int i = 1; i <= WyptPath.PATH_SEGMENTS; i++)
        {
            float u = 1f / (float)WyptPath.PATH_SEGMENTS * (float)i;
            Vector3 vector = WyptPath.PointOnPath(p, u);
            num += Vector3.Distance(a, vector);
            a = vector;
        }
        return num;
    }

    /// <summary>
    /// Draws the same chords with Gizmos, so it only shows when called from gizmo drawing.
    /// </summary>
    public static void DrawPath(Vector3[] p)
    {
        Vector3 a = WyptPath.PointOnPath(p, 0f);
        for (int i = 1; i <= WyptPath.PATH_SEGMENTS; i++)
        {
            float u = 1f / (float)WyptPath.PATH_SEGMENTS * (float)i;
            Vector3 vector = WyptPath.PointOnPath(p, u);
            Gizmos.DrawLine(a, vector);
            a = vector;
        }
    }

    public static readonly int PATH_SEGMENTS = 20;
}
