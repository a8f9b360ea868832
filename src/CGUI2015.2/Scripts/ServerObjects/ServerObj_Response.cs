using System.Collections.Generic;
using static DB.PvpDB;

namespace ServerObjects
{
	

	/// <summary>
	/// Server reply envelope. Stamina, stamina timestamps and currentTime default to -1, so an
	/// omitted value can be told apart from a real 0.
	/// </summary>
	public class ServerObj_Response
	{
		public bool success;
		public float stamina = -1f;
		public long staminaTimestamp = -1L;
		public float quickLootStamina = -1f;// For manual server sim battles
		public long quickLootStaminaTimestamp = -1L; // For manual server sim battles
        public Dictionary<int, long> cur;
        public Dictionary<int, long> currency;
        public keyObj[] keysAdded;
        public itemsAddedObj[] itemsAdded;
        public Dictionary<int, unitDataObj> unitsAdded;
        public int[] unitsRemoved;
        public unitDataObj unitData;
        public unitexpResponseObj[] unitExp;
        public currAddedObj[] curAdded;
        public itemsRemovedObj[] removedItems;
        public unitKeyAddObj[] unitKeysAdded;
        public Pet[] petAdded;
        public PetRemovedObj petRemoved;
        public Pet petUpgraded;
        public PetUnequippedObj[] petsUnequipped;
        public Pet petEquipped;
        public pvpOppData[] oppData;
        public pvpOppData[] oppDataRaid;
        public int[] userExpAdded;
        public int battleID;
        public int pvpID;
        public int numTrophies;
        public int pvpDayWins;
        public long pvpChestResetTS;
        public itemsAddedObj chestItemAdded;

        // Log out flag
        public bool loggedOut;
        public string error;

        public Mail[] mail;

        public ActiveQuest[] activeQuests;

        public Tournament tournament;
        public BattleLog[] PVPLogs;// MANUAL SIM BATTLE
        public DailyShopHero dailyShopHero;
		public DailyHeroPiece dailyHeroPieces;
        public DailyHeroPieceNew[] dailyHeroPiecesNew;

        public long currentTime = -1L;

        /// <summary>
        /// Stays null when the reply carries no leaderboard.
        /// </summary>
        public List<LeaderboardUserDataFull> leaderboardUsers = null;

        public Tournament prevTournament;

        public ResetTimerManager.ResetTime[] resetTimers;

        public string dailyRewardJson;

        public string debugString;

        public AccountConflictObj accountConflicts;

        // We are setting this string when starting a battle from the server message. So we can use it later for statistics
        // We are also setting it for other server calls that trigger a battle (deleting pets which causes battles etc)
        public string battleOverKey;

        public Brawl brawl;
        public List<Brawl> endedBrawls;

        public EventData eventData;
        public int refreshCount;

        public UserSideQuest[] sideQuests;

        // Keep raw json so that other classes can respond to new keys
        public string rawJson;
    }
}
