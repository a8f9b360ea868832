/*
 * Shows one pet in an expandable list. Instantiate looks up the pet's static info and returns null
 * for an unknown pet ID; otherwise it loads the prefab and fills the rank stars, upgrade cost and
 * avatar from that info and the pet's level. Toggling the entry passes its list index back to the
 * caller, and the buttons request an upgrade or open the pet collection.
 */
using System;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class expandListItem_Pet : ExpandableListItem
{
    [SerializeField]
    private GameObject m_SelectedIcon;
    [SerializeField]
    private RankStars m_RankStars;
    [SerializeField]
    private Text m_TxtUpgradeCost;
    [SerializeField]
    private Text m_TxtStats;
    [SerializeField]
    private Text m_TxtBonus;
    [SerializeField]
    private SpriteSwapper m_Avatar;
    [SerializeField]
    private SpriteSwapper m_AvatarPetProperty;

    private class attributeObj
    {
        public int value = 0;
        public string name = "";
        public attributeObj(string n, int v)
        {
            name = n;
            value = v;
        }
    }
    private static readonly string[] RARITIES = new string[] { "COMMON", "RARE", "VERY RARE", "MYTHIC", "LEGENDARY" };

    private Pet m_PetData;
    private PetDB.petObj m_PetInfo;
    private Item m_EggData;
    private Action<int> m_Resp;
    private int m_Index;
    private PetDB.petAttributeObj[] m_PetAttributes = new PetDB.petAttributeObj[0];

    public static expandListItem_Pet Instantiate(Pet pet, Action<int> resp, int index)
    {
        PetDB.petObj petInfo = PetDB.GetPetInfo(pet.petID);
        if (petInfo == null)
        {
            Debug.LogError("expandListItem_Pet.InstantiatePet: Pet id " + pet.petID + " is not a valid pet id.");
            return null;
        }
         
        expandListItem_Pet instance = Instantiate(Resources.Load<expandListItem_Pet>(ResourcePaths.LISTITEM_PET_RESOURCES_PATH));
        instance.m_PetInfo = petInfo;

        instance.m_Resp = resp;
        instance.m_Index = index;
        // Object name is "Pet_" plus the pet name without spaces plus the pet instance ID.
        instance.name = "Pet_" + instance.m_PetInfo.name.Replace(" ", string.Empty) + pet.id.ToString();
        instance.m_PetData = pet;
        // Rank is level / 10 rounded, and RoundToInt sends halves to the even integer: level 34
        // gives 3, level 35 gives 4, level 25 gives 2. The same rank sets the upgrade cost.
        instance.m_RankStars.SetStars(Mathf.RoundToInt(pet.level / 10f), instance.m_PetInfo.maxStars, true);
        instance.m_TxtUpgradeCost.text = string.Empty + PetDB.GetPetUpgradeCost(pet.petID, Mathf.RoundToInt(pet.level / 10f));
        instance.m_Avatar.SetSprite(ResourcePaths.PATH_PET_ICONS + instance.m_PetInfo.img, false);

        return instance;
    }

    public void ButtonUpgrade()
    {
        // The upgrade request is only sent below level 60, and no response callback is passed.
        if (m_PetData.level < 60)
        {
            ServerManager.Instance.SendMSG_villageUpgradePet(m_PetData.petID, null);
        }
    }

    public void ButtonCollection()
    {
        FindObjectOfType<menu_HeroCollections>().OpenPetCollection();
    }

    public void ToggleState()
    {
        base.ToggleState();
        // The index is the one given at creation, so the caller can tell which entry was toggled.
        m_Resp(m_Index);
    }
}
