/*
 * Revives the target with its heal preview after showing revive text; baseHeal counts amount only
 * when the affected stat is hp.
 */
using UnityEngine;

public class ReviveEffect : Effect
{


	protected override float baseHeal
	{
		get
		{
			return statAffected == StatType.hp ? amount : 0.0f;
		}
	}

	public override void Apply( int hitNumber )
	{
		applyTo.SetValueUpdateRequired(); // Forces immediate update of damage preview
		var healValue = healPreview;
		applyTo.ShowReviveTextTargetingThis(hitNumber);
		applyTo.Revive( healValue );
    }
}
