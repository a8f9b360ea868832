using UnityEngine;
using System;
using System.Collections.Generic;

public class TriggerOnStackCountEffect : Effect
{

	protected override void ApplyBuffOrDebuff( int hitNumber )
	{
		base.ApplyBuffOrDebuff( hitNumber );

		// stacks should be the same set
		List<Effect> stacked = applyTo.character.GetEffectsOfType( type );

		StackAdded( stacked.Count );

		// if we've hit the required stack count, trigger
		if( stacked.Count == stacksRequired )
		{
			Trigger( hitNumber );

			// cleanup all stacks
			foreach( var cur in stacked )
			{
				applyTo.character.RemoveEffect( cur );
			}
		}
	}

	/// <summary>
	/// Hooks for subclasses, and both do nothing by default.
	/// </summary>
	protected virtual void StackAdded( int stackCount ) {}
	protected virtual void Trigger( int hitNumber ) {}
}
