using System.Linq;

public class AmnesiaEffect : Effect
{
    /// <summary>
    /// Returns true when the skill is locked. Skills that deal caster attack-power damage stay
    /// usable, and so does the holder's first skill slot.
    /// </summary>
    public override bool LocksSkill(Skill skill)
    {
        // Returnt true if the skill is locked
        if (skill.staticEffects.Any(x => x.type == EffectType.Damage && x.statSourceTarget == EffectTargetType.Caster && x.statSource == StatType.attackPower))
        {
            return false;
        }
        if (skill.skillID == this.applyTo.character.skillID1) // Do not lock basic attack
        {
            return false;
        }
        return true;
    }
}
