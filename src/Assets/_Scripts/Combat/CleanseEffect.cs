/*
 * Strips effects from the target that are neither from passive skills nor non-cleansable. It
 * strips buffs when caster and target are on opposite teams and debuffs when they share a team.
 * FindEffectsToRemove picks the candidates and Apply removes them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CleanseEffect : Effect
{
    public List<Effect> FindEffectsToRemove()
    {
        // remove buffs from enemy targets, debuffs from allies
        bool removeBuffs = !this.caster.isHeroTeam.Equals(this.applyTo.isHeroTeam);

        var all = this.applyTo.character.GetAllEffects().Where(x => !x.sourceSkill.isPassive && x.isCleansable && ((removeBuffs && x.isBeneficial) || (!removeBuffs && x.isDetrimental))).ToList();

        // Ascending order removes the effects closest to expiring first. For example,
        // stacksRequired 2 with 5 candidates removes the two shortest, and a zero limit removes
        // none.
        all.Sort((x, y) => { return x.durationRemaining.CompareTo(y.durationRemaining); });

        int maxRemove = Mathf.Min(this.stacksRequired, all.Count);
        return all.GetRange(0, maxRemove);
    }

    public override void Apply (int hitNumber = -1)
	{
		this.applyTo.SetValueUpdateRequired();
        foreach (Effect rem in FindEffectsToRemove())
        {
            this.applyTo.character.RemoveEffect(rem);
        }
	}
}
