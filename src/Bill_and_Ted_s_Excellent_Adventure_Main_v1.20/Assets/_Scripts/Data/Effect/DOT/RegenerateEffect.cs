/*
 * A heal-over-time effect: on the affected unit's own end of turn it heals them, plays pulse, tick
 * and particle feedback when FX are on, then waits one tick spacing.
 */
using UnityEngine;
using System.Collections;

public class RegenerateEffect : Effect
{
	//	===	PROPERTIES	==========================================================
	//

	public override bool isHeal { get { return true; } }

	protected override float baseHeal { get { return amount * GSProperties.ByIdAsFloat("regenerate multiplier"); } }

	protected override float durationFactor { get { return 1.0f; } }

	//	===	METHODS	==================================================================
	//

	public override IEnumerator PlayEndOfTurnAction( BattleCharacter activeCharacter )
	{
		// Ticks only on the affected unit's own turn, and never on a dead unit.
		if( activeCharacter.character.unitID != applyTo.character.unitID || applyTo.character.isDead ) yield break;
		
		// Each tick heals at least 1, so an amount of 0.4 still heals 1.
		float heal = Mathf.Max( 1.0f, amount );

		ApplyHeal( applyTo, heal, true );

		if( DoFX )
		{
			StatusEffects.PulseEffect( applyTo.gameObject, effectFXMaterialID );
			applyTo.StartCoroutine( PlayTickAnimation() );
			PlayParticleSystem();
		}

		yield return new WaitForSeconds( Effect.DOT_TICK_SPACING );
	}
}
