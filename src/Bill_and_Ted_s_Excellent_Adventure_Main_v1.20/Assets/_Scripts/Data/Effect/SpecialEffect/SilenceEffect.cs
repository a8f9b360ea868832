/*
 * A marker effect type with no behaviour beyond the Effect base.
 */
using UnityEngine;

public class SilenceEffect : Effect
{
	
}
