/*
 * Keeps the awakening rows per class and awakening level, loaded lazily from an asset. It also
 * maps awakening levels to unit key IDs, and BattleDB uses that map to give awakenings to enemy
 * units. Each lookup scans the list in order and returns the first row that matches both class and
 * awakening level.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class AwakenDB
    {
        static List<AwakenObj> s_AwakenData = null;
        private const int awakenLvlMax = 9;
        /// <summary>
        /// Awakening level i is shown by holding key 100 + i; levels run from 1 to 9.
        /// </summary>
        public static Dictionary<int, int> s_AwakenKeys = new Dictionary<int, int>()
        {
            { 1, 101 },
            { 2, 102 },
            { 3, 103 },
            { 4, 104 },
            { 5, 105 },
            { 6, 106 },
            { 7, 107 },
            { 8, 108 },
            { 9, 109 }
        };
        public static Color s_AwakenColor1 = Color.blue;
        public static Color s_AwakenColor2 = Color.cyan;
        public static Color s_AwakenColor3 = Color.red;

        public static void initFromEditor()
        {
        }

		public static int GetAwakendLevel(Dictionary<int,int> unitKeys)
		{
			if (unitKeys == null) return 0;
			// Scans from 9 down, so the highest key held wins. For example, holding 101 and 103
			// gives 3, and holding none gives 0.
			for (int i = AwakenDB.awakenLvlMax; i > 0; i--)
			{
				if (unitKeys.ContainsKey(s_AwakenKeys[i]))
				{
					return i;
				}
			}
			return 0;
		}

		public static void init()
		{
			TextAsset dataFile = DBFileHelper.TestLoadFromAB (typeof(AwakenDB).Name);
			ObjectSerializer<List<AwakenObj>> serializer = new ObjectSerializer<List<AwakenObj>> ();
			s_AwakenData = serializer.GetSerializedObjectFromTextAsset (dataFile);
		}

        static void initFromJSON()
        { }

        public static int GetAwakeningCraftingID(int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
            {
                init();
            }
            // Returns 0 when no row matches.
            foreach(AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.craftingID;
                }
            }
            return 0;
        }

        public static bool AwakenSkillIsNew(int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
            {
                init();
            }
            foreach (AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.isNewSkill;
                }
            }
            // Returns false when no row matches.
            return false;
        }

        public static string GetAwakenSkillDesc(int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
            {
                init();
            }
            foreach (AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.skillDesc;
                }
            }
            // Returns an empty string when no row matches.
            return string.Empty;
        }
    }

    [System.Serializable]
    public class AwakenObj
    {
        public int classID;
        public int awakeLvl;
        public int hp;
        public int att;
        public int def;
        public int spd;
        public int crit;
        public float critDmg;
        public float special;
        public float penetration;
        public int craftingID;
        public bool isNewSkill;
        public string skillDesc;
    }
}
