/*
 * Moves up to stacksRequired randomly chosen stealable effects, excluding those from passive
 * skills, from the target to the caster; each one is removed from the target before it is stacked
 * on the caster.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;

public class StealBuffEffect : Effect
{
	//	===	METHODS	==================================================================
	//

	public override void Apply( int hitNumber = -1 )
	{
		applyTo.SetValueUpdateRequired(); // Forces immediate update of damage preview

		var selectableEffects = applyTo.character.GetAllEffects().Where( x => x.isStealable && !x.sourceSkill.isPassive ).ToList();

		// With 2 required but only 1 stealable effect, just 1 is moved; none move when the list is
		// empty.
		var numberToSteal = Mathf.Min( stacksRequired, selectableEffects.Count );

		for ( int i = 0; i < numberToSteal; i++ )
		{
			var stolenEffect = selectableEffects[ UnityEngine.Random.Range( 0, selectableEffects.Count ) ];
			applyTo.character.RemoveEffect( stolenEffect );

			caster.character.StackEffect( stolenEffect );

			// Ensures that the same effect can't be stolen twice
			selectableEffects.Remove( stolenEffect );
		}
	}
}
