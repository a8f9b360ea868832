/*
 * Lists the user's experience items that can be used on one selected unit, split into general and
 * property-specific scroll lists. Setup clears both lists and creates a listItem_ExpCrystal for
 * each matching owned item, passing UseExpPotion as its use callback. That callback forwards the
 * amount only while the hero collection menu is open. Closing is blocked during the intro
 * tutorial, and both lists are cleared whenever the object is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class menu_ExpItems : GameMenu
{
	public ScrollBox m_ExpItemList;
	public ScrollBox m_ExpItemPropertyList;

	/// <summary>
	/// Kept so ItemsUpdated can rebuild the lists for the same unit.
	/// </summary>
	private Character m_selectedUnit;

	public override void CloseMenu()
	{
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}
		
		// Deactivating after the animation triggers OnDisable, which empties both lists.
		ZoopAnimation.StartZoop(gameObject, false, () => { gameObject.SetActive(false); });
	}
	
	void OnEnable()
	{
	}

	void OnDisable()
	{
		m_ExpItemList.Clear();
		m_ExpItemPropertyList.Clear();
	}

	public void Setup(Character selectedUnit)
	{
		m_ExpItemList.Clear();
		m_ExpItemPropertyList.Clear();

		m_selectedUnit = selectedUnit;
		
		foreach (int itemID in BlitzHelper.currentUser.items.Keys)
		{
			Item tmpItem = DB.ItemDB.GetItem(itemID);

			if (tmpItem.category == (int)UserEquipment.ItemType.ExpItem)
			{
				// correct color
				if (tmpItem.property != (int)DB.ClassDB.Affinity.None
				    && GSCharacter.ByClassID(selectedUnit.classID).affinity != ((DB.ClassDB.Affinity)tmpItem.property).ToString())
				{
					continue;
				}
				
				GameObject tmp = UnityEngine.Object.Instantiate((GameObject)Resources.Load("UI/ListItems/listItem_ExpCrystal"));
				tmp.GetComponent<listItem_ExpCrystal>().Setup(selectedUnit.unitID, itemID, BlitzHelper.currentUser.items[itemID], UseExpPotion);
				Debug.LogWarning("[xp menu] adding xp item: " + tmpItem.ID + " of property" + tmpItem.property);
				
				// Property values above zero go to the property list; all other values go to the
				// general list.
				if (tmpItem.property > 0)
				{
					m_ExpItemPropertyList.AddItem(tmp.GetComponent<RectTransform>());
				}
				else
				{
					m_ExpItemList.AddItem(tmp.GetComponent<RectTransform>());
				}
			}
		}
	}
	
	public override void OnMenuClose()
	{
		// Finds the hero collection menu in the scene and tells it this submenu closed.
		FindObjectOfType<menu_HeroCollections>().SubmenuClosed();
	}

	void UseExpPotion(int expAmount)
	{
		if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection))
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection).UseExpPotion(expAmount);
		}
	}

	/// <summary>
	/// Rebuilds the lists for the last selected unit, and does nothing before the first Setup.
	/// </summary>
	void ItemsUpdated(Dictionary<int, int> newItems, string source)
	{
		if (m_selectedUnit != null)
		{
			Setup(m_selectedUnit);
		}
	}

}
