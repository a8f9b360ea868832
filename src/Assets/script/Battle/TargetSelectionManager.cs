using System.Collections.Generic;
using System.Linq;
using Core;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tap or hold input during skill selection. Releasing before TAP_DURATION on a valid target
/// selects it. Holding past HOLD_DURATION opens the character info instead.
/// </summary>
public class TargetSelectionManager : MonoBehaviour {
    private static readonly float TAP_DURATION = 0.25f;
    private static readonly float HOLD_DURATION = 0.50f;
    /// <summary>
    /// 512 is 1 &lt;&lt; 9, so the raycast only hits colliders on layer 9.
    /// </summary>
    public static readonly int LAYER_MASK = 512;

    /// <summary>
    /// Static, so it gates every instance at once.
    /// </summary>
    public static bool s_AcceptInput = true;

    [SerializeField]
    private Image m_HoldIndicator;

    private BattleCharacter m_SelectedTarget;
    private RectTransform m_HoldIndicatorRectTransform;
    private bool m_ValidTarget;
    private float m_TouchTimer;

    #region Private Methods

    /// <summary>
    /// Two passes. Character colliders win by nearest distance. Input colliders are consulted only
    /// when no character collider produced a target.
    /// </summary>
    private BattleCharacter SelectATarget() {
        List<RaycastHit> characterColliderHits = new List<RaycastHit>();
        List<RaycastHit> inputColliderHits = new List<RaycastHit>();

        // The touch position
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // RaycastAll does not sort its hits, so the nearest hit is found by comparing distances
        // below.
        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, LAYER_MASK);

        // Separate the hits into two categories

        foreach (var hit in hits) {
            BattleChar battleChar = hit.transform.GetComponentInParent<BattleChar>();
            if (battleChar == null) {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleChar script on it.", hit.transform.name), hit.collider);
                continue;
            }

            // Each hit is classified by which of the BattleChar's two colliders it struck.
            if (battleChar.characterCollider.GetInstanceID() == hit.collider.GetInstanceID()) {
                characterColliderHits.Add(hit);
            }
            else if (battleChar.inputCollider.GetInstanceID() == hit.collider.GetInstanceID()) {
                inputColliderHits.Add(hit);
            }
            else {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} has a random collider on it.", hit.transform.name), hit.collider);
            }
        }

        // minDistance is only compared once battleCharacter is set, so its starting value never
        // decides anything.
        float minDistance = 0;
        BattleCharacter battleCharacter = null;

        // Find a BattleCharacter by looking through the character colliders
        foreach (var hit in characterColliderHits) {
            BattleCharacter otherChar = hit.transform.GetComponentInParent<BattleCharacter>();
            if (otherChar == null) {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleCharacter script on it.", hit.transform.name), hit.collider);
                continue;
            }

            // Temporarily allow dead targets for revives 
            // Also no other way to target a character with no collider for some reason or another...

            if (!otherChar.isValidTarget && otherChar.character.isDead) {
                continue;
            }

            if (battleCharacter == null || hit.distance < minDistance) {
                minDistance = hit.distance;
                battleCharacter = otherChar;
            }
        }

        // Find a BattleCharacter by looking through the input colliders
        // battleCharacter is returned early if it's set by the above loop; input colliders should only be used if no BattleChar could be found by looking through the character colliders

        if (battleCharacter != null) {
            return battleCharacter;
        }

        // The input-collider fallback needs a previously targeted character. Without one, null is
        // returned.
        if (BattleManager.Instance() == null)
        {
            return battleCharacter;
        }

        if (BattleManager.Instance().skillManager == null)
        {
            return battleCharacter;
        }

        if (BattleManager.Instance().skillManager.m_TargetedCharacter == null)
        {
            return battleCharacter;
        }

        var lastTargetCharacter = BattleManager.Instance().skillManager.m_TargetedCharacter;

        foreach (var hit in inputColliderHits) {
            BattleCharacter otherChar = hit.transform.GetComponentInParent<BattleCharacter>();
            if (otherChar == null) {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleCharacter script on it.", hit.transform.name), hit.collider);
                continue;
            }

            // Temporarily allow dead targets for revives 
            // Also no other way to target a character with no collider for some reason or another...

            if (!otherChar.isValidTarget && otherChar.character.isDead) {
                continue;
            }

            // Once a candidate exists, the last targeted character is skipped. This lets repeated
            // taps on overlapping input colliders move to a different character.
            if (battleCharacter != null && otherChar == lastTargetCharacter) {
                continue;
            }



            // Prefer non-dead characters first if there are any
            if (battleCharacter != null && battleCharacter.isValidTarget == true && otherChar.isValidTarget == false) {
                continue;
            }

            // Replace the candidate when this hit is closer, when it upgrades an invalid candidate
            // to a valid one, or when the current candidate is the last target.
            if (battleCharacter == null || hit.distance < minDistance || (!battleCharacter.isValidTarget && otherChar.isValidTarget) || battleCharacter == lastTargetCharacter) {
                minDistance = hit.distance;
                battleCharacter = otherChar;
            }
        }

        return battleCharacter;
    }

    private void EndTouch() {
        m_SelectedTarget = null;
        ZoopAnimation.StartZoop(m_HoldIndicator.gameObject, false);
    }

    #endregion

    #region MonoBehaviour API

    private void Awake() {
        m_HoldIndicatorRectTransform = m_HoldIndicator.GetComponent<RectTransform>();
        m_HoldIndicator.gameObject.SetActive(false);
    }

    private void Update() {
        if (!s_AcceptInput || BattleManager.GetCurrentState() != BattleManager.BattleState.PLAYER_SKILL_SELECTION || Camera.main == null) {
            return;
        }

        // Select a target
        if (Input.GetMouseButtonDown(0) && !InterceptInputBehaviour.IgnoreInput(Input.mousePosition)) {
            m_SelectedTarget = SelectATarget();
            if (m_SelectedTarget != null) {
                // Only show errors when getting info for enemy section
                Skill skill = BattleManager.Instance().characterTurnManager.activeCharacter.selectedSkill;
                // The Protect message only appears for single-target enemy skills tapped on an
                // invalid enemy while some possible target has Taunt.
                if (!m_SelectedTarget.isValidTarget && skill.targetType == SkillTargetType.Enemies && skill.numTargets == 1 && !m_SelectedTarget.isHeroTeam) {
                    bool containsTaunt = BattleManager.Instance().possibleTargets.Any(x => x.character.GetEffectsOfType(EffectType.Taunt).Count > 0);

                    if (containsTaunt) {
                        BattleUIManager.Instance().ShowCombatInfoError("You must target the enemy with Protect");
                    }
                }

                // Validity is captured at press time and is not re-checked on release.
                m_ValidTarget = m_SelectedTarget.isValidTarget;
                m_TouchTimer = 0;

                // The screen position is divided by the canvas scale so the indicator is placed
                // under the pointer in canvas units.
                m_HoldIndicatorRectTransform.anchoredPosition = Input.mousePosition / Util.GetCanvasScale(m_HoldIndicatorRectTransform);
            }
        }

        // If there is a current selected enemy, either tick or process
        if (m_SelectedTarget != null) {
            // If touch moves outside the boundary of the hold indicator, end the touch
            if (m_HoldIndicatorRectTransform.gameObject.activeSelf && !Util.ScreenRectForRectTransform(m_HoldIndicatorRectTransform).Contains(Input.mousePosition)) {
                Rect rect = Util.ScreenRectForRectTransform(m_HoldIndicatorRectTransform);

                EndTouch();
            }
                // If touch is being held or tapped
            else if (Input.GetMouseButton(0)) {
                m_TouchTimer += Time.unscaledDeltaTime;

                // Fill the hold indicator once the touch decides to hold
                if (m_SelectedTarget != null) {
                    // Invalid targets cannot be tapped, so the hold indicator appears at once for
                    // them. Only the info hold applies.
                    if (m_TouchTimer > TAP_DURATION || !m_ValidTarget) {
                        if (!m_HoldIndicator.gameObject.activeSelf) {
                            ZoopAnimation.StartZoop(m_HoldIndicator.gameObject, true);
                        }

                        // Reaches full at HOLD_DURATION. For example, 0.25 s held gives half full.
                        m_HoldIndicator.fillAmount = m_TouchTimer / HOLD_DURATION;

                        // Show character bio if the touch has been held for a set amount of time
                        if (m_TouchTimer > HOLD_DURATION) {
                            BattleUIManager.Instance().bottomPanel.ButtonShowMoreInfo(m_SelectedTarget);
                            EndTouch();
                        }
                    }
                }
            }
                // If the touch has been released and tapped
            else {
                // A release after TAP_DURATION, or on an invalid target, just cancels.
                if (m_TouchTimer < TAP_DURATION && m_ValidTarget) {
                    BattleManager.Instance().charClicked(m_SelectedTarget);
                }

                EndTouch();
            }
        }
    }

    #endregion
}
