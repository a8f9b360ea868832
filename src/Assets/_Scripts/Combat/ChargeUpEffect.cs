/*
 * Holds a charge-up on the caster. Applying it stacks the effect on the caster's character and
 * shows its FX. chargeUpSkill builds the skill named by sequenceID and flags it as a charge-up
 * hit. Clean-up stops the charging animation before base clean-up.
 */
using UnityEngine;

public class ChargeUpEffect : Effect
{
    [Newtonsoft.Json.JsonIgnore]
    public override Effect sequenceEffect
    {
        get { return null; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public GSSkill chargeUpStaticSkill
    {
        get { return GSStaticData<GSSkill>.ByID(sequenceID); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Skill chargeUpSkill
    {
        get
        {
            // A new Skill is built on every read, so flags set on one returned instance do not
            // carry over to the next.
            Skill skill = Skill.FromStaticSkill(this.chargeUpStaticSkill, caster.character, sourceSkill.skillIndex);
            skill.isChargeUpHit = true;
            return skill;
        }
    }

    public override void Apply (int hitNumber)
	{
		this.applyTo.SetValueUpdateRequired();
		this.caster.character.StackEffect (this);
		this.InstantiateEffectFX (false);
	}

	public override void CleanUp (float delay = 0f)
	{
		this.applyTo.battleChar.SetAnimatorChargingUp (false);
		base.CleanUp (delay);
	}
}
