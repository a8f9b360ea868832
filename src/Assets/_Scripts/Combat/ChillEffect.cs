using UnityEngine;

public class ChillEffect : TriggerOnStackCountEffect
{
    /// <summary>
    /// Runs when the stack threshold is reached. It creates and applies the effect named by the
    /// "chill freeze effect id" property.
    /// </summary>
    protected override void Trigger(int hitNumber)
    {
        string chill_freeze_id = GSProperties.ByIdAsString("chill freeze effect id");
        // That id must resolve to a FreezeEffect, or this cast throws.
        FreezeEffect freezeEffect = (FreezeEffect) Effect.FromStaticEffect(GSStaticData<GSEffect>.ByID(chill_freeze_id), this.sourceSkill, this.caster, this.target, 1f);
        freezeEffect.Apply(hitNumber);
    }

    protected override void ApplyBuffOrDebuff(int hitNumber)
    {
        // Do not apply stack if target is frozen. The target has to be unfrozen first.
        if (this.applyTo.character.HasEffect(EffectType.Freeze))
        {
            return;
        }
        base.ApplyBuffOrDebuff(hitNumber);
    }
}
