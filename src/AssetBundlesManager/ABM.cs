/*
 * Wraps the per-directory asset bundle managers in one scene singleton for loading, downloading
 * and unloading bundles. Asset loads ask the static AssetBundleManager for a load operation; a
 * coroutine on this object then polls it each frame, reports progress and hands the typed asset to
 * the caller's callback. The download-state and unload helpers walk every registered manager
 * instance, so a bundle name is acted on wherever it is known. The batch download coroutine starts
 * all requested downloads together and weights its progress value by each bundle's file size. It
 * reports each requested bundle to a per-bundle callback, with a null bundle when none is
 * available, and then calls a final completion callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using AssetBundles;

public class ABM : Singleton<ABM>
{
    /// <summary>
    /// This should only be called to quickly download AssetBundles such as onboarding ones at the start of the game. This doesnt follow the queue system.
    /// </summary>
    /// <param name="assetBundleName"></param>
	public AssetBundleDownloadFromWebOperation SkipQueueAndDownloadAssetBundleImmediately (string directory, string assetBundleName)
    {
        return AssetBundles.AssetBundleManager.getInstance(directory).SkipQueueAndDownloadImmediately (assetBundleName);
	}

	public AssetBundleLoadAssetOperation GetPrefabAsync (string prefabName, Action<GameObject> completeCallback, Action<float> progressCallback = null, Action<string> errorCallback = null)
	{
		return GetAssetAsync<GameObject> (prefabName, completeCallback, progressCallback, errorCallback);
	}

	public AssetBundleLoadAssetOperation GetTextureAsync(string textureName, Action<Texture> completeCallback)
	{
        return GetAssetAsync<Texture>(textureName, completeCallback);
	}

	public void GetSpriteAsync (string spriteName, Action<Sprite> completeCallback)
	{
		GetAssetAsync<Sprite>(spriteName, completeCallback);
	}

	public AssetBundleLoadAssetOperation GetMaterialAsync (string materialName, Action<Material> completeCallback)
	{
		return GetAssetAsync<Material>(materialName, completeCallback);
	}
		
	public AssetBundleLoadAssetOperation GetAssetAsync<T> (string assetName, Action<T> completeCallback, Action<float> progressCallback = null, Action<string> errorCallback = null) where T : UnityEngine.Object
    {
        // The caller's callback is copied to its own variable because errorCallback is reassigned
        // below; a wrapper that called errorCallback would then call itself.
        Action<string> userErrorCallback = errorCallback;
        // On failure the wrapper either forwards the error or logs it, then calls completeCallback
        // with null, so a caller waiting on completion still hears back when the load fails.
        errorCallback = (error) => { 
            if (userErrorCallback != null)
                userErrorCallback(error);
            else
                Debug.LogError("Error during GetAssetAsync for " + assetName + ": " + error);

            if (completeCallback != null)
                completeCallback(null);
        };

        // The wrapper, not the caller's callback, goes to the manager, so errors take the path
        // above.
        AssetBundleLoadAssetOperation request = AssetBundleManager.GetAsset<T> (assetName, errorCallback);
        

		// No coroutine is started in this case, so completeCallback runs only if the manager
		// reported an error through the wrapper.
		if (request == null)
        {
            return null;
        }

		
		// The request is returned at once while the coroutine finishes it, so a caller can poll it
		// or just wait for the callback.
		StartCoroutine (GetAssetAsyncCoroutine (request, completeCallback, progressCallback));

		return request;
	}

	/// <summary>
	/// Polls the operation once per frame until IsDone, passes each frame's Progress value to
	/// progressCallback, then reads the asset as T for completeCallback; a null request gives an
	/// immediate null completion.
	/// </summary>
	IEnumerator GetAssetAsyncCoroutine<T>(AssetBundleLoadAssetOperation request, Action<T> completeCallback, Action<float> progressCallback = null) where T:UnityEngine.Object
    {
		if (request == null)
        {
            if (completeCallback != null)
                completeCallback(null);

			yield break;
		}

		// make sure it starts
		StartCoroutine (request);
		
		while (!request.IsDone())
        {
			if (progressCallback != null) {
				progressCallback(request.Progress ());
			}
			
			yield return null;
		}

		T asset = request.GetAsset<T> ();
		if (completeCallback != null) {
			completeCallback (asset);
		}
	}


    /// <summary>
    /// Are Downloads in progress?
    /// </summary>
    /// <returns></returns>
	public bool areDownloadsInProgress ()
	{
        // Returns true as soon as any manager instance has a non-empty downloading list; with no
        // instances map, nothing can be downloading.
        if (AssetBundleManager.instances == null) return false;

        foreach (var abm in AssetBundleManager.instances.Values)
        {
            if (abm.m_DownloadingBundles != null && abm.m_DownloadingBundles.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

	/// <summary>
	/// Get a synchronous load of the asset
	/// </summary>
	/// <param name="assetName"></param>
	/// <returns></returns>
	public T loadAsset <T> (string assetName) where T : UnityEngine.Object
	{
		// The lowercased name is used for both the bundle lookup and LoadAsset, so callers may
		// pass any casing.
		assetName = assetName.ToLower ();
		var assetBundleName = AssetBundles.AssetBundleManager.GetAssetBundleNameForAssetName(assetName);
		if (assetBundleName == null) return null;

		string error;
		// loadIfUnLoaded is false, so this only finds a bundle already in memory; otherwise it
		// returns null, logging any error.
		LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out error, loadIfUnLoaded: false);
		if (bundle == null)
		{
			if (error != null) Debug.LogError(error);
			return null;
		}

		var bundleAsset = bundle.m_AssetBundle;
		if (bundleAsset == null) return null;
		return bundleAsset.LoadAsset<T>(assetName);
	}


    /// <summary>
    /// Gets the number of downloads in progress
    /// </summary>
    /// <returns></returns>
	public int getNumDownloadsInProgress ()
	{
        // Counts downloading plus queued bundles, but only for managers that currently have
        // something downloading: a manager with 2 downloading and 3 queued adds 5, while one with
        // 0 downloading and 4 queued adds nothing.
        if (AssetBundleManager.instances == null) return 0;

        int count = 0;
        foreach (var abm in AssetBundleManager.instances.Values)
        {
            if (abm.m_DownloadingBundles != null && abm.m_DownloadingBundles.Count > 0)
            {
                count += abm.m_DownloadingBundles.Count;
                count += abm.m_QueuedAssetBundles.Count;
            }
        }

        return count;
	}
	
	/// <summary>
	/// Releases Memory from a AssetBundle
	/// </summary>
	/// <param name="name">Asset Bundle Name</param>
	/// <param name="unloadAssets">Unload assets even if there is a cross reference?</param>
	/// <param name="forced">Force the unloading of the asset. If its references arent 0 this might not be the desired action.</param>
	public void unloadAssetBundle (string name, bool unloadAssets = false, bool forced = false, bool unloadDependencies = true)
	{
        // The name goes to every manager instance, so the bundle is released from whichever
        // directory loaded it; managers that never loaded it get the call too.
        foreach (var abm in AssetBundleManager.instances.Values)
        {
            abm.UnloadAssetBundle(name, unloadAssets, forced, unloadDependencies);
        }
	}


	/// <summary>
	/// Unloads a prefab's assetbundle.
	/// </summary>
	/// <param name="prefabName"></param>
	/// <param name="unloadAssets"></param>
	/// <param name="forced"></param>
	public void unloadPrefabsAssetBundle (string prefabName, bool unloadAssets = false, bool forced = false, bool unloadDependencies = true)
	{
		if (prefabName == null) return;

		// The prefab name is resolved to its owning bundle, which is then unloaded from every
		// manager as in unloadAssetBundle.
		var assetBundleName = AssetBundleManager.GetAssetBundleNameForAssetName(prefabName);
		if (assetBundleName == null)
		{
			Debug.LogError("Trying to unload the assetBundle for the prefab " + prefabName + ", but no assetBundle exists for that.");
			return;
		}

        foreach (var abm in AssetBundleManager.instances.Values)
        {
            abm.UnloadAssetBundle(assetBundleName, unloadAssets, forced, unloadDependencies);
        }
	}

	public void unloadPrefabsAssetBundle(List<string> prefabNames)
	{
		foreach (var prefabName in prefabNames)
		{
			// Each name uses the defaults: assets kept, not forced, dependencies unloaded.
			unloadPrefabsAssetBundle(prefabName, unloadAssets: false, forced: false, unloadDependencies: true);
		}
	}

	public void unloadAllAssetBundles()
	{
		AssetBundleManager.UnloadAllAssetBundles();
	}

	public void unloadAllAssetBundlesExcept(List<string> exceptions, bool unloadAssets = false)
	{
		AssetBundleManager.UnloadAllAssetBundlesExcept(exceptions, unloadAssets);
	}

	public List<string> GetAssetBundleNamesForPrefabNames(List<string> prefabNames, bool includeDependencies = true)
	{
		// A set collapses duplicates, so a dependency shared by several prefabs, or two prefabs in
		// one bundle, yields a single name.
		HashSet<string> assetBundleNames = new HashSet<string>();
		foreach (var prefabName in prefabNames)
		{
            if (prefabName == null) continue;

			// Null names and names with no owning bundle are skipped without logging.
			var assetBundleName = AssetBundleManager.GetAssetBundleNameForAssetName(prefabName);
            if (assetBundleName == null)
            {
                continue;
            }

            var abm = AssetBundleManager.GetABMForAssetBundle(assetBundleName);

			// Dependencies come from the manager that owns the bundle; a null list adds nothing.
			if (includeDependencies)
			{
				var deps = abm.AssetBundleDependencies(assetBundleName);
                if (deps != null)
                {
                    foreach (var dep in deps)
                    {
                        assetBundleNames.Add(dep);
                    }
                }
            }

			assetBundleNames.Add(assetBundleName);
		}
		return assetBundleNames.ToList();
	}

	public void batchDownloadAssetBundles(List<string> assetBundleNames, Action<float> onProgress = null, Action<string, UnityEngine.AssetBundle> onCompleteEach = null, Action onCompleteTotal = null)
	{
		StartCoroutine(batchDownloadAssetBundlesCoroutine(assetBundleNames, onProgress, onCompleteEach, onCompleteTotal));
	}

	// onComplete is called with a null assetBundle if it fails to download (for some reason)
	public IEnumerator batchDownloadAssetBundlesCoroutine(List<string> assetBundleNames, Action<float> onProgress = null, Action<string, UnityEngine.AssetBundle> onCompleteEach = null, Action onCompleteTotal = null)
	{
		// Working copy: a name leaves this list once its per-bundle callback has been called, and
		// the loop below runs until the list is empty or no manager is downloading.
		var assetBundleNamesLeft = new List<string>(assetBundleNames);
		Dictionary<string, AssetBundleLoadOperation> runningOps = new Dictionary<string, AssetBundleLoadOperation>();
		// File sizes weight the progress value, so a large bundle moves it more than a small one.
		Dictionary<string, long> assetBundleFileSizes = new Dictionary<string, long>(assetBundleNames.Count);
		long totalFilesSizeDownloaded = 0;
		long totalFilesSizeToDownload = 0;
		foreach (var assetBundleName in assetBundleNames)
		{
			var assetBundleManager = AssetBundleManager.GetABMForAssetBundle(assetBundleName);
			if (assetBundleManager == null)
			{
				// If the assetbundlemanager doesnt exist, just remove it
				assetBundleNamesLeft.Remove(assetBundleName);
				// Such a bundle is reported at once with a null bundle and adds nothing to the
				// total size.
				if (onCompleteEach != null)
				{
					onCompleteEach(assetBundleName, null);
				}
				continue;
			}
			// The size is recorded before the download starts so both the already-downloaded path
			// and the polling loop can look it up.
			assetBundleFileSizes[assetBundleName] = assetBundleManager.GetInstanceAssetBundleSize(assetBundleName);
            totalFilesSizeToDownload += assetBundleFileSizes[assetBundleName];

			// Start Async downloading assetBundle
			// For assetBundles that are already downloaded we do not end early and wait until everything is completed.
			AssetBundleManager.GetAssetBundle(assetBundleName, (op) =>
			{
				// For assetbundles already downloaded, they will just return with a null operation since they are already downloaded.
				var downloadedAssetBundleName = assetBundleName;
				// A web download operation carries its own bundle name, which then keys runningOps
				// and the size lookup; other operation types keep the requested name.
				var downloadFromWebOp = op as AssetBundleDownloadFromWebOperation;
				if (downloadFromWebOp != null)
				{
					downloadedAssetBundleName = downloadFromWebOp.assetBundleName;
				}

				if (op != null)
				{
					// Stored operations are polled and reported by the loop below, not here.
					runningOps[downloadedAssetBundleName] = op; 
				}
				else // File sizes are lost since there's nothing to call progress on
				{
					// With no operation to poll, the whole file size counts as downloaded at once,
					// and the bundle is reported with whatever is already loaded, or null.
					totalFilesSizeDownloaded += assetBundleFileSizes[downloadedAssetBundleName];
					
                    string error;
					var assetBundle = AssetBundleManager.GetLoadedAssetBundle(downloadedAssetBundleName, out error, loadIfUnLoaded: false);
					var unityAssetBundle = (UnityEngine.AssetBundle)null;
					if (assetBundle != null)
					{
						unityAssetBundle = assetBundle.m_AssetBundle;
					}
					if (onCompleteEach != null)
					{
						onCompleteEach(downloadedAssetBundleName, unityAssetBundle);
					}
					
					assetBundleNamesLeft.Remove(downloadedAssetBundleName);
				}
			});
		}

		// Ends when every bundle has been reported, or when no manager has an active download; any
		// names left then are handled after the loop.
		while ((assetBundleNamesLeft.Count > 0) && this.areDownloadsInProgress())
        {
			long inProgressFilesSize = 0;
			foreach (var assetBundleName in assetBundleNames)
			{
				// Walks the original list so callbacks follow the caller's order; names already
				// reported are skipped.
				if (!assetBundleNamesLeft.Any(x => x == assetBundleName)) continue; // If it is no longer needed/left keep going

				var fileSize = assetBundleFileSizes[assetBundleName];
				if (runningOps.ContainsKey(assetBundleName))
				{
					var op = runningOps[assetBundleName];
					// A finished operation adds its full size once and leaves both runningOps and
					// the remaining list. It is reported with the bundle from a web download, or
					// with null for other operation types or a download that produced no bundle.
					if (op.IsDone()) 
					{ 
						totalFilesSizeDownloaded += fileSize;

						runningOps.Remove(assetBundleName);
						assetBundleNamesLeft.Remove(assetBundleName);

						var downloadFromWebOp = op as AssetBundleDownloadFromWebOperation;
						var assetBundle = (UnityEngine.AssetBundle)null;
						if (downloadFromWebOp != null)
						{
							if (downloadFromWebOp.assetBundle != null)
							{
                                assetBundle = downloadFromWebOp.assetBundle.m_AssetBundle;
							}
							else
							{
								Debug.LogError("download of " + downloadFromWebOp.assetBundleName + " was null");
							}
						}

						if (onCompleteEach != null)
						{
                            onCompleteEach(assetBundleName, assetBundle);
						}

					}
					else 
					{
						// Partial sizes round to the nearest whole unit: a 300-byte bundle at
						// progress 0.5 adds (long)(150 + 0.5) = 150, and a 3-byte one adds
						// (long)(1.5 + 0.5) = 2.
						inProgressFilesSize += (long)((fileSize * op.Progress()) + 0.5f);
					}
				}
			}
			
			// Completed plus in-flight size over the total: with sizes 100 and 300, the first done
			// and the second at 0.5, progress is (100 + 150) / 400 = 0.625.
			float progress = (float)(totalFilesSizeDownloaded + inProgressFilesSize) / (float)totalFilesSizeToDownload;

			if (onProgress != null)
			{
				onProgress(progress);
			}
			yield return null;
		}

		// Names still waiting when the loop exits are treated like already-downloaded bundles: a
		// warning, then the per-bundle callback with the loaded bundle or null.
		foreach (var assetBundleName in assetBundleNamesLeft)
		{
			Debug.LogWarning ("Assetbundle was trying to be loaded but fell through the cracks: " + assetBundleName);
			string error;
			var assetBundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName, out error, loadIfUnLoaded: false);

			var unityAssetBundle = (UnityEngine.AssetBundle)null;
			if (assetBundle != null)
			{
				unityAssetBundle = assetBundle.m_AssetBundle;
			}

			if (onCompleteEach != null)
			{
				onCompleteEach(assetBundleName, unityAssetBundle);
			}
		}
		// Cleared only after the foreach, since removing items while enumerating the list would
		// throw.
		assetBundleNamesLeft.Clear();


		// Runs after the leftovers above have been reported.
		if (onCompleteTotal != null)
		{
			onCompleteTotal();
		}
	}
}
