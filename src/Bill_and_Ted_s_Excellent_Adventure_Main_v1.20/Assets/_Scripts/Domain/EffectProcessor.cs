using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds one target's effects in order. processActionQueue consumes them hit by hit, and
/// processEverything applies whatever is still queued.
/// </summary>
public class EffectProcessor
{
	//	===	VARIABLES	==============================================================
	//

	private Queue< Effect > effectQueue;					// Original list of all Effects

	private List< Effect > effects;	
	private List< Effect > effectsThisHit;					// List of Effects used for a single Action

	/// <summary>
	/// Once set it is never cleared.
	/// </summary>
	private bool m_WasEvaded = false;						// True if the Target Character evaded the attack

	/// <summary>
	/// Keys the battle-text queues and also advances on evaded hits.
	/// </summary>
	private int m_HitNumber = 0;
	

	//	===	'STRUCTORS	==========================================================
	//

	public EffectProcessor( List< Effect > effects )
	{
		this.effects = effects;
		effectQueue = new Queue< Effect >();

		foreach(var effect in effects) {
			effectQueue.Enqueue(effect);
		}
		effectsThisHit = new List< Effect >( effectQueue.Count );
	}
	

	//	===	STATIC	======================================================================
	//

	public static List< EffectProcessor > UseSkillOnAllTargets( Skill skill, BattleCharacter caster, List< BattleCharacter > targetBattleCharacters )
	{
		// One processor per target entry, in order, each with freshly spawned effects.
		return targetBattleCharacters.Select( x => new EffectProcessor( skill.SpawnEffects( caster, x ) ) ).ToList();
	}


	//	===	METHODS	==================================================================
	//

	public void AddEffects(List<Effect> effects) {
		// Effects go into both the list and the queue, so later hits consume them in order.
		this.effects.AddRange(effects);
		foreach(var effect in effects) {
			effectQueue.Enqueue(effect);
		}
	}

	public bool WasEvaded() { return m_WasEvaded; }

	public void processEverything( BattleCharacter caster, BattleCharacter target, bool canDeliverHit )
	{
		BattleChar battleChar = target.gameObject.GetComponentInChildren<BattleChar>();
		var alive = !target.character.isDead;

		// Applies the remaining queue without dequeuing it, without an evasion roll, and at the
		// current hit number.
		processActionGroup( effectQueue.ToList(), caster, target );

		// The death animation plays only if this call killed a target that was alive and hits can
		// be delivered.
		if( canDeliverHit && alive && target.character.isDead )
		{
			battleChar.SetAnimatorDead( true );
			target.battleChar.TriggerAnimatorHit ();
		}

		// Reports any dead target, including one that was already dead.
		if( target.character.isDead ) {
			Debug.Log("Character killed: " + target.name);
			BattleManager.Instance().OnCharacterKilled(target);
		}
	}

	/// <summary>
	/// Drops the next effect without applying it, and does nothing when the queue is empty.
	/// </summary>
	public void dequeueAction()
	{
		if( effectQueue.Count > 0  )
		{
			effectQueue.Dequeue();
		}
	}

	//	Used when its necessary to have a pause in between applied effects
	public void processActionQueue(BattleCharacter caster, BattleCharacter target, bool finalHit)
	{
		BattleChar battleChar = target.gameObject.GetComponentInChildren<BattleChar>();
		bool detrimentalAndMayHaveHit = false;

		effectsThisHit.Clear();
		// The count is taken before dequeuing. A non-final hit takes effects up to and including
		// the first controller hit, so [damage, shield, damage] takes two, while finalHit drains
		// all.
		var count = effectQueue.Count;
		for( int i = 0 ; i < count; i++ )
		{
			effectsThisHit.Add( effectQueue.Dequeue() );

			detrimentalAndMayHaveHit = detrimentalAndMayHaveHit || effectsThisHit[ i ].isDetrimental || effectsThisHit[ i ].doesDamage;

			if( finalHit == false && effectsThisHit[ i ].countsAsActionControllerHit ) break;
		}

		// Evasion is rolled only for hostile batches with a detrimental or damaging effect. An
		// evaded batch stays dequeued and is never applied.
		if( caster.isHeroTeam != target.isHeroTeam && detrimentalAndMayHaveHit && target.character.RollForEvasion() ) // we do a roll for evasion even if this attack doesn't have any potential misses
		{
			m_WasEvaded = true;
			target.ShowMissTextTargetingThis( m_HitNumber );
			m_HitNumber++;
			return;
		}

		processActionGroup( effectsThisHit, caster, target );

		if( finalHit && target.character.isDead )
		{
			battleChar.SetAnimatorDead(true);
		}

		m_HitNumber++;
	}

	//	Freeze and chill effects are processed after all other effects of an action.
	public void processActionGroup(List<Effect> effects, BattleCharacter caster, BattleCharacter target)
	{
		//	First apply all the effects that aren't chill or freeze
		for( int i = 0; i < effects.Count; i++ )
		{
			// Freeze and Chill run in a second pass, after everything else, in their original
			// order.
			if( effects[ i ].type == EffectType.Freeze || effects[ i ].type == EffectType.Chill ) continue;

			processSingleAction( effects[ i ] );
		}
		//	Followed by (in order) all the freeze and chill effects
		for( int i = 0; i < effects.Count; i++ )
		{
			if( effects[ i ].type != EffectType.Freeze && effects[ i ].type != EffectType.Chill ) continue;

			processSingleAction( effects[ i ] );
		}

		// Releases queued text for this hit number on both characters.
		BattleTextManager.TriggerQueue( caster.GetBattleTextQueueID( m_HitNumber ) );
		BattleTextManager.TriggerQueue( target.GetBattleTextQueueID( m_HitNumber ) );
	}

	private void processSingleAction(Effect effect)
	{
		// Each effect rolls separately, and a failed roll skips only that effect.
		if (effect.RollForChance( m_HitNumber ) == false) return;

		
		effect.Apply( m_HitNumber );
    }
}
