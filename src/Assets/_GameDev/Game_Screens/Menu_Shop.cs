/*
 * Shop popups: a confirm dialog for buying hero tokens, a not-enough-currency prompt, a pack
 * preview that starts an in-app purchase, and a full-screen sequence that plays back granted
 * rewards. Each popup gets its data and its owning menu_Shop through Setup, and button handlers
 * then pass work back to that shop or to IAPPurchaser. A finished pack purchase reaches
 * PurchaseResponse, which gives the server response to menu_ShowRewards.ShowRewards. That opens
 * the rewards menu asynchronously and runs a coroutine that shows crowns, coins, items and units
 * in turn. When the sequence ends, its callback refreshes the shop's pack list and closes the
 * preview.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using VALBEVIK;
using Spine.Unity;
using ServerObjects;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using DB;

/// <summary>
/// Confirm dialog for one daily hero-token deal; it copies texts and progress from the shop list
/// item it was opened from and decides whether buying is allowed.
/// </summary>
public class menu_ShopBuyConfirmHeroes : GameMenu
{
    [SerializeField] private Text txtRankProgress;
    [SerializeField] private Text txtRarity;
    [SerializeField] private Text txtDesc;
    [SerializeField] private Text txtCost;
    [SerializeField] private Text txtItemName;
    [SerializeField] private Text txtAvailableQ;
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField] private SpriteSwapper imgCurrencyType;
    [SerializeField] private ProgressBarBehaviour rankProgressBar;
    [SerializeField] private Button buttonBuy;
    [SerializeField] private Image imgRarityBanner;
    [SerializeField] private RectTransform flyTarget;
    [SerializeField] private Sprite[] imageRefRarity;

    [SerializeField] private SkeletonGraphic buyHeroSkeletonAnim;
	
    /// <summary>
    /// The list item this dialog mirrors; UpdateValues reads its texts, progress bar and character,
    /// so it must be set before UpdateValues runs.
    /// </summary>
    private Shop_HeroDealItem m_StoreObj;
    private menu_Shop shopParent;

    /// <summary>
    /// Stores the parent and item before calling UpdateValues, because that method reads both; the
    /// buy skeleton starts hidden so it appears only after a purchase.
    /// </summary>
    public void Setup(Shop_HeroDealItem aStoreObj, menu_Shop myParent)
    {
        // turn off skeleton
        buyHeroSkeletonAnim.gameObject.SetActive(false);

        ZoopAnimation.StartZoop(gameObject, true);
        shopParent = myParent;
        // Reset to empty here; UpdateValues then sets it to the list item's fill target.
        rankProgressBar.SetCurrentFill(0);
        m_StoreObj = aStoreObj;
        UpdateValues(false);
        m_CharacterPortrait.Initialize(aStoreObj.GetCharacter());
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Gives 0 when the dialog has no item or the item has no character, so callers get a value
    /// even before Setup.
    /// </summary>
    public int GetSelectedClassID()
    {
        if(m_StoreObj != null && m_StoreObj.GetCharacter() != null)
            return m_StoreObj.GetCharacter().classID;
        return 0;
    }

    /// <summary>
    /// Turns the buy button on first, then any one of three checks can turn it off again: rank
    /// progress full, daily token limit used up, or not enough currency. With postPurchase true it
    /// also plays the purchase feedback.
    /// </summary>
    public void UpdateValues(bool postPurchase)
    {
        buttonBuy.interactable = true;

        txtItemName.text = m_StoreObj.txtName.text;
        txtRankProgress.text = m_StoreObj.txtRankProgress.text;

        // Tokens left today are the rarity's daily maximum minus what this user already bought for
        // this class; for example a limit of 5 with 2 bought leaves 3.
        int availableQ = StoreDB.GetHeroRarityDayLimit(m_StoreObj.GetCharacter().rarity).maxQ - BlitzHelper.currentUser.dailyShopHero.GetBoughtQ(m_StoreObj.GetCharacter().classID);

        rankProgressBar.SetCurrentFill(m_StoreObj.progressBar.CurrentFillTarget);
        // A fill target of 1 or more means rank progress is full, so no more tokens can be bought.
        if(m_StoreObj.progressBar.CurrentFillTarget >= 1)
            buttonBuy.interactable = false;

        if (postPurchase)
        {
            // Trigger sound effect
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_newitems_herotokens");
            
            // Start flying heroes post unit upgrades.
            SpriteFlyer.CreateFlyingHeroPiece(SpriteFlyer.FlyerAnimType.HeroPieceBuyAnim, m_CharacterPortrait.transform, flyTarget, 1, m_StoreObj.GetCharacter());

            //Punch hero-portrait
            m_CharacterPortrait.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 1f), 0.2f);

            // skeleton
            buyHeroSkeletonAnim.gameObject.SetActive(true);
            // Starts the non-looping frame animation on track 0, replacing whatever was playing
            // there.
            buyHeroSkeletonAnim.AnimationState.SetAnimation(0, "Hero_Frame", false);
            buyHeroSkeletonAnim.AnimationState.Update(0);
        }

        txtAvailableQ.text = "Hero tokens available: <color=#01fe73> x" + availableQ + " </color>";
        // At zero or below, the count is shown in red and buying is blocked.
        if(availableQ <= 0)
        {
            txtAvailableQ.text = "Hero tokens available: <color=#FF5F5FFF> x" + availableQ + " </color>";
            buttonBuy.interactable = false;
        }
        txtRarity.text = m_StoreObj.txtRarity.text;
        // Rarity values start at 1, so rarity 1 uses element 0 of imageRefRarity.
        imgRarityBanner.sprite = imageRefRarity[m_StoreObj.GetCharacter().rarity-1];

        // find cost and set texts
        StoreDB.StoreRarityRate data = StoreDB.GetRarityData(m_StoreObj.GetCharacter().rarity);
        txtCost.text = data.cost.ToString();

        // The rarity's currencyID is cast to the user resource type so the affordability check
        // uses the matching balance.
        bool isAfford = BlitzHelper.currentUser.UserHasResources((LocalUser.UserResoureType)data.currencyID, data.cost) ? true : false;
        Color color = Color.white;
        
        // Only the coins currency id gets the coin icon; any other id shows crowns.
        if (data.currencyID == (int)LocalUser.UserResoureType.coins)
            imgCurrencyType.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY+"UI_Eco_Coin");
        else
            imgCurrencyType.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY+"UI_Eco_Crowns");
        // Unaffordable deals block the buy button and show the cost in red; otherwise the cost
        // stays white.
        if (!isAfford)
        {
            buttonBuy.interactable = false;
            ColorUtility.TryParseHtmlString("#FF6161FF", out color);
        }

        txtCost.color = color;
    }

    /// <summary>
    /// The purchase goes through the parent shop, and only when the shop is not already waiting on
    /// the server, so extra taps during a request do nothing.
    /// </summary>
    public void ButtonBuyConfirm()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (!shopParent.IsWaitingForServer)
            shopParent.BuyDailyHeroConfirmed(m_StoreObj.GetCharacter().classID);
    }

    /// <summary>
    /// Plays the back sound and animates the dialog out.
    /// </summary>
    public override void CloseMenu()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);

        ZoopAnimation.StartZoop(gameObject, false);
    }
}
public class menu_ShopBuyFailed : GameMenu
{
    /// <summary>
    /// Only makes the popup visible.
    /// </summary>
    public void Setup()
    {
        gameObject.SetActive(true);
        
    }

    public void ButtonRetryPurchase()
    {
        Debug.LogError("this button does nothing");
    }

    public void ButtonContactSupport()
    {
        Debug.LogError("this button does nothing");
    }
}
public class menu_ShopBuySuccess : GameMenu {
}
/// <summary>
/// Prompt shown when the player lacks the currency for a shop item; it states how much is missing
/// and can send the player to the currency category of the shop.
/// </summary>
public class menu_ShopOOR : GameMenu
{
    [SerializeField]
    private Text txtDesc;
    [SerializeField]
    private Text txtHeader;
    [SerializeField]
    private Text TxtButtonLCost;
    [SerializeField]
    private Text TxtButtonR;
    [SerializeField]
    private Text TxtButtonLHeader;
    [SerializeField]
    private Text TxtButtonRHeader;
    [SerializeField]
    private GameObject buttLeft;
    [SerializeField]
    private SpriteSwapper imgButtonLCurrency;
    [SerializeField]
    private SpriteSwapper itemAvatar;

    private menu_Shop shopParent;
    /// <summary>
    /// Store item bought by ButtonBuyMissing; while it is null that button only closes the prompt.
    /// </summary>
    private StoreDB.StoreObj leftButtonStoreItem = null;

    public void Setup(listItem_Shop selectedItem, menu_Shop myParent)
    {
        ZoopAnimation.StartZoop(gameObject, true);
        // Key is the item's currency type and Value is its price.
        KeyValuePair<int, int> item = StoreDB.GetStoreItemCost(selectedItem.m_StoreObj.craftingID);
        shopParent = myParent;

        buttLeft.gameObject.SetActive(true);

				// Missing amount is price minus current balance; for example a price of 500 crowns
				// with 320 held gives 180. Currency types other than gold and coins leave it at 0.
				int currencyComparer = 0;
				if(item.Key == (int)LocalUser.UserResoureType.gold)
					currencyComparer = item.Value - (int)CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
				if(item.Key == (int)LocalUser.UserResoureType.coins)
					currencyComparer = item.Value - (int)CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);
        // Any currency that is not coins is labelled Crowns.
        string typeOfCurrency = (item.Key == (int)LocalUser.UserResoureType.coins)?"Coins":"Crowns";
        txtHeader.text = "NOT ENOUGH " + typeOfCurrency.ToUpper();
        TxtButtonLHeader.text = "Buys " + currencyComparer + " " + typeOfCurrency + "!";
        TxtButtonRHeader.text = "Go to the Shop " + typeOfCurrency;
        TxtButtonR.text = typeOfCurrency;
        txtDesc.text = "Since this costs <color=\"#FF6161FF\">" + item.Value + "</color> " + typeOfCurrency + ", you need " +
            "<color=\"#FF6161FF\">" + currencyComparer + "</color> more " + typeOfCurrency + " to buy this item.";
        gameObject.SetActive(true);

        // The avatar sprite is only swapped when the item has an image name, otherwise the
        // previous sprite stays.
        if (selectedItem.m_StoreObj.image != null)
            itemAvatar.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + selectedItem.m_StoreObj.image);

        bool showButton = false;
        if (!showButton)
        {
            buttLeft.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Closes the prompt whether or not a purchase was started.
    /// </summary>
    public void ButtonBuyMissing()
    {
        if (leftButtonStoreItem != null)
            shopParent.BuyItem(leftButtonStoreItem);
        CloseMenu();
    }

    /// <summary>
    /// Switches the owning shop to the currencies category before closing this prompt.
    /// </summary>
    public void ButtonGotoShop()
    {
		shopParent.SetMenuState(menu_Shop.StoreCategory.currencies,false);
        CloseMenu();
    }

    public override void CloseMenu()
    {
		ZoopAnimation.StartZoop(gameObject, false);
    }

}
/// <summary>
/// Preview for a real-money pack: lists its contents in one or two rows, can show a hero, counts
/// down the offer time and starts the platform purchase.
/// </summary>
public class menu_ShopPackPreview : GameMenu
{
	[SerializeField] Text m_TxtItemName;
	[SerializeField] Text m_TxtTimeLeft;
    [SerializeField] GameObject m_BoxTextTimeLeft;
	[SerializeField] Text m_TxtCost;
    [SerializeField] Text m_TxtBonusValue;
    [SerializeField] GameObject m_BonusValueContainer;
    [SerializeField] Button m_ButtBuy;
    [SerializeField] SpriteSwapper m_ItemIcon;
	/// <summary>
	/// Seconds left on the offer; Update counts it down once Setup is done.
	/// </summary>
	float m_TimeLeft;
	/// <summary>
	/// Keeps Update from running the countdown before Setup has filled in the texts.
	/// </summary>
	bool m_SetupDone = false;
	/// <summary>
	/// iOS product data; BuyIAP uses it in preference to the Android data when both are set.
	/// </summary>
	StoreDB.IAPIOS m_IAPObj = null;
	StoreDB.IAPAndroid m_IAPAndroid = null;
	const string timeLeftColor = "EF6C6CFF";
	StoreDB.StoreObj m_SelectedStoreObj = null;
    [SerializeField] HorizontalLayoutGroup layoutGroupTop;
    [SerializeField] HorizontalLayoutGroup layoutGroupBottom;
    /// <summary>
    /// Start position of the top row, saved on the first Setup so it can be restored when a later
    /// pack needs two rows; zero means not saved yet.
    /// </summary>
    private Vector2 layoutGroupTopStartAnchorPos = Vector2.zero;
	private Vector3 layoutGroupTopStartLocalPos = Vector2.zero;

	/// <summary>
	/// Seconds until the buy button is turned back on after a tap.
	/// </summary>
	float bAliveCount;

	/// <summary>
	/// Closes the preview whenever the intro tutorial is active, then runs the offer countdown and
	/// the buy-button timer.
	/// </summary>
	private void Update(){

        if ((IntroTutorialManager.isTutorial)){
            CloseMenu();
        }

        if (m_SetupDone){
			if (m_TimeLeft > 0) {
				m_TimeLeft -= Time.deltaTime;
				// The remaining time is cut to whole seconds before formatting.
				m_TxtTimeLeft.text = "ENDS IN: <color=#"+timeLeftColor+"> " + TimeStringConverter.SecToString((int)m_TimeLeft,TimeStringConverter.timeFormat.dayHourMinSec_Letters)+"</color>";
				// Once the countdown crosses zero this text stays, because the outer check no
				// longer passes.
				if (m_TimeLeft <= 0) {
					m_TxtTimeLeft.text = "Last Chance!";
				}
			}
		}

		// Turns the button back on 0.8 seconds after BuyIAP, even if the store has not answered
		// yet.
		if (bAliveCount > 0) {
			bAliveCount -= Time.deltaTime;
			if (bAliveCount <= 0) {
				m_ButtBuy.interactable = true;
			}
		}
	}

	/// <summary>
	/// timeLeft is in seconds; zero or less hides the countdown box. Product objects passed as null
	/// keep the ones from an earlier Setup.
	/// </summary>
	public void Setup(StoreDB.StoreObj storeObj, int timeLeft, StoreDB.IAPIOS IAPObj = null, StoreDB.IAPAndroid IAPAndroid = null){
		gameObject.SetActive (true);
        m_ButtBuy.interactable = true;

        // The row position is read only once, before any pack moves it.
        if (layoutGroupTopStartAnchorPos == Vector2.zero)
        {
            RectTransform tempRect = layoutGroupTop.GetComponent<RectTransform>();
            layoutGroupTopStartAnchorPos = tempRect.anchoredPosition;
			layoutGroupTopStartLocalPos = tempRect.localPosition;
        }

		if(IAPObj != null){
			m_IAPObj = IAPObj;
		}

		if(IAPAndroid != null){
			m_IAPAndroid = IAPAndroid;
		}

		m_TxtItemName.text = storeObj.name;
		m_SelectedStoreObj = storeObj;

        m_ItemIcon.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + storeObj.image);

        // The bonus banner shows only when the store object has banner text.
        if (!string.IsNullOrEmpty(storeObj.bannerTxt))
        {
            m_BonusValueContainer.SetActive(true);
            m_TxtBonusValue.text = storeObj.bannerTxt;
        }
        else
        {
            m_BonusValueContainer.SetActive(false);
        }
        

        // setup contents
        int heroID = 0;
        // Flattens the pack's crafting entry into item and quantity pairs.
        List<CraftingDB.QuantityChanceItem> qci = CraftingDB.FlattenCraftQC(storeObj.craftingID);
        if(qci != null && qci.Count > 0)
        {
            string debug = "menu_ShopPackPreview.Setup: Pack contents:";
            int rewardCount = 0;
            // First pass counts the rewards that will be shown, so the layout decision below knows
            // the total before any are placed. Category 10 items take their amount from
            // ItemDB.CurrencyAmount, others their maximum quantity, and zero amounts and buffs are
            // skipped.
            foreach (var q in qci)
            {
                debug += "\n" + q.item.name + "(" + q.item.ID + ")";
                int quantity = q.item.category == 10 ? DB.ItemDB.CurrencyAmount(q.item.ID) : q.maxQuantity;
                if (quantity <= 0 || q.item.category == (int)ItemCategory.buffs)
                    continue;
                rewardCount++;
            }
            Debug.Log(debug);

            // Removes the reward entries left from an earlier Setup.
            foreach (Transform obj in layoutGroupTop.transform)
            {
                Destroy(obj.gameObject);
            }
            foreach (Transform obj in layoutGroupBottom.transform)
            {
                Destroy(obj.gameObject);
            }
            int shownCount = 0;
            foreach (var q in qci)
            {
                int quantity = q.item.category == 10 ? DB.ItemDB.CurrencyAmount(q.item.ID) : q.maxQuantity;
                if (quantity <= 0 || q.item.category == (int)ItemCategory.buffs)
                    continue;

                // Check if pack contains a hero
                if (heroID == 0 && q.item.category == (int)ItemCategory.HeroPiece)
                {
                    List<ItemAttribute> itemAttributes = DB.ItemDB.GetItemAttributes(q.item.ID);

                    if (itemAttributes != null)
                        heroID = itemAttributes[0].val1;
                }
                    
                shownCount++;
                // Hero pieces are built with quantity 0; all other rewards show their amount.
                RectTransform item = listItem_SpecialOfferItem.InstantiateAsItem(DB.ItemDB.GetItem(q.item.ID), (q.item.category == (int)ItemCategory.HeroPiece ? 0 : quantity)).GetComponent<RectTransform>();
                // The first three rewards go in the top row and the rest in the bottom row, except
                // that exactly four rewards all stay on top. For example five rewards give three
                // on top and two below.
                item.SetParent((shownCount <= 3 || rewardCount == 4) ? layoutGroupTop.transform : layoutGroupBottom.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localEulerAngles = Vector3.zero;
                item.transform.localPosition = Vector3.zero;
            }
            RectTransform top = layoutGroupTop.GetComponent<RectTransform>();
            // With four rewards or fewer there is only one row, so the top row is moved to y -2;
            // larger packs put it back at the saved start position.
            if(rewardCount <= 4)
            {
                top.anchoredPosition = new Vector2(top.anchoredPosition.x, -2);
				top.localPosition = new Vector3(top.localPosition.x, -2,top.localPosition.z);
            }
            else
            {
                top.anchoredPosition = layoutGroupTopStartAnchorPos;
				top.localPosition = layoutGroupTopStartLocalPos;
            }
        }

        // A pack with a hero shows the shared hero window and hides the item icon.
        if(heroID > 0)
        {
            VillageManager.Instance.m_ShopPreviewHeroWindow.gameObject.SetActive(true);
            m_ItemIcon.gameObject.SetActive(false);
            VillageManager.Instance.m_ShopPreviewHeroWindow.LoadHero(GSCharacter.ByClassID(heroID));
        }
        else
            VillageManager.Instance.m_ShopPreviewHeroWindow.gameObject.SetActive(false);

        m_TimeLeft = timeLeft;
		if(m_TimeLeft <= 0) {
			m_TxtTimeLeft.text = string.Empty;
            m_BoxTextTimeLeft.SetActive(false);
		}

		// The cost label shows the store's localized price string for the product.
		m_TxtCost.text = FindObjectOfType<IAPPurchaser>().GetProductMetadata (IAPAndroid.productID).localizedPriceString;

		// From here on Update may run the countdown.
		m_SetupDone = true;
	}

	public void Button_Buy(){
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		BuyIAP ();
	}

	/// <summary>
	/// Disables the buy button and starts the 0.8 second timer that turns it back on. The iOS
	/// product is bought when set, otherwise the Android one; with neither set no purchase starts.
	/// </summary>
	private void BuyIAP()
	{
		m_ButtBuy.interactable = false;
		bAliveCount = 0.8f;

		if(m_IAPObj != null){
			FindObjectOfType<IAPPurchaser>().BuyConsumable(m_IAPObj.productID, IAPCompleteLocal, IAPFailureLocal);
		} 
		else if(m_IAPAndroid != null){
			FindObjectOfType<IAPPurchaser>().BuyConsumable(m_IAPAndroid.productID, IAPCompleteLocal, IAPFailureLocal);
		}
	}

	/// <summary>
	/// Passes the result on together with the pack that was being previewed.
	/// </summary>
	private void IAPCompleteLocal(Product product)
	{
		listItem_Shop.IAPComplete(product, m_SelectedStoreObj);
	}

	/// <summary>
	/// Turns the button back on at once so the player can try again.
	/// </summary>
	private void IAPFailureLocal(Product product, string productId, string error)
	{
		Debug.LogWarning("[STORE MENU FIXES TEST] IAP failure: cancelled");
		listItem_Shop.IAPFailure(product, productId, error, m_SelectedStoreObj);
		m_ButtBuy.interactable = true;
    }

    /// <summary>
    /// Blocks the buy button while rewards play. Once the reward sequence ends, the callback
    /// reloads the shop's packs tab if a shop is open, turns the button back on and closes the
    /// preview.
    /// </summary>
    public void PurchaseResponse(ServerObj_Response resp)
    {
        m_ButtBuy.interactable = false; // Lock buy buttons until menu is closed.
        menu_ShowRewards.ShowRewards(resp, (b) =>
        {
            if (m_SelectedStoreObj != null)
            {
                // Trigger new buy pack menu. Has to be done here to avoid animating the store while the show rewards menu is opening.
                if (m_SelectedStoreObj.ID == StoreDB.s_NewBuyPackUnicornStoreItemID || m_SelectedStoreObj.ID == StoreDB.s_NewBuyPackRangerStoreItemID)
                {
                    if (FindObjectOfType<menu_Shop>() != null)
                    {
                        // atm, if we have a active menu_Shop in the scene, we need to refresh the items in the store, to show that the 
                        // buy pack is removed
                        FindObjectOfType<menu_Shop>().Setup(menu_Shop.StoreCategory.packs);
                    }
                }
            }
            m_ButtBuy.interactable = true; // Reactive buttons
            if (FindObjectOfType<menu_Shop>() != null)
            {
                FindObjectOfType<menu_Shop>().Setup(menu_Shop.StoreCategory.packs);
            }
            CloseMenu();
        });
    }

	/// <summary>
	/// The hero window belongs to VillageManager rather than this menu, so it is hidden here as
	/// well.
	/// </summary>
	public override void CloseMenu()
	{
		VillageManager.Instance.m_ShopPreviewHeroWindow.gameObject.SetActive(false);
		gameObject.SetActive (false);
	}
}
public partial class menu_ShowRewards : GameMenu
{
    // Reward ui object references
    [SerializeField]
    private SkeletonGraphic m_SkeletonSuccess;
    [SerializeField]
    private RectTransform flySpriteAnchorCoin;
    [SerializeField]
    private RectTransform flySpriteAnchorCrown;
    [SerializeField]
    private RectTransform flySpriteAnchorStamina;
    [SerializeField]
    private SpriteSwapper m_RewardIcon;
    [SerializeField]
    private SpriteSwapper m_HeroPieceIcon;
    [SerializeField]
    private RectTransform m_HeroPieceObject;
    [SerializeField]
    private Image m_BGBlack;
    [SerializeField]
    private Text m_TextQuantity;

    // Internal setup variables.
    private float m_Animtime_blackBGIn = 0.1f;
    private float m_Animtime_blackBGOut = 0.22f;

    // Internal reference class
    private class RewardsToShow
    {
        public int crowns;
        public int coins;
        public List<itemsAddedObj> items = new List<itemsAddedObj>();
        public List<unitDataObj> units = new List<unitDataObj>();
    }

    /// <summary>
    /// Shows only crowns and coins; a zero amount skips that step.
    /// </summary>
    public static void ShowRewards(int crowns, int coins, Action<bool> endCallback = null)
    {
        RewardsToShow showRew = new RewardsToShow();
        showRew.crowns = crowns;
        showRew.coins = coins;

        // Setup runs in the callback once the rewards menu is open, so the rewards gathered here
        // are used after this call returns.
        VillageManager.Instance.OpenMenuAsync<menu_ShowRewards>(VillageManager.MenuType.Menu_ShowRewards, (menu_ShowRewards menu) => { menu.Setup(showRew, endCallback); });
    }

    /// <summary>
    /// Adds up currency by type: gold goes into crowns and coins into coins, for example gold
    /// entries of 50 and 25 give 75 crowns. Other currency types are dropped, and null lists in the
    /// response are skipped.
    /// </summary>
    public static void ShowRewards(ServerObj_Response resp, Action<bool> endCallback = null)
    {
        RewardsToShow showRew = new RewardsToShow();
        if (resp.curAdded != null)
        {
            foreach (currAddedObj crAdded in resp.curAdded)
            {
                if (crAdded.currencyType == (int)LocalUser.UserResoureType.gold)
                    showRew.crowns += crAdded.amount;
                else if (crAdded.currencyType == (int)LocalUser.UserResoureType.coins)
                    showRew.coins += crAdded.amount;
            }
        }
        if (resp.itemsAdded != null)
        {
            showRew.items.AddRange(resp.itemsAdded);
        }
        if (resp.unitsAdded != null)
        {
            // Only the units in unitsAdded are kept; its keys are not used.
            showRew.units.AddRange(resp.unitsAdded.Values);
        }

        VillageManager.Instance.OpenMenuAsync<menu_ShowRewards>(VillageManager.MenuType.Menu_ShowRewards, (menu_ShowRewards menu) => { menu.Setup(showRew, endCallback); });
    }

    /// <summary>
    /// Hides everything from the last run before the sequence starts.
    /// </summary>
    void Setup(RewardsToShow rts, Action<bool> endCallback = null)
    {
        HideAllElements();
        StartCoroutine(ShowRewardSequence(rts, endCallback));
    }

    private void HideAllElements()
    {
        m_SkeletonSuccess.gameObject.SetActive(false);
        flySpriteAnchorCoin.gameObject.SetActive(false);
        flySpriteAnchorCrown.gameObject.SetActive(false);
        flySpriteAnchorStamina.gameObject.SetActive(false);
        m_RewardIcon.gameObject.SetActive(false);
        m_HeroPieceIcon.gameObject.SetActive(false);
        m_HeroPieceObject.gameObject.SetActive(false);

        m_BGBlack.gameObject.SetActive(false);
    }

    /// <summary>
    /// Seconds each reward stays on screen.
    /// </summary>
    private static readonly float REWARD_SHOW_TIME = 1.0f;
    private static readonly int MAX_FLYING_SPRITES = 20;

    /// <summary>
    /// Plays crowns, coins, items and heroes one after the other over the black background,
    /// then invokes endCallback(true) and closes the menu.
    /// </summary>
    private System.Collections.IEnumerator ShowRewardSequence(RewardsToShow rts, Action<bool> endCallback)
    {
        // Black background in.
        float bgAlpha = m_BGBlack.color.a;
        // The background's set alpha is saved, started from transparent and faded to; it is put
        // back at the end so the next run fades to the same value.
        m_BGBlack.color = new Color(m_BGBlack.color.r, m_BGBlack.color.g, m_BGBlack.color.b, 0f);
        m_BGBlack.gameObject.SetActive(true);
        m_BGBlack.DOFade(bgAlpha, m_Animtime_blackBGIn);
        yield return new WaitForSeconds(m_Animtime_blackBGIn);

        if (rts.crowns > 0)
        {
            // The flying crowns start only after the icon has been shown and hidden again.
            yield return StartCoroutine(ShowOneReward(m_RewardIcon, ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Crowns", rts.crowns));
            SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, flySpriteAnchorCrown, FlyerCount(rts.crowns), CurrencyManager.HARD_CURRENCY_TYPE);
        }

        if (rts.coins > 0)
        {
            yield return StartCoroutine(ShowOneReward(m_RewardIcon, ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Coin", rts.coins));
            SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, flySpriteAnchorCoin, FlyerCount(rts.coins), CurrencyManager.SOFT_CURRENCY_TYPE);
        }

        foreach (itemsAddedObj item in rts.items)
        {
            Item itemData = DB.ItemDB.GetItem(item.itemID);
            // Items missing from ItemDB or with a quantity of zero or less are not shown.
            if (itemData == null || item.quantity <= 0)
            {
                continue;
            }

            // A hero piece whose token maps to a character shows that hero's icon in the
            // hero-piece frame.
            if (itemData.category == (int)ItemCategory.HeroPiece && GSCharacter.ByTokenID(itemData.ID) != null)
            {
                yield return StartCoroutine(ShowOneReward(m_HeroPieceIcon, ResourcePaths.PATH_HERO_ICONS + GSCharacter.ByTokenID(itemData.ID).image, item.quantity));
            }
            else if (itemData.category == (int)ItemCategory.Currency)
            {
                // Currency items show the amount per item times the count; for example 100 per
                // item with quantity 3 shows x300.
                yield return StartCoroutine(ShowOneReward(m_RewardIcon, DB.ItemDB.CurrencySpritePath(itemData.ID), DB.ItemDB.CurrencyAmount(itemData.ID) * item.quantity));
            }
            else
            {
                yield return StartCoroutine(ShowOneReward(m_RewardIcon, DB.ItemDB.LoadSpriteImageName(itemData.ID), item.quantity));
                if (itemData.category == (int)ItemCategory.Stamina)
                {
                    // Between 1 and 5 stamina sprites fly, whatever the quantity.
                    SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, transform, flySpriteAnchorStamina, Mathf.Clamp(item.quantity, 1, 5));
                }
            }
        }

        // Units whose class is unknown are skipped; each known one is shown as x1.
        foreach (unitDataObj unit in rts.units)
        {
            GSCharacter c = GSCharacter.ByClassID(unit.classID);
            if (c == null)
            {
                continue;
            }
            yield return StartCoroutine(ShowOneReward(m_RewardIcon, ResourcePaths.PATH_HERO_ICONS + c.image, 1));
        }

        // Black background out.
        m_BGBlack.DOFade(0f, m_Animtime_blackBGOut);
        yield return new WaitForSeconds(m_Animtime_blackBGOut);
        HideAllElements();
        // Puts back the alpha saved at the start.
        m_BGBlack.color = new Color(m_BGBlack.color.r, m_BGBlack.color.g, m_BGBlack.color.b, bgAlpha);

        // The callback runs before the menu closes, so the caller can react while this menu is
        // still open.
        if (endCallback != null)
        {
            endCallback(true);
        }
        CloseMenu();
    }

    /// <summary>
    /// Shows one reward (icon, quantity, success burst) for a moment, then hides it again.
    /// </summary>
    private System.Collections.IEnumerator ShowOneReward(SpriteSwapper icon, string spritePath, int quantity)
    {
        // The hero-piece frame shows only when the hero-piece icon is used.
        bool isHeroPiece = icon == m_HeroPieceIcon;
        m_HeroPieceObject.gameObject.SetActive(isHeroPiece);
        icon.SetSprite(spritePath);
        icon.gameObject.SetActive(true);
        m_TextQuantity.text = "x" + quantity;
        m_TextQuantity.gameObject.SetActive(true);

        m_SkeletonSuccess.gameObject.SetActive(true);
        m_SkeletonSuccess.AnimationState.SetAnimation(0, "In", false);
        icon.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 1f), 0.2f);

        yield return new WaitForSeconds(REWARD_SHOW_TIME);

        icon.gameObject.SetActive(false);
        m_HeroPieceObject.gameObject.SetActive(false);
        m_TextQuantity.gameObject.SetActive(false);
        m_SkeletonSuccess.gameObject.SetActive(false);
    }

    /// <summary>How many sprites fly for an amount of currency.</summary>
    private static int FlyerCount(int amount)
    {
        // One sprite per 30 currency, by integer division, but never fewer than 5 or more than 20;
        // for example 90 gives 5, 300 gives 10 and 1000 gives 20.
        return Mathf.Clamp(amount / 30, 5, MAX_FLYING_SPRITES);
    }
}
