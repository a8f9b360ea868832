/*
 * Data shapes for a PVP brawl and its participants. Derived values are computed on access and kept
 * out of JSON by JsonIgnore.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using DB;

[Serializable]
public class Brawl {
    public int tier;
    public long start;
    public long end;
    public List<BrawlUser> users;

    [JsonIgnore]
    public long secondsUntilEnd {
        // Remaining seconds by DB time, never negative once the end has passed.
        get { return Math.Max(0, end - DBTimeHelper.GetCurrentDBTimestamp()); }
    }

    public BrawlUser UserByID(int userID) {
        if (users == null) {
            UnityEngine.Debug.LogError("Brawl.UserByID: Users list is null.");
            return null;
        }
        // Linear search that skips null entries and returns null when no user matches.
        for (int i = 0; i < users.Count; i++) {
            if (users[i] != null && users[i].userID == userID) {
                return (users[i]);
            }
        }
        return null;
    }
}

[Serializable]
public class BrawlUser {
    public int userID;
    public string username;
    public int exp;
    public int trophies;
    public int rank;

    [JsonIgnore]
    public int level {
        get { return AccountLevelDB.GetAccountLevel(exp); }
    }
}
