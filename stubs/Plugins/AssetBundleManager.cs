// Stand-in for Unity's AssetBundleManager sample, as the game changed it: one manager per bundle
// directory ("environments", "menus", "characters"), static look-ups across them, load operations that
// coroutines yield. Nothing is fetched. A bundle with a folder data/bundles/<bundle>/ holds the text
// assets there and is served by "menus" (the callers keep "menus;bindata"); it must be downloaded,
// which finishes on a later frame. Any other asset is in a bundle of its own (its lower-cased name),
// served by "characters" (the callers look for model loads there), always loaded, giving placeholders.
// Loads finish on a later frame; an aborted load never finishes, so its callback does not run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public LoadedAssetBundle(AssetBundle assetBundle) { m_AssetBundle = assetBundle; }
    }

    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public abstract bool IsDone();
        public virtual float Progress() { return IsDone() ? 1f : 0f; }
    }

    public class AssetBundleDownloadFromWebOperation : AssetBundleLoadOperation
    {
        readonly AssetBundleManager m_Manager;
        internal int m_Frame;   // the frame it started, then the frame it finished
        public string assetBundleName { get; private set; }
        public LoadedAssetBundle assetBundle { get; internal set; }

        internal AssetBundleDownloadFromWebOperation(AssetBundleManager manager, string name)
        {
            m_Manager = manager;
            assetBundleName = name;
            m_Frame = Time.frameCount;
        }
        public override bool IsDone() { m_Manager.Poll(); return assetBundle != null; }
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone() { return true; }
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
        public abstract void Abort();
    }

    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        readonly AssetBundleManager m_Manager;
        readonly string m_AssetBundleName;
        readonly Type m_Type;
        readonly int m_Frame;
        internal readonly string m_AssetName;
        UnityEngine.Object m_Asset;
        bool m_Done, m_Aborted;

        internal AssetBundleLoadAssetOperationFull(AssetBundleManager manager, string bundleName, string assetName, Type type)
        {
            m_Manager = manager;
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
            m_Frame = Time.frameCount;
        }

        public override bool IsDone()
        {
            if (m_Done) return true;
            if (m_Aborted || Time.frameCount == m_Frame) return false;
            LoadedAssetBundle bundle = m_Manager.Loaded(m_AssetBundleName);
            if (bundle == null) return false;
            m_Asset = bundle.m_AssetBundle.LoadAsset(m_AssetName, m_Type);
            m_Done = true;
            m_Manager.m_InProgress.Remove(this);
            return true;
        }
        public override T GetAsset<T>() { return m_Done ? m_Asset as T : null; }
        public override void Abort()
        {
            if (m_Done) return;
            m_Aborted = true;
            m_Manager.m_InProgress.Remove(this);
        }
    }

    public class AssetBundleManager
    {
        public static Dictionary<string, AssetBundleManager> instances = new Dictionary<string, AssetBundleManager>();

        readonly string m_Directory;
        string m_BaseDownloadingURL;
        readonly Dictionary<string, LoadedAssetBundle> m_Loaded = new Dictionary<string, LoadedAssetBundle>();
        readonly Dictionary<string, AssetBundleDownloadFromWebOperation> m_Downloading = new Dictionary<string, AssetBundleDownloadFromWebOperation>();
        internal readonly List<AssetBundleLoadAssetOperationFull> m_InProgress = new List<AssetBundleLoadAssetOperationFull>();

        public bool allowSimulation;
        public AssetBundleManifest AssetBundleManifestObject { get; private set; }
        public List<string> m_QueuedAssetBundles = new List<string>();
        public Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles { get { Poll(); return m_Loaded; } }
        public Dictionary<string, AssetBundleDownloadFromWebOperation> m_DownloadingBundles { get { Poll(); return m_Downloading; } }

        AssetBundleManager(string directory) { m_Directory = directory; }

        public static AssetBundleManager getInstance(string dir)
        {
            AssetBundleManager abm;
            if (!instances.TryGetValue(dir, out abm)) instances[dir] = abm = new AssetBundleManager(dir);
            return abm;
        }

        public void SetSourceAssetBundleURL(string url) { m_BaseDownloadingURL = url; }
        public void SetSourceAssetBundleDirectory(string relativePath) { m_BaseDownloadingURL = relativePath; }
        public void GetSizes(Action onComplete) { if (onComplete != null) onComplete(); }
        public void GetPrefabs(Action onComplete) { if (onComplete != null) onComplete(); }

        public AssetBundleLoadOperation Initialize(Action<string> onError)
        {
            AssetBundleManifestObject = new AssetBundleManifest { name = "AssetBundleManifest" };
            return new AssetBundleLoadManifestOperation();
        }

        public long GetInstanceAssetBundleSize(string assetBundleName) { return 1; }
        public string[] AssetBundleDependencies(string assetBundleName) { return new string[0]; }

        public List<AssetBundleLoadAssetOperationFull> GetAssetsInProgress(string assetName)
        {
            return m_InProgress.Where(op => string.Equals(op.m_AssetName, assetName, StringComparison.OrdinalIgnoreCase) && !op.IsDone()).ToList();
        }

        public AssetBundleDownloadFromWebOperation SkipQueueAndDownloadImmediately(string assetBundleName) { return Download(assetBundleName); }

        public void UnloadAssetBundle(string assetBundleName, bool unloadAssets, bool forced, bool unloadDependencies)
        {
            LoadedAssetBundle bundle;
            if (!m_Loaded.TryGetValue(assetBundleName, out bundle)) return;
            m_Loaded.Remove(assetBundleName);
            if (bundle.m_AssetBundle != null) bundle.m_AssetBundle.Unload(unloadAssets);
        }

        /// exceptions are "directory;bundle".
        public void UnloadAllExcept(List<string> exceptions, bool unloadAssets = false)
        {
            foreach (string name in m_LoadedAssetBundles.Keys.ToList())
                if (exceptions == null || !exceptions.Contains(m_Directory + ";" + name))
                    UnloadAssetBundle(name, unloadAssets, true, false);
        }

        public static void UnloadAllAssetBundles() { UnloadAllAssetBundlesExcept(null, false); }
        public static void UnloadAllAssetBundlesExcept(List<string> exceptions, bool unloadAssets)
        {
            foreach (AssetBundleManager abm in instances.Values) abm.UnloadAllExcept(exceptions, unloadAssets);
        }

        public static void Reset()
        {
            UnloadAllAssetBundles();
            instances.Clear();
        }

        /// The bundle folder under data/bundles holding a file of that name, else the asset's own bundle.
        public static string GetAssetBundleNameForAssetName(string assetName)
        {
            if (assetName == null || instances.Count == 0) return null;
            string file = Path.GetFileName(assetName);
            string root = Path.Combine(Application.dataPath, "bundles");
            if (Directory.Exists(root))
                foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
                    if (Directory.GetFiles(dir).Any(f => string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase)))
                        return Path.GetFileName(dir);
            return file.ToLowerInvariant();
        }

        public static AssetBundleManager GetABMForAssetBundle(string assetBundleName)
        {
            foreach (AssetBundleManager abm in instances.Values)
                if (abm.m_Loaded.ContainsKey(assetBundleName) || abm.m_Downloading.ContainsKey(assetBundleName)) return abm;
            AssetBundleManager owner;
            if (instances.TryGetValue(HasData(assetBundleName) ? "menus" : "characters", out owner)) return owner;
            return instances.Values.FirstOrDefault();
        }

        /// Calls back with null when the bundle is loaded already, else with its download.
        public static void GetAssetBundle(string assetBundleName, Action<AssetBundleLoadOperation> callback)
        {
            AssetBundleManager abm = GetABMForAssetBundle(assetBundleName);
            AssetBundleLoadOperation op = null;
            if (abm == null) Debug.LogError("No AssetBundleManager for asset bundle " + assetBundleName);
            else if (abm.Loaded(assetBundleName) == null) op = abm.Download(assetBundleName);
            if (callback != null) callback(op);
        }

        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error, bool loadIfUnLoaded)
        {
            error = null;
            AssetBundleManager abm = GetABMForAssetBundle(assetBundleName);
            if (abm == null)
            {
                error = "No AssetBundleManager for asset bundle " + assetBundleName;
                return null;
            }
            LoadedAssetBundle bundle = abm.Loaded(assetBundleName);
            if (bundle == null && loadIfUnLoaded) abm.m_Loaded[assetBundleName] = bundle = new LoadedAssetBundle(NewBundle(assetBundleName));
            return bundle;
        }

        public static AssetBundleLoadAssetOperation GetAsset<T>(string assetName, Action<string> errorCallback) where T : UnityEngine.Object
        {
            string bundleName = GetAssetBundleNameForAssetName(assetName);
            AssetBundleManager abm = bundleName == null ? null : GetABMForAssetBundle(bundleName);
            if (abm == null)
            {
                if (errorCallback != null) errorCallback("No asset bundle holds " + assetName);
                return null;
            }
            if (abm.Loaded(bundleName) == null) abm.Download(bundleName);
            var op = new AssetBundleLoadAssetOperationFull(abm, bundleName, assetName, typeof(T));
            abm.m_InProgress.Add(op);
            return op;
        }

        // ---- the stand-in's own ----

        static bool HasData(string assetBundleName)
        {
            return Directory.Exists(Path.Combine(Application.dataPath, "bundles", assetBundleName));
        }

        // UnityEngine.AssetBundle has no public constructor (WWW.assetBundle makes it from a bundle's name).
        static AssetBundle NewBundle(string assetBundleName)
        {
            return new AssetBundle(assetBundleName);
        }

        /// The loaded bundle, or null while it is not downloaded; a bundle without data is always loaded.
        internal LoadedAssetBundle Loaded(string assetBundleName)
        {
            Poll();
            LoadedAssetBundle bundle;
            if (m_Loaded.TryGetValue(assetBundleName, out bundle)) return bundle;
            if (HasData(assetBundleName)) return null;
            return m_Loaded[assetBundleName] = new LoadedAssetBundle(NewBundle(assetBundleName));
        }

        AssetBundleDownloadFromWebOperation Download(string assetBundleName)
        {
            AssetBundleDownloadFromWebOperation op;
            if (!m_Downloading.TryGetValue(assetBundleName, out op))
                m_Downloading[assetBundleName] = op = new AssetBundleDownloadFromWebOperation(this, assetBundleName);
            return op;
        }

        /// A download finishes on a frame after it started and leaves the list on a frame after that;
        /// bundles destroyed by the engine are dropped.
        internal void Poll()
        {
            int frame = Time.frameCount;
            foreach (AssetBundleDownloadFromWebOperation op in m_Downloading.Values.ToList())
            {
                if (op.assetBundle == null)
                {
                    if (frame == op.m_Frame) continue;
                    LoadedAssetBundle bundle;
                    if (!m_Loaded.TryGetValue(op.assetBundleName, out bundle) || bundle.m_AssetBundle == null)
                        m_Loaded[op.assetBundleName] = bundle = new LoadedAssetBundle(NewBundle(op.assetBundleName));
                    op.assetBundle = bundle;
                    op.m_Frame = frame;
                }
                else if (frame != op.m_Frame) m_Downloading.Remove(op.assetBundleName);
            }
            foreach (string name in m_Loaded.Where(kv => kv.Value.m_AssetBundle == null).Select(kv => kv.Key).ToList())
                m_Loaded.Remove(name);
        }
    }
}
