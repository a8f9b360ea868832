/*
 * Static data for character classes, with lookups and values derived from it. ByClassID and
 * ByTokenID build dictionaries from data on first use, and ClearCache drops them together with the
 * calling instance's skill cache. rawSkills resolves up to six skill ids through GSSkill once and
 * keeps the result. Rarity, icon, role and max-rank values come from rarityNames and GSProperties.
 * GetDamageModifier compares the positions of two characters on the affinities list, read as a
 * cycle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;
using UnityEngine;

[Serializable]
public class GSCharacter : GSStaticData<GSCharacter> {
	public int classID;
	public string name;
	public string displayName;
	public int rarity;
	public string affinity;
	public string race;
	public bool enabled;
	public bool visible;
	public float fractionDefense;
	public float fractionAttack;
	public float fractionWill;
	public float speed;
	public float defense;
	public float crit;
	public float critDamage;
	public float doubleChance;
	public string resourceName;
	public string image;
	public string imageBoss;
	public int itemID;
	public int tokenItemID;
	public string skillID1;
	public string skillID2;
	public string skillID3;
	public string skillID4;
	public string skillID5;
	public string skillID6;
	public string friendshipSkillID;
	public string story;
	public string quote;
	public int villageSlot1;
	public int villageSlot2;
	public int villageSlot3;
	public float sortOrder;
    public bool skillsOverridden;

    /// <summary>
    /// Maps rarity numbers 1 to 6 to lowercase names; the names also build icon names and max-rank
    /// property keys.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public static Dictionary<int, string> rarityNames = new Dictionary<int, string>() { { 1, "common" }, { 2, "rare" }, { 3, "very rare" }, { 4, "epic" }, { 5, "legendary" }, { 6, "super legendary" } };

    [Newtonsoft.Json.JsonIgnore]
    public static List<string> affinities = new List<string>() { "Dark", "Gaea", "Mirror", "Elemental", "Wyld" };

    private static Dictionary<int, GSCharacter> byClassID = null;
    private static Dictionary<int, GSCharacter> byTokenID = null;

    public static string rarityNameForNumber(int rarity) {
        if (!rarityNames.ContainsKey(rarity)) {
            Debug.Log("Attempted to get the rarity name for rarity " + rarity + ", but there's no such rarity");
            return null;
        }
        return rarityNames[rarity];
    }

    /// <summary>
    /// Matching ignores the input's case because the stored names are lowercase. For example, "Very
    /// Rare" gives 3, and an unknown name gives 0, which has no entry.
    /// </summary>
    public static int rarityNumberForName(string rarityName) {
        if (!rarityNames.ContainsValue(rarityName.ToLower())) {
            Debug.Log("Attempted to get the rarity number for rarity name " + rarityName + ", but there's no such rarity");
            return 0;
        }
        return rarityNames.Where(x => x.Value.ToLower() == rarityName.ToLower()).FirstOrDefault().Key;
    }

	[Newtonsoft.Json.JsonIgnore]
	public string affinityImage {
		get {
			// For example, affinity "Gaea" reads the property "gaea icon".
			return GSProperties.ByIdAsString(affinity.ToLower() + " icon");
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public virtual Color rarityColor {
		get {
			return ColorConstants.RarityColor(rarity);
		}
	}

    /// <summary>
    /// When data is null nothing is cached, so a later call tries again. If two rows share a
    /// classID, the last row seen is kept.
    /// </summary>
    public static GSCharacter ByClassID(int classID) {
        if (byClassID == null) {
            if (data == null) {
                return null;
            }
            byClassID = new Dictionary<int, GSCharacter>(data.Count);
            foreach (GSCharacter character in data.Values) {
                byClassID[character.classID] = character;
            }
        }

        if (byClassID.ContainsKey(classID)) {
            return byClassID[classID];
        }
        Debug.LogError("classID " + classID + " was not found!");
        return null;
    }

    /// <summary>
    /// Characters are grouped by tokenItemID and each group keeps its first member. Only clashes on
    /// positive ids are logged; clashes on ids of zero or below are kept silently.
    /// </summary>
    public static GSCharacter ByTokenID(int itemID) {
        if (data == null)
            return null;
        if (byTokenID == null) {
            var grouped = data.Values.GroupBy(x => x.tokenItemID, x => x);
            List<IGrouping<int, GSCharacter>> duplicates = grouped.Where(x => x.Key > 0 && x.Count() > 1).ToList();
            if (duplicates.Count > 0) {
                Debug.LogError("The following characters have the same tokenID.  Taking the first of each:\n" + duplicates.Aggregate(string.Empty, (s, x) => s + "\n" + x.Key + ": " + x.Aggregate(string.Empty, (s2, c) => s2 + ", " + c.displayName + " " + c.name)));
            }

            byTokenID = grouped.ToDictionary(x => x.Key, x => x.First());
        }
        if (byTokenID.ContainsKey(itemID)) {
            return byTokenID[itemID];
        }
        Debug.LogError("tokenID " + itemID + " was not found!");
        return null;
    }

    /// <summary>
    /// Per-instance cache for rawSkills, cleared by ClearCache.
    /// </summary>
    private Dictionary<string, List<GSSkill>> _rawSkills;

    [Newtonsoft.Json.JsonIgnore]
    public Dictionary<string, List<GSSkill>> rawSkills {
        get {
            if (_rawSkills == null) {
                int numSkills = (string.IsNullOrEmpty(skillID1) ? 1 : 0) +
                    (string.IsNullOrEmpty(skillID2) ? 1 : 0) +
                    (string.IsNullOrEmpty(skillID3) ? 1 : 0) +
                    (string.IsNullOrEmpty(skillID4) ? 1 : 0) +
                    (string.IsNullOrEmpty(skillID5) ? 1 : 0) +
                    (string.IsNullOrEmpty(skillID6) ? 1 : 0);
                // Keys are skill ids, so two slots that name the same id share one entry.
                _rawSkills = new Dictionary<string, List<GSSkill>>(numSkills);
                // Each filled slot is looked up with skillsOverridden. A failed lookup is logged
                // and left out, and because the cache is already set, that skill stays missing
                // until ClearCache.
                if (!string.IsNullOrEmpty(skillID1)) {
                    List<GSSkill> skill1 = GSSkill.BySkillID(skillID1, skillsOverridden);
                    if (skill1 == null) {
                        Debug.LogError(string.Format("GSSkill.BySkillID: skill1ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID1, displayName + " " + name));
                    }
                    else {
                        _rawSkills[skillID1] = skill1;
                    }
                }
                if (!string.IsNullOrEmpty(skillID2)) {
                    List<GSSkill> skill2 = GSSkill.BySkillID(skillID2, skillsOverridden);
                    if (skill2 == null) {
                        Debug.LogError(string.Format("GSSkill.BySkillID: skill2ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID2, displayName + " " + name));
                    }
                    else {
                        _rawSkills[skillID2] = skill2;
                    }
                }
                if (!string.IsNullOrEmpty(skillID3)) {
                    List<GSSkill> skill3 = GSSkill.BySkillID(skillID3, skillsOverridden);
                    if (skill3 == null) {
                        Debug.LogError(string.Format("GSSkill.BySkillID: skill3ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID3, displayName + " " + name));
                    }
                    else {
                        _rawSkills[skillID3] = skill3;
                    }
                }
                if (!string.IsNullOrEmpty(skillID4)) {
                    List<GSSkill> skill4 = GSSkill.BySkillID(skillID4, skillsOverridden);
                    if (skill4 == null) {
                        Debug.LogError(string.Format("GSSkill.BySkillID: skill4ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID4, displayName + " " + name));
                    }
                    else {
                        _rawSkills[skillID4] = skill4;
                    }
                }
                if (!string.IsNullOrEmpty(skillID5)) {
                    List<GSSkill> skill5 = GSSkill.BySkillID(skillID5, skillsOverridden);
                    if (skill5 == null) {
                        Debug.LogError(string.Format("GSSkill.BySkillID: skill5ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID5, displayName + " " + name));
                    }
                    else {
                        _rawSkills[skillID5] = skill5;
                    }
                }
                if (!string.IsNullOrEmpty(skillID6)) {
                    List<GSSkill> skill6 = GSSkill.BySkillID(skillID6, skillsOverridden);
                    if (skill6 == null) {
                        Debug.LogError(string.Format("GSSkill.BySkillID: skill6ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID6, displayName + " " + name));
                    }
                    else {
                        _rawSkills[skillID6] = skill6;
                    }
                }
            }
            return _rawSkills;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public GSSkill rawFriendshipSkill {
        get {
			// A null friendshipSkillID gives null. A null or empty result, or a null first entry,
			// logs the character id and returns null. Otherwise the first skill in the list is
			// returned.
			GSSkill skill = null;
			if (friendshipSkillID != null)
			{
				List<GSSkill> skillResult = GSSkill.BySkillID (friendshipSkillID, false);
				if (skillResult == null || skillResult.Count == 0 || skillResult [0] == null)
				{
					Debug.LogError ("Character " + id + ": could not find friendship skill id " + friendshipSkillID);
					return null;
				}
				skill = skillResult [0];
			}
			return friendshipSkillID == null ? null : GSSkill.BySkillID(friendshipSkillID, false)[0];
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string rarityName {
        get {
            return GSCharacter.rarityNameForNumber(rarity);
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public virtual string rarityIcon {
        get {
            // Casing follows the current thread's culture. For example, rarity 3 gives "very
            // rare", then "Very Rare", then "Ico_Rarity_VeryRare".
            return "Ico_Rarity_" + Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityName).Replace(" ", string.Empty);
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string role {
        get {
            // Tank needs defense strictly above both attack and will. For example, defense 0.3,
            // attack 0.4 and will 0.3 is not a tank, and 0.4 + 0.3 - 0.3 = 0.4 exceeds 0.2, so the
            // role is Attacker.
            if (fractionDefense > fractionAttack && fractionDefense > fractionWill) {
                return "Tank";
            }
            else if (fractionAttack + fractionWill - fractionDefense > 0.2) {
                return "Attacker";
            }
            else {
                return "Support";
            }
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int maxRank {
        get {
            // Reads a property keyed by rarity name, for example "max rank epic" for rarity 4.
            return GSProperties.ByIdAsInt("max rank " + rarityName);
        }
    }

    /// <summary>
    /// A null target, or an affinity on either side that is not in the list, is logged and yields a
    /// neutral 1.
    /// </summary>
    public float GetDamageModifier(GSCharacter target) {
        if (target == null) {
            Debug.LogError("GetDamageModifier: target passed in was null.");
            return 1f;
        }
        if (!affinities.Contains(affinity)) {
            Debug.LogError(id + "'s affinity " + affinity + " isn't a real affinity.");
            return 1f;
        }
        if (!affinities.Contains(target.affinity)) {
            Debug.LogError(target.id + "'s affinity " + target.affinity + " isn't a real affinity.");
            return 1f;
        }
        int positiveIndex = affinities.IndexOf(affinity);
        int negativeIndex = affinities.IndexOf(target.affinity);
        // For example, Dark (0) against Gaea (1) and Wyld (4) against Dark (0) are strong, and
        // Gaea against Dark is weak. The same affinity, or two that are not neighbours on the
        // cycle such as Dark and Mirror, gives 1.
        if (negativeIndex - positiveIndex == 1 || positiveIndex == 4 && negativeIndex == 0) {
            // The multipliers come from GSProperties, so their values live in data rather than in
            // code.
            return GSProperties.ByIdAsFloat("strong affinity multiplier");
        }
        else if (positiveIndex - negativeIndex == 1 || negativeIndex == 4 && positiveIndex == 0) {
            return GSProperties.ByIdAsFloat("weak affinity multiplier");
        }
        else {
            return 1f;
        }
    }

    /// <summary>
    /// Resets both static lookups but only this instance's skill cache; other characters keep their
    /// resolved skills.
    /// </summary>
    public override void ClearCache() {
        base.ClearCache();
        _rawSkills = null;
        byClassID = null;
        byTokenID = null;
    }

}
