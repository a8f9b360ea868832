/*
 * A stun that always reports its holder as rendered inactive.
 */
using UnityEngine;

public class StunEffect : Effect
{

    public override bool rendersInactive
	{
		get
		{
			return true;
		}
	}
}
