/*
 * Creates one reward icon for the PvP main screen from an item. InstantiateAsItem reads the item's
 * category and hands off to the hero, hero-piece or generic factory. Each factory clones the same
 * Resources prefab through the private Instantiate, then turns on the matching visual, sets the
 * "x" quantity label and, when a tooltip button is wired, fills in its text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Reflection;

public class listItem_PvpMainHorizontalReward : MonoBehaviour
{
    public GameObject heroPieceParent;
    public SpriteSwapper heroPieceImage;
    public SpriteSwapper rewardImage;
    public SimpleCharacterPortrait heroPortrait;
    public Text quantityText;

    public TooltipButton m_Tooltip;

    /// <summary>
    /// Set only by InstantiateAsGeneric, so the item tooltip appears only for items created through
    /// that path.
    /// </summary>
    protected Item m_Item = null;

    public static listItem_PvpMainHorizontalReward InstantiateAsItem(Item item, int quantity = 1)
    {
        switch(item.category)
        {
            case (int)ItemCategory.GlyphHero:
                // A hero glyph's first attribute holds the hero's class ID in val1. The quantity
                // passed in is kept.
                ItemAttribute attr = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
                return InstantiateAsHero(GSCharacter.ByClassID(attr.val1), quantity);
            case (int)ItemCategory.glyphPiece:
                return InstantiateAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity);
            // Currency ignores the quantity argument and shows the amount the item database gives
            // for that currency item.
            case (int)ItemCategory.currency:
                return InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(item.ID, false), DB.ItemDB.CurrencyAmount(item.ID), item);
            case (int)ItemCategory.Consumables:
            case (int)ItemCategory.Songs:
            case (int)ItemCategory.GearPiece:
                // A null img falls back to the bare icon folder path.
                return InstantiateAsGeneric(ResourcePaths.PATH_ITEM_ICONS + ((item.img != null) ? item.img : string.Empty), quantity, item);
            default:
                // Unhandled categories log the category name and return a plain clone: no visual
                // is enabled and the quantity label is left as it is in the prefab.
                Debug.LogError((MethodBase.GetCurrentMethod().DeclaringType).Name + ": Couldn't handle item category: " + ((ItemCategory)item.category).ToString());
                return Instantiate();
        }
    }

    public static listItem_PvpMainHorizontalReward InstantiateAsGeneric(string spriteName, int quantity, Item item)
    {
        listItem_PvpMainHorizontalReward listItem_HorizontalReward = Instantiate();
        // m_Item is assigned before SetupAsGeneric because that method reads it for the tooltip.
        listItem_HorizontalReward.m_Item = item;
        listItem_HorizontalReward.SetupAsGeneric(spriteName, quantity);
        return listItem_HorizontalReward;
    }

    public static listItem_PvpMainHorizontalReward InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        listItem_PvpMainHorizontalReward listItem_HorizontalReward = Instantiate();
        listItem_HorizontalReward.SetupAsHeroPiece(staticCharacter, quantity);
        return listItem_HorizontalReward;
    }

    public static listItem_PvpMainHorizontalReward InstantiateAsHero(GSCharacter staticCharacter, int quantity, Item aItem = null)
    {
        listItem_PvpMainHorizontalReward listItem_HorizontalReward = Instantiate();
        listItem_HorizontalReward.SetupAsHero(staticCharacter, quantity);
        return listItem_HorizontalReward;
    }

    private static listItem_PvpMainHorizontalReward Instantiate()
    {
        return Instantiate(Resources.Load<listItem_PvpMainHorizontalReward>( ResourcePaths.LISTITEM_PVPMAINHORIZONTALREWARD_RESOURCES_PATH ));
    }

    public void SetupAsGeneric(string spriteName, int quantity)
    {
        // Only this image is activated here. The hero and hero-piece visuals are not touched.
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(spriteName, false);
        quantityText.text = "x" + quantity;

        if(m_Tooltip != null && m_Item != null)
        {
            m_Tooltip.SetCustomTooltip(m_Item.name, m_Item.description, m_Item.img);
        }
    }
    public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        heroPieceParent.SetActive(true);
        heroPieceImage.SetSprite(staticCharacter.image, false);
        quantityText.text = "x" + quantity;

        // Hero pieces and heroes use the character's display name, quote and image for the
        // tooltip.
        if(m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltip(staticCharacter.displayName, staticCharacter.quote, staticCharacter.image);
        }
    }

    public void SetupAsHero(GSCharacter staticCharacter, int quantity)
    {
        heroPortrait.gameObject.SetActive(true);
        heroPortrait.Initialize(staticCharacter);
        quantityText.text = "x" + quantity;


        if(m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltip(staticCharacter.displayName, staticCharacter.quote, staticCharacter.image);
        }
    }
}
