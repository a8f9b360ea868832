using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    /// <summary>
    /// Gold mine rows keyed by integer ID, lazily loaded on first use.
    /// </summary>
    public class GoldMineDB
    {
        // all Items
        static Dictionary<int, GoldMineItem> s_Items;

        // This class is for storing individual gold mine items
        [System.Serializable]
        public class GoldMineItem
        {
            public int level;
            public int silverPerSecond;
            public int maxSilver;

            public GoldMineItem(int level, int silverPerSecond, int maxSilver)
            {
                this.level = level;
                this.silverPerSecond = silverPerSecond;
                this.maxSilver = maxSilver;
            }
        }

        public static void initFromEditor()
        {
        }   // GoldMineDB.initFromEditor()

        /// <summary>
        /// Default initialization for the Gold Mine DB
        /// </summary>
        public static void init()
        {
            TextAsset binText = DBFileHelper.TestLoadFromAB("GoldMineDB");
            ObjectSerializer<Dictionary<int, GoldMineItem>> osc = new ObjectSerializer<Dictionary<int, GoldMineItem>>();
            s_Items = osc.GetSerializedObjectFromTextAsset(binText);
        }   // GoldMineDB.init()

        static void initFromJSON()
        {
        }   // GoldMineDB.initFromJSON()

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public static GoldMineItem getGoldMineData(int ID)
        {
            //check to make sure items are initialized, if not init them
            if (s_Items == null)
            {
                init();
            }

            //check to make sure the element is found
            if (s_Items.ContainsKey(ID))
            {
                return s_Items[ID];
            }

            return null;
        }   //  GoldMineDB.getGoldMineData()

        public static Dictionary<int, GoldMineItem> getAllGoldMineItems()
        {
            //check to make sure items are initialized, if not init them
            if (s_Items == null)
            {
                init();
            }

            // Returns the cached dictionary itself, so changes made by callers alter what every
            // later lookup sees.
            return s_Items;
        }
    }
}
