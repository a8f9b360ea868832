/*
 * Shows how many egg items the current user holds as a coloured count; toggling the entry reports
 * its list index to the caller, and its button opens the pet collection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class expandListItem_PetEggs : ExpandableListItem
{
    public Text m_TxtEggCount;

    public int m_Index = 0;

    private Action<int> m_Resp;

    public static expandListItem_PetEggs Instantiate(Action<int> resp,int index)
    {
        expandListItem_PetEggs instance = Instantiate(Resources.Load<expandListItem_PetEggs>(ResourcePaths.LISTITEM_PETEGGS_RESOURCES_PATH));
        instance.m_Index = index;
        instance.m_Resp = resp;
        // The count is read once, when the entry is created.
        instance.m_TxtEggCount.text = "<color=#55FFEBFF>" + BlitzHelper.currentUser.GetItemCategoryCount((int)ItemCategory.Egg) + " </color> eggs waiting";
        return instance;
    }

    public void ToggleState()
    {
        base.ToggleState();
        m_Resp(m_Index);
    }

    public void ButtonCollection()
    {
        FindObjectOfType<menu_HeroCollections>().OpenPetCollection();
    }
}
