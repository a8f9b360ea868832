// Stand-in for the Spine runtime (namespaces Spine and Spine.Unity): SkeletonGraphic, SkeletonAnimation,
// SkeletonDataAsset, Skeleton, AnimationState, TrackEntry, Animation. Nothing is drawn; each keeps the
// state it is given, an animation is found by any name and lasts 0 s, so it counts as finished, and an
// animation queued with AddAnimation takes over the track on the next update (the next frame).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Animation
    {
        internal readonly string m_Name;
        public float duration;
        internal Animation(string name) { m_Name = name; }
        public float Duration { get { return duration; } set { duration = value; } }
    }

    public class Event { }

    public class SkeletonData
    {
        readonly Dictionary<string, Animation> m_Animations = new Dictionary<string, Animation>();

        /// The animation of that name, made on first asking: the animations are not written.
        public Animation FindAnimation(string animationName)
        {
            string key = animationName ?? "";
            if (!m_Animations.TryGetValue(key, out Animation a)) m_Animations[key] = a = new Animation(key);
            return a;
        }
    }

    public class AnimationStateData
    {
        public SkeletonData skeletonData;
        internal AnimationStateData(SkeletonData data) { skeletonData = data; }
        public SkeletonData SkeletonData { get { return skeletonData; } }
    }

    public class Skeleton
    {
        internal string m_Skin;
        public void SetSkin(string skinName) { m_Skin = skinName; }
    }

    public class TrackEntry
    {
        public Animation animation;
        public float timeScale = 1f;
        internal bool m_Loop;
        internal TrackEntry(Animation animation, bool loop) { this.animation = animation; m_Loop = loop; }
        public Animation Animation { get { return animation; } }
    }

    public class AnimationState
    {
        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        readonly AnimationStateData m_Data;
        readonly Dictionary<int, TrackEntry> m_Current = new Dictionary<int, TrackEntry>();
        readonly Dictionary<int, Queue<TrackEntry>> m_Queued = new Dictionary<int, Queue<TrackEntry>>();

        internal AnimationState(AnimationStateData data) { m_Data = data; }

        /// Never raised: the stand-in's animations have no keyed events.
        public event EventDelegate Event;
        public AnimationStateData Data { get { return m_Data; } }
        public float TimeScale { get; set; } = 1f;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, m_Data.skeletonData.FindAnimation(animationName), loop);
        }
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            Queue(trackIndex).Clear();
            var entry = new TrackEntry(animation, loop);
            m_Current[trackIndex] = entry;
            return entry;
        }
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(m_Data.skeletonData.FindAnimation(animationName), loop);
            if (!m_Current.ContainsKey(trackIndex)) m_Current[trackIndex] = entry;
            else Queue(trackIndex).Enqueue(entry);
            return entry;
        }
        /// The entry playing on the track; an empty track answers an entry of an empty animation, as an
        /// art asset would have had an animation playing there.
        public TrackEntry GetCurrent(int trackIndex)
        {
            return Current(trackIndex) ?? new TrackEntry(m_Data.skeletonData.FindAnimation(""), false);
        }
        public void ClearTrack(int trackIndex)
        {
            m_Current.Remove(trackIndex);
            m_Queued.Remove(trackIndex);
        }
        /// Every animation has finished at once, so a queued one takes over its track.
        public void Update(float delta)
        {
            foreach (KeyValuePair<int, Queue<TrackEntry>> q in new List<KeyValuePair<int, Queue<TrackEntry>>>(m_Queued))
                if (q.Value.Count > 0) m_Current[q.Key] = q.Value.Dequeue();
        }

        internal TrackEntry Current(int trackIndex) { return m_Current.TryGetValue(trackIndex, out TrackEntry e) ? e : null; }
        Queue<TrackEntry> Queue(int trackIndex)
        {
            if (!m_Queued.TryGetValue(trackIndex, out Queue<TrackEntry> q)) m_Queued[trackIndex] = q = new Queue<TrackEntry>();
            return q;
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        AnimationStateData m_StateData;
        public AnimationStateData GetAnimationStateData()
        {
            return m_StateData ?? (m_StateData = new AnimationStateData(new SkeletonData()));
        }
    }

    /// A Spine skeleton drawn in a UI canvas.
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation = "";
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        Skeleton m_Skeleton;
        AnimationState m_State;

        public Skeleton Skeleton { get { if (m_Skeleton == null) Initialize(false); return m_Skeleton; } }
        public AnimationState AnimationState { get { if (m_State == null) Initialize(false); return m_State; } }

        /// Builds the skeleton and its state (again, when overwrite), with the initial skin and the
        /// starting animation.
        public void Initialize(bool overwrite)
        {
            if (m_State != null && m_Skeleton != null && !overwrite) return;
            m_Skeleton = new Skeleton();
            if (!string.IsNullOrEmpty(initialSkinName)) m_Skeleton.SetSkin(initialSkinName);
            m_State = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(new SkeletonData()));
            if (!string.IsNullOrEmpty(startingAnimation)) m_State.SetAnimation(0, startingAnimation, startingLoop);
        }
        public void Clear()
        {
            m_Skeleton = null;
            m_State = null;
        }
        /// Also the frame loop's Update (with 0).
        public void Update(float deltaTime)
        {
            if (freeze) return;
            AnimationState.Update(deltaTime * timeScale);
        }
    }

    /// A Spine skeleton drawn in the world.
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool loop;
        public float timeScale = 1f;
        [SerializeField] string _animationName = "";
        AnimationState m_State;

        public AnimationState state
        {
            get
            {
                if (m_State != null) return m_State;
                m_State = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(new SkeletonData()));
                if (!string.IsNullOrEmpty(_animationName)) m_State.SetAnimation(0, _animationName, loop);
                return m_State;
            }
        }

        public string AnimationName
        {
            get { TrackEntry e = state.Current(0); return e != null ? e.animation.m_Name : null; }
            set
            {
                _animationName = value;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        void Update() { state.Update(Time.deltaTime * timeScale); }
    }
}
