/*
 * Holds pet definitions and per-star pet attribute rows, loaded from a JSON text asset into one
 * shared static object, and answers lookups against it. Each lookup path loads the data on first
 * use while the shared object is still null, so callers need no explicit setup. The cost helpers
 * read a pet through GetPetInfo and scale its cost fields by star count. The nested attribute type
 * formats its stats as short bonus labels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;
using Core;


namespace DB
{
	
	public class PetDB
	{
		
		/// <summary>
		/// Shared parsed data. Null means it is not loaded yet, and GetPetAttributes and GetPetInfo
		/// call Init when they see null.
		/// </summary>
		static petImportObj s_PetData = null;
		
		[Serializable]
		public class petImportObj {
			public petObj[] pets;
			public petAttributeObj[] petAttributes;
		}
		
		[Serializable]
		public class petObj {
			public int ID;
			public int maxStars;
			public int costModifier;
			public int petMod;
			public int property;
			public string name;
			public string img;
		}
		
		[Serializable]
		public class petAttributeObj {
			public int ID;
			public int petID;
			public int stars;
			public int hp;
			public int att;
			public int def;
			public int spd;
			public float crit;
			public float critDmg;
			public float special;
			public float penetration;

			/// <summary>
			/// Non-positive values give an empty string, so a zero bonus shows no label.
			/// </summary>
			public static string ConvertAttributeToString(int intAttribute) 
			{
				if (intAttribute <= 0)
					return string.Empty;

				return string.Format("+ {0}", intAttribute);
			}

			/// <summary>
			/// Treats the float as a fraction and converts it to a whole percent first. For
			/// example, 0.15 becomes 15 and then "+ 15", while 0 or less becomes empty.
			/// </summary>
			public static string ConvertAttributeToString(float floatAttribute) 
			{
				int percent = Mathf.RoundToInt(floatAttribute*100);
				return ConvertAttributeToString(percent);
			}

			/// <summary>
			/// Shows only the first positive stat, in the order HP, ATK, DEF, SPD, CC, CD, SPC,
			/// PEN. Float stats must exceed Util.EPSILON and are shown times 100, so a crit of 0.25
			/// gives "+ 25% CC".
			/// </summary>
			public override string ToString()
			{
				if(hp > 0)
					return string.Format("+ {0} HP", hp);
				else if(att > 0)
					return string.Format("+ {0} ATK", att);
				else if(def > 0)
					return string.Format("+ {0} DEF", def);
				else if(spd > 0)
					return string.Format("+ {0} SPD", spd);
				else if(crit > 0 + Util.EPSILON)
					return string.Format("+ {0}% CC", Mathf.RoundToInt(crit*100));
				else if(critDmg > 0 + Util.EPSILON)
					return string.Format("+ {0}% CD", Mathf.RoundToInt(critDmg*100));
				else if(special > 0 + Util.EPSILON)
					return string.Format("+ {0} SPC", Mathf.RoundToInt(special*100));
				else if(penetration > 0 + Util.EPSILON)
					return string.Format("+ {0}% PEN", Mathf.RoundToInt(penetration*100));
				else
					return string.Empty;
			}

		}
		
		
		public static void InitFromEditor()
		{
		}
		
		public static void Init()
		{
			TextAsset jsonFile = DBFileHelper.TestLoadFromAB("PetDB");
			var deserializer = new ObjectSerializer<petImportObj>();
			s_PetData = deserializer.GetSerializedObjectFromTextAsset(jsonFile);
			var resourcesDeserializer = new ObjectSerializer<petImportObj>();
			// s_PetData ends up holding this Resources result, because it is assigned after the
			// asset-bundle result.
			s_PetData = resourcesDeserializer.GetSerializedObjectFromResources("bindata/PetDB");
		}
		
		private static void InitFromJSON()
		{
		}
		
		/// <summary>
		/// Keeps the order of attributeIDs. Each requested ID adds every row with that ID, so an ID
		/// passed twice appears twice, and IDs with no row are skipped.
		/// </summary>
		public static List<petAttributeObj> GetPetAttributes(int[] attributeIDs)
		{
			if(s_PetData == null)
				Init();
			List<petAttributeObj> petList = new List<petAttributeObj>();
			
			for (int i = 0; i < attributeIDs.Length; i++) {
				for (int j = 0; j < s_PetData.petAttributes.Length; j++) {
					if (s_PetData.petAttributes[j].ID == attributeIDs[i]) {
						petList.Add(s_PetData.petAttributes[j]);
					}
				}
			}
			
			return petList;
		
		}
		public static petObj GetPetInfo(int id)
		{
			if(s_PetData == null)
				Init();

			for (int i = 0; i < s_PetData.pets.Length; i++) {
				if (s_PetData.pets[i].ID == id) {
					return s_PetData.pets[i];
				}
			}
			
			// should never make it here
			return null;
		}

		public static int GetPetUnequipCost(int pID, int stars)
		{
			petObj pet = GetPetInfo(pID);
			// For costModifier 100, petMod 50 and stars 3, this gives 0.2 × (100 + 50 × 2) = 40.
			// At 1 star, only costModifier counts.
			int price = Mathf.RoundToInt(0.2f*(pet.costModifier +(pet.petMod * (stars-1))));
			return price;
		}

		public static int GetPetUpgradeCost(int pID, int stars)
		{
			petObj pet = GetPetInfo(pID);
			// Uses the same base as the unequip cost at 0.5 instead of 0.2, so the example pet at
			// 3 stars costs 100.
			int price = Mathf.RoundToInt(0.5f*(pet.costModifier +(pet.petMod * (stars-1))));
			return price;
		}
		
	}
}
