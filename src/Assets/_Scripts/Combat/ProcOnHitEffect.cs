/*
 * When the holder is attacked, builds a new effect from effectID and rolls its chance. On success
 * it shows the skill activation and applies the effect from the holder to the attacker. The
 * returned wait is 1 after a proc and 0 otherwise. Its effect type is found by matching effectID
 * against each type row's procEffect.
 */
using UnityEngine;

/**
 * This effect causes its effectID to be applied, subject to its chance, when
 * the holder is hit.
 */
public class ProcOnHitEffect : Effect
{

    [Newtonsoft.Json.JsonIgnore]
    public GSEffect procEffectStatic
    {
        get { return this.effectID != null? GSStaticData<GSEffect>.ByID(this.effectID): null; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Effect procEffect
    {
        get
        {
            // A new instance is built on every read, so the caster and target changes made on a
            // proc do not persist.
            return Effect.FromStaticEffect(this.procEffectStatic, this.sourceSkill, this.caster, this.target, 1f);
        }
    }

    protected override GSEffectType LookupEffectType()
    {
        foreach (GSEffectType effectType in GSEffectType.AllByType(this.type))
        {
            if (effectType.procEffect == this.effectID)
            {
                return effectType;
            }
        }
        Debug.LogError("Could not find the ProcOnHit entry in the EffectType table with procEffect \"" + this.effectID + "\".  Please add a row there for this.");
        return null;
    }

    public override bool SanityCheck()
    {
        if (string.IsNullOrEmpty(effectID))
        {
            Debug.LogError("ProcOnHitEffect \"{0}\" has no effect ID to proc");
            return false;
        }
        return true;
    }

    public override float WaitForAttackedAction (BattleCharacter attacker, Skill skill, bool firstStack)
    {
        Effect procEffect = this.procEffect;
        if (procEffect.RollForChance())
        {
            BattleUIManager.Instance().ShowSkillActivation(sourceSkill);
            // Roles are swapped so the proc comes from the holder and lands on the attacker.
            procEffect.caster = this.target;
            procEffect.target = attacker;
            procEffect.Apply();
            return 1f;
        }
        return 0f;
    }
}
