/*
 * Confirmation popup for one store purchase made with in-game currency. Setup fills name,
 * description, icon and cost from StoreDB and enables Buy only if the user can pay. ButtonOk hands
 * the item back to the owning menu_Shop, which sends the request and, on a reward-bearing success,
 * calls ItemBought. ItemBought picks a sound and starts a short coroutine that plays the reward
 * animation, sends flying currency or stamina sprites to anchors on the shop, and then checks
 * affordability again so a repeat purchase is possible.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using Spine.Unity;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class menu_ShopBuyConfirm : GameMenu
{
    /// <summary>
    /// Also read by menu_Shop.ButtonKeyInfo after the popup is filled.
    /// </summary>
    public DB.StoreDB.StoreObj selectedStoreObj;

    [SerializeField] private SpriteSwapper currencyIcon;

    [SerializeField] private SpriteSwapper itemAvatar;

    [SerializeField] private UnityEngine.UI.Text m_TxtName;

    [SerializeField] private UnityEngine.UI.Text m_TxtDesc;

    [SerializeField] private UnityEngine.UI.Text m_TxtCost;

    [SerializeField] private UnityEngine.UI.Button m_ButtKeyInfo;

    [SerializeField] private UnityEngine.UI.Button m_ButtonBuy;

    [SerializeField] private UnityEngine.UI.Button m_ButtonClose1;

    [SerializeField] private UnityEngine.UI.Button m_ButtonClose2;

    private menu_Shop shopParent;

    private int m_Cost;

    private int m_CostType;

    [SerializeField]
    private SkeletonGraphic rewardAnim;
    public bool tutorialButtonPressed;
    /// <summary>
    /// The cost pair's Key is the currency type (2 shows the coin icon, anything else crowns) and
    /// its Value is the amount; both are kept for CheckAffordableState. The key info button appears
    /// only for tabID 2.
    /// </summary>
    public void Setup(DB.StoreDB.StoreObj aStoreObj, menu_Shop myParent)
    {
        rewardAnim.gameObject.SetActive(false);
        ZoopAnimation.StartZoop(gameObject,true);
        shopParent = myParent;
        selectedStoreObj = aStoreObj;
        KeyValuePair<int, int> storeItemCost = StoreDB.GetStoreItemCost(aStoreObj.craftingID);
        m_TxtName.text = selectedStoreObj.name;
        m_TxtDesc.text = selectedStoreObj.desc;
        if (storeItemCost.Key == 2)
        {
            currencyIcon.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Coin");
        }
        else
        {
            currencyIcon.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Crowns");
        }
        if (!string.IsNullOrEmpty(selectedStoreObj.image))
        {
            itemAvatar.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + selectedStoreObj.image, true);
        }

        m_Cost = storeItemCost.Value;
        m_CostType = storeItemCost.Key;
        m_TxtCost.text = string.Empty + storeItemCost.Value;
        gameObject.SetActive(true);
        if (aStoreObj.tabID == 2)
        {
            m_ButtKeyInfo.gameObject.SetActive(true);
        }
        else
        {
            m_ButtKeyInfo.gameObject.SetActive(false);
        }
        CheckAffordableState();
    }

    private void CheckAffordableState()
    {
        // When the user cannot pay, Buy is disabled and the cost is tinted red (1, 0.38, 0.38).
        bool flag = BlitzHelper.currentUser.UserHasResources(m_CostType, m_Cost, false);
        m_ButtonBuy.interactable = flag;
        m_TxtCost.color = (flag ? Color.white : new Color(1f, 0.38f, 0.38f));
    }

    /// <summary>
    /// Sound priority: crowns or coins added beats keys or items added, which beats the generic
    /// sound.
    /// </summary>
    public void ItemBought(DB.StoreDB.StoreObj boughtItem, ServerObj_Response servResponse, menu_Shop myParent)
    {
        rewardAnim.gameObject.SetActive(false);
        string sound = "ui_shop_newitems_generic";
        if (servResponse.keysAdded != null || servResponse.itemsAdded != null)
        {
            sound = "ui_shop_newitems_key";
        }
        if (servResponse.curAdded != null)
        {
            for (int i = 0; i < servResponse.curAdded.Length; i++)
            {
                if (servResponse.curAdded[i].currencyType == 1 || servResponse.curAdded[i].currencyType == 2)
                {
                    sound = "ui_shop_newitems_crowns";
                }
            }
        }
        AudioManager.Instance.PlaySoundAndForget(sound);

        StartCoroutine(DoRewardSequence(servResponse));
    }

    /// <summary>
    /// Buy stays disabled for about 1.05 s (0.1 + 0.15 + 0.8), until CheckAffordableState enables
    /// it again if the user can still pay.
    /// </summary>
    IEnumerator DoRewardSequence(ServerObj_Response servResponse)
    {
        m_ButtonBuy.interactable = false;
        yield return new WaitForSeconds(0.1f);
        rewardAnim.gameObject.SetActive(true);
        rewardAnim.AnimationState.SetAnimation(0, "In", false);
        itemAvatar.myImg.DOColor(new Color(1, 1, 1, 0), 0.15f);
        yield return new WaitForSeconds(0.15f);
        CreateFlyingSprites(servResponse);
        yield return new WaitForSeconds(0.8f);
        itemAvatar.myImg.DOColor(new Color(1, 1, 1, 1), 0.15f);
        CheckAffordableState();
        yield return null;
    }
    /// <summary>
    /// Sprite count is amount / 30, clamped to 5 to 20 and rounded. Example: 300 gives 10, 60 gives
    /// 5, 900 gives 20. Stamina sprites appear only when no currency was added, and quick loot
    /// sprites only when stamina is also below 0.
    /// </summary>
    private void CreateFlyingSprites(ServerObj_Response servResponse)
    {
        if (servResponse.curAdded != null)
        {
            for (int i = 0; i < servResponse.curAdded.Length; i++)
            {
                float flyerQuantity = Mathf.Clamp(((float)servResponse.curAdded[i].amount / 30.0f), 5.0f, 20.0f);
                if (servResponse.curAdded[i].currencyType == 2)
                {
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, gameObject.transform.parent.transform, shopParent.flySpriteAnchorCoin, Mathf.RoundToInt(flyerQuantity), servResponse.curAdded[i].currencyType);
                }
                if (servResponse.curAdded[i].currencyType == 1)
                {
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, gameObject.transform.parent.transform, shopParent.flySpriteAnchorCrown, Mathf.RoundToInt(flyerQuantity), servResponse.curAdded[i].currencyType);
                }
            }
        }
        else if (servResponse.stamina >= 0f)
        {
            SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, gameObject.transform.parent.transform, shopParent.flySpriteAnchorStamina, 5);
        }
        else if (servResponse.quickLootStamina > 0f)
        {
            SpriteFlyer.CreateQuickLootStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, gameObject.transform.parent.transform, VillageManager.Instance.m_TargetQuickLoot.GetComponent<RectTransform>(), 5);
        }

    }
    /// <summary>
    /// The tutorial flag is set even when the shop is still waiting and no request goes out.
    /// </summary>
    public void ButtonOk()
    {
        tutorialButtonPressed = true;
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        if (!shopParent.IsWaitingForServer)
        {
            shopParent.BuyItemConfirmed(selectedStoreObj);
        }
    }

    /// <summary>
    /// Plays the back sound and runs the closing zoop instead of the base close behaviour.
    /// </summary>
    public override void CloseMenu()
    {
        
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        ZoopAnimation.StartZoop(gameObject, false);
    }

    /// <summary>
    /// Disables both close buttons and closing on outside taps; only m_ButtonClose1 is checked for
    /// null.
    /// </summary>
    public void SetupTutorialState()
    {
        if (m_ButtonClose1 != null)
        {
            m_ButtonClose1.interactable = false;
            m_ButtonClose2.interactable = false;
            closeOnOutsideTap = false;
        }
    }
}
