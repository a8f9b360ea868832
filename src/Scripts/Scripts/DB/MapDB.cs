using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    /// <summary>
    /// Map entries keyed by integer ID, lazily loaded on first use.
    /// </summary>
    public class MapDB
    {
        // This class is for storing individual map items
        [System.Serializable]
        public class MapItem
        {
            public int ID;
            public string name;         // map name
            public string assetName;    // bundle name

            public MapItem(int ID, string name, string assetName)
            {
                this.ID = ID;
                this.name = name;
                this.assetName = assetName;
            }
        }

        // all map items
        static Dictionary<int, MapItem> s_Items;

        public static void initFromEditor()
        {
        }   // MapDB.initFromEditor()

        /// <summary>
        /// Default initialization for the Map DB
        /// </summary>
        public static void init()
        {
            TextAsset binText = DBFileHelper.TestLoadFromAB("MapDB");
            ObjectSerializer<Dictionary<int, MapItem>> osc = new ObjectSerializer<Dictionary<int, MapItem>>();
            s_Items = osc.GetSerializedObjectFromTextAsset(binText);
        }   // MapDB.init()

        static void initFromJSON()
        {
        }   // MapDB.initFromJSON()

        /// <summary>
        /// Gets the map by ID.
        /// </summary>
        /// <returns>The map.</returns>
        /// <param name="ID">I.</param>
        public static MapItem getMap(int ID)
        {
            if (s_Items == null)
                init();

            // The indexer throws KeyNotFoundException for an unknown ID, unlike the name overload,
            // which returns null.
            return s_Items[ID];
        }   // MapDB.getMap()

        /// <summary>
        /// Gets the map by name
        /// </summary>
        /// <returns>The map.</returns>
        /// <param name="name">Name.</param>
        public static MapItem getMap(string name)
        {
            if (s_Items == null)
                init();

            // The first map with an exactly equal name is returned, using case-sensitive ordinal
            // comparison.
            foreach (MapItem map in s_Items.Values)
            {
                if (map.name == name)
                {
                    return map;
                }
            }

            return null;
        }   // MapDB.getMap()

        /// <summary>
        /// Gets all maps.
        /// </summary>
        /// <returns>The all maps.</returns>
        public static Dictionary<int, MapItem> getAllMaps()
        {
            if (s_Items == null)
                init();

            // Returns the live cache. Changes made by callers affect every later lookup.
            return s_Items;
        }   // MapDB.getAllItems()

    } // end MapDB class
}   // end DB namespace
