using System.Globalization;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using System.Linq;
using DB;

public static class GameUtil
{
    public static readonly float LOADING_SPINNER_THRESHOLD_DURATION = 0.25f;

    // We want the N format, but the default is a sequence of comma-separated values (e.g. 10,000).
    // To override, we just reuse the default format info, but change the separator.
	public static NumberFormatInfo SPACE_SEPARATED_NUMBER_FORMAT
	{
		// Each read builds a new instance with invariant defaults apart from the group separator,
		// so one caller's changes never reach another.
		get
		{
			return new NumberFormatInfo
			{
				// Fortunately, it's just a naked space.
				NumberGroupSeparator = " "
			};
		}
	}

    /// <summary>
    /// Calculates how long an effect/animation takes. Works for Spine and Particle systems. Useful for effects that end themselves(our other things we want to END)
    /// </summary>
    /// <param name="gameObject"></param>
    /// <returns></returns>
    public static float CalculateEffectLifetime(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return 0f;
        }
        float maxLifetime = 0f;

        var psArray = gameObject.GetComponentsInChildren<ParticleSystem>();

        for (int i = 0; i < psArray.Length; i++)
        {
            ParticleSystem ps = psArray[i];
            // Worst case for one system: startDelay 0.5 + duration 2 + startLifetime 1 gives 3.5
            // seconds.
            maxLifetime = Mathf.Max(maxLifetime, ps.startDelay + ps.duration + ps.startLifetime);
        }

        var sgArray = gameObject.GetComponentsInChildren<SkeletonGraphic>();

        for (int i = 0; i < sgArray.Length; i++)
        {
            SkeletonGraphic sg = sgArray[i];
            // Only track 0 is measured. A skeleton with nothing playing on it adds nothing.
            var track = sg.AnimationState.GetCurrent(0);
            // Real time is clip length over speed: a 2 second clip at timeScale 0.5 lasts 4
            // seconds. A timeScale of 0 gives float Infinity.
            if (track != null) maxLifetime = Mathf.Max(maxLifetime, track.Animation.Duration / (float)sg.timeScale);
        }

        var saArray = gameObject.GetComponentsInChildren<SkeletonAnimation>();

        for (int i = 0; i < saArray.Length; i++)
        {
            SkeletonAnimation sa = saArray[i];
            var track = sa.state.GetCurrent(0);
            if (track != null) maxLifetime = Mathf.Max(maxLifetime, track.Animation.Duration / (float)sa.timeScale);
        }

        // This is 0 when the object has no particle systems or skeletons.
        return maxLifetime;

    }


    /// <summary>
    /// Formats the number string for display in UI, defers to current culture's convention if CurrentCulture not overridden.
    /// </summary>
    /// <param name="number">The integer to format as string.</param>
    /// <returns>The number formatted like this: "10 000". (This example is for Swedish culture.)</returns>
    public static string FormatNumber(long number)
    {
        // The format info is passed explicitly, so the output does not depend on CurrentCulture:
        // 10000 gives "10 000" and -1234567 gives "-1 234 567".
        return number.ToString("N0", SPACE_SEPARATED_NUMBER_FORMAT);
    }

	public static string FormatNumber(int number)
	{
		return number.ToString("N0", SPACE_SEPARATED_NUMBER_FORMAT);
	}

    /// <summary>
    /// Given an input of 0-1, it follows the concept of animation curves and returns a little 'smoothed' version
    /// Was copy pasted from a between.js cubic bezier function
    /// </summary>
    /// <returns>The bezier.</returns>
    /// <param name="t">T.</param>
    /// <param name="p1x">P1x.</param>
    /// <param name="p1y">P1y.</param>
    /// <param name="p2x">P2x.</param>
    /// <param name="p2y">P2y.</param>
    public static float CubicBezier( float t, float p1x, float p1y, float p2x, float p2y){

        // 0 <= start <= 1
        // 0 <= end <= 1
        // p1y p2y can have values outside of these bounds - this is to create springy effects

        float t1 = 1f-t;

        // Cubic from 0 to 1 with p1y and p2y as the inner weights. With t 0.5, p1y 0 and p2y 1: 0
        // + 0.375 + 0.125 = 0.5.
        return ( 3f * t1*t1*t*p1y )
            + ( 3f * t1*t*t*p2y )
            + ( t*t*t );
    }



}
