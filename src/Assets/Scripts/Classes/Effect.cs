/*
 * Turns a static effect definition into a live effect that a skill applies from a caster to a
 * target in battle, then computes, applies and animates it. FromStaticEffect builds the instance
 * by reflection and copies the definition's fields. A follow-up effect is chained through
 * sequenceEffect, and each link passes its result on through previousAmount. effectPower reads a
 * stat from the caster or the target and scales it by many factors from the properties table.
 * amountForPower turns that power into the amount for the affected stat, and Apply sends the
 * effect down the damage, buff/debuff or heal path. Visuals load asynchronously, and the shared
 * cleanedUp flag stops late callbacks from attaching anything to an effect that has already been
 * cleaned up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;

/// <summary>
/// Extends GSEffect, whose definition fields (id, type, statSource, chance and the rest) are copied
/// in by FromStaticEffect, and adds per-battle state: who cast it, who it lands on, turns left,
/// stored amounts and spawned FX objects. Subclasses are found by the name pattern
/// "&lt;type&gt;Effect".
/// </summary>
public class Effect : GSEffect {
  protected static readonly string ANIMATION_IN_NAME = "In";
  protected static readonly string ANIMATION_OUT_NAME = "Out";
  /// <summary>
  /// PlaySpineAnimation and PlayParticleSystem scale their returned wait by this, so callers resume
  /// before the visual fully ends. A 1.5 s animation gives 1.5 × 0.667 = 1.0005 s.
  /// </summary>
  protected static readonly float FX_WAIT_TIME_MULTIPLIER = 0.667f;
  protected static readonly float DOT_TICK_SPACING = 0.25f;

  public GameObject effectFXGameObject;
  public GameObject effect2dFXGameObject;

  /// <summary>
  /// Stays -1 until ApplyMaterial stores the id returned by StatusEffects.ApplyEffect. CleanUp
  /// hands the id back to StatusEffects.EndEffect.
  /// </summary>
  public int effectFXMaterialID = -1;

  public BattleCharacter caster;
  public BattleCharacter target;
  public Skill sourceSkill;
  /// <summary>
  /// Starts equal to duration. ShouldBeRemoved reports true once it reaches 0 or below, unless the
  /// effect is permanent.
  /// </summary>
  public int durationRemaining;
  /// <summary>
  /// Multiplies power in effectPower, but only when overrideFactors is false. RollForChance also
  /// compares it with a minimum before it shows a "failed" callout.
  /// </summary>
  public float effectFraction = 1f;
  /// <summary>
  /// Input for a StatType.result source. sequenceEffect seeds it with the previous link's
  /// effectPower. ApplyDamage and ApplyHealEffect then overwrite it with the dealt amount divided
  /// by that path's weight.
  /// </summary>
  public float previousAmount;
  /// <summary>
  /// Amount stored by effects with storesAmount. It is positive for Buff and Shield and negated for
  /// other types. For shields it is reduced in place as damage is absorbed.
  /// </summary>
  public float setAmount;

  /// <summary>
  /// Set at the start of CleanUp. Async prefab and material callbacks check it so that nothing is
  /// attached after the effect has ended.
  /// </summary>
  protected bool cleanedUp;
  /// <summary>
  /// Cached chain built by the sequence getter, reset by ClearCache.
  /// </summary>
  protected List<Effect> _sequence;
  protected Effect _sequenceEffect;

  /// <summary>
  /// Human-readable trace of every calculation step. Steps append a line to it, and amount and the
  /// base baseDamage reset it to empty.
  /// </summary>
  public string breakdown;

  public static Effect FromStaticEffect(
    GSEffect staticEffect,
    Skill sourceSkill,
    BattleCharacter caster,
    BattleCharacter target,
    float effectFraction = 1f
  ) {
    // caster must be non-null even on this path, because both log calls read caster.gameObject.
    if (staticEffect == null) {
      if (sourceSkill == null) {
        Debug.LogError($"GSEffect.FromStaticEffect: Null skill on character with id {caster.character.id}.", caster.gameObject);
      } else {
        Debug.LogError($"GSEffect.FromStaticEffect: Null effect on skill with ID {sourceSkill.id}.", caster.gameObject);
      }
      return null;
    }
    // Type.GetType with an unqualified name looks in the calling assembly and mscorlib. A type
    // "Shield" resolves to ShieldEffect if that class exists there; otherwise the plain Effect
    // base is used.
    System.Type type = System.Type.GetType($"{staticEffect.type}Effect") ?? typeof(Effect);
    // The resolved type needs a public parameterless constructor. GetConstructor returns null when
    // there is none, and the Invoke call then throws.
    Effect newInstance = (Effect)type.GetConstructor(System.Type.EmptyTypes).Invoke(new object[]{});
    newInstance.id = staticEffect.id;
    newInstance.type = staticEffect.type;
    newInstance.statAffectedTarget = staticEffect.statAffectedTarget;
    newInstance.statAffected = staticEffect.statAffected;
    newInstance.statSourceTarget = staticEffect.statSourceTarget;
    newInstance.statSource = staticEffect.statSource;
    newInstance.statSourceFraction = staticEffect.statSourceFraction;
    newInstance.chance = staticEffect.chance;
    newInstance.duration = staticEffect.duration;
    newInstance.sequenceID = staticEffect.sequenceID;
    newInstance.effectID = staticEffect.effectID;
    newInstance.sequenceFraction = staticEffect.sequenceFraction;
    newInstance.stacksRequired = staticEffect.stacksRequired;
    newInstance.resistanceType = staticEffect.resistanceType;
    newInstance.chanceToResist = staticEffect.chanceToResist;
    newInstance.isVisible = staticEffect.isVisible;
    newInstance.property = staticEffect.property;
    newInstance.overrideFactors = staticEffect.overrideFactors;
    newInstance.sourceSkill = sourceSkill;
    newInstance.caster = caster;
    newInstance.target = target;
    // A fresh instance starts with its whole duration left.
    newInstance.durationRemaining = newInstance.duration;
    newInstance.effectFraction = effectFraction;

    // Runs after every field is set, so subclass checks can read the definition and the battle
    // context.
    newInstance.SanityCheck();

    return newInstance;
  }

  /// <summary>
  /// MemberwiseClone is a shallow copy, so caster, target, sourceSkill and the FX object references
  /// are shared with the original. ClearCache drops the copied sequence caches, whose list starts
  /// with the original instance, so the copy builds its own chain.
  /// </summary>
  public static Effect FromEffect(Effect effect) {
    Effect newInstance = (Effect)effect.MemberwiseClone();
    newInstance.ClearCache();
    return newInstance;
  }

  public virtual bool SanityCheck() {
    return true;
  }

  /// <summary>
  /// Visuals and status sounds play only for visible effects.
  /// </summary>
  public virtual bool DoFX {
    get {
      return isVisible;
    }
  }

  /// <summary>
  /// Hides the popup text when a passive skill's effect lands on its own caster. sourceSkill must
  /// be non-null here.
  /// </summary>
  public virtual bool DoText {
    get {
      return isVisible &&
        (!sourceSkill.isPassive || applyTo != caster);
    }
  }

  /// <summary>
  /// Builds the chain starting with this effect and follows sequenceEffect links until one is null.
  /// Links are compared by id because each link is a new instance. A cycle such as A→B→A logs an
  /// error and stops, giving [A, B]. The list is cached until ClearCache.
  /// </summary>
  public virtual List<Effect> sequence {
    get {
      if (_sequence == null) {
        _sequence = new List<Effect>() { this };
        Effect cur = sequenceEffect;
        while (cur != null) {
          if (_sequence.Any(x => x.id == cur.id)) {
            Debug.LogError($"infinite sequence loop detected.  while determining {id}'s sequence, found that {cur.id} is already part of the sequence.");
            break;
          }
          _sequence.Add(cur);
          cur = cur.sequenceEffect;
        }
      }
      return _sequence;
    }
  }

  /// <summary>
  /// Creates the next link lazily from sequenceStaticEffect, using the same skill, caster and
  /// target and the default effectFraction of 1. It seeds previousAmount with this link's power so
  /// that a result-sourced follow-up has a value before any hit lands.
  /// </summary>
  public virtual Effect sequenceEffect {
    get {
      if (_sequenceEffect == null && sequenceStaticEffect != null) {
        _sequenceEffect = FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target);
        // Reading effectPower appends its trace to this effect's breakdown as a side effect.
        _sequenceEffect.previousAmount = effectPower;
      }
      return _sequenceEffect;
    }
  }

  public virtual float shieldPreview {
    get {
      return 0f;
    }
  }

  /// <summary>
  /// Subclasses override this to supply raw damage. The base returns 0 and clears breakdown, so a
  /// damage preview that starts here begins with a fresh trace.
  /// </summary>
  protected virtual float baseDamage {
    get {
      breakdown = string.Empty;
      return 0f;
    }
  }

  /// <summary>
  /// Sums every link in the chain. Each link uses its own previousAmount, which before any hit is
  /// the seeded power from sequenceEffect.
  /// </summary>
  public float damagePreview {
    get {
      return sequence.Sum(x => x.damagePreviewWithoutSequence);
    }
  }

  /// <summary>
  /// Takes baseDamage through the guaranteed-crit, defense, race, Counter and Freeze multipliers in
  /// that order. Example: 100 base, Defense 0.2 → 80, race modifier 1.25 → 100, one Counter at 0.5
  /// → 50, Freeze → 25.
  /// </summary>
  public float damagePreviewWithoutSequence {
    get {
      float damage = baseDamage;

      // check for mark/true strike
      if (IntroTutorialManager.tutorialTrueStrike) {
        damage *= caster.character.critDamage; //mark tutorial hack
        breakdown += $"guaranteed crit from tutorialTrueStrike: {damage}\n";
      } else if ((canCrit && applyTo.character.HasEffect(EffectType.Mark)) ||
          caster.character.HasEffect(EffectType.TrueStrike)) {
        damage *= caster.character.critDamage; //guaranteed crit
        breakdown += $"guaranteed crit from Mark or TrueStrike: {damage}\n";
      }

      // overrideFactors keeps any guaranteed-crit multiplier but skips defense, race, Counter and
      // Freeze.
      if (overrideFactors) {
        breakdown += $"factors overridden\n";
        return damage;
      }

      // take into account target's Defense (reduces damage done)
      var defense = 1 - applyTo.character.Defense;
      damage *= defense;
      breakdown += $"target's defense applied: {damage}\n";

      // take into account target's Race Bonus (makes target take more/less damage from race)
      var raceBonus = caster.character.GetDamageModifier(applyTo.character);
      damage *= raceBonus;
      breakdown += $"target's affinity bonus/detriment: {damage}\n";

      // Counter
      foreach (Effect effect in applyTo.character.GetEffectsOfType(EffectType.Counter)) {
        CounterEffect counterEffect = (CounterEffect)effect;
        // multiply by damage reduction
        damage *= counterEffect.damageReduction;
        breakdown += $"Counter's damage reduction: {damage}\n";
      }

      // Freeze
      if (applyTo.character.GetEffectsOfType(EffectType.Freeze).Count > 0) {
        damage *= 0.5f;
        breakdown += $"Freeze damage immunity: {damage}\n";
      }

      return damage;
    }
  }

  protected virtual float baseHeal {
    get {
      return 0f;
    }
  }

  /// <summary>
  /// Sum of heal previews across the whole chain.
  /// </summary>
  public float healPreview {
    get {
      return sequence.Sum(x => x.healPreviewWithoutSequence);
    }
  }

  public float healPreviewWithoutSequence {
    get {
      // Any effect on the target with preventsHealing makes the preview 0. ApplyHealEffect checks
      // again before it applies anything.
      if (applyTo.character.HasEffectWhere(effect => effect.preventsHealing)) {
        return 0f;
      }
      return baseHeal;
    }
  }

  /// <summary>
  /// Only AOE skills are scaled. A numTargets of 0 means every foe and uses the "aoe multiplier"
  /// key; for 3 targets the key read is "multi-random 3 multiplier".
  /// </summary>
  protected virtual float effectPowerAOEMultiplier {
    get {
      // penalty if skill is AOE : proportional to how many foes the skill can hit
      if (sourceSkill.isAOE) {
        if (sourceSkill.numTargets == 0) { // infinite target AOE
          return GSProperties.ByIdAsFloat("aoe multiplier");
        }
        return GSProperties.ByIdAsFloat($"multi-random {sourceSkill.numTargets} multiplier");
      }
      return 1f;
    }
  }

  /// <summary>
  /// Picks the stat source character, converts the chosen stat to power (most stats divided by
  /// their weight, power stats taken as they are), then applies statSourceFraction. Unless
  /// overrideFactors is set, it goes on to effect, sequence, cooldown, race, affinity, AOE, chance
  /// and skill-kind multipliers. Example: damage 200 / weight 2 = 100, × fraction 0.5 = 50, ×
  /// cooldown 1.2 = 60.
  /// </summary>
  public float effectPower {
    get {
      // who is the stat source?
      BattleCharacter statSourceCharacter = null;
      float power = 0f;
      switch (statSourceTarget) {
      // None and PreviousEffect both read their stats from the caster; PreviousEffect always
      // behaves as StatType.result, whatever statSource says.
      case EffectTargetType.None: {
          statSourceCharacter = caster;
          break;
        }
      case EffectTargetType.PreviousEffect: {
          if (statSource != StatType.result) {
            Debug.LogError($"Effect {id} trying to use something from PreviousEffect that isn't \"result\".  This is not supported.  result will be used.");
          }
          statSourceCharacter = caster;
          break;
        }
      case EffectTargetType.Caster: {
          statSourceCharacter = caster;
          break;
        }
      case EffectTargetType.Target: {
          statSourceCharacter = target;
          break;
        }
      // No source character is chosen here, so the stat switch below is skipped and power stays 0.
      default:
        Debug.LogError($"while looking at the effect {id}'s source, found an unimplemented EffectTargetType: {statSourceTarget}");
        break;
      }

      if (statSourceCharacter != null) {
        float maxHP;
        switch (statSource) {
        // Returns before any multiplier, so a none source gives 0 and leaves the trace short.
        case StatType.none: {
            return 0f;
          }
        case StatType.crit: {
            breakdown += $"buffed crit: {statSourceCharacter.character.Crit}\n";
            // Dividing by the stat's weight puts every stat on a common power scale.
            // amountForPower multiplies by the affected stat's weight, so a crit-to-crit effect
            // with no other factors returns the same crit value.
            power = statSourceCharacter.character.Crit / GSProperties.ByIdAsFloat("crit weight");
            breakdown += $"divided by crit weight: {power}\n";
            break;
          }
        case StatType.critDamage: {
            breakdown += $"buffed crit damage: {statSourceCharacter.character.CritDamage}\n";
            power = statSourceCharacter.character.CritDamage / GSProperties.ByIdAsFloat("crit damage weight");
            breakdown += $"divided by crit damage weight: {power}\n";
            break;
          }
        case StatType.damage: {
            breakdown += $"basic preview damage: {statSourceCharacter.character.damage}\n";
            power = statSourceCharacter.character.damage / GSProperties.ByIdAsFloat("damage weight");
            breakdown += $"divided by damage weight: {power}\n";
            break;
          }
        case StatType.defense: {
            breakdown += $"buffed defense: {statSourceCharacter.character.Defense}\n";
            power = statSourceCharacter.character.Defense / GSProperties.ByIdAsFloat("defense weight");
            breakdown += $"divided by defense weight: {power}\n";
            break;
          }
        case StatType.defenseUnbuffed: {
            breakdown += $"unbuffed defense: {statSourceCharacter.character.defense}\n";
            power = statSourceCharacter.character.defense / GSProperties.ByIdAsFloat("defense weight");
            breakdown += $"divided by defense weight: {power}\n";
            break;
          }
        case StatType.defensePower: {
            // Power-type stats are already on the power scale and need no weight.
            power = statSourceCharacter.character.defensePower;
            breakdown += $"buffed defensePower: {power}\n";
            break;
          }
        case StatType.defenseRating: {
            breakdown += $"buffed defenseRating: {statSourceCharacter.character.defenseRating}\n";
            power = statSourceCharacter.character.defenseRating / GSProperties.ByIdAsFloat("defense rating weight");
            breakdown += $"divided by defense rating weight: {power}\n";
            break;
          }
        case StatType.hp: {
            var hp = 0f;
            // Effect types marked useUnscaledBossHp read the descaled hp instead of the scaled
            // value.
            if (effectType != null && effectType.useUnscaledBossHp) {
              hp = statSourceCharacter.character.hpDescaled;
              breakdown += $"boss unscaled hp: {hp}\n";
            } else {
              hp = statSourceCharacter.character.hp;
              breakdown += $"hp: {hp}\n";
            }
            // The divisor depends on whether the effect heals, damages or does neither. For hp and
            // maxHp, amountForPower multiplies by the same weight, so these cancel out.
            if (isHeal) {
              power = hp / GSProperties.ByIdAsFloat("heal weight");
              breakdown += $"divided by heal weight: {power}\n";
            } else if (doesDamage) {
              power = hp / GSProperties.ByIdAsFloat("damage weight");
              breakdown += $"divided by damage weight: {power}\n";
            } else {
              power = hp / GSProperties.ByIdAsFloat("hp weight");
              breakdown += $"divided by hp weight: {power}\n";
            }
            break;
          }
        case StatType.level: {
            breakdown += $"level: {statSourceCharacter.character.level}\n";
            power = statSourceCharacter.character.level / GSProperties.ByIdAsFloat("level weight");
            breakdown += $"divided by level weight: {power}\n";
            break;
          }
        case StatType.maxHp: {
            maxHP = 0f;
            if (effectType != null && effectType.useUnscaledBossHp) {
              maxHP = statSourceCharacter.character.maxHPUnscaled;
              breakdown += $"{(applyTo.character.isBoss ? "boss unscaled " : string.Empty)}maxHP: {maxHP}\n";
            } else {
              maxHP = statSourceCharacter.character.maxHP;
              breakdown += $"{(applyTo.character.isBoss ? "boss scaled " : string.Empty)}maxHP: {maxHP}\n";
            }
            if (isHeal) {
              power = maxHP / GSProperties.ByIdAsFloat("heal weight");
              breakdown += $"divided by heal weight: {power}\n";
            } else if (doesDamage) {
              power = maxHP / GSProperties.ByIdAsFloat("damage weight");
              breakdown += $"divided by damage weight: {power}\n";
            } else {
              power = maxHP / GSProperties.ByIdAsFloat("hp weight");
              breakdown += $"divided by hp weight: {power}\n";
            }
            break;
          }
        case StatType.power: {
            power = statSourceCharacter.character.power;
            breakdown += $"buffed power: {power}\n";
            break;
          }
        case StatType.speed: {
            breakdown += $"buffed speed: {statSourceCharacter.character.speed}\n";
            power = statSourceCharacter.character.Speed / GSProperties.ByIdAsFloat("speed weight");
            breakdown += $"divided by speed weight: {power}\n";
            break;
          }
        case StatType.shield: {
            breakdown += $"shield: {power}\n";
            power = statSourceCharacter.character.shield / GSProperties.ByIdAsFloat("shield weight");
            breakdown += $"divided by shield weight: {power}\n";
            break;
          }
        case StatType.attackPower: {
            power = statSourceCharacter.character.attackPower;
            breakdown += $"buffed attackPower: {power}\n";
            break;
          }
        case StatType.attackPowerUnbuffed: {
            power = statSourceCharacter.character.attackPowerUnbuffed;
            breakdown += $"unbuffed attackPower: {power}\n";
            break;
          }
        case StatType.willPower: {
            power = statSourceCharacter.character.willPower;
            breakdown += $"buffed willPower: {power}\n";
            break;
          }
        case StatType.willPowerUnbuffed: {
            power = statSourceCharacter.character.willPowerUnbuffed;
            breakdown += $"unbuffed willPower: {power}\n";
            break;
          }
        case StatType.skillPower: {
            power = statSourceCharacter.character.skillPower;
            breakdown += $"buffed skillPower: {power}\n";
            break;
          }
        case StatType.skillPowerUnbuffed: {
            power = statSourceCharacter.character.skillPowerUnbuffed;
            breakdown += $"unbuffed skillPower: {power}\n";
            break;
          }
        case StatType.raceBonus: {
            // property names the race that the bonus is measured against; the affinity cases below
            // use it the same way.
            breakdown += $"total race bonus versus {property}: {statSourceCharacter.character.RaceBonusAgainstRace(property)}\n";
            power = statSourceCharacter.character.RaceBonusAgainstRace(property) / GSProperties.ByIdAsFloat("race bonus weight");
            breakdown += $"divided by race bonus weight: {power}\n";
            break;
          }
        case StatType.raceDefense: {
            breakdown += $"total race defense versus {property}: {statSourceCharacter.character.RaceDefenseAgainstRace(property)}\n";
            power = statSourceCharacter.character.RaceDefenseAgainstRace(property) / GSProperties.ByIdAsFloat("race defense weight");
            breakdown += $"divided by race defense weight: {power}\n";
            break;
          }
        case StatType.affinityBonus: {
            breakdown += $"total affinity bonus versus {property}: {statSourceCharacter.character.AffinityBonusAgainstAffinity(property)}\n";
            power = statSourceCharacter.character.AffinityBonusAgainstAffinity(property) / GSProperties.ByIdAsFloat("affinity bonus weight");
            breakdown += $"divided by affinity bonus weight: {power}\n";
            break;
          }
        case StatType.affinityDefense: {
            breakdown += $"total affinity defense versus {property}: {statSourceCharacter.character.AffinityDefenseAgainstAffinity(property)}\n";
            power = statSourceCharacter.character.AffinityDefenseAgainstAffinity(property) / GSProperties.ByIdAsFloat("affinity defense weight");
            breakdown += $"divided by affinity defense weight: {power}\n";
            break;
          }
        case StatType.result: {
            // Uses the value passed from the previous link in the chain: the seeded power, or the
            // dealt amount once a hit has landed.
            power = previousAmount;
            breakdown += $"previousAmount: {power}\n";
            break;
          }
        case StatType.flatValue: {
            // A flat value of 1 makes the result equal to statSourceFraction times the later
            // multipliers. amountForPower passes it through without any weight.
            power = 1f;
            breakdown += $"flatValue: {power}\n";
            break;
          }
        default:
          Debug.LogError($"while determining effect {id}'s power, found an unimplemented statSource StatType: {statSource}");
          power = 0f;
          breakdown += $"unimplemented statSource: {power}\n";
          break;
        }
      }

      // Take into account source stat fraction
      power *= statSourceFraction;
      breakdown += $"stat source fraction: {power}\n";

      if (overrideFactors) {
        breakdown += $"factors overridden\n";
        return power;
      }

      // Take into account effect fraction (i.e. tooltip_what_is_effectivity"
      power *= effectFraction;
      breakdown += $"effect fraction: {power}\n";

      // Take into account sequence fraction (how much the previous hit affects the next one if it's a sequence)
      power *= sequenceFraction;
      breakdown += $"sequence fraction: {power}\n";

      // Take into account caster's skill cooldown
      if (sourceSkill != caster.character.attackSkill && !sourceSkill.isPassive) {
        // Basic attacks and passives are exempt. For other skills the key follows the cooldown,
        // e.g. "cooldown 3 multiplier". A missing key logs an error and leaves power unchanged.
        var key = $"cooldown {sourceSkill.cooldown} multiplier";
        if (GSStaticData<GSProperties>.data.ContainsKey(key)) {
          var weight = GSProperties.ByIdAsFloat(key);
          power *= weight;
          breakdown += $"cooldown multiplier: {power}\n";
        } else {
          Debug.LogError($"While determining effect {id}'s power, encountered a cooldown multiplier not listed in Properties: {sourceSkill.cooldown}");
        }
      } else {
        breakdown += $"cooldown multiplier doesn't apply: {power}\n";
      }

      // Take into account caster's race bonus (additive)
      power *= 1 + statSourceCharacter.RaceBonusAgainst(applyTo);
      breakdown += $"race bonus against {applyTo.character.race}: {power}\n";

      // take into account target's race defense from caster's race
      power *= Mathf.Max(0, 1 - applyTo.RaceDefenseAgainst(statSourceCharacter));
      breakdown += $"target's race defense against {statSourceCharacter.character.race}: {power}\n";

      // Take into account caster's affinity bonus (additive)
      power *= 1 + statSourceCharacter.AffinityBonusAgainst(applyTo);
      breakdown += $"affinity bonus against {applyTo.character.affinity}: {power}\n";

      // take into account target's affinity defense from caster's affinity
      power *= Mathf.Max(0, 1 - applyTo.AffinityDefenseAgainst(statSourceCharacter));
      breakdown += $"target's affinity defense against {statSourceCharacter.character.affinity}: {power}\n";

      // AOE multiplier
      power *= effectPowerAOEMultiplier;
      breakdown += $"aoe multiplier: {power}\n";

      // take into account if it's a low chance
      power *= (1 / chance - 1) * GSProperties.ByIdAsFloat("low chance bonus fraction") + 1;
      breakdown += $"chance multiplier: {power}\n";

      if (sourceSkill.isChargeUpHit) {
        power *= GSProperties.ByIdAsFloat("charge up hit multiplier");
        breakdown += $"charge up hit multiplier: {power}\n";
      }

      if (sourceSkill.isPassive) {
        power *= GSProperties.ByIdAsFloat("passive multiplier");
        breakdown += $"passive multiplier: {power}\n";
      }

      if (sourceSkill.isFriendshipSkill) {
        power *= GSProperties.ByIdAsFloat("friendship skill power scale");
        breakdown += $"friendship skill power scale: {power}\n";
      }

      if (type == EffectType.Buff) {
        power *= GSProperties.ByIdAsFloat("buff multiplier");
        breakdown += $"buff multiplier: {power}\n";
      }
      if (type == EffectType.Debuff) {
        power *= GSProperties.ByIdAsFloat("debuff multiplier");
        breakdown += $"debuff multiplier: {power}\n";
      }

      return power;
    }
  }

  protected virtual float durationFactor {
    get {
      return 1f;
    }
  }

  /// <summary>
  /// Clears breakdown, writes a heading naming caster, skill and target, then converts power into
  /// the final stat amount. Each read recomputes everything and rewrites the trace.
  /// </summary>
  public float amount {
    get {
      breakdown = string.Empty;
      Character c = caster.character;
      Character t = applyTo.character;
      breakdown += $"{c.displayName} {c.name}'s {sourceSkill.displayName} ({id}) on " +
        $"{t.displayName} {t.name}\n";
      // durationFactor lets subclasses scale power by duration before it is converted to the stat
      // amount.
      var power = effectPower * durationFactor;
      breakdown += $"duration factor: {power}\n";
      return amountForPower(power);
    }
  }

  /// <summary>
  /// Multiplies power by the weight of statAffected, reversing effectPower's division when source
  /// and affected stat share a weight. Example: hp 1000 / heal weight 10 = 100, × fraction 0.3 =
  /// 30, × heal weight 10 = 300 (other factors at 1).
  /// </summary>
  private float amountForPower(float power) {
    // source of new skills/etc
    if (statSource == StatType.flatValue) {
      breakdown += $"flatValue source pass-through:{power}\n";
      return power;
    }

    // start with a base amount
    float amount = 0f;

    // and then affect amount according to the statAffected
    // e.g. {weight * [amount] = [stat affected]}
    switch (statAffected) {
    case StatType.crit: {
        amount = power * GSProperties.ByIdAsFloat("crit weight");
        breakdown += $"times crit weight:{amount}\n";
        break;
      }
    case StatType.critDamage: {
        amount = power * GSProperties.ByIdAsFloat("crit damage weight");
        breakdown += $"times crit damage weight:{amount}\n";
        break;
      }
    case StatType.damage: {
        amount = power * GSProperties.ByIdAsFloat("damage weight");
        breakdown += $"times damage weight:{amount}\n";
        break;
      }
    case StatType.defense: {
        amount = power * GSProperties.ByIdAsFloat("defense weight");
        breakdown += $"times defense weight:{amount}\n";
        break;
      }
    case StatType.defenseRating: {
        amount = power * GSProperties.ByIdAsFloat("defense rating weight");
        breakdown += $"times defense rating weight:{amount}\n";
        break;
      }
    // maxHp and hp share one rule: heal, damage or hp weight, picked the same way as in
    // effectPower.
    case StatType.maxHp:
    case StatType.hp: {
        if (isHeal) {
          amount = power * GSProperties.ByIdAsFloat("heal weight");
          breakdown += $"times heal weight:{amount}\n";
        } else if (doesDamage) {
          amount = power * GSProperties.ByIdAsFloat("damage weight");
          breakdown += $"times damage weight:{amount}\n";
        } else {
          amount = power * GSProperties.ByIdAsFloat("hp weight");
          breakdown += $"times hp weight:{amount}\n";
        }
        break;
      }
    case StatType.level: {
        amount = power * GSProperties.ByIdAsFloat("level weight");
        breakdown += $"times level weight:{amount}\n";
        break;
      }
    case StatType.speed: {
        amount = power * GSProperties.ByIdAsFloat("speed weight");
        breakdown += $"times speed weight:{amount}\n";
        break;
      }
    case StatType.shield: {
        amount = power * GSProperties.ByIdAsFloat("shield weight");
        breakdown += $"times shield weight:{amount}\n";
        break;
      }
    // Power stats take the power unchanged.
    case StatType.attackPower:
    case StatType.defensePower:
    case StatType.willPower:
    case StatType.power:
    case StatType.skillPower: {
        amount = power;
        breakdown += $"affecting a power, so no weight needed:{amount}\n";
        break;
      }
    case StatType.raceBonus: {
        amount = power * GSProperties.ByIdAsFloat("race bonus weight");
        breakdown += $"times race bonus weight:{amount}\n";
        break;
      }
    case StatType.raceDefense: {
        amount = power * GSProperties.ByIdAsFloat("race defense weight");
        breakdown += $"times defense weight:{amount}\n";
        break;
      }
    case StatType.affinityBonus: {
        amount = power * GSProperties.ByIdAsFloat("affinity bonus weight");
        breakdown += $"times affinity bonus weight:{amount}\n";
        break;
      }
    case StatType.affinityDefense: {
        amount = power * GSProperties.ByIdAsFloat("affinity defense weight");
        breakdown += $"times affinity defense weight:{amount}\n";
        break;
      }
    case StatType.evasion: {
        amount = power * GSProperties.ByIdAsFloat("evasion weight");
        breakdown += $"times evasion weight:{amount}\n";
        break;
      }
    case StatType.none: {
        amount = 0f;
        breakdown += $"no stat affected:{amount}\n";
        break;
      }
    // Unknown stats log an error and give 0.
    default:
      Debug.LogError($"while determining effect's amount, found an unimplemented statAffected StatType: {statAffected}");
      amount = 0;
      breakdown += $"unimplemented stat affected:{amount}\n";
      break;
    }

    return amount;
  }

  /// <summary>
  /// ChargeUp always targets the caster. Otherwise statAffectedTarget decides, and None,
  /// PreviousEffect and unknown values give null.
  /// </summary>
  public BattleCharacter applyTo {
    get {
      // charge ups are always applies to you
      if (type == EffectType.ChargeUp) {
        return caster;
      }
      switch (statAffectedTarget) {
      case EffectTargetType.None: {
          return null;
        }
      case EffectTargetType.Caster: {
          return caster;
        }
      case EffectTargetType.PreviousEffect: {
          Debug.LogError($"effect {id} is set to affect the previous effect, which doesn't make sense");
          return null;
        }
      case EffectTargetType.Target: {
          return target;
        }
      default:
        Debug.LogError($"statAffectedTarget is set to something unimplemented: {statAffectedTarget}");
        return null;
      }
    }
  }

  public virtual string tooltipTitle {
    get {
      return effectType.displayName;
    }
  }

  public virtual string tooltipDescription {
    get {
      return effectType.description;
    }
  }

  /// <summary>
  /// Unity rich-text color tag around either "Permanent" or the turns left.
  /// </summary>
  public virtual string tooltipDurationText {
    get {
      var colorHex = "FFD05CFF";
      if (isPermanent) {
        return $"<color=#{colorHex}>Permanent</color>";
      }
      return $"<color=#{colorHex}>Turns Left: {durationRemaining}</color>";
    }
  }

  /// <summary>
  /// Each null link returns false rather than throwing. The final comparison needs sourceSkill and
  /// pet.passiveSkill to be non-null.
  /// </summary>
  public bool isPetEffect {
    get {
      if (caster == null) {
        return false;
      }
      if (caster.character == null) {
        return false;
      }
      var pet = caster.character.pet;
      if (pet == null) {
        return false;
      }
      return sourceSkill.id == pet.passiveSkill.id;
    }
  }

  // Should this effect count as done and removed
  public bool ShouldBeRemoved() {
    return durationRemaining <= 0 && !isPermanent;
  }

  /// <summary>
  /// Subclass hook called at the start of a turn; the base does nothing and returns 0.
  /// </summary>
  public virtual float WaitForStartOfTurnAction(BattleCharacter activeCharacter, bool firstStack = false) {
    return 0f;
  }

  // Should this effect stay on its holder after death: Deathless revives it and LastGasp fires at death
  public virtual bool ShouldRemainWhenDead() {
    return type == EffectType.Deathless || type == EffectType.LastGasp;
  }

  public virtual float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack) {
    return 0f;
  }

  /// <summary>
  /// Returning true makes ApplyDamage remove this effect from the character that was hit.
  /// </summary>
  public virtual bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, int hitNumber) {
    return false;
  }

  public virtual IEnumerator PlayEndOfTurnAction(BattleCharacter activeCharacter) {
    yield return null;
  }

  /// <summary>
  /// Cleanup plays the Out sound and the 2d Out animation.
  /// </summary>
  public virtual IEnumerator PlayCleanUpAction() {
    yield return PlayOutAnimation();
  }

  /// <summary>
  /// cleanedUp is set first so that pending prefab and material loads abort. The material overlay
  /// ends only if the character no longer has an effect of this type, so a remaining stack keeps
  /// it. A delay above EPSILON schedules destruction; otherwise both FX objects are destroyed now.
  /// </summary>
  public virtual void CleanUp(float delay = 0f) {
    cleanedUp = true;
    if (!applyTo.character.HasEffect(effectType.type)) {
      StatusEffects.EndEffect(applyTo.gameObject, effectFXMaterialID);
    }
    if (delay > Core.Util.EPSILON) {
      if (effectFXGameObject != null) {
        GameObject.Destroy(effectFXGameObject, delay);
      }
      if (effect2dFXGameObject != null) {
        GameObject.Destroy(effect2dFXGameObject, delay);
      }
    } else {
      if (effectFXGameObject != null) {
        GameObject.Destroy(effectFXGameObject);
      }
      if (effect2dFXGameObject != null) {
        GameObject.Destroy(effect2dFXGameObject);
      }
    }
  }

  public virtual bool LocksSkill(Skill skill) {
    return false;
  }

  /// <summary>
  /// Only chances from about 0 up to just below 1 are rolled; 1 or more, or a negative value,
  /// always succeeds. Chance 0.3 succeeds when Random.value ≤ 0.3. A failure shows a callout only
  /// when the type allows it and both minimums are met; a negative hitNumber shows the text at
  /// once, otherwise it is queued.
  /// </summary>
  public bool RollForChance(int hitNumber = -1) {
    if (chance > -Core.Util.EPSILON && chance < 1f - Core.Util.EPSILON) {
      if (UnityEngine.Random.value <= chance) {
        return true;
      }
      if (effectType.canCallOutFailedChances && effectFraction >= GSProperties.ByIdAsFloat("chance miss effectFraction minimum") && chance >= GSProperties.ByIdAsFloat("chance miss chance minimum")) {
        if (hitNumber < 0) {
          BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", effectType.displayName + " failed", applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        } else {
          BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", effectType.displayName + " failed", applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        }
        caster.StartCoroutine(PlayFailAnimation());
      }
      return false;
    }
    return true;
  }

  /// <summary>
  /// Marks the target for a value refresh, then takes exactly one branch in priority order: damage,
  /// buff/debuff, heal.
  /// </summary>
  public virtual void Apply(int hitNumber = -1) {
    applyTo.SetValueUpdateRequired();
    if (doesDamage) {
      ApplyDamageEffect(hitNumber);
    } else if (isBuffOrDebuff) {
      // Effects from the same team ignore the target's Resistance.
      var isFriendlyApplication = (caster.isHeroTeam == applyTo.isHeroTeam);
      // Sums chanceToResist over Resistance effects for this type: 0.3 + 0.4 gives a 0.7 chance to
      // resist. A total of 1 or more always resists and shows "immune!".
      var immunityChance = isFriendlyApplication
          ? 0f
          : applyTo.character.GetEffectsOfType(EffectType.Resistance)
                .Where(x => x.resistanceType == type).Sum(x => x.chanceToResist);
      if (Random.value <= immunityChance) {
        var status = immunityChance >= 1f - Core.Util.LOW_PRECISION_EPSILON ? "immune!" : "resisted!";
        if (hitNumber < 0) {
          BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", $"{effectType.displayName} {status}", applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        } else {
          BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", $"{effectType.displayName} {status}", applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        }
        caster.StartCoroutine(PlayFailAnimation());
      } else {
        if (DoFX) {
          Singleton<AudioManager>.Instance.PlayStatusEffectIn(effectType.type);
        }
        ApplyBuffOrDebuff(hitNumber);
      }
    } else if (isHeal) {
      if (DoFX) {
        Singleton<AudioManager>.Instance.PlayStatusEffectIn(effectType.type);
      }
      ApplyHealEffect(hitNumber);
    }
  }

  protected virtual void ApplyBuffOrDebuff(int hitNumber) {
    // Effects that render the target inactive also cancel its charge-up and stop the charging
    // animation.
    if (rendersInactive && applyTo.character.HasEffect(EffectType.ChargeUp)) {
      applyTo.character.RemoveEffect(EffectType.ChargeUp);
      var battleChar = applyTo.GetComponent<BattleChar>();
      battleChar.SetAnimatorChargingUp(false);
    }

    if (storesAmount) {
      // Reading amount resets breakdown, so the inversion line is added to a fresh trace.
      setAmount = (type == EffectType.Buff || type == EffectType.Shield) ? amount : -amount;
      if (type != EffectType.Buff && type != EffectType.Shield) {
        breakdown += $"debuff inversion: {setAmount}\n";
      }
    }

    // The effect is stacked before its FX is spawned and its In animation starts.
    applyTo.character.StackEffect(this);
    InstantiateEffectFX();
    caster.StartCoroutine(PlayInAnimation());
    if (DoText) {
      // Text is shown only when there is no 2d prefab, because the 2d animation plays in its
      // place.
      if (effectType == null || effectType.prefab2d == null) {
        PlayTextWhenApplied(hitNumber);
      }
    }
  }

  /// <summary>
  /// The next link's previousAmount becomes heal / heal weight, which turns the heal back into
  /// power units. A blocked heal plays the In animation on effectFXGameObject instead of healing.
  /// </summary>
  protected void ApplyHealEffect(int hitNumber) {
    var heal = healPreviewWithoutSequence;
    if (sequenceEffect != null) {
      _sequenceEffect.previousAmount = heal / GSProperties.ByIdAsFloat("heal weight");
    }

    if (applyTo.character.HasEffectWhere(effect => effect.preventsHealing)) {
      if (DoFX) {
        PlayEffectSpineAnimation(ANIMATION_IN_NAME);
      }
      breakdown += "heal blocked.  heal not applied\n";
    } else {
      ApplyHeal(applyTo, heal, false, hitNumber);
    }
  }

  /// <summary>
  /// Heals under 1 are raised to 1. A heal of 0.4 shows "+1", and Mathf.RoundToInt rounds the popup
  /// number.
  /// </summary>
  protected void ApplyHeal(BattleCharacter battleCharacter, float heal, bool triggerBuff, int hitNumber = -1) {
    battleCharacter.SetValueUpdateRequired();

    // minimum 1
    heal = Mathf.Max(1, heal);
    breakdown += $"minimum heal 1: {heal}\n";

    string category = "heal";
    string text = $"+{Mathf.RoundToInt(heal)}";

    BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(), category, text, battleCharacter.GetBattleTextQueueID(hitNumber), hitNumber, effectType.iconImage);

    battleCharacter.ApplyHeal(heal, triggerBuff, breakdown);
  }

  /// <summary>
  /// The preview already includes the crit multiplier for tutorial, Mark and TrueStrike crits, so
  /// only the random crit multiplies here. Crit 0.25 crits when the roll is ≤ 0.25. The minimums
  /// are 2 for a crit and 1 otherwise.
  /// </summary>
  private void ApplyDamageEffect(int hitNumber) {
    float damage = damagePreviewWithoutSequence;
    // determine if critical
    //random value [0,1]
    // if value is < crit, it's a crit
    // if mark is cast, the next hit is guaranteed to crit
    bool isCrit = IntroTutorialManager.tutorialTrueStrike;
    // Cleared after reading, so the tutorial true strike affects a single hit.
    IntroTutorialManager.tutorialTrueStrike = false;
    if (canCrit && applyTo.character.HasEffect(EffectType.Mark)) {
      // Hitting a marked target consumes one Mark stack.
      applyTo.character.RemoveEffect(EffectType.Mark, 1);
      isCrit = true;
      breakdown += "is crit because of Bullseye\n";
    }
    if (caster.character.HasEffect(EffectType.TrueStrike)) {
      isCrit = true;
      breakdown += "is crit because of TrueStrike\n";
    }
    // tutorialCantCrit on the caster suppresses only the random roll, not the guaranteed crits.
    if (!isCrit && !caster.tutorialCantCrit) {
      var critRoll = Random.value;
      isCrit = critRoll <= caster.character.Crit;
      if (isCrit) {
        damage *= caster.character.CritDamage;
        breakdown += $"crit occurred {critRoll} < {caster.character.Crit}.  crit damage multiplied on: {damage}\n";
      }
    }
    // minimum 2 for crit, minimum 1 for non-crit
    if (isCrit) {
      damage = Mathf.Max(2, damage);
      breakdown += $"minimum damage 2 for crit: {damage}\n";
    } else {
      damage = Mathf.Max(1, damage);
      breakdown += $"minimum damage 1 for non-crit: {damage}\n";
    }

    ApplyDamage(applyTo, damage, false, isCrit, hitNumber);
  }

  /// <summary>
  /// previousAmount for the next link is set from the damage before shields absorb any of it, and
  /// the popup number also shows the pre-shield value.
  /// </summary>
  protected void ApplyDamage(BattleCharacter battleCharacter, float damage, bool isEndOfTurnTrigger, bool isCrit, int hitNumber = -1) {
    battleCharacter.SetValueUpdateRequired();
    if (sequenceEffect != null) {
      _sequenceEffect.previousAmount = damage / GSProperties.ByIdAsFloat("damage weight");
    }

    if (DoFX) {
      float raceBonus = caster.character.GetDamageModifier(battleCharacter.character);
      string damageNumberCategory = isCrit ? "critical damage" : "damage";
      string text = Mathf.RoundToInt(damage).ToString();
      BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(), damageNumberCategory, text, battleCharacter.GetBattleTextQueueID(hitNumber), hitNumber, effectType.iconImage);
      // strong/weak text
      if (!IntroTutorialManager.isIntroBattle) {
        // The caster's damage modifier against this character selects a STRONG or WEAK popup.
        // Values within EPSILON of 1 show neither, and the intro battle never shows them.
        if (raceBonus > 1f + Core.Util.EPSILON) {
          BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(), "strong damage", "STRONG", 0, caster.character.affinityImage);
        } else if (raceBonus < 1f - Core.Util.EPSILON) {
          BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(), "weak damage", "WEAK", 0, caster.character.affinityImage);
        }
      }
    }

    // remove any effects that should be removed as a result of getting hit
    var effectsToRemove = new List<Effect>();
    // notify all effects that use the damage to do something (e.g. Invert damage buff/debuff)
    foreach (var effect in battleCharacter.character.GetAllEffects()) {
      if (effect.OnDamageEffectApplied(caster, damage, hitNumber)) {
        effectsToRemove.Add(effect);
      }
    }
    // apply to shields
    foreach (var effect in battleCharacter.character.GetEffectsOfType(EffectType.Shield)) {
      if (damage > effect.setAmount) {
        damage -= effect.setAmount;
        breakdown += $"target's shield overwhelmed: {damage}\n";
        effectsToRemove.Add(effect);
      } else {
        effect.setAmount -= damage;
        damage = 0;
        breakdown += $"target's shield fully absorbed the damage: {damage}\n";
        break;
      }
    }
    foreach (var effect in effectsToRemove) {
      battleCharacter.character.RemoveEffect(effect);
    }

    // Passes whatever the shields left, which may be 0, together with the full trace.
    battleCharacter.ApplyDamage(damage, isEndOfTurnTrigger, breakdown);
  }

  public virtual IEnumerator PlayInAnimation(bool loopOverride = false) {
    yield return Play2dAnimation(effectType.animationIn, loopOverride);
  }

  public void StopInAnimation() {
    StopSpineAnimation(effect2dFXGameObject, effectType.animationIn);
  }

  public virtual IEnumerator PlayTickAnimation() {
    yield return Play2dAnimation(effectType.animationTick);
  }

  public virtual IEnumerator PlayOutAnimation() {
    Singleton<AudioManager>.Instance.PlayStatusEffectOut(effectType.type);
    yield return Play2dAnimation(effectType.animationOut);
  }

  public virtual IEnumerator PlayFailAnimation() {
    Singleton<AudioManager>.Instance.PlayStatusEffectFail(effectType.type);
    yield return Play2dAnimation(effectType.animationFail);
  }

  /// <summary>
  /// duration is a sentinel at -1 until the async load callback sets it, and the coroutine yields a
  /// frame at a time until then. A failed or aborted load sets 0, so the wait that follows is
  /// empty. Nothing happens without DoFX, a 2d prefab and an animation name.
  /// </summary>
  protected virtual IEnumerator Play2dAnimation(string animationName, bool loopOverride = false) {
    if (DoFX && effectType != null && effectType.prefab2d != null && animationName != null) {
      var duration = -1f;
      InstantiateEffect2dFX((go) => {
        if (go == null) {
          duration = 0;
          return;
        }

        duration = PlayEffect2dSpineAnimation(animationName, loopOverride);
      });

      while (duration == -1f) {
        yield return null;
      }

      yield return new WaitForSeconds(duration);
    } else {
      yield break;
    }
  }

  /// <summary>
  /// Plays on a UI SkeletonGraphic and returns the animation's full duration, without the
  /// FX_WAIT_TIME_MULTIPLIER scaling.
  /// </summary>
  protected virtual float PlaySkeletonGraphicAnimation(SkeletonGraphic graphic, string animationName, bool loop = false) {
    var trackEntry = graphic.AnimationState.Data.SkeletonData.FindAnimation(animationName);
    graphic.AnimationState.SetAnimation(0, trackEntry, loop);
    return trackEntry.duration;
  }

  protected virtual void InstantiateEffect2dFX(System.Action<GameObject> onComplete) {
    // An existing 2d object is reused; otherwise the prefab is loaded asynchronously and
    // onComplete runs from the callback.
    if (effect2dFXGameObject == null) {
      Singleton<ABM>.Instance.GetPrefabAsync(effectType.prefab2d, (go) => {
        if (go == null) {
          Debug.LogError("Could not instantiate 2d fx prefab: " + effectType.prefab2d);
          onComplete(null);
          return;
        }

        // An effect cleaned up during the load reports null, so callers stop waiting and nothing
        // is spawned.
        if (cleanedUp) {
          onComplete(null);
          return;
        }

        effect2dFXGameObject = GameObject.Instantiate(go);
        var battleChar = applyTo.GetComponent<BattleChar>();
        effect2dFXGameObject.transform.SetParent(battleChar.transform);
        effect2dFXGameObject.transform.position = battleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);
        // Zeroing y keeps only the camera's horizontal heading, so the sprite faces the camera
        // while staying upright.
        Vector3 normal = Camera.main.transform.forward;
        normal.y = 0f;
        effect2dFXGameObject.transform.rotation = Quaternion.LookRotation(normal);
        effect2dFXGameObject.transform.localScale = Vector3.one;
        if (onComplete != null) {
          onComplete(effect2dFXGameObject);
        }
      });
    } else if (onComplete != null) {
      onComplete(effect2dFXGameObject);
    }
  }

  /// <summary>
  /// isVisibleOverride spawns the prefab and material even for effects without DoFX.
  /// </summary>
  protected virtual void InstantiateEffectFX(bool isVisibleOverride = false) {
    if (DoFX || isVisibleOverride) {
      InstantiateEffectFXPrefab();
      InstantiateEffectFXMaterial();
    }
  }

  protected void InstantiateEffectFXMaterial() {
    var materialPath = effectType.material;
    if (materialPath == null) {
      return;
    }
    Singleton<ABM>.Instance.GetMaterialAsync(materialPath, ApplyMaterial);
  }

  /// <summary>
  /// A material arriving after cleanup is dropped, so no overlay is left behind without an id to
  /// end it.
  /// </summary>
  private void ApplyMaterial(Material material) {
    if (cleanedUp) {
      return;
    }

    effectFXMaterialID = StatusEffects.ApplyEffect(applyTo.gameObject, material);
  }
  
  protected void InstantiateEffectFXPrefab() {
    if (effectType != null && !string.IsNullOrEmpty(effectType.prefab)) {
      Singleton<ABM>.Instance.GetPrefabAsync(effectType.prefab, (go) => {
        if (go == null) {
          return;
        }

        // After cleanup the prefab is spawned only if the subclass asks for it. CleanUp has
        // already run by then, so its destroy calls did not cover this instance.
        if (cleanedUp && !ShouldPlayFXAfterCleanUp()) {
          return;
        }

        effectFXGameObject = GameObject.Instantiate(go);
        PositionEffectFXGameObject();
      });
    }
  }

  protected virtual bool ShouldPlayFXAfterCleanUp() {
    return false;
  }

  /// <summary>
  /// The effect type's prefabPosition chooses the parent and placement; unlisted values go to the
  /// mid marker. All cases reset local rotation and scale.
  /// </summary>
  protected virtual void PositionEffectFXGameObject() {
    if (applyTo == null) {
      return;
    }

    var battleChar = applyTo.GetComponent<BattleChar>();
    switch (effectType.prefabPosition) {
    case GSEffectType.PrefabPosition.Overhead:
      effectFXGameObject.transform.SetParent(battleChar.transform);
      effectFXGameObject.transform.position = battleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);
      effectFXGameObject.transform.localRotation = Quaternion.identity;
      effectFXGameObject.transform.localScale = Vector3.one;
      break;
    case GSEffectType.PrefabPosition.Transform:
      effectFXGameObject.transform.SetParent(battleChar.transform);
      effectFXGameObject.transform.localPosition = Vector3.zero;
      effectFXGameObject.transform.localRotation = Quaternion.identity;
      effectFXGameObject.transform.localScale = Vector3.one;
      break;
    case GSEffectType.PrefabPosition.MidMarkerCameraFacing:
      effectFXGameObject.transform.SetParent(battleChar.cameraFacingMidmarker);
      effectFXGameObject.transform.localPosition = Vector3.zero;
      effectFXGameObject.transform.localRotation = Quaternion.identity;
      effectFXGameObject.transform.localScale = Vector3.one;
      break;
    default:
      effectFXGameObject.transform.SetParent(battleChar.midMarker);
      effectFXGameObject.transform.localPosition = Vector3.zero;
      effectFXGameObject.transform.localRotation = Quaternion.identity;
      effectFXGameObject.transform.localScale = Vector3.one;
      break;
    }
  }

  protected float PlayEffectSpineAnimation(string animationName) {
    return PlaySpineAnimation(effectFXGameObject, animationName);
  }

  protected float PlayEffect2dSpineAnimation(string animationName, bool loopOverride = false) {
    return PlaySpineAnimation(effect2dFXGameObject, animationName, loopOverride);
  }

  /// <summary>
  /// Needs a SkeletonAnimation in the object's children. Track 0 is cleared before the new
  /// animation is set, so nothing blends from the previous one. It returns the animation's duration
  /// × FX_WAIT_TIME_MULTIPLIER, or 0 on any failure.
  /// </summary>
  protected float PlaySpineAnimation(GameObject gameObject, string animationName, bool loopOverride = false) {
    if (gameObject == null) {
      Debug.LogError($"{GetType().Name}.PlaySpineAnimation: Null effect.");
      return 0f;
    }
    if (!DoFX) {
      return 0f;
    }

    var skeletonAnimation = gameObject.GetComponentInChildren<SkeletonAnimation>();
    if (skeletonAnimation == null) {
      Debug.LogError($"{GetType().Name}.PlaySpineAnimation: There is no {nameof(SkeletonAnimation)} component on {gameObject.name}.  Does this have a {nameof(SkeletonGraphic)} instead?");
      return 0f;
    }

    skeletonAnimation.state.ClearTrack(0);
    skeletonAnimation.state.SetAnimation(0, animationName, loopOverride);
    var stateData = skeletonAnimation.skeletonDataAsset.GetAnimationStateData();
    var animation = stateData.skeletonData.FindAnimation(animationName);

    if (animation == null) {
      Debug.LogError($"{GetType().Name}.PlaySpineAnimation: Could not find an animation named {animationName}.");
      return 0f;
    }
    return animation.Duration * FX_WAIT_TIME_MULTIPLIER;
  }

  /// <summary>
  /// Destroys the whole object, but only if it carries a SkeletonAnimation.
  /// </summary>
  protected void StopSpineAnimation(GameObject gameObject, string animationName) {
    if (gameObject == null) {
      return;
    }

    var skeletonAnimation = gameObject.GetComponentInChildren<SkeletonAnimation>();
    if (skeletonAnimation == null) {
      return;
    }
    GameObject.Destroy(gameObject);
  }

  /// <summary>
  /// Starts every particle system under the FX object and waits for the longest start lifetime:
  /// lifetimes of 1 and 2 give 2 × 0.667 = 1.334.
  /// </summary>
  protected float PlayParticleSystem() {
    if (effectFXGameObject == null) {
      return 0f;
    }
    if (!DoFX) {
      return 0f;
    }
    float maxDuration = 0f;
    var particleSystems = effectFXGameObject.GetComponentsInChildren<ParticleSystem>();
    foreach (var particleSystem in particleSystems) {
      particleSystem.Play();

      maxDuration = Mathf.Max(maxDuration, particleSystem.startLifetime);
    }

    return maxDuration * FX_WAIT_TIME_MULTIPLIER;
  }

  /// <summary>
  /// The int overload passes null text, so the effect type's display name is used.
  /// </summary>
  protected void PlayTextWhenApplied(int hitNumber = -1) {
    PlayTextWhenApplied(null, hitNumber);
  }

  /// <summary>
  /// A negative hitNumber shows the text at once; otherwise it is queued for that hit.
  /// </summary>
  protected virtual void PlayTextWhenApplied(string text = null, int hitNumber = -1) {
    var battleChar = applyTo.GetComponent<BattleChar>();
    var position = battleChar.GetFixedMidPoint();
    string category = "status";
    if (text == null) {
      text = effectType.displayName;
    }

    if (hitNumber < 0) {
      BattleTextManager.StartWorldText(position, category, text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber, effectType.iconImage);
    } else {
      BattleTextManager.QueueWorldText(position, category, text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber, effectType.iconImage);
    }
  }

  public virtual bool isEnabled {
    get {
      // An effect from a disabled skill never counts.
      if (!sourceSkill.isEnabled) {
        return false;
      }

      // If this is a passive skill that was not created by an aura, we want the effects to only count/update when the character is alive.
      if (duration <= 0 && sourceSkill.character.isDead) {
        return false;
      }
      return true;
    }
  }

  /// <summary>
  /// Drops the cached chain and next link so that the next read rebuilds them from the current
  /// fields.
  /// </summary>
  public override void ClearCache() {
    base.ClearCache();
    _sequence = null;
    _sequenceEffect = null;
  }
}
