/*
 * Deals amount as base damage only when the affected stat is hp.
 */
using UnityEngine;

public class SnipeEffect : Effect
{
	//	===	PROPERTIES	==========================================================
	//

	protected override float baseDamage { get { return statAffected == StatType.hp ? amount : 0.0f; } }
}
