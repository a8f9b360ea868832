/*
 * Builds special-offer reward icons by cloning the listItem_SpecialOfferItem prefab from
 * Resources, then choosing the base class's hero, hero-piece or generic setup by item category. A
 * hero the user already owns is shown as hero pieces instead.
 */
using UnityEngine;
using System.Linq;

public class listItem_SpecialOfferItem : listItem_HorizontalReward
{
	public listItem_SpecialOfferItem()
	{

	}

	/// <summary>
	/// Hero items read their class from the first item attribute's val1, and rank-up items map to a
	/// class through the class DB. Currency items take their sprite and amount from the item DB,
	/// ignoring quantity. An unknown category logs an error and returns an unconfigured clone.
	/// </summary>
	public static listItem_SpecialOfferItem InstantiateAsItem(Item item, int quantity = 1)
	{
		switch (item.category)
		{
			case (int) ItemCategory.HERO:
				int itemClass = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1;

				return InstantiateAsHero(GSCharacter.ByClassID(itemClass), quantity, item);

			case (int) ItemCategory.RANKUP:
				return InstantiateAsHeroPiece(GSCharacter.ByClassID(DB.ClassDB.GetRankupItemClass(item.ID)), quantity);

			case (int) ItemCategory.CURRENCY:
				string spriteName = DB.ItemDB.CurrencySpritePath(item.ID);
				int amount = DB.ItemDB.CurrencyAmount(item.ID);
				return InstantiateAsGeneric(spriteName, amount, item);

			case (int) ItemCategory.BOX:
			case (int) ItemCategory.RESOURCE:
			case (int) ItemCategory.COMMON:
				return InstantiateAsGeneric(ResourcePaths.PATH_ITEM_ICONS + (item.img != null ? item.img : string.Empty), quantity, item);

			default:
				Debug.LogError("SPECIAL OFFER ITEM: Couldn't handle item category: " + ((ItemCategory) item.category).ToString());
			break;
		}

		return Instantiate();
	}

	/// <summary>
	/// A quantity of 0 or below shows no count text; otherwise, for example, 5 shows as x5.
	/// </summary>
	public static listItem_SpecialOfferItem InstantiateAsGeneric(string spriteName, int quantity, Item item)
	{
		listItem_SpecialOfferItem listItem = Instantiate();
		listItem.m_Item = item;
		listItem.SetupAsGeneric(spriteName, quantity);
		listItem.quantityText.text = "x" + quantity;

		if (quantity <= 0)
		{
			listItem.quantityText.text = string.Empty;
		}

		return listItem;
	}

	public static listItem_SpecialOfferItem InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
	{
		listItem_SpecialOfferItem listItem = Instantiate();
		listItem.SetupAsHeroPiece(staticCharacter, quantity);

		return listItem;
	}

	/// <summary>
	/// If the user already owns the class, the piece count comes from the summon group of the last
	/// attribute with a non-empty stringValA, read as a summon key. With no key the count is 0.
	/// quantity is used only for an unowned hero, whose item background is hidden.
	/// </summary>
	public static listItem_SpecialOfferItem InstantiateAsHero(GSCharacter staticCharacter, int quantity, Item aItem = null)
	{
		if(BlitzHelper.currentUser.GetUnitByClassID(staticCharacter.classID) != null)
		{ 
			string summonKey = null;
			int piecesRequired = 0;
			if(aItem != null)
			{ 
				System.Collections.Generic.List<ItemAttribute> itemAttributes = DB.ItemDB.GetItemAttributes(aItem.ID);
				foreach(ItemAttribute att in itemAttributes)
				{ 
					if(!string.IsNullOrEmpty(att.stringValA))
						summonKey = att.stringValA;
				}
			}
			if(!string.IsNullOrEmpty(summonKey))
				piecesRequired = GSSummonGroup.BySummonGroupID(GSStaticData<GSSummonKey>.ByID(summonKey).summonGroupID).heroPiecesMin;
			return InstantiateAsHeroPiece(staticCharacter, piecesRequired);
		}
		listItem_SpecialOfferItem listItem = Instantiate();
		listItem.SetupAsHero(staticCharacter, quantity);
		listItem.quantityText.text = "x" + quantity;

		if (quantity <= 0)
		{
			listItem.quantityText.text = string.Empty;
		}

		listItem.itemBG.SetActive(false);

		return listItem;
	}

	/// <summary>
	/// Loads the prefab from Resources on each call and returns a fresh clone.
	/// </summary>
	private static listItem_SpecialOfferItem Instantiate()
	{
		return Object.Instantiate<listItem_SpecialOfferItem>(Resources.Load<listItem_SpecialOfferItem>(ResourcePaths.LISTITEM_SPECIALOFFER_RESOURCES_PATH));
	}
}
