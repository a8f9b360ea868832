/*
 * Loads daily quest definitions, quest types and quest goal types from three separate JSON text
 * assets, and answers daily quest lookups by ID. Init fills all three static fields. Only the
 * daily quest dictionary is checked for null, so the first call to GetQuestById triggers the load.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using DB;
using System;

namespace DB
{

	
	public class QuestDB
	{
		public enum GoalType
		{
			KillMonsters = 1,
			TypeHunt = 2,
			Summon = 3,
			Awakening = 4,
			LevelSkill = 5,
			WinPVPBattle = 6, 
			UseExp = 7,
			LevelPet = 8,
			RankupHero = 9,
			friendshipCombo = 10,	
		}
		
		[Serializable]
		public class QuestImportObj {
			public QuestDaily[] quests;
			public QuestType[] questTypes;
			public QuestGoalType[] questGoalTypes;
		}
		
		[Serializable]
		//Unity seralizes Dictionary<int, QuestDaily> as an Array and fails.
		//Only seralize QuestDaily and type change to Dictionary.
		public class QuestDaily {
			public int ID;
			public int type;
		    public int goalType;
		    public int difficulty;
		    public int num;
		    public int reqClass;
			public int reqBattleDifficulty;
		    public int var3;
		    public int minLvl;
		    public int maxLvl;
		    public int weight;		// probability weight. if higher, more common
		    public int displayKey;
		    public string name;
		    public string smallName;
			public string description;
			public string icon;
		    public string reqProperty;
        	public List<int> rewardItemIDs;
		}
		
		[Serializable]
		public class QuestType {
			public int ID;
			public string type;
		}
		
		[Serializable]
		public class QuestGoalType {
			public int ID;
			public string type;
		}
		
		/// <summary>
		/// Keyed by quest ID as read from the asset. Null means Init has not run.
		/// </summary>
		static Dictionary<int, QuestDaily> dailyQuests = null;
		static QuestType[] questTypes;
		static QuestGoalType[] questGoalTypes;
		
		
		//-- DAILY QUEST STUFF

		public static void InitFromEditor()
		{
		}
		
		/// <summary>
		/// Each asset is deserialized into its own shape: daily quests directly into a dictionary,
		/// and the two type tables into arrays.
		/// </summary>
		public static void Init()
		{
			TextAsset jsonDailyFile = DBFileHelper.TestLoadFromAB("QuestDB_DailyQuests");
			var dailyDeserializer = new ObjectSerializer<Dictionary<int, QuestDaily>>();
			dailyQuests = dailyDeserializer.GetSerializedObjectFromTextAsset(jsonDailyFile);

			TextAsset jsonQuestTypesFile = DBFileHelper.TestLoadFromAB("QuestDB_QuestTypes");
			var questsTypesDeserializer = new ObjectSerializer<QuestType[]>();
			questTypes = questsTypesDeserializer.GetSerializedObjectFromTextAsset(jsonQuestTypesFile);

			TextAsset jsonQuestGoalTypesFile = DBFileHelper.TestLoadFromAB("QuestDB_QuestGoalTypes");
			var questGoalTypesDeserializer = new ObjectSerializer<QuestGoalType[]>();
			questGoalTypes = questGoalTypesDeserializer.GetSerializedObjectFromTextAsset(jsonQuestGoalTypesFile);
		}
		
		private static void InitFromJSON()
		{
		}

		/// <summary>
		/// Checks ContainsKey first, so an ID missing from the dictionary returns null instead of
		/// throwing.
		/// </summary>
		public static QuestDaily GetQuestById(int questId)
		{
			if(dailyQuests == null)
				Init();

			if(dailyQuests.ContainsKey(questId)) {
				return dailyQuests[questId];
			}

			return null;
		}
	}
}
