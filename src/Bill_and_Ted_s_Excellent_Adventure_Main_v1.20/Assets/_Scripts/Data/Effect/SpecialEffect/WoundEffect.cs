/*
 * An effect that always reports that it prevents healing.
 */
using UnityEngine;

public class WoundEffect : Effect
{

	
	public override bool preventsHealing
	{
		get {
			return true;
		}
	}

}
