// Stand-in for Dark Tonic's Master Audio (namespace DarkTonic.MasterAudio): the MasterAudio behaviour and
// its static API, PlaySoundResult, SoundGroupVariation, GroupBus, DynamicSoundGroupCreator. Nothing is
// heard: every sound group the game names exists, a sound plays and is over at once, and the group
// volumes, paused buses and created items are kept.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    [Serializable]
    public class GroupBus
    {
        public UnityEngine.Audio.AudioMixerGroup mixerChannel = new UnityEngine.Audio.AudioMixerGroup();
    }

    /// The result of a play call; src/ names it both here and as MasterAudio.PlaySoundResult.
    public class PlaySoundResult : MasterAudio.PlaySoundResult { }

    /// The variation that plays a group's sound: one per group, on a child of the MasterAudio object.
    public class SoundGroupVariation : MonoBehaviour
    {
        internal string m_GroupName = "";
        public string SoundGroupName { get { return m_GroupName; } }
        public bool IsPlaying { get { return false; } }
        public bool IsWaitingForDelay { get { return false; } }
        public bool AudioLoops { get { return false; } }
        public void FadeOutNow() { }
        public void FadeOutNow(float fadeTime) { }
    }

    public class MasterAudio : MonoBehaviour
    {
        public class PlaySoundResult
        {
            public SoundGroupVariation ActingVariation { get; set; }
        }

        static MasterAudio s_Instance;
        /// The game's MasterAudio prefab holds its buses; the stand-in starts with one blank bus.
        public List<GroupBus> groupBuses = new List<GroupBus> { new GroupBus() };
        readonly Dictionary<string, float> m_GroupVolumes = new Dictionary<string, float>();
        readonly Dictionary<string, SoundGroupVariation> m_Variations = new Dictionary<string, SoundGroupVariation>();
        readonly HashSet<string> m_PausedBuses = new HashSet<string>();

        public static MasterAudio Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = FindObjectOfType<MasterAudio>();
                return s_Instance;
            }
        }
        public static List<GroupBus> GroupBuses { get { return Instance.groupBuses; } }

        public static bool SoundGroupExists(string sType) { return Instance != null; }

        /// Null without a MasterAudio in the scene, as in Master Audio.
        public static DarkTonic.MasterAudio.PlaySoundResult PlaySound(string sType)
        {
            MasterAudio ma = Instance;
            if (ma == null) return null;
            return new DarkTonic.MasterAudio.PlaySoundResult { ActingVariation = ma.Variation(sType) };
        }
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f)
        {
            return PlaySound(sType) != null;
        }
        public static void StopAllOfSound(string sType) { }
        public static void FadeOutAllOfSound(string sType, float fadeTime) { }

        public static float GetGroupVolume(string sType)
        {
            MasterAudio ma = Instance;
            if (ma == null) return 0f;
            return ma.m_GroupVolumes.TryGetValue(sType, out float v) ? v : 1f;
        }
        /// The fade has finished at once.
        public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
        {
            MasterAudio ma = Instance;
            if (ma != null) ma.m_GroupVolumes[sType] = newVolume;
        }

        public static void PauseBus(string busName) { Instance?.m_PausedBuses.Add(busName); }
        public static void UnpauseBus(string busName) { Instance?.m_PausedBuses.Remove(busName); }

        SoundGroupVariation Variation(string sType)
        {
            string key = sType ?? "";
            if (m_Variations.TryGetValue(key, out SoundGroupVariation v) && v != null) return v;
            var go = new GameObject(key);
            go.transform.SetParent(transform, false);
            v = go.AddComponent<SoundGroupVariation>();
            v.m_GroupName = key;
            m_Variations[key] = v;
            return v;
        }
    }

    /// Holds a character's sound groups, which it adds to and removes from Master Audio.
    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public bool createOnAwake = true;
        public bool removeGroupsOnSceneChange = true;
        internal bool m_ItemsCreated;
        public void CreateItems() { m_ItemsCreated = true; }
        public void RemoveItems() { m_ItemsCreated = false; }
    }
}
