/*
 * Adds nothing to Effect, so all its behavior comes from the base class.
 */
using Core;

public class BerserkEffect : Effect
{
}
