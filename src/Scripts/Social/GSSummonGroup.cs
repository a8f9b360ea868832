/*
 * Static data rows that each tie a summon group ID to one character, with a chance weight and a
 * hero piece range. A group is made of all rows that share its ID. CharactersForItemID goes from
 * an item to its GSSummonKey, then to that key's group, then to the group's characters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class GSSummonGroup : GSStaticData<GSSummonGroup> {
  public string summonGroupID;
  public string characterID;
  public float chanceWeight;
  public int heroPiecesMin;
  public int heroPiecesMax;

  public static GSSummonGroup BySummonGroupID(string summonGroupID) {
    // Null when the table is not loaded. A missing group is logged, and the first matching row is
    // returned.
    if (data == null) return null;
    foreach (GSSummonGroup obj in data.Values) {
      if (obj.summonGroupID == summonGroupID) {
        return obj;
      }
    }
    Debug.LogError(tableName + ": could not find summonGroupID \"" + summonGroupID + "\"");
    return null;
  }

  public static List<GSCharacter> CharactersForItemID(int itemID) {
    GSSummonKey summonKey = GSSummonKey.ByItemID(itemID);
    // Items that are not summon keys give null rather than an empty list.
    if (summonKey == null) {
      Debug.LogError("itemID " + itemID + " is not a SummonKey");
      return null;
    }
    string summonGroupID = summonKey.summonGroupID;
    List<GSCharacter> characters = new List<GSCharacter>();
    foreach (GSSummonGroup obj in data.Values) {
      if (obj.summonGroupID == summonGroupID) {
        GSCharacter character = GSCharacter.ByID(obj.characterID);
        // Invalid character IDs are logged and left out of the result.
        if (character != null) {
          characters.Add(character);
        }
        else {
          Debug.LogError("GSSummonGroup lists an invalid characterID: " + obj.characterID);
        }
      }
    }
    return characters;
  }
}
