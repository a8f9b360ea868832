// Stands in for the game server's commands: one account kept in memory (started from account.json, never
// written back) and a plain answer to each command the client sends at start, on the village's first
// screen, for the map's battles, the challenge event and the out-of-stamina refill (and, in HeroCommands.cs, the heroes'), with the fields its callbacks read
// (ServerObjects.ServerObj_Response, LoginManager.LoginObj). A battle's cost and rewards are its row of
// data/tables/BattleDB.json, rolled in the row's ranges with the crafting rows of CraftingDB.json;
// a craft's price and items are its rows there.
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

	readonly JObject acc;
	readonly Dictionary<int, JToken> battles; // BattleDB's battles by ID
	readonly JArray craftingItems, craftingRequirements;
	readonly Dictionary<string, (int battleID, JToken unitIDs)> started = new Dictionary<string, (int, JToken)>(); // by battleOverKey, from battleStart to battleOver
	readonly Random random = new Random();

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	public Commands(JObject account, JObject battleDB, JObject craftingDB, Func<string, JObject> table = null, Func<string, JArray> list = null)
	{
		acc = account;
		if (table != null) ReadHeroTables(table, list);
		battles = battleDB["battles"].ToDictionary(b => (int)b["ID"]);
		craftingItems = (JArray)craftingDB["craftingItem"];
		craftingRequirements = (JArray)craftingDB["craftingRequirement"];
		// timestamps left at 0 in the file are set from the start time
		long now = Now, midnight = now - now % DAY + DAY;
		if ((long)acc["creationTimestamp"] == 0) acc["creationTimestamp"] = now;
		foreach (JToken quest in acc["activeQuests"]) if ((long)quest["expireTs"] == 0) quest["expireTs"] = midnight;
		if ((long)acc["dailyShopHero"]["resetTS"] == 0) acc["dailyShopHero"]["resetTS"] = midnight;
		foreach (JToken mail in acc["mail"]) if ((long)mail["sentTS"] == 0) mail["sentTS"] = now;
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
					if (read["items"] != null) reply["itemsAdded"] = AddItems(read["items"]);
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
			case "quest.claimRewards":
				JToken claimed = Quest(Int(msg, "userQuestDailyID"));
				if (claimed == null) return Fail("no quest " + msg["userQuestDailyID"]);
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
			case "pvp.getBrawl":
				long weekStart = Now - Now % (7 * DAY);
				reply["brawl"] = new JObject
				{
					["tier"] = acc["brawlTier"], ["start"] = weekStart, ["end"] = weekStart + 7 * DAY,
					["users"] = new JArray(new JObject { ["userID"] = acc["userID"], ["username"] = acc["username"], ["exp"] = acc["exp"], ["trophies"] = acc["numTrophies"], ["rank"] = 1 }),
				};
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
			case "village.craft": // the crafting's requirements (currency, items) for its items, and the keys of HeroCommands.CraftExtras; energy fills PvE stamina
				int craftingID = Int(msg, "craftingID");
				if (!PayRequirements(craftingID, reply)) return Fail("not enough currency or items");
				CraftExtras(craftingID, msg, reply);
				var crafted = new JArray();
				foreach (JToken c in craftingItems.Where(c => (int)c["craftingID"] == craftingID))
				{
					int n = random.Next((int)c["min"], (int)c["max"] + 1);
					if ((int)c["itemID"] == ENERGY_ITEM) acc["pveStamina"] = (int)acc["pveStamina"] + n;
					else crafted.Add(Row("itemID", (int)c["itemID"], "quantity", n));
				}
				reply["itemsAdded"] = AddItems(crafted);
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
			default:
				Console.WriteLine("unknown command: " + cmd);
				return Fail("unknown command " + cmd);
		}
		return DropEmptyArrays(reply);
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

	// village.getDailyRewardTest: the next day's reward once the last one is a day old (the first at once)
	void DailyReward(JObject reply)
	{
		JObject state = (JObject)acc["dailyReward"];
		long start = (long)state["startTs"];
		int day = (int)state["dayClaimed"];
		JArray days = (JArray)state["dayItems"];
		if ((start == 0 || start + day * DAY <= Now) && day < days.Count)
		{
			if (start == 0) state["startTs"] = start = Now;
			state["dayClaimed"] = ++day;
			reply["itemsAdded"] = AddItems(new JArray(days[day - 1]));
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
