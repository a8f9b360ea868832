/*
 * Shows a list of PvP opponents, then a hero picker for the chosen one, and starts the match once
 * the server grants it. DisplayMatchFound rebuilds the opponent list. ShowHeroSelect builds the
 * enemy team through GetOpponentTeam and gives StartBattle to the picker as its confirm action.
 * StartBattle saves the picked units as the player's defenders and asks the server to start; on a
 * nonzero pvp ID it launches the battle with the cached enemies and opponent. Disabling this menu
 * reactivates the PvP menu passed to DisplayMatchFound, so that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DB;
using Core.UI;

public class menu_PvpMatchFound : GameMenu
{
    public GameObject selectOpponentParent;
    public GameObject bg;

    public GameObject opponentParentObject;
    public subMenu_HeroPicker heroPicker;

    /// <summary>
    /// Set by the first StartBattle call and never cleared within this class, so later calls on the
    /// same instance return at once.
    /// </summary>
    private bool matchStarted = false;
	/// <summary>
	/// Passed through unchanged to BattleStart.StartMultBattle when the battle launches.
	/// </summary>
	private bool isFaked = false;

    private menu_Pvp menuPvp;
    private List<Character> enemies;
    private ServerObjects.pvpOppData opponent;

	public bool IsMatchStarted()
    {
        return matchStarted;
    }

	public void DisplayMatchFound(ServerObjects.pvpOppData[] oppData, menu_Pvp menuPvp, bool isFaked = false)
	{
		this.isFaked = isFaked;
		selectOpponentParent.SetActive(true);
		bg.SetActive(true);
		this.menuPvp = menuPvp;

		// Clear out old data
		for (int i = 0; i < opponentParentObject.transform.childCount; i++)
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed and the index
			// walk reaches every old child.
			Destroy(opponentParentObject.transform.GetChild(i).gameObject);
		}

		for(int i = 0; i < oppData.Length; i++)
		{
			// Each item is built from one opponent entry, this menu and the entry's position in
			// the array.
			var item = listItem_PvpOpponent.Instantiate(oppData[i], this, i);
			var itemRect = item.GetComponent<RectTransform>();
			// With worldPositionStays false the item keeps its local layout values under the new
			// parent instead of its world position.
			itemRect.SetParent(opponentParentObject.transform, false);
		}
	}

    void OnDisable()
    {
        base.OnDisable();
        // Relies on the menuPvp stored by DisplayMatchFound; the base handling runs first.
        menuPvp.gameObject.SetActive(true);
    }

    public void ShowHeroSelect(ServerObjects.pvpOppData opponent)
    {
        // A null opponent leaves the list showing and changes nothing.
        if (opponent == null)
        {
            return;
        }
        this.opponent = opponent;
        selectOpponentParent.SetActive(false);
        bg.SetActive(false);
        heroPicker.gameObject.SetActive(true);
        // Kept in the field because StartBattle reads it again after the server reply.
        enemies = GetOpponentTeam(opponent);
        // The second callback, for going back, restores the opponent list and background hidden
        // above.
        heroPicker.SetUpPvp(enemies, StartBattle, () =>
        {
            bg.SetActive(true);
            selectOpponentParent.SetActive(true);
        }); 
    }

    /// <summary>
    /// Builds up to MAX_UNITS enemies: listed defenders first in pvpDefenders order, then other
    /// units in the order units.Keys enumerates. Defender IDs missing from units, or any unit with
    /// an unknown class, are skipped. Only defenders get rank, the PvP power multiplier and
    /// unitKeys. Example with a cap of 3: defenders [5, 9] and units enumerated as 2, 5, 7, 9 give
    /// 5, 9, then 2.
    /// </summary>
    public static List<Character> GetOpponentTeam(ServerObjects.pvpOppData opponent)
    {
        List<Character> enemies = new List<Character>();
        List<int> activeUnitIDs = new List<int>();
        if (opponent.pvpDefenders != null && opponent.pvpDefenders.Length > 0)
        {
            foreach (int defNum in opponent.pvpDefenders)
            {
                if (opponent.units.ContainsKey(defNum))
                {
                    ServerObjects.pvpUnitObj obj = opponent.units[defNum];

                    GSCharacter gsChar = GSCharacter.ByClassID(obj.classID);

                    if (gsChar == null)
                    {
                        continue;
                    }

                    int totalExp = obj.exp;
                    Character c = Character.FromCharacter(gsChar, totalExp, obj.unitID, null, -1, BattleInitChar.BossType.NotBoss);
                    c.rank = obj.rank;
                    c.multiplier = GSProperties.ByIdAsFloat("pvp opponent power multiplier");
                    if (obj.unitKeys != null)
                        c.unitKeys = obj.unitKeys;
                    enemies.Add(c);
                    activeUnitIDs.Add(defNum);
                    if (enemies.Count >= subMenu_HeroPicker.MAX_UNITS)
                    {
                        break;
                    }
                }
            }
        }
        // Fill remaining slots with non defenders
        foreach (int unitID in opponent.units.Keys)
        {
            // A defender skipped for an unknown class was never recorded, so it reaches the class
            // lookup again here and is skipped again.
            if (activeUnitIDs.Contains(unitID))
                continue; // this character was already added so skip it
            // The cap is checked before adding, so the loop stops as soon as the team is full.
            if (enemies.Count >= subMenu_HeroPicker.MAX_UNITS)
            {
                break;
            }
            ServerObjects.pvpUnitObj obj = opponent.units[unitID];

            GSCharacter gsChar = GSCharacter.ByClassID(obj.classID);

            if (gsChar == null)
            {
                continue;
            }

            int totalExp = obj.exp;
            Character c = Character.FromCharacter(gsChar, totalExp, obj.unitID, null, -1, BattleInitChar.BossType.NotBoss);
            enemies.Add(c);
        }
        return enemies;
    }

    public void StartBattle()
    {
		if (matchStarted)
        {
            return;
        }
        matchStarted = true;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Empty picker slots hold INVALID_ID and are dropped, so IDs and powers line up one to
        // one.
        int[] slectedUnitIDs = heroPicker.GetSelectedUnits().Where(x => x != subMenu_HeroPicker.INVALID_ID).ToArray();
        if (slectedUnitIDs != null)
        {
            int[] powers = new int[slectedUnitIDs.Length];
            for(int i = 0; i < slectedUnitIDs.Length; i++)
            {
                // Power is the unit's displayPower truncated to int; every selected ID must be a
                // key in the current user's units.
                powers[i] = (int)BlitzHelper.currentUser.units[slectedUnitIDs[i]].displayPower;
            }
            // The chosen attack team is also saved as the player's PvP defenders, before the match
            // request goes out.
            ServerManager.Instance.SendMSG_pvpSetPVPDefender(slectedUnitIDs, powers);
        }
        
        ServerManager.Instance.SendMSG_pvpStartMatch(opponent.userID, (ServerObjects.ServerObj_Response respObj) =>
        {
            // A pvpID of zero means no match was granted; nothing else happens and matchStarted
            // stays set.
            if (respObj.pvpID != 0)
            {
                if (enemies == null || enemies.Count <= 0) 
                {
                    Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
                    return;
                }

                // The trophy count is stored now; the brawl rank is stored later, when GetBrawl's
                // callback runs and finds the user.
                PlayerPrefs.SetInt("lastTrophyCount", BlitzHelper.currentUser.pvpTrophies);
                Singleton<BrawlManager>.Instance.GetBrawl(delegate (Brawl brawl) {
                    if (brawl != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
                        PlayerPrefs.SetInt("lastTournyRank", brawl.UserByID(BlitzHelper.currentUser.ID).rank);
                }, false);
                int[] selected = heroPicker.GetSelectedUnits();
                // INVALID_ID entries match no unit, and the team follows the order of
                // currentUser.units rather than picker slot order.
                List<Character> player_team = BlitzHelper.currentUser.units.Values.Where(x=>selected.Contains(x.unitID)).ToList();

                BattleStart.StartMultBattle(player_team, enemies, respObj.pvpID, opponent, isFaked);
            }
        });
    }
}
