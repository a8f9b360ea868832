/*
 * Provides side quest definitions by ID from a dictionary deserialized from one JSON text asset,
 * which is loaded on the first lookup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;
using DB;

namespace DB
{

	public class SideQuestDB
	{
		[Serializable]
		public class SideQuest {
			public int ID;
			public string name;
			public string description;
			public int type;
			public string chest;
			public string area;
			public int duration;
			public int giveExp;
			public int rewardItemID;
			public int failItemdID;
			public int minLvl;
			public int maxLvl;
			public int hideKey;
			public int nextQuest;
			public int weight;
			public int reqClassID;
			public int reqProperty;
			public int reqAny;
			public int powerMax;
			public int endTs;
			public int collected;
			public int won;
			
		}
		
		/// <summary>
		/// Keyed by quest ID. It stays null until Init runs, which GetSideQuestById triggers on its
		/// first call.
		/// </summary>
		static Dictionary<int, SideQuest> sideQuests = null;

		public static void InitFromEditor()
		{
		}
		
		public static void Init()
		{
			TextAsset jsonFile = DBFileHelper.TestLoadFromAB("SideQuestDB");
			var deserializer = new ObjectSerializer<Dictionary<int, SideQuest>>();
			sideQuests = deserializer.GetSerializedObjectFromTextAsset(jsonFile);
		}
		
		private static void InitFromJSON()
		{
		}
		
		/// <summary>
		/// Uses ContainsKey before indexing, so an unknown ID returns null instead of throwing
		/// KeyNotFoundException.
		/// </summary>
		public static SideQuest GetSideQuestById(int questId)
		{
			if(sideQuests == null)
				Init();
			
			if(sideQuests.ContainsKey(questId)) {
				return sideQuests[questId];
			}
			
			return null;
		}
	}
}
