/*
 * Gives the holder a chance to dodge, kept as separate stacks that each hold one stack size as
 * setAmount. Applying splits the amount into stack copies, capped by the type's maxStacks, then
 * plays FX, the in-animation and, when no 2D prefab exists, text. AttackEvaded sums the stacks it
 * is given and rolls once. On success it plays the vanish FX of the first stack.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvasionEffect : Effect
{
    public override bool storesAmount
    {
        get
        {
            return true;
        }
    }

    protected override void ApplyBuffOrDebuff(int hitNumber)
    {
        float stackSize = StackSize();
        // Stacks equal the amount over the stack size, rounded, with a minimum of 1. For example,
        // amount 0.3 with stack size 0.1 gives 3.
        int numStacks = Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(this.amount) / stackSize));

        List<Effect> currentStacks = applyTo.character.GetEffectsOfType(this.type);

        // A maxStacks of zero or less means no cap. For example, holding 4 of 5 stacks cuts a
        // request for 3 down to 1.
        if (effectType.maxStacks > 0) {
            int available = effectType.maxStacks - currentStacks.Count;
            if (available < numStacks) {
                Debug.Log($"Applying only {available} out of {numStacks} 5% stacks of effect {this.id} on {applyTo.name} because it has reached the max stacks set in BuffDebuff.");
                numStacks = available;
            }
        }

        // This instance is stacked first, and the remaining numStacks-1 are built from it with
        // Effect.FromEffect after setAmount is set.
        this.setAmount = stackSize;
        applyTo.character.StackEffect(this);
        for (int i=0; i<numStacks-1; i++){
            applyTo.character.StackEffect(Effect.FromEffect(this));
        }

        InstantiateEffectFX();
        this.caster.StartCoroutine(this.PlayInAnimation());

        if (this.DoText)
        {
            if (this.effectType == null || this.effectType.prefab2d == null){
                PlayTextWhenApplied(hitNumber);
            }
        }
    }

    /// <summary>
    /// Time the character stays vanished, also used as the delay before the hidden FX copy is
    /// enabled.
    /// </summary>
    private static readonly float VANISH_DURATION = 0.9f;

    private void PlayEvasionFX()
    {
        if (!this.DoFX)
        {
            return;
        }

        if (this.effectType != null && !string.IsNullOrEmpty(this.effectType.prefabTriggered))
        {            
            GameObject prefab = Singleton<ABM>.Instance.loadAsset<GameObject>(this.effectType.prefabTriggered);
            if (prefab == null)
            {
                Debug.LogError(string.Format("EvasionEffect.PlayEvasionFX: Cannot find prefab with name {0}", this.effectType.prefabTriggered));
                return;
            }

            // for disappearance animation
            GameObject fx = GameObject.Instantiate(prefab);
            fx.transform.SetParent(this.effectFXGameObject.transform);
            fx.transform.localPosition = Vector3.zero;
            fx.transform.localRotation = Quaternion.identity;
            float destroyTime = VANISH_DURATION + GameUtil.CalculateEffectLifetime(fx);
            GameObject.Destroy(fx, destroyTime);

            DelayedEnable delayedEnable = fx.AddComponent<DelayedEnable>();
            delayedEnable.m_Delay = VANISH_DURATION;
            delayedEnable.m_Target = fx;

            // When the character is not hiding, a second copy becomes the delayed target. When it
            // is hiding, the first copy itself is the target that gets disabled until the delay
            // ends.
            if (!target.battleChar.IsHiding()){
                // for character fading
                delayedEnable.m_Target = GameObject.Instantiate(prefab);
                delayedEnable.m_Target.transform.SetParent(this.effectFXGameObject.transform);
                delayedEnable.m_Target.transform.localPosition = Vector3.zero;
                delayedEnable.m_Target.transform.localRotation = Quaternion.identity;
            }
            delayedEnable.m_Target.SetActive(false);

            target.battleChar.Vanish(VANISH_DURATION);
        }
    }

    public static bool AttackEvaded(List<Effect> evasionStacks)
    {
        // One roll against the summed chance. For example, three stacks of 0.1 sum to 0.3, so a
        // roll of 0.25 evades.
        float randomValue = Random.Range(0f, 1f);
        float sum = 0;
        foreach (Effect effect in evasionStacks)
        {
            sum += effect.setAmount;
        }
        if (randomValue < sum)
        {
            // An empty list sums to 0 and no roll is below 0, so index 0 is read only when a stack
            // exists.
            EvasionEffect evasionEffect = (EvasionEffect)evasionStacks[0];
            evasionEffect.PlayEvasionFX();
            return true;
        }
        return false;
    }

    public static float StackSize(){
        // Read from game properties on every call.
        return GSProperties.ByIdAsFloat("evasion stack size");
    }
}
