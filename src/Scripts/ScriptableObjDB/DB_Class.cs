/*
 * Holds unit class data loaded lazily: classes by ID, default unit keys per class, and a reverse
 * map from rank-up item to class. init loads the two assets first and only then builds the reverse
 * map. Building that map calls getUnitClass and GetRankupItem, which skip loading again because
 * s_UnitClasses is already set by then. GetRankupItem resolves a class's rank-up step to a
 * crafting requirement through CraftingDB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DB
{
    public static class ClassDB
    {       
        public enum Affinity
        {
            None = 0,
            Wyld = 1,
            Dark = 2,
            Gaea = 3,
            Mirror = 4,
            Elemental = 5
        }

        static Dictionary<int, UnitClass> s_UnitClasses;

        public static UnitClass getUnitClass(int classID)
        {
            if (s_UnitClasses == null)
            {
                init();
            }

            UnitClass aClass = null;
            // TryGetValue leaves aClass null for unknown IDs.
            s_UnitClasses.TryGetValue(classID, out aClass);
            return aClass;
        }

        [Serializable]
        public class UnitClass
        {
            public int ID;
            public string name;
            public string resourceName;
            public string img;
            public string imgPiece;
            public int b_hp;
            public int b_att;
            public int b_level;
            public int b_def;
            public int b_spd;
            public float b_crit;
            public float b_critDmg;
            public float b_spec;
            public float b_pen;
            public float l_hp;
            public float l_att;
            public float l_def;
            public float l_spd;
            public float l_crit;
            public float l_critDmg;
            public float l_spec;
            public float l_pen;
            public bool hidden;
            public int[] properties;
            public rankBonus[] rankB;
            public rankUpObj[] rankUp;
            public friendBaseObj[] friendBase;
            public awakenBonus[] awakeB;
        }
        [Serializable]
        public class rankBonus
        {
            public int rank;
            public int att;
            public int hp;
            public int def;
            public int spd;
            public float crit;
            public float critDmg;
            public float special;
            public float penetration;
        }
        [Serializable]
        public class rankUpObj
        {
            public int rank;
            public int reqLevel;
            public int craftingID;
        }
        [Serializable]
        public class friendBaseObj
        {
            public int classID2;
            public int exp;
        }
        [Serializable]
        public class awakenBonus
        {
            public int awakeLvl;
            public int att;
            public int hp;
            public int def;
            public int spd;
            public float crit;
            public float critDmg;
            public float special;
            public float penetration;
        }

        [Serializable]
        public class DefaultUnitKey
        {
            public int classID;
            public int keyID;
        }

        static List<DefaultUnitKey> s_DefaultClassKeys;
        /// <summary>
        /// Maps the reqKey of each class's rank 1 requirement to that class's ID.
        /// </summary>
        static Dictionary<int, int> s_RankupItemClasses;

        public static void initFromEditor()
        { }

        public static void init()
        {
			TextAsset dataUnitClasses = DBFileHelper.TestLoadFromAB (typeof(ClassDB).Name + "_UnitClasses");
			ObjectSerializer<Dictionary<int, UnitClass>> serializerUnitClasses = new ObjectSerializer<Dictionary<int, UnitClass>>();
			s_UnitClasses = serializerUnitClasses.GetSerializedObjectFromTextAsset(dataUnitClasses);

			TextAsset dataClassDefaultKeys = DBFileHelper.TestLoadFromAB (typeof(ClassDB).Name + "_DefaultClassKeys");
			ObjectSerializer<List<DefaultUnitKey>> serializerClassKeys = new ObjectSerializer<List<DefaultUnitKey>>();
			s_DefaultClassKeys = serializerClassKeys.GetSerializedObjectFromTextAsset(dataClassDefaultKeys);

			// Has to come after s_UnitClasses is assigned; otherwise the lookups inside it would
			// call init again.
			BuildRankUpDictionary();
		}

        static void initFromJSON()
        { }

        private static void BuildRankUpDictionary()
        {
            s_RankupItemClasses = new Dictionary<int, int>();
            foreach (GSCharacter staticChar in GSStaticData<GSCharacter>.data.Values)
            {
                if (!staticChar.enabled) continue; // skip cheats and test classes

                UnitClass aClass = getUnitClass(staticChar.classID);
                if (aClass == null) continue;
                // Only the rank 1 requirement is indexed. On a duplicate key the first class seen
                // keeps it and later ones are logged.
                if (GetRankupItem(aClass.ID, 1) != null)
                {
                    if (!s_RankupItemClasses.ContainsKey(GetRankupItem(aClass.ID, 1).reqKey))
                    {
                        s_RankupItemClasses.Add(GetRankupItem(aClass.ID, 1).reqKey, aClass.ID);
                    }
                    else
                    {
                        Debug.LogError("ERROR! duplicate rankup item found: " + GetRankupItem(aClass.ID, 1).reqKey +
                            " for unitID: " + aClass.ID);
                    }
                }
            }
        }

        public static Dictionary<int, UnitClass> getAllClasses()
        {
            if (s_UnitClasses == null)
            {
                init();
            }

            return s_UnitClasses;
        }

        public static CraftingDB.cRequirement GetRankupItem(int classID, int currRank)
        {
            if (s_UnitClasses == null)
            {
                init();
            }

			// A class with no rank-up data returns null, and the error is logged only for enabled
			// characters.
			if (s_UnitClasses.ContainsKey(classID) && s_UnitClasses[classID].rankUp == null) {
				GSCharacter c = GSCharacter.ByClassID(classID);
				if (c != null && c.enabled) {
					Debug.LogError("no CraftingRequirement data found for classID " + classID + ", rank " + currRank + " (" + c.displayName + " " + c.name + ")");
				}
				return null;
			}

            // currRank starts at 1, and rank r reads rankUp[r-1]. For example, with three entries,
            // currRank 3 reads index 2 and currRank 4 gives null.
            if (s_UnitClasses.ContainsKey(classID) &&
                s_UnitClasses[classID].rankUp.Length > currRank-1 &&
                currRank >= 1 &&
                s_UnitClasses[classID].rankUp[currRank-1] != null)
            {
                // FirstOrDefault gives null when the crafting entry has no requirements.
                CraftingDB.cRequirement data = CraftingDB.GetCraftingRequirement(s_UnitClasses[classID].rankUp[currRank-1].craftingID).FirstOrDefault();
                return data;
            }
            return null;
        }

        public static int GetRankupItemClass(int itemID)
        {
            if (s_UnitClasses == null)
            {
                init();
            }

            // The map is built in the same init that fills s_UnitClasses, so the null check above
            // covers it. Unknown items give 0.
            if (s_RankupItemClasses.ContainsKey(itemID))
            {
                return s_RankupItemClasses[itemID];
            }

            return 0;
        }

        public static bool ClassHasProperty(int classID, int property)
        {
            UnitClass uClass = getUnitClass(classID);
            // Unknown classes and classes with no property list give false.
            if (uClass != null && uClass.properties != null)
            {
                for (int i = 0; i<uClass.properties.Length;i++)
                {
                    if (uClass.properties[i] == property)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static List<int> GetDefaultKeys(int classID)
        {
            if (s_DefaultClassKeys == null)
            {
                init();
            }

            List<int> keys = new List<int>();

            // Collects every key listed for the class in file order; the list is empty if none are
            // listed.
            foreach(DefaultUnitKey classKeyObj in s_DefaultClassKeys)
            {
                if (classKeyObj.classID == classID)
                {
                    keys.Add(classKeyObj.keyID);
                }
            }

            return keys;
        }
    }
}
