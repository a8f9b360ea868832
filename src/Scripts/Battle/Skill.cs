/*
 * Skill wraps a static GSSkill row as a runtime copy that is bound to one Character.
 * FromStaticSkill builds the copy, and the getters then work out values lazily and cache them.
 * skillIndex comes from matching skillID against the character's skill slots. level comes from the
 * unit keys the character holds, and the cached value is dropped when the key count changes.
 * sequence follows the chain of sequence skills, and SpawnEffects builds battle Effects from the
 * effect IDs. ClearCache resets the cached index and level so they are worked out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class Skill : GSSkill {

  public bool isChargeUpHit;
  public List<Effect> spawnedEffects;
  public Effect spawnedCasterEffect;

  private int _currentCooldown;
  public int currentCooldown {
    get { return _currentCooldown; }
    set {
      // Negative values are stored as 0, so decrementing past zero is harmless.
      _currentCooldown = Mathf.Max(0, value);
    }
  }

  public Character character;

  public bool isLocked;
  public bool isCounter;
  private int _level = -1;
  int levelCacheTotalKeys = -1;
  private int _skillIndex = -1;

  public static Skill FromStaticSkill(GSSkill staticSkill, Character sourceCharacter, int skillIndex = -1) {
    if (staticSkill == null) {
      return null;
    }
    // A JSON round trip builds a new Skill from the static row's serialized fields, so runtime
    // state set on it lands on the new object.
    string json = JsonConvert.SerializeObject(staticSkill);
    Skill skill = JsonConvert.DeserializeObject<Skill>(json);
    skill.character = sourceCharacter;
    // Left at -1, the index is later resolved from the character's skill slots.
    skill._skillIndex = skillIndex;
    
    return skill;
  }
  
  public int upgradeCraftingID {
    get {
      // Level 60 is the cap, so there is no upgrade past it and -1 is returned.
      if (level < 60) {
        return craftingIDForLevel(level + 1);
      }
      return -1;
    }
  }

  protected int craftingIDForLevel(int skillLevel) {
    if (skillIndex < 0 || skillIndex > 5)  {
      Debug.LogError("Skill: Invalid skill index (" + skillIndex + ") when determining crafting id for skill: " + displayName);
      return 0;
    }
    return unitkeyIDForLevel(skillLevel);
  }

  protected int unitkeyIDForLevel(int skillLevel) {
    if (skillIndex < 0 || skillIndex > 5)  {
      Debug.LogError("Skill: Invalid skill index (" + skillIndex + ") when determining unit key id for skill: " + displayName);
    }
    // Each skill slot owns a block of 60 key IDs. For example, index 2 at level 7 gives 1000 + 120
    // + 7 = 1127.
    return 1000 + (skillIndex * 60) + skillLevel;
  }

  public int level {
    get {
      // The cache is rebuilt when it is unset or when the character gained or lost keys; only the
      // count is compared.
      if (_level < 0 || levelCacheTotalKeys != character.unitKeys.Count) {
        levelCacheTotalKeys = character.unitKeys.Count;
        if (skillIndex < 0 || skillIndex > 5) {
            Debug.LogError("Skill: Invalid skill index (" + skillIndex + ") when looking up level for skill: " + displayName);
        }
        if (skillIndex == 5) {
          return 60; // skill 6 is default 60
        }
        _level = 1;
        // Scans every level from 2 to 60 and keeps the highest one whose key the character holds.
        // With no keys the level stays 1.
        for (int i = 2; i <= 60; i++) {
            if (character.HasKey(unitkeyIDForLevel(i))) {
                _level = i;
            }
        }
      }
      return _level;
    }
  }

  public int skillIndex {
    get {
      // The checks run in order without stopping, so if skillID matches several slots the last
      // match wins. If none match, the index stays -1 and is searched again on every read.
      if (_skillIndex < 0) {
        if (skillID == character.skillID1) { _skillIndex = 0; }
        if (skillID == character.skillID2) { _skillIndex = 1; }
        if (skillID == character.skillID3) { _skillIndex = 2; }
        if (skillID == character.skillID4) { _skillIndex = 3; }
        if (skillID == character.skillID5) { _skillIndex = 4; }
        if (skillID == character.skillID6) { _skillIndex = 5; }
        if (skillID == character.friendshipSkillID) { _skillIndex = 6; }
      }
      return _skillIndex;
    }
  }

  public bool isFriendshipSkill {
    get {
      return skillIndex == 6;
    }
  }

  public bool isEnabled {
    get {
      // sameRaceRequired of 0 or less means there is no race condition.
      if (sameRaceRequired > 0 && 
        character.battleCharacter.GetSameRaceCount() < sameRaceRequired) {
          return false;
      }
      return true;
    }
  }

  protected List<Skill> _sequence;
  public virtual List<Skill> sequence {
      get {
        if (_sequence == null) {
          // The list starts with this skill and then follows each sequenceSkill link in turn.
          _sequence = new List<Skill>() { this };
          Skill cur = sequenceSkill;
          while (cur != null) {
            // sanity check against infinite loops
            if (_sequence.Any(x => x.id == cur.id)) {
              Debug.LogError("infinite sequence loop detected.  while determining " + id + "'s sequence, found that " + 
                cur.id + " is already part of the sequence.");
              break; // break out of infinite loop.
            }
            _sequence.Add(cur);
            cur = cur.sequenceSkill;
          }
        }
        return _sequence;
      }
  }

  protected Skill _sequenceSkill;
  public virtual Skill sequenceSkill {
    get {
      if (_sequenceSkill == null && sequenceStaticSkill != null) {
        // The next skill shares this character and slot index, so its level is read from the same
        // unit keys.
        _sequenceSkill = FromStaticSkill(sequenceStaticSkill, character, skillIndex);
      }
      return _sequenceSkill;
    }
  }

  public Effect SpawnCasterEffect(BattleCharacter caster, BattleCharacter target) {
    if (staticCasterEffect != null) {
      // With no static caster effect, whatever was spawned earlier (possibly null) is returned
      // unchanged.
      spawnedCasterEffect = Effect.FromStaticEffect(staticCasterEffect, this, caster, target, casterFraction1);
    }
    return spawnedCasterEffect;
  }
  
  public List<Effect> SpawnEffects(BattleCharacter caster, BattleCharacter target) {
    // Each configured effect adds its whole sequence, in effect1, effect2, effect3 order.
    spawnedEffects = new List<Effect>(staticEffects.Count);
    if (effect1 != null) {
      spawnedEffects.AddRange(Effect.FromStaticEffect(GSStaticData<GSEffect>.ByID(effect1), this, 
        caster, target, fraction1).sequence);
    }
    if (effect2 != null) {
      spawnedEffects.AddRange(Effect.FromStaticEffect(GSStaticData<GSEffect>.ByID(effect2), this, 
        caster, target, fraction2).sequence);
    }
    if (effect3 != null) {
      spawnedEffects.AddRange(Effect.FromStaticEffect(GSStaticData<GSEffect>.ByID(effect3), this, 
        caster, target, fraction3).sequence);
    }
    return spawnedEffects;
  }

  public override void ClearCache() {
    base.ClearCache();
    // The next reads of level and skillIndex recompute them. The cached sequence, the sequence
    // skill and the caster effect are not cleared.
    _level = -1;
    levelCacheTotalKeys = -1;
    _skillIndex = -1;
    spawnedEffects = null;
  }

}
