/*
 * Static hand-off state between the code that sets up a battle and the battle itself, plus a
 * per-combatant stat bundle and the battle's results. BattleInitData and BattleOverData hold only
 * static fields, so their values persist across scenes until Reset, Clear or a direct assignment
 * changes them. BattleInitChar is an ordinary object built through its single constructor.
 */
using UnityEngine;
using System.Collections.Generic;


public class BattleInitChar
{
	public enum BossType
    {
        NotBoss,
        Boss,
        MiniBoss,
        IntroBoss
    }

    public string   name;
    public int      classID;
    public int      maxHP;
    public int      speed;
    /// <summary>
    /// The initialisers on attack, defence, crit and critDmg never survive construction, because
    /// the only constructor assigns every field.
    /// </summary>
    public int      attack = 10;
    public int      defence = 1;
    public float    crit = 0.25f;
    public float    critDmg = 1.3f;
    public float    special;
    public float    penetration;
    public int[]    skillIDs;
    public int      id;
    public int[]    EffectIDs;
    public BossType bossType;
    public int      level;

    /// <summary>
    /// isBoss is cast straight to BossType, so 0 gives NotBoss, 1 Boss, 2 MiniBoss and 3 IntroBoss.
    /// Any other integer casts without error but matches no named member. Both arrays are stored by
    /// reference.
    /// </summary>
    public BattleInitChar(string name, int classID, int maxHP, int speed, int attack, int defence, float crit, float critDmg, float special, float penetration, int[] skillIDs,int id, int[] EffectIDs,int isBoss,int level)
    {

        this.name = name;
        this.classID = classID;
        this.maxHP = maxHP;
        this.speed = speed;
        this.attack = attack;
        this.defence = defence;
        this.crit = crit;
        this.critDmg = critDmg;
        this.special = special;
        this.penetration = penetration;
        this.skillIDs = skillIDs;
        this.id = id;
        this.EffectIDs = EffectIDs;
        this.bossType = (BossType)isBoss;
        this.level = level;
    }
}
public class BattleInitData
{
	public static int difficulty; 

	//for PVP
	public static int pvpID;
	public static bool pvpFaked;
	public static int pvpOppenentRank = -1;
	//for raid
	public static int raidID;

	public static int mapID;

	public static Character[] heroes;
	public static List<Character[]> enemies;

	public static string areaName;
    public static string levelName;

    /** The opponent data for the player being asssigned to */
    public static ServerObjects.pvpOppData pvpOpponentData;

    public static bool battleHasBeenBeatenBefore;
    public static bool lastBattleWon;
	private static int battleID;
    private static int lastBattleID;
    public static bool returnToVillageHome = true;
    public static bool isBattleTest = false;
    /** AI should never be set to none. Use this to override. */
    public static bool fullAIOverride;
    /** filled in by PvP. */
    public static string battleOverKey;
    /** True if after a pvp match was done, the battle was canceled. */
    public static bool battleCanceled;
    public static int friendshipCombosDone;

    /** after user goes to pvp entrance, we download list of enemies
	    so we don't have to wait later. */
    public static List<ServerObjects.pvpOppData> potentialOpponentsData;

    /// <summary>
    /// Within this class only SetBattleID and Reset write the two IDs, and each writes them
    /// together.
    /// </summary>
    public static void SetBattleID(int i)
    {
        battleID = i;
		lastBattleID = i;
    }

    public static int GetBattleID()
    {
        return battleID;
    }

	public static int GetLastBattleID()
	{
		return lastBattleID;
	}

	/// <summary>
	/// Sets every field it touches back to its declared starting value, including pvpOppenentRank
	/// back to -1. It leaves difficulty, areaName, levelName, battleHasBeenBeatenBefore and
	/// returnToVillageHome unchanged.
	/// </summary>
	public static void Reset()
	{
		lastBattleID = 0;
		battleID = 0;
		pvpID = 0;
		pvpFaked = false;
		raidID = 0;
		mapID = 0;
		heroes = null;
		enemies = null;
		lastBattleWon = false;
		pvpOpponentData = null;
		isBattleTest = false;
		fullAIOverride = false;
		battleOverKey = null;
		battleCanceled = false;
        friendshipCombosDone = 0;
        potentialOpponentsData = null;
        pvpOppenentRank = -1;
    }
}
/// <summary>
/// Clear nulls every collection here, so code that reads these fields after a Clear must handle
/// null.
/// </summary>
public class BattleOverData
{
	public static int battleID;
	
	public static Dictionary<int, int> unitExpGained;
	
	// hero class id -> class id -> friendship gained
	public static Dictionary<int, Dictionary<int, int>> classFriendshipGained;
	public static Dictionary<int, int> itemsGained;
	public static ServerObjects.currAddedObj[] currencyGained;

	public static List<Pet> petsAdded;

    public static bool  tutorialRewards = false;

	public static void Clear()
	{
        battleID = 0;
		unitExpGained = null;
		itemsGained = null;
		classFriendshipGained = null;
		currencyGained = null;
        tutorialRewards = false;
		petsAdded = null;
	}

    /// <summary>
    /// Always replaces itemsGained with a new dictionary, so a null itemsAdded leaves it empty
    /// rather than null. Quantities for a repeated item ID are summed: entries (7, 2) and (7, 3)
    /// give itemsGained[7] = 5.
    /// </summary>
    public static void AddItemsFromResponse(ServerObjects.ServerObj_Response resp)
    {
        itemsGained = new Dictionary<int, int>();

        if (resp.itemsAdded != null)
        {
            foreach (ServerObjects.itemsAddedObj itemFromResp in resp.itemsAdded)
            {
                // The first time an ID appears it is seeded with 0, so the += below has an
                // existing key to add to.
                if (!itemsGained.ContainsKey(itemFromResp.itemID))
                {
                    itemsGained[(int)itemFromResp.itemID] = 0;
                }
                itemsGained[(int)itemFromResp.itemID] += (int)itemFromResp.quantity;
            }
        }
    }
}
