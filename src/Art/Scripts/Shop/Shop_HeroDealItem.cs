/*
 * Fills one hero-deal card in the shop and animates its intro. Setup resets all state, fills the
 * texts and portrait, and looks up the rarity's price. It then computes rank-up progress and
 * affordability and locks the card when the user's level is below the unlock level. For an
 * unlocked intro it also sets the portrait and text alpha to zero. Update then plays the intro
 * from a timer that starts at minus the delay. While enabled, CurrencyChanged reruns on every
 * currency update to refresh affordability. ButtonBuy hands the card to the callback given to
 * Setup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DB;
using DG.Tweening;
using Spine.Unity;


public class Shop_HeroDealItem : MonoBehaviour
{
	public delegate void itemSelected(Shop_HeroDealItem heroDealItem);

	public Text txtName;
	public Text txtRarity;
	public Text txtCost;
	public Text txtLevelUnlock;
	public SimpleCharacterPortrait m_CharacterPortrait;
	public SpriteSwapper SwapImgCurrency;
	public Text txtRankProgress;
	public ProgressBarBehaviour progressBar;

	[SerializeField]
	private GameObject lockedGo;
	/// <summary>
	/// A locked card returns early from Update, so it never plays the intro.
	/// </summary>
	private bool isLocked = false;
	private bool userCanAfford = false;
	private bool isMaxed = false;

	private bool waitingForServerResponse = false;

	private Character m_Character = null;
	private StoreDB.StoreRarityRate storeRarityData;
	private itemSelected myCallBack;
	/// <summary>
	/// Owned rank-up items divided by the amount required, clamped to 0..1; reaching 1 marks the
	/// card as maxed.
	/// </summary>
	private float rankProgressVal = 0f;

	[SerializeField]
	private SkeletonGraphic skeleAnimNewHero;
	[SerializeField]
	private AnimationCurve animCurveScale;
	[SerializeField]
	private AnimationCurve animCurveRotationY;
	private float introAnimTimer = 0f;
	private bool introAnimDone = false;
	private bool avatarAnimDone = false;
	private bool playIntroAnim = false;
	[SerializeField]
	private Image[] introAnimFadeInImages;
	[SerializeField]
	private Text[] introAnimFadeInText;

	[SerializeField]
	private UIDesaturater desaturator;

	void Update()
	{
		// Setup sets isLocked to true only when the user's level is below the unlock level.
		if(isLocked)
		{
			return;
		}

		if (!introAnimDone)
		{
			// The timer starts at minus the delay and nothing moves until it passes 0; with a 0.2
			// delay, the portrait starts about 0.2 s after Setup and the "In" animation fires at
			// about 0.61 s.
			if (playIntroAnim)
			{
				introAnimTimer += Time.deltaTime;
				if(introAnimTimer > 0.41f)
				{
					skeleAnimNewHero.gameObject.SetActive(true);
					skeleAnimNewHero.AnimationState.SetAnimation(0, "In", false);
					// After the reset to 0, the check below fails this frame, so the portrait
					// keeps the scale and rotation set on the previous frame.
					introAnimTimer = 0f;
					introAnimDone = true;
					for(int i = 0; i < introAnimFadeInText.Length; i++)
					{
						introAnimFadeInText[i].DOColor(new Color(introAnimFadeInText[i].color.r, introAnimFadeInText[i].color.g, introAnimFadeInText[i].color.b, 1f), 0.5f);
					}
				}
				if(introAnimTimer > 0)
				{
					// The 0.4 s fade to opaque starts once; scale and rotation follow the curves
					// every frame after that.
					if(!avatarAnimDone)
					{
						m_CharacterPortrait.m_CharacterImage.myImg.DOColor(new Color(1f, 1f, 1f, 1f), 0.4f);
						m_CharacterPortrait.m_RarityImage.myImg.DOColor(new Color(1f, 1f, 1f, 1f), 0.4f);
						avatarAnimDone = true;
					}
					((RectTransform)m_CharacterPortrait.transform).localScale = new Vector3(animCurveScale.Evaluate(introAnimTimer), animCurveScale.Evaluate(introAnimTimer), 1f);
					((RectTransform)m_CharacterPortrait.transform).localEulerAngles = new Vector3(1f, 180f * animCurveRotationY.Evaluate(introAnimTimer), 1f);
				}
			}
		}
	}

	#region EventRegistering
	/*
		EventReg
	*/
	void OnEnable()
	{
		// Paired with the removal in OnDisable, so only enabled cards react to currency changes.
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
	}
	
	void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
	}
	#endregion

	#region setup
	public void Setup(Character c, int unlockLvl, itemSelected aCall, bool playIntroAnim, float intoDelay = 0)
	{
		this.playIntroAnim = playIntroAnim;
		skeleAnimNewHero.gameObject.SetActive(false);
		// A negative start value delays the intro; see Update.
		introAnimTimer = 0f - intoDelay;
		introAnimDone = false;
		avatarAnimDone = false;
		// Cleared first, since SetupValues sets a fill only from the user's item data.
		progressBar.SetCurrentFill(0f);
		
		myCallBack = aCall;
		isMaxed = false;
		isLocked = false;
		userCanAfford = false;
		SwapImgCurrency.gameObject.SetActive(true);
		m_Character = c;
		lockedGo.SetActive(false);
		txtName.text = c.displayName.ToUpper() + " " + c.name.ToUpper();
		txtRarity.text = c.displayRarity.ToUpper();
		txtRarity.color = c.rarityColor;
		txtLevelUnlock.text = "Unlocks at level " + unlockLvl;
		m_CharacterPortrait.Initialize(c);
		txtCost.color = Color.white;
		// Must be set before SetupValues, because CurrencyChanged returns early while
		// storeRarityData is null.
		storeRarityData = StoreDB.GetRarityData(c.rarity);
		txtCost.text = storeRarityData.cost.ToString();
		
		SetupValues();
		//Check User Locked
		if (BlitzHelper.currentUser.GetLevel() < unlockLvl)
		{
			lockedGo.SetActive(true);
			desaturator.SetGreyscaled(true);
			isLocked = true;
		}

		// Alpha is zeroed only for cards that will play the intro; locked cards stay visible
		// because Update skips them.
		if(playIntroAnim && !isLocked)
		{
			//we want to fade in images and text
			m_CharacterPortrait.m_CharacterImage.myImg.color = new Color(m_CharacterPortrait.m_CharacterImage.myImg.color.r,
			                                                              m_CharacterPortrait.m_CharacterImage.myImg.color.g,
			                                                              m_CharacterPortrait.m_CharacterImage.myImg.color.b,
			                                                              0f);
			m_CharacterPortrait.m_RarityImage.myImg.color = new Color(m_CharacterPortrait.m_RarityImage.myImg.color.r,
			                                                          m_CharacterPortrait.m_RarityImage.myImg.color.g,
			                                                          m_CharacterPortrait.m_RarityImage.myImg.color.b,
			                                                          0f);
			for(int i = 0; i < introAnimFadeInText.Length; i++)
			{
				introAnimFadeInText[i].color = new Color(introAnimFadeInText[i].color.r,
				                                         introAnimFadeInText[i].color.g,
				                                         introAnimFadeInText[i].color.b,
				                                         0f);
			}
		}
	}

	/*
		GetCharacter
	*/
	public Character GetCharacter() { return m_Character; }
	#endregion


	#region button_events
	public void ButtonBuy()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// The callback decides what buying does; this card only passes itself.
		myCallBack.Invoke(this);
	}
	#endregion

	#region private
	/*
		SetupValues
	*/
	void SetupValues()
	{
		// Looks up the item needed for the next rank from the rank of the user's unit of this
		// class.
		CraftingDB.cRequirement cr = ClassDB.GetRankupItem(m_Character.classID, BlitzHelper.currentUser.GetUnitByClassID(m_Character.classID).rank);

		if (cr != null && BlitzHelper.currentUser.items.ContainsKey(cr.reqKey))
		{
			txtRankProgress.text = BlitzHelper.currentUser.items[cr.reqKey].ToString() + "/" + cr.reqVal;
			// 15 owned of 20 gives 0.75; 25 of 20 clamps to 1 and sets isMaxed.
			rankProgressVal = Mathf.Clamp(((float)BlitzHelper.currentUser.items[cr.reqKey] / (float)cr.reqVal), 0, 1);
			if(rankProgressVal >= 1f)
			{
				isMaxed = true;
			}
			progressBar.SetCurrentFill(rankProgressVal);
		}
		else
		{
			progressBar.SetCurrentFill(0);
			// With no requirement found the text reads "0/?"; with one the user doesn't own, it
			// reads "0/20" for a requirement of 20.
			txtRankProgress.text = 0 + "/" + ((cr != null) ? cr.reqVal.ToString() : "?");
		}
		
		// Called once with zeros to set the currency icon and the affordability tint.
		CurrencyChanged(0, 0, String.Empty);
		if (isMaxed) { SetMaxedVisual(); }
	}
	
	/*
		CurrencyChanged
	*/
	private void CurrencyChanged(long crownChange, long coinChange, String source)
	{
		// Currency events can fire before Setup has loaded the rarity data.
		if (storeRarityData == null) { return; }

		// Currency ID 1 is checked against the gold resource type; every other ID is checked
		// against coins.
		if (storeRarityData.currencyID == 1) //Crowns
		{
			SwapImgCurrency.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Crowns", false);
			userCanAfford = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, storeRarityData.cost, false) ? true : false;
		}
		else //Coins
		{
			SwapImgCurrency.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + "UI_Eco_Coin", false);
			userCanAfford = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, storeRarityData.cost, false) ? true : false;
		}

		if (!userCanAfford)
		{
			txtCost.text = "<color=\"#FF6161FF\">" + storeRarityData.cost.ToString() + "</color>";
		}
		else
		{
			txtCost.text = storeRarityData.cost.ToString();
		}
		// Runs after the price text is written, so "MAX!" overrides the price.
		if (isMaxed) { SetMaxedVisual(); }
	}
	
	/*
		SetMaxedVisual
	*/
	private void SetMaxedVisual()
	{
		txtCost.text = "MAX!";
		txtCost.color = Color.white;
		SwapImgCurrency.gameObject.SetActive(false);
	}
	#endregion
}
