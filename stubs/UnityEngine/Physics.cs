// Stand-in for Unity's colliders and legacy Animation component: they keep the shape and clips they are
// given; nothing collides, and an animation counts as finished at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public struct LayerMask
    {
        static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        public static int NameToLayer(string layerName)
        {
            if (!s_Names.Contains(layerName)) s_Names.Add(layerName);
            return s_Names.IndexOf(layerName);
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    /// Nothing collides here, so no ray hits.
    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return new RaycastHit[0]; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    public class AnimationClip : Object
    {
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying { get { return false; } }
        public void AddClip(AnimationClip clip, string newName) { m_Clips[newName] = clip; }
        public bool Play(string animation) { return m_Clips.ContainsKey(animation); }
    }
}
