/*
 * Makes every active CanvasScaler recompute its layout by raising the reference height one unit
 * for a frame, then restoring it; as a coroutine it spends one frame per scaler.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerHack
{
    public static IEnumerator fixCanvasScalerIssue()
    {
        CanvasScaler[] scalers = GameObject.FindObjectsOfType<CanvasScaler>();
        foreach (CanvasScaler scaler in scalers)
        {
            Vector2 oldRes = scaler.referenceResolution;
            scaler.referenceResolution = new Vector2(oldRes.x, oldRes.y + 1f);   //trigger a recalculation of the scaling and positioning
            yield return null;
            scaler.referenceResolution = oldRes;
        }
    }
}
