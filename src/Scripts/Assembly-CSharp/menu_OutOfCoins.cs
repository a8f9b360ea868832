/*
 * Tells the player how many coins they lack and offers to buy exactly that shortfall with crowns.
 * Setup computes the shortfall and its crown price, and must run before ButtonBuyCoins uses them.
 * The purchase callback closes the menu whatever the response says.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class menu_OutOfCoins : GameMenu
{
	public Text m_MessageText;
	public Text m_CrownCostText;

	private static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per coin";

	private int m_MissingCoins;
	private int m_CrownCost;
	
	public void Setup(int amount)
	{
		// Shortfall is requested amount minus current soft currency: 1000 requested with 250 held
		// gives 750.
		m_MissingCoins = amount - (int)CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);
		
		m_MessageText.text = "You are missing <size=40><color=#" + ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources) + ">" + GameUtil.FormatNumber(m_MissingCoins) + "</color></size> Coins.\n" +
			"Buy missing Coins?";

		// The price is rounded up: 750 coins at 0.01 crowns per coin is 7.5, charged as 8.
		m_CrownCost = Mathf.CeilToInt(m_MissingCoins * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
		m_CrownCostText.text = GameUtil.FormatNumber(m_CrownCost);
		m_CrownCostText.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost) ? Color.white : ColorConstants.outOfResources;
	}
	
	public void ButtonBuyCoins()
	{
		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost, true))
		{
			return;
		}
		
		LoadingManager.Instance.ShowSmallLoad();
		
		ServerManager.Instance.SendMSG_buyCoins(m_MissingCoins, OnCoinsPurchased);
	}
	
	public void ButtonShop()
	{
		CloseMenu();
		VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.coins);
	}
	
	private void OnCoinsPurchased(ServerObj_Response response)
	{
		CloseMenu();
		LoadingManager.Instance.HideSmallLoad();
	}
}
