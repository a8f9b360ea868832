/*
 * Holds the logged-in user's state as loaded from the server: inventories in dictionaries keyed by
 * ID, PVP and quest data, and locally accumulated friendship exp. The constructor normalises some
 * inputs, namely quest order and default keys. The query methods read these collections together
 * with DB lookup tables and the stamina managers. UserHasResources can also open an
 * out-of-resource menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using DB;

public class LocalUser {
	#region Public Vars
	public Dictionary<int, Int32> keys;
	public Dictionary<int, Character> units;
	public Dictionary<int, Int64> currency;
	public Dictionary<int, Int32> items;
	public Dictionary<int, Int32> buildingLevels;
	public Dictionary<int, DataUsedStamina> m_stamina = new Dictionary<int, DataUsedStamina>();
	public DailyHeroPiece dailyHeroPieces;
	public DailyHeroPieceNew[] dailyHeroPiecesNew;
	public Dictionary<int, Pet> pets;
	public Int32[] pvpDefenders;
	public Int32 pvpTrophies;
	/// <summary>
	/// The outer key is the first class ID, and the inner dictionary maps the second class ID to
	/// exp accumulated through AddFriendShip. The constructor starts it empty.
	/// </summary>
	public Dictionary<int, Dictionary<int, int>> classFriendships;  // friendships keyed by class ID. 
	public Int64 exp;
	public Int32 ID;
	public Int32 pvpDailyWins;
	public Int64 pvpChestResetTS;
	private string username;
	public string password;
	public Int64 goldCollectionTime;
	public ActiveQuest[] activeQuests;
	public DailyShopHero dailyShopHero;
	private Int32[] ABGroups;
	/// <summary>
	/// Cached account level. GetLevel recomputes it from exp, so a value set with SetLevel lasts
	/// only until the next GetLevel call.
	/// </summary>
	private Int32 level = 1;
	public Int64 creationTimestamp;
	public List<string> challengeEventBattlesRewardsCollected;
	/// <summary>
	/// The coins and gold values match the currency dictionary keys checked in UserHasResources.
	/// </summary>
	public enum UserResoureType {
		none = 0,
		coins = 2,
		gold = 1,
		staminaPVE = 4,
		kitsune = 5,
	}
	#endregion
	#region Public Functions
	public LocalUser(Int32 ID, string username, string password, Int64 exp, Dictionary<int, Int64> currency, Dictionary<int, Int32> items, Dictionary<int, Character> units, Dictionary<int, Int32> keys, Dictionary<int, DataUsedStamina> ustamina, Dictionary<int, Pet> pets, Int32[] pvpDefenders, Int32 pvpTrophies, Int32 pvpDailyWins, Int64 pvpChestResetTS, ActiveQuest[] activeQuests, DailyShopHero dailyShopHero, DailyHeroPiece dailyHeroPieces, DailyHeroPieceNew[] dailyHeroPiecesNew, Int32[] ABGroups, Int64 creationTimestamp, List<string> challengeEventBattlesRewardsCollected){
		this.ID = ID;
		this.username = username;
		this.password = password;
		this.items = items;
		this.units = units;
		this.currency = currency;
		this.keys = keys;
		this.pvpDefenders = pvpDefenders;
		this.pvpTrophies = pvpTrophies;
		this.exp = exp;
		this.pvpDailyWins = pvpDailyWins;
		this.pvpChestResetTS = pvpChestResetTS;
		this.activeQuests = activeQuests;
		// Quests are copied and sorted by descending progress, so the most advanced quest comes
		// first. The passed array itself is left unsorted.
		if (activeQuests != null && activeQuests.Length > 0) {
			List<ActiveQuest> activeQuestsTemp = activeQuests.ToList();
			activeQuestsTemp.Sort((x, y) => y.progress.CompareTo(x.progress));
			this.activeQuests = activeQuestsTemp.ToArray();
		}

		this.dailyShopHero = dailyShopHero;
		this.dailyHeroPieces = dailyHeroPieces;
		this.dailyHeroPiecesNew = dailyHeroPiecesNew;
		this.ABGroups = ABGroups;
		this.creationTimestamp = creationTimestamp;

		// merge in default keys
		if (keys == null) {
			// A null keys argument is replaced so the default keys can still be merged in.
			keys = new Dictionary<int, int>();
			this.keys = keys;
		}
		Dictionary<int, int> defaultKeys = NewUserKeyDB.GetDefaultKeys();
		if (defaultKeys != null) {
			foreach (int keyID in defaultKeys.Keys) {
				// Defaults fill only missing IDs. Counts the user already holds are kept.
				if (!keys.ContainsKey(keyID)) {
					keys.Add(keyID, defaultKeys[keyID]);
				}
			}
		}

		m_stamina = ustamina;

		this.pets = pets;
		// These always start empty. classFriendships grows through AddFriendShip.
		buildingLevels = new Dictionary<int, int>();
		classFriendships = new Dictionary<int, Dictionary<int, int>>();
		this.challengeEventBattlesRewardsCollected = challengeEventBattlesRewardsCollected;
	}

	public char GetABTutorialGroup() {
		if (ABGroups != null && ABGroups.ToList().Contains(3)) {
			return 'A';
		}

		return 'A';		// Overriding to A for now. 
	}

	/// <summary>
	/// Group ID 1 in the AB list means A. A null list or any other membership means B.
	/// </summary>
	public char GetABGeneralGroup(){
		if (ABGroups != null && ABGroups.ToList ().Contains (1)) {
			return 'A';
		}

		return 'B';
	}

	/// <summary>
	/// Sums held quantities of every item whose DB category equals itemCat. IDs missing from ItemDB
	/// are skipped.
	/// </summary>
	public int GetItemCategoryCount(int itemCat){
		int count = 0;
		if (items != null){
			foreach(int itemID in items.Keys){
				Item item = ItemDB.GetItem(itemID);
				if (item != null && item.category == itemCat){
					count += items[itemID];
				}
			}
		}

		return count;
	}

	public void DebugPrintout(){
	}

	public Int32 GetFriendshipLevel(int class1, int class2) {
		return FriendshipDB.GetFriendshipLevel(GetFriendExp(class1, class2));
	}

	/// <summary>
	/// Starts from the locally stored exp for the pair under either key order. It then adds base
	/// exp from each class's friendBase entries that point at the other class. Example: stored
	/// (5,7) = 40, class 5 lists 7 with 100, and class 7 lists 5 with 20, giving 160.
	/// </summary>
	public int GetFriendExp(int class1, int class2) {
		int ret = 0;

		// add local modifications
		if (classFriendships.ContainsKey(class1) && classFriendships[class1].ContainsKey(class2)) {
			ret = classFriendships[class1][class2];
		}
		if (classFriendships.ContainsKey(class2) && classFriendships[class2].ContainsKey(class1)) {
			ret = classFriendships[class2][class1];
		}

		// add new friendships introduced in update
		ClassDB.UnitClass uc1 = ClassDB.getUnitClass(class1);
		if (uc1 != null && uc1.friendBase != null) {
			for (int i = 0; i < uc1.friendBase.Length; i++) {
				if (uc1.friendBase[i].classID2 == class2) {
					ret += uc1.friendBase[i].exp;
				}
			}
		}

		ClassDB.UnitClass uc2 = ClassDB.getUnitClass(class2);
		if (uc2 != null && uc2.friendBase != null) {
			for (int i = 0; i < uc2.friendBase.Length; i++) {
				if (uc2.friendBase[i].classID2 == class1) {
					ret += uc2.friendBase[i].exp;
				}
			}
		}

		return ret;
	}
	public float GetFriendshipPctToNext(int class1, int class2) {
		int lvl = this.GetFriendshipLevel(class1, class2);
		// Example: a total exp of 150, with GetFriendshipExpNeeded returning 200 for the next
		// level, gives 0.75.
		int expNeeded = FriendshipDB.GetFriendshipExpNeeded(lvl + 1);
		int currentExp = GetFriendExp(class1, class2);
		float result = (float)currentExp / (float)expNeeded;

		return result;
	}
	public bool HasItems(Dictionary<Int32, Int32> itemsCheck) {
		bool ret = false;
		// An empty or null inventory returns false even for an empty request. Otherwise each
		// requested ID must be held with at least the requested count; for example, holding 3 of
		// item 10 fails a request for 4.
		if (items != null && items.Keys.Count > 0) {
			foreach (Int32 itemID in itemsCheck.Keys) {
				if (items.ContainsKey(itemID) == false) { return false; }
				if (items.ContainsKey(itemID) && items[itemID] < itemsCheck[itemID]) { return false; }
			}

			ret = true;
		}
		return (ret);
	}
	/// <summary>
	/// Returns the first unit with a matching class in dictionary enumeration order, or null.
	/// </summary>
	public Character GetUnitByClassID(Int32 classID) {
		if (units != null) {
			foreach (Int32 unitID in units.Keys) {
				Character unit = units[unitID];
				if (unit.classID == classID) {
					return unit;
				}
			}
		}
		return (null);
	}
	public Int32 GetLevel() {
		level = AccountLevelDB.GetAccountLevel(exp);
		return level;
	}
	public void SetLevel(int aLvl) {
		level = aLvl;
	}
	public string GetUsername() {
		return String.IsNullOrEmpty(username) ? "UnknownUser" : username;
	}
	public void SetUsername(string aName) {
		username = aName;
	}
	public bool HasDefender(Int32 unitID) {
		if (pvpDefenders == null) {
			return false;
		}
		for (int i = 0; i < pvpDefenders.Length; i++) {
			if (pvpDefenders[i] == unitID) {
				return true;
			}
		}
		return false;
	}
	public bool UserHasResources(int rType, int q, bool OORMenuOnFalse = false){
		return UserHasResources((UserResoureType)rType,q, OORMenuOnFalse);
	}
	/// <summary>
	/// Only the branch for rType can set ret. Coins and gold read currency keys 2 and 1. Both
	/// stamina types require key 1 in m_stamina and then ask the matching stamina manager for the
	/// regenerated value. The value none, or any other value, returns false.
	/// </summary>
	public bool UserHasResources(UserResoureType rType, int q, bool OORMenuOnFalse = false){
		bool ret = false;
		bool kitsExist = false;
		// check currency
		if (rType == UserResoureType.coins && currency.ContainsKey(2) && currency[2] >= q){
			ret=true;
		}

		// check gold
		if (rType == UserResoureType.gold && currency.ContainsKey(1) && currency[1] >= q) {
			ret = true;
		}

		//New: StaminaManager
		if (rType == UserResoureType.staminaPVE && m_stamina.ContainsKey (1) && StaminaManager.Instance.GetStamina() >= q) {
			ret = true;
		}

		// check kits
		if (rType == UserResoureType.kitsune && m_stamina.ContainsKey(1)){
			kitsExist = true;
			//New: QuickLootStaminaManager
			if (QuickLootStaminaManager.Instance.GetQuickLootStamina() >= q) {
				ret = true;
			}
		}

		// When short and asked to, opens the out-of-resource menu for that type asynchronously.
		// The method still returns false right away.
		if (ret == false && OORMenuOnFalse){
			if (rType == UserResoureType.staminaPVE){
				VillageManager.Instance.OpenMenuAsync<menu_OutOfPVEStamina>(VillageManager.MenuType.Menu_OutOfPVEStamina, delegate(menu_OutOfPVEStamina menu) {
					menu.Setup();
				});
			}
			else if (rType == UserResoureType.coins){
				VillageManager.Instance.OpenMenuAsync<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins, delegate(menu_OutOfCoins menu) {
					menu.Setup(q);
				});
			}
			else if (rType == UserResoureType.gold){
				VillageManager.Instance.OpenMenuAsync<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, delegate(menu_OutOfCrowns menu) {
					menu.Setup(q);
				});
			}
			else if (rType == UserResoureType.kitsune){
				VillageManager.Instance.OpenMenuAsync<menu_OutOfKitsuneChips>(VillageManager.MenuType.Menu_OutOfKitsuneChips, delegate(menu_OutOfKitsuneChips menu) {
					menu.Setup(q);
				});
			}
		}
		return ret;
	}
	/// <summary>
	/// Adds each entry's exp to the ordered pair (classID1, classID2), creating inner dictionaries
	/// as needed. The reverse pair is stored separately, and GetFriendExp looks under both orders.
	/// </summary>
	public void AddFriendShip(List<ServerObjects.FriendshipObj> uFriendList) {
		for (int i = 0; i < uFriendList.Count; i++) {
			int classID1 = uFriendList[i].classID1;
			int classID2 = uFriendList[i].classID2;
			int exp = uFriendList[i].exp;

			if (classFriendships.ContainsKey(classID1) == true) { 
				if (classFriendships[classID1].ContainsKey(classID2) == true) {
					classFriendships[classID1][classID2] += exp;
				} else {
					classFriendships[classID1][classID2] = exp;
				}				
			} else {
				Dictionary<int, int> dicClass2Exp = new Dictionary<int, int> { {  classID2, exp } };
				classFriendships.Add(classID1, dicClass2Exp);
			}
		}


	}
	#endregion
}
