/*
 * Static skill definition with up to three target effects and one caster effect. Each effect is
 * stored as a string ID and turned into a GSEffect object on first use, then cached per instance.
 * Rows that share a skillID are grouped in a static index, which BySkillID builds on first use.
 * ClearCache drops that index and the instance's effect lists so they are rebuilt from fresh data.
 */
using System;
using UnityEngine;
using System.Linq;
using Core;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSSkill : GSStaticData<GSSkill>
{
    public string skillID;
    public String displayName;
    public string upgradeDescription;
    public int awakenLevel;
    public int cooldown;

    public int numTargets;

    public SkillTargetType targetType;
    public bool isPassive;
    public int sameRaceRequired;

    public string effect1;
    public float fraction1;
    public string effect2;
    public float fraction2;
    public string effect3;
    public float fraction3;
    public string casterEffect1;
    public float casterFraction1;

    public string sequenceID;

    public string img;
    public string description;
    public string controller;
    public bool aiUsable;

    // private
    [JsonIgnore]
    private List<GSEffect> _staticEffects;
    [JsonIgnore]
    private GSEffect _staticCasterEffect;
    [JsonIgnore]
    private List<GSEffect> _staticEffectsWithSequences;

    [JsonIgnore]
    public List<GSEffect> staticEffects
    {
        get
        {
            if (_staticEffects == null)
            {
                CacheStaticEffects();
            }

            return _staticEffects;
        }
    }

    [JsonIgnore]
    public GSEffect staticCasterEffect
    {
        get
        {
            if (_staticCasterEffect == null)
            {
                // A null result is not cached, so the lookup repeats on every access.
                _staticCasterEffect = GSEffect.ByID(casterEffect1);
            }
            return _staticCasterEffect;
        }
    }

    [JsonIgnore]
    public virtual GSSkill sequenceStaticSkill
    {
        get
        {
            // Not cached: each access looks up the sequence skill by ID again.
            if (sequenceID != null)
            {
                return GSSkill.ByID(sequenceID);
            }
            
            return null;
        }
    }

    [JsonIgnore]
    public bool doesDamage
    {
        get
        {
            // True when any direct effect is a Damage effect, or when any entry in an effect's
            // staticSequence reports doesDamage.
            return staticEffects.Any(x => x.type == EffectType.Damage || x.staticSequence.Any(y => y.doesDamage));
        }
    }

    [JsonIgnore]
    public bool isAOE
    {
        get
        {
            // Any count other than exactly one is treated as area of effect, including 0.
            return numTargets != 1;
        }
    }

    [JsonIgnore]
    public List<GSEffect> staticEffectsWithSequences
    {
        get
        {
            if (_staticEffectsWithSequences == null)
            {
                // Joins every direct effect's staticSequence into one list. The direct effects
                // themselves are not added.
                _staticEffectsWithSequences = staticEffects.Aggregate(new List<GSEffect>(), (list, x) => list.Concat(x.staticSequence).ToList());
            }

            return _staticEffectsWithSequences;
        }
    }

    private static Dictionary<string, List<GSSkill>> bySkillID = null;

    public static void init()
    {
        bySkillID = new Dictionary<string, List<GSSkill>>(GSStaticData<GSSkill>.data.Count);
        foreach (GSSkill skill in GSStaticData<GSSkill>.data.Values)
        {
            // Rows with no skillID are logged and left out of the index.
            if(skill.skillID == null)
            {
                Debug.LogError("skillID for " + skill.id + " is null.  Skipping.");
                continue;
            }
            if (!bySkillID.ContainsKey(skill.skillID))
                bySkillID[skill.skillID] = new List<GSSkill>();
            bySkillID[skill.skillID].Add(skill);
        }
    }

    public static List<GSSkill> BySkillID(string skillID, bool overriden)
    {
        // Builds the index on the first call. An unknown skillID returns null, not an empty list.
        if (bySkillID == null)
            init();

        if (bySkillID.ContainsKey(skillID))
            return bySkillID[skillID];

        return null;
    }

    public GSSkill()
    {

    }

    public override void ClearCache()
    {
        base.ClearCache();
        bySkillID = null;
        _staticEffects = null;
        _staticEffectsWithSequences = null;
    }

    public void CacheStaticEffects()
    {
        int i = 0;
        // Counts the non-null effect IDs first so the list is sized exactly. Effects are added in
        // the order effect1, effect2, effect3.
        if (effect1 != null) i++;
        if (effect2 != null) i++;
        if (effect3 != null) i++;
        _staticEffects = new List<GSEffect>(i);
        if (effect1 != null)
            _staticEffects.Add(GSStaticData<GSEffect>.ByID(effect1));
        if (effect2 != null)
            _staticEffects.Add(GSStaticData<GSEffect>.ByID(effect2));
        if (effect3 != null)
            _staticEffects.Add(GSStaticData<GSEffect>.ByID(effect3));
    }
}
