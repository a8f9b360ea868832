/*
 * A damage-over-time effect with no AOE scaling and a duration factor of one over duration, where
 * duration counts as at least 1.
 */
using UnityEngine;

public class PoisonEffect : DamageOverTimeEffect
{
    protected override float effectPowerAOEMultiplier
    {
        get
        {
            return 1f;
        }
    }
    
    protected override float durationFactor
    {
      get
      {
            return (1f / Mathf.Max(1, duration));  
      }
    }
}
