/*
 * Static definition of a pet item: its identity, rarity, art and the skill ID it grants. The skill
 * is found through GSSkill.BySkillID on first access and cached per instance. ByItemID builds a
 * static item-ID index from the loaded rows once. Rarity gives both a display colour, via
 * GSCharacter's rarity number, and an icon sprite name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class GSPet : GSStaticData<GSPet>
{
    public int itemID;
    public string name;
    public string race;
    public string rarity;
    public string skill; // an acutal skill ID
    public string image;
    public string prefab;
    public float prefabYOffset;

    private GSSkill _staticSkill;
    [JsonIgnore]
    public GSSkill staticSkill
    {
        get
        {
            // A failed lookup is not cached, so each later access looks again and logs again.
            if (_staticSkill == null)
            {
                List<GSSkill> skillsWithID = GSSkill.BySkillID(skill, false);
                if (skillsWithID == null || skillsWithID.Count < 1)
                {
                    Debug.LogError("GSPet: no skill found for skillID: " + skill);
                    return null;
                }

                if (skillsWithID.Count > 1)
                    Debug.LogWarning("GSPet: skill " + skill + " has more than 1 awaken level, which pets can't use.");

                // Only the first row for the skill ID is used; other awaken levels are ignored.
                _staticSkill = skillsWithID[0];
            }
            return _staticSkill;
        }
    }

    [JsonIgnore]
    public Color rarityColor
    {
        get
        {
            int rarityNumber = GSCharacter.rarityNumberForName(rarity);
            Color color = ColorConstants.RarityColor(rarityNumber);
            return color;
        }
    }

    [JsonIgnore]
    public string rarityIcon
    {
        get
        {
            // Title-cases the rarity in the current thread culture and strips spaces, so "super
            // rare" becomes "Ico_Rarity_SuperRare".
            return "Ico_Rarity_" + Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarity).Replace(" ", string.Empty);
        }
    }

    public static string iconForStatType(PetStatType stat)
    {
        switch (stat)
        {
            case PetStatType.Attack:
                return "Ico_Stat_Attack";
            case PetStatType.Defense:
                return "Ico_Stat_Def";
            case PetStatType.Speed:
                return "Ico_Stat_Speed";
            case PetStatType.Health:
                return "Ico_Stat_Health";
            case PetStatType.Crit:
                return "Ico_Stat_Crit";
            case PetStatType.CritDamage:
                return "Ico_Stat_CritDmg";
            case PetStatType.Skill:
                return "Ico_Tab_Skills";
            default:
                return null;
        }
    }

    private static Dictionary<int, GSPet> byItemID = null;
    public static GSPet ByItemID(int itemID)
    {
        if (byItemID == null)
        {
            // If data is not loaded yet, this returns null without building the index, so a later
            // call can still build it.
            if(data == null)
            {
                return null;
            }
            byItemID = new Dictionary<int, GSPet>(data.Count);
            foreach (var petItem in data.Values)
            {
                // Rows that share an itemID overwrite each other, so the last one enumerated wins.
                byItemID[petItem.itemID] = petItem;
            }
        }

        if (byItemID.ContainsKey(itemID))
            return byItemID[itemID];

        Debug.LogError("itemID " + itemID + " was not found!");
        return null;
    }

    public GSPet()
    {

    }
}
