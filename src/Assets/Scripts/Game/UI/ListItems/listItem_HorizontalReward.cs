/*
 * Shows one reward in a horizontal strip as a generic icon, a hero-piece icon or a full hero
 * portrait, each with an "x" quantity label. InstantiateAsItem picks the form from the item's
 * category and looks up the hero or sprite through the item database. Each factory clones the
 * prefab and then calls the matching SetupAs method, which switches on that form's child object.
 */
using UnityEngine;
using System.Linq;

public class listItem_HorizontalReward : MonoBehaviour 
{
	public GameObject heroPieceParent;
	public SpriteSwapper heroPieceImage;
	public SpriteSwapper rewardImage;
	public GameObject heroParent;
	public SimpleCharacterPortrait heroPortrait;
	public UnityEngine.UI.Text quantityText;
	public GameObject itemBG;
	public TooltipButton m_Tooltip;

	/// <summary>
	/// Only InstantiateAsGeneric sets this, and it does so before SetupAsGeneric runs, because
	/// SetupAsGeneric reads it to fill the tooltip.
	/// </summary>
	protected Item m_Item;

	public static listItem_HorizontalReward InstantiateAsItem(Item item,int quantity = 1)
	{
		switch (item.category)
		{
			case (int)ItemCategory.Character:
				// The hero's class ID is read from val1 of the item's first attribute.
				int classID = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1;
				return listItem_HorizontalReward.InstantiateAsHero(GSCharacter.ByClassID(classID), quantity);
			case (int)ItemCategory.HeroPiece:
				return listItem_HorizontalReward.InstantiateAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity);
			case (int)ItemCategory.Currency:
				// Currency items take both the sprite and the shown amount from the database by
				// item ID, and the quantity argument is not used.
				return listItem_HorizontalReward.InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(item.ID, false), DB.ItemDB.CurrencyAmount(item.ID), item);

			case (int)ItemCategory.Chest:
			case (int)ItemCategory.Consumable:
			case (int)ItemCategory.Egg:
				// A null img falls back to the icon folder path alone.
				return listItem_HorizontalReward.InstantiateAsGeneric (ResourcePaths.PATH_ITEM_ICONS + (item.img ?? string.Empty), quantity, item);
			default:
				// Unhandled categories log an error and still return a blank instance with no form
				// or quantity set.
				Debug.LogError(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + ": Couldn't handle item category: " + (ItemCategory)item.category);
				return listItem_HorizontalReward.Instantiate ();
		}
	}

	public static listItem_HorizontalReward InstantiateAsGeneric(string spriteName,int quantity, Item item)
	{
		listItem_HorizontalReward goGeneric = listItem_HorizontalReward.Instantiate ();
		goGeneric.m_Item = item;
		goGeneric.SetupAsGeneric (spriteName,quantity);

		return goGeneric;

	}
	public static listItem_HorizontalReward InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
	{
		listItem_HorizontalReward goHeroPiece = listItem_HorizontalReward.Instantiate ();
		goHeroPiece.SetupAsHeroPiece(staticCharacter, quantity);
		
		return goHeroPiece;
	}

	public static listItem_HorizontalReward InstantiateAsHero(GSCharacter staticCharacter, int quantity, Item aItem = null)
	{
		listItem_HorizontalReward goHero = listItem_HorizontalReward.Instantiate ();
		goHero.SetupAsHero (staticCharacter,quantity);
		return goHero;
	}

	private static listItem_HorizontalReward Instantiate()
	{
		return MonoBehaviour.Instantiate<listItem_HorizontalReward>(Resources.Load<listItem_HorizontalReward>(ResourcePaths.LISTITEM_HORIZONTALREWARD_RESOURCES_PATH));
	}

	public void SetupAsGeneric(string spriteName, int quantity)
	{
		this.rewardImage.gameObject.SetActive (true);
		this.rewardImage.SetSprite(spriteName);
		this.quantityText.text = "x" + quantity;
		// The tooltip is filled only when both the tooltip and an item are present, so
		// InstantiateAsGeneric must set m_Item first.
		if (this.m_Tooltip != null && this.m_Item != null) 
		{
			this.m_Tooltip.SetCustomTooltip(this.m_Item.name, this.m_Item.description, this.m_Item.img);
		}
	}

	public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity)
	{
		this.heroPieceParent.SetActive (true);
		this.heroPieceImage.SetSprite(staticCharacter.image);
		this.quantityText.text = "x" + quantity;
		if (this.m_Tooltip != null) 
		{
			// Hero forms fill the tooltip from the character's display name, quote and image, with
			// no item needed.
			this.m_Tooltip.SetCustomTooltip(staticCharacter.displayName, staticCharacter.quote, staticCharacter.image);
		}
	}

	public void SetupAsHero(GSCharacter staticCharacter, int quantity)
	{
		this.heroParent.SetActive (true);
		this.heroPortrait.Initialize(staticCharacter);
		this.quantityText.text = "x" + quantity;
		if (this.m_Tooltip != null) 
		{
			this.m_Tooltip.SetCustomTooltip(staticCharacter.displayName, staticCharacter.quote, staticCharacter.image);
		}
	}
}
