using UnityEngine;
using System.Collections.Generic;
using DB;

/// <summary>
/// Starts the special moves that join a character's action. A friendship combo: when a hero attacks an
/// enemy, each living ally with a friendship skill rolls the combo chance of its friendship level with the
/// attacker (FriendshipDB); the first that succeeds joins the attack with its friendship skill.
/// </summary>
public static class SpecialMoveStarter
{
	/// <summary>
	/// The friendship combo that joins the caster's action on the target, or null when no ally joins.
	/// </summary>
	public static ACOverride GetFriendshipCombo( BattleCharacter caster, BattleCharacter target, ActionController actionController )
	{
		if( caster == null || target == null || actionController == null || BlitzHelper.currentUser == null )
		{
			return null;
		}

		// friendships are the player's: only heroes attacking an enemy
		if( !caster.isHeroTeam || target.isHeroTeam || actionController.targetChars.Count == 0 )
		{
			return null;
		}

		BattleCharacter comboTarget = actionController.targetChars[ 0 ].GetComponent< BattleCharacter >();
		List< BattleCharacter > allies = caster.GetAllies();
		if( comboTarget == null || allies == null )
		{
			return null;
		}

		// roll the allies in a random order
		allies = new List< BattleCharacter >( allies );
		for( int i = allies.Count - 1; i > 0; i-- )
		{
			int j = Random.Range( 0, i + 1 );
			BattleCharacter swap = allies[ i ];
			allies[ i ] = allies[ j ];
			allies[ j ] = swap;
		}

		foreach( BattleCharacter ally in allies )
		{
			if( ally == null || ally == caster || ally.character == null || ally.character.isDead || ally.character.IsRenderedInactive() )
			{
				continue;
			}

			Skill friendshipSkill = ally.character.friendshipSkill;
			if( friendshipSkill == null || string.IsNullOrEmpty( friendshipSkill.controller ) )
			{
				continue;
			}

			int friendshipLevel = BlitzHelper.currentUser.GetFriendshipLevel( caster.character.classID, ally.character.classID );
			if( Random.value >= FriendshipDB.GetComboChance( friendshipLevel ) )
			{
				continue;
			}

			GameObject prefab = Singleton< ABM >.Instance.loadAsset< GameObject >( friendshipSkill.controller );
			ActionController comboAction = prefab != null ? prefab.GetComponent< ActionController >() : null;
			if( comboAction == null )
			{
				Debug.LogWarning( "SpecialMoveStarter.GetFriendshipCombo: Friendship skill controller " + friendshipSkill.controller + " is not loaded." );
				continue;
			}

			GameObject comboObject = new GameObject( "FriendshipCombo_" + ally.name );
			AdditionalAttackOverride combo = comboObject.AddComponent< AdditionalAttackOverride >();
			combo.actionPrefab = comboAction;
			combo.addons = new AdditionalAttackOverride.ActionSingleAddon[ 0 ];
			combo.character = ally.gameObject;
			combo.setAC( actionController );

			combo.processor = new EffectProcessor( friendshipSkill.SpawnEffects( ally, comboTarget ) );
			if( friendshipSkill.SpawnCasterEffect( ally, comboTarget ) != null )
			{
				combo.casterProcessor = new EffectProcessor( new List< Effect > { friendshipSkill.spawnedCasterEffect } );
			}

			return combo;
		}

		return null;
	}
}
