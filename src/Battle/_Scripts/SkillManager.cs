using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// Very simple class that handles starting the skills.
public class SkillManager : MonoBehaviour
{
	//	===	VARIABLES	==========================================================	//

	public BattleCharacter m_TargetedCharacter;

	//	===	METHODS		==========================================================	//

	public IEnumerator startSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, BattleManager bm, bool overrideNullController = false)
	{
		DialogueManager.Get().ActionStarting();
		// set the cooldown until we start the action, so that the UI updates
		// Due to order of updates, if we don't do this, the UI will wait 1 frame to update
		skill.currentCooldown = skill.cooldown + 1;

		// Spawn the Caster Effect and all the Targeted Effects before starting the Effects
		skill.SpawnEffects( battleCharacter, target );

		// With overrideNullController set, a skill without a controller skips the action prefab
		// and applies every target's effects at once, each counted as a delivered hit.
		if( skill.controller == null && overrideNullController )
		{
			var targets = GetSkillTargets( skill, battleCharacter, target );
			// UseSkillOnAllTargets builds one processor per entry in targets, in the same order,
			// so processors[i] pairs with targets[i]. Repeated targets get separate processors.
			var processors = EffectProcessor.UseSkillOnAllTargets( skill, battleCharacter, targets );
			for ( int i = 0; i < targets.Count; i++ )
			{
				processors[ i ].processEverything( battleCharacter, targets[ i ], true );
			}
			yield break;
		}

		if( skill.controller == null )
		{
			Debug.LogError( "SkillManager.startSkill: Skill " + skill.id + " is trying to play, but its controller is null." );
			yield break;
		}

		// Cooldown and spawned effects are already set above, so an early exit below still leaves
		// the skill on cooldown.
		GameObject prefab = Singleton<ABM>.Instance.loadAsset<GameObject>(skill.controller);
		
		if( prefab == null )
		{
			Debug.LogError( "SkillManager.startSkill: Skill controller prefab " + skill.controller + " does not exist in assetbundles." );
			yield break;
		}

		//	Setup the actual action controller

		var actionControllerPrefab = prefab.GetComponent<ActionController>();

		//	Checks and error messages based on assumptions being made about actions with one target per projectile

		if( actionControllerPrefab.actionSetup.getHitTrigger != getHitTriggerType.getHit && skill.targetType != SkillTargetType.Allies )
		{
			if( skill.spawnedEffects.Exists( x => x.doesDamage ) ) Debug.LogError( "SkillManager.startSkill: Skill with ID \"" + skill.id + "\" deals damage but the action controller " + actionControllerPrefab.gameObject.name + " getHitTrigger is " + actionControllerPrefab.actionSetup.getHitTrigger + "." );
		}

		// Multi-target skills expect exactly one projectile per target. A mismatch only logs and
		// the action still runs.
		if( skill.numTargets > 1 && actionControllerPrefab.projectileSettings.Length != skill.numTargets ) Debug.LogError( "SkillManager.startSkill: Multi-Target skill with ID \"" + skill.id + "\" has " + skill.numTargets + " targets and " + actionControllerPrefab.projectileSettings.Length + " projectiles." );

		//	Prepare the prefab for instatiation into an instance of the action controller used for this action
		actionControllerPrefab.autoStart = false;


		var actionController = (ActionController)Instantiate( actionControllerPrefab );
		actionController.character = battleCharacter.gameObject;
		// numTargets 0 means every possible target, so only explicit target counts get per-target
		// actions.
		actionController.actionSetup.individualTargetActions = skill.numTargets > 0;


		//	To support multiple projectiles each having their own set of Effects we no longer assume each projectile is colliding with the prefab specified by the skill
		//	and instead check collisions only once and apply a unique receivingGameObject to each projectile if specified

		//	Default static spawned caster Effects (needed to handle CasterKills prior to other Effects processing)

		if ( skill.SpawnCasterEffect( battleCharacter, target ) != null )
		{
			actionController.casterProcessor = new EffectProcessor( new List< Effect > { skill.spawnedCasterEffect } );
		}

		//	Check the targetBattleCharacters we're going to receive the skill Effects first since an individual target
		//	can have multiple projectiles specified in the actionController projectileSettings (i.e. Magic Missile)
		//	Update casterProcessors list for each unique targetBattleCharacters for any duplicates so we know whether or not
		//	to start the action immediately or wait for each projectile to connect as specified in the projectileSettings
		//	EffectProcessors are chained in order of appearance to consume in the same order as collisions occur with the target(s)

		//	Determine each target GameObject unique processors
		var targetBattleCharacters = GetSkillTargets( skill, battleCharacter, target );
		// Targets are deduplicated by GameObject, with one processor per distinct character. For
		// targets [A, B, A], targetGameObjects is [A, B], processors[0] holds two effect sets,
		// projectiles 0 and 2 point at index 0, and projectile 1 points at index 1.
		var targetGameObjects = new List< GameObject >( targetBattleCharacters.Count );
		var preActionHealthAmounts = new List< float >( targetBattleCharacters.Count );
		actionController.processors = new List< EffectProcessor >( targetBattleCharacters.Count );

		for ( int i = 0; i < targetBattleCharacters.Count; i++ )
		{
			if ( targetGameObjects.Contains( targetBattleCharacters[ i ].gameObject ) )
			{
				continue;
			}

			var targetIndex = targetGameObjects.Count;

			preActionHealthAmounts.Add( targetBattleCharacters[ i ].character.hp );
			targetGameObjects.Add( targetBattleCharacters[ i ].gameObject );
			actionController.processors.Add( new EffectProcessor( new List< Effect >() ) );
			// Starting at i covers this entry and later repeats. Earlier repeats were already
			// skipped by the Contains check.
			for ( int j = i; j < targetBattleCharacters.Count; j++ )
			{	
				if ( targetBattleCharacters[ i ] == targetBattleCharacters[ j ] ) 
				{
					// The length check keeps target entries beyond projectileSettings from
					// indexing past the array.
					if ( actionController.actionSetup.individualTargetActions && j < actionController.projectileSettings.Length )
						actionController.projectileSettings[ j ].targetIndex = targetIndex;

					actionController.processors[ targetIndex ].AddEffects( skill.SpawnEffects( battleCharacter, targetBattleCharacters[ i ] ) );
				}
			}
		}

		actionController.targetChars = targetGameObjects;

		// The list is rebuilt in deduplicated order so targetBattleCharacters[i] lines up with
		// processors[i] and preActionHealthAmounts[i].
		targetBattleCharacters.Clear();
		for ( int i = 0; i < targetGameObjects.Count; i++ )
		{
			targetBattleCharacters.Add( targetGameObjects[ i ].GetComponent< BattleCharacter >() );
		}

		if ( skill.doesDamage )
			actionController.acOverride = SpecialMoveStarter.GetFriendshipCombo( battleCharacter, target, actionController );


		// Processors run only after the controller destroys itself. The loop polls every frame
		// until Unity's null check reports it gone.
		StartCoroutine( actionController.startAction() );
		while( actionController != null ) yield return null;
		
		if ( actionController.casterProcessor != null ) actionController.casterProcessor.processEverything( battleCharacter, target, true );
		
		for ( int i = 0; i < targetGameObjects.Count; i++ )
		{
			// An evaded target gets none of its remaining queued effects.
			if( actionController.processors[ i ].WasEvaded() ) continue;
			
			actionController.processors[ i ].processEverything( battleCharacter, targetBattleCharacters[ i ], actionControllerPrefab.actionSetup.getHitTrigger == getHitTriggerType.getHit );
		}
        
		if ( target.isHeroTeam != battleCharacter.isHeroTeam )
		{
			yield return target.Attacked( battleCharacter, skill );
		}

		if ( battleCharacter.isHeroTeam != target.isHeroTeam )
		{
			// Don't trigger wounded dialogue if we were already wounded
			for ( int i = 0; i < targetBattleCharacters.Count; i++ )
			{
				// Wounded dialogue fires only when this action moves the hp ratio from above
				// WOUNDED_AMOUNT to at or below it. With a threshold of 0.5 and maxHP 100, going
				// from 60 to 40 triggers it, but going from 45 to 30 does not.
				if ( targetBattleCharacters[ i ].character.isDead == false && preActionHealthAmounts[i] / targetBattleCharacters[i].character.maxHP > BattleCharacter.WOUNDED_AMOUNT && targetBattleCharacters[ i ].character.hp / targetBattleCharacters[ i ].character.maxHP <= BattleCharacter.WOUNDED_AMOUNT )
				{
					DialogueManager.Get().CharacterWounded( targetBattleCharacters[ i ] );
				}
			}
			DialogueManager.Get().OffensiveActionFinished( battleCharacter, target ); // Hostile action finished
		}
		else
		{
			DialogueManager.Get().DefensiveActionFinished( battleCharacter, target );//Helpful action finished
		}

		m_TargetedCharacter = null;
	}

	public static void SetupActionController( ActionController actionController, Skill skill, BattleCharacter caster, List<BattleCharacter> targets )
	{
		
	}

	/// <summary>
	/// numTargets 0 returns every possible target, and 1 returns the picked target or an empty list
	/// if it isn't valid. Larger counts put the valid picked target first and fill the rest
	/// randomly, with repeats allowed. For 3 targets the result is [picked, random, random].
	/// </summary>
	public static List< BattleCharacter > GetSkillTargets( Skill skill, BattleCharacter source, BattleCharacter target )
	{
		var possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList( SkillTargetManager.GetAllPossibleTargets( source, skill ) );

		//	0 = All with our without taunt and with our without invis
		//	1 = one

		if ( skill.numTargets == 0 ) return possibleTargets;

		if ( skill.numTargets == 1 )
		{
			return possibleTargets.Contains( target ) ? new List< BattleCharacter > { target } : new List< BattleCharacter >();
		}

		var targets = new List< BattleCharacter >();
		var numTargets = skill.numTargets;
		if ( possibleTargets.Contains( target ) )
		{
			targets.Add( target ); //first entry is always the target the player picked
			numTargets -= 1;
		}
		
		for ( int i = 0; i < numTargets; i++ )
		{
			// The int overload of Random.Range excludes the upper bound, so any index can be
			// drawn, with replacement.
			targets.Add( possibleTargets[ Random.Range( 0, possibleTargets.Count ) ] );
		}

		return targets;
	}

	public static SkillManager createSkillManager()
	{
		GameObject g = new GameObject("Skill Manager");
		return g.AddComponent<SkillManager>();
	}
}
