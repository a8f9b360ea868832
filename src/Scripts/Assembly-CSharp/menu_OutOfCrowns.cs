/*
 * Shows the crown shortfall (requested amount minus current hard currency) and offers only a route
 * to the crown shop, with no direct purchase here.
 */
using UnityEngine;
using UnityEngine.UI;

public class menu_OutOfCrowns : GameMenu
{
	public Text m_MessageText;
	
	private int m_MissingCrowns;
	
	public void Setup(int amount)
	{
		m_MissingCrowns = amount - (int)CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
		
		m_MessageText.text =
			"You are missing <size=40><color=#" + ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources) + ">" +
			GameUtil.FormatNumber(m_MissingCrowns) +
			"</color></size> Crowns.\n" +
			"Buy missing Crowns?";
	}
	
	public void ButtonShop()
	{
		CloseMenu();
		VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.gold);
	}
}
