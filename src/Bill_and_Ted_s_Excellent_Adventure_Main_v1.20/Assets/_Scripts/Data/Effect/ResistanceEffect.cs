/*
 * Builds the tooltip text for a resistance effect: a chance within epsilon of 1 reads as an
 * immunity, otherwise the percentage and the resisted type's name fill the template.
 */
using UnityEngine;
using Core;

public class ResistanceEffect : Effect
{
	//	===	PROPERTIES	==========================================================
	//

	public override string tooltipDescription
	{
		get
		{
			// For example, 0.25 fills {0} with "25".
			if( chanceToResist >= 1.0f - Util.LOW_PRECISION_EPSILON )
			{
				if( resistanceType == EffectType.Debuff ) return "Immune to STAT Debuffs!";
				else return "Immune to " + GSEffectType.FirstByType( resistanceType ).displayName;
			}
			else return base.tooltipDescription.Replace( "{0}", Mathf.Abs( chanceToResist * 100.0f ).ToString( "0.#" ) ).Replace( "{1}", GSEffectType.FirstByType( resistanceType ).displayName );
		}
	}
}
