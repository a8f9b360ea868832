/*
 * Answers friendship queries from one table that is deserialized on first use: the level reached
 * for an experience value, the experience a level requires, a level's combo chance and a class's
 * skill. Every public query calls Init while s_FriendshipData is still null, so callers need no
 * setup order, and later calls reuse the cached arrays. Each lookup is a linear scan over fLvl or
 * fSkills. When nothing matches, the level query returns -1 and the others return 0.
 */
using System;
using UnityEngine;

namespace DB
{
    public class FriendshipDB
    {
        static FriendshipImport s_FriendshipData = null;

        public static void initFromEditor()
        {
        }   // FriendshipDB.initFromEditor()

        /// <summary>
        /// Default initialization for the Friendship DB
        /// </summary>
        public static void Init()
        {
            TextAsset binText = DBFileHelper.TestLoadFromAB("FriendshipDB");
            ObjectSerializer<FriendshipImport> osc = new ObjectSerializer<FriendshipImport>();
            s_FriendshipData = osc.GetSerializedObjectFromTextAsset(binText);
        }   // FriendshipDB.init()

        static void initFromJSON()
        {
        }   // FriendshipDB.initFromJSON()

        /// <summary>
        /// Walks every level row and keeps the last one whose reqExp is at or below fExp, so the
        /// result depends on rows being in ascending reqExp order. For example, with rows (level 1,
        /// 0), (level 2, 100) and (level 3, 250), an fExp of 180 yields 2. An fExp below every
        /// threshold returns -1.
        /// </summary>
        public static int GetFriendshipLevel(int fExp)
        {
            if (s_FriendshipData == null)
            {
                Init();
            }

            int level = -1;
            foreach (FriendshipLvl l in s_FriendshipData.fLvl)
            {
                if (fExp >= l.reqExp)
                {
                    level = l.level;
                }
            }

            return level;
        }   // end GetFriendshipLevel()

        /// <summary>
        /// The first row with a matching level wins. An absent level returns 0, which callers
        /// cannot tell apart from a row that requires 0 experience.
        /// </summary>
        public static int GetFriendshipExpNeeded(int fLvl)
        {
            if (s_FriendshipData == null)
            {
                Init();
            }

            foreach (FriendshipLvl l in s_FriendshipData.fLvl)
            {
                if (l.level == fLvl)
                {
                    return l.reqExp;
                }
            }

            // No exp found
            return 0;
        }   // end GetFriendshipExp()

        /// <summary>
        /// Only the first row with a matching level is used. For example, a stored 35 yields 0.35
        /// and a stored 150 is clamped to 1.
        /// </summary>
        public static float GetComboChance(int fLvl)
        {
            if (s_FriendshipData == null)
            {
                Init();
            }

            foreach (FriendshipLvl l in s_FriendshipData.fLvl)
            {
                if (l.level == fLvl)
                {
                    // return the chance, convert the value in the database
                    // to a decimal used for doing random rolls
                    return Mathf.Clamp(l.comboChance / 100.0f, 0.0f, 1.0f);
                }
            }

            // No chance found, default to 0
            return 0;
        }   // end GetComboChance()

        /// <summary>
        /// The first entry for the class wins. A class with no entry gets 0.
        /// </summary>
        public static int GetClassFriendshipSkillID(int classID)
        {
            if (s_FriendshipData == null)
            {
                Init();
            }

            foreach (FriendshipSkill s in s_FriendshipData.fSkills)
            {
                if (s.classID == classID)
                {
                    return s.skillID;
                }
            }
            // not found, return 0
            return 0;
        }

        //-------------------------------------------------------------------
        //--------------------------------Sub-Classes------------------------
        //-------------------------------------------------------------------

        [System.Serializable]
        class FriendshipLvl
        {
            /// <summary>
            /// Stored as a percentage. GetComboChance divides it by 100.
            /// </summary>
            public float comboChance;
            public int level;
            public int reqExp;

            public FriendshipLvl(float comboChance, int level, int reqExp)
            {
                this.comboChance = comboChance;
                this.level = level;
                this.reqExp = reqExp;
            }
        }// End of class FriendshipLvl

        [System.Serializable]
        class FriendshipSkill
        {
            public int classID;
            public int skillID;


            public FriendshipSkill(int classID, int skillID)
            {
                this.classID = classID;
                this.skillID = skillID;
            }
        }

        /// <summary>
        /// Root shape of the deserialized FriendshipDB asset. Both arrays are iterated without null
        /// checks, so the asset has to supply both.
        /// </summary>
        [System.Serializable]
        class FriendshipImport
        {
            public FriendshipLvl[] fLvl;
            public FriendshipSkill[] fSkills;
        }
    }// End of FriendshipDB class
}
