using System.Collections;
using UnityEngine;

/// <summary>
/// After start, downloads the asset bundles listed in the DownloadQueue table one after another in
/// the background, so that later menus and battles find them ready.
/// </summary>
public class BackgroundDownloadQueue : Singleton<BackgroundDownloadQueue>
{
	private bool started = false;

	public void Init()
	{
		if (started)
		{
			return;
		}
		started = true;
		StartCoroutine(DownloadQueue());
	}

	private IEnumerator DownloadQueue()
	{
		foreach (GSDownloadQueue entry in GSDownloadQueue.sortedDownloadQueue())
		{
			if (entry.wifiOnly && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				Debug.Log("BackgroundDownloadQueue: skipping " + entry.directory + "/" + entry.assetbundle + " (wifi only)");
				continue;
			}

			var download = ABM.Instance.SkipQueueAndDownloadAssetBundleImmediately(entry.directory, entry.assetbundle);
			if (download != null)
			{
				yield return download;
			}
		}
		Debug.Log("BackgroundDownloadQueue: done");
	}

	public override void Reset()
	{
		base.Reset();
		started = false;
	}
}
