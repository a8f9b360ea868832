/*
 * Shows one reward icon with a quantity label for an item, a currency, a pet or any sprite path.
 * Each static factory clones the generic list-item prefab from Resources, then sets the sprite,
 * backgrounds, quantity text and tooltip, and returns the new object. The two Setup methods do the
 * same work on an instance that already exists. Animate only arms a pop-in on an item that is
 * already built, and Update then plays it frame by frame: the scale falls from three times normal
 * size along the given curve while the tint fades in, and the hit effect turns on at the end.
 */
using System;
using UnityEngine;
using DB;
using UnityEngine.UI;

public class listItem_GenericItem : ListItem
{
	// PUBLIC MEMBERS
	//------------------------------------	
	public static readonly float ANIMATION_WAIT_TIME = .075f;

	// PRIVATE MEMBERS
	//------------------------------------
	private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
	/// <summary>
	/// The fade-in is much shorter than the scale tween. Alpha reaches 1 after 0.05 s while the
	/// scale runs for the full 0.3 s, so the icon is fully opaque a sixth of the way through.
	/// </summary>
	private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;
	
	[SerializeField] private SpriteSwapper m_Img;
	[SerializeField] private Text m_TxtQuantity;
	[SerializeField] private Image m_BackgroundImage;
	[SerializeField] private UITintable m_Tint;
	[SerializeField] private GameObject m_AnimationHitFX;
	/// <summary>
	/// This is an optional second background. When it is assigned, the useAlternateBG flag decides
	/// whether it or the normal background shows.
	/// </summary>
	[SerializeField] private Image m_AlternateBackground;
	
	/// <summary>
	/// Animate writes this animation state and Update consumes it. m_Timer counts seconds since
	/// Animate was called, and m_AnimationCurve maps normalized time to the lerp factor.
	/// </summary>
	private bool m_Animating = false;
	private float m_Timer = 0;
	private AnimationCurve m_AnimationCurve = null;

	//------------------------------------
	public void Setup(Item item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		// Reconfigures an existing instance for an item in the same order as InstantiateAsItem:
		// the sprite is looked up in the item database by ID, then the backgrounds, quantity text
		// and tooltip are set.
		m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(item.ID));

		// Hiding is one-way: passing showBackground as true never re-enables a background that an
		// earlier call turned off.
		if (showBackground == false && m_BackgroundImage != null)
		{
			m_BackgroundImage.enabled = false;
		}

		// When the alternate background exists and is requested, it replaces the regular one,
		// because the regular image is disabled as well. Otherwise the alternate is switched off.
		if (m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				m_AlternateBackground.enabled = true;
				m_BackgroundImage.enabled = false;
			}
			else
			{
				m_AlternateBackground.enabled = false;
			}
		}

		// Equal bounds show a single count, so 5 and 5 give "x5". Differing bounds show a range,
		// so 3 and 7 give "3-7".
		if (minAmount == maxAmount)
		{
			m_TxtQuantity.text = "x" + minAmount;
		}
		else
		{
			m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}

		// The tooltip is optional. It is searched for on this object and its children, and is
		// filled with the item's name, description and image.
		TooltipButton tooltipBtn = this.GetComponentInChildren<TooltipButton>();
		if (tooltipBtn != null)
		{
			tooltipBtn.SetCustomTooltip(item.name, item.description, item.img);
		}

	}

	//------------------------------------
	public void SetupCurrency (int currID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		// Currency tooltips are set by ID, as the text "currency " followed by the number, rather
		// than by custom text as items are.
		TooltipButton tooltipBtn = this.GetComponentInChildren<TooltipButton>();
		if (tooltipBtn != null)
		{
			tooltipBtn.m_TooltipID = "currency " + currID;
		}
		
		// Only the three IDs below have icons. Any other ID logs an error and leaves whatever
		// sprite was already showing.
		switch (currID)
		{
			case 42:
				m_Img.SetSprite("Sprites/CurrencyIcons/UI_Eco_DaveCoin");
				break;
			
			case 2:
				m_Img.SetSprite("Sprites/CurrencyIcons/UI_Eco_Coin");
				break;

			case 1:
				m_Img.SetSprite("Sprites/CurrencyIcons/UI_Eco_Crowns");
				break;

			default:
				Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
				break;
		}

		if (showBackground == false && m_BackgroundImage != null)
		{
			m_BackgroundImage.enabled = false;
		}

		if (m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				m_AlternateBackground.enabled = true;
				m_BackgroundImage.enabled = false;
			}
			else
			{
				m_AlternateBackground.enabled = false;
			}
		}

		if (minAmount == maxAmount)
		{
			m_TxtQuantity.text = "x" + minAmount;
		}
		else
		{
			m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}
	}
	
	//------------------------------------
	public static listItem_GenericItem InstantiateAsItem(int itemID, int amount, bool showBackground = true, bool useAlternateBG = false)
	{
		// An unknown item ID returns null before anything is instantiated, so callers must check
		// the result.
		Item item = DB.ItemDB.GetItem(itemID);
		if (item == null)
		{
			return null;
		}
		
		// Clones the prefab at ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH. No parent is given
		// here, so the caller places the new object.
		listItem_GenericItem t = MonoBehaviour.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		t.m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(itemID));

		if (showBackground == false && t.m_BackgroundImage != null)
		{
			t.m_BackgroundImage.enabled = false;
		}

		if (t.m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				t.m_AlternateBackground.enabled = true;
				t.m_BackgroundImage.enabled = false;
			}
			else
			{
				t.m_AlternateBackground.enabled = false;
			}
		}

		// This overload always shows a single count, so an amount of 1 gives "x1".
		t.m_TxtQuantity.text = "x" + amount;

		TooltipButton tooltipBtn = t.GetComponentInChildren<TooltipButton>();
		if (tooltipBtn != null)
		{
			tooltipBtn.SetCustomTooltip(item.name, item.description, item.img);
		}

		return t;
	}
	
	//------------------------------------
	public static listItem_GenericItem InstantiateAsItem(int itemID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		Item item = DB.ItemDB.GetItem(itemID);
		if (item == null)
		{
			return null;
		}
		
		listItem_GenericItem t = MonoBehaviour.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		t.m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(itemID));

		if (showBackground == false && t.m_BackgroundImage != null)
		{
			t.m_BackgroundImage.enabled = false;
		}

		if (t.m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				t.m_AlternateBackground.enabled = true;
				t.m_BackgroundImage.enabled = false;
			}
			else
			{
				t.m_AlternateBackground.enabled = false;
			}
		}

		// This overload always writes min-max text, even when both bounds match, so 4 and 4 give
		// "4-4". Setup, by contrast, would show "x4".
		t.m_TxtQuantity.text = minAmount + "-" + maxAmount;
		TooltipButton tooltipBtn = t.GetComponentInChildren<TooltipButton>();
		if (tooltipBtn != null)
		{
			tooltipBtn.SetCustomTooltip(item.name, item.description, item.img);
		}

		return t;
	}
	
	//------------------------------------
	public static listItem_GenericItem InstantiateWithSprite(string spritePath, bool showBackground = true, bool useAlternateBG = false, bool showQ = true)
	{
		// Takes a raw sprite path, so there is no item lookup, no null return and no tooltip setup
		// here.
		listItem_GenericItem t = MonoBehaviour.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		t.m_Img.SetSprite(spritePath);

		if (showBackground == false && t.m_BackgroundImage != null)
		{
			t.m_BackgroundImage.enabled = false;
		}

		if (t.m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				t.m_AlternateBackground.enabled = true;
				t.m_BackgroundImage.enabled = false;
			}
			else
			{
				t.m_AlternateBackground.enabled = false;
			}
		}

		// When showQ is true, the quantity text keeps whatever the prefab holds. Only false clears
		// it.
		if (showQ == false)
		{
			t.m_TxtQuantity.text = string.Empty;
		}

		return t;
	}

	//------------------------------------
	public static listItem_GenericItem InstantiateAsCurrency(int currID, int amount, bool showBackground = true, bool showCurrencyAmount = true, bool useAlternateBG = false)
	{
		listItem_GenericItem t = MonoBehaviour.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));

		TooltipButton tooltipBtn = t.GetComponentInChildren<TooltipButton>();
		if (tooltipBtn != null)
		{
			tooltipBtn.m_TooltipID = "currency " + currID;
		}
		

		// Uses the same ID-to-icon table as SetupCurrency. An unknown ID still returns an
		// instance, with an error logged and the prefab's own sprite left in place.
		switch (currID)
		{
			case 42:
				t.m_Img.SetSprite("Sprites/CurrencyIcons/UI_Eco_DaveCoin");
				break;
			
			case 2:
				t.m_Img.SetSprite("Sprites/CurrencyIcons/UI_Eco_Coin");
				break;

			case 1:
				t.m_Img.SetSprite("Sprites/CurrencyIcons/UI_Eco_Crowns");
				break;

			default:
				Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
				break;
		}

		// When showCurrencyAmount is false, the label is blanked instead of showing "x" plus the
		// amount.
		if (showCurrencyAmount)
		{
			t.m_TxtQuantity.text = "x" + amount;
		}
		else
		{
			t.m_TxtQuantity.text = string.Empty;
		}

		if (showBackground == false && t.m_BackgroundImage != null)
		{
			t.m_BackgroundImage.enabled = false;
		}

		if (t.m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				t.m_AlternateBackground.enabled = true;
				t.m_BackgroundImage.enabled = false;
			}
			else
			{
				t.m_AlternateBackground.enabled = false;
			}
		}

		return t;
	}

	//------------------------------------
	public static listItem_GenericItem InstantiateAsPet(Pet pet, bool useAlternateBG = false)
	{
		listItem_GenericItem t = MonoBehaviour.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		t.m_Img.SetSprite(pet.image);
		// Pets show their rarity in upper case, tinted with the rarity color, where other entries
		// show a count. There is no showBackground parameter, so the regular background stays as
		// the prefab has it unless the alternate background replaces it.
		t.m_TxtQuantity.text = pet.rarity.ToUpper();
		t.m_TxtQuantity.color = pet.rarityColor;

		// The tooltip takes the pet's own name and image but the description of the item linked by
		// pet.itemID. If no such item exists, no tooltip is set.
		Item item = DB.ItemDB.GetItem(pet.itemID);
		if (item != null)
		{
			TooltipButton tooltipBtn = t.GetComponentInChildren<TooltipButton>();
			if (tooltipBtn != null)
			{
				tooltipBtn.SetCustomTooltip(pet.name, item.description, pet.image);
			}
		}

		if (t.m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				t.m_AlternateBackground.enabled = true;
				t.m_BackgroundImage.enabled = false;
			}
			else
			{
				t.m_AlternateBackground.enabled = false;
			}
		}

		return t;
	}
	
	
	//------------------------------------
	public static listItem_GenericItem InstantiateAsGSPet(GSPet pet, bool useAlternateBG = false)
	{
		// Follows the same steps as InstantiateAsPet, reading the same fields from a GSPet.
		listItem_GenericItem t = MonoBehaviour.Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
		t.m_Img.SetSprite(pet.image);
		t.m_TxtQuantity.text = pet.rarity.ToUpper();
		t.m_TxtQuantity.color = pet.rarityColor;

		Item item = DB.ItemDB.GetItem(pet.itemID);
		if (item != null)
		{
			TooltipButton tooltipBtn = t.GetComponentInChildren<TooltipButton>();
			if (tooltipBtn != null)
			{
				tooltipBtn.SetCustomTooltip(pet.name, item.description, pet.image);
			}
		}

		if (t.m_AlternateBackground != null)
		{
			if (useAlternateBG == true)
			{
				t.m_AlternateBackground.enabled = true;
				t.m_BackgroundImage.enabled = false;
			}
			else
			{
				t.m_AlternateBackground.enabled = false;
			}
		}

		return t;
	}
	
	//------------------------------------
	public static void Animate(Transform transform, AnimationCurve animationCurve)
	{	
		// Takes a Transform from any list. Objects without this component are skipped, so the
		// method can be called on every child of a mixed list.
		listItem_GenericItem component = transform.GetComponent<listItem_GenericItem>();
		if (component == null)
		{
			return;
		}

		if (transform.GetComponent<UIButtonBloop>() != null)
		{
			transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5.0f;
		}

		// Resetting the timer lets a second call restart a pop-in that is still running.
		component.m_Animating = true;
		component.m_Timer = 0;
		component.m_AnimationCurve = animationCurve;
	}

	//------------------------------------
	void Update()
	{	
		// Idle items return at once; nothing else runs until Animate arms the tween.
		if (m_Animating == false)
		{
			return;
		}
		
		m_Timer += Time.deltaTime;
		
		// Time is normalized by the 0.3 s total, so at 0.15 s the curve is sampled at 0.5. Curve
		// values outside 0 to 1 carry through, because the lerp below is unclamped.
		float t = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);
		
		Transform t1 = transform;
		
		// A curve value of 0 gives three times normal size and 1 gives normal size, so 0.5 gives a
		// scale of 2.
		t1.localScale = Vector3.LerpUnclamped(Vector3.one * 3f, Vector3.one, t);
		
		// Alpha rises linearly to 1 over the first 0.05 s, reaching 0.5 at 0.025 s, and then stays
		// clamped at 1.
		m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));
		
		// Past the total duration the end state is forced, since the last sampled frame may not
		// land on the curve's final value. The hit effect, if assigned, turns on once at this
		// point.
		if (m_Timer > TOTAL_ANIMATION_DURATION)
		{
			transform.localScale = Vector3.one;
			m_Tint.SetAlpha(1f);
			if (m_AnimationHitFX != null)
			{
				m_AnimationHitFX.SetActive(true);
			}
			
			m_Animating = false;
		}
	}
}
