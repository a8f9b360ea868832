using UnityEngine;
using System.Collections.Generic;

namespace DB
{
    /// <summary>
    /// Static lookups over crafting data, loaded once on first use and then shared by every caller.
    /// </summary>
    public class CraftingDB
    {
        public static readonly int ITEM_CRAFTING_REQUIREMENT_TYPE = 1;
        public static readonly int KEY_CRAFTING_REQUIREMENT_TYPE = 2;
        public static readonly int CURRENCY_CRAFTING_REQUIREMENT_TYPE = 3;

        static cAll s_CraftingData;

        public static void initFromEditor()
        {
        }   // CraftingDB.initFromEditor()

        /// <summary>
        /// Default initialization for the Craft DB
        /// </summary>
        public static void init()
        {
            TextAsset binText = DBFileHelper.TestLoadFromAB("CraftingDB");
            ObjectSerializer<cAll> osc = new ObjectSerializer<cAll>();
            // Each call replaces the whole cache. The getters below call this only while the cache
            // is still null.
            s_CraftingData = osc.GetSerializedObjectFromTextAsset(binText);
        }   // CraftingDB.init()

        static void initFromJSON()
        {
        }   // CraftingDB.initFromJSON()

        /// <summary>
        /// Gets the crafting requirements.
        /// </summary>
        /// <returns>The crafting requirements.</returns>
        public static List<cRequirement> GetCraftingRequirement(int craftID)
        {
            // Loads lazily, so the first query pays the cost of reading the asset.
            if (s_CraftingData == null)
            {
                init();
            }

            // The result is never null. An unknown craftID gives an empty list.
            List<cRequirement> list = new List<cRequirement>();
            if (s_CraftingData.craftingRequirement != null)
            {
                for (int i = 0; i < s_CraftingData.craftingRequirement.Length; i++)
                {
                    if (s_CraftingData.craftingRequirement[i].craftingID == craftID)
                    {
                        list.Add(s_CraftingData.craftingRequirement[i]);
                    }
                }
            }
            return list;
        }   // end GetCraftingRequirement()

        /// <summary>
        /// Returns the crafting ID of the first requirement whose reqKey equals itemID, looking
        /// only at crafts of type 6. Returns 0 when none match, so callers must not treat 0 as a
        /// real crafting ID.
        /// </summary>
        public static int GetCraftingIDFromEggItem(int itemID){

            if (s_CraftingData == null)
            {
                init();
            }
            List<int> egglist = new List<int>();
            // check crafting table for crafting types of eggs
            foreach(cInfo info in s_CraftingData.crafting){
                if(info.craftingType == 6){
                    egglist.Add(info.ID);
                }
            }

            if(egglist.Count>0){
                foreach(int id in egglist){
                    // Each call rescans the full requirement table, so the cost grows with the
                    // number of matching crafts times the table size.
                    List<cRequirement> req = GetCraftingRequirement(id);
                    if(req.Count>=1){
                        foreach(cRequirement cr in req){
                            if(cr.reqKey == itemID){
                                return cr.craftingID;
                            }
                        }
                    }

                }
            }
            return 0;
        }

        public static List<cItem> GetCraftingItems(int craftingID)
        {
            if (s_CraftingData == null)
            {
                init();
            }

            // Linear scan. An unknown craftingID yields an empty list.
            List<cItem> list = new List<cItem>();
            foreach (cItem c in s_CraftingData.craftingItem)
            {
                if (c.craftingID == craftingID)
                {
                    list.Add(c);
                }
            }
            return list;
        }   // end GetCraftingItems()

        /// <summary>
        /// Gets a list of ID's for the given craft.
        /// </summary>
        /// <returns>The crafting item I ds.</returns>
        /// <param name="craftingID">Crafting I.</param>
        public static List<int> GetCraftingItemItemIDs(int craftingID)
        {
            List<int> itemIDList = new List<int>();
            // cycle through each item for this crafting
            foreach (cItem item in GetCraftingItems(craftingID))
            {
                itemIDList.Add(item.itemID);
            }

            return itemIDList;
        }   // end GetCraftingItemIDs()

        /// <summary>
        /// Flattens a Craft into its component Items and returns all the items.
        /// </summary>
        /// <returns>The craft.</returns>
        /// <param name="craftingID">Crafting I.</param>
        public static List<Item> FlattenCraft(int craftingID)
        {
            // List to store our list
            List<Item> itemList = new List<Item>();

            // cycle through each item for this crafting
            foreach (int itemID in GetCraftingItemItemIDs(craftingID))
            {
                // Flattern our specific item
                itemList.AddRange(FlattenItem(itemID));
            }

            return itemList;
        }   // end FlattenCraft()

        public static List<Item> FlattenPack(int itemID)
        {
            List<Item> itemList = new List<Item>();

            // get the attributes for our item
            List<ItemAttribute> aList = ItemDB.GetItemAttributes(itemID);

            //cycle through these attributes
            foreach (ItemAttribute ia in aList)
            {
                // For a pack, val1 of each attribute is the ID of a contained item, which is then
                // flattened in turn.
                itemList.AddRange(FlattenItem(ia.val1));
            } // end foreach attribute

            return itemList;
        } // end FlattenPack(int itemID);


        /// <summary>
        /// Function to take any item and convert it into a list of items that represent the individual items inside it.
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="itemID">Item I.</param>
        public static List<Item> FlattenItem(int itemID)
        {
            // Create a blank list to return the items
            List<Item> returnList = new List<Item>();

            // If our itemID exists in the ItemDB
            if (ItemDB.ItemExists(itemID))
            {
                Item i = ItemDB.GetItem(itemID);
                switch ((ItemCategory)i.category)
                {
                    case ItemCategory.Craft:
                        // For a Craft item, val0 holds the crafting ID to expand.
                        returnList.AddRange(FlattenCraft(i.val0));
                        break;
                    case ItemCategory.Pack:
                        returnList.AddRange(FlattenPack(i.ID));
                        break;
                    default:
                        returnList.Add(i);
                        break;
                }

            }

            return returnList;
        } // end FlattenItem()

        /// <summary>
        /// One leaf item with its overall drop chance and quantity range after all nesting has been
        /// multiplied in.
        /// </summary>
        public class QuantityChanceItem
        {
            public Item item;
            public float chance;
            public int minQuantity;
            public int maxQuantity;

            public QuantityChanceItem()
            {
            }
            
            public QuantityChanceItem(Item item, float chance, int min, int max)
            {
                this.item = item;
                this.chance = chance;
                this.minQuantity = min;
                this.maxQuantity = max;
            }
        }

        /// <summary>
        /// Turns a craft's weighted entries into per-item chances. Weights 1 and 3 give chances
        /// 0.25 and 0.75.
        /// </summary>
        public static List<QuantityChanceItem> FlattenCraftQC(int craftingID)
        {
            List<QuantityChanceItem> returnList = new List<QuantityChanceItem>();

            int totalWeight = 0;
            List<cItem> list = GetCraftingItems(craftingID);

            foreach (cItem craftingItem in list)
            {
                totalWeight += craftingItem.weight;
            }

            foreach (cItem craftingItem in list)
            {
                // When the weights sum to 0, every entry gets chance 1 instead of dividing by
                // zero.
                float chance = totalWeight == 0 ? 1 : (float) craftingItem.weight / (float) totalWeight;
                var itemsQC = FlattenItemQC(craftingItem.itemID);
                foreach (var itemQC in itemsQC) {
                    // The flattened objects are new for each call, so scaling them in place does
                    // not touch shared data. Nested chances multiply: 0.5 inside 0.25 gives 0.125.
                    itemQC.chance *= chance;
                    itemQC.minQuantity *= craftingItem.min;
                    // Ranges multiply through nesting. A craft entry with min 2 and max 4, holding
                    // a pack attribute with val2 3 and val3 5, gives 6 to 20.
                    itemQC.maxQuantity *= craftingItem.max;
                    returnList.Add(itemQC);
                }
            }

            return returnList;
        }

        public static List<QuantityChanceItem> FlattenPackQC(int itemID)
        {
            List<QuantityChanceItem> returnList = new List<QuantityChanceItem>();
            // get the attributes for our item
            List<ItemAttribute> aList = ItemDB.GetItemAttributes(itemID);

            //cycle through these attributes
            foreach (ItemAttribute ia in aList)
            {
                foreach (QuantityChanceItem item in FlattenItemQC(ia.val1)) {
                    // For packs, val2 scales the minimum quantity and val3 scales the maximum.
                    item.minQuantity *= ia.val2;
                    item.maxQuantity *= ia.val3;
                    returnList.Add(item);
                }
            } // end foreach attribute
            return returnList;
        } // end FlattenPackQC(int itemID);
        
        public static List<QuantityChanceItem> FlattenItemQC(int itemID) {
            List<QuantityChanceItem> returnList = new List<QuantityChanceItem>();

            Item i = ItemDB.GetItem(itemID);
            switch ((ItemCategory)i.category)
            {
                case ItemCategory.Craft:
                    returnList.AddRange(FlattenCraftQC(i.val0));
                    break;
                case ItemCategory.Pack:
                    returnList.AddRange(FlattenPackQC(i.ID));
                    break;
                default:
                    // A plain item starts at chance 1 and quantity 1..1, so the multipliers
                    // applied by callers give the final values.
                    QuantityChanceItem qci = new QuantityChanceItem(i, 1, 1, 1);
                    returnList.Add(qci);
                    break;
            }

            return returnList;
        }

        //-------------------------------------------------------------------
        //-------------classes-----------------------------------------------
        //-------------------------------------------------------------------
        [System.Serializable]
        public class cAll
        {
            public cInfo[] crafting;
            public cRequirement[] craftingRequirement;
            public cType[] craftingType;
            public cItem[] craftingItem;
        }   // End of class cAll

        [System.Serializable]
        public class cInfo
        {
            public int ID;
            public int craftingType;
            public string name;
        }   // End of class cInfo

        [System.Serializable]
        public class cRequirement
        {
            public int craftingID;
            public int craftingReqType;
            public int reqKey;
            public int reqVal;
        }   // End of class cRequirement

        [System.Serializable]
        public class cType
        {
            public int ID;
            public string name;
        }   // End of class cType

        [System.Serializable]
        public class cItem
        {
            public int craftingID;
            public int itemID;
            public int weight;
            public int min;
            public int max;
        }   // End of class cItem

    }   // End of CraftingDB class
}   // End of DB namespace
