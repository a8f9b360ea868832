/*
 * Deals damage, at least 1, to a living target as an end-of-turn hit when its stack trigger fires.
 * It also plays a charge animation numbered by stack count each time a stack is added.
 */
using UnityEngine;

public class CorruptionEffect : TriggerOnStackCountEffect
{
    private static readonly string ANIMATION_NAME = "Charge_{0}";
    protected override void Trigger(int hitNumber)
    {
        if (!this.applyTo.character.isDead)
        {
            float damage = Mathf.Max(1f, amount);
            ApplyDamage(applyTo, damage, isEndOfTurnTrigger: true, isCrit: false, hitNumber: hitNumber);
        }
    }

    protected override void StackAdded(int stackCount)
    {
        this.caster.StartCoroutine(Play2dAnimation(string.Format(ANIMATION_NAME, stackCount), false));
    }
}
