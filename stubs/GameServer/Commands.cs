// Stands in for the game server's commands: one account kept in memory (started from account.json, never
// written back) and a plain answer to each command the client sends at start and on the village's first
// screen, with the fields its callbacks read (ServerObjects.ServerObj_Response, LoginManager.LoginObj).
// A command that changes the account does the plain thing its name says; there are no game rules here.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public class Commands
{
	const long DAY = 24 * 60 * 60;
	const int RESET_FREE_SUMMON = 1, DAILY_SUMMON_KEY_ITEM = 210; // ResetTimerManager.ResetType.freeSummon, DAILY_SUMMON_KEY_ID

	readonly JObject acc;

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	public Commands(JObject account)
	{
		acc = account;
		// timestamps left at 0 in the file are set from the start time
		long now = Now, midnight = now - now % DAY + DAY;
		if ((long)acc["creationTimestamp"] == 0) acc["creationTimestamp"] = now;
		foreach (JToken quest in acc["activeQuests"]) if ((long)quest["expireTs"] == 0) quest["expireTs"] = midnight;
		if ((long)acc["dailyShopHero"]["resetTS"] == 0) acc["dailyShopHero"]["resetTS"] = midnight;
		foreach (JToken mail in acc["mail"]) if ((long)mail["sentTS"] == 0) mail["sentTS"] = now;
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
				// applied by ServerResponseHandler once LoginManager has set the login time
				reply["stamina"] = acc["pveStamina"];
				reply["staminaTimestamp"] = Now;
				reply["quickLootStamina"] = acc["quickLootStamina"];
				reply["quickLootStaminaTimestamp"] = Now;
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
