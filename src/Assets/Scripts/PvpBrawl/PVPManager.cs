/*
 * Persists the last PVP matchmaking result as JSON and a tournament end time as a float in
 * PlayerPrefs, so both survive restarts. Each value has save, get and clear methods that work on
 * one fixed key.
 */
using UnityEngine;
using System.Linq;
using ServerObjects;
using Newtonsoft.Json;

public class PVPManager : Singleton<PVPManager>{
    const string lastPVPMatchedJSON = "lastPVPMatchedJSON";
    const string tournyEndTimeKey = "tournyEndTime";

    private bool isRefreshing;
    public bool IsRefreshing { get { return isRefreshing; } }

    public void CachedPVPMatch_Save(pvpOppData[] oppData)
    {
        var json = JsonConvert.SerializeObject(oppData);
        PlayerPrefs.SetString(lastPVPMatchedJSON, json);
    }

    public pvpOppData[] CachedPVPMatch_Get()
    {
        if (PlayerPrefs.HasKey(lastPVPMatchedJSON)) {
            pvpOppData[] oppData = JsonConvert.DeserializeObject<pvpOppData[]>(PlayerPrefs.GetString(lastPVPMatchedJSON));
            // Reading the cache also loads the opponents into
            // BattleInitData.potentialOpponentsData as a side effect.
            BattleInitData.potentialOpponentsData = oppData.ToList();
            return oppData;
        }
        return null;
    }

    public void CachedPVPMatch_Clear()
    {
        if (PlayerPrefs.HasKey(lastPVPMatchedJSON)) {   
            PlayerPrefs.DeleteKey(lastPVPMatchedJSON);
        }
    }

    public void CachedTournyEndTime(float ts){
        PlayerPrefs.SetFloat(tournyEndTimeKey, ts);
    }

    public float CacheTournyEndTime_Get(){
        if (PlayerPrefs.HasKey(tournyEndTimeKey)) {   
            return PlayerPrefs.GetFloat(tournyEndTimeKey);
        }
        // Returns 0 when nothing was stored.
        return 0;
    }

    public void CachedTournyEndTime_Clear(){
        if (PlayerPrefs.HasKey(tournyEndTimeKey)) {   
            PlayerPrefs.DeleteKey(tournyEndTimeKey);
        }
    }
}
