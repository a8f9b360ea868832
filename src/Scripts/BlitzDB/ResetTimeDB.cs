/*
 * Looks up reset-time rows loaded from one JSON text asset, loading them on the first lookup while
 * the shared list is null. A lookup scans the list in order and returns the first row with a
 * matching ID. When none matches, it logs an error and returns null.
 */
using System.Collections.Generic;
using System;
using DB;
using Core;
using Newtonsoft.Json;
using UnityEngine;

namespace DB
{

	public class ResetTimeDB
	{
		[Serializable]
		public class ResetTime{
			public int ID;
			public int sec;
			public int disableKey;
		}

		static List<ResetTime> s_ResetTimes = null;

		public static void initFromEditor()
		{
		}
		
		public static void init()
		{
			TextAsset jsonFile = DBFileHelper.TestLoadFromAB("ResetTimeDB");
			var deserializer = new ObjectSerializer<List<ResetTime>>();
			s_ResetTimes = deserializer.GetSerializedObjectFromTextAsset(jsonFile);
		}
		
		private static void initFromJSON()
		{
		}
		
		public static ResetTime GetResetTime(int resetTimeID)
		{
			if (s_ResetTimes == null)
				init();
			
			foreach (ResetTime resetTime in s_ResetTimes) {
				if (resetTime.ID == resetTimeID)
					return resetTime;
			}
			
			Debug.LogError("no reset time found for resetTimeID: " + resetTimeID);
			return null;
		}
	}
}
