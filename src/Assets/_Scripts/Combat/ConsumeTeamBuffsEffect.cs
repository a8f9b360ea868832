/*
 * Removes every consumable buff from each member of the caster's team. A consumable buff is
 * beneficial, a buff or debuff, cleansable and not from a passive skill. The follow-up effect is
 * built once, and its previousAmount is set to the team's consumable count at that moment. It
 * therefore has to be read before Apply empties those buffs, or the count is 0.
 */
using System.Collections.Generic;
using System.Linq;

public class ConsumeTeamBuffsEffect : Effect
{
	public override void Apply (int hitNumber = -1)
	{
		List<BattleCharacter> team = (this.caster.isHeroTeam ? BattleManager.Instance().GetHeroTeam() : BattleManager.Instance().GetEnemyTeam());
		foreach (BattleCharacter bc in team) {
			List<Effect> removeEffects = bc.character.GetAllEffects().Where (x => IsConsumable(x)).ToList();
			foreach (Effect e in removeEffects) {
				bc.character.RemoveEffect (e);
			}
		}
	}

	private bool IsConsumable(Effect effect) {
		return effect.isBeneficial && effect.isBuffOrDebuff && effect.isCleansable && !effect.sourceSkill.isPassive;
	}

	public override Effect sequenceEffect
	{
		get
		{
			if (this._sequenceEffect == null && this.sequenceStaticEffect != null)
			{
				this._sequenceEffect = Effect.FromStaticEffect (this.sequenceStaticEffect, this.sourceSkill, this.caster, this.target, 1f);

				List<BattleCharacter> team = (this.caster.isHeroTeam ? BattleManager.Instance().GetHeroTeam() : BattleManager.Instance().GetEnemyTeam());
				// Counts across the whole team. For example, two allies holding 2 and 3 consumable
				// buffs give 5.
				int consumeCount = team.Aggregate(0, (count, bc) => count + bc.character.GetAllEffects().Count(x => IsConsumable(x)));

				_sequenceEffect.previousAmount = consumeCount;
			}

			return this._sequenceEffect;
		}
	}
}
