/*
 * Runs the store screen: a deals page with daily hero offers and random featured packs, plus list
 * pages of store items loaded from StoreDB, with purchases routed through confirmation submenus to
 * the server. Setup is the entry point; it adjusts the village bars, builds the starting page
 * through SetMenuState and prepares the daily hero deals. SetMenuState tears down and rebuilds the
 * visible page whenever the category changes. The BuyItemConfirmed and BuyDailyHeroConfirmed
 * requests set waitingForServerResponse until their callback runs, and BuyItem and
 * menu_ShopBuyConfirm.ButtonOk check it first. Update counts down the short input lock after the
 * hero deal animation and the hero reset timer.
 */
using System.Collections.Generic;
using System.Linq;
using DB;
using VALBEVIK;
using ServerObjects;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class menu_Shop : GameMenu
{
    /// <summary>
    /// Store item ID that stays usable in the tutorial; while isTutorial is set, BuyItem rejects
    /// any other ID and every other list item gets true as its last Setup argument.
    /// </summary>
    private const int tutStoreKeyID = 90205;
    public StoreCategory CurrentMenuState => m_MenuState;

    /// <summary>
    /// Values start at 1, so a category's int equals the tab number passed to ButtonTabClicked and
    /// its index in categoryToggles and selectionImages plus one.
    /// </summary>
    public enum StoreCategory
    {
        deals = 1,
        keys,
        currencies,
        packs
    }
    [SerializeField] private UnityEngine.UI.Text txtHeroRestTime;

    [SerializeField] private ScrollBox purchasesList;

    [SerializeField] private GameObject panelDeals;

    [SerializeField] private GameObject panelItems;

    [SerializeField] private GameObject[] dots;

    [SerializeField] private Shop_HeroDealItem[] heroDealItems;

    [SerializeField] private menu_ShopBuyConfirm menuConfirmBuy;

    [SerializeField] private menu_ShopBuyFailed menuBuyFail;

    [SerializeField] private menu_ShopOOR menuOOR;

    [SerializeField] private submenu_ShopPotentialSummons potentialSummonsMenu;

    [SerializeField] private menu_ShopBuyConfirmHeroes menuConfrmHeroes;

    [SerializeField] private subMenu_ShopPacksScroller menuPackScroller;

    [SerializeField] private UnityEngine.UI.Button[] categoryToggles;

    /// <summary>
    /// Indexed in step with categoryToggles in SetMenuState, so it must hold at least as many
    /// entries.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Image[] selectionImages;
    public menu_ShopPackPreview menuShopPackPreview;

    /// <summary>
    /// Int copy of the current category; ButtonTabClicked compares against it and BuyItemConfirmed
    /// casts it back to name the category in analytics.
    /// </summary>
    private int currentTab = 1;

    /// <summary>
    /// Seconds left of the lock that SetupHeroDeals sets to 1.3; while positive, tab clicks, list
    /// purchases, hero deal picks and key info are ignored.
    /// </summary>
    private float dailyHeroAnimMenuLockTime = -1f;
    public RectTransform flySpriteAnchorCoin;
    public RectTransform flySpriteAnchorCrown;
    public RectTransform flySpriteAnchorStamina;
    private StoreCategory m_MenuState = StoreCategory.deals;

    /// <summary>
    /// Category SetMenuState last built; it starts at 0, which matches no category, so the first
    /// call always builds.
    /// </summary>
    private int prevSelectedTab;

    private int pickCount;

    /// <summary>
    /// Counted down by Update, which writes it into the reset timer text.
    /// </summary>
    private float heroResetSecondsRemaining;

    private bool waitingForServerResponse;

    /// <summary>
    /// Static, so it is shared by every instance; SetupHeroDeals reloads it from PlayerPrefs on
    /// each call.
    /// </summary>
    private static bool dailyHeroResetAnimPlayed = false;
    public bool tutorialKeyBought;
    public bool isTutorial;
    public bool IsWaitingForServer => waitingForServerResponse;

    private void OnEnable()
    {
        if ((bool)FindObjectOfType<menu_HeroGrid>())
        {
            FindObjectOfType<menu_HeroGrid>().CloseMenu();
        }
    }

    /// <summary>
    /// Also closes the pack preview if its async load has finished, and restores the village bars
    /// that Setup changed.
    /// </summary>
    public override void CloseMenu()
    {
        if(menuShopPackPreview != null)
        {
            menuShopPackPreview.CloseMenu();
        }
        VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false);
        VillageManager.Instance.SetBottomVisible(true);
        base.CloseMenu();
    }

    /// <summary>
    /// forceRefresh and forceToCoinTab both make SetMenuState rebuild even when the category is
    /// unchanged; forceType only picks the starting scroll position.
    /// </summary>
    public void Setup(StoreCategory forceCategory = StoreCategory.deals, bool isTutorial = false, bool forceRefresh = false, LocalUser.UserResoureType forceType = LocalUser.UserResoureType.none, bool forceToCoinTab = false)
    {
        if(menuShopPackPreview == null)
        {
            // The preview is assigned later in this callback and kept hidden, so it can still be
            // null when CloseMenu runs.
            VillageManager.Instance.OpenMenuAsync<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, (menu_ShopPackPreview menu) => {menuShopPackPreview = menu; menu.gameObject.SetActive(false);});
        }
        VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, false, true);
        AudioManager.Instance.PlaySoundAndForget("ui_shop_open");


        this.isTutorial = isTutorial;
        SetMenuState(forceCategory, forceRefresh || forceToCoinTab, forceType);
        if (heroDealItems != null)
        {
            SetupHeroDeals();
        }
        if (BlitzHelper.currentUser.dailyShopHero != null)
        {
            // The reset timestamp becomes seconds left, and Update counts it down from there.
            var remainSeconds = DBTimeHelper.SecondsUntilTimestamp((int)BlitzHelper.currentUser.dailyShopHero.resetTS);
            heroResetSecondsRemaining = remainSeconds;
        }
        LoadingManager.Instance.HideSmallLoad(null);
    }

    /// <summary>
    /// Returns early when storeCat equals the last built category unless forceRefresh is set;
    /// otherwise it hides both panels, clears the list and closes submenus before building the new
    /// page.
    /// </summary>
    public void SetMenuState(StoreCategory storeCat, bool forceRefresh = false, LocalUser.UserResoureType forceType = LocalUser.UserResoureType.none)
    {
        if (storeCat == (StoreCategory)prevSelectedTab && !forceRefresh)
        {
            return;
        }
        currentTab = (int)storeCat;
        m_MenuState = storeCat;
        panelDeals.SetActive(false);
        panelItems.SetActive(false);
        purchasesList.Clear();
        CloseSubmenus();
        // Example: storeCat currencies (3) shows only selectionImages[2].
        for (int j = 0; j < categoryToggles.Length; j++)
        {
            if (storeCat == (StoreCategory)j + 1)
            {
                selectionImages[j].gameObject.SetActive(true);
            }
            else
            {
                selectionImages[j].gameObject.SetActive(false);
            }
        }
        if (storeCat != StoreCategory.deals)
        {
            panelItems.SetActive(true);
            string listItemPath = "UI/listItems/listItem_Shop";
            if (storeCat == StoreCategory.packs)
            {
                listItemPath = "UI/listItems/listItem_ShopPack";
            }
            // Items are fetched by tab number and sorted by their order field.
            List<StoreDB.StoreObj> storeItems = StoreDB.GetStoreItems((int)storeCat);
            storeItems = (from va in storeItems
                          orderby va.order
                          select va).ToList<StoreDB.StoreObj>();
            // The first pass gathers every ID that some item names in hideStoreItemID; the second
            // skips items with those IDs. Example: if item 12 has hideStoreItemID 7, item 7 is not
            // listed.
            List<int> hiddenItemIDs = new List<int>();
            if (storeItems != null)
            {
                foreach (StoreDB.StoreObj storeItem in storeItems)
                {
                    if (storeItem.hideStoreItemID != 0 && !hiddenItemIDs.Contains(storeItem.hideStoreItemID))
                    {
                        hiddenItemIDs.Add(storeItem.hideStoreItemID);
                    }
                }
                foreach (StoreDB.StoreObj storeItem in storeItems)
                {
                    if (!hiddenItemIDs.Contains(storeItem.ID))
                    {
                        // A limitTime of 0 means no limit; a limited item whose timestamp has
                        // passed is skipped.
                        if (storeItem.limitTime != 0 && DBTimeHelper.SecondsUntilTimestamp(storeItem.limitTime) < 0f)
                        {
                            continue;
                        }
                        // Items with an IAP ID are listed only when both the StoreDB IAP entry and
                        // the purchaser's product metadata exist; otherwise they are logged and
                        // skipped.
                        if (storeItem.IAPID > 0)
                        {
                            if (StoreDB.GetAndroidIAP(storeItem.IAPID) == null)
                            {
                                Debug.LogWarning("store item SKIPPING(no storeDB entry):: " + storeItem.name + " iapID: " + storeItem.IAPID.ToString());
                                continue;
                            }
                            ProductMetadata productMetadata = FindObjectOfType<IAPPurchaser>().GetProductMetadata(StoreDB.GetAndroidIAP(storeItem.IAPID).productID);
                            if (productMetadata == null)
                            {
                                Debug.LogWarning("store item SKIPPING(no metadata):: " + storeItem.name + " iapID: " + storeItem.IAPID.ToString());
                                continue;
                            }
                        }
                        // Packs use a different prefab; the last Setup argument is true for every
                        // item except tutStoreKeyID while in the tutorial.
                        RectTransform listItem = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(listItemPath))).GetComponent<RectTransform>();
                        listItem.GetComponent<listItem_Shop>().Setup(storeItem, false,BuyItem, storeItem.ID != tutStoreKeyID && isTutorial);
                        purchasesList.AddItem(listItem);
                    }
                }
            }
        }
        else if (storeCat == StoreCategory.deals)
        {
            panelDeals.SetActive(true);
            // The deals page draws its candidates from the packs category; items with no
            // frontImage are removed in place, and i-- rechecks the element that shifts into slot
            // i.
            List<StoreDB.StoreObj> storeItems = StoreDB.GetStoreItems((int)StoreCategory.packs);
            StoreDB.StoreObj[] pickedPacks = new StoreDB.StoreObj[3];
            for (int i = 0; i < storeItems.Count; i++)
            {
                if (string.IsNullOrEmpty(storeItems[i].frontImage))
                {
                    storeItems.RemoveAt(i);
                    i--;
                }
            }
            // At most three picks. Example: 5 candidates give 3, 2 candidates give 2.
            pickCount = ((storeItems.Count >= 3) ? 3 : storeItems.Count);
            List<int> pickedIndices = new List<int>();
            if (storeItems.Count > 0)
            {
                for (int j = 0; j < pickCount; j++)
                {
                    int randomIndex = UnityEngine.Random.Range(0, storeItems.Count - 1);
                    if (pickedIndices.Contains(randomIndex))
                    {
                        continue;
                    }
                    pickedIndices.Add(randomIndex);
                    pickedPacks[j] = storeItems[randomIndex];
                }
                menuPackScroller.Setup(pickedPacks);
            }
        }
        // The list scrolls by forceType: coins goes to x = 1, gold to 0.4, anything else to 0.
        if (forceType == LocalUser.UserResoureType.coins)
        {
            purchasesList.ScrollToNormalized(new Vector2(1f, 0f));
        }
        else if (forceType == LocalUser.UserResoureType.gold)
        {
            purchasesList.ScrollToNormalized(new Vector2(0.4f, 0f));
        }
        else
        {
            purchasesList.ScrollToNormalized(new Vector2(0f, 0f));
        }
        // Stored last, so the next call can compare against this category.
        prevSelectedTab = (int)storeCat;
    }

    /// <summary>
    /// Opens confirmation only for non-IAP items; in the tutorial only tutStoreKeyID gets through.
    /// </summary>
    public void BuyItem(StoreDB.StoreObj storeObj)
    {
        if (isTutorial && storeObj.ID != tutStoreKeyID)
        {
            return;
        }
        if (storeObj.IAPID > 0)
        {
            return;
        }
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        menuConfirmBuy.Setup(storeObj, this);
    }

    /// <summary>
    /// The list item overload also blocks while a request is pending or the hero lock is running,
    /// and opens confirmation only when UserCanAfford(true) passes.
    /// </summary>
    public void BuyItem(listItem_Shop selectedItem)
    {
        if ((isTutorial && selectedItem.m_StoreObj.ID != tutStoreKeyID)||
            waitingForServerResponse)
        {
            return;
        }

        if (selectedItem.IsIAPItem())
        {
            return;
        }
        if (dailyHeroAnimMenuLockTime > 0f)
        {
            return;
        }
        var checkResult = selectedItem.UserCanAfford(true);
        if (!checkResult)
        {
            return;
        }

        menuConfirmBuy.Setup(selectedItem.m_StoreObj, this);
    }

    public void HeroDealItemSelected(Shop_HeroDealItem selectedItem)
    {
        if (dailyHeroAnimMenuLockTime > 0f)
        {
            return;
        }
        menuConfrmHeroes.Setup(selectedItem, this);
    }

    /// <summary>
    /// The waiting flag is set before sending and cleared at the end of the callback. The callback
    /// rebuilds the hero deals when items were added, stores the returned daily hero data, and
    /// refreshes the hero confirm menu if it still shows this class.
    /// </summary>
    public void BuyDailyHeroConfirmed(int classID)
    {
        waitingForServerResponse = true;
        ServerManager.Instance.SendMSG_storeBuyDailyHero(classID, 1, delegate (ServerObj_Response resp)
        {
            if (resp.itemsAdded != null)
            {
                SetupHeroDeals();
            }
            if (resp.dailyShopHero != null)
            {
                BlitzHelper.currentUser.dailyShopHero = resp.dailyShopHero;
            }
           
            if (menuConfrmHeroes.GetSelectedClassID() == classID)
            {
                menuConfrmHeroes.UpdateValues(true);
            }
            waitingForServerResponse = false;
        });
    }

    /// <summary>
    /// Returns without sending when the global tutorial is active and the tutorial key was already
    /// bought; otherwise it sends the item's craftingID and handles the result in the callback.
    /// </summary>
    public void BuyItemConfirmed(StoreDB.StoreObj selectedItem)
    {
        if ((IntroTutorialManager.isTutorial && tutorialKeyBought))
        {
            return;
        }
        waitingForServerResponse = true;
        ServerManager.Instance.SendMSG_villageCraft(selectedItem.craftingID, "store", -10, delegate (ServerObj_Response respObj)
        {
            var costInfo = StoreDB.GetStoreItemCost(selectedItem.craftingID);
            // Cost key 1 is crowns and 2 is coins, the same mapping menu_ShopBuyConfirm uses for
            // its icon.
            string resourceType = (costInfo.Key == 1) ? "Crowns" : ((costInfo.Key == 2) ? "Coins" : "Unknown");
            string purchaseName = "craftingID_" + selectedItem.craftingID;
            
            if (respObj != null)
            {
                // Count for analytics: the sum of added item quantities plus one per added unit.
                // Example: items with quantities 3 and 2 plus one unit give 6.
                int itemCount = 0;
                if (respObj.itemsAdded != null)
                {
                    foreach (var entry in respObj.itemsAdded)
                    {
                        itemCount += entry.quantity;
                    }
                }
                if (respObj.unitsAdded != null)
                {
                    foreach (var entry in respObj.unitsAdded)
                    {
                        itemCount++;
                    }
                }
                if (respObj.success)
                {
                    // A success with no items, no currency, stamina below 0 and no quick loot
                    // stamina plays no reward and logs no purchase.
                    if (respObj.itemsAdded != null ||
                        respObj.curAdded != null ||
                        respObj.stamina >= 0 ||
                        respObj.quickLootStamina > 0)
                    {
                        menuConfirmBuy.ItemBought(selectedItem, respObj, this);
                        AnalyticsManager.Instance.PurchaseMade(selectedItem.name, purchaseName, itemCount, costInfo.Value, resourceType, null,((StoreCategory)currentTab).ToString(),0);
                    }
                }
                else
                {
                    menuBuyFail.Setup();
                    AnalyticsManager.Instance.PurchaseFailed(selectedItem.name, purchaseName, itemCount, costInfo.Value, resourceType, null, ((StoreCategory)currentTab).ToString());
                }
            }
            else
            {
                // A null response reports failure using descQuantity as the count and shows no
                // fail menu.
                AnalyticsManager.Instance.PurchaseFailed(selectedItem.name, purchaseName, (int)selectedItem.descQuantity, costInfo.Value, resourceType, null, ((StoreCategory)currentTab).ToString());
            }

            // Both flags are updated whatever the outcome, so in the tutorial a single attempt
            // counts as the key purchase.
            waitingForServerResponse = false;
            tutorialKeyBought = true;
            // Either of these two pack items calls Setup again with the packs category.
            if (selectedItem.ID == DB.StoreDB.s_NewBuyPackUnicornStoreItemID || selectedItem.ID == DB.StoreDB.s_NewBuyPackRangerStoreItemID)
            {
                Setup(StoreCategory.packs);
            }
        });
    }

    /// <summary>
    /// Spots a new daily hero set by joining the three class IDs into a string and comparing it
    /// with the one saved in PlayerPrefs. Example: IDs 4, 12 and 7 give "4127". A new set clears
    /// the played flag so the unlock sound and the reveal flag passed to the cards apply once. Tabs
    /// are disabled for 1.3 s, and Update turns them back on.
    /// </summary>
    private void SetupHeroDeals()
    {
        if (BlitzHelper.currentUser.dailyShopHero != null)
        {
            var combinedIDs = BlitzHelper.currentUser.dailyShopHero.classID1 + "" + BlitzHelper.currentUser.dailyShopHero.classID2 + "" + BlitzHelper.currentUser.dailyShopHero.classID3;
            var alreadyPlayedCombined = PlayerPrefs.GetString("dailyHeroCombinedIDs", "");
            if (combinedIDs != alreadyPlayedCombined)
            {
                PlayerPrefs.SetInt("dailyHeroResetAnimPlayed", 0);
                PlayerPrefs.SetString("dailyHeroCombinedIDs", combinedIDs);
            }
        }

        dailyHeroResetAnimPlayed = (PlayerPrefs.GetInt("dailyHeroResetAnimPlayed", 0) == 1) ? true : false;
        if (BlitzHelper.currentUser.dailyShopHero != null)
        {
            if (!dailyHeroResetAnimPlayed)
            {
                AudioManager.Instance.PlaySoundAndForget("ui_area_unlock");
            }
            dailyHeroAnimMenuLockTime = 1.3f;
            for (int i = 0; i < categoryToggles.Length; i++)
            {
                categoryToggles[i].interactable = false;
            }
            heroDealItems[0].Setup(BlitzHelper.currentUser.GetUnitByClassID(BlitzHelper.currentUser.dailyShopHero.classID1), 0, HeroDealItemSelected, !dailyHeroResetAnimPlayed,0.2f);
            heroDealItems[1].Setup(BlitzHelper.currentUser.GetUnitByClassID(BlitzHelper.currentUser.dailyShopHero.classID2), 5, HeroDealItemSelected, !dailyHeroResetAnimPlayed,0.4f);
            heroDealItems[2].Setup(BlitzHelper.currentUser.GetUnitByClassID(BlitzHelper.currentUser.dailyShopHero.classID3), 8, HeroDealItemSelected, !dailyHeroResetAnimPlayed,0.6f);
        }

        // Marked as played after setup, so a later call with the same hero IDs passes false for
        // the reveal.
        PlayerPrefs.SetInt("dailyHeroResetAnimPlayed", 1);
        dailyHeroResetAnimPlayed = true;
    }

    /// <summary>
    /// When the lock reaches zero, the tabs become interactable again except in the tutorial, where
    /// they stay disabled. The timer text updates every frame while time remains and stops at zero.
    /// </summary>
    private void Update()
    {
        if (dailyHeroAnimMenuLockTime > 0f)
        {
            dailyHeroAnimMenuLockTime -= Time.deltaTime;
            if (dailyHeroAnimMenuLockTime <= 0f && !isTutorial)
            {
                for (int i = 0; i < categoryToggles.Length; i++)
                {
                    categoryToggles[i].interactable = true;
                }
            }
        }
        if (heroResetSecondsRemaining > 0f)
        {
            heroResetSecondsRemaining -= Time.deltaTime;
            txtHeroRestTime.text = string.Format("New heroes in: <color=\"#FF6161FF\"> {0}</color>", TimeStringConverter.SecToString((int)heroResetSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        }
    }

    /// <summary>
    /// Deactivates the submenus directly, with no close animation.
    /// </summary>
    private void CloseSubmenus()
    {
        menuConfirmBuy.gameObject.SetActive(false);
        menuBuyFail.gameObject.SetActive(false);
        potentialSummonsMenu.gameObject.SetActive(false);
    }
    /// <summary>
    /// Ignored while the hero lock runs or when the tab is already shown.
    /// </summary>
    public void ButtonTabClicked(int category)
    {
        if (dailyHeroAnimMenuLockTime > 0f || currentTab == category)
        {
            return;
        }
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        SetMenuState((StoreCategory)category);
    }

    /// <summary>
    /// Opens the potential summons view for whatever store object the confirm menu last showed.
    /// </summary>
    public void ButtonKeyInfo()
    {
        if (isTutorial)
        {
            return;
        }
        if (dailyHeroAnimMenuLockTime > 0f)
        {
            return;
        }
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseSubmenus();
        potentialSummonsMenu.Setup(menuConfirmBuy.selectedStoreObj);
    }
}
