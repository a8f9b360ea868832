// Stand-in for what draws, plays sound or animates in Unity (Renderer, Material, Texture, Sprite,
// Camera, Animator, AudioSource, ParticleSystem...): each keeps the state it is given; nothing is drawn
// or heard, and an animation counts as finished. Input holds the player's touch and key presses (Engine.Touch, Engine.Key).
// Android's Java bridge stands in for the device: it logs the calls that it takes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { shader = source?.shader; if (source != null) foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        T Get<T>(string n, T d) { return m_Props.TryGetValue(n, out object v) && v is T t ? t : d; }
        public void SetColor(string n, Color c) { m_Props[n] = c; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetFloat(string n, float v) { m_Props[n] = v; }
        public float GetFloat(string n) { return Get(n, 0f); }
        public void SetTexture(string n, Texture t) { m_Props[n] = t; }
        public Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public Vector2 GetTextureOffset(string n) { return Get(n + "_ST_offset", Vector2.zero); }
        public void SetTextureOffset(string n, Vector2 v) { m_Props[n + "_ST_offset"] = v; }
        public Vector2 GetTextureScale(string n) { return Get(n + "_ST_scale", Vector2.one); }
        public bool HasProperty(string n) { return true; }
        public bool HasProperty(int id) { return true; }
        public void SetVector(int id, Vector4 v) { m_Props["#" + id] = v; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
        public void Apply() { }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int i = 0; i < block.Length; i++) block[i] = Color.white;
            return block;
        }
        public void SetPixels(Color[] colors) { }
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D(2, 2); // a sprite is cut from its texture
        public Rect rect { get; private set; } = new Rect(0f, 0f, 2f, 2f);
        public Rect textureRect { get { return rect; } }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get; set; } = new Material[0];
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public int sortingOrder { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
    }
    public class SpriteRenderer : Renderer
    {
    }
    public class MeshFilter : Component { }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { foreach (Camera c in FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera")) return c; return null; }
        }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        Matrix4x4? m_Projection;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                var m = new Matrix4x4();
                m[0, 0] = f / aspect; m[1, 1] = f;
                m[2, 2] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
                m[2, 3] = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
                m[3, 2] = -1f;
                return m;
            }
            set { m_Projection = value; }
        }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }

        Vector3 ToView(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return v;
        }
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 v = ToView(world);
            if (orthographic)
                return new Vector3(v.x / (orthographicSize * 2f * aspect) + 0.5f, v.y / (orthographicSize * 2f) + 0.5f, v.z);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * (v.z == 0f ? 1e-5f : v.z);
            return new Vector3(v.x / (h * aspect) * 0.5f + 0.5f, v.y / h * 0.5f + 0.5f, v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 vp)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * vp.z;
            var local = new Vector3((vp.x - 0.5f) * 2f * h * aspect, (vp.y - 0.5f) * 2f * h, vp.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ScreenToWorldPoint(Vector3 sp) { return ViewportToWorldPoint(new Vector3(sp.x / pixelWidth, sp.y / pixelHeight, sp.z)); }
        public Ray ScreenPointToRay(Vector3 sp)
        {
            Vector3 p = ScreenToWorldPoint(new Vector3(sp.x, sp.y, nearClipPlane));
            return new Ray(p, (p - transform.position).normalized);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public enum AnimatorControllerParameterType { Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_Time;
        public float normalizedTime { get { return m_Time; } }
        public float length { get { return 0f; } }
        public int shortNameHash { get { return m_Hash; } }
    }

    /// Keeps its parameters and the state it was told to play; a state counts as finished at once.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_State;
        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
        /// The events of the animations that a bool starts, "PARAMETER>MESSAGE", as the controller's clips hold them (the player's
        /// table gives them): setting the bool sends the message to the object's behaviours, the animation counting as played.
        [SerializeField] string[] m_Events = new string[0];
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value)
        {
            bool started = value && !GetBool(id);
            m_Params[id] = value;
            if (!started) return;
            foreach (string[] e in m_Events.Select(e => e.Split('>')).Where(e => StringToHash(e[0]) == id))
                foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>()) Engine.Call(mb, e[1], null);
        }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        public bool GetBool(int id) { return m_Params.TryGetValue(id, out object v) && v is bool b && b; }
        public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
        public void Play(string stateName) { m_State = StringToHash(stateName); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_Hash = m_State, m_Time = 1f }; }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
    }

    public class ParticleSystem : Component
    {
        public float startRotation { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startDelay { get; set; }
        public float duration { get; set; } = 5f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
    }

    public enum FogMode { ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }

    public enum LightmapsMode { NonDirectional }

    public class LightmapData
    {
        public Texture2D lightmapNear { get; set; }
        public Texture2D lightmapFar { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapsMode lightmapsMode { get; set; }
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    /// Animator state callbacks; the stand-in's Animator has no states, so they are not called.
    public class StateMachineBehaviour : ScriptableObject { }

    public enum PrimitiveType { Cube = 3 }

    /// Android's Java bridge, standing in for the device: an object is its Java class's name (a static object field, such
    /// as UnityPlayer's currentActivity, the field's), and a call on it is logged, as the device takes it (the activity's
    /// moveTaskToBack sends the game to the background), answering the default.
    public class AndroidJavaObject
    {
        readonly string m_ClassName;
        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }
        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("[device] " + m_ClassName + "." + methodName + "(" + string.Join(", ", args) + ")");
            return default(T);
        }
        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_ClassName + "." + fieldName) : default(T);
        }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class Input
    {
        // a touch (Engine.Touch) holds the button down for one frame, at its point of the screen
        internal static int s_TouchFrame = -1;
        internal static Vector3 s_TouchPosition;
        public static bool GetMouseButton(int button) { return button == 0 && Time.frameCount == s_TouchFrame; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && Time.frameCount == s_TouchFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && Time.frameCount == s_TouchFrame + 1; }
        public static Vector3 mousePosition { get { return s_TouchPosition; } }
        // a key press (Engine.Key) holds the key down for one frame and lets it up on the next
        internal static int s_KeyFrame = -1;
        internal static KeyCode s_Key;
        public static bool GetKey(KeyCode key) { return key == s_Key && Time.frameCount == s_KeyFrame; }
        public static bool GetKeyDown(KeyCode key) { return key == s_Key && Time.frameCount == s_KeyFrame; }
        public static bool GetKeyUp(KeyCode key) { return key == s_Key && Time.frameCount == s_KeyFrame + 1; }
        public static bool multiTouchEnabled { get; set; }
    }

    public enum KeyCode { Tab = 9, Escape = 27, RightShift = 303, LeftShift = 304 }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
