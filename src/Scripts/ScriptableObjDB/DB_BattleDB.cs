/*
 * Keeps the battle and zone tables, both loaded by init from one asset and indexed by ID. Query
 * methods load on first use, then filter or look up battles. GetBattleEnemies turns a battle's
 * unit rows into Character objects grouped by unit group, applying skill overrides, stats and
 * awakening keys. Unlock and completion checks compare the battle's key IDs against the keys of
 * BlitzHelper.currentUser.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DB
{
    public class BattleDB
    {
        /// <summary>
        /// Valid difficulty values are 0 to 2.
        /// </summary>
        public static readonly int DIFFICULTY_COUNT = 3; // 0, 1, 2
        public static Dictionary<int, BattleZone> s_BattleZones;
        public static Dictionary<int, BattleDBItem> s_Battles;
        [Serializable]
        public class BattleImport
        {
            public BattleDBItem[] battles;
            public BattleZone[] battleZones;
        }

        [Serializable]
        public class BattleDBItem
        {
            public int ID;
            public string name;
            public string desc;
            public int zoneID;
            public int mapID;
            public int difficulty;
            public int needKey;
            public int needKeyQuickLoot;
            public int winKey;
            public int staminaCost;
            public int quickLootCost;
            public BattleUnitDBItem[] units;
            public BattleRewardObj reward;
        }

        [Serializable]
        public class BattleUnitDBItem
        {
            public int ID;
            public string name;
            public float power;
            public int classID;
            public int level;
            public int awakenLvl;
            public float statMultiplier;
            public int rank;
            public int group;
            public BattleInitChar.BossType isBoss;
            public string skill1Override;
            public string skill2Override;
            public string skill3Override;
            public string skill4Override;
            public int useSkillsInSequence;
            public float aiOverride;
        }

        [Serializable]
        public class BattleRewardObj
        {
            public int minExp;
            public int maxExp;
            public int minCurrency;
            public int maxCurrency;
            public int currencyType;
            public int heroPieceCraftingID;
            public float heroPieceDropPct = 1;
            public int craftingID2;
            public int craftingID3;
            public int userExp;
        }

        [Serializable]
        public class BattleZone
        {
            public int ID;
            public int lvlReq;
            public string name = string.Empty;
            public string desc = string.Empty;
            public string bgSprite = string.Empty;
        }

        public static void initFromEditor()
        { }

        public static void init()
        {
			TextAsset dataFile = DBFileHelper.TestLoadFromAB(typeof(BattleDB).Name);

			ObjectSerializer<BattleImport> serializer = new ObjectSerializer<BattleImport>();
			BattleImport import = serializer.GetSerializedObjectFromTextAsset(dataFile);

			// Both dictionaries are rebuilt together, so checking either one for null is enough to
			// trigger loading.
			s_Battles = new Dictionary<int, BattleDBItem>();
			s_BattleZones = new Dictionary<int, BattleZone>();

			foreach (BattleDBItem item in import.battles)
			{
				// Dictionary.Add throws on a repeated ID, so a duplicate battle or zone ID makes
				// init fail.
				s_Battles.Add(item.ID, item);
			}
			foreach (BattleZone item in import.battleZones)
			{
				s_BattleZones.Add(item.ID, item);
			}
		}

        static void initFromJSON()
        { }

        public static Dictionary<int, BattleDBItem> GetAllBattles()
        {
            if (s_Battles == null)
            {
                init();
            }
            return s_Battles;
        }

        public static Dictionary<int, BattleZone> GetAllBattleZones()
        {
            if (s_BattleZones == null)
            {
                init();
            }
            return s_BattleZones;
        }

        /// <summary>
        /// Each call returns a new list, which is empty when nothing matches; difficulty defaults
        /// to 0.
        /// </summary>
        public static List<BattleDBItem> GetBattlesInZone(int zoneID, int difficulty=0)
        {
            if (s_Battles == null)
            {
                init();
            }
            List<BattleDBItem> returnData = new List<BattleDBItem>();
            foreach (BattleDBItem dbItem in s_Battles.Values)
            {
                if (dbItem.zoneID == zoneID && dbItem.difficulty == difficulty)
                {
                    returnData.Add(dbItem);
                }
            }

            return returnData;
        }

        public static BattleDBItem GetBattleByName(string name)
        {
            if (s_Battles == null)
            {
                init();
            }
            // If names repeat, which battle is returned depends on dictionary enumeration order.
            foreach (BattleDBItem dbItem in s_Battles.Values)
            {
                if (dbItem.name == name)
                {
                    return dbItem;
                }
            }

            return null;
        }

        public static Dictionary<int, List<Character>> GetBattleEnemies(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }

            // An unknown battle ID gives an empty dictionary.
            Dictionary<int, List<Character>> data = new Dictionary<int, List<Character>>();
            if (s_Battles.ContainsKey(battleID))
            {
                BattleDBItem battle = s_Battles[battleID];                
                foreach (BattleUnitDBItem unit in battle.units)
                {
                    GSCharacter character = GSCharacter.ByClassID(unit.classID);

                    // Only a non-blank skill1Override starts an override. Once it does, all four
                    // slots are replaced and empty overrides become null, so a blank
                    // skill2Override clears slot 2.
                    if (!string.IsNullOrEmpty(unit.skill1Override.Trim()))
                    {
                        // Clone the character so we don't mess with the original
                        GSCharacter newCharacter = new GSCharacter();
                        // A shallow copy of the public fields, so the shared static character row
                        // is not changed; fields of reference type still point to the same
                        // objects.
                        foreach (FieldInfo field in typeof(GSCharacter).GetFields())
                        {
                            field.SetValue(newCharacter, field.GetValue(character));
                        }
                        character = newCharacter;

                        character.skillsOverridden = true;
                        character.skillID1 = !string.IsNullOrEmpty(unit.skill1Override) ? unit.skill1Override : null;
                        character.skillID2 = !string.IsNullOrEmpty(unit.skill2Override) ? unit.skill2Override : null;
                        character.skillID3 = !string.IsNullOrEmpty(unit.skill3Override) ? unit.skill3Override : null;
                        character.skillID4 = !string.IsNullOrEmpty(unit.skill4Override) ? unit.skill4Override : null;
                    }

                    // The unit starts with the experience total for its level at its rarity.
                    int startingExp = GSLevelExperience.total(unit.level, character.rarity);
                    Character toAdd = Character.FromCharacter(character, startingExp, unit.ID, null, -1, unit.isBoss);
                    toAdd.rank = unit.rank;
                    toAdd.multiplier = unit.statMultiplier;
                    toAdd.powerOverride = unit.power;
                    toAdd.useSkillsInSequence = unit.useSkillsInSequence == 1;
                    toAdd.aiOverride = unit.aiOverride;
                    // For example, awakenLvl 3 adds keys 101 and 102, while 0 or 1 adds none.
                    for (int i = 1; i <= unit.awakenLvl - 1; i++) // Toadd says the base unit is awakening lv 1 while AwakenDB thinks the base unit is awakening level 0
                    {
                        toAdd.AddUnitKey(AwakenDB.s_AwakenKeys[i], 1);
                    }
                    // Units with the same group number share a list, in the order of the units
                    // array.
                    if (!data.ContainsKey(unit.group))
                    {
                        data.Add(unit.group, new List<Character>());
                    }
                    data[unit.group].Add(toAdd);
                }
            }
            return data;
        }

        public static int GetBattleHeroPieceID(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            // Null for an unknown battle or one without a reward.
            BattleRewardObj reward = GetBattleRewards(battleID);
            if (reward != null && reward.heroPieceCraftingID > 0)
            {               
                List<int> itemIDs = CraftingDB.GetCraftingItemItemIDs(reward.heroPieceCraftingID);
                if (itemIDs.Count > 0)
                {
                    foreach (int itemID in itemIDs)
                    {
                        // Returns the first crafting item whose category is 11; 0 otherwise.
                        if (ItemDB.GetItem(itemID).category == 11)
                        {
                            return itemID;
                        }
                    }
                }
            }
            return 0;
        }

        public static BattleRewardObj GetBattleRewards(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }            
            if (s_Battles.ContainsKey(battleID) && s_Battles[battleID].reward != null)
            {
                return s_Battles[battleID].reward;
            }
            return null;
        }

        public static int GetBattlePieceResetTime(int bID)
        {
            // Reads only the user's daily hero piece entries and needs no table load. It returns
            // -1 when there is no list or no entry for bID.
            if (BlitzHelper.currentUser.dailyHeroPiecesNew != null)
            {
                for (int i = 0; i < BlitzHelper.currentUser.dailyHeroPiecesNew.Length; i++)
                {
                    if (BlitzHelper.currentUser.dailyHeroPiecesNew[i].bID == bID)
                    {
                        return BlitzHelper.currentUser.dailyHeroPiecesNew[i].resetTS;
                    }
                }
            }
            return -1;
        }

        public static bool BattleIsUnlocked(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                // A needKey of 0 unlocks the battle even with no user loaded.
                if (s_Battles[battleID].needKey == 0)
                {                    
                    return true;
                }
                else if (BlitzHelper.currentUser == null)
                {                    
                    return false;
                }

                // Only the key's presence counts here, while BattleIsBeaten also needs a count
                // above 0.
                return BlitzHelper.currentUser.keys.ContainsKey(s_Battles[battleID].needKey);
            }
            return false;
        }

        public static bool BattleQuickLootUnlocked(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                // Same rule as BattleIsUnlocked, using the quick loot key.
                if (s_Battles[battleID].needKeyQuickLoot == 0)
                {
                    return true;
                }
                else if (BlitzHelper.currentUser == null)
                {
                    return false;
                }

                return BlitzHelper.currentUser.keys.ContainsKey(s_Battles[battleID].needKeyQuickLoot);
            }
            return false;
        }

        public static bool BattleIsLastInZone(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            // battleID must exist in the table, because the indexer throws KeyNotFoundException
            // for unknown IDs.
            List<BattleDBItem> battlesInZone = GetBattlesInZone(s_Battles[battleID].zoneID, s_Battles[battleID].difficulty);
            List<int> needKeys = new List<int>();
            foreach (BattleDBItem battle in battlesInZone)
            {
                if (battle.needKey > 0 && !needKeys.Contains(battle.needKey))
                {
                    needKeys.Add(battle.needKey);
                }
            }

            // The battle is last when its winKey unlocks no battle in the same zone and
            // difficulty. For example, with A (winKey 5) and B (needKey 5, winKey 6), A is not
            // last and B is.
            if (!needKeys.Contains(s_Battles[battleID].winKey))
            {
                return true;
            }

            return false;
        }

        public static int GetBattleStaminaCost(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                // Unknown battles cost 0.
                return s_Battles[battleID].staminaCost;
            }
            return 0;
        }

        public static int GetQuickLootCost(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }

            if (s_Battles.ContainsKey(battleID))
            {
                // Unknown battles cost 0.
                return s_Battles[battleID].quickLootCost;
            }

            return 0;
        }

        public static bool BattleIsBeaten(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                int winKey = s_Battles[battleID].winKey;
                // Needs a user, the key present, and a count above 0.
                return BlitzHelper.currentUser != null && BlitzHelper.currentUser.keys.ContainsKey(winKey) && BlitzHelper.currentUser.keys[winKey] > 0;
            }
            return false;
        }
    }
}
