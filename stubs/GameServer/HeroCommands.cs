// Stands in for the game server's hero commands: exp items, rank-up, summoning and pets, on the one account, with
// the fields the client reads (ServerObjects.ServerObj_Response: removedItems, unitData, unitsAdded, itemsAdded,
// petEquipped, petsUnequipped, petUpgraded, petRemoved, currency). Each does the plain spend and add its name says,
// by the rows of data/tables: an exp item's exp is its attributes' val1 (ItemDB_ItemAttributes), a rank-up's price
// is its crafting requirements (ClassDB_UnitClasses rankUp, CraftingDB), a summon gives a hero of its key's summon
// group (SummonKey, SummonGroup; a hero owned comes as its tokens, Character tokenItemID), a pet's upgrade cost and
// sell price are the game's own (Pet.upgradeCost, Pet.sellPrice, from Properties).
// village.craft's extras are here too: a crafting's item requirements, the key of the account level whose reward it
// is (AccountLevelDB) and the awakening key of a unit's skill upgrade (AwakenDB).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Commands
{
	const int AWAKEN_KEY = 100; // AwakenDB.s_AwakenKeys: awaken level N is the unit key 100 + N

	JObject characters, unitClasses, summonKeys, summonGroups, pets;
	JArray itemAttributes, awakenings;

	void ReadHeroTables()
	{
		characters = (JObject)Table("Character");
		unitClasses = (JObject)Table("ClassDB_UnitClasses");
		summonKeys = (JObject)Table("SummonKey");
		summonGroups = (JObject)Table("SummonGroup");
		pets = (JObject)Table("Pet");
		itemAttributes = (JArray)Table("ItemDB_ItemAttributes");
		awakenings = (JArray)Table("AwakenDB");
		GSStaticData<GSProperties>.Fill(Table("Properties").ToObject<Dictionary<string, GSProperties>>());
	}

	// village.consumeUnitEXPItem: one exp item taken, its exp added to the hero
	JObject ConsumeExpItem(JObject msg, JObject reply)
	{
		JToken unit = acc["units"][(string)msg["unitID"]];
		int itemID = Int(msg, "itemID");
		if (unit == null) return Fail("no unit " + msg["unitID"]);
		if (!TakeItems(reply, (itemID, 1))) return Fail("no item " + itemID);
		unit["exp"] = (int)unit["exp"] + itemAttributes.Where(a => (int)a["itemID"] == itemID).Sum(a => (int)a["val1"]);
		return null;
	}

	// village.rankUpUnit: the rank's crafting requirements (its pieces, its coins) taken, the rank one more
	JObject RankUp(JObject msg, JObject reply)
	{
		JToken unit = acc["units"][(string)msg["unitID"]];
		if (unit == null) return Fail("no unit " + msg["unitID"]);
		JToken rankUp = unitClasses[(string)unit["classID"]]?["rankUp"]?.FirstOrDefault(r => (int)r["rank"] == (int)unit["rank"]);
		if (rankUp == null) return Fail("no rank-up for unit " + unit["unitID"] + " at rank " + unit["rank"]);
		if (!PayRequirements((int)rankUp["craftingID"], reply)) return Fail("not enough pieces or coins");
		unit["rank"] = (int)unit["rank"] + 1;
		reply["unitData"] = unit.DeepClone();
		return null;
	}

	// village.summon: q keys taken; for each, a hero of the key's group, weighted: a new one, or the tokens of one owned
	JObject Summon(JObject msg, JObject reply)
	{
		JToken key = summonKeys[(string)msg["summonKeyID"]];
		if (key == null) return Fail("no summon key " + msg["summonKeyID"]);
		int q = Int(msg, "q");
		if (!TakeItems(reply, ((int)key["itemID"], q))) return Fail("no key item " + key["itemID"]);
		List<JToken> group = summonGroups.PropertyValues().Where(g => (string)g["summonGroupID"] == (string)key["summonGroupID"]).ToList();
		var pieces = new JArray();
		var units = new JObject();
		for (int i = 0; i < q; i++)
		{
			double roll = random.NextDouble() * group.Sum(g => (double)g["chanceWeight"]);
			JToken drawn = group.SkipWhile(g => (roll -= (double)g["chanceWeight"]) > 0).FirstOrDefault() ?? group.Last();
			JToken hero = characters[(string)drawn["characterID"]];
			if (((JObject)acc["units"]).PropertyValues().Any(u => (int)u["classID"] == (int)hero["classID"]))
			{
				pieces.Add(Row("itemID", (int)hero["tokenItemID"], "quantity", random.Next((int)drawn["heroPiecesMin"], (int)drawn["heroPiecesMax"] + 1)));
				continue;
			}
			int unitID = ((JObject)acc["units"]).Properties().Select(p => int.Parse(p.Name)).DefaultIfEmpty(0).Max() + 1;
			var unit = new JObject { ["unitID"] = unitID, ["classID"] = hero["classID"], ["level"] = 1, ["exp"] = 0, ["rank"] = 1, ["unitKeys"] = new JObject() };
			acc["units"][unitID.ToString()] = unit;
			units[unitID.ToString()] = unit.DeepClone();
		}
		if (pieces.Count > 0) reply["itemsAdded"] = AddItems(pieces);
		if (units.Count > 0) reply["unitsAdded"] = units;
		return null;
	}

	// village.equipPet: the pet on the hero, the hero's other pet off
	JObject EquipPet(JObject msg, JObject reply)
	{
		JToken pet = acc["pets"][(string)msg["petID"]];
		if (pet == null || acc["units"][(string)msg["unitID"]] == null) return Fail("no pet " + msg["petID"] + " or unit " + msg["unitID"]);
		var off = new JArray();
		foreach (JToken other in ((JObject)acc["pets"]).PropertyValues().Where(p => (int)p["unitID"] == Int(msg, "unitID") && p != pet))
		{
			off.Add(new JObject { ["petID"] = other["petID"], ["unitID"] = other["unitID"] });
			other["unitID"] = 0;
		}
		pet["unitID"] = Int(msg, "unitID");
		reply["petsUnequipped"] = off;
		reply["petEquipped"] = pet.DeepClone();
		return null;
	}

	// village.unequipPet: the pet off its hero
	JObject UnequipPet(JObject msg, JObject reply)
	{
		JToken pet = acc["pets"][(string)msg["petID"]];
		if (pet == null) return Fail("no pet " + msg["petID"]);
		reply["petsUnequipped"] = new JArray(new JObject { ["petID"] = pet["petID"], ["unitID"] = pet["unitID"] });
		pet["unitID"] = 0;
		return null;
	}

	// village.upgradePet: the pet's upgrade cost in coins, a level more
	JObject UpgradePet(JObject msg, JObject reply)
	{
		JToken pet = acc["pets"][(string)msg["petID"]];
		if (pet == null) return Fail("no pet " + msg["petID"]);
		if (!PayCoins(GamePet(pet).upgradeCost)) return Fail("not enough coins");
		pet["level"] = (int)pet["level"] + 1;
		reply["petUpgraded"] = pet.DeepClone();
		reply["currency"] = acc["currency"];
		return null;
	}

	// village.sellPet: the pet gone, its sell price in coins
	JObject SellPet(JObject msg, JObject reply)
	{
		JToken pet = acc["pets"][(string)msg["petID"]];
		if (pet == null) return Fail("no pet " + msg["petID"]);
		int price = (int)GamePet(pet).sellPrice;
		PayCoins(-price);
		((JObject)acc["pets"]).Remove((string)msg["petID"]);
		reply["petRemoved"] = new JObject { ["petID"] = pet["petID"], ["unitID"] = pet["unitID"], ["sellValue"] = price };
		reply["currency"] = acc["currency"];
		return null;
	}

	// village.craft's extras: its item requirements taken; an account level's key; a unit's awakening key
	void CraftExtras(int craftingID, JObject msg, JObject reply)
	{
		var items = craftingRequirements.Where(r => (int)r["craftingID"] == craftingID && (int)r["craftingReqType"] == ITEM_REQUIREMENT)
			.Select(r => ((int)r["reqKey"], (int)r["reqVal"])).ToArray();
		if (items.Length > 0) TakeItems(reply, items);
		JToken level = Table("AccountLevelDB").Values().FirstOrDefault(l => (int)l["craftingID"] == craftingID && (int)l["keyID"] > 0);
		if (level != null) reply["keysAdded"] = AddKeys(new[] { (int)level["keyID"] });
		JToken awakening = awakenings.FirstOrDefault(a => (int)a["craftingID"] == craftingID);
		JToken unit = msg["unitID"] != null ? acc["units"][(string)msg["unitID"]] : null;
		if (awakening != null && unit != null)
		{
			int key = AWAKEN_KEY + (int)awakening["awakeLvl"];
			unit["unitKeys"][key.ToString()] = 1;
			reply["unitKeysAdded"] = new JArray(new JObject { ["unitID"] = unit["unitID"], ["keyID"] = key, ["quantity"] = 1 });
		}
	}

	// the crafting's requirements, items and currency, taken when all of them can be paid
	bool PayRequirements(int craftingID, JObject reply)
	{
		List<JToken> reqs = craftingRequirements.Where(r => (int)r["craftingID"] == craftingID).ToList();
		var items = reqs.Where(r => (int)r["craftingReqType"] == ITEM_REQUIREMENT).Select(r => ((int)r["reqKey"], (int)r["reqVal"])).ToArray();
		var prices = reqs.Where(r => (int)r["craftingReqType"] == CURRENCY_REQUIREMENT).ToList();
		if (items.Any(i => Held(i.Item1) < i.Item2) || prices.Any(p => ((long?)acc["currency"][(string)p["reqKey"]] ?? 0) < (long)p["reqVal"])) return false;
		TakeItems(reply, items);
		foreach (JToken p in prices) acc["currency"][(string)p["reqKey"]] = (long)acc["currency"][(string)p["reqKey"]] - (long)p["reqVal"];
		reply["currency"] = acc["currency"];
		return true;
	}

	// takes the items when all are held; answers them as removedItems
	bool TakeItems(JObject reply, params (int itemID, int quantity)[] items)
	{
		if (items.Any(i => Held(i.itemID) < i.quantity)) return false;
		AddItems(new JArray(items.Select(i => Row("itemID", i.itemID, "quantity", -i.quantity))));
		reply["removedItems"] = new JArray(items.Select(i => Row("itemID", i.itemID, "quantity", i.quantity)));
		return true;
	}

	int Held(int itemID)
	{
		return (int?)acc["items"][itemID.ToString()] ?? 0;
	}

	// coins taken (a negative amount: given) when there are enough
	bool PayCoins(int amount)
	{
		long coins = (long?)acc["currency"][COINS] ?? 0;
		if (coins < amount) return false;
		acc["currency"][COINS] = coins - amount;
		return true;
	}

	// the game's pet of the account's pet row: its level and rarity, for its upgrade cost and sell price
	Pet GamePet(JToken pet)
	{
		return new Pet { level = (int)pet["level"], rarity = (string)pets[(string)pet["id"]]["rarity"] };
	}
}
