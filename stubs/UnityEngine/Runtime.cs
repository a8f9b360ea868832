// Stand-in for Unity's runtime services: Time (a fixed step a frame; realtimeSinceStartup is the wall
// clock), Debug (writes to the console), Application, PlayerPrefs (a real store kept in a file under
// Application.persistentDataPath), Resources (text assets and ScriptableObject assets from data/Resources,
// placeholders for the rest),
// Screen, SystemInfo and the script attributes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        public const float Step = 1f / 30f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return Step * timeScale; } }
        public static float unscaledDeltaTime { get { return Step; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += Step;
        }
        internal static void ResetClock() { time = 0f; unscaledTime = 0f; frameCount = 0; timeScale = 1f; }
    }

    public enum LogType { Error, Warning = 2, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text)
        {
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Report(text, type);
        }
        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.ToString()); }
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, LinuxPlayer = 13 }
    public enum NetworkReachability { ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Report(string text, LogType type) { logMessageReceived?.Invoke(text, "", type); }

        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        /// Where the game's data/ folder is: the text assets and static tables.
        public static string dataPath { get; set; } = "data";
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.20";
        public static string bundleIdentifier { get { return identifier; } }
        public static string identifier { get; set; } = "ca.melvario.erpg";
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static void Quit() { Engine.quitRequested = true; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string s_Path;

        static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_Values != null && s_Path == path) return s_Values;
                s_Path = path;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_Values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return s_Values;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"),
                Values.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
        }
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string key, int value) { Set(key, "i" + value); }
        public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s" + value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1)) : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 'f' ? float.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
        }
    }

    public class ScriptableObject : Object
    {
        /// The asset, with the serialized fields that data/Resources/<path>.json gives (by field name), as the
        /// asset file keeps them; without the file, a blank one.
        internal static ScriptableObject Load(string path, Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            if (File.Exists(file))
                using (var json = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file)))
                    Read(json.RootElement, type, asset);
            return asset;
        }

        static object Read(System.Text.Json.JsonElement json, Type type, object existing)
        {
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum) return json.ValueKind == System.Text.Json.JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
            if (type.IsPrimitive) return Convert.ChangeType(json.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                object[] items = json.EnumerateArray().Select(e => Read(e, element, null)).ToArray();
                var list = (System.Collections.IList)Activator.CreateInstance(type.IsArray ? typeof(List<>).MakeGenericType(element) : type);
                foreach (object item in items) list.Add(item);
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(element, items.Length);
                list.CopyTo(array, 0);
                return array;
            }
            object value = existing ?? Activator.CreateInstance(type, true);
            foreach (System.Text.Json.JsonProperty p in json.EnumerateObject())
            {
                System.Reflection.FieldInfo f = Engine.SerializedFields(type).FirstOrDefault(x => x.Name == p.Name);
                if (f != null) f.SetValue(value, Read(p.Value, f.FieldType, f.GetValue(value)));
            }
            return value;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }

        /// The text asset of that name under data/ (any extension), or null.
        internal static TextAsset Load(string folder, string assetName)
        {
            string dir = Path.Combine(Application.dataPath, folder, Path.GetDirectoryName(assetName) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), Path.GetFileName(assetName), StringComparison.OrdinalIgnoreCase));
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(assetName) };
        }
    }

    public static class Resources
    {
        /// Text assets come from data/Resources; a prefab, sprite, texture or material is a placeholder.
        public static Object Load(string path)
        {
            // The asset's type is not asked for: a text asset if there is one, a material from a Materials folder, else a prefab.
            return (Object)TextAsset.Load("Resources", path) ?? Load(path, path.Contains("Materials/") ? typeof(Material) : typeof(GameObject));
        }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset)) return TextAsset.Load("Resources", path);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.Load(path, type);
            if (type == typeof(GameObject) || type == typeof(Object)) return Engine.CreatePrefabPlaceholder(Path.GetFileName(path));
            if (typeof(Component).IsAssignableFrom(type))
                return Engine.CreatePrefabPlaceholder(Path.GetFileName(path)).GetComponent(type);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            return asset;
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Load(path, type) };
            r.Complete();
            return r;
        }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get { return 160f; } }
        public static bool fullScreen { get; set; }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Linux stand-in"; } }
        public static int graphicsShaderLevel { get { return 30; } }
        public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int graphicsMemorySize { get { return 1024; } }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = index; }
        static int s_Level;
    }

    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } }
}

namespace UnityEngine.Assertions
{
    /// Unity's assertions; src/ only names the namespace.
    public static class Assert { }
}
