/*
 * Applies a server reply to client state. ProcessWWWResponse first hands the raw text to its
 * callback. When a parsed response exists, ProcessParsedResponse pushes each section of a
 * successful reply into the currency, item, unit, key, pet, stamina, level and static event data
 * managers, and into the current user record. A logged-out or invalid-session reply shows a
 * reconnect popup instead. The processed callback, when given, is called last on every path with
 * the parsed response or null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ServerResponseHandler
{
	public void ProcessWWWResponse(string source, string text, ServerObjects.ServerObj_Response respObj, Action<string> callback, Action<ServerObjects.ServerObj_Response> processedCallback = null)
	{
		if (callback != null)
		{
			callback(text);
		}

		if (respObj != null)
		{
			ProcessParsedResponse(respObj, source, processedCallback);
		}
		else if (processedCallback != null)
		{
			processedCallback(null);
		}
	}

	private void ProcessParsedResponse(ServerObjects.ServerObj_Response respObj, string source, Action<ServerObjects.ServerObj_Response> processedCallback = null)
	{
		// Only a successful reply changes client state. A failed reply that is not a logout
		// changes nothing here but still reaches processedCallback.
		if (respObj.success)
		{
            GetCurrencyChange(respObj, source);
            GetPvpData(respObj, source);
            GetItemUpdates(respObj, source);
            GetUnitsAdded(respObj, source);
            GetUnitsRemoved(respObj, source);
            GetKeysAdded(respObj, source);
            GetPetsData(respObj, source);
            GetEventsData(respObj, source);
			// A negative stamina value or timestamp means the reply carries no stamina update.
			// Updates are also skipped while DBTimeHelper is not initialized; the quick loot
			// stamina below follows the same rule.
			if (respObj.stamina >= 0 && respObj.staminaTimestamp >= 0 && DBTimeHelper.initialized)
			{
                Singleton<StaminaManager>.Instance.UpdateStamina(respObj.stamina, respObj.staminaTimestamp, source);
			}

            if (respObj.quickLootStamina >= 0 && respObj.quickLootStaminaTimestamp >= 0 && DBTimeHelper.initialized)
			{
                Singleton<QuickLootStaminaManager>.Instance.UpdateQuickLootStamina(respObj.quickLootStamina, respObj.quickLootStaminaTimestamp, source);
			}

			if (respObj.unitData != null)
			{
				UnitManager.UnitsAltered(respObj.unitData, source);
			}

			if (respObj.userExpAdded != null)
			{
				// Only the first entry of userExpAdded is applied.
				LevelManager.AddExp(respObj.userExpAdded[0]);
			}

			if (respObj.unitExp != null)
			{
				// Each unit's exp is recorded before UnitsExpAdded so the gain can be computed
				// afterwards, treating the reply value as the new total. For example, an old exp
				// of 100 and a reported 150 record a gain of 50. Units the user does not own are
				// left out of both dictionaries.
				Dictionary<int, int> oldExpValues = new Dictionary<int, int>();
				for(int i=0; i < respObj.unitExp.Length; i++)
				{
					if(BlitzHelper.currentUser.units.ContainsKey(respObj.unitExp[i].unitID))
					{
						oldExpValues.Add(respObj.unitExp[i].unitID, BlitzHelper.currentUser.units[respObj.unitExp[i].unitID].exp);
					}
				}

				UnitManager.UnitsExpAdded(respObj.unitExp, source);

				Dictionary<int, int> unitExpGained = new Dictionary<int, int>();
				for(int i=0; i < respObj.unitExp.Length; i++)
				{
					if(BlitzHelper.currentUser.units.ContainsKey(respObj.unitExp[i].unitID))
					{
						unitExpGained.Add(respObj.unitExp[i].unitID, respObj.unitExp[i].exp - oldExpValues[respObj.unitExp[i].unitID]);
					}
				}

				// These values replace any earlier BattleOverData results, along with the battle
				// ID from this reply.
				BattleOverData.unitExpGained = unitExpGained;
                BattleOverData.battleID = respObj.battleID;
			}

			if (respObj.dailyHeroPieces != null)
			{
				if (BlitzHelper.currentUser != null)
				{
					BlitzHelper.currentUser.dailyHeroPieces = respObj.dailyHeroPieces;
				}
			}
			
			if (respObj.dailyHeroPiecesNew != null)
			{
				if (BlitzHelper.currentUser != null)
				{
					BlitzHelper.currentUser.dailyHeroPiecesNew = respObj.dailyHeroPiecesNew;
				}
			}
			// Zero means no chest reset timestamp was sent.
			if (respObj.pvpChestResetTS != 0)
			{
				if (BlitzHelper.currentUser != null)
				{
					BlitzHelper.currentUser.pvpChestResetTS = respObj.pvpChestResetTS;
				}
			}
            // Unit keys are applied last, after GetUnitsAdded has registered any units added in
            // this same reply.
            GetUnitKeysAdded(respObj, source);
		}
		else if (respObj.loggedOut || respObj.error == "invalid session")
		{
			// show some warning
			Debug.LogWarning ("user was logged out.");
            // The big loading overlay is shown first; pressing okay in the popup restarts the game
            // through StartSceneManager.
            Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1);
			PopupManager.Instance().NewOkayPopup("Disconnected", "You have been disconnected by the game server.  Press okay to reconnect.",
			                          delegate
			                          {
				                          StartSceneManager.RestartGame();
			                          });
		}

		if(processedCallback != null)
		{
			processedCallback(respObj);
		}
	}

    /// <summary>
    /// Both currency fields are applied when present, cur before currency.
    /// </summary>
    private void GetCurrencyChange(ServerObjects.ServerObj_Response respObj, string source)
    {
        if (respObj.cur != null)
        {
            CurrencyManager.updateCurrency(respObj.cur, source);
        }

        if (respObj.currency != null)
        {
            CurrencyManager.updateCurrency(respObj.currency, source);
        }
    }

    private void GetItemUpdates(ServerObjects.ServerObj_Response respObj, string source)
    {
        // Additions and removals are merged into one net change per item ID before a single
        // ItemManager call. For example, 3 of item 7 added and 1 removed yields +2. Removals of
        // items the user does not hold are skipped, so they add no negative entry for an unknown
        // item.
        if (respObj.itemsAdded != null || respObj.removedItems != null)
        {
            Dictionary<int, int> itemUpdates = new Dictionary<int, int>();

            if (respObj.itemsAdded != null)
            {
                foreach (ServerObjects.itemsAddedObj itemRec in respObj.itemsAdded)
                {
                    if (!itemUpdates.ContainsKey(itemRec.itemID))
                    {
                        itemUpdates[itemRec.itemID] = 0;
                    }

                    itemUpdates[itemRec.itemID] += itemRec.quantity;
                }
            }

            if (respObj.removedItems != null)
            {
                foreach (ServerObjects.itemsRemovedObj itemRec in respObj.removedItems)
                {
                    if (!BlitzHelper.currentUser.items.ContainsKey(itemRec.itemID))
                    {
                        continue;
                    }

                    if (!itemUpdates.ContainsKey(itemRec.itemID))
                    {
                        itemUpdates[itemRec.itemID] = 0;
                    }

                    itemUpdates[itemRec.itemID] -= itemRec.quantity;
                }
            }

            ItemManager.UpdateItems(itemUpdates, source);
        }
    }

    /// <summary>
    /// Each added unit's exp is converted to a level for its class rarity and back to that level's
    /// total, so the new character starts at its level's exp. The units are then registered in one
    /// batch, and no call is made when nothing was built.
    /// </summary>
    private void GetUnitsAdded(ServerObjects.ServerObj_Response respObj, string source)
    {
        if (respObj.unitsAdded != null)
        {
            List<Character> newUnits = new List<Character>();
            foreach (KeyValuePair<int, ServerObjects.unitDataObj> pair in respObj.unitsAdded)
            {
                GSCharacter staticChar = GSCharacter.ByClassID(pair.Value.classID);
                int exp = GSLevelExperience.total(GSLevelExperience.levelFromExperience(staticChar.rarity, pair.Value.exp), staticChar.rarity);

                Character newChar = Character.FromCharacter(GSCharacter.ByClassID(pair.Value.classID), exp, pair.Value.unitID, pair.Value.unitKeys, -1F, BattleInitChar.BossType.NotBoss);
                newChar.rank = pair.Value.rank;
                newUnits.Add(newChar);
            }

            if (newUnits.Count > 0)
            {
                UnitManager.addUnits(newUnits.ToArray(), source);
            }
        }
    }

    /// <summary>
    /// A trophy count of zero is read as no PvP data, so daily wins are not updated from such a
    /// reply either.
    /// </summary>
    private void GetPvpData(ServerObjects.ServerObj_Response respObj, string source)
    {
        if (respObj.numTrophies != 0)
        {
            BlitzHelper.currentUser.pvpDailyWins = respObj.pvpDayWins;
            BlitzHelper.currentUser.pvpTrophies = respObj.numTrophies;
        }
    }

    private void GetUnitsRemoved(ServerObjects.ServerObj_Response respObj, string source)
    {
        if (respObj.unitsRemoved != null)
        {
            for (int i = 0; i < respObj.unitsRemoved.Length; ++i)
            {
                UnitManager.removeUnit(respObj.unitsRemoved[i], source);
            }
        }
    }

    /// <summary>
    /// Pet changes run in the order add, remove, upgrade, unequip, equip. Each unequipped entry is
    /// handled by its own call; every other section goes through a single call.
    /// </summary>
    private void GetPetsData(ServerObjects.ServerObj_Response respObj, string source)
    {
        //Added Pets
        if (respObj.petAdded != null && respObj.petAdded.Length > 0)
        {
            PetManager.addPets(respObj.petAdded, source);
        }

        if(respObj.petRemoved != null)
        {
            PetManager.RemovePet(respObj.petRemoved, source);
        }

        if(respObj.petUpgraded != null)
        {
            PetManager.UpgradePet(respObj.petUpgraded, source);
        }

        if (respObj.petsUnequipped != null)
        {
            foreach (ServerObjects.PetUnequippedObj obj in respObj.petsUnequipped)
            {
                PetManager.UnequipPet(obj, source);
            }
        }

        if (respObj.petEquipped != null)
        {
            PetManager.EquipPet(respObj.petEquipped, source);
        }
    }

    private void GetKeysAdded(ServerObjects.ServerObj_Response respObj, string source)
    {
        if (respObj.keysAdded != null && respObj.keysAdded.Length > 0)
        {
            KeyManager.addKeys(respObj.keysAdded, source);
        }
    }

	private void GetUnitKeysAdded(ServerObjects.ServerObj_Response respObj, string source)
	{
		if (respObj.unitKeysAdded != null) 
		{
			for(int i=0;i<respObj.unitKeysAdded.Length;++i)
			{
				UnitManager.addUnitKey(respObj.unitKeysAdded[i].unitID, respObj.unitKeysAdded[i].keyID, respObj.unitKeysAdded[i].quantity, source);
			}
		}		
	}

    /// <summary>
    /// Each non-null section refills the matching static data table through Fill, and missing
    /// sections leave their table untouched. The respObj null check lets this run on its own, even
    /// though ProcessParsedResponse always passes a response.
    /// </summary>
    private void GetEventsData(ServerObjects.ServerObj_Response respObj, string source)
    {
        if (respObj == null || respObj.eventData == null)
        {
            return;
        }

        // events
        if (respObj.eventData.schedule != null)
        {
            GSStaticData<GSSchedule>.Fill(respObj.eventData.schedule);
        }

        // news
        if (respObj.eventData.news != null)
        {
            GSStaticData<GSNews>.Fill(respObj.eventData.news);
        }
        
        // challenge events
        if (respObj.eventData.challengeEvents != null)
        {
            GSStaticData<GSChallengeEvent>.Fill(respObj.eventData.challengeEvents);
        }
    
        // challenge event battles
        if (respObj.eventData.challengeEventBattles != null)
        {
            GSStaticData<GSChallengeEventBattle>.Fill(respObj.eventData.challengeEventBattles);
        }

        // exp events
        if (respObj.eventData.expEvents != null)
        {
            GSStaticData<GSExpEvent>.Fill(respObj.eventData.expEvents);
        }

        // challenge event battle rewards
        if (respObj.eventData.challengeEventBattlesRewardsCollected != null)
        {
            if (BlitzHelper.currentUser != null)
            {
                BlitzHelper.currentUser.challengeEventBattlesRewardsCollected = respObj.eventData.challengeEventBattlesRewardsCollected;
            }
        }
    }
}
