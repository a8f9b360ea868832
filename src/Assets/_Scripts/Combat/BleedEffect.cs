/*
 * Adds nothing to DamageOverTimeEffect, so it ticks exactly like that base.
 */
using UnityEngine;

public class BleedEffect : DamageOverTimeEffect
{}
