/*
 * Holds store, rarity and in-app purchase tables deserialized from the StoreDB text asset, and
 * answers lookups against them. Every lookup except GetStoreItemCost calls Init first while the
 * data is null, so callers need no setup order; Init reloads and replaces everything. Lookups scan
 * lists in data order and return the first match, or null or zero when nothing matches.
 * GetStoreItems also filters by the current user's keys and A/B group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class StoreDB
    {
        /// <summary>
        /// Root object that Init deserializes; each list is searched by the getters below.
        /// </summary>
        [System.Serializable]
        public class StoreImport
        {
            public List<StoreObj>storeObj;
            public List<StoreRarityRate> rarityRates;
            public List<IAPIOS> IAPsIOS;
            public List<IAPAndroid> IAPsAndroid;
            public List<StoreHeroRarityDayLimit> heroRarityDayLimit;
            public List<IAP> IAPs;
        }

        [System.Serializable]
        public class StoreObj
        {
            public int ID;
            public int craftingID;
            public int tabID;
            public int order;
            /// <summary>
            /// 0 means no requirement; otherwise GetStoreItems drops the item unless the user holds
            /// this key.
            /// </summary>
            public int reqKey;
            /// <summary>
            /// When nonzero and held by the user, GetStoreItems drops the item.
            /// </summary>
            public int hideKey;
            public int limit;
            public int limitTime;
            public string name;
            public string image;
            public string frontImage;
            public string desc;
            public int descQuantity;
            /// <summary>
            /// 0 hides the item from GetStoreItems unless it is the user's new buy pack; 1 is
            /// needed for an event item to hide another item.
            /// </summary>
            public int visible;
            public int IAPID;
            public string bannerTxt;//tag over store image
            public int isEventItem;
            /// <summary>
            /// With isEventItem 1, visible 1 and this above 0, the store item with this ID is left
            /// out of GetStoreItems. Example: an event item with hideStoreItemID 40 removes item 40
            /// from every tab.
            /// </summary>
            public int hideStoreItemID;
        }

        [System.Serializable]
        public class IAPIOS
        {
            public int IAPID;
            public int appleID;
            public int descQuantity;
            public string displayName;
            public string desc;
            public string productID;
        }
        [System.Serializable]
        public class IAPAndroid
        {
            public int IAPID;
            public int descQuantity;
            public string displayName;
            public string desc;
            public string productID;
        }
        [System.Serializable]
        public class StoreItemIAP
        {
            public int IAPID;
            public int tabID;
            public int expireTS;
            public string image;
        }
        [System.Serializable]
        public class StoreHeroRarityDayLimit
        {
            public int rarityID;
            public int userLvl;
            public int maxQ;
        }
        [System.Serializable]
        public class StoreRarityRate
        {
            public int rarity;
            public int cost;
            public int currencyID;
            public float rate;
        }
        [System.Serializable]
        public class IAP
        {
            public int ID;
            public int giveItemID;
            public string name;

            //to check for price difference
            public float priceDevReference;
        }



        /// <summary>
        /// Null until the first lookup or Init; shared by all callers.
        /// </summary>
        private static StoreImport s_StoreData;

        //our IDs vs apple and google
        public static int s_NewBuyPackUnicornStoreItemID = 91001;
        /// <summary>
        /// GetStoreItems treats the Unicorn ID above as group A's new buy pack and this Ranger ID
        /// as group B's.
        /// </summary>
        public static int s_NewBuyPackRangerStoreItemID = 91003;

        public static void InitFromEditor()
        {
        }

        /// <summary>
        /// Loads the StoreDB text asset through DBFileHelper and replaces s_StoreData with the
        /// deserialized result.
        /// </summary>
        public static void Init()
        {
            TextAsset asset = DBFileHelper.TestLoadFromAB("StoreDB");
            ObjectSerializer<StoreImport> serializer = new ObjectSerializer<StoreImport>();
            s_StoreData = serializer.GetSerializedObjectFromTextAsset(asset);
        }

        static void InitFromJSON()
        {

        }


        /// <summary>
        /// First limit row for the rarity, or null.
        /// </summary>
        public static StoreHeroRarityDayLimit GetHeroRarityDayLimit(int rarityID)
        {
            if (s_StoreData == null) Init();
            foreach (StoreHeroRarityDayLimit data in s_StoreData.heroRarityDayLimit)
            {
                if (data.rarityID == rarityID) return data;
            }
            return null;
        }

        /// <summary>
        /// Builds the list for one tab in two passes: the first collects IDs that visible event
        /// items hide, the second filters every item by keys, tab, visibility and that hidden set.
        /// Result order follows the data.
        /// </summary>
        public static List<StoreObj> GetStoreItems(int tabID)
        {
            if (s_StoreData == null) Init();
            List<StoreObj> objs = new List<StoreObj>();
            List<int> alreadyAdded = new List<int>();

            foreach (StoreObj currObj in s_StoreData.storeObj)
            {
                //if this event item
                if (currObj.isEventItem == 1
                    && currObj.visible == 1//visible to all (as normal)
                    && currObj.hideStoreItemID > 0
                    )
                {
                    alreadyAdded.Add(currObj.hideStoreItemID);
                }
            }

            foreach (StoreObj currObj in s_StoreData.storeObj)
            {
                // Key gates run before anything else, so a held hideKey removes even the user's
                // new buy pack.
                if (currObj.reqKey!=0 && !BlitzHelper.currentUser.keys.ContainsKey(currObj.reqKey))//doesnt have key
                {
                    continue;
                }
                if (currObj.hideKey != 0 && BlitzHelper.currentUser.keys.ContainsKey(currObj.hideKey))//has key
                {
                    continue;
                }

                bool showNewBuyPack = false;

                bool test = BlitzHelper.currentUser.GetABGeneralGroup() == 'A' && currObj.ID == s_NewBuyPackUnicornStoreItemID;
                bool test2 = BlitzHelper.currentUser.GetABGeneralGroup() == 'B' && currObj.ID == s_NewBuyPackRangerStoreItemID;

                // Only the pack matching the user's A/B group gets this exception, letting it show
                // with visible 0; an item reaching here with a nonzero hideKey is one whose key
                // the user lacks.
                if (    test || test2 )
                {
                    if (currObj.hideKey <= 0){//if have 0 its default
                        showNewBuyPack = true;
                    }
                    else if (currObj.hideKey != 0 && !BlitzHelper.currentUser.keys.ContainsKey(currObj.hideKey))//doesnt have key
                    {//have old hideKeys now
                        showNewBuyPack = true;
                    }
                }

                // An item on another tab, hidden by an event item, or with visible 0 and no pack
                // exception is dropped.
                if (currObj.tabID == tabID && (currObj.visible != 0 || showNewBuyPack) && !alreadyAdded.Contains(currObj.ID) )//checking visible last because exceptions
                {
                    objs.Add(currObj);
                }
            }

            return objs;
        }

        /// <summary>
        /// First item with the ID, or null.
        /// </summary>
        public static StoreObj GetStoreItem(int storeItemID)
        {
            if (s_StoreData == null)
                Init();
            foreach (StoreObj currObj in s_StoreData.storeObj)
            {
                if (currObj.ID == storeItemID)
                {
                    return currObj;
                }
            }
            return null;
        }

        /// <summary>
        /// First Android record for the IAPID, or null; GetIOSIAP below does the same for iOS.
        /// </summary>
        public static IAPAndroid GetAndroidIAP(int IAPID)
        {
            if (s_StoreData == null) Init();
            foreach (IAPAndroid IAP in s_StoreData.IAPsAndroid)
            {
                if (IAP.IAPID == IAPID)
                    return IAP;
            }
            return null;
        }

        public static IAPIOS GetIOSIAP(int IAPID)
        {
            if (s_StoreData == null)
                Init();
            foreach (IAPIOS IAP in s_StoreData.IAPsIOS)
            {
                if (IAP.IAPID == IAPID)
                    return IAP;
            }
            return null;
        }

        /// <summary>
        /// Reads CraftingDB rather than store data: returns key and value of the first requirement
        /// whose craftingReqType is 3, else (0, 0), also when the crafting lookup gives null.
        /// </summary>
        public static KeyValuePair<int, int> GetStoreItemCost(int craftID)
        {
            List<CraftingDB.cRequirement> reqs = CraftingDB.GetCraftingRequirement(craftID);
            if (reqs != null)
            {
                foreach (CraftingDB.cRequirement req in reqs)
                {
                    if (req.craftingReqType == 3)
                    {
                        return new KeyValuePair<int, int>(req.reqKey, req.reqVal);
                    }
                }
            }
            return new KeyValuePair<int, int>(0,0);
        }

        /// <summary>
        /// First rate row for the rarity, or null.
        /// </summary>
        public static StoreRarityRate GetRarityData(int rarityID)
        {
            if (s_StoreData == null)
                Init();
            foreach (StoreRarityRate rarityData in s_StoreData.rarityRates)
            {
                if (rarityData.rarity == rarityID)
                {
                    return rarityData;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when no IAP has the ID, which callers can't tell apart from a stored price of
        /// 0.
        /// </summary>
        public static float getDevReferencePrice (int iapID)
        {
            if (s_StoreData == null)
                Init();

            foreach (IAP item in s_StoreData.IAPs)
            {
                if(item.ID == iapID)
                {
                    return item.priceDevReference;
                }
            }
            return 0;
        }
    }
}
