/*
 * Heals by its amount and counts as a controller hit only while visible.
 */
using UnityEngine;

public class HealEffect : Effect
{
	public override bool isHeal
	{
		get {
			return true;
		}
	}

	protected override float baseHeal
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
