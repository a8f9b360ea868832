/*
 * Keeps the account level table, keyed by level, as lazily loaded static data. Each lookup first
 * loads the table if it is still null. GetAccountLevel turns an experience total into a level, and
 * the other methods compare the current user's experience against the rows' thresholds.
 */
using System.Collections.Generic;
using UnityEngine;



namespace DB
{

    public class AccountLevelDB
    {
        /// <summary>
        /// Null until init runs; every public lookup checks this first.
        /// </summary>
        static Dictionary<int, AccountLevelObj> s_AccountLevelData = null;

        public static void initFromEditor()
        { }

        public static void init()
        {
			// The asset is looked up by the class name.
			TextAsset dataFile = DBFileHelper.TestLoadFromAB(typeof(AccountLevelDB).Name);

			ObjectSerializer<Dictionary<int, AccountLevelObj>> serializer = new ObjectSerializer<Dictionary<int, AccountLevelObj>>();
			s_AccountLevelData = serializer.GetSerializedObjectFromTextAsset(dataFile);
        }

        static void initFromJSON()
        { }

        public static AccountLevelObj GetAccountLevelData(int lvl)
        {
            if (s_AccountLevelData == null)
            {
                init();
            }
            // Unknown levels give null rather than throwing.
            if (s_AccountLevelData.ContainsKey(lvl))
            {
                return s_AccountLevelData[lvl];
            }
            return null;
        }

        public static float GetExpPctToNextLevel()
        {
            int curLevel = AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp);
            AccountLevelObj currData = AccountLevelDB.GetAccountLevelData(curLevel);
            AccountLevelObj nextData = AccountLevelDB.GetAccountLevelData(curLevel + 1);
            if (currData != null && nextData != null)
            {
				// The progress is a fraction between this level's threshold and the next. For
				// example, thresholds 100 and 300 with 200 experience give 0.5; values outside 0
				// to 1 are clamped.
				float expDifference = Mathf.Clamp((float)(BlitzHelper.currentUser.exp - currData.exp) 
                    / (float)(nextData.exp - currData.exp), 0f, 1f);
                return expDifference;
            }
            // Gives 0 when either row is missing, for example at the highest level in the table.
            return 0f;
        }
        
		// Returns the highest level we have under our userExp
		public static int GetAccountLevel(long userExp)
        {    
            if (s_AccountLevelData == null)
            {
                init();
            }                

            // The result is at least 1, even if no row's threshold is reached.
            int highestLevel = 1;
            foreach(int level in s_AccountLevelData.Keys)
            {
                // The highest qualifying level is kept, so the dictionary's enumeration order does
                // not matter. userExp is cast to int before the comparison.
                if (s_AccountLevelData[level].exp <= (int)userExp)
                {
                    if (s_AccountLevelData[level].level > highestLevel)
                    {
                        highestLevel = s_AccountLevelData[level].level;
                    }
                }               
            }
            return highestLevel;
        }

        public static long ExpToLevel(int level)
        {
            if (s_AccountLevelData == null)
            {
                init();
            }
            // With no current user, the experience counts as 0.
            long currentEXP = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.exp : 0;
            foreach (AccountLevelObj obj in s_AccountLevelData.Values)
            {
                if (obj.level == level)
                {
                    // The result is negative when the user is already past that threshold, and -1
                    // is returned when no row has the level.
                    return (obj.exp - currentEXP);
                }
            }
            return -1;
        }
    }

    [System.Serializable]
    public class AccountLevelObj
    {
        public int level;
        public int exp;
        public int maxStamPVE;
        public int maxStamQuickLoot;
        public int craftingID;
        public int keyID;
        public int maxStoreHeroCommon;
        public int maxStoreHeroRare;
        public int maxStoreHeroVRare;
        public int maxStoreHeroMythic;
        public int maxStoreHeroLegendary;
    }
}
