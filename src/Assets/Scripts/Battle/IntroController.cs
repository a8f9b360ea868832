/*
 * Stages a character's battle intro: Setup caches the character's animator and its globalmove01
 * child and parks it, StartIntro triggers the intro animation, and Update drives the rest frame by
 * frame. After a short frame delay the character is posed for the intro and an optional cutscene
 * starts. Once that cutscene is done and the exit delay elapses, the saved orientation and scales
 * are applied back and the exit animation is triggered. Addons spawn at timed offsets from entry
 * or exit, and the object destroys itself m_DurationAfterExit seconds after exit. Setup must run
 * before StartIntro.
 */
using UnityEngine;
using Core;
using System;

public class IntroController : MonoBehaviour
{
    [Serializable]
    public class ActionSingleAddon
    {
        public enum Timing
        {
            OnEnter,
            OnExit
        }

        public ActionBasicAddon m_AddonPrefab;
        public Vector3 m_Position = Vector3.zero;
        public Vector3 m_Rotation = Vector3.zero;
        public Timing m_Timing = Timing.OnEnter;
        public float m_Delay = 0;

        /// <summary>
        /// Marks an addon as spawned so each spawns at most once.
        /// </summary>
        [NonSerialized]
        public bool m_Started = false;
    }

    public CutScene2 m_CutScenePrefab;
    public Vector3 m_IntroPosition = Vector3.zero;
    public Vector3 m_IntroRotation = Vector3.zero;
    public Vector3 m_IntroGlobalMoveScale = Vector3.one;

    public ActionSingleAddon[] m_Addons = new ActionSingleAddon[0];

    public float m_NamePlateDelay = 0.0f;

    public float m_MusicDelay = 0.0f;

    public float m_ExitDelay = 0f;

    public float m_DurationAfterExit = 2f;

    public bool m_UnMirroredIntro = true;

    SimpleTransform m_PreviousOrientation;

    Vector3 m_PreviousScale = Vector3.zero;
    Vector3 m_PreviousGlobalMoveScale = Vector3.zero;

    CutScene2 m_ActiveCutscene;
    BattleChar m_BattleChar;

    Transform m_AnimatorTransform;
    Transform m_GlobalMove;

    bool m_StartedIntro = false;
    bool m_EnteredIntro = false;
    bool m_ExitedIntro = false;
    int m_EnterFramesBurned = 0;
    int m_ExitFramesBurned = 0;

    float m_Timer = 0f;
    float m_TimeOfExit = -1f;

    /// <summary>
    /// If globalmove01 is missing, the component disables itself, so Update never advances the
    /// intro.
    /// </summary>
    public void Setup(GameObject character)
    {
        m_BattleChar = character.GetComponent<BattleChar>();
        m_AnimatorTransform = m_BattleChar.GetAnimator().transform;
        
        m_GlobalMove = Core.Util.FindChildIgnoreCase(m_AnimatorTransform, "globalmove01");

        if (m_GlobalMove == null)
        {
            Debug.LogError(string.Format("IntroController.Setup: Could not find globalmove01 transform on {0}.", m_AnimatorTransform.name), gameObject);
            enabled = false;
            return;
        }

        m_PreviousOrientation = new SimpleTransform(m_AnimatorTransform);
        m_PreviousScale = m_AnimatorTransform.localScale;

        m_PreviousGlobalMoveScale = m_GlobalMove.localScale;
        
        // Parks the character at (100,100,100) until EnteredIntro places it.
        m_AnimatorTransform.position = Vector3.one * 100f;
    }

    public void StartIntro()
    {
        m_StartedIntro = true;
        m_BattleChar.TriggerAnimatorIntro();
    }

    void EnteredIntro()
    {
        m_EnteredIntro = true;

        m_AnimatorTransform.position = m_IntroPosition;
        m_AnimatorTransform.rotation = Quaternion.Euler(m_IntroRotation);

        // Unmirrored intros reset local scale to one, dropping any negative mirroring scale;
        // otherwise the character is turned 180 degrees about Y instead.
        if (m_UnMirroredIntro)
        {
            m_AnimatorTransform.localScale = Vector3.one;
        }
        else
        {
            m_AnimatorTransform.rotation *= Quaternion.Euler(0, 180, 0);
        }

        m_GlobalMove.transform.localScale = m_IntroGlobalMoveScale;

        if (m_CutScenePrefab != null)
        {
            // The cutscene runs without fades and is anchored to the animator transform; no target
            // transform is assigned.
            m_ActiveCutscene = Instantiate(m_CutScenePrefab);
            m_ActiveCutscene.fadeOn = false;
            m_ActiveCutscene.charTransform = m_AnimatorTransform;
            m_ActiveCutscene.startCutScene();
        }
    }

    void Update()
    {
        if (!m_StartedIntro)
            return;

        if (!m_EnteredIntro)
        {
            // Two Update calls are skipped, so EnteredIntro runs on the third Update after
            // StartIntro and the timer starts on the one after.
            if (m_EnterFramesBurned < 2)
            {
                m_EnterFramesBurned++;
                return;
            }
            else
            {
                EnteredIntro();
                return;
            }
        }

        m_Timer += Time.deltaTime;

        if (!m_ExitedIntro)
        {
            if (m_ActiveCutscene == null || m_ActiveCutscene.isDone)
            {
                // Counts down the serialized field itself, so the exit delay is consumed once.
                m_ExitDelay -= Time.deltaTime;

                if (m_ExitDelay <= 0f)
                {
                    // One further frame passes before restoring, and that frame's early return
                    // also skips the addon and destroy checks.
                    if (m_ExitFramesBurned < 1)
                    {
                        m_ExitFramesBurned++;
                        return;
                    }

                    m_PreviousOrientation.SetTransform(m_AnimatorTransform);

                    m_AnimatorTransform.localScale = m_PreviousScale;
                    m_GlobalMove.localScale = m_PreviousGlobalMoveScale;

                    m_BattleChar.TriggerAnimatorExitIntro();

                    m_TimeOfExit = m_Timer;
                    m_ExitedIntro = true;
                }
            }
        }

        for (int i = 0; i < m_Addons.Length; i++)
        {
            ActionSingleAddon addon = m_Addons[i];

            float time = 0f;
            if (addon.m_Timing == ActionSingleAddon.Timing.OnEnter)
            {
                time = m_Timer;
            }
            else if (addon.m_Timing == ActionSingleAddon.Timing.OnExit)
            {
                if (!m_ExitedIntro)
                    continue;

                // Exit-timed addons measure from m_TimeOfExit: exit at timer 5 with m_Delay 1
                // spawns once the timer reaches 6.
                time = m_Timer - m_TimeOfExit;
            }

            if (addon.m_Started || time < addon.m_Delay)
            {
                continue;
            }

            ActionBasicAddon ex = Instantiate(addon.m_AddonPrefab);
            // The offset is in the character's local frame: with a 180 degree Y rotation, an
            // offset of (0,0,1) lands at the position plus (0,0,-1).
            ex.transform.position = m_AnimatorTransform.position + (m_AnimatorTransform.rotation * addon.m_Position);
            ex.transform.rotation = m_AnimatorTransform.rotation * Quaternion.Euler(addon.m_Rotation);

            addon.m_Started = true;
        }

        if (m_ExitedIntro)
        {
            // Example: exit at timer 5 with m_DurationAfterExit 2 destroys this object on the
            // first frame the timer reaches 7.
            if ((m_Timer - m_TimeOfExit) >= m_DurationAfterExit)
            {
                Destroy(gameObject);
            }
        }

    }

}
