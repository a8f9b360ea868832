/*
 * Sends part of each hit the holder takes back to the attacker as damage with no hit number. It
 * returns false.
 */
using UnityEngine;

public class ReflectEffect : Effect
{
    public override bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, int hitNumber)
    {
        // OT doesn't proc reflect
        hitNumber = -1;
        base.OnDamageEffectApplied(attacker, damageAmount, hitNumber);

        // The reflected share is receiver power times the weight property, capped at the damage
        // taken. For example, a product of 1.5 on 100 damage reflects 100.
        float receiverPower = target.character.attackPower + caster.character.willPower * GSProperties.ByIdAsFloat("will power weight for skills");
        float reflectMult = receiverPower * GSProperties.ByIdAsFloat("reflect fraction weight");
        float reflectDamage = damageAmount * reflectMult;

        if (reflectDamage > damageAmount) // Damage can never be greater than original
        {
            reflectDamage = damageAmount;
        }

        ApplyDamage(attacker, reflectDamage, isEndOfTurnTrigger:false, isCrit: false, hitNumber: -1);

        return false;
    }
}
