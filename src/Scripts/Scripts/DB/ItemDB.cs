using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace DB
{
    /// <summary>
    /// Item, item attribute and daily reward tables, loaded together the first time any of them is
    /// needed.
    /// </summary>
    public class ItemDB
    {
        // This is a private class for the Item DB
        private class itemObj
        {
            public Item[] items;
            public ItemAttribute[] itemAttributes;
            public DailyItemReward[] dailyItemRewards;
        }   // End of itemObj class

        [System.Serializable]
        public class DailyItemReward
        {
            public int dailyRewardID;
            public int day;
            public int itemID;
            public int isBonus;
        }   // End of DailyItemReward class

        // all Items
        static Dictionary<int, Item> s_Items;
        static List<ItemAttribute> s_ItemAttributes;
        static List<DailyItemReward> s_DailyItemRewards;

        public static void initFromEditor()
        {
        }   // ItemDB.initFromEditor()

        /// <summary>
        /// Default initialization for the Item DB
        /// </summary>
        public static void init()
        {
            // The three assets are read one after another, and any getter whose table is null
            // reloads all three, replacing every cache.
            TextAsset binText = DBFileHelper.TestLoadFromAB("ItemDB_Items");
            ObjectSerializer<Dictionary<int, Item>> osc = new ObjectSerializer<Dictionary<int, Item>>();
            s_Items = osc.GetSerializedObjectFromTextAsset(binText);

            binText = DBFileHelper.TestLoadFromAB("ItemDB_ItemAttributes");
            ObjectSerializer<List<ItemAttribute>> osc2 = new ObjectSerializer<List<ItemAttribute>>();
            s_ItemAttributes = osc2.GetSerializedObjectFromTextAsset(binText);

            binText = DBFileHelper.TestLoadFromAB("ItemDB_DailyItemRewards");
            ObjectSerializer<List<DailyItemReward>> osc3 = new ObjectSerializer<List<DailyItemReward>>();
            s_DailyItemRewards = osc3.GetSerializedObjectFromTextAsset(binText);

            // Assigning a field on the stored item does not change the dictionary's structure, so
            // the enumeration stays valid. It does require each key to equal its item's ID.
            foreach (Item item in s_Items.Values)
            {
                if (!string.IsNullOrEmpty(item.description) && item.description.Contains("\\"))
                {
                    // Turns escape sequences stored as text, such as a backslash followed by n,
                    // into real characters. Regex.Unescape throws on an escape it does not
                    // recognise.
                    s_Items[item.ID].description = Regex.Unescape(item.description);
                }
            }
        }   // ItemDB.init()

        static void initFromJSON()
        {
        }   // ItemDB.initFromJSON()

        public static bool ItemExists(int id)
        {
            if (s_Items == null)
            {
                init();
            }


            return s_Items.ContainsKey(id);
        }

        /// <summary>
        /// Gets the Item from the Database with a matching ID.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="id">Identifier.</param>
        public static Item GetItem(int id)
        {
            //check to make sure items are initialized, if not init them
            if (s_Items == null)
            {
                init();
            }

            // An empty or failed load gives null without the warning below.
            if (s_Items == null || s_Items.Count <= 0)
            {
                return null;
            }
            //check to make sure the element is found
            #region foreach_id_check
            foreach (Item item in s_Items.Values)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            #endregion

            Debug.LogWarning("Could not find item id " + id);

            return null;
        }   //  ItemDB.GetItem()

        /// <summary>
        /// Gets the item attributes.
        /// </summary>
        /// <returns>The item attributes.</returns>
        /// <param name="itemID">Item I.</param>
        public static List<ItemAttribute> GetItemAttributes(int itemID)
        {
            // Linear scan. An item with no attributes gives an empty list.
            List<ItemAttribute> ItemAttr = new List<ItemAttribute>();
            //check to make sure items are initialized, if not init them
            if (s_ItemAttributes == null)
            {
                init();
            }

            foreach (ItemAttribute attr in s_ItemAttributes)
            {
                if (attr.itemID == itemID)
                {
                    ItemAttr.Add(attr);
                }
            }

            return ItemAttr;
        }   // end GetItemAttributes()

        public static List<DailyItemReward> GetDailyRewards(int dailyRewardID)
        {
            if (s_DailyItemRewards == null)
            {
                init();
            }

            List<DailyItemReward> list = new List<DailyItemReward>();
            foreach (DailyItemReward dIR in s_DailyItemRewards)
            {
                if (dIR.dailyRewardID == dailyRewardID)
                {
                    list.Add(dIR);
                }
            }

            return list;
        }

        /// <summary>
        /// Finds all items in the ItemDB and puts them into a list 
        /// </summary>
        /// <returns>The items.</returns>
        public static List<Item> GetAllItems()
        {
            //check to make sure items are initialized, if not init them
            if (s_Items == null)
            {
                init();
            }

            //declare and initialize list
            List<Item> returnList = new List<Item>();

            //add all items into list to return
            foreach (Item item in s_Items.Values)
            {
                returnList.Add(item);
            }

            return returnList;
        }   // ItemDB.GetAllItems()

        /// <summary>
        /// Gets all items within a certain item category.
        /// </summary>
        /// <returns>The items in category.</returns>
        /// <param name="itemCat">Item cat.</param>
        public static List<Item> GetAllItemsInCategory(ItemCategory itemCat)
        {
            //check to make sure items are initialized, if not init them
            if (s_Items == null)
            {
                init();
            }

            //declare and initialize list
            List<Item> returnList = new List<Item>();

            //add all items into list to return
            foreach (Item item in s_Items.Values)
            {
                if (item.category == (int) itemCat)
                {
                    returnList.Add(item);
                }
            }

            return returnList;
        }   // ItemDB.GetAllItemsInCategory()

        /// <summary>
        /// Converts a list of items into a dictionary id/count (How many of the specific item do we have?)
        /// </summary>
        /// <returns>The counts.</returns>
        /// <param name="items">Items.</param>
        public static Dictionary<int, int> ItemCounts(List<Item> items)
        {
            // Builds a count per item ID. Ordinary items add 1 for each occurrence. Reward items
            // add their currency amount each time, so two entries worth 50 give 100.
            Dictionary<int, int> returnDict = new Dictionary<int, int>();

            foreach (Item item in items)
            {
                if (!returnDict.ContainsKey(item.ID))
                {
                    returnDict[item.ID] = 0;
                }

                if (item.category == (int) ItemCategory.Reward)
                {
                    returnDict[item.ID] += ItemDB.CurrencyAmount(item.ID);
                }
                else 
                {
                    returnDict[item.ID]++;
                }
            }

            return returnDict;
        }   // end ItemCounts()

        /// <summary>
        /// Reads only the first attribute, taking its val2 as the amount. Any item that is not a
        /// Reward, or has no attributes, gives 0.
        /// </summary>
        public static int CurrencyAmount(int itemID)
        {
            Item item = ItemDB.GetItem(itemID);
            if (item != null && item.category == (int)ItemCategory.Reward)
            {
                List<ItemAttribute> iaList = GetItemAttributes(itemID);
                if (iaList.Count > 0)
                {
                    return iaList[0].val2;
                }
            }

            return 0;
        }   // end CurrencyAmount()

        /// <summary>
        /// Returns null when the item is missing and an empty string for categories that have no
        /// icon.
        /// </summary>
        public static string LoadSpriteImageName(int itemID, bool shopVersion = false)
        {
            Item item = GetItem(itemID);

            if (item == null)
            {
                return null;
            }

            string returnPath = string.Empty;
            switch ((ItemCategory)item.category)
            {
                case ItemCategory.Hero:
                    returnPath = ResourcePaths.PATH_HERO_ICONS + item.img;
                    break;
                case ItemCategory.Pack:
                case ItemCategory.Gear:
                case ItemCategory.Craft:
                    returnPath = ResourcePaths.PATH_ITEM_ICONS + item.img;
                    break;
                case ItemCategory.Reward:
                    returnPath = CurrencySpritePath(item.ID, shopVersion);
                    break;
                case ItemCategory.Pet:
                    returnPath = ResourcePaths.PATH_PET_ICONS + item.img;
                    break;
                case ItemCategory.Stamina:
                    // Stamina always uses the same icon and ignores item.img.
                    returnPath = ResourcePaths.PATH_STAMINA_ICONS + "Ico_Energy";
                    break;
                default:
                    break;
            }

            return returnPath;
        }   // end LoadSpriteImageName()

        /// <summary>
        /// val1 of the first attribute selects the currency. shopVersion picks the "02" variant of
        /// the sprite. With no attributes or an unknown currency the result is an empty string.
        /// </summary>
        public static string CurrencySpritePath(int itemID, bool shopVersion = false)
        {
            string returnPath = string.Empty;

            List<ItemAttribute> iaList = GetItemAttributes(itemID);
            if (iaList.Count > 0)
            {
                int currencyType = iaList[0].val1;
                switch (currencyType)
                {
                    case (int) CurrencyType.Gold:
                        // Load Coin
                        returnPath = shopVersion ? "Sprites/Bundled/ItemAndCurrencyIcons/UI_Eco_Coin02" : "Sprites/Bundled/ItemAndCurrencyIcons/UI_Eco_Coin";
                        break;
                    case (int) CurrencyType.Gem:
                        // Load Crown
                        returnPath = shopVersion ? "Sprites/Bundled/ItemAndCurrencyIcons/UI_Eco_Crowns02" : "Sprites/Bundled/ItemAndCurrencyIcons/UI_Eco_Crowns";
                        break;
                    default:
                        Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currencyType);
                        break;
                }
            }

            return returnPath;
        }   // end CurrencySpritePath()

    } // end ItemDB class
}   // end DB namespace
