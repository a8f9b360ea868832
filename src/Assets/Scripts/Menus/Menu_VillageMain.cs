/*
 * Drives the village main screen's labels for username, currencies, level, PVE stamina and
 * quick-loot stamina, which other code refreshes through the public update methods. The two
 * buttons open the shop and PVP menus asynchronously and configure each menu once it has loaded.
 */
using DB;
using UnityEngine;
using UnityEngine.UI;

public class menu_VillageMain : MonoBehaviour
{
	[SerializeField] private Text txtCrowns;
	[SerializeField] private Text txtCoins;
	[SerializeField] private Text txtUsername;
    [SerializeField] private Text txtUserLevel;
	[SerializeField] private Text txtStaminaPVE;
	[SerializeField] private Text txtQuicklootStamina;
    [SerializeField] private Image userLevelProgressBar;

	private void Start()
	{
		txtUsername.text = BlitzHelper.currentUser.GetUsername();
		// Fills the level label at startup through the same path as later level updates.
		LevelUpdated(BlitzHelper.currentUser.GetLevel(), AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp));

		txtQuicklootStamina.text = Mathf.Floor(Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina()).ToString();
	}

	public void UsernameChanged ()
	{
		txtUsername.text = BlitzHelper.currentUser.GetUsername();
	}

	public void VillageLoadingDone ()
	{
	}

	public void CurrencyUpdated(long crown, long coin)
	{
		txtCrowns.text = "" + crown;
		txtCoins.text = "" + coin;
	}

    /// <summary>
    /// Ignores its parameters: the level shown is recomputed from the current user's exp, and the
    /// progress bar is set to a fixed half fill.
    /// </summary>
    public void LevelUpdated(int lvl, long exp)
    {
		txtUserLevel.text = AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp).ToString ();
		userLevelProgressBar.fillAmount = 0.5f;
    }

	public void StaminaUpdated(float cur, float max)
	{
		// Floors both values; for example, 12.7 and 30 display as "12/30".
		txtStaminaPVE.text = Mathf.Floor(cur) + "/" + Mathf.Floor(max);
	}

    public void QuicklootStaminaUpdated(float quickLootStamina, string source)
    {
		txtQuicklootStamina.text = Mathf.Floor(quickLootStamina).ToString();
    }

	public void Button_OpenShop ()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// Setup runs in the callback, only after OpenMenuAsync has the menu instance, and opens
		// the shop on its deals category.
		VillageManager.Instance.OpenMenuAsync<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu =>
		{
			menu.Setup(menu_Shop.StoreCategory.deals);
		}));
	}

	public void Button_OpenPvp ()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		VillageManager.Instance.OpenMenuAsync<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu =>
		{
			menu.Setup();
		}));
	}
}
