/*EffectData json example

		{
			"id" : "EFFECT_DATA_ID",
			"type" : 0,
			"statAffected" : 1,
			"statAffectedTarget" : 0,
			"statSource" : 1,
			"statSourceTarget" : 1,
			"statSourceFraction" : 0.5,
			"duration" : 0,
			"sequenceID" : "EFFECT_DATA_ID",
			"chance" : 1,
			"sequenceFraction" : 1,
			"chanceToResist" : 0,
			"effectID" : "effect_db_id"
		},
 */

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Static effect definition loaded from JSON, as in the example above. JsonIgnore properties are
/// derived from the fields: canCrit holds only for hp damage with duration 0, and
/// sequenceStaticEffect is always null for ChargeUp effects.
/// </summary>
[System.Serializable]
public class GSEffect : GSStaticData<GSEffect> 
{
	/// <summary>
	/// It's hp/mp damage or healing!
	/// </summary>
	[JsonIgnore]
	public virtual bool doesDamage { get { return statAffected == StatType.hp && type == EffectType.Damage; } }

	/// <summary>
	/// It's immediate damage which can possibly be critted.
	/// </summary>
	[JsonIgnore]
	public bool canCrit { get { return doesDamage && duration == 0; } }

	/// <summary>
	/// It's hp/mp healing!
	/// </summary>
	[JsonIgnore]
	public virtual bool isHeal { get { return statAffected == StatType.hp && type == EffectType.Heal; } }

	/// <summary>
	/// It's hp/mp healing which will be hitting immediately with the effect, not another heal(HoT) over the next few turns.
	/// </summary>
	[JsonIgnore]
	public virtual bool isImmediateHeal { get { return isHeal && duration == 0; } }

	/// <summary>
	/// Correlates to whether or not the effect is attached to a buff or debuff by description lookup
	/// </summary>
	[JsonIgnore]
	public bool isBuffOrDebuff { get { return isBeneficial || isDetrimental; } }

	/// <summary>
	/// Whether or not the effect is on a buff
	/// </summary>
	[JsonIgnore]
	public bool isBeneficial { get { return effectType != null && effectType.isBeneficial; } }

	/// <summary>
	/// Whether or not the effect is on a debuff
	/// </summary>
	[JsonIgnore]
	public bool isDetrimental { get { return effectType != null && effectType.isDetrimental; } }

	/// <summary>
	/// Whether or not the effect can be removed with a 'Purge' effect
	/// </summary>
	[JsonIgnore]
	public bool isCleansable { get { return effectType != null && effectType.isCleansable; } }

	/// <summary>
	/// Whether or not the effect can be stolen with a 'Steal' effect
	/// </summary>
	[JsonIgnore]
	public bool isStealable { get { return effectType != null && effectType.isStealable; } }
	
	/// <summary>
	/// Whether or not the effect shows up on the UI
	/// </summary>
	public bool isVisible = true;

	/// <summary>
	/// Does this effect bypass normal checks for increasing or decreasing damage?
	/// </summary>
	public bool overrideFactors;

	/// <summary>
	/// Does this effect render units inactive (killed them)
	/// </summary>
	[JsonIgnore]
	public virtual bool rendersInactive { get { return false; } }

	/// <summary>
	/// Does this effect keep own hp changes from being applied
	/// </summary>
	[JsonIgnore]
	public virtual bool preventsHealing { get { return false; } }

	/// <summary>
	/// Does the effect have -1 as it's duration
	/// </summary>
	[JsonIgnore]
	public virtual bool isPermanent { get { return duration < 0; } }

	/// <summary>
	///	Does this effect persist the value it creates for the next times the effect is processed
	/// </summary>
	[JsonIgnore]
	public virtual bool storesAmount { get { return false; } }

	/// <summary>
	/// The effect to run with this effect - ID Reference
	/// </summary>
	[JsonIgnore]
	public virtual GSEffect sequenceStaticEffect { get { return type != EffectType.ChargeUp && sequenceID != null ? ByID(sequenceID) : null; } }

	/// <summary>
	/// The target whose stat gets modified.
	/// </summary>
	public EffectTargetType statAffectedTarget = EffectTargetType.Target;

	/// <summary>
	/// The target whose stat gets copied to the stat being modified.
	/// </summary>
	public EffectTargetType statSourceTarget = EffectTargetType.Caster;

	/// <summary>
	/// The stat gets multiplied by the stat source fraction
	/// </summary>
	public float statSourceFraction = 1f;

	/// <summary>
	/// The chance of the effect being applied. It can still be removed.
	/// </summary>
	public float chance = 1f;

	/// <summary>
	/// The fraction of the value when advancing a sequence (EX: Explode, then do 100% to 80% or 70% or 50% or 40%, and etc)
	/// </summary>
	public float sequenceFraction = 1f;

	/// <summary>
	/// 0-1 (0%-100% chance to resist or not)
	/// </summary>
	public float chanceToResist = 1f;
	
	public string effectID;

	public StatType statAffected;
	public StatType statSource;
	/// <summary>
	/// Zero means the effect is immediate (see canCrit and isImmediateHeal). Any negative value
	/// counts as permanent, not only -1.
	/// </summary>
	public int duration;
	public EffectType type;
	/// <summary>
	/// Ignored for ChargeUp effects, since sequenceStaticEffect resolves it only for other types.
	/// </summary>
	public string sequenceID;

	/// <summary>
	/// The amount of stacks required to complete the effect's sequence
	/// </summary>
	public int stacksRequired;

	/// <summary>
	/// The type of effect that can counter or modify this effect
	/// </summary>
	public EffectType resistanceType;

	/// <summary>
	/// Property to use when counting this effect where the effectType is Counter. Causes the counter to count applications of effects with the same property to prevent a sequence from looping.
	/// </summary>
	public string property;

	/// <summary>
	/// Reference to the specific type of effect this effect uses.
	/// </summary>
	[JsonIgnore]
	protected GSEffectType _effectType;

	/// <summary>
	/// GSEffectType this effect uses
	/// </summary>
	[JsonIgnore]
	public GSEffectType effectType
	{
		get
		{
			// A null lookup result is not cached, so the lookup repeats on every access until a
			// type is found.
			if (_effectType == null)
				_effectType = LookupEffectType();
			return _effectType;
		}
	}

	/// <summary>
	/// When calculating a static sequence, store it here so we can't add to it.
	/// </summary>
	[JsonIgnore]
	private List<GSEffect> _staticSequence;
	[JsonIgnore]
	public List<GSEffect> staticSequence
	{
		get
		{
			if (_staticSequence == null)
			{
				// The chain always starts with this effect and stays cached until ClearCache runs.
				_staticSequence = new List<GSEffect>() { this };

				GSEffect cur = sequenceStaticEffect;

				while (cur != null)
				{
					// Matching is by id, so a chain A -> B -> A is cut to [A, B] with an error
					// logged instead of looping forever.
					if (_staticSequence.Any(x => x.id == cur.id))
					{
						Debug.LogError("infinite sequence loop detected.  while determining " + this.id + "'s sequence, found that " + cur.id + " is already part of the sequence.");
						break;
					}

					_staticSequence.Add(cur);
					// This uses the virtual sequenceStaticEffect, so a subclass that overrides it
					// changes how the chain is walked.
					cur = cur.sequenceStaticEffect;
				}
			}

			return _staticSequence;
		}
	}

	protected virtual GSEffectType LookupEffectType()
	{
		// Takes the first effect type registered for this effect's type. Subclasses override this
		// to pick a different one.
		return GSEffectType.FirstByType(type);
	}

	/// <summary>
	/// Handles clearing the cached properties
	/// </summary>
	public override void ClearCache()
	{
		// Both caches are reset together so that effectType and staticSequence are rebuilt from
		// the current data.
		base.ClearCache();
		_effectType = null;
		_staticSequence = null;
	}

	/// <summary>
	/// Determines if the effect type counts as a "hit" to remove Damage Control
	/// </summary>
	[JsonIgnore]
	public virtual bool countsAsActionControllerHit { get { return false; } }
}
