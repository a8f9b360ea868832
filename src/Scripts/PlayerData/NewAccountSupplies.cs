/*
 * Builds the starting key grants for a new account from keyID and quantity rows in a JSON text
 * asset, loaded on the first request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;

namespace DB {

	public class NewUserKeyDB : MonoBehaviour {
	
		static keyImportObj[] s_keyData = null;
		
		[Serializable]
		class keyImportObj
		{
			public int keyID;
			public int quantity;
		}
		
		public static void InitFromEditor()
		{
		}
		
		public static void Init()
		{
			TextAsset jsonFile = DBFileHelper.TestLoadFromAB("NewUserKeyDB");
			var deserializer = new ObjectSerializer<keyImportObj[]>();
			s_keyData = deserializer.GetSerializedObjectFromTextAsset(jsonFile);
		}
		
		private static void InitFromJSON()
		{
		}
		
		//API
		public static Dictionary<int, int> GetDefaultKeys()
		{
			if(s_keyData == null)
				Init();
			
			// A fresh dictionary is built on each call. Dictionary.Add throws ArgumentException if
			// two rows share a keyID, and data still null after Init gives an empty result.
			var keysList = new Dictionary<int, int>();
			if(s_keyData != null)
			{
				for(int i = 0; i < s_keyData.Length; i++) {
					keysList.Add(s_keyData[i].keyID, s_keyData[i].quantity);
				}
			}
			return keysList;
		}
	}

}
