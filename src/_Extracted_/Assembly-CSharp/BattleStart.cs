/*
 * Fills the static BattleInitData for a battle and loads the PreBattleClear scene. StartBattle
 * handles database battles: it checks that the battle exists and that the stamina cost can be
 * paid. It then copies heroes and enemy waves, sorted by key, and gets a battleOverKey through
 * BattleStartAuthentication. StartMultBattle fills the same fields from given lists without
 * contacting the server. Authentication can reuse a key stored in PlayerPrefs during the tutorial
 * when the same battle and unit set come back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BattleStart
{
	public static void StartBattle(int bID, List<Character> heroes)
	{
		if (!DB.BattleDB.GetAllBattles().ContainsKey(bID))
		{
			Debug.LogError("Battle : " + bID + " not found");
			return;
		}
		DB.BattleDB.BattleDBItem battleDBItem = DB.BattleDB.GetAllBattles()[bID];
		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, battleDBItem.staminaCost, true))
		{
			return;
		}
		// Reset runs before any field below is assigned, so it cannot undo them.
		BattleInitData.Reset();
		Dictionary<int, List<Character>> battleEnemies = DB.BattleDB.GetBattleEnemies(bID);
		BattleInitData.SetBattleID(bID);
		BattleInitData.mapID = battleDBItem.mapID;
		BattleInitData.heroes = heroes.ToArray();
		BattleInitData.enemies = new List<Character[]>();
		BattleInitData.battleHasBeenBeatenBefore = DB.BattleDB.BattleIsBeaten(bID);
		// Waves are added in ascending key order. With keys {3, 1, 2}, enemies holds groups 1, 2,
		// 3 whatever order the dictionary yields.
		List<int> list = battleEnemies.Keys.ToList<int>();
		list.Sort();
		// No completion callback is passed, so the scene load below does not wait on it.
		// battleOverKey is set whenever the server callback runs.
		BattleStart.BattleStartAuthentication(battleDBItem.ID, (from c in heroes
		select c.unitID).ToList<int>(), null);
		foreach (int key in list)
		{
			BattleInitData.enemies.Add(battleEnemies[key].ToArray());
		}
		SceneManager.LoadScene("PreBattleClear");
	}

	public static void BattleStartAuthentication(int battleID, List<int> unitIDs, Action onComplete = null)
	{
		if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved"))
		{
			BattleStart.SavedBattleStart savedBattleStart = JsonConvert.DeserializeObject<BattleStart.SavedBattleStart>(PlayerPrefs.GetString("BattleStartAuthenticationSaved"));
			// The stored start is reused only for the same battle ID and the same set of unit IDs.
			// SetEquals ignores order and duplicates, so [2, 1] matches [1, 2].
			if (savedBattleStart.battleID == battleID && new HashSet<int>(savedBattleStart.unitIDs).SetEquals(unitIDs))
			{
				BattleInitData.battleOverKey = savedBattleStart.battleOverKey;
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
		}
		ServerManager.Instance.SendMSG_battleStart(battleID, unitIDs, delegate(ServerObj_Response resp)
		{
			// A start succeeds only with a response, success set, no error and a non-null key.
			// Anything else goes to the error popup.
			if (resp != null && resp.success && resp.error == null && resp.battleOverKey != null)
			{
				BattleInitData.battleOverKey = resp.battleOverKey;
				if (IntroTutorialManager.isTutorial)
				{
					// Only tutorial starts are persisted, which is what lets the cached branch
					// above skip the server when a tutorial battle repeats.
					BattleStart.SavedBattleStart value = new BattleStart.SavedBattleStart(battleID, unitIDs, resp.battleOverKey);
					PlayerPrefs.SetString("BattleStartAuthenticationSaved", JsonConvert.SerializeObject(value));
				}
			}
			else
			{
				if (resp != null && resp.error != null)
				{
					Debug.LogError("Error starting battle: " + resp.error);
				}
				PopupManager.Instance().NewOkayPopup("Error Starting Battle", "Please retry this battle later.", delegate()
				{
					// When the popup is dismissed, flees through the battle options menu if one
					// exists. Otherwise it marks the battle canceled in BattleInitData.
					menu_BattleOptions menu_BattleOptions = global::UnityEngine.Object.FindObjectOfType<menu_BattleOptions>();
					if (menu_BattleOptions != null)
					{
						menu_BattleOptions.FleeNoQuestionsAsked();
					}
					else
					{
						BattleInitData.battleCanceled = true;
					}
				});
			}
			// onComplete runs after both success and failure, once the popup has been requested.
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	private IEnumerator WaitAndFlee()
	{
		while (SceneManager.GetActiveScene().name != "Battle" || BattleManager.Instance() == null)
		{
			yield return null;
		}
		while (global::UnityEngine.Object.FindObjectOfType<menu_BattleOptions>() == null)
		{
			yield return null;
		}
		menu_BattleOptions battleOptions = global::UnityEngine.Object.FindObjectOfType<menu_BattleOptions>();
		battleOptions.Flee();
		yield break;
	}

	public static void StartMultBattle(List<Character> heroes, List<Character> enemies, int pvpID = 0, pvpOppData opponent = null, bool pvpFaked = false)
	{
		BattleInitData.Reset();
		BattleInitData.SetBattleID(-10);
		BattleInitData.mapID = 112;
		BattleInitData.heroes = heroes.ToArray();
		BattleInitData.enemies = new List<Character[]>();
		BattleInitData.enemies.Add(enemies.ToArray());
		BattleInitData.pvpOpponentData = opponent;
		BattleInitData.pvpID = pvpID;
		BattleInitData.pvpFaked = pvpFaked;
		SceneManager.LoadScene("PreBattleClear");
	}

	/// <summary>
	/// JSON shape stored under the PlayerPrefs key. The parameterless constructor lets JsonConvert
	/// build it when reading back.
	/// </summary>
	private class SavedBattleStart
	{
		public SavedBattleStart()
		{
		}

		public SavedBattleStart(int battleID, List<int> unitIDs, string battleOverKey)
		{
			this.battleID = battleID;
			this.unitIDs = unitIDs;
			this.battleOverKey = battleOverKey;
		}

		public int battleID;

		public List<int> unitIDs;

		public string battleOverKey;
	}
}
