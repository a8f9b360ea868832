/*
 * A pet list item shows either an owned pet (a Pet plus its PetDB info) or an egg (an Item). IsEgg
 * decides which by checking which data field is set, and most getters branch on it. When the data
 * they need is missing, they log an error and return 0 or an empty string. Stars always come from
 * the pet level divided by ten and rounded. Equip and UnEquip change the local unitID first and
 * then send a server message with no callback.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Pet : MonoBehaviour
{
    [SerializeField]
    private GameObject m_SelectedIcon;

    [SerializeField]
    private RankStars m_RankStars;

    [SerializeField]
    private SpriteSwapper m_Img;

    [SerializeField]
    private SpriteSwapper m_TileImg;

    /// <summary>
    /// Indexed by property minus one, so property 1 uses element 0. The array needs an entry for
    /// the highest property id in use.
    /// </summary>
    [SerializeField]
    private Sprite[] m_TileTypeImages = new Sprite[0];

    private Pet m_PetData;

    private PetDB.petObj m_PetInfo;

    private Item m_EggData;

    private PetDB.petAttributeObj[] m_PetAttributes = new PetDB.petAttributeObj[] { };

    /// <summary>
    /// Eggs index this by their rarity directly. Pets index it by maxStars minus 2, so maxStars 4
    /// gives index 2, "VERY RARE".
    /// </summary>
    private static readonly string[] RARITIES = { "COMMON", "RARE", "VERY RARE", "MYTHIC", "LEGENDARY" };

    /// <summary>
    /// GetAffinity looks ids up with the indexer, so an id outside 0 to 6 throws
    /// KeyNotFoundException. Ids 0 and 6 both map to "none".
    /// </summary>
    private static Dictionary<int, string> propertyIdToString = new Dictionary<int, string>() { {0, "none" }, { 1, "Wyld" }, { 2, "Dark" }, { 3, "Gaea" }, { 4, "Mirror" }, { 5, "Elemental" }, {6, "none" } };

    public static listItem_Pet InstantiatePet(Pet pet)
    {
        // An unknown pet id returns null before any prefab is created, so callers must check for
        // null.
        PetDB.petObj petInfo = PetDB.GetPetInfo(pet.petID);

        if (petInfo == null)
        {
            Debug.LogError("listItem_Pet.InstantiatePet: Pet id " + pet.petID + " is not a valid pet id.");
            return null;
        }

        listItem_Pet obj = Instantiate(Resources.Load<listItem_Pet>("UI/ListItems/listItem_Pet"));
        obj.m_PetInfo = petInfo;
        // Spaces are removed from the pet name and the pet's id is appended, so "Fire Fox" with id
        // 12 becomes "Pet_FireFox12".
        obj.name = "Pet_" + obj.m_PetInfo.name.Replace(" ", string.Empty) + pet.id;
        obj.m_PetData = pet;
        // Mathf.RoundToInt rounds halves to even, so level 25 gives 2 stars and level 35 gives 4.
        obj.m_RankStars.SetStars(Mathf.RoundToInt(pet.level / 10.0f), obj.m_PetInfo.maxStars);
        obj.SetSelected(false);
        // Needs a property of at least 1, because property 1 maps to the first tile sprite.
        obj.m_TileImg.SetSprite(obj.m_TileTypeImages[obj.m_PetInfo.property-1]);
        if (obj.m_PetInfo.img != null)
        {
            // When img is null, the prefab's default sprite stays in place.
            obj.m_Img.SetSprite(ResourcePaths.PATH_PET_ICONS + obj.m_PetInfo.img);
        }
        return obj;
    }

    public static listItem_Pet InstantiateEgg(Item egg)
    {
        listItem_Pet obj = Instantiate(Resources.Load<listItem_Pet>("UI/ListItems/listItem_Pet"));
        obj.name = "Egg_" + egg.name.Replace(" ", string.Empty) + egg.ID;
        obj.m_EggData = egg;

        obj.SetSelected(false);
        obj.m_RankStars.SetStars(0, 0, true);
        obj.m_Img.SetSprite(ResourcePaths.PATH_PET_ICONS + egg.img);

        return obj;
    }

    /// <summary>
    /// Builds a new instance from the same data through the factories, so the selection is not
    /// copied; both factories deselect.
    /// </summary>
    public listItem_Pet Clone()
    {
        if (IsEgg())
        {
            return InstantiateEgg(m_EggData);
        }
        else if (m_PetData != null)
        {
            return InstantiatePet(m_PetData);
        }
        else
        {
            Debug.LogError(name + "." + GetType().Name + ".ClonePetItem: Egg and pet data are both null.");
            return null;
        }
    }

    /// <summary>
    /// Refreshes this instance in place. An unknown id leaves it unchanged. Unlike InstantiatePet,
    /// it does not set the tile sprite.
    /// </summary>
    public void UpdatePet(Pet pet)
    {
        PetDB.petObj petInfo = PetDB.GetPetInfo(pet.petID);

        if (petInfo == null)
        {
            Debug.LogError("listItem_Pet.Update: Pet id " + pet.petID + " is not a valid pet id.");
            return;
        }

        m_PetInfo = petInfo;
        name = "Pet_" + m_PetInfo.name.Replace(" ", string.Empty) + pet.id;
        m_PetData = pet;
        m_RankStars.SetStars(Mathf.RoundToInt(pet.level / 10.0f), m_PetInfo.maxStars, true);
        SetSelected(false);
        if (m_PetInfo.img != null)
        {
            m_Img.SetSprite(ResourcePaths.PATH_PET_ICONS + m_PetInfo.img);
        }
    }

    public void UnEquip(int unitId)
    {
        // Set before the server call so IsEquipped and IsEquippedBy change at once. The message
        // sends GetId(), which is the petID.
        m_PetData.unitID = 0;

        ServerManager.Instance.SendMSG_villageUnequipPet(GetId(), unitId, null);
    }

    public void Equip(int unitId)
    {
        m_PetData.unitID = unitId;

        ServerManager.Instance.SendMSG_villageEquipPet(GetId(), unitId, null);
    }

    public bool IsEgg()
    {
        // An item that holds both egg and pet data counts as a pet.
        return m_EggData != null && m_PetData == null;
    }

    public bool IsEquipped()
    {
        return m_PetData != null && m_PetData.unitID > 0;
    }

    public int GetId()
    {
        if (IsEgg())
        {
            return m_EggData.ID;
        }
        else if (m_PetData == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetId: Pet data is null");
            return 0;
        }
        return m_PetData.petID;
    }

    public int GetPetId()
    {
        if (IsEgg())
        {
            // For eggs this returns the egg's rarity rather than an id.
            return m_EggData.rarity;
        }
        if (m_PetData == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetPetId: Pet data is null");
            return 0;
        }
        return m_PetData.petID;
    }

    public int GetStars()
    {
        // Has no egg branch, so for an egg it logs and returns 0.
        if (m_PetData == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetStars: Pet data is null");
            return 0;
        }
        return Mathf.RoundToInt(m_PetData.level / 10.0f);
    }

    public int GetMaxStars()
    {
        if (m_PetInfo == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetMaxStars: Pet info is null");
            return 0;
        }
        return m_PetInfo.maxStars;
    }

    public string GetName()
    {
        if (IsEgg())
        {
            return m_EggData.name;
        }
        else if (m_PetInfo == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetName: Pet info is null");
            return string.Empty;
        }
        return m_PetInfo.name;
    }

	public string GetResourceName()
	{
		if (IsEgg())
		{
			return m_EggData.img;
		}
		else if (m_PetInfo == null)
		{
			Debug.LogError(name + "." + GetType().Name + ".GetResourceName: Pet info is null");
			return string.Empty;
		}
		return m_PetInfo.img;
	}

    public int GetUpgradeCost()
    {
        if (IsEgg())
        {
            return 0;
        }
        else if (m_PetData == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetUpgradeCost: Pet data is null");
            return 0;
        }
        // The cost comes from PetDB, keyed by petID and the current star count.
        return PetDB.GetPetUpgradeCost(GetPetId(), GetStars());
    }

    public string GetRarity()
    {
        if (IsEgg())
        {
            return RARITIES[m_EggData.rarity];
        }
        return RARITIES[GetMaxStars()-2];
    }

    public string GetAffinity()
    {
        return propertyIdToString[GetPropertyId()];
    }

    public int GetPropertyId()
    {
        if (IsEgg())
        {
            return m_EggData.property;
        }
        else if (m_PetInfo == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetPropertyId: Pet info is null");
            return 0;
        }
        return m_PetInfo.property;
    }

    public int GetValue()
    {
        if (IsEgg())
        {
            return 0;
        }
        else if (m_PetInfo == null)
        {
            Debug.LogError(name + "." + GetType().Name + ".GetValue: Pet info is null");
            return 0;
        }
        // Value is half of costModifier plus petMod for each star above one. For example,
        // costModifier 100, petMod 20 and 3 stars give 0.5 × (100 + 40) = 70.
        return Mathf.RoundToInt(0.5f * (m_PetInfo.costModifier + (m_PetInfo.petMod * (this.GetStars() - 1))));
    }

    public bool IsEquippedBy(int unitId)
    {
        return (!IsEgg() && m_PetData.unitID == unitId);
    }

    public PetDB.petAttributeObj[] GetPetAttributes()
    {
        return m_PetAttributes;
    }

    //Returns the sum of all pet modifier attributes.
    public PetDB.petAttributeObj CalculatPetAttributeSum()
    {
        // Adds each stat field over every attribute entry. An empty array returns the freshly
        // constructed object.
        PetDB.petAttributeObj result = new PetDB.petAttributeObj();
        for (int i = 0; i < m_PetAttributes.Length; i++)
        {
            result.hp += m_PetAttributes[i].hp;
            result.att += m_PetAttributes[i].att;
            result.spd += m_PetAttributes[i].spd;
            result.def += m_PetAttributes[i].def;
            result.crit += m_PetAttributes[i].crit;
            result.critDmg += m_PetAttributes[i].critDmg;
            result.special += m_PetAttributes[i].special;
            result.penetration += m_PetAttributes[i].penetration;
        }
        return result;
    }

    public string GetPropertyIconPath()
    {
        // The affinity name plus " icon" is resolved through GSProperties, and the result is
        // appended to the icon folder path.
        return ResourcePaths.PATH_PROPERTY_TYPE_ICONS + GSProperties.ByIdAsString(GetAffinity() + " icon");
    }

    public void SetSelected(bool b)
    {
        m_SelectedIcon.SetActive(b);
    }
}
