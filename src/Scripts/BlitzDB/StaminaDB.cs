/*
 * Prices stamina refills from cost rows loaded lazily from a JSON text asset. It also maps stamina
 * type numbers to display names held in a fixed table.
 */
using System.Collections.Generic;
using System;
using DB;
using Core;
using Newtonsoft.Json;
using UnityEngine;

namespace DB
{
	
	public class StaminaDB
	{
		[Serializable]
		public class StaminaCostObj {
			public int StaminaType;
			public int cost;
			public int currencyType;
		}
		
		static List<StaminaCostObj> s_StamCosts = null;
		static Dictionary<int, string> s_StamNames = new Dictionary<int, string>()
		{
			{ 1, "PvE Stamina" },
			{ 2, "PvP Stamina" }
		};
		
		
		public static void InitFromEditor()
		{
		}
		
		public static void Init()
		{
			TextAsset jsonFile = DBFileHelper.TestLoadFromAB("StaminaDB");
			var deserializer = new ObjectSerializer<List<StaminaCostObj>>();
			s_StamCosts = deserializer.GetSerializedObjectFromTextAsset(jsonFile);
		}
		
		private static void InitFromJSON()
		{
		}
		
		/// <summary>
		/// Uses the first row matching both stamina type and currency type and multiplies its
		/// per-unit cost, so cost 5 with amountToFill 3 gives 15. With no matching row, it returns
		/// 0.
		/// </summary>
		public static int GetStaminaFillCost(int staminaType, int amountToFill, int currType)
		{
			if(s_StamCosts == null)
				Init();
			
			foreach(StaminaCostObj st in s_StamCosts) {
				if (st.currencyType == currType && st.StaminaType == staminaType)
					return st.cost * amountToFill;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Only types 1 and 2 have names; any other type gives an empty string.
		/// </summary>
		public static string GetStaminaName(int stamType)
		{
			if (s_StamNames.ContainsKey(stamType))
				return s_StamNames[stamType];
			return string.Empty;
		}
	}
}
