/*
 * Buffs or debuffs a stat. For the listed special stats it turns the signed amount into a fraction
 * of the character's stat, stacks itself, and plays animation, FX and floating text; other stats
 * use the base behaviour. Tooltips print that fraction as a percentage and put the property name
 * into race and affinity texts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;

public class StatChangeEffect : Effect
{
	//	===	VARIABLES	==============================================================
	//

	private static List<StatType> propertyStatAffected = new List<StatType> { StatType.raceBonus, StatType.raceDefense, StatType.affinityBonus, StatType.affinityDefense };
	/// <summary>
	/// Stats in this list take the fraction path in ApplyBuffOrDebuff and in tooltips; all others
	/// print the stored or raw amount.
	/// </summary>
	private static List<StatType> specialTypes = new List<StatType> { StatType.defense, StatType.attackPower, StatType.willPower, StatType.crit, StatType.raceBonus, StatType.raceDefense, StatType.affinityBonus, StatType.affinityDefense }; // these are the types that need to parse the fraction and amount is a float

	//	===	PROPERTIES	==========================================================
	//

	public float fraction { get; protected set; }
	
	public override bool storesAmount { get { return true; } }

	public override string tooltipTitle
	{
		get
		{
			var title = base.tooltipTitle;
			if ( propertyStatAffected.Contains( statAffected ) )
			{
				var typeName = property;
				var sameTypeEffects = applyTo.character.GetAllEffects().Count( x => { return x.isVisible && propertyStatAffected.Contains( statAffected ); } );
				// With more than one counted effect, the single property name becomes a plural
				// label.
				if ( sameTypeEffects > 1 )
				{
					if ( statAffected == StatType.raceBonus || statAffected == StatType.raceDefense )
					{
						typeName = "races";
					}
					else
					{
						typeName = "affinities";
					}
				}
				title = title.Replace( "{1}", typeName );
			}
			return title;
		}
	}

	public override string tooltipDescription
	{
		get
		{
			var parsed = string.Empty;
			// For example, a fraction of -0.125 prints as 12.5.
			if ( specialTypes.Contains( statAffected ) )
				parsed = base.tooltipDescription.Replace( "{0}", Mathf.Abs( fraction * 100f ).ToString( "0.#" ) );
			else if ( storesAmount )
				parsed = base.tooltipDescription.Replace( "{0}", Mathf.RoundToInt( setAmount ).ToString() );
			else
				parsed = base.tooltipDescription.Replace( "{0}", Mathf.RoundToInt( amount ).ToString() );
			if ( propertyStatAffected.Contains( statAffected ) )
				parsed = parsed.Replace( "{1}", property );

			return parsed;
		}
	}


	//	===	METHODS	==================================================================
	//

	protected override GSEffectType LookupEffectType()
	{
		// Returns the first row of this buff or debuff type whose statAffected matches; a missing
		// row logs an error and yields null.
		foreach ( var et in GSEffectType.AllByType( type ) )
			if ( et.statAffected == statAffected )
				return et;

		Debug.LogError("Could not find the " + (type == EffectType.Buff ? "Buff" : "Debuff") + " entry in the EffectType table with statAffected \"" + statAffected.ToString() + "\".  Please add a row there for this.");
		return null;
	}

	protected override void ApplyBuffOrDebuff( int hitNumber )
	{
		if ( !specialTypes.Contains( statAffected ) )
		{
			base.ApplyBuffOrDebuff( hitNumber );
			return;
		}
		
		// Debuffs store a negated amount, so a debuff of 10 sets setAmount to -10.
		if ( storesAmount )
		{
			setAmount = type == EffectType.Buff ? amount : -amount;
		}

		var target = 1.0f;
		if ( statAffected == StatType.defense )
		{
			target = applyTo.character.defense;
		}
		else if ( statAffected == StatType.attackPower )
		{
			target = applyTo.character.attackPowerUnbuffed;
		}
		else if ( statAffected == StatType.willPower )
		{
			target = applyTo.character.willPowerUnbuffed;
		}
		else if ( statAffected == StatType.crit )
		{
			target = applyTo.character.crit;
		}
		else if ( propertyStatAffected.Contains( statAffected ) )
		{
			// A zero base makes the fraction fall back to 1 below unless the stat source is a flat
			// value.
			target = 0f;
		}

		if ( statSource == StatType.flatValue )
		{
			fraction = setAmount;
		}
		else
		{
			// For example, setAmount -10 against an unbuffed attack power of 50 gives -0.2, which
			// shows as 20.
			fraction = target != 0f ? setAmount / target : 1f;
		}
		
		
		// Remove charge up when applying a stat buff
		if ( rendersInactive && applyTo.character.HasEffect( EffectType.ChargeUp ) )
		{
			// When this effect renders its holder inactive and the holder is charging up, ChargeUp
			// is removed and the charging animation stopped.
			applyTo.character.RemoveEffect( EffectType.ChargeUp );
			var battleCharacter = applyTo.gameObject.GetComponent<BattleChar>();
			battleCharacter.SetAnimatorChargingUp ( false );
		}

		applyTo.character.StackEffect( this );

		caster.StartCoroutine( PlayInAnimation() );

		InstantiateEffectFX();

		if ( DoFX )
		{
			// Floating text is built here only when there is no 2D prefab; {0} gets the rounded
			// absolute percentage and {1} the property.
			if( effectType == null || effectType.prefab2d == null )
			{
				var text = effectType.applyFloatingText.Replace( "{0}", Mathf.Abs( Mathf.RoundToInt( fraction * 100f ) ).ToString() );
				text = text.Replace( "{1}", property );
				PlayTextWhenApplied( text, hitNumber );
			}
		}
	}
}
