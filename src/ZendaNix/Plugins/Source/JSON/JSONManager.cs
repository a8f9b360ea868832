using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// Caches JSON text by key. A key is in downloadsInProgress only while its network request runs,
/// and in loadedJSONs once its text is stored.
/// </summary>
public class JSONManager : Singleton<JSONManager> {

    private Dictionary<string, JSONAsset> loadedJSONs = new Dictionary<string, JSONAsset>();
    private HashSet<string> downloadsInProgress = new HashSet<string>();

    private Dictionary<string, int> localVersions = new Dictionary<string, int>();
    private Dictionary<string, int> remoteVersions = new Dictionary<string, int>();

    /// <summary>
    /// Read strings from local .txt files. These are non-versioned json files. Not much data in them.
    /// To be used for debugging. Use thsi only if really need to.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static T loadLocalJSON<T>(string filename)
    {
        TextAsset txt = null;

        // If no asset exists under json/, Load returns null and the next line throws.
        txt = (TextAsset)Resources.Load("json/" + filename);

        return JsonConvert.DeserializeObject<T>(txt.text);
    }

    public string getJSON(string filename)
    {
        if (!loadedJSONs.ContainsKey(filename))
        {
            Debug.LogWarning("JSON file " + filename + " was not loaded yet! loading local file");
            // With async false the local load has no yield, so the entry is stored before
            // StartCoroutine returns. The read below depends on that.
            loadJSONFile(filename, true, -1, true);
        }
        return loadedJSONs[filename].json;
    }

    public void getJSONAsync(string filename, System.Action<string> completeCallback)
    {
        // Text that is already cached is handed to the callback synchronously, before this method
        // returns.
        if (loadedJSONs.ContainsKey(filename))
        {
            if (completeCallback != null)
            {
                completeCallback(loadedJSONs[filename].json);
            }
            return;
        }
        Debug.LogWarning("JSON file " + filename + " was not loaded yet! loading local file");
        StartCoroutine(getJSONAsyncCoroutine(filename, completeCallback));
    }

    public IEnumerator getJSONAsyncCoroutine(string filename, System.Action<string> completeCallback)
    {
        // forceRedownload is false, so this returns at once if the key is already loading or
        // loaded. The wait below covers both cases.
        yield return StartCoroutine(loadJSON(filename, true, -1, false, null, true));//async=true -> loads files from json/

        // This waits on filename, which is also the key used above. If the entry is never stored,
        // the wait never ends.
        yield return StartCoroutine(waitForFile(filename));
        if (completeCallback != null)
        {
            completeCallback(loadedJSONs[filename].json);
        }
    }

    /// <summary>
    /// This is the main caller function of this class. Run it ASAP at the beginning of a game lifecycle to start pre-downloading things. 
    /// This function will determine if we need to download a file or load a downloaded local file, and do all the work, both async.
    /// * Local file checking currently only works on the first run of the game
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public void startLoadJSONFile(string filename)
    {

        // -1 stands for "no known version" here and in the remote lookup below.
        int localVersion = -1;

        if (localVersions.ContainsKey(filename))//store on device if you have the file
        {
            localVersion = localVersions[filename];
        }

        if (localVersions.ContainsKey(filename))// we have local file
        {
            // Any difference, higher or lower, counts as a new version.
            if (remoteVersions.ContainsKey(filename) && remoteVersions[filename] != localVersions[filename])
            { // we have local file but there is a new version that should be downloaded.
                loadJSONFile(filename, false, remoteVersions[filename]);
            }
            else
            { // we have local file, and its up-to-date. load it straight away.
                loadJSONFile(filename, true, localVersion);
            }
        }
        else
        { // we dont have local file, download new
            loadJSONFile(filename, false, remoteVersions.ContainsKey(filename) ? remoteVersions[filename] : -1);
        }
    }

    private void loadJSONFile(string filename, bool loadLocalFile, int version, bool forceRedownload = false, string keyname = null, bool async = false) {
        StartCoroutine(loadJSON(filename, loadLocalFile, version, forceRedownload, keyname, async));
    }

    private IEnumerator loadJSON(string filename, bool loadLocalFile, int version, bool forceRedownload = false, string keyname = null, bool async = false)
    {
        if (keyname == null)
        {
            keyname = filename;
        }


        // A load for a key that is already downloading or stored is dropped unless forced.
        if (!canLoadFile(keyname) && !forceRedownload)
        {
            yield break;
        }
        forceRedownload = true;

        Debug.LogWarning("loading json: " + filename + " localfile: " + loadLocalFile + " version: " + version + " forceredownload: " + forceRedownload);

        if (loadLocalFile)
        {
            yield return StartCoroutine(this.loadLocalFile(filename, keyname, version, async));
            yield break;
        }

        // Past the guard, a download always drops the cached entry before fetching.
        if (forceRedownload && loadedJSONs.ContainsKey(keyname))
        {
            loadedJSONs.Remove(keyname);
        }

        string baseURL = Settings.jsonAddress;

        string fullURL = baseURL + filename + ".json";

        // Marking the key before the request makes canLoadFile reject parallel loads. It is
        // cleared after completion whether or not the request failed.
        downloadsInProgress.Add(keyname);

        ELog.startTimer("dl " + fullURL);
        WWW www = new WWW(fullURL);

        yield return www;

        ELog.endTimer("dl " + fullURL);

        downloadsInProgress.Remove(keyname);

        if (www.error != null)
        {
            Debug.LogError("download failed: " + fullURL + " " + www.error);
            // On failure the bundled copy under json/ is stored, still tagged with the requested
            // version.
            yield return StartCoroutine(this.loadLocalFile(filename, keyname, version, async));
            yield break;
        }

        JSONAsset asset = default(JSONAsset);
        asset.downloaded = true;
        asset.json = www.text;
        asset.version = version;
        www.Dispose();

        // The indexer overwrites any entry stored while the request was running.
        loadedJSONs[keyname] = asset;
    }

    private bool canLoadFile(string keyname)
    {
        if (downloadsInProgress.Contains(keyname) || loadedJSONs.ContainsKey(keyname))
        {
            return false;
        }
        return true;
    }

    //for use in non coroutine loads
    public string readLocalJSON(string filename)
    {
        TextAsset localJSONListAsset = (TextAsset)Resources.Load("json/" + filename);
        return localJSONListAsset.text;
    }

    private IEnumerator loadLocalFile(string filename, string keyname, int version, bool async = false)
    {
        Debug.Log("JSONManager: loading local file: " + filename + ". version: " + version);
        TextAsset localJSONListAsset = null;

        if (async)
        {
            ResourceRequest request = Resources.LoadAsync<TextAsset>("json/" + filename);
            // The async path spreads the load over frames. The sync path blocks within this frame.
            yield return request;//takes the longest time
            localJSONListAsset = request.asset as TextAsset;
        }
        else
        {
            localJSONListAsset = (TextAsset)Resources.Load("json/" + filename);
        }

        //Resource is bundled with the game, we don't really need to catch errors here
        JSONAsset asset = default(JSONAsset);
        asset.downloaded = true;
        // A missing resource leaves this null and the line throws.
        asset.json = localJSONListAsset.text;
        asset.version = version;

        loadedJSONs[keyname] = asset;
    }

    public bool isFileLoaded(string keyname)
    {
        if (loadedJSONs.ContainsKey(keyname))
        {
            return true;
        }
        return false;
    }

    public IEnumerator waitForAllDownloads()
    {
        // This only tracks network downloads. Local Resources loads are never added to the set.
        while (downloadsInProgress.Count > 0)
        {
            yield return null;
        }
    }


    public IEnumerator waitForFile(string keyname)
    {
        while (!loadedJSONs.ContainsKey(keyname))
        {
            yield return null;
        }
    }
}
