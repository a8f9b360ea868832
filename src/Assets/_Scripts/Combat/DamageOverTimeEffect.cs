using System.Collections;
using UnityEngine;

public class DamageOverTimeEffect : Effect
{
	/// <summary>
	/// Ticks only on the holder's own end of turn. Each tick deals at least 1 damage, then waits
	/// DOT_TICK_SPACING.
	/// </summary>
	public override IEnumerator PlayEndOfTurnAction(BattleCharacter activeCharacter){
		// Do not tick if the target is being killed
		if(activeCharacter.character.unitID != applyTo.character.unitID || applyTo.character.isDead)
			yield break;

		// Do damage
		float damage = Mathf.Max(1f, amount);
		ApplyDamage(applyTo, damage, isEndOfTurnTrigger: true, isCrit: false, hitNumber: -1);
		// Weaken animation
		if (this.DoFX) {

			StatusEffects.PulseEffect(applyTo.gameObject, effectFXMaterialID);

			// Tick animation
			this.applyTo.StartCoroutine (this.PlayTickAnimation ());
			this.PlayParticleSystem ();
		}

		yield return new WaitForSeconds(DOT_TICK_SPACING);
	}
}
