// Stand-in for UnityEngine.SceneManagement: LoadScene takes effect at the end of the frame; every root
// object not kept by DontDestroyOnLoad is destroyed and the named scene is built from the player's
// scene table (the behaviours at its root), with the "Main Camera" (tagged MainCamera) that every scene holds.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal string m_Name;
        public string name { get { return m_Name; } }
        public bool isLoaded { get { return m_Name != null; } }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Type[]>> s_Table = new List<KeyValuePair<string, Type[]>>();
        static Scene s_Active;
        static string s_Pending;
        static AsyncOperation s_PendingOp;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        /// The player's scene table: a scene by name, with the behaviours at its root.
        public static void AddScene(string name, params Type[] rootBehaviours)
        {
            s_Table.RemoveAll(kv => kv.Key == name);
            s_Table.Add(new KeyValuePair<string, Type[]>(name, rootBehaviours));
        }

        /// The scenes loaded so far, in order (for the player's log and the tests).
        public static readonly List<string> history = new List<string>();

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(sceneName); }

        static void Request(string sceneName)
        {
            if (!s_Table.Exists(kv => kv.Key == sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_Pending = sceneName;
            s_PendingOp = s_PendingOp ?? new AsyncOperation();
        }

        internal static void LoadPending()
        {
            if (s_Pending == null) return;
            string name = s_Pending;
            AsyncOperation op = s_PendingOp;
            s_Pending = null;
            s_PendingOp = null;
            Scene old = s_Active;
            foreach (GameObject go in Engine.s_Roots.ToArray()) if (!go.m_DontDestroy) go.DestroyNow();
            if (old.isLoaded) sceneUnloaded?.Invoke(old);
            int index = s_Table.FindIndex(kv => kv.Key == name);
            s_Active = new Scene { m_Name = name };
            history.Add(name);
            Debug.Log("[scene] " + name);
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            Engine.CreateScene(s_Table[index].Value);
            op.Complete();
            sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
        }

        internal static void ResetState()
        {
            s_Active = default(Scene);
            s_Pending = null;
            s_PendingOp = null;
            history.Clear();
        }
    }
}
