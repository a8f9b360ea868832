/*
 * Item and ItemAttribute are serialisable data records. ItemManager applies quantity changes to
 * the current user's inventory, keeps a summon item cache in step and tells listeners. KeyManager
 * adds to the user's per-key counts.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Item
{
    public int ID;
    public int category;
    public int property;
    public int rarity;
    public int level;
    public int val0;
    public string name;
    public string description;
    public string img;
}

[System.Serializable]
public class ItemAttribute
{
    public int itemID;
    public int val1;
    public int val2;
    public int val3;
    public string stringValA;
}

public class ItemManager
{
    private static SummonItemsCache s_SummonItemCache = null;
    /// <summary>
    /// Created on first access; UpdateItems creates it too, so the cache exists whenever it is
    /// updated.
    /// </summary>
    public static SummonItemsCache summonItemCache
    {
        get
        {
            if (s_SummonItemCache == null)
            {
                s_SummonItemCache = new SummonItemsCache();
            }
            return s_SummonItemCache;
        }
    }
    public delegate void ItemsUpdated(Dictionary<int, int> newItems, string source);
    public static event ItemsUpdated OnItemsUpdate;
    /// <summary>
    /// Each entry is a change, not a total. A known id adds the value, and a negative value reduces
    /// it. An unknown id with a negative change is skipped, while zero or more creates it. Holding
    /// 3 of id 10, the update {10: −1, 11: 2} leaves 2 and 2. The whole update, skipped entries
    /// included, goes to the cache and listeners. Notifications refresh only when some changed id
    /// exists in the item database.
    /// </summary>
    public static void UpdateItems(Dictionary<int, int> itemUpdates, string source)
    {
        if (BlitzHelper.currentUser.items == null)
        {
            BlitzHelper.currentUser.items = new Dictionary<int, int>();
        }
        if (s_SummonItemCache == null)
        {
            s_SummonItemCache = new SummonItemsCache();
        }
        List<int> removeList = new List<int>();
        bool updatedUpgradeItem = false;
        foreach (KeyValuePair<int, int> kvp in itemUpdates)
        {

            var serverID = kvp.Key;
            var newQuantity = kvp.Value;
            if (BlitzHelper.currentUser.items.ContainsKey(serverID))
            {
                BlitzHelper.currentUser.items[serverID] += newQuantity;
            }
            else
            {
                if (newQuantity < 0)
                    continue;
                BlitzHelper.currentUser.items[serverID] = 0;
                BlitzHelper.currentUser.items[serverID] += newQuantity;
            }
            var item = DB.ItemDB.GetItem(kvp.Key);
            if (item != null)
            {
                updatedUpgradeItem = true;
            }
        }
        foreach (int id in removeList)
        {
            BlitzHelper.currentUser.items.Remove(id);
        }
        s_SummonItemCache.UpdateItems(itemUpdates);
        if (OnItemsUpdate != null)
        {
            OnItemsUpdate(itemUpdates, source);
        }
        if (updatedUpgradeItem)
        {
            NotificationManager.UpdateUpgradeNotifications();
        }
    }
}

/// <summary>
/// addKey raises a key's count by one, starting it at 1 if absent.
/// </summary>
public static class KeyManager
{
    public static void addKey(int keyID, string source)
    {
        if (!BlitzHelper.currentUser.keys.ContainsKey(keyID))
        {
            BlitzHelper.currentUser.keys.Add(keyID, 1);
        }
        else
        {
            ++BlitzHelper.currentUser.keys[keyID];
        }
    }
    /// <summary>
    /// Adds each record's quantity, so duplicate key ids in one array accumulate.
    /// </summary>
    public static void addKeys(ServerObjects.keyObj[] keyObjs, string source)
    {
        for (var i = 0; i < keyObjs.Length; ++i)
        {
            if (!BlitzHelper.currentUser.keys.ContainsKey(keyObjs[i].keyID))
            {
                BlitzHelper.currentUser.keys.Add(keyObjs[i].keyID, keyObjs[i].quantity);
            }
            else
            {
                BlitzHelper.currentUser.keys[keyObjs[i].keyID] += keyObjs[i].quantity;
            }
        }
    }
}
