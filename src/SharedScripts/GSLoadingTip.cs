/*
 * Picks a random loading-screen tip, weighted by each tip's frequency. When a user is logged in,
 * only tips with no key requirement or with a key that user holds are considered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GSLoadingTip : GSStaticData<GSLoadingTip>
{
    public string text;
    public int requireKey = -1; // optional, specify a requireKey to require a key to show this message.
    public float frequency;

    public static string PickLoadingTip ()
    {
		if (data == null)
			return null;

		List<GSLoadingTip> tips = data.Values.ToList ();

		if (BlitzHelper.currentUser != null)
			tips = tips.Where (x => x.requireKey < 0 || BlitzHelper.currentUser.keys.ContainsKey (x.requireKey)).ToList ();

        if (tips.Count == 0)
            return null;

        float totalFrequency = tips.Sum(x => x.frequency);
        float value = UnityEngine.Random.Range (0, totalFrequency);

        float checkValue = value;
		for (int i = 0; i < tips.Count; i++)
		{
			var tip = tips[i];
			// Each tip's weight is subtracted from the roll in turn. For example, weights 1 and 3
			// with a roll of 2.5 leave 1.5 after the first tip and -1.5 after the second, so the
			// second tip is picked.
			checkValue -= tip.frequency;

			if (checkValue <= 0)
            {
				return tip.text;
			}
		}

		return tips.Last ().text;
    }
}
