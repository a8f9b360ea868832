/*
 * Serves PvP configuration: win-count reward thresholds, tournament reward brackets and
 * trophy-based tiers. All of it is loaded lazily from one JSON text asset into a shared static
 * object, alongside hard-coded opponent teams for placement matches. Tier lookups by ID feed the
 * league icon and banner helpers, and reward lookups walk the win-reward array in file order. The
 * nested Tournament type ranks its users by trophy delta and caches that ranking until a delta
 * changes. BattleLog parses its stored JSON on demand into per-side unit summaries.
 */
using System;
using System.Collections.Generic;
using Core;
using Newtonsoft.Json;
using UnityEngine;
using Random = System.Random;

namespace DB
{
	
	
	public class PvpDB
	{
		[Serializable]
		public class pvpObj {
			public pvpWinReward[] pvpWinRewards;
			public pvpTournyReward[] pvpTournyRewards;
			public pvpTier[] pvpTiers;
		}
		
		[Serializable]
		public class pvpWinReward {
			public int wins;
			public int craftingID;
			public int pvpTier;
		}
		
		[Serializable]
		public class pvpTier {
			public int ID;	
			public int minTrophy;
			public int maxTrophy;
			public string name;
			public string icon;
			public string banner;
		}
		
		[Serializable]
		public class pvpTournyReward {
			public int tier;
			public int rankMin;
			public int rankMax;
			public pvpTournyRewardItem[] rewards;

			/// <summary>
			/// Builds a one-line text dump of a reward bracket for error logs. It appends one
			/// bracketed itemID/quantity pair per item and leaves a trailing comma after the last
			/// one.
			/// </summary>
			public static string GenerateLog(pvpTournyReward reward) {
				string rewardStr = string.Empty;
				foreach (pvpTournyRewardItem r in reward.rewards)
					rewardStr += 
						string.Format("[ itemID {0}, quantity {1} ], ", 
							r.itemID, 
							r.quantity);
				return 
					string.Format("[ tier {0}, rankMin {1}, rankMax {2}, rewards [ {3}], ]",
						reward.tier,
						reward.rankMin,
						reward.rankMax,
						rewardStr);
			}
		}
		
		[Serializable]
		public class pvpTournyRewardItem {
			public int itemID;
			public int quantity;
		}
		
		/// <summary>
		/// Null until Init runs. Each query method below calls Init when it finds this null.
		/// </summary>
		static pvpObj s_Pvpdata = null;

		public static readonly int[] s_PlacementMatchkeys = { 11, 12, 13 };

		static Dictionary<int, string> s_leagueAccountIconNames = new Dictionary<int, string>()
		{
			{ 1, "ID_1straw" },
			{ 2, "ID_2stone" },
			{ 3, "ID_3blackiron" },
			{ 4, "ID_4gold" },
			{ 5, "ID_5caernsteel" },
			{ 6, "ID_6jade" },
			{ 7, "ID_7bloodstone" }
		};
	
		public static void InitFromEditor()
		{
		}
		
		public static void Init()
		{
			TextAsset jsonFile = DBFileHelper.TestLoadFromAB("PvpDB");
			var deserializer = new ObjectSerializer<pvpObj>();
			s_Pvpdata = deserializer.GetSerializedObjectFromTextAsset(jsonFile);
		}
		
		private static void InitFromJSON()
		{
		}
		
		/// <summary>
		/// Returns fixed teams for placement stages, keyed by user ID starting at 10. Stages 0 and
		/// 1 give three units each. Any other value, including negatives and values above 2, gives
		/// the four-unit third set with keys 10 to 13. Leading zeros in the class IDs are plain
		/// decimal in C#, so 058 is 58.
		/// </summary>
		public static Dictionary<int, ServerObjects.pvpUnitObj> GetFakedOpponents(int placementProgress)
		{
			int idStart = 10;
			Dictionary<int, ServerObjects.pvpUnitObj> opponents = new Dictionary<int, ServerObjects.pvpUnitObj>();
			if (placementProgress == 0) {
				opponents.Add(idStart, 
					new ServerObjects.pvpUnitObj(
						idStart, 		// int user id
						058, 			// int class id = Ursus Warcaller
						6, 				// int level
						1, 				// int star ranking
						680, 			// int power 
						null,
						new Dictionary<int, int> // item ids (enhancements) for gear slots
						{
						    {101, 1}, {102, 1},	{103, 1}, {104, 1}
						},
						"Ursus Warcaller"));
				opponents.Add(idStart+1, 
					new ServerObjects.pvpUnitObj(
						idStart+1, 
						183, // Natalia
						8,
						1,
						550,
						null,
						new Dictionary<int, int> { {101, 1}  },
						"Natalia"));
				opponents.Add(idStart+2, 
					new ServerObjects.pvpUnitObj(
						idStart+2, 
						033, // Lesser Wolf
						8,
						1,
						550,
						null,
						null,
						"Lesser Wolf"));
			} else if(placementProgress == 1) {
				//PVP_PLACEMENT_MATCHES2
				opponents.Add(idStart, 
					new ServerObjects.pvpUnitObj(
						idStart, 
						088, // Red Branch Ranger
						6,
						1,
						700,
						null,
						new Dictionary<int, int> { {101, 1}, {102, 1}  },
						"Red Branch Ranger"));
				opponents.Add(idStart+1, 
					new ServerObjects.pvpUnitObj(
						idStart+1, 
						041, // Centaur Lancer
						5,
						1,
						250,
						null,
						null,
						"Centaur Lancer"));
				opponents.Add(idStart+2, 
					new ServerObjects.pvpUnitObj(
						idStart+2, 
						155, // Sap Stumbler
						6,
						1,
						230,
						null,
						null,
						"Sap Stumbler"));
			} else  {
				//PVP_PLACEMENT_MATCHES3
				opponents.Add(idStart, 
					new ServerObjects.pvpUnitObj(
						idStart, 
						097, // Trelis Barbarian
						7,
						1,
						620,
						null,
						new Dictionary<int, int> { {101, 1}, {102, 1}, {103, 1} },
						"Trelis Barbarian"));
				opponents.Add(idStart+1, 
					new ServerObjects.pvpUnitObj(
						idStart+1, 
						193, // Dark Wisp
						8,
						1,
						520,
						null,
						null,
						"Dark Wisp"));
				opponents.Add(idStart+2, 
					new ServerObjects.pvpUnitObj(
						idStart+2, 
						033, // Lesser Wolf
						8,
						1,
						520,
						null,
						null,
						"Lesser Wolf"));
				opponents.Add(idStart+3, 
					new ServerObjects.pvpUnitObj(
						idStart+3, 
						025, // Unicorn
						8,
						1,
						1600,
						null,
						new Dictionary<int, int> { {101, 1}, {102, 1}, {103, 1} },
						"Unicorn"));
			}
			
			return opponents;
		}
		
		/// <summary>
		/// The icon comes from the tier row found by ID. An unknown ID gives null instead of an
		/// error.
		/// </summary>
		public static string GetLeagueAccountIcon(int leagueID)
		{
			pvpTier tier = GetPVPTier(leagueID);
			if (tier != null) {
				return tier.icon;
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Same lookup as the icon helper, returning the banner field instead.
		/// </summary>
		public static string GetLeagueAccountBanner(int leagueID)
		{
			pvpTier tier = GetPVPTier(leagueID);
			if (tier != null) {
				return tier.banner;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Checks every bracket, not just the requested tier. It logs an error for each reward item
		/// whose itemID or quantity is below 1, before filtering by tier. Brackets with bad items
		/// are still returned.
		/// </summary>
		public static List<pvpTournyReward> GetTournamentRewards(int tier)
		{
			if(s_Pvpdata == null)
				Init();

			List<pvpTournyReward> returnRewards = new List<pvpTournyReward>();
			int rewardIndex = 0;
			foreach(pvpTournyReward t in s_Pvpdata.pvpTournyRewards) {
				// Incremented before the checks, so the index in the logs is 1-based.
				rewardIndex++;
				
				/////
				// Sanity checks for data:
				/////
				foreach(pvpTournyRewardItem ri in t.rewards) {
					if (ri.itemID < 1) {
						Debug.LogError(
							string.Format(
								"PvpDB.GetTournamentRewards: pvpTournyReward at index {0} has a reward item with the invalid itemID {1}.\npvpTournyReward object:\n{2}", 
								rewardIndex, 
								ri.itemID, 
								pvpTournyReward.GenerateLog(t)));
					}
					if (ri.quantity < 1) {
						Debug.LogError(
							string.Format(
								"PvpDB.GetTournamentRewards: pvpTournyReward at index {0} has a reward item with the invalid quantity {1}.\npvpTournyReward object:\n{2}", 
								rewardIndex, 
								ri.quantity, 
								pvpTournyReward.GenerateLog(t)));
					}
				}
				
				if(t.tier == tier)
					returnRewards.Add(t);
			}
			return returnRewards;
		}
		
		public static pvpTier GetPVPTier(int tier)
		{
			if(s_Pvpdata == null)
				Init();

			foreach(pvpTier t in s_Pvpdata.pvpTiers) {
				if(t.ID == tier)
					return t;
			}
			return null;
		}
		
		/// <summary>
		/// Returns the first tier whose inclusive minTrophy to maxTrophy range contains the count,
		/// so overlapping ranges resolve in file order. Returns null when no range matches.
		/// </summary>
		public static pvpTier GetPVPTierByTrophyCount(int tCount)
		{
			if(s_Pvpdata == null)
				Init();
			
			foreach(pvpTier t in s_Pvpdata.pvpTiers) {
				if(tCount >= t.minTrophy && tCount <= t.maxTrophy)
					return t;
			}
			return null;
		}

		/// <summary>
		/// Returns wins so far as Key and wins needed as Value, toward the next chest of the tier.
		/// It takes the first row of that tier with wins above totalWins and measures from the
		/// previous row when that row is in the same tier, so it relies on a tier's rows being
		/// adjacent and ascending. Example: tier rows at 5 and 12 wins with totalWins 7 give Key 2
		/// and Value 7. With totalWins 3, there is no same-tier predecessor, giving 3 and 5.
		/// </summary>
		public static KeyValuePair<int,int> GetNextWinsRewardsValues(int totalWins, int tier)
		{
			if(s_Pvpdata == null)
				Init();
			
			int numForChest = 0;
			int numSoFar = 0;
			for (int i = 0; i < s_Pvpdata.pvpWinRewards.Length; i++) {
				if (s_Pvpdata.pvpWinRewards[i].pvpTier == tier && s_Pvpdata.pvpWinRewards[i].wins > totalWins) {
					if (i > 0 && s_Pvpdata.pvpWinRewards[i-1].pvpTier == tier) {
						numForChest =  s_Pvpdata.pvpWinRewards[i].wins -  s_Pvpdata.pvpWinRewards[i-1].wins;
						numSoFar = totalWins - s_Pvpdata.pvpWinRewards[i-1].wins;
					} else {
						numForChest = s_Pvpdata.pvpWinRewards[i].wins;
						numSoFar = totalWins;
					}
					break;
				}
			}
			
			// When no row of the tier is above totalWins, both values stay 0.
			return new KeyValuePair<int, int>(numSoFar, numForChest);
		}
		
		/// <summary>
		/// Returns the index of the first reward row, across all tiers, whose wins exceed
		/// totalWins. The result is 0 both when that row is the first one and when no row
		/// qualifies.
		/// </summary>
		public static int ChestTierForWins(int totalWins)
		{
			if(s_Pvpdata == null)
				Init();

			int chestTier = 0;
			for (int i = 0; i < s_Pvpdata.pvpWinRewards.Length; i++) {
				pvpWinReward chest = s_Pvpdata.pvpWinRewards[i];
				if(totalWins < chest.wins) {
					chestTier = i;
					break;
				}
			}
			return chestTier;
		}

		///////////////////////////////////////////////////////////////
		//
		// Tournament
		//
		///////////////////////////////////////////////////////////////
		
		public class Tournament {
			
			public int tier;
			public int weekID;
			public TournamentUser[] users;
			public int endtime;
			
			
			/// <summary>
			/// Cached result of Rankings. It is built on the first read of rankings, and
			/// AlterUserTrophyDelta clears it so the next read rebuilds it.
			/// </summary>
			Dictionary<int, List<int>> _rankings;
			public Dictionary<int, List<int>> rankings
			{
				get {
					if(_rankings == null)
						_rankings = Rankings();
					return _rankings;
				}
			}
			
			public float SecondsRemaining()
			{
				return DBTimeHelper.SecondsUntilTimestamp(this.endtime); 
			}
			
			public TournamentUser UserById(int ID)
			{
				if(this.users == null)
					return null;
				
				for(int i=0; i < this.users.Length; i++) {
					if(this.users[i].ID == ID)
						return this.users[i];
				}
				return null;
			}

			/// <summary>
			/// Adds tChange to the first user with the given ID and drops the cached ranking. An
			/// unknown ID or a null user array changes nothing.
			/// </summary>
			public void AlterUserTrophyDelta(int userID, int tChange)
			{
				if(this.users == null)
					return;
					
					for(int i=0; i < this.users.Length; i++) {
						if(this.users[i].ID == userID) {
							this.users[i].trophyDelta += tChange;
							_rankings = null;
							return;
						}
					}
			}
			
			
			/// <summary>
			/// Groups user IDs by trophyDelta, not by trophies. Users with equal deltas share one
			/// list, kept in array order.
			/// </summary>
			public Dictionary<int, List<int>> UsersByTrophyCount()
			{
				Dictionary<int,List<int>> dictionary = new Dictionary<int, List<int>>();
				
				if(this.users == null)
					return dictionary;
				
				foreach(TournamentUser u in this.users) {
					int trophyDelta = u.trophyDelta;
					if(!dictionary.ContainsKey(trophyDelta))
						dictionary[trophyDelta] = new List<int>();
					
					dictionary[trophyDelta].Add(u.ID);
				}
				
				return dictionary;
			}
			
			/// <summary>
			/// Assigns competition-style ranks. Buckets are visited from highest delta down, and
			/// each bucket is stored under the current rank, which then advances by the bucket
			/// size. Example: deltas 30, 30 and 10 put the two tied users at rank 1 and the third
			/// at rank 3, with no rank 2 key.
			/// </summary>
			Dictionary<int, List<int>> Rankings()
			{
				var buckets = UsersByTrophyCount();
				
				var trophyKeys = new List<int>((IEnumerable<int>)buckets.Keys);
				trophyKeys.Sort((int x, int y) => {return y.CompareTo(x);});
				
				var rankings = new Dictionary<int, List<int>>();

				int rank = 1;
				foreach(int tKey in trophyKeys) {
					rankings[rank] = buckets[tKey];
					rank += rankings[rank].Count;
				}
				
				return rankings;
			}
			
			/// <summary>
			/// Returns the rank key whose list holds the user. Returns 0 when the ID is not in
			/// users.
			/// </summary>
			public int RankingForUser(int userID)
			{
				var user = UserById(userID);
				if(this.rankings != null && user != null) {
					foreach(KeyValuePair<int, List<int>> r in this.rankings) {
						foreach(int rUserID in r.Value) {
							if(userID == rUserID)
								return r.Key;
						}
					}
				}
				
				
				return 0;
			}
			
			public List<TournamentUser> SortedUsers()
			{
				if (this.users == null) {
					return null;
				}
				
				var sortedList = new List<TournamentUser>(this.users);

				//Might have stale data in "trophies", which means the order could be off:
				for(int i=0; i < sortedList.Count; i++) {
					if(sortedList[i].ID == BlitzHelper.currentUser.ID) {
						// The copied list holds the same TournamentUser objects, so this also
						// changes the current user's entry in users.
						sortedList[i].trophies = BlitzHelper.currentUser.pvpTrophies;
						break;
					}
				}

				// Sorts by trophyDelta, highest first. List.Sort is not stable, so tied users can
				// come back in any order.
				sortedList.Sort( (a,b) => {return b.trophyDelta.CompareTo(a.trophyDelta);});
				return sortedList;
			}
		}
		
		public class TournamentUser {
			
			public string name;
			public int ID;
			public int trophies;
			public int trophyDelta;
			public int exp;
			
			/// <summary>
			/// Computed from exp through AccountLevelDB on each read; it is not stored.
			/// </summary>
			public int level
			{
				get {
					return AccountLevelDB.GetAccountLevel(exp);
				}
			}
		}	
		
		///////////////////////////////////////////////////////////////
		//
		// Logs
		//
		///////////////////////////////////////////////////////////////
		
		public class BattleLog {
			public int oppID;
			public int status;
			public int endTime;
			
			public string username;
			public int userlevel;
			public string json;
			
			
			BattleLogUser _player;
			/// <summary>
			/// Parses the whole json string on first access and caches the "user" entry. If that
			/// key is missing, the dictionary indexer throws KeyNotFoundException.
			/// </summary>
			public BattleLogUser player
			{
				get {
					if(_player == null) {
						Dictionary<string, BattleLogUser> dict = JsonConvert.DeserializeObject<Dictionary<string, BattleLogUser>>(this.json);
						_player = dict["user"];
					}
					return _player;
				}
			}
			
			BattleLogUser _opponent;
			/// <summary>
			/// Parses json separately from player and caches the "opp" entry, under the same
			/// missing-key rule.
			/// </summary>
			public BattleLogUser opponent
			{
				get {
					if(_opponent == null) {
						Dictionary<string, BattleLogUser> dict = JsonConvert.DeserializeObject<Dictionary<string, BattleLogUser>>(this.json);
						_opponent = dict["opp"];
					}
					return _opponent;
				}
			}
		}
		
		public class BattleLogUser {
			public List<BattleLogUnit> units;
			public int trophyChange;
			public int trophies;
		}
		
		public class BattleLogUnit {
			public int classID;
			public int lvl;
			public float hpPct;
			public int power;
		}
	}

}
