/*
 * Describes asset bundle downloads, each with a target directory and a wifi-only flag, and returns
 * them in natural numeric order of their keys, cached after the first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class GSDownloadQueue : GSStaticData<GSDownloadQueue>
{
	public string assetbundle;
	public string directory;
	public bool wifiOnly;

	private static List<GSDownloadQueue> sortedCache = null;

	/// <summary>
	/// Returns a list of downloads, sorted numerically by the numbers in their keys.
	/// </summary>
	public static List<GSDownloadQueue> sortedDownloadQueue()
	{
		// The sorted list is cached on first use, so later changes to data are not reflected.
		if (sortedCache == null)
		{
			// Each digit run is left-padded to 10 characters so that string order matches numeric
			// order. For example, "q2" becomes "q0000000002" and sorts before "q10", which becomes
			// "q0000000010".
			List<string> keysSorted = data.Keys.ToList().OrderBy(x => Regex.Replace(x, "[0-9]+", match => match.Value.PadLeft(10, '0'))).ToList<string>();

			sortedCache = new List<GSDownloadQueue>(keysSorted.Count);

			foreach (string key in keysSorted)
				sortedCache.Add(data[key]);
		}

		return sortedCache;
	}

	public static string PadNumbers(string input)
	{
		// Applies the same padding as the sort key used in sortedDownloadQueue.
		return Regex.Replace(input, "[0-9]+", match => match.Value.PadLeft(10, '0'));
	}
}
