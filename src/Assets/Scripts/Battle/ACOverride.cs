using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of the scripts that join an ActionController's action (e.g. a friendship combo). The action
/// controller calls the hooks below at each step of its action and waits for the override to complete.
/// By default each hook does nothing and the override completes once its action has started.
/// </summary>
public class ACOverride : MonoBehaviour {

    /* character playing the override */
    [System.NonSerialized]
    public GameObject character;

    /* effects the override's own hits deliver to the target, and to its caster */
    [System.NonSerialized]
    public EffectProcessor processor;
    [System.NonSerialized]
    public EffectProcessor casterProcessor;

    /* action controller being overridden */
    protected ActionController ac;

    protected bool overrideCompleted = false;

    public void setAC(ActionController actionController) {
        ac = actionController;
    }

    /* Called when the overridden action starts */
    public virtual IEnumerator startAction(int targetIndex) {
        overrideCompleted = true;
        yield break;
    }

    /* Called after the attacker moved in to the target, before the rotations */
    public virtual IEnumerator preRotate(int targetIndex) {
        yield break;
    }

    /* Called after the attacker and the target rotated */
    public virtual IEnumerator postRotate(int targetIndex) {
        yield break;
    }

    /* Called after the action's pre action delay */
    public virtual IEnumerator postPreActionDelay(int targetIndex) {
        yield break;
    }

    /* Called once the last hit on the target was delivered */
    public virtual IEnumerator onLastGetHit(int targetIndex) {
        yield break;
    }

    /* Called when the action on the target is done */
    public virtual IEnumerator actionDone(int targetIndex) {
        yield break;
    }

    /* Called on each hit of the overridden action */
    public virtual void getHitTriggered() {
    }

    public virtual bool canAttackerRotate() {
        return true;
    }

    public virtual bool canTargetRotate() {
        return true;
    }

    public virtual bool allowProcessEffect() {
        return true;
    }

    public virtual bool isOverrideCompleted() {
        return overrideCompleted;
    }

    /* True if the target is one of the overridden action's targets */
    public virtual bool HasTarget(GameObject target) {
        return ac != null && ac.targetChars != null && ac.targetChars.Contains(target);
    }

    /* Spawns the addon on the target after the delay, attached to its bone if it names one */
    protected IEnumerator addBasicAddon(ActionBasicAddon addon, float delay, Transform target) {
        if (addon == null || target == null) {
            yield break;
        }

        Transform attachTo = null;
        if (!string.IsNullOrEmpty(addon.attachTo)) {
            foreach (Transform child in target.GetComponentsInChildren<Transform>()) {
                if (child.name.Equals(addon.attachTo)) {
                    attachTo = child;
                    break;
                }
            }
        }

        float totalDelay = delay + addon.startDelay;
        if (totalDelay > 0f) {
            yield return new WaitForSeconds(totalDelay);
        }

        if (target == null) {
            yield break;
        }

        ActionBasicAddon createdAddon = Instantiate(addon, target.position, target.rotation) as ActionBasicAddon;

        if (attachTo != null && createdAddon != null) {
            createdAddon.transform.parent = attachTo;
            createdAddon.transform.localPosition = Vector3.zero;
            createdAddon.transform.localEulerAngles = Vector3.zero;
        }

        BattleChar targetBattleChar = target.GetComponent<BattleChar>();
        if (createdAddon != null && targetBattleChar != null && targetBattleChar.wasCharFlipped() && createdAddon.flipIfCharFlipped) {
            Vector3 angles = createdAddon.transform.localEulerAngles;
            createdAddon.transform.localEulerAngles = new Vector3(angles.x, angles.y + 180, angles.z);
            Vector3 scale = createdAddon.transform.localScale;
            createdAddon.transform.localScale = new Vector3(scale.x, scale.y, scale.z * -1);
        }
    }
}
