/*
 * Holds the hero and item slot chosen through Setup and sends an upgrade request for them to the
 * server.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_ItemUpgrader : MonoBehaviour {

	public menu_HeroCollections par;

	public Text txt_L_itemName;
	public Text txt_L_itemLvl;
	public Text txt_R_itemName;
	public Text txt_R_itemLvl;

	/// <summary>
	/// Defaults of -10 make Button_UpgradeItem send nothing until Setup supplies positive IDs.
	/// </summary>
	int unitID = -10;
	int itemSlot = -10;

	public void Setup(int uID, int iSlot) {
		unitID = uID;
		itemSlot = iSlot;
	}

	public void CloseMe() {
		FindObjectOfType<menu_HeroCollections> ().SubmenuClosed ();
		gameObject.SetActive (false);
	}

	public void Button_UpgradeItem() {
		if (unitID > 0 && itemSlot > 0) {
			ServerManager.Instance.SendMSG_upgradeItemSlot (unitID, itemSlot);

		}
	}
}
