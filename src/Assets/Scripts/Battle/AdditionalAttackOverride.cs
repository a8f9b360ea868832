/*
 * Runs a second character's follow-up attack alongside an existing action, aiming for the two hits
 * to land 0.65 seconds apart. startAction estimates both hit times with EstimateHitDelay and
 * starts startOverride as a separate coroutine after the computed combo delay. It then waits out
 * any delay the initial action needs. startOverride announces the combo, starts each configured
 * addon, runs a fresh copy of actionPrefab against the chosen target, and raises overrideCompleted
 * once that copy is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdditionalAttackOverride : ACOverride {

    [System.Serializable]
    public class ActionSingleAddon {
        public ActionBasicAddon addon;
        public float delay;
    }

    public ActionController actionPrefab;

    /// <summary>
    /// Each entry is passed with its own delay to addBasicAddon on the combo character's transform
    /// when the combo starts.
    /// </summary>
    public ActionSingleAddon[] addons;

    Vector3 cOrigPos;

    GameObject targetObj;

    ActionController activeAction;

    /// <summary>
    /// Both estimates are measured to the same target: the combo one from this override's
    /// character, the initial one from the original action's character. The method only finishes
    /// after initialActionDelay, so whatever waits on it is held back by that amount.
    /// </summary>
    public override IEnumerator startAction(int targetIndex) {
        Vector3 targetPosition = ac.targetChars[targetIndex].transform.position;
        Vector3 comboCharacterPosition = character.transform.position;
        Vector3 initialCharacterPosition = ac.character.transform.position;

        float comboActionLength = EstimateHitDelay(actionPrefab, comboCharacterPosition, targetPosition);
        float intialActionLength = EstimateHitDelay(ac, initialCharacterPosition, targetPosition);

        float bufferTime = 0.65f;

        yield return new WaitForEndOfFrame();

        float comboActionDelay = 0f;
        float initialActionDelay = 0f;
        // With a getHit trigger the combo is delayed so its hit lands 0.65s after the initial one;
        // otherwise either side may be delayed so the combo lands 0.65s before it. Example with
        // initial 2.0s and combo 1.0s: getHit gives a combo delay of 1.65, hitting at 2.65. The
        // other case gives a combo delay of 0.35, hitting at 1.35, while the initial delay clamps
        // to 0.
        if (actionPrefab.actionSetup.getHitTrigger == getHitTriggerType.getHit) {
            comboActionDelay = Mathf.Max(0f, intialActionLength - comboActionLength + bufferTime);
        } else {
            comboActionDelay = Mathf.Max(0f, intialActionLength - comboActionLength - bufferTime);
            initialActionDelay = Mathf.Max(0f, comboActionLength - intialActionLength + bufferTime);
        }

        StartCoroutine(startOverride(targetIndex, comboActionDelay));

        yield return new WaitForSeconds(initialActionDelay);
    }

    /// <summary>
    /// Waits out the combo delay, then counts the combo in BattleInitData, shows the screen text
    /// queued under the character's instance ID, and plays the combo sound before running the
    /// attack.
    /// </summary>
    IEnumerator startOverride(int targetIndex, float delay) {
        yield return new WaitForSeconds(delay);
        
        Vector2 startPosition = Vector2.one * 0.5f;
        string textType = "default";
        string text = "FRIENDSHIP COMBO";
        int queueId = character.GetInstanceID();
        BattleInitData.friendshipCombosDone = BattleInitData.friendshipCombosDone + 1;
        BattleTextManager.StartScreenText(startPosition, textType, text, queueId);
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_friendshipcombo", false);
        overrideCompleted = false;
        foreach (ActionSingleAddon addon in this.addons) {
            StartCoroutine(addBasicAddon(addon.addon, addon.delay, character.transform));
        }
        
        targetObj = ac.targetChars[targetIndex];

        // The copy runs without its cutscene and is started manually, carrying this override's
        // processors, caster processor and a single target.
        activeAction = Instantiate(actionPrefab);
        activeAction.playCutScene = false;
        activeAction.autoStart = false;
        if ( processor != null ) {
            activeAction.processors = new List<EffectProcessor>() { processor };
        }
        if ( casterProcessor != null ) {
            activeAction.casterProcessor = casterProcessor;
        }

        activeAction.character = character;
        activeAction.targetChars = new List<GameObject>() { targetObj };

        StartCoroutine(activeAction.startAction());

        // Polls each frame until the reference compares equal to null, which for a Unity object
        // includes after it is destroyed; only then is overrideCompleted raised.
        while (activeAction != null) {
            yield return null;
        }

        
        overrideCompleted = true;
    }

    /// <summary>
    /// Sums the intro movement, pre-action and group-hit delays and 0.2s per allowed rotation. It
    /// then adds the slowest projectile arrival or, with no projectiles, the latest getHit addon
    /// delay. Example: Walk at speed 3 over 6 units gives 2, plus preActionDelay 0.5, plus an
    /// attacker rotation of 0.2. One projectile with delay 0.1 at speed 10 adds 0.7, for a total of
    /// 3.4.
    /// </summary>
    float EstimateHitDelay(ActionController actionController, Vector3 characterPosition, Vector3 targetPosition) {

        float length = 0f;
        float distance = Vector3.Distance(characterPosition, targetPosition);

        if (actionController.actionSetup.movementType == ActionController.IntroType.ActionIn) {
            length += actionController.actionSetup.actionIn.startTime;
            length += actionController.actionSetup.actionIn.movementTime;
            length += actionController.actionSetup.actionIn.endTime;
        } else if (actionController.actionSetup.movementType == ActionController.IntroType.Walk) {
            length += distance / actionController.actionSetup.walkSpeed;
        }

        length += actionController.delays.preActionDelay;

        length += actionController.delays.randomGroupHitDelay;

        if (actionController.actionSetup.canAttackerRotate) {
            length += 0.2f;
        }
        if (actionController.actionSetup.canTargetRotate) {
            length += 0.2f;
        }
        if (actionController.projectileSettings.Length > 0) {
            float longestDelay = 0f;

            foreach (ActionController.ActionProjectileData projectile in actionController.projectileSettings) {
                float currentDelay = projectile.projectileDelay + distance / projectile.projectileSpeed;

                if (longestDelay < currentDelay) {
                    longestDelay = currentDelay;
                }
            }

            length += longestDelay;
        } else if (actionController.addons.getHitAddons.Length > 0) {
            float longestDelay = 0f;

            foreach (ActionController.ActionSingleAddon addon in actionController.addons.getHitAddons) {
                if (addon.delay > longestDelay) {
                    longestDelay = addon.delay;
                }
            }

            length += longestDelay;
        }

        return length;
    }

}
