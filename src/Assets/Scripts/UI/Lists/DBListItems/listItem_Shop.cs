/*
 * Drives one row of the shop list. Setup fills the labels, banners, price and icon from a store
 * record. For a record with a nonzero IAPID, it swaps in the Android product's display name and
 * the store's localized price. Button_buy sends a tap to a direct store purchase, to the shop's
 * pack preview, or to the selection callback given to Setup. Purchase success and failure both end
 * in an analytics call through the static IAPComplete and IAPFailure helpers. While enabled, the
 * row listens for currency updates and tints its price when the user cannot afford it, and Update
 * counts down the time-limit banner each frame.
 */
using UnityEngine;
using VALBEVIK;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Collections.Generic;

public class listItem_Shop : MonoBehaviour
{
	/// <summary>
	/// Callback type handed to Setup. Button_buy invokes it with this row when no store product
	/// path handles the tap.
	/// </summary>
	public delegate void itemSelected(listItem_Shop shopListItem);
	
	/// <summary>
	/// Store record shown by this row. It is set by Setup and read by the buy, affordability and
	/// analytics paths, so Setup must run before any of them.
	/// </summary>
	public DB.StoreDB.StoreObj m_StoreObj;
	/// <summary>
	/// Platform product records. They are non-null only after SetupIOSIAP or SetupIAPAndroid, and
	/// IsIAPItem and Button_buy check them to decide whether the row sells a real-money product.
	/// </summary>
	public DB.StoreDB.IAPIOS m_IAPObj = null;
	public DB.StoreDB.IAPAndroid m_IAPAndroid = null;
	
	[SerializeField] private Text txtName;
	[SerializeField] private Text txtDesc;
	[SerializeField] private Text txtQuantity;
	[SerializeField] private Text txtCost;
	
	[SerializeField] private Text txtDescBanner;
	[SerializeField] private Text txtLimitBanner;
	[SerializeField] private Text txtTimeBanner;
	
	[SerializeField] private GameObject descBanner;
	[SerializeField] private GameObject timeBanner;
	[SerializeField] private GameObject limitBanner;
	
	[SerializeField] private SpriteSwapper spriteCurrencyType;
	[SerializeField] private SpriteSwapper itemAvatar;

	private ServerCallHandler m_callbackHold;
	private itemSelected myCallBack;
	/// <summary>
	/// Key is the currency type and Value the amount. The Key is compared with the currency
	/// manager's soft and hard types, and Key 1 selects the crowns icon.
	/// </summary>
	private KeyValuePair<int, int> buyCost;

	/// <summary>
	/// When tutorialLocked is set, Button_buy ignores taps. A label is overwritten only when its
	/// component exists and the record value is set, so missing data leaves the prefab's text in
	/// place.
	/// </summary>
	public void Setup (DB.StoreDB.StoreObj so, bool useFrontImage, itemSelected aCall, bool tutorialLocked = false)
	{
		this.tutorialLocked = tutorialLocked;

		m_StoreObj = so;

		if (txtName != null)
		{
			if (so.name != null)
			{
				txtName.text = so.name;
			}
		}
		if (txtDesc != null)
		{
			if (so.desc != null)
			{
				txtDesc.text = so.desc;
			}
		}
		if (txtQuantity != null)
		{
			if (so.descQuantity > 0)
			{
				txtQuantity.text = "x"+ StoreUtility.FormatStoreCostString(so.descQuantity.ToString());
			}
		}
		// All three banners are cleared and hidden first so a reused row does not keep banners
		// from a previous record. Each is reshown only if its record field asks for it.
		txtDescBanner.text = string.Empty;
		descBanner.SetActive(false);
		txtLimitBanner.text = string.Empty;
		limitBanner.SetActive(false);
		txtTimeBanner.text = string.Empty;
		timeBanner.SetActive(false);
		
		if (string.IsNullOrEmpty(so.bannerTxt) == false)
		{
			descBanner.SetActive(true);
			txtDescBanner.text = so.bannerTxt;
		}
		if (so.limitTime > 0)
		{
			// limitTime holds the seconds left. The time banner text is written by Update as it
			// decrements this value, not here.
			limitTime = DBTimeHelper.SecondsUntilTimestamp(so.limitTime);
			timeBanner.SetActive(true);
		}
		if (so.limit > 0)
		{
			limitBanner.SetActive(true);
			// For example, a limit of 3 shows "Limit 3".
			txtLimitBanner.text = "Limit "+so.limit;
		}
		
		// The cost is looked up by craftingID. For IAP rows, this text is later replaced by the
		// store's localized price when metadata is available.
		buyCost = DB.StoreDB.GetStoreItemCost(so.craftingID);
		txtCost.text = StoreUtility.FormatStoreCostString(buyCost.Value.ToString());
		
		myCallBack = aCall;

		// A nonzero IAPID marks a real-money item. The in-game currency icon is hidden, and the
		// Android product record plus the store metadata take over the name, description, quantity
		// and price.
		if(so.IAPID != 0)
		{
			spriteCurrencyType.gameObject.SetActive(false);

			DB.StoreDB.IAPAndroid iapAndroid = DB.StoreDB.GetAndroidIAP(so.IAPID);

			if(iapAndroid != null)
			{
				// When metadata is null, SetupIAPAndroid keeps the cost text written above.
				IAPPurchaser purchaser = FindObjectOfType<IAPPurchaser>();
				ProductMetadata metadata = purchaser.GetProductMetadata(iapAndroid.productID);
				SetupIAPAndroid(iapAndroid, metadata);
			}
			else
			{
				Debug.LogError("[listItem_Shop.cs] no android IAP found for IAPID: " + so.IAPID);
			}
		}
		else
		{
			// Currency type 1 shows the crowns sprite; any other type shows the coin sprite.
			if(buyCost.Key == 1)
			{
				spriteCurrencyType.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Crowns");
			} 
			else
			{
				spriteCurrencyType.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Coin");
			}

			if(buyCost.Key == 1)
			{
				spriteCurrencyType.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Crowns");
			} 
			else
			{
				spriteCurrencyType.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Coin");
			}
		}

		// The front image is used only when requested and present. Otherwise the regular image is
		// used, and with neither the avatar keeps its prefab sprite.
		if(useFrontImage && !string.IsNullOrEmpty(so.frontImage))
		{
			itemAvatar.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + so.frontImage, true);
		} 
		else if(!string.IsNullOrEmpty(so.image))
		{
			itemAvatar.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + so.image, true);
		}

		// Runs the affordability check once at setup, because the currency event fires only on
		// later changes.
		CurrencyChanged(0, 0, string.Empty);
	}
	
	/// <summary>
	/// True when either platform record is set with a positive IAPID. A record whose IAPID is 0 or
	/// below does not count.
	/// </summary>
	public bool IsIAPItem()
	{
		if(m_IAPAndroid != null || m_IAPObj != null)
		{
			if(m_IAPAndroid != null && m_IAPAndroid.IAPID > 0)
			{
				return true;
			}
			else if(m_IAPObj != null && m_IAPObj.IAPID > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Overrides the labels with the iOS product record in the same way SetupIAPAndroid does,
	/// including the fixed crown-heap avatar. It keeps the cost text from Setup when metadata is
	/// null.
	/// </summary>
	private void SetupIOSIAP(DB.StoreDB.IAPIOS iosiap, ProductMetadata metadata)
	{
		m_IAPObj = iosiap;

		txtQuantity.text = string.Empty;
		
		if (txtName != null)
		{
			if (m_IAPObj.displayName != null)
			{
				txtName.text = m_IAPObj.displayName;
			}
		}
		if (txtDesc != null)
		{
			if (m_IAPObj.desc != null)
			{
				txtDesc.text = m_IAPObj.desc;
			}
		}
		if (txtQuantity != null)
		{
			if (m_IAPObj.descQuantity > 0)
			{
				// The quantity is shown raw, without the FormatStoreCostString pass that Setup
				// applies.
				txtQuantity.text = "x"+ m_IAPObj.descQuantity;
			}
		}

		spriteCurrencyType.gameObject.SetActive(false);

		if(metadata != null)
		{
			txtCost.text = metadata.localizedPriceString;
		}

		itemAvatar.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + "Shop_CrownHeap", true);

		CurrencyChanged(0, 0, string.Empty);
	}

	/// <summary>
	/// Stores the Android record and replaces the name, description, quantity, price and avatar
	/// with product values. A null display name or description leaves the store record's text in
	/// place.
	/// </summary>
	private void SetupIAPAndroid(DB.StoreDB.IAPAndroid androidIAP, ProductMetadata metadata)
	{
		m_IAPAndroid = androidIAP;
		
		txtQuantity.text = string.Empty;

		if (txtName != null)
		{
			if (m_IAPAndroid.displayName != null)
			{
				txtName.text = m_IAPAndroid.displayName;
			}
		}
		if (txtDesc != null)
		{
			if (m_IAPAndroid.desc != null)
			{
				txtDesc.text = m_IAPAndroid.desc;
			}
		}
		if (txtQuantity != null)
		{
			if (m_IAPAndroid.descQuantity > 0)
			{
				txtQuantity.text = "x"+ m_IAPAndroid.descQuantity;
			}
		}
		
		spriteCurrencyType.gameObject.SetActive(false);
		
		if(metadata != null)
		{
			txtCost.text = metadata.localizedPriceString;
		}
		
		itemAvatar.SetSprite(ResourcePaths.PATH_SHOP_ITEM_AVATARS + "Shop_CrownHeap", true);
		
		CurrencyChanged(0, 0, string.Empty);
	}

	/// <summary>
	/// Seconds left on the offer. A value of zero or below stops the countdown in Update.
	/// </summary>
	float limitTime = 0;
	/// <summary>
	/// Checked by Button_buy to ignore taps; both purchase callbacks reset it to false.
	/// </summary>
	bool waitingForRespone = false;
	bool tutorialLocked = false;

	void Update () 
	{
		// Example: limitTime 90.5 after a 0.5 s frame becomes 90 and is shown in the
		// day/hour/min/sec letter format. Once the subtraction crosses zero, the banner switches
		// to "Last Chance!" and the outer check stops further updates.
		if (limitTime > 0)
		{
			limitTime -= Time.deltaTime;
			string timeString = TimeStringConverter.SecToString((int)limitTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			txtTimeBanner.text = timeString;
			if (limitTime <= 0)
			{
				txtTimeBanner.text = "Last Chance!";
			}
		}
	}
	
	/// <summary>
	/// Checks only soft currency (coins) and hard currency (gold); any other currency type counts
	/// as affordable. popupOnFalse is passed through to UserHasResources.
	/// </summary>
	public bool UserCanAfford(bool popupOnFalse = false)
	{
		if (buyCost.Key == CurrencyManager.SOFT_CURRENCY_TYPE)
		{
			if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, buyCost.Value, popupOnFalse) == false)
			{
				return false;
			}
		}
		if (buyCost.Key == CurrencyManager.HARD_CURRENCY_TYPE)
		{
			if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, buyCost.Value, popupOnFalse) == false)
			{
				return false;
			}
		}
		return true;
	}

	public DB.StoreDB.StoreObj GetStoreObj()
	{
		return m_StoreObj;
	}
	
	public void Button_buy()
	{
		if (waitingForRespone)
		{
			return;
		}

		if(tutorialLocked)
			return;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// On tab 3, an Android product ID buys directly through the store. On other tabs, a
		// product opens the pack preview instead.
		if(m_StoreObj.tabID == 3)
		{
			if(m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID))
			{
				IAPPurchaser iap = FindObjectOfType<IAPPurchaser>();
				iap.BuyConsumable(m_IAPAndroid.productID, IAPCompleteLocal, IAPFailureLocal);
			}
			else if(myCallBack != null)
			{
				myCallBack(this);
			}
		}
		else
		{
			if(m_IAPObj != null && !string.IsNullOrEmpty(m_IAPObj.productID))
			{
				menu_Shop shopMenu = FindObjectOfType<menu_Shop>();
				shopMenu.menuShopPackPreview.Setup(m_StoreObj, 0, m_IAPObj, null);
			}

			// The else belongs only to this Android check, so a row without an Android product
			// reaches the selection callback even after an iOS preview was opened above.
			if(m_IAPAndroid != null && !string.IsNullOrEmpty(m_IAPAndroid.productID))
			{
				menu_Shop shopMenu = FindObjectOfType<menu_Shop>();
				shopMenu.menuShopPackPreview.Setup(m_StoreObj, 0, null, m_IAPAndroid);
			}
			else if(myCallBack != null)
			{
				myCallBack(this);
			}
		}
	}

	/// <summary>
	/// Store success callback. It resets the tap guard and forwards to the static analytics helper
	/// with this row's record.
	/// </summary>
	private void IAPCompleteLocal(Product product)
	{
		waitingForRespone = false;

		IAPComplete(product, m_StoreObj);
	}

	/// <summary>
	/// Reports a completed purchase to analytics. The item name prefers the Android display name
	/// when the record's IAPID maps to one, and the reference price comes from the store DB by
	/// IAPID. The product's metadata and transaction ID are read directly, so product must be
	/// non-null.
	/// </summary>
	public static void IAPComplete(Product product, DB.StoreDB.StoreObj storeObj)
	{
		string gameItemName = storeObj.name;
		float priceDev = DB.StoreDB.getDevReferencePrice(storeObj.IAPID);

		DB.StoreDB.IAPAndroid androidIAP = DB.StoreDB.GetAndroidIAP(storeObj.IAPID);
		
		if(androidIAP != null)
		{
			gameItemName = androidIAP.displayName;
		}

		Singleton<AnalyticsManager>.Instance.PurchaseMade(gameItemName, product.definition.id , storeObj.descQuantity
                                                          , (double)product.metadata.localizedPrice , product.metadata.isoCurrencyCode , product.transactionID , "currencies" , priceDev);
	}

	private void IAPFailureLocal(Product product, string productId, string error)
	{
		waitingForRespone = false;
		
		IAPFailure(product, productId, error, m_StoreObj);
	}

	/// <summary>
	/// Unlike IAPComplete, this accepts a null product. In that case the currency code and
	/// transaction ID stay empty and the price stays 0.
	/// </summary>
	public static void IAPFailure(Product product, string productId, string error, DB.StoreDB.StoreObj storeObj)
	{
		string gameItemName = storeObj.name;

		DB.StoreDB.IAPAndroid androidIAP = DB.StoreDB.GetAndroidIAP(storeObj.IAPID);
		
		if(androidIAP != null)
		{
			gameItemName = androidIAP.displayName;
		}

		string currencyCode = string.Empty;
		string transactionID = string.Empty;
		double localizedPrice = 0;

		if(product != null)
		{
			currencyCode = product.metadata.isoCurrencyCode;
			transactionID = product.transactionID;
			localizedPrice = (double)product.metadata.localizedPrice;
		}

		Singleton<AnalyticsManager>.Instance.PurchaseFailed(gameItemName, productId, storeObj.descQuantity, localizedPrice, currencyCode, 
                                                            transactionID , "currencies");
	}

	/// <summary>
	/// Subscribed to currency updates in OnEnable. The change amounts and source are ignored;
	/// affordability is rechecked from the user's current totals. Returns early until Setup has
	/// assigned a store record.
	/// </summary>
	private void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		if (m_StoreObj == null)
		{
			return;
		}
		if (UserCanAfford() == false)
		{
			txtCost.color = ColorConstants.outOfResources;
		}
	}
	
	/// <summary>
	/// Paired with the unsubscribe in OnDisable so disabled or destroyed rows stop receiving
	/// currency events.
	/// </summary>
	private void OnEnable()
	{
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
	}
	
	private void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
	}
}
