/*
 * Offers a fixed store item that refills PVE stamina for crowns, and shows current stamina with a
 * fill bar and a time-to-full readout. Update refreshes the numbers once per second and eases the
 * bar upward toward its target. A successful purchase plays an animation and flying sprites, then
 * closes the menu after 2.5 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DB;

public class menu_OutOfPVEStamina : GameMenu
{
	private const int staminaStoreItemID = 90301;
	/// <summary>
	/// Seconds between a successful purchase and the menu closing.
	/// </summary>
	private const float closeTimeAfterBuy = 2.5f;
	/// <summary>
	/// Seconds between display refreshes in Update.
	/// </summary>
	private const float updateCheckMax = 1.0f;
	/// <summary>
	/// Bar fill per second in normalised units; rising from 0.2 to 0.8 takes about 0.46 seconds.
	/// </summary>
	private const float barFillSpeed = 1.3f;

	private StoreDB.StoreObj m_StoreObj;
	
	[SerializeField] private Text m_TxtStamAmount;
	[SerializeField] private Text m_TxtCost;
	[SerializeField] private Text m_TxtRefillTime;
	[SerializeField] private Text m_TxtCurrentStam;
	
	[SerializeField] private Transform m_StamFlySpawn;
	
	[SerializeField] private Image m_ProgressBar;
	
	[SerializeField] private Button m_RefillButton;
	[SerializeField] private UIDesaturater m_RefillButtonDesaturator;
	
	[SerializeField] private SkeletonGraphic m_BuyAnimation;
	
	[SerializeField] private RectTransform m_RtransFlyTarget;
	
	private float barFillCurrent;
	private float barFillTarget;
	private float currStam;
	private float maxStam;
	
	/// <summary>
	/// Starts at the threshold so the first Update refreshes the display at once.
	/// </summary>
	private float updateCheck = 1.0f;
	
	public void Setup()
	{
		// find the store item for sale
		m_StoreObj = StoreDB.GetStoreItem(staminaStoreItemID);
		
		// set the description & cost
		m_TxtStamAmount.text = "x" + m_StoreObj.descQuantity;
		// if we have the currency, show in white - otherwise show in red 
		KeyValuePair<int,int> costObj = StoreDB.GetStoreItemCost(m_StoreObj.craftingID);
		// costObj.Key is passed to UserHasResources as the resource type and costObj.Value as its
		// amount.
		m_TxtCost.text = StoreUtility.FormatStoreCostString(costObj.Value.ToString());
		m_TxtCost.color = BlitzHelper.currentUser.UserHasResources(costObj.Key, costObj.Value) ? Color.white : ColorConstants.outOfResources;
		
		UpdateDisplay(false);
	}
	
	void Update()
	{
		updateCheck += Time.deltaTime;
		if (updateCheck >= updateCheckMax)
		{
			UpdateDisplay(true);
			updateCheck = 0.0f;
		}
		
		
		// The bar only animates upward; a lower target leaves it in place until a non-animated
		// refresh snaps it.
		if (barFillCurrent < barFillTarget)
		{
			barFillCurrent = Mathf.Clamp(barFillCurrent + (Time.deltaTime * barFillSpeed), 0.0f, 1.0f);
		}
		
		m_ProgressBar.fillAmount = barFillCurrent;
	}
	
	private System.Collections.IEnumerator StartClose()
	{
		yield return new WaitForSeconds(closeTimeAfterBuy);
		
		CloseMenu();
		
		yield return null;
	}
	
	public void Button_BuyEnergy()
	{
		// error check
		if (m_StoreObj == null)
		{
			return;
		}
		
		// make sure this is a crafting store object
		if (m_StoreObj.craftingID > 0)
		{
			KeyValuePair<int,int> costObj = StoreDB.GetStoreItemCost(m_StoreObj.craftingID);
			// The check below always tests crowns for this amount, whatever currency type
			// costObj.Key names.
			int cost = costObj.Value;
			
			// make sure we have crowns
			if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, cost, true))
			{
				// buy the stamina item
				m_RefillButton.interactable = false;
				// The button stays disabled after a successful purchase until the menu closes;
				// only a failed response re-enables it.
				ServerManager.Instance.SendMSG_villageCraft(m_StoreObj.craftingID, "OutOfStaminaMenu", -10, delegate (ServerObjects.ServerObj_Response resp)
				{
					if (resp.success)
					{
						// pay anim
						m_BuyAnimation.gameObject.SetActive(true);
						m_BuyAnimation.AnimationState.SetAnimation(0, "In", false);
						
						// fill the bar & show the added stamina
						UpdateDisplay(true);
						
						// pretty effects
						SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, m_StamFlySpawn, m_RtransFlyTarget, 5);
						
						// start closing timer
						StartCoroutine(StartClose());
					}
					else
					{
						m_RefillButton.interactable = true;
					}
				});
			}
		}
		else
		{
			Debug.LogError("[out of PVE stamina menu] no crafting ID found for storeItem: " + staminaStoreItemID);
		}
	}
	
	private void UpdateDisplay(bool animateFill)
	{
		currStam = StaminaManager.Instance.GetStamina();
		maxStam = StaminaManager.Instance.GetStaminaMax();
		
		// Values are floored for display: 12.7 of 30 shows "12/30" while the bar uses 0.423.
		m_TxtCurrentStam.text = Mathf.Floor(currStam) + "/" + Mathf.Floor(maxStam);
		
		float normVal = Mathf.Clamp(currStam / maxStam, 0.0f, 1.0f);
		
		barFillTarget = normVal;
		
		// A non-animated refresh snaps the bar straight to the new value.
		if (!animateFill)
		{
			barFillCurrent = normVal;
		}
		
		// At full stamina the button is disabled and greyed; only the purchase-failure branch
		// re-enables it.
		if (barFillTarget >= 1.0f)
		{
			m_TxtRefillTime.text = "ENERGY FULL!";
			
			// disable the button
			m_RefillButton.interactable = false;
			m_RefillButtonDesaturator.SetGreyscaled(true);
		}
		else
		{
			m_TxtRefillTime.text = "FILLS IN <color=#00CCFF>" + TimeStringConverter.SecToString((int)StaminaManager.Instance.GetSecondsUntilFullStam(), TimeStringConverter.timeFormat.dayHourMinSec_Letters) + "</color>";
		}
	}
}
