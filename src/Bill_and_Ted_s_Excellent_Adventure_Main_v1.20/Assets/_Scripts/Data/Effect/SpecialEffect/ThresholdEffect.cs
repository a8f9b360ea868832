/*
 * An effect whose follow-up chain depends on whether caster or target hp has fallen to a fraction
 * of max hp. CheckThresholds refreshes each threshold effect on a character, and when a threshold
 * is newly met it rebuilds that effect's cached sequence and applies the child effects that the
 * switch adds. The cached _sequence starts with the effect itself and follows either the met or
 * the unmet branch, so it must be cleared to change branch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;

public class ThresholdEffect : Effect
{
	//	===	VARIABLES	==============================================================
	//

	private bool hidden;
	private bool thresholdMetLast = false;


	//	===	STATIC	==================================================================
	//

	public static void CheckThresholds( Character character )
	{
		var thresholds = character.GetEffectsOfType( EffectType.Threshold );

		for ( int i = 0; i < thresholds.Count; i++ )
		{
			var effect = (ThresholdEffect) thresholds[ i ];

			var thresh = effect.ThresholdMet();
			effect.isVisible = !effect.hidden && thresh;

			// Fires only on the transition from unmet to met, and only if the met-branch effect is
			// not already in the sequence.
			if ( !effect.thresholdMetLast && thresh && effect.sequence.FirstOrDefault( x => x.id == effect.effectID ) == null )
			{
				var previousEffectIDs = effect.sequence.Select( x => x.effectID ).ToList();
				// Clearing the cache makes the sequence getter rebuild along the met branch; only
				// effect IDs new to that chain are rolled and applied.
				effect._sequence = null;
				var thresholdMetEffectsToApply = effect.sequence.Where( x => !previousEffectIDs.Contains( x.effectID ) ).ToList();
				foreach ( var childEffect in thresholdMetEffectsToApply )
				{
					if ( childEffect.RollForChance( -1 ) )
					{
						childEffect.Apply( -1 );
					}
				}
			}

			effect.thresholdMetLast = thresh;
		}
	}


	//	===	PROPERTIES	==========================================================
	//

	GSEffect meetsThresholdSequenceEffectStatic { get { return effectID == null ? null : GSStaticData<GSEffect>.ByID( effectID ); } }
	Effect meetsThresholdSequenceEffect { get { return Effect.FromStaticEffect( meetsThresholdSequenceEffectStatic, sourceSkill, caster, target, 1f ); } }

	public override List<Effect> sequence
	{
		get
		{
			if ( _sequence == null )
			{
				_sequence = new List<Effect> { this };

				var checkingNext = ThresholdMet() ? meetsThresholdSequenceEffect : sequenceEffect;

				while ( checkingNext != null )
				{
					_sequence.Add( checkingNext );
					checkingNext = checkingNext.sequenceEffect;
				}
			}

			return _sequence;
		}
	}
 

	//	===	METHODS	==================================================================
	//

	protected override void ApplyBuffOrDebuff( int hitNumber )
	{
		base.ApplyBuffOrDebuff( hitNumber );
		hidden = !isVisible;
		isVisible = !hidden && ThresholdMet();
	}
	
	public bool ThresholdMet()
	{
		if ( statSourceTarget == EffectTargetType.Caster )
		{
			// Compares rounded values: hp 25, maxHP 100 and fraction 0.25 give 25 <= 25, so the
			// threshold is met.
			return Mathf.RoundToInt( caster.character.hp ) <= Mathf.RoundToInt( caster.character.maxHP * statSourceFraction );
		}
		else if ( statSourceTarget == EffectTargetType.Target )
		{
			return Mathf.RoundToInt( target.character.hp ) <= Mathf.RoundToInt( target.character.maxHP * statSourceFraction );
		}
		else
		{
			// Any other stat source counts as always met.
			return true;
		} 
	}

	protected override void PlayTextWhenApplied( string text = null, int hitNumber = -1 )
    {
    }
}
