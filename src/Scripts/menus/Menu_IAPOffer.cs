/*
 * Shows one store offer with its name, icon, reward items, localized price and an optional
 * countdown, and starts the in-app purchase. Setup must run first: it fills the view and sets
 * m_SetupDone, which gates the countdown in Update. Button_Buy passes the stored product ID to the
 * purchaser object found in the scene, and PurchaseResponse shows the granted rewards and closes
 * the menu from the rewards callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_IAPOffer : GameMenu
{
    [SerializeField] private Text m_TxtItemName;
    [SerializeField] private Text m_TxtTimeLeft;
    [SerializeField] private Text m_TxtCost;
    [SerializeField] private Button m_ButtBuy;
    [SerializeField] private ScrollBox m_ScrollboxRewards;
    [SerializeField] private SpriteSwapper m_ItemIcon;

    private float m_TimeLeft;
    private bool m_SetupDone;
    private DB.StoreDB.IAPIOS m_IAPObj;
    private DB.StoreDB.IAPAndroid m_IAPAndroid;
    private DB.StoreDB.StoreObj m_SelectedStoreObj;

    public void Setup(DB.StoreDB.StoreObj storeObj, int timeLeft, DB.StoreDB.IAPIOS IAPObj = null, DB.StoreDB.IAPAndroid IAPAndroid = null)
    {
        // Each platform object is stored only when passed, so a null argument leaves an earlier
        // value in place.
        if (IAPObj != null)
        {
            m_IAPObj = IAPObj;
        }
        if (IAPAndroid != null)
        {
            m_IAPAndroid = IAPAndroid;
        }
        
        m_TxtItemName.text = storeObj.name;
        m_SelectedStoreObj = storeObj;
        m_ItemIcon.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + storeObj.image);

        List<DB.CraftingDB.QuantityChanceItem> earns = DB.CraftingDB.FlattenCraftQC(storeObj.craftingID);
        if (earns != null)
        {  
            if (earns.Count > 0)
            {
                foreach (DB.CraftingDB.QuantityChanceItem qItem in earns)
                {
                    // Items of category 10 take their amount from the currency table instead of
                    // the crafting entry; an entry in another category with maxQuantity 3 shows 3.
                    int num = (qItem.item.category == 10) ? DB.ItemDB.CurrencyAmount(qItem.item.ID) : qItem.maxQuantity;
                    // Entries with no positive amount, and every category 5 entry, are left out of
                    // the reward list.
                    if (num <= 0 || qItem.item.category == 5)
                    {
                        continue;
                    }
        
                    RectTransform r = listItem_SpecialOfferItem.InstantiateAsItem(DB.ItemDB.GetItem(qItem.item.ID), num).GetComponent<RectTransform>();
                    m_ScrollboxRewards.AddItem(r);
                }
            }
        }
        

        m_TimeLeft = timeLeft;
        // NO TimeLeft
        if (m_TimeLeft <= 0.0f)
        {
            // With no countdown the label is cleared here and Update never writes it, because the
            // timer only runs while m_TimeLeft is positive.
            m_TxtTimeLeft.text = string.Empty;   
        }
        // The Android product takes precedence for the price label, while BuyIAP checks the iOS
        // object first.
        string productID = (IAPAndroid != null) ? IAPAndroid.productID : (IAPObj != null ? IAPObj.productID : null);
        if (productID != null)
        {
            m_TxtCost.text = FindObjectOfType<VALBEVIK.IAPPurchaser>().GetProductMetadata(productID).localizedPriceString;
        }
        
        m_SetupDone = true;
    }

    public void Button_Buy()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        BuyIAP();
    }

    private void BuyIAP()
    {
        // Disabled before the request so a second tap cannot start another purchase; nothing in
        // this class enables it again.
        m_ButtBuy.interactable = false;
        if (m_IAPObj != null)
        {
            FindObjectOfType<VALBEVIK.IAPPurchaser>().BuyConsumable(m_IAPObj.productID);
        }
        else if (m_IAPAndroid != null)
        {
            FindObjectOfType<VALBEVIK.IAPPurchaser>().BuyConsumable(m_IAPAndroid.productID);
        }
    }

    public void PurchaseResponse(ServerObjects.ServerObj_Response resp)
    {
        m_ButtBuy.interactable = false;
        menu_ShowRewards.ShowRewards(resp, 
                                     (b) => 
                                     {
                                         if (m_SelectedStoreObj != null)
                                         {
                                             // For these two pack offers, an open shop is set up
                                             // again on its packs category before the menu closes.
                                             if (m_SelectedStoreObj.ID == DB.StoreDB.s_NewBuyPackUnicornStoreItemID || m_SelectedStoreObj.ID == DB.StoreDB.s_NewBuyPackRangerStoreItemID)
                                             {
                                                 if (FindObjectOfType<menu_Shop>() != null)
                                                 {
                                                    FindObjectOfType<menu_Shop>().Setup(menu_Shop.StoreCategory.packs);
                                                 }
                                             }
                                         }
                                         CloseMenu();
                                     });
    }

    void Update()
    {
        // Checked every frame, so the offer closes whenever the intro tutorial is active.
        if (IntroTutorialManager.isTutorial)
        {
            CloseMenu();
        }

        // timeleft
        if (m_SetupDone && m_TimeLeft > 0.0f)
        {
            m_TimeLeft -= Time.deltaTime;
            // Remaining time is truncated to whole seconds; with 90.7 left the label is built from
            // 90.
            m_TxtTimeLeft.text = "Time Left: " + TimeStringConverter.SecToString((int)m_TimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            // Once the timer crosses zero this replaces the countdown text, and the outer
            // condition stops any further updates.
            if (m_TimeLeft <= 0f)
            {
                m_TxtTimeLeft.text = "Last Chance!";
            }
        }
    }
}
