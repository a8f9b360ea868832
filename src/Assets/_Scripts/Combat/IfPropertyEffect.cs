/*
 * Chains the follow-up effect only when the holder's race or affinity equals property, and passes
 * previousAmount along. A match is cached, while a miss is checked again on the next read.
 */
using UnityEngine;

public class IfPropertyEffect : Effect
{
	public override Effect sequenceEffect {
		get {
			if (this._sequenceEffect == null) {
				if (this.applyTo.character.race == this.property || this.applyTo.character.affinity == this.property)
                {
					if (this.sequenceStaticEffect != null) {
						this._sequenceEffect = Effect.FromStaticEffect (this.sequenceStaticEffect, this.sourceSkill, this.caster, this.target, 1f);
						this._sequenceEffect.previousAmount = this.previousAmount;
					}
                }
			}
			return this._sequenceEffect;
		}
	}
}
