/*
 * Static rows that tie a battle and a reward item to a challenge event by index.
 * ByChallengeEventID builds a map from event id to its rows on the first call and answers every
 * later lookup from that map. collected checks this row's id against the current user's list of
 * collected rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GSChallengeEventBattle : GSStaticData<GSChallengeEventBattle> {

	public string challengeEventID;
	public int battleIndex;
	public int battleID;
	public int rewardItemID;

    /// <summary>
    /// Built once from data; nothing in this class resets it, so rows loaded later are not picked
    /// up.
    /// </summary>
    private static Dictionary<string, List<GSChallengeEventBattle>> _byChallengeEventID = null;
    public static List<GSChallengeEventBattle> ByChallengeEventID(string challengeEventID) {

        if (_byChallengeEventID == null) {
            _byChallengeEventID = new Dictionary<string, List<GSChallengeEventBattle>>();
            foreach (KeyValuePair<string, GSChallengeEventBattle> eventBattleKVP in data) {
                if (!_byChallengeEventID.ContainsKey(eventBattleKVP.Value.challengeEventID)) {
                    _byChallengeEventID[eventBattleKVP.Value.challengeEventID] = new List<GSChallengeEventBattle>();
                }
                _byChallengeEventID[eventBattleKVP.Value.challengeEventID].Add(eventBattleKVP.Value);
            }
        }
        // An id with no rows logs a warning and returns null.
        if (_byChallengeEventID == null || !_byChallengeEventID.ContainsKey(challengeEventID)) {
            Debug.LogWarning("couldn't load the battles for " + challengeEventID);
            return null;
        }
            
        return _byChallengeEventID[challengeEventID];
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool collected {
        get {
            // False when there is no current user or no collected list.
            return BlitzHelper.currentUser != null
                && BlitzHelper.currentUser.challengeEventBattlesRewardsCollected != null
                && BlitzHelper.currentUser.challengeEventBattlesRewardsCollected.Contains(id);
        }
    }

}
