// Stands in for the game server's commands: one account kept in memory (started from account.json, never
// written back) and a plain answer to each command the client sends at start, on the village's first
// screen, for the map's battles, the challenge event, the village's menus (shop, purchases, daily rewards, quests,
// mail, account, the options' dev commands), the out-of-stamina refill and PvP (and, in HeroCommands.cs, the heroes'),
// with the fields its callbacks read
// (ServerObjects.ServerObj_Response, LoginManager.LoginObj). A battle's cost and rewards are its row of
// data/tables/BattleDB.json, rolled in the row's ranges with the crafting rows of CraftingDB.json;
// a craft's price (currency and items) and its items are its rows there (a currency item of ItemDB adds its currency).
// The shop's commands read StoreDB.json (daily heroes' prices and day limits, the paid products) and Character.json,
// the exchanges Properties.json, the daily login rewards ItemDB_DailyItemRewards.json, a quest's reward
// QuestDB_DailyQuests.json, what an item gives ItemDB_Items.json and ItemDB_ItemAttributes.json, each read when first needed.
// A command that changes the account does the plain thing its name says; there are no game rules here.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Commands
{
	const long DAY = 24 * 60 * 60;
	const int RESET_FREE_SUMMON = 1, DAILY_SUMMON_KEY_ITEM = 210; // ResetTimerManager.ResetType.freeSummon, DAILY_SUMMON_KEY_ID
	const int CURRENCY_REQUIREMENT = 3, ENERGY_ITEM = 300; // CraftingDB.CURRENCY_CRAFTING_REQUIREMENT_TYPE; the Stamina item that the energy refill crafts
	const int ITEM_REQUIREMENT = 1; // a crafting requirement of reqVal items reqKey
	const int CURRENCY_ITEM = 10; // ItemCategory.Currency: its first attribute's val1 is the currency, val2 the amount
	const int CRAFT_ITEM = 1, HERO_ITEM = 3; // ItemCategory.Craft (val0: its crafting), ItemCategory.Hero (its attribute's val1: the class)
	const string CROWNS = "1", COINS = "2"; // CurrencyManager.HARD_CURRENCY_TYPE, SOFT_CURRENCY_TYPE

	readonly JObject acc;
	readonly Dictionary<int, JToken> battles; // BattleDB's battles by ID
	readonly JArray craftingItems, craftingRequirements;
	readonly Dictionary<string, (int battleID, JToken unitIDs)> started = new Dictionary<string, (int, JToken)>(); // by battleOverKey, from battleStart to battleOver
	readonly Random random = new Random();
	readonly Dictionary<int, int> matches = new Dictionary<int, int>(); // pvpID → opponent's userID, from pvp.startMatch to pvp.matchOver
	int lastPvpID;
	const int WIN_TROPHIES = 30, LOSS_TROPHIES = 20;

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	readonly Func<string, JToken> table; // data/tables/<name>.json, read once when a command needs it
	readonly Dictionary<string, JToken> tables = new Dictionary<string, JToken>();

	public Commands(JObject account, JObject battleDB, JObject craftingDB, Func<string, JToken> table = null)
	{
		acc = account;
		this.table = table;
		if (table != null) ReadHeroTables();
		battles = battleDB["battles"].ToDictionary(b => (int)b["ID"]);
		craftingItems = (JArray)craftingDB["craftingItem"];
		craftingRequirements = (JArray)craftingDB["craftingRequirement"];
		// timestamps left at 0 in the file are set from the start time
		long now = Now, midnight = now - now % DAY + DAY;
		if ((long)acc["creationTimestamp"] == 0) acc["creationTimestamp"] = now;
		foreach (JToken quest in acc["activeQuests"]) if ((long)quest["expireTs"] == 0) quest["expireTs"] = midnight;
		if ((long)acc["dailyShopHero"]["resetTS"] == 0) acc["dailyShopHero"]["resetTS"] = midnight;
		foreach (JToken mail in acc["mail"]) if ((long)mail["sentTS"] == 0) mail["sentTS"] = now;
		if (acc["pvpChestResetTS"] != null && (long)acc["pvpChestResetTS"] == 0) acc["pvpChestResetTS"] = midnight;
		if (acc["brawlEnd"] != null) acc["brawlEnd"] = now + (long)acc["brawlEnd"]; // seconds from the server's start
		if (acc["eventData"] == null) return;
		// an event's start and end given as numbers are seconds from the server's start; its battles must be in BattleDB
		foreach (JToken s in ((JObject)acc["eventData"]["schedule"]).PropertyValues())
		{
			foreach (string f in new[] { "start", "end" }) if (s[f].Type == JTokenType.Integer) s[f] = DateTimeOffset.FromUnixTimeSeconds(now + (long)s[f]).UtcDateTime;
		}
		foreach (JProperty b in ((JObject)acc["eventData"]["challengeEventBattles"]).Properties().ToList())
		{
			if (!battles.ContainsKey((int)b.Value["battleID"])) { Console.WriteLine("challenge event battle " + b.Name + ": no battle " + b.Value["battleID"] + " in BattleDB, left out"); b.Remove(); }
		}
	}

	/// <summary>The reply to one command; sessionId is set when the reply must carry X-LDM-SESSIONID.</summary>
	public JObject Answer(string cmd, JObject msg, out string sessionId)
	{
		sessionId = null;
		JObject reply = new JObject { ["success"] = true };
		switch (cmd)
		{
			case "user.create": // the one account answers, whoever asks
				foreach (string f in new[] { "loginType", "userID", "pass", "flarePlatformUserID", "flarePass", "abTest" }) reply[f] = acc[f];
				break;
			case "user.checkForlinkedAccount": // no conflicts: no accountConflicts
				break;
			case "user.login":
				if ((string)msg["userID"] != (string)acc["userID"] || (string)msg["pass"] != (string)acc["pass"])
					return Fail("wrong userID or pass");
				sessionId = Guid.NewGuid().ToString("N");
				reply["DBTime"] = Now;
				reply["flare"] = new JObject { ["success"] = true, ["sessionId"] = sessionId };
				reply["userData"] = UserData();
				if (acc["eventData"] != null) reply["eventData"] = acc["eventData"];
				Stamina(reply); // applied by ServerResponseHandler once LoginManager has set the login time
				break;
			case "user.changeName":
				acc["username"] = msg["userName"];
				break;
			case "village.getTime":
				reply["currentTime"] = Now;
				break;
			case "mail.getMail":
				reply["mail"] = acc["mail"];
				break;
			case "mail.setMailRead":
				JToken read = acc["mail"].FirstOrDefault(m => (string)m["userMailID"] == (string)msg["userMailID"]);
				if (read == null) return Fail("no mail " + msg["userMailID"]);
				if ((long)read["readTS"] <= 0)
				{
					read["readTS"] = Now;
					if (read["items"] != null) Grant(reply, read["items"]);
				}
				break;
			case "quest.getDailyQuests":
				reply["activeQuests"] = acc["activeQuests"];
				break;
			case "quest.setProgress":
				foreach (JToken p in msg["quests"])
				{
					JToken quest = Quest((int)p["userQuestDailyID"]);
					if (quest != null) quest["progress"] = p["progress"];
				}
				break;
			case "quest.claimRewards": // a finished quest's reward items (QuestDB rewardItemIDs), and the quest is gone
				JToken claimed = Quest(Int(msg, "userQuestDailyID"));
				if (claimed == null) return Fail("no quest " + msg["userQuestDailyID"]);
				if ((float)claimed["progress"] < 1) return Fail("quest " + claimed["ID"] + " not finished");
				Grant(reply, Table("QuestDB_DailyQuests")[(string)claimed["questID"]]["rewardItemIDs"].Select(id => Row("itemID", (int)id, "quantity", 1)));
				claimed.Remove();
				break;
			case "village.getResetableTimers":
				reply["resetTimers"] = ResetTimers();
				break;
			case "village.doResetableAction":
				int type = Int(msg, "resetActionType");
				acc["resetTimers"][type.ToString()] = Now;
				reply["resetTimers"] = ResetTimers();
				if (type == RESET_FREE_SUMMON)
					reply["itemsAdded"] = AddItems(new JArray(Row("itemID", DAILY_SUMMON_KEY_ITEM, "quantity", 1)));
				break;
			case "village.getDailyRewardTest":
				DailyReward(reply);
				break;
			case "store.getDailyHeros":
				reply["dailyShopHero"] = acc["dailyShopHero"];
				break;
			case "pvp.getBrawl": // the running brawl; once its end has passed it is answered as ended, and the next week's brawl runs
				if (Now >= (long)acc["brawlEnd"])
				{
					reply["endedBrawls"] = new JArray(Brawl());
					while (Now >= (long)acc["brawlEnd"]) acc["brawlEnd"] = (long)acc["brawlEnd"] + 7 * DAY;
				}
				reply["brawl"] = Brawl();
				break;
			case "pvp.getOpponents": // the stand-in player that the refresh count points at, with its defenders
				reply["oppData"] = new JArray(Opponent());
				reply["refreshCount"] = acc["pvpRefreshCount"];
				break;
			case "pvp.refreshOpponents": // the next stand-in player, for the refresh price in coins
				if (!SpendCurrency(COINS, RefreshPrice((int)acc["pvpRefreshCount"]))) return Fail("not enough coins");
				acc["pvpRefreshCount"] = (int)acc["pvpRefreshCount"] + 1;
				reply["oppData"] = new JArray(Opponent());
				reply["refreshCount"] = acc["pvpRefreshCount"];
				reply["cur"] = acc["currency"];
				break;
			case "pvp.setPVPDefender":
				acc["pvpDefenders"] = msg["defenders"];
				break;
			case "pvp.startMatch": // a match id for the match against that player
				int oppID = Int(msg, "oppID");
				if (PvpPlayer(oppID) == null) return Fail("no pvp player " + oppID);
				matches[++lastPvpID] = oppID;
				reply["pvpID"] = lastPvpID;
				break;
			case "pvp.matchOver": // trophies up on a win and down on a loss, the day's wins with the chest of a win-chest threshold, a log of the match
				if (!matches.Remove(Int(msg, "pvpID"), out int opponentID)) return Fail("no pvp match " + msg["pvpID"]);
				MatchOver(reply, PvpPlayer(opponentID), Int(msg, "win") == 1, msg);
				break;
			case "pvp.getPVPLogs":
				reply["PVPLogs"] = acc["pvpLogs"];
				break;
			case "pvp.getWorldPVPRankings": // the world's players ranked by trophies, the ranks after minRank up to maxRank
				int minRank = Int(msg, "minRank"), maxRank = Int(msg, "maxRank");
				reply["leaderboardUsers"] = new JArray(Ranked(WorldPlayers()).Where(u => (int)u["rank"] > minRank && (int)u["rank"] <= maxRank)
					.Select(u => new JObject { ["user"] = u, ["tier"] = 0 }));
				break;
			case "pvp.getCurrentTournament":
				reply["tournament"] = new JObject
				{
					["tier"] = acc["brawlTier"], ["weekID"] = Now / (7 * DAY), ["endtime"] = Now - Now % (7 * DAY) + 7 * DAY,
					["users"] = new JArray(new JObject { ["ID"] = acc["userID"], ["name"] = acc["username"], ["trophies"] = acc["numTrophies"], ["trophyDelta"] = 0, ["exp"] = acc["exp"] }),
				};
				break;
			case "village.giveUserExp":
				long exp = Int(msg, "amount");
				acc["exp"] = (long)acc["exp"] + exp;
				reply["userExpAdded"] = new JArray(exp);
				break;
			case "dev.addKey":
				reply["keysAdded"] = AddKeys(new[] { Int(msg, "keyID") });
				break;
			case "dev.addKeys":
				reply["keysAdded"] = AddKeys(msg["keys"].Select(k => (int)k).ToArray());
				break;
			case "dev.addItem":
				JObject change = (JObject)AddItems(new JArray(Row("itemID", Int(msg, "itemID"), "quantity", Int(msg, "quantity"))))[0];
				int q = (int)change["quantity"];
				if (q > 0) reply["itemsAdded"] = new JArray(change);
				if (q < 0) reply["removedItems"] = new JArray(Row("itemID", (int)change["itemID"], "quantity", -q));
				break;
			case "battle.battleStart": // the key that battleOver names the battle by
				JToken battle = Battle(msg);
				if (battle == null) return Fail("no battle " + msg["battleID"]);
				if (!Spend(("pveStamina", (int)battle["staminaCost"]))) return Fail("not enough stamina");
				string key = Guid.NewGuid().ToString("N");
				started[key] = ((int)battle["ID"], msg["unitIDs"]);
				reply["battleOverKey"] = key;
				Stamina(reply);
				break;
			case "battle.battleOver": // sent on a win only: the battle's rewards, its win key, the friendship the client counted
				string overKey = (string)msg["battleOverKey"];
				if (overKey == null || !started.Remove(overKey, out var run)) return Fail("no battle started with key " + overKey);
				battle = battles[run.battleID];
				JToken reward = battle["reward"];
				reply["battleID"] = run.battleID;
				reply["unitExp"] = new JArray(run.unitIDs.Select(id => acc["units"][(string)id]).Where(u => u != null).Select(u =>
				{
					u["exp"] = (long)u["exp"] + Roll(reward, "minExp", "maxExp");
					return Row("unitID", (long)u["unitID"], "exp", (long)u["exp"]);
				}));
				long userExp = (long?)reward["userExp"] ?? 0;
				acc["exp"] = (long)acc["exp"] + userExp;
				reply["userExpAdded"] = new JArray(userExp);
				Loot(reply, reward);
				foreach (JToken f in msg["friendship"] ?? new JArray()) AddFriendship(f);
				if (acc["keys"][(string)battle["winKey"]] == null) reply["keysAdded"] = AddKeys(new[] { (int)battle["winKey"] });
				break;
			case "battle.quickLoot": // a beaten battle's loot without the fight, for its stamina and its kitsune chips (quick-loot stamina)
				battle = Battle(msg);
				if (battle == null) return Fail("no battle " + msg["battleID"]);
				if (acc["keys"][(string)battle["winKey"]] == null) return Fail("battle " + battle["ID"] + " not beaten");
				if (!Spend(("pveStamina", (int)battle["staminaCost"]), ("quickLootStamina", (int)battle["quickLootCost"]))) return Fail("not enough stamina");
				Loot(reply, battle["reward"]);
				Stamina(reply);
				break;
			case "event.collectChallengeEventBattleRewards": // a beaten event battle's reward item, once
				string challengeBattleID = (string)msg["challengeBattleID"];
				JToken eventBattle = acc["eventData"]?["challengeEventBattles"]?[challengeBattleID];
				if (eventBattle == null) return Fail("no challenge event battle " + challengeBattleID);
				if (acc["keys"][(string)battles[(int)eventBattle["battleID"]]["winKey"]] == null) return Fail("battle " + eventBattle["battleID"] + " not beaten");
				JArray collected = (JArray)acc["eventData"]["challengeEventBattlesRewardsCollected"];
				if (collected.Any(c => (string)c == challengeBattleID)) return Fail("already collected " + challengeBattleID);
				collected.Add(challengeBattleID);
				reply["itemsAdded"] = AddItems(new JArray(Row("itemID", (int)eventBattle["rewardItemID"], "quantity", 1)));
				reply["eventData"] = new JObject { ["challengeEventBattlesRewardsCollected"] = collected };
				break;
			case "village.craft": // the crafting's price for its items (currency, energy, items), and the keys of HeroCommands.CraftExtras
				if (!Craft(reply, Int(msg, "craftingID"))) return Fail("cannot pay for crafting " + msg["craftingID"]);
				CraftExtras(Int(msg, "craftingID"), msg, reply);
				break;
			case "store.buyDailyHero": // q tokens of one of the day's heroes, at its rarity's price (StoreDB rarityRates), within the rarity's day limit
				int classID = Int(msg, "classID"), heroQ = Int(msg, "q");
				JToken hero = Table("Character").Values().FirstOrDefault(c => (int)c["classID"] == classID);
				JObject deal = (JObject)acc["dailyShopHero"];
				int slot = new[] { 1, 2, 3 }.FirstOrDefault(i => (int)deal["classID" + i] == classID);
				if (hero == null || slot == 0) return Fail("no daily hero " + classID);
				JToken rate = Table("StoreDB")["rarityRates"].FirstOrDefault(r => (int)r["rarity"] == (int)hero["rarity"]);
				JToken limit = Table("StoreDB")["heroRarityDayLimit"].FirstOrDefault(r => (int)r["rarityID"] == (int)hero["rarity"]);
				if (rate == null || limit == null || (int)deal["boughtQ" + slot] + heroQ > (int)limit["maxQ"]) return Fail("no more tokens of " + classID + " today");
				if (!SpendCurrency((string)rate["currencyID"], (long)rate["cost"] * heroQ)) return Fail("not enough currency");
				deal["boughtQ" + slot] = (int)deal["boughtQ" + slot] + heroQ;
				reply["itemsAdded"] = AddItems(new JArray(Row("itemID", (int)hero["tokenItemID"], "quantity", heroQ)));
				reply["dailyShopHero"] = deal;
				reply["currency"] = acc["currency"];
				break;
			case "store.buyIAP": // a paid product: its store row's crafting (no price), and the row's hideKey when it sells once
				string productID = (string)msg["productID"];
				JToken iap = Table("StoreDB")["IAPsAndroid"].Concat(Table("StoreDB")["IAPsIOS"]).FirstOrDefault(i => (string)i["productID"] == productID);
				JToken sold = iap == null ? null : Table("StoreDB")["storeObj"].FirstOrDefault(o => (int)o["IAPID"] == (int)iap["IAPID"]);
				if (sold == null || string.IsNullOrEmpty((string)msg["receit"])) return Fail("no paid product " + productID);
				Craft(reply, (int)sold["craftingID"], false);
				if ((int)sold["limit"] > 0 && (int)sold["hideKey"] > 0) reply["keysAdded"] = AddKeys(new[] { (int)sold["hideKey"] });
				break;
			case "village.purchaseCustomCoins": // coins for crowns at the "crowns per coin" rate (rounded up)
				reply["curAdded"] = Exchange(CROWNS, COINS, Int(msg, "amount"), "crowns per coin");
				if (reply["curAdded"] == null) return Fail("not enough crowns");
				reply["currency"] = acc["currency"];
				break;
			case "village.purchaseCustomQuickLootStamina": // kitsune chips (quick-loot stamina) for crowns at the "crowns per kitsune chip" rate
				int chips = Int(msg, "amount");
				if (!SpendCurrency(CROWNS, (long)Math.Ceiling(chips * Property("crowns per kitsune chip")))) return Fail("not enough crowns");
				acc["quickLootStamina"] = (int)acc["quickLootStamina"] + chips;
				reply["currency"] = acc["currency"];
				Stamina(reply);
				break;
			case "village.consumeUnitEXPItem":
				return DropEmptyArrays(ConsumeExpItem(msg, reply) ?? reply);
			case "village.rankUpUnit":
				return DropEmptyArrays(RankUp(msg, reply) ?? reply);
			case "village.summon":
				return DropEmptyArrays(Summon(msg, reply) ?? reply);
			case "village.equipPet":
				return DropEmptyArrays(EquipPet(msg, reply) ?? reply);
			case "village.unequipPet":
				return DropEmptyArrays(UnequipPet(msg, reply) ?? reply);
			case "village.upgradePet":
				return DropEmptyArrays(UpgradePet(msg, reply) ?? reply);
			case "village.sellPet":
				return DropEmptyArrays(SellPet(msg, reply) ?? reply);
			case "dev.addCurrency": // the development options' buttons: what each names, on the account
				string devType = (string)msg["currencyType"];
				acc["currency"][devType] = ((long?)acc["currency"][devType] ?? 0) + Int(msg, "amount");
				reply["curAdded"] = new JArray(Row("currencyType", Int(msg, "currencyType"), "amount", Int(msg, "amount")));
				reply["currency"] = acc["currency"];
				break;
			case "dev.emptyCurrency":
				acc["currency"][(string)msg["currencyType"]] = 0;
				reply["currency"] = acc["currency"];
				break;
			case "dev.addItems":
				reply["itemsAdded"] = AddItems(msg["items"]);
				break;
			case "dev.refillStamina": // stamType 1: PvE stamina, 2: quick loot (kitsune chips)
				acc[Int(msg, "stamType") == 2 ? "quickLootStamina" : "pveStamina"] = Int(msg, "amount");
				Stamina(reply);
				break;
			case "dev.addTrophies":
				acc["numTrophies"] = (int)acc["numTrophies"] + Int(msg, "trophies");
				reply["numTrophies"] = acc["numTrophies"];
				reply["pvpDayWins"] = acc["pvpDailyWins"];
				break;
			case "dev.forceGetDailyQuests": // a new day's quests: one of each QuestDB quest, none done, until next midnight
				long questsEnd = Now - Now % DAY + DAY;
				int nextQuestID = acc["activeQuests"].Select(q => (int)q["ID"]).DefaultIfEmpty(0).Max() + 1;
				acc["activeQuests"] = new JArray(((JObject)Table("QuestDB_DailyQuests")).Properties().Select(p => new JObject
					{ ["ID"] = nextQuestID++, ["questID"] = p.Value["ID"], ["progress"] = 0, ["expireTs"] = questsEnd }));
				reply["activeQuests"] = acc["activeQuests"];
				break;
			case "dev.resetCache": // the stand-in keeps no cache
			case "pvp.generateTournaments": // the stand-in's tournament is made from the account when asked for
				break;
			default:
				Console.WriteLine("unknown command: " + cmd);
				return Fail("unknown command " + cmd);
		}
		return DropEmptyArrays(reply);
	}

	// a crafting's price (when priced: its currency and the items it asks for, all or nothing) for its items (Grant)
	bool Craft(JObject reply, int craftingID, bool priced = true)
	{
		List<JToken> price = priced ? craftingRequirements.Where(r => (int)r["craftingID"] == craftingID).ToList() : new List<JToken>();
		JToken cost = price.FirstOrDefault(r => (int)r["craftingReqType"] == CURRENCY_REQUIREMENT);
		List<JToken> items = price.Where(r => (int)r["craftingReqType"] == ITEM_REQUIREMENT).ToList();
		if (items.Any(r => ((int?)acc["items"][(string)r["reqKey"]] ?? 0) < (int)r["reqVal"])) return false;
		if (cost != null && !SpendCurrency((string)cost["reqKey"], (long)cost["reqVal"])) return false;
		if (items.Count > 0) reply["removedItems"] = new JArray(AddItems(new JArray(items.Select(r => Row("itemID", (int)r["reqKey"], "quantity", -(int)r["reqVal"]))))
			.Select(r => Row("itemID", (int)r["itemID"], "quantity", -(int)r["quantity"])));
		Grant(reply, craftingItems.Where(c => (int)c["craftingID"] == craftingID).Select(c => Row("itemID", (int)c["itemID"], "quantity", random.Next((int)c["min"], (int)c["max"] + 1))));
		return true;
	}

	// gives item rows as their category says: a craft item its crafting's items, a currency item its amount of its currency
	// (curAdded), a hero item a new unit of its class (unitsAdded), energy PvE stamina, the rest items (itemsAdded)
	void Grant(JObject reply, IEnumerable<JToken> rows)
	{
		var items = new JArray();
		JArray curAdded = (JArray)reply["curAdded"] ?? new JArray();
		JObject units = (JObject)reply["unitsAdded"] ?? new JObject();
		foreach (JToken row in rows.ToList())
		{
			int itemID = (int)row["itemID"], n = (int)row["quantity"];
			JToken item = Table("ItemDB_Items")[itemID.ToString()];
			JToken attribute = Table("ItemDB_ItemAttributes").FirstOrDefault(a => (int)a["itemID"] == itemID);
			int category = item == null ? 0 : (int)item["category"];
			if (itemID == ENERGY_ITEM)
			{
				acc["pveStamina"] = (int)acc["pveStamina"] + n;
				Stamina(reply);
			}
			else if (category == CRAFT_ITEM)
				for (int i = 0; i < n; i++) Craft(reply, (int)item["val0"], false);
			else if (category == CURRENCY_ITEM && attribute != null)
			{
				string type = (string)attribute["val1"];
				acc["currency"][type] = ((long?)acc["currency"][type] ?? 0) + (long)attribute["val2"] * n;
				curAdded.Add(Row("currencyType", (int)attribute["val1"], "amount", (long)attribute["val2"] * n));
			}
			else if (category == HERO_ITEM && attribute != null)
				for (int i = 0; i < n; i++)
				{
					int unitID = ((JObject)acc["units"]).Properties().Select(p => int.Parse(p.Name)).DefaultIfEmpty(0).Max() + 1;
					var unit = new JObject { ["unitID"] = unitID, ["classID"] = attribute["val1"], ["level"] = 1, ["exp"] = 0, ["rank"] = 1, ["unitKeys"] = new JObject() };
					acc["units"][unitID.ToString()] = unit;
					units[unitID.ToString()] = unit;
				}
			else items.Add(Row("itemID", itemID, "quantity", n));
		}
		reply["itemsAdded"] = new JArray(((JArray)reply["itemsAdded"] ?? new JArray()).Concat(AddItems(items)));
		reply["curAdded"] = curAdded;
		if (units.Count > 0) reply["unitsAdded"] = units;
		reply["currency"] = acc["currency"];
	}

	// takes the amount of one currency when the account holds it
	bool SpendCurrency(string type, long amount)
	{
		long held = (long?)acc["currency"][type] ?? 0;
		if (held < amount) return false;
		acc["currency"][type] = held - amount;
		return true;
	}

	// buys an amount of one currency with another at a property's rate (rounded up): the curAdded, or null when unpaid
	JArray Exchange(string payWith, string buy, int amount, string rate)
	{
		if (!SpendCurrency(payWith, (long)Math.Ceiling(amount * Property(rate)))) return null;
		acc["currency"][buy] = ((long?)acc["currency"][buy] ?? 0) + amount;
		return new JArray(Row("currencyType", int.Parse(buy), "amount", amount));
	}

	float Property(string id)
	{
		return (float)Table("Properties")[id]["value"];
	}

	JToken Table(string name)
	{
		if (!tables.TryGetValue(name, out JToken t)) tables[name] = t = table(name);
		return t;
	}

	// the login reply's userData: every field LoginManager reads
	JObject UserData()
	{
		var data = new JObject();
		foreach (string f in new[] { "userID", "username", "exp", "keys", "units", "items", "currency", "pets", "dailyHeroPieces", "dailyHeroPiecesNew",
			"stamina", "friends", "pvpDefenders", "numTrophies", "pvpDailyWins", "pvpChestResetTS", "activeQuests", "ABGroups", "dailyShopHero", "creationTimestamp" })
		{
			if (acc[f] != null) data[f] = acc[f];
		}
		return data;
	}

	// village.getDailyRewardTest: the next day's reward of ItemDB_DailyItemRewards once the last one is a day old (the first at once)
	void DailyReward(JObject reply)
	{
		JObject state = (JObject)acc["dailyReward"];
		long start = (long)state["startTs"];
		int day = (int)state["dayClaimed"];
		List<JToken> days = Table("ItemDB_DailyItemRewards").Where(d => (int)d["dailyRewardID"] == (int)state["dailyRewardID"]).OrderBy(d => (int)d["day"]).ToList();
		if ((start == 0 || start + day * DAY <= Now) && day < days.Count)
		{
			if (start == 0) state["startTs"] = start = Now;
			state["dayClaimed"] = ++day;
			Grant(reply, new[] { Row("itemID", (int)days[day - 1]["itemID"], "quantity", 1) });
		}
		reply["dailyRewardJson"] = new JObject
		{
			["dailyRewardID"] = state["dailyRewardID"], ["dayClaimed"] = day, ["startTs"] = start, ["GSSummonKeyID"] = state["GSSummonKeyID"],
		}.ToString(Newtonsoft.Json.Formatting.None);
	}

	// the stamina values (PvE, quick loot) as StaminaManager and QuickLootStaminaManager take them
	void Stamina(JObject reply)
	{
		reply["stamina"] = acc["pveStamina"];
		reply["staminaTimestamp"] = Now;
		reply["quickLootStamina"] = acc["quickLootStamina"];
		reply["quickLootStaminaTimestamp"] = Now;
	}

	// takes each cost from its account field when all of them can be paid
	bool Spend(params (string field, int cost)[] costs)
	{
		if (costs.Any(c => (int)acc[c.field] < c.cost)) return false;
		foreach (var c in costs) acc[c.field] = (int)acc[c.field] - c.cost;
		return true;
	}

	// a battle reward's currency and items: the amount added (curAdded), the new totals (currency) and the items
	void Loot(JObject reply, JToken reward)
	{
		int amount = Roll(reward, "minCurrency", "maxCurrency");
		string type = (string)reward["currencyType"];
		acc["currency"][type] = ((long?)acc["currency"][type] ?? 0) + amount;
		reply["curAdded"] = new JArray(new JObject { ["amount"] = amount, ["currencyType"] = int.Parse(type) });
		reply["currency"] = acc["currency"];
		var drops = new JArray();
		foreach (string field in new[] { "heroPieceCraftingID", "craftingID2", "craftingID3" })
		{
			// each crafting row drops with the chance that the quick-loot menu shows: its share of the weights (1 without weights)
			List<JToken> rows = craftingItems.Where(c => (int)c["craftingID"] == ((int?)reward[field] ?? 0)).ToList();
			float total = rows.Sum(c => (int)c["weight"]), pct = field == "heroPieceCraftingID" ? (float?)reward["heroPieceDropPct"] ?? 1 : 1;
			foreach (JToken c in rows)
			{
				if (random.NextDouble() < pct * (total == 0 ? 1 : (int)c["weight"] / total))
					drops.Add(Row("itemID", (int)c["itemID"], "quantity", random.Next((int)c["min"], (int)c["max"] + 1)));
			}
		}
		reply["itemsAdded"] = AddItems(drops);
	}

	int Roll(JToken reward, string min, string max)
	{
		return random.Next((int?)reward[min] ?? 0, ((int?)reward[max] ?? 0) + 1);
	}

	void AddFriendship(JToken gained)
	{
		JToken pair = acc["friends"].FirstOrDefault(f => (int)f["classID1"] == (int)gained["classID1"] && (int)f["classID2"] == (int)gained["classID2"]);
		if (pair == null) ((JArray)acc["friends"]).Add(pair = new JObject { ["classID1"] = gained["classID1"], ["classID2"] = gained["classID2"], ["exp"] = 0 });
		pair["exp"] = (int)pair["exp"] + (int)gained["exp"];
	}

	JToken Battle(JObject msg)
	{
		return battles.TryGetValue(Int(msg, "battleID"), out JToken battle) ? battle : null;
	}

	// the account's level: the highest whose exp it has
	int Level(long exp)
	{
		return Table("AccountLevelDB").Values().Where(l => (long)l["exp"] <= exp).Select(l => (int)l["level"]).DefaultIfEmpty(1).Max();
	}

	// the price of a new opponent after this many: ceil((count^exponent + min) * (1 + (level - 1) * multiplier))
	public int RefreshPrice(int refreshCount)
	{
		Func<string, double> property = id => (double)Table("Properties")[id]["value"];
		return (int)Math.Ceiling((Math.Pow(refreshCount, property("pvp refresh cost exponent")) + property("pvp refresh cost min"))
			* (1 + (Level((long)acc["exp"]) - 1) * property("pvp refresh cost player level multiplier")));
	}

	JToken PvpPlayer(int userID)
	{
		return acc["pvpPlayers"].FirstOrDefault(p => (int)p["userID"] == userID);
	}

	// a player as a brawl's or the world's ranking lists it
	JObject RankedUser(JToken player)
	{
		return new JObject { ["userID"] = player["userID"], ["username"] = player["username"], ["exp"] = player["exp"], ["trophies"] = player["numTrophies"] };
	}

	// ranks 1, 2, ... by trophies, most first
	static List<JObject> Ranked(IEnumerable<JObject> users)
	{
		List<JObject> ranked = users.OrderByDescending(u => (int)u["trophies"]).ToList();
		for (int i = 0; i < ranked.Count; i++) ranked[i]["rank"] = i + 1;
		return ranked;
	}

	// the brawl that ends at brawlEnd: the account and the stand-in players
	JObject Brawl()
	{
		long end = (long)acc["brawlEnd"];
		return new JObject
		{
			["tier"] = acc["brawlTier"], ["start"] = end - 7 * DAY, ["end"] = end,
			["users"] = new JArray(Ranked(acc["pvpPlayers"].Select(RankedUser).Append(RankedUser(acc)))),
		};
	}

	// the brawl's players and pvpWorldPlayers more, named by number, from 3000 trophies down
	IEnumerable<JObject> WorldPlayers()
	{
		IEnumerable<JObject> more = Enumerable.Range(1, (int)acc["pvpWorldPlayers"]).Select(i => new JObject
		{
			["userID"] = 1000 + i, ["username"] = "Champion " + i, ["exp"] = 1000, ["trophies"] = 3000 - 20 * (i - 1),
		});
		return acc["pvpPlayers"].Select(RankedUser).Append(RankedUser(acc)).Concat(more);
	}

	// the stand-in player that the refresh count points at, its defenders as its units
	JObject Opponent()
	{
		JArray players = (JArray)acc["pvpPlayers"];
		JToken player = players[(int)acc["pvpRefreshCount"] % players.Count];
		var units = new JObject();
		foreach (JToken id in player["pvpDefenders"]) units[(string)id] = player["units"][(string)id];
		return new JObject
		{
			["userID"] = player["userID"], ["username"] = player["username"], ["level"] = Level((long)player["exp"]), ["numTrophies"] = player["numTrophies"],
			["units"] = units, ["pvpDefenders"] = player["pvpDefenders"],
		};
	}

	void MatchOver(JObject reply, JToken opponent, bool win, JObject msg)
	{
		if (Now >= (long)acc["pvpChestResetTS"]) // a new day: its wins start at none
		{
			acc["pvpDailyWins"] = 0;
			acc["pvpChestResetTS"] = Now - Now % DAY + DAY;
		}
		int trophies = (int)acc["numTrophies"], change = win ? WIN_TROPHIES : -Math.Min(LOSS_TROPHIES, trophies);
		acc["numTrophies"] = trophies + change;
		if (win)
		{
			acc["pvpDailyWins"] = (int)acc["pvpDailyWins"] + 1;
			JToken chest = Table("PvpDB")["pvpWinRewards"].FirstOrDefault(r => (int)r["pvpTier"] == (int)acc["brawlTier"] && (int)r["wins"] == (int)acc["pvpDailyWins"]);
			if (chest != null)
				reply["itemsAdded"] = AddItems(new JArray(craftingItems.Where(c => (int)c["craftingID"] == (int)chest["craftingID"])
					.Select(c => Row("itemID", (int)c["itemID"], "quantity", random.Next((int)c["min"], (int)c["max"] + 1)))));
		}
		reply["numTrophies"] = acc["numTrophies"];
		reply["pvpDayWins"] = acc["pvpDailyWins"];
		reply["pvpChestResetTS"] = acc["pvpChestResetTS"];
		// the log: each side's heroes as the client sent them (class, level, health left, power)
		Func<JToken, JArray> units = data => new JArray((data ?? new JArray()).Select(u => new JObject
		{
			["classID"] = u["Item1"], ["lvl"] = u["Item2"], ["hpPct"] = u["Item3"], ["power"] = u["Item4"],
		}));
		var sides = new JObject
		{
			["user"] = new JObject { ["units"] = units(msg["heroData"]), ["trophyChange"] = change, ["trophies"] = acc["numTrophies"] },
			["opp"] = new JObject { ["units"] = units(msg["enemyData"]), ["trophyChange"] = -change, ["trophies"] = opponent["numTrophies"] },
		};
		((JArray)acc["pvpLogs"]).Insert(0, new JObject
		{
			["oppID"] = opponent["userID"], ["status"] = win ? 1 : 0, ["endTime"] = Now, ["username"] = opponent["username"],
			["userlevel"] = Level((long)opponent["exp"]), ["json"] = sides.ToString(Newtonsoft.Json.Formatting.None),
		});
	}

	// adds (or with a negative quantity takes) items; answers the rows as itemsAdded reads them
	JArray AddItems(JToken rows)
	{
		var added = new JArray();
		foreach (JToken row in rows)
		{
			string id = (string)row["itemID"];
			int held = acc["items"][id] != null ? (int)acc["items"][id] : 0;
			int q = Math.Max((int)row["quantity"], -held); // never below none
			if (held + q > 0) acc["items"][id] = held + q; else ((JObject)acc["items"]).Remove(id);
			added.Add(Row("itemID", int.Parse(id), "quantity", q));
		}
		return added;
	}

	JArray AddKeys(int[] keyIDs)
	{
		var added = new JArray();
		foreach (int id in keyIDs)
		{
			acc["keys"][id.ToString()] = (acc["keys"][id.ToString()] != null ? (int)acc["keys"][id.ToString()] : 0) + 1;
			added.Add(Row("keyID", id, "quantity", 1));
		}
		return added;
	}

	JArray ResetTimers()
	{
		return new JArray(((JObject)acc["resetTimers"]).Properties().Select(p => Row("ID", int.Parse(p.Name), "lastResetTS", (long)p.Value)));
	}

	JToken Quest(int id)
	{
		return acc["activeQuests"].FirstOrDefault(x => (int)x["ID"] == id);
	}

	static JObject Row(string k1, long v1, string k2, long v2)
	{
		return new JObject { [k1] = v1, [k2] = v2 };
	}

	// request fields come as numbers or as strings of numbers
	static int Int(JObject msg, string name)
	{
		return int.Parse(msg[name].ToString());
	}

	static JObject Fail(string error)
	{
		return new JObject { ["success"] = false, ["error"] = error };
	}

	// the client turns every "[]" into null, so an empty list is left out instead
	static JObject DropEmptyArrays(JObject reply)
	{
		JObject copy = (JObject)reply.DeepClone();
		foreach (JProperty p in copy.Descendants().OfType<JProperty>().Where(p => p.Value is JArray a && a.Count == 0).ToList()) p.Remove();
		return copy;
	}
}
