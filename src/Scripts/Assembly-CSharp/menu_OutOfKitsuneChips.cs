/*
 * Prompts for missing kitsune chips and prices the shortfall in crowns. Update recomputes the
 * shortfall every frame from the current quick-loot stamina and closes the menu once nothing is
 * missing. Setup only stores the required amount.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class menu_OutOfKitsuneChips : GameMenu
{
	private static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per kitsune chip";
	
	public Text m_MessageText;
	public Text m_CrownCostText;
	
	private int m_RequiredKitsuneChips;
	private int m_MissingKitsuneChips;
	private int m_CrownCost;
	
	public void Setup(int amount)
	{
		m_RequiredKitsuneChips = amount;
		Update();
	}
	
	public void ButtonBuyKitsuneChips()
	{
		// Recomputes first, so the shortfall and price reflect chips gained since the menu opened;
		// a shortfall of zero or less sends nothing.
		Update();
		if (m_MissingKitsuneChips <= 0 || !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost, true))
		{
			return;
		}
		
		LoadingManager.Instance.ShowSmallLoad();
		
		ServerManager.Instance.SendMSG_buyKitsuneChips(m_MissingKitsuneChips, OnKistuneChipsPurchased);
	}
	
	public void ButtonShop()
	{
		CloseMenu();
		VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.kitsune);
	}
	
	private void OnKistuneChipsPurchased(ServerObj_Response response)
	{
		CloseMenu();
		LoadingManager.Instance.HideSmallLoad();
	}

	/// <summary>
	/// Runs every frame, so chips that regenerate while the menu is open shrink the shown shortfall
	/// and price and eventually close the menu.
	/// </summary>
	private void Update()
	{
		m_MissingKitsuneChips = m_RequiredKitsuneChips - (int)QuickLootStaminaManager.Instance.GetQuickLootStamina();
		m_MessageText.text = "You are missing <size=40><color=#" + ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources) + ">" + GameUtil.FormatNumber(m_MissingKitsuneChips) + "</color></size> Kitsune Chips.\n" +
			"Buy missing Kitsune Chips?";
		// Rounded up, as with coins: 3 chips at 0.5 crowns each is 1.5, charged as 2.
		m_CrownCost = Mathf.CeilToInt(m_MissingKitsuneChips * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
		m_CrownCostText.text = GameUtil.FormatNumber(m_CrownCost);
		m_CrownCostText.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost) ? Color.white : ColorConstants.outOfResources;

		if (m_MissingKitsuneChips <= 0)
		{
			CloseMenu();
		}
	}
}
