/*
 * A marker effect type with no behaviour of its own beyond Effect.
 */
using UnityEngine;

public class TrueStrikeEffect : Effect
{

	
}
