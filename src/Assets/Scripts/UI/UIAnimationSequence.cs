/*
 * Plays a timeline of steps set up in the inspector: UnityEvents, Spine skeleton animations, alpha
 * fades and colour cross-fades, each with a start time in seconds. Play turns every configured
 * element into a SequenceAction that holds a callback, the element's array index and its start
 * time. Update advances a timer and fires and removes each action once the timer has passed its
 * time. Each Start callback raises m_Duration to the latest end time it can work out, and
 * IsPlaying stays true until the timer passes that duration and no actions remain.
 */
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UIAnimationSequence : MonoBehaviour
{
    [SerializeField] private EventSequenceElement[] m_EventSequence = new EventSequenceElement[0];
    [SerializeField] private SpineSequenceElement[] m_SpineSequence = new SpineSequenceElement[0];
    [SerializeField] private FadeSequenceElement[] m_FadeSequence = new FadeSequenceElement[0];
    [SerializeField] private CrossFadeSequenceElement[] m_CrossFadeSequence = new CrossFadeSequenceElement[0];
    [SerializeField] private bool m_PlayOnEnable = false;

    [Serializable] public class SpineSequenceElement
    {
        /// <summary>
        /// m_TimingOffest is added to the previous animation's length to form the delay passed to
        /// AddAnimation.
        /// </summary>
        [Serializable] public class AddedAnimationInfo
        {
            public string m_AnimationName = String.Empty;
            public bool m_Loop = false;
            public float m_TimingOffest = 0;
        }

        public SkeletonGraphic m_Target = null;
        public string m_InitialSkinName = String.Empty;
        public string m_InitialAnimationName = String.Empty;
        public AddedAnimationInfo[] m_AddedAnimations = new AddedAnimationInfo[0];
        public float m_Timing = 0;
    }

    [Serializable] public class FadeSequenceElement
    {
        public UITintable m_Target = null;
        public float m_Timing = 0;
        /// <summary>
        /// By default a fade lasts as long as a zoop animation.
        /// </summary>
        public float m_Duration = ZoopAnimation.ZOOP_DURATION;
        public float m_FadeTo = 1;
    }

    [Serializable] public class CrossFadeSequenceElement
    {
        public UITintable m_Target = null;
        public float m_Timing = 0;
        public float m_Duration = ZoopAnimation.ZOOP_DURATION;
        public Color m_CrossFadeTo = Color.white;
    }

    [Serializable] public class EventSequenceElement
    {
        public float m_Timing = 0;
        public UnityEvent m_Event = new UnityEvent();
    }

    /// <summary>
    /// Each action calls m_Action with m_Index, so one method per step type can serve every element
    /// of that type's array.
    /// </summary>
    private class SequenceAction
    {
        public Action<int> m_Action = null;
        public int m_Index = -1;
        public float m_Timing = 0;

        public SequenceAction(Action<int> action, int index, float timing)
        {
            m_Action = action;
            m_Index = index;
            m_Timing = timing;
        }
    }

    /// <summary>
    /// Holds the actions still waiting to fire. Their order does not matter, because every action
    /// is checked against the timer on each frame.
    /// </summary>
    private List<SequenceAction> m_CurrentSequence = new List<SequenceAction>();

    private bool m_Playing = false;
    /// <summary>
    /// Counts seconds since Play, using scaled time.
    /// </summary>
    private float m_Timer = 0;
    /// <summary>
    /// Holds the latest end time known so far, used to decide when playback has finished.
    /// </summary>
    private float m_Duration = 0;

    /// <summary>
    /// Calling Play again while playing restarts the timer from zero and drops any actions that
    /// have not yet fired.
    /// </summary>
    public void Play()
    {
        m_Playing = true;
        m_Timer = 0;
        m_CurrentSequence.Clear();

        for (int i = 0; i < m_EventSequence.Length; ++i)
        {
            SequenceAction newAction = new SequenceAction(StartEvent, i, m_EventSequence[i].m_Timing);
            m_CurrentSequence.Add(newAction);
        }
        for(int i=0; i<m_SpineSequence.Length; ++i)
        {
            SequenceAction newAction = new SequenceAction(StartSpineAnimation, i, m_SpineSequence[i].m_Timing);
            m_CurrentSequence.Add(newAction);
        }
        for (int i = 0; i < m_FadeSequence.Length; ++i)
        {
            SequenceAction newAction = new SequenceAction(StartFade, i, m_FadeSequence[i].m_Timing);
            m_CurrentSequence.Add(newAction);
        }
        for (int i = 0; i < m_CrossFadeSequence.Length; ++i)
        {
            SequenceAction newAction = new SequenceAction(StartCrossFade, i, m_CrossFadeSequence[i].m_Timing);
            m_CurrentSequence.Add(newAction);
        }
    }

    public bool IsPlaying()
    {
        return m_Playing;
    }

    private void StartEvent(int index)
    {
        m_EventSequence[index].m_Event.Invoke();
    }

    private void StartSpineAnimation(int index)
    {
        // The target is activated before the skeleton is set up.
        m_SpineSequence[index].m_Target.gameObject.SetActive(true);

        // An empty skin name leaves the target's existing initial skin in place.
        if (!string.IsNullOrEmpty(m_SpineSequence[index].m_InitialSkinName))
        {
            m_SpineSequence[index].m_Target.initialSkinName = m_SpineSequence[index].m_InitialSkinName;
        }
        m_SpineSequence[index].m_Target.startingAnimation = m_SpineSequence[index].m_InitialAnimationName;
        m_SpineSequence[index].m_Target.startingLoop = false;
        // The skeleton is reinitialised with the new starting animation on track 0, set not to
        // loop, so the animation can end and the queued extra animations can follow it.
        m_SpineSequence[index].m_Target.Initialize(true);

        Spine.TrackEntry initial = m_SpineSequence[index].m_Target.AnimationState.GetCurrent(0);
        // Durations are divided by timeScale to get real time. Example: timer 0.5, a 2 s animation
        // and a timeScale of 2 give an end time of 1.5.
        float timer = m_Timer + (initial.Animation.Duration / m_SpineSequence[index].m_Target.timeScale);
        float previousDuration = initial.Animation.Duration;
        foreach(SpineSequenceElement.AddedAnimationInfo extra in m_SpineSequence[index].m_AddedAnimations)
        {
            // Example: after a 1 s animation, an extra animation with offset 0.2 is queued with a
            // delay of 1.2. The timer grows by the extra's own scaled length, not by its delay.
            Spine.TrackEntry added = m_SpineSequence[index].m_Target.AnimationState.AddAnimation(0, extra.m_AnimationName, extra.m_Loop, previousDuration + extra.m_TimingOffest);
            timer += (added.Animation.Duration / m_SpineSequence[index].m_Target.timeScale);
            previousDuration = added.Animation.Duration;
        }
        m_Duration = Mathf.Max(m_Duration, timer);
    }

    private void StartFade(int index)
    {
        m_FadeSequence[index].m_Target.gameObject.SetActive(true);
        m_FadeSequence[index].m_Target.StartFade(m_FadeSequence[index].m_FadeTo, m_FadeSequence[index].m_Duration, null);
        // A fade ends at the current timer plus its duration; the cross-fade below follows the
        // same rule.
        m_Duration = Mathf.Max(m_Duration, m_Timer + m_FadeSequence[index].m_Duration);
    }

    private void StartCrossFade(int index)
    {
        m_CrossFadeSequence[index].m_Target.gameObject.SetActive(true);
        m_CrossFadeSequence[index].m_Target.StartCrossFade(m_CrossFadeSequence[index].m_CrossFadeTo, m_CrossFadeSequence[index].m_Duration, null);
        m_Duration = Mathf.Max(m_Duration, m_Timer + m_CrossFadeSequence[index].m_Duration);
    }

    private void OnEnable()
    {
        if(m_PlayOnEnable)
        {
            Play();
        }
    }

    private void Update()
    {
        if(m_Playing)
        {
            m_Timer += Time.deltaTime;
            // Stepping i back after RemoveAt makes sure the element that shifts into slot i is
            // also checked. Because the comparison is strict, an action timed at 0 fires on the
            // first frame that advances the timer.
            for(int i=0; i<m_CurrentSequence.Count; ++i)
            {
                if(m_Timer > m_CurrentSequence[i].m_Timing)
                {
                    m_CurrentSequence[i].m_Action(m_CurrentSequence[i].m_Index);
                    m_CurrentSequence.RemoveAt(i);
                    i--;
                }
            }
            // If every array is empty, the sequence stops on the first frame in which the timer
            // goes above m_Duration.
            if(m_Timer > m_Duration && m_CurrentSequence.Count <= 0)
            {
                m_Playing = false;
            }
        }
    }
}
