/*
 * PvP opponent data received in the response's oppData and oppDataRaid arrays. Each opponent
 * carries level, trophies, key and item IDs, pets, defenders and a units dictionary of pvpUnitObj.
 * Its constructor assigns every field as given, keeping references to the passed arrays and
 * dictionary.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class pvpOppData
	{
		public int userID;
		public int level;
		public int[] keys;
		public int[] items;
		public Dictionary<int, pvpUnitObj> units;
		public int[] pvpDefenders;
		public int numTrophies;
		public string username;
		public List<Pet> pets;
	}

	public class pvpUnitObj
	{
		public int unitID;
		public int classID;
		public int level;
		public int rank;
		public int exp;
		public int[] itemLevels;
		public Dictionary<int, int> unitKeys;
		public string name;
		
		public pvpUnitObj(int unitID, int classID, int level, int rank, int exp, int[] itemLevels, Dictionary<int, int> unitKeys, string name)
		{
			this.unitID = unitID;
			this.classID = classID;
			this.level = level;
			this.rank = rank;
			this.exp = exp;
			this.itemLevels = itemLevels;
			this.unitKeys = unitKeys;
            this.name = name;
		}
	}
}
