/*
 * Locks one randomly chosen active skill on the affected character and shows that skill's icon in
 * the applied text; LocksSkill then matches skills by id against lockedSkillID. A character with
 * only one active skill gets an immunity message instead.
 */
using UnityEngine;
using System;
using Core;

public class SkillLockoutEffect : Effect
{
	//	===	VARIABLES	==============================================================
	//
	public string lockedSkillID;
	public string lockedSkillIcon;

	//	===	METHODS	==================================================================
	//

	public override bool LocksSkill( Skill skill )
	{
		return lockedSkillID == skill.id;
	}

	public override void Apply( int hitNumber )
	{
		if(target.activeSkills.Count > 1)
		{
			// Integer Random.Range excludes its upper bound and starts at 1 here, so index 0 is
			// never picked; with 3 skills the pick is index 1 or 2.
			int randomActiveSkill = UnityEngine.Random.Range(1, target.activeSkills.Count);
			lockedSkillID = applyTo.activeSkills[randomActiveSkill].id;
			lockedSkillIcon = applyTo.activeSkills[randomActiveSkill].img;
			base.Apply( hitNumber );
		}
		else if( hitNumber < 0 )
		{
			// A negative hitNumber shows the text at once; otherwise it is queued for that hit.
			BattleTextManager.StartWorldText( applyTo.battleChar.GetFixedMidPoint(), "status", effectType.displayName + " Immune", applyTo.GetBattleTextQueueID( hitNumber ), hitNumber, null );
		}
		else
		{
			BattleTextManager.QueueWorldText( applyTo.battleChar.GetFixedMidPoint(), "status", effectType.displayName + " Immune", applyTo.GetBattleTextQueueID( hitNumber ), hitNumber, null );
		}
	}
	
	protected override void PlayTextWhenApplied(string text, int hitNumber = -1)
	{
		if( text == null ) text = effectType.displayName;
		if( hitNumber < 0 )
		{
			BattleTextManager.StartWorldText( applyTo.battleChar.GetFixedMidPoint(), "status", text, applyTo.GetBattleTextQueueID( hitNumber ), hitNumber, lockedSkillIcon );
		}
		else
		{
			BattleTextManager.QueueWorldText( applyTo.battleChar.GetFixedMidPoint(), "status", text, applyTo.GetBattleTextQueueID( hitNumber ), hitNumber, lockedSkillIcon );
		}
    }
}
