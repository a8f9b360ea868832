/*
 * Stores its amount, counts as an action controller hit while visible, and gives a shield preview
 * of 1 unless a subclass overrides it.
 */
using UnityEngine;

public class WyldShieldEffect : Effect
{
	//	===	PROPERTIES	==========================================================
	//

	public override bool storesAmount { get { return true; } }

	public override bool countsAsActionControllerHit { get { return isVisible; } }

	public virtual float shieldPreview
	{
		get
		{
			return 1.0f;
		}
	}
}
