/*
 * Counts seconds since the component was enabled and sets two one-shot flags. The first is set
 * once the lead-in has passed. The second is set once the lead-in plus the fade duration minus the
 * overlap has passed. The clip fields are not read in this code.
 */
using UnityEngine;
using Core;

public class AudioTestManager : MonoBehaviour
{
    #region Properties

    // Quick test for fading music
    public AudioClip m_StartMusicClip;
    public AudioClip m_StingClip;
    public AudioClip m_EndMusicClip;

    public float m_FadeDuration = 1.0f;
    public float m_LeadIn = 2.0f;
    public float m_Overlap;

    private bool m_MusicFaded;
    private bool m_TestFaded;
    private float m_Timer;
    #endregion

    void OnEnable()
    {
        // Only the timer restarts here; both flags keep their values, so each flag is set at most
        // once per component.
        m_Timer = 0f;
    }

    void Update()
    {
        m_Timer += UnityEngine.Time.deltaTime;

        // Test music fadeouts
        float musicCounter = m_Timer - m_LeadIn;
        if (!m_MusicFaded && musicCounter > 0f)
        {
            m_MusicFaded = true;
        }

        // With the defaults (lead-in 2, fade 1, overlap 0) this fires once more than 3 seconds
        // have elapsed; an overlap of 0.5 brings it forward to 2.5.
        if (!m_TestFaded && musicCounter > m_FadeDuration - m_Overlap)
        {
            m_TestFaded = true;
        }
    }
}
