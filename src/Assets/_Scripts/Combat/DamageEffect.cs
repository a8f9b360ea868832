/*
 * Deals its amount as base damage and counts as a controller hit only while visible.
 */
using UnityEngine;

public class DamageEffect : Effect
{
	public override bool doesDamage
	{
		get {
			return true;
		}
	}

	protected override float baseDamage
	{
		get
		{
			return amount;
		}
	}


    public override bool countsAsActionControllerHit
    {
        get { return isVisible; }
    }
}
