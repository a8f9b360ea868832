/*
 * Loads raw table data in two ways: a named TextAsset through the ABM singleton's loadAsset, or a
 * file's full text from disk.
 */
using UnityEngine;
using System.IO;

namespace DB
{
    public static class DBFileHelper
    {
        public static TextAsset TestLoadFromAB(string prefabName)
        {
            return Singleton<ABM>.Instance.loadAsset<TextAsset>(prefabName);
        }

        public static string LoadFromJSON(string path)
        {
            string str = string.Empty;
            // A missing path is logged and yields an empty string, not an exception.
            if (File.Exists(path))
            {
                str = File.ReadAllText(path);
            }
            else
            {
                Debug.LogError("path does not exist: " + path);
            }
            return str;
        }
    }   // DBFileHelper class
}
