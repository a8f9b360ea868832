/*
 * Lets a tap on a character play a random reaction animation. Update tracks each press. It counts
 * as a tap only if released within ButtonBehaviour.MAX_CLICK_DURATION after moving less than 5% of
 * the screen width, and only if the ray from the release point hits the first child collider.
 * TriggerBreak then fires one of four animator triggers, but only while the child BattleChar is in
 * an idle state. IdleBreak's automatic breaks stay switched off while this component is enabled.
 */
using Core.UI;
using UnityEngine;

public class AnimatorTapTriggering : MonoBehaviour {
    private static readonly int[] TRIGGERS = {
	    Animator.StringToHash("idleBreak"), 
	    BattleChar.ANIMATOR_TRIGGER_GETHIT, 
	    BattleChar.ANIMATOR_TRIGGER_GETBUFF,
	    BattleChar.ANIMATOR_TRIGGER_ACTION
    };

    private static readonly float MAX_TAP_MOVEMENT = 0.05f;

    public Camera m_Camera;

    private float m_TapTimer;
    private bool m_InTap;
    private Vector2 m_InitialTouchPosition = Vector2.zero;

    public int m_ClassID = -1;

    private void TriggerBreak() {
        BattleChar char_ = GetComponentInChildren<BattleChar>();
        bool is_idle = char_ != null &&
                 (char_.GetAnimatorCurrentStateHash() == Animator.StringToHash("idle") ||
                 char_.GetAnimatorCurrentStateHash() == Animator.StringToHash("Idle_Loop"));

        if (char_ == null || !is_idle) {
            return;
        }


        float rand = Random.Range(0.0f, 1.0f);

        for (int tmp_index = 0; tmp_index < TRIGGERS.Length; tmp_index++) {
            // Thresholds run 0.25, 0.5, 0.75, 1, so each trigger has an equal chance; for example
            // rand 0.6 picks index 2. If the action entry is picked but there is no safe action
            // number, the loop ends with nothing played, since that entry is last.
            float score = (tmp_index + 1.0f) / TRIGGERS.Length;
            if (rand < score) {
                
                // The action number has to be set before the action trigger fires so the animator
                // plays the right action.
                if (TRIGGERS[tmp_index] == BattleChar.ANIMATOR_TRIGGER_ACTION) {
                    if (char_.safeActionNum < 0)
                        continue;

                    char_.SetAnimatorActionNum(char_.safeActionNum);   
                }

                char_.SetAnimatorTriggerByHash(TRIGGERS[tmp_index]);
                break;
            }
        }
    }

    #region MonoBehaviour API

    private void OnEnable() {
        if (m_Camera == null) { m_Camera = Camera.main; }

        // OnDisable switches this back on.
        IdleBreak.s_IdleBreaksOff = true;
    }

    private void OnDisable() {
        IdleBreak.s_IdleBreaksOff = false;
    }

    private void Update() {
        // If the player taps the chacter, make it do something funky
        if (Input.GetMouseButtonDown(0) && !InterceptInputBehaviour.IgnoreInput(Input.mousePosition)) {
            m_InTap = true;
            m_TapTimer = 0;
            m_InitialTouchPosition = (Vector2)Input.mousePosition;
        }

        // The movement limit scales with the screen; for example 0.05 × 1080 gives 54 pixels.
        if (Input.GetMouseButtonUp(0) && m_InTap && Vector2.Distance(m_InitialTouchPosition, Input.mousePosition) < MAX_TAP_MOVEMENT * Screen.width) {
            m_InTap = false;

            if (GetComponentInChildren<Collider>() != null && m_Camera != null) {
                RaycastHit hit;
                var ray = m_Camera.ScreenPointToRay(Input.mousePosition);
                // Only the first collider found among the children is tested against the ray.
                if (GetComponentInChildren<Collider>().Raycast(ray, out hit, Mathf.Infinity)) {
                    TriggerBreak();
                }
            }
        }

        if (m_InTap) {
            m_TapTimer += Time.deltaTime;
            // Holding past the click duration cancels the tap, so the release does nothing.
            m_InTap = m_TapTimer < ButtonBehaviour.MAX_CLICK_DURATION;
        }
    }

    #endregion
}
