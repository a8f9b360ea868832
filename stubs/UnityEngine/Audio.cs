// Stand-in for UnityEngine.Audio: mixers keep the values and snapshot they are given; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { UnscaledTime = 1 }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        public AudioMixerUpdateMode updateMode { get; set; }
        public AudioMixerSnapshot current { get; internal set; }
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public AudioMixerSnapshot FindSnapshot(string name) { return new AudioMixerSnapshot { name = name, audioMixer = this }; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { audioMixer.current = this; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; } = new AudioMixer();
    }
}
