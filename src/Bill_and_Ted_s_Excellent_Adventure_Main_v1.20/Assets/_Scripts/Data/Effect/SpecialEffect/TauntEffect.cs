/*
 * On an opposing team's start of turn it plays its in-animation through the caster; it never adds
 * wait time.
 */
using UnityEngine;

public class TauntEffect : Effect
{


	public override float WaitForStartOfTurnAction( BattleCharacter activeCharacter, bool firstStack = false )
	{
		if( activeCharacter.isHeroTeam == applyTo.isHeroTeam )
		{
			return 0f;
		}
		else
		{
			caster.StartCoroutine( PlayInAnimation() );
			return 0f;
		}
	}
}
