/*
 * A shield that stores its amount and counts as an action controller hit only while visible.
 */
using UnityEngine;

public class ShieldEffect : Effect
{
	//	===	PROPERTIES	==========================================================
	//

	public override bool storesAmount { get { return true; } }

	public override bool countsAsActionControllerHit { get { return isVisible; } }
}
