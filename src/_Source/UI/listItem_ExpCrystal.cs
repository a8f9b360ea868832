/*
 * Shows one XP item that a unit can consume, and sends the server one consume request per tap
 * while tracking requests not yet answered. Pending uses live in static lists keyed by item id and
 * shared by every cell, so the quantity shown is the known count minus the pending uses. When a
 * server response arrives, its use is removed and a live cell for that item re-reads the count
 * from the user's inventory. Update redraws the quantity every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class listItem_ExpCrystal : MonoBehaviour
{
	/// <summary>
	/// Equality uses a key from a static counter, so List.Remove takes out exactly this request
	/// even when several requests share the same item and exp.
	/// </summary>
	class ExpUse : System.IEquatable<ExpUse>
	{
		public int m_ItemID = -1;
		public int m_Exp;
		public int m_Key = -1;

		public ExpUse(int itemID, int exp)
		{
			m_ItemID = itemID;
			m_Exp = exp;
			m_Key = s_NextExpUseKey;
			s_NextExpUseKey++;
		}

		static int s_NextExpUseKey = 0;

		public bool Equals(ExpUse other)
		{
			if(other == null)
			{
				return false;
			}
			return m_Key == other.m_Key;
		}
	}

	/// <summary>
	/// Maps an item id to the requests sent but not yet answered. AreUsesPending returns true while
	/// any of these lists is non-empty.
	/// </summary>
	static Dictionary<int, List<ExpUse>> s_PendingUses = new Dictionary<int, List<ExpUse>>(5);

	/// <summary>
	/// Holds the enabled cells, registered in OnEnable and removed in OnDisable, so a response only
	/// updates a live cell.
	/// </summary>
	static List<listItem_ExpCrystal> s_ListItems = new List<listItem_ExpCrystal>();

	public static bool AreUsesPending()
	{
		foreach(var uses in s_PendingUses.Values)
		{
			if(uses.Count > 0)
			{
				return true;
			}
		}

		return false;
	}

	UnityEngine.Events.UnityAction<int> m_UsePotionAction;

	int m_UnitID;
	int m_ItemID;

	int m_Quantity;

	public Button m_Button;
	public Text m_TxtQuantity;
	public Text m_TxtName;
	public Text m_TxtDesc;
	public Image m_ImgExp;
	public SpriteSwapper m_ImgSwapper;
	public GameObject m_TutGlow;

	float m_ts;

	int m_ExpAmount;
	int m_DisplayQuantity = -1;

	public static listItem_ExpCrystal Instantiate(int unitID, int itemID, int q, UnityEngine.Events.UnityAction<int> usePotionAction)
	{
		listItem_ExpCrystal ms = Instantiate(Resources.Load<listItem_ExpCrystal>(ResourcePaths.LISTITEM_EXPCRYSTAL_RESOURCES_PATH)) as listItem_ExpCrystal;
		ms.Setup(unitID, itemID, q, usePotionAction);
		return ms;
	}

	/// <summary>
	/// Runs when the server responds. Only the first enabled cell with that item id gets its
	/// quantity refreshed; the quantity is 0 if the inventory no longer has the item.
	/// </summary>
	static void ExpUseCallback(ExpUse expUse)
	{
		s_PendingUses[expUse.m_ItemID].Remove(expUse);

		listItem_ExpCrystal expListItem = s_ListItems.Find(x => (x.m_ItemID == expUse.m_ItemID));
		if(expListItem != null)
		{
			if(BlitzHelper.currentUser.items.ContainsKey(expUse.m_ItemID))
			{
				expListItem.m_Quantity = BlitzHelper.currentUser.items[expUse.m_ItemID];
			}
			else
			{
				expListItem.m_Quantity = 0;
			}
		}
	}

	public void Setup(int unitID, int itemID, int q, UnityEngine.Events.UnityAction<int> usePotionAction) {
		// -1 matches no real quantity, which forces the next Update to redraw the label.
		m_DisplayQuantity = -1;
		m_UsePotionAction = usePotionAction;
		
		Item i = DB.ItemDB.GetItem(itemID);
		
		m_Quantity = q;
		
		//get exp amount
		m_ExpAmount = 0;
		var ia = DB.ItemDB.GetItemAttributes(itemID);
		foreach (ItemAttribute item in ia) {
			m_ExpAmount += item.val1;
		}
		
		m_TxtName.text = i.name;
		m_TxtDesc.text = "+" + m_ExpAmount + " XP";
		m_UnitID = unitID;
		m_ItemID = itemID;

		if (m_TutGlow != null && IntroTutorialManager.isTutorial) {
            m_TutGlow.gameObject.SetActive(true);
		} else if (m_TutGlow != null) {
            m_TutGlow.gameObject.SetActive(false);
		}

		if (! string.IsNullOrEmpty( i.img ) ) {
			m_ImgSwapper.SetSprite(ResourcePaths.PATH_ITEM_ICONS + i.img);
		}
	}
	
	/// <summary>
	/// A tap does nothing when the unit's exp, plus the exp pending from this item, already reaches
	/// the max level for its rank. It also does nothing when no unpending quantity is left.
	/// Otherwise the use is recorded first, the caller's action receives the exp amount, and then
	/// the request is sent.
	/// </summary>
	public void ButtonPressed() {
		if (m_UnitID >= 0) {

			if(!s_PendingUses.ContainsKey(m_ItemID))
			{
				s_PendingUses.Add(m_ItemID, new List<ExpUse>(10));
			}

			int totalPendingExp = 0;
			foreach(ExpUse use in s_PendingUses[m_ItemID])
			{
				totalPendingExp += use.m_Exp;
			}

			var maxLevel = DB.Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);
			
			if(GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].exp + totalPendingExp) >= maxLevel) {
				return;
			}

			// For example, with a quantity of 5 and 2 requests pending, 3 more taps are allowed.
			if(m_Quantity - s_PendingUses[m_ItemID].Count > 0)
			{
				var expUse = new ExpUse(m_ItemID, m_ExpAmount);
				s_PendingUses[m_ItemID].Add(expUse);

				m_UsePotionAction(m_ExpAmount);

				System.Action<ServerObjects.ServerObj_Response> expUseResponse = (ServerObjects.ServerObj_Response x) => { ExpUseCallback(expUse); };
				ServerManager.Instance.SendMSG_villageConsumeUnitEXPItem(m_UnitID, m_ItemID, expUseResponse);
			}
		}
	}

	void OnEnable()
	{
		s_ListItems.Add(this);
	}

	void OnDisable()
	{
		s_ListItems.Remove(this);
	}

	/// <summary>
	/// Skips the update when the value is unchanged. A negative value is clamped to 0, which greys
	/// out the icon and text and disables the button.
	/// </summary>
	void SetQuantityText(int quantity)
	{
		if(m_DisplayQuantity == quantity)
		{
			return;
		}

		m_DisplayQuantity = Mathf.Max(quantity, 0);

		m_TxtQuantity.text = "x" + m_DisplayQuantity.ToString();
		if(m_DisplayQuantity == 0)
		{
			m_Button.interactable = false;
			m_ImgExp.color = Color.grey;
			m_TxtQuantity.color = Color.grey;
		}
		else
		{
			m_Button.interactable = true;
			m_ImgExp.color = Color.white;
			m_TxtQuantity.color = Color.white;
		}
	}

	void UpdateQuantity()
	{
		SetQuantityText(m_Quantity - s_PendingUses[m_ItemID].Count);
	}

	void Update()
	{
		// Ensures this item's pending list exists before UpdateQuantity indexes it.
		if(!s_PendingUses.ContainsKey(m_ItemID))
		{
			s_PendingUses.Add(m_ItemID, new List<ExpUse>(10));
		}

		UpdateQuantity();
	}
}
