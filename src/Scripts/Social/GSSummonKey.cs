/*
 * Static data rows describing summon key items: rarity chances, group, prefab and sort order.
 * ByItemID looks rows up by item ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class GSSummonKey : GSStaticData<GSSummonKey> {
  public int itemID;
  public int storeItem;
  public string summonGroupID;
  public float commonChance;
  public float rareChance;
  public float veryRareChance;
  public float epicChance;
  public float legendaryChance;
  public string prefabName;
  public int hidden;
  public int sortOrder;
  private static Dictionary<int, GSSummonKey> byItemID = null;
  public static GSSummonKey ByItemID(int itemID) {
    if (byItemID == null) {
      // Returns null without caching while the table is unloaded, so a later call can still build
      // the index.
      if (data == null) {
        return null;
      }
      // The index is built once. If two rows share an itemID, the later one overwrites the
      // earlier.
      byItemID = new Dictionary<int, GSSummonKey>(data.Count);
      foreach (GSSummonKey obj in data.Values) {
        byItemID[obj.itemID] = obj;
      }
    }
    if (byItemID.ContainsKey(itemID)) {
      return byItemID[itemID];
    }
    else {
      Debug.LogError("itemID " + itemID + " was not found!");
      return null;
    }
  }
}
