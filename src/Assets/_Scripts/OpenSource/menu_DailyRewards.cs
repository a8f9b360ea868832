/*
 * Shows the daily login reward track and asks the server for the daily reward when no claim record
 * is stored or the stored record's timer has run out. Setup starts SetupSequence, which blocks
 * CloseMenu through isCloseable, sends getDailyReward and parses the JSON reply. Parsing sets
 * endTime and lastClaimedDay and rebuilds the list with FillRewardSection. The record is saved
 * under ResetTimerManager.dailyRewardPrefKey, the key that SeenToday and later setups check.
 * Update writes the reset countdown into the shared hero window and force-closes the menu during
 * the intro tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class menu_DailyRewards : GameMenu
{
	[SerializeField] private ScrollBox rewardList;
	/// <summary>
	/// Timestamp when the current claim period ends, set while parsing; Update shows a countdown
	/// whenever it is zero or more, including the starting 0.
	/// </summary>
	private double endTime = 0;
	/// <summary>
	/// 1-based number of the day last claimed; days up to it render as redeemed.
	/// </summary>
	private int lastClaimedDay = 0;
	/// <summary>
	/// False while SetupSequence runs, so CloseMenu ignores requests until the reply is handled.
	/// </summary>
	private bool isCloseable = true;

	/// <summary>
	/// True only if a record is stored and the seconds until the next reward are zero or more; a
	/// negative value means a new reward is due.
	/// </summary>
	public static bool SeenToday()
	{
		if (BlitzPlayerPrefs.HasKey(ResetTimerManager.dailyRewardPrefKey))
		{
			int secondsTillClaim = ResetTimerManager.GetSecsTillNextDailyReward();
			return secondsTillClaim >= 0;
		}
		
		Debug.Log("[DAILY REWARD TEST] time till next claim day: NOT SEEN TODAY! ");
		return false;
	}

	public void Setup()
	{
		StartCoroutine(SetupSequence());
	}

	private IEnumerator SetupSequence()
	{
		isCloseable = false;
		bool requestUpdate = false;
		if (BlitzPlayerPrefs.HasKey(ResetTimerManager.dailyRewardPrefKey))
		{
			int nextDayTs = ResetTimerManager.GetSecsTillNextDailyReward();
			if (nextDayTs < 0)
			{
				requestUpdate = true;
			}
		}
		else
		{
			requestUpdate = true;
		}

		if (requestUpdate)
		{
			bool waitingForResponse = true;
			bool rewardsGiven = false;
			GSCharacter characterReward = null;
			// A null response or a null JSON string restores closing and closes the menu.
			ServerManager.Instance.SendMSG_getDailyReward(resp =>
			{
				if (resp == null)
				{
					waitingForResponse = false;
					isCloseable = true;
					CloseMenu();
					return;
				}
				
				// Unity's overloaded equality reports a destroyed component as null.
				if (this == null)
				{
					CloseMenu();
					return;
				}
				
				if (this.gameObject == null)
				{
					return;
				}
				
				if (!this.isActiveAndEnabled)
				{
					return;
				}
				
				if (resp.dailyRewardJson == null)
				{
					waitingForResponse = false;
					isCloseable = true;
					CloseMenu();
					return;
				}

				waitingForResponse = false;

				// An empty string skips parsing but still shows any rewards in the response.
				if (!string.IsNullOrEmpty(resp.dailyRewardJson))
				{
					// Parsing also sets endTime and lastClaimedDay and refills the reward list.
					var dailyRewardJO = DeserializeyRewardJson(resp.dailyRewardJson);
					
					// Follows summon key to summon group to character; the coroutine shows that
					// character once the wait ends.
					GSSummonKey summonKey = GSStaticData<GSSummonKey>.ByID(dailyRewardJO.GSSummonKeyID);
					GSSummonGroup summonGroup = GSSummonGroup.BySummonGroupID(summonKey.summonGroupID);
					characterReward = GSStaticData<GSCharacter>.ByID(summonGroup.characterID);
					
					BlitzPlayerPrefs.SetString(ResetTimerManager.dailyRewardPrefKey, resp.dailyRewardJson);
				}

				{
					if (resp.itemsAdded != null ||
					    resp.curAdded != null ||
					    resp.unitsAdded != null)
					{
						rewardsGiven = true;
					}

					if (resp.curAdded != null)
					{
						rewardsGiven = true;
					}

					menu_ShowRewards.ShowRewards(resp);
				}
			});
			
			while (waitingForResponse) {
				yield return null;
			}
			
			if (characterReward != null)
			{
				VillageManager.Instance.m_DailyRewardsHeroWindow.LoadHero(characterReward);
			}
			
			if (rewardsGiven)
			{
				// Animates the day just claimed; with lastClaimedDay 3 this is list index 2.
				// Closing stays blocked until the animation finishes.
				yield return rewardList.GetItem(lastClaimedDay - 1).GetComponent<listItem_DailyRewards>()
					.DoAnim(listItem_DailyRewards.AnimType.doneIn);

			}
		}
		
		isCloseable = true;
	}

	/// <summary>
	/// Ignored while isCloseable is false; the top bar and hero window are restored only when both
	/// exist.
	/// </summary>
	public override void CloseMenu()
	{
		if (!isCloseable)
		{
			return;
		}
		if (VillageManager.Instance != null
		    && VillageManager.Instance.m_DailyRewardsHeroWindow != null)
		{
			VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false);
			VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
		}
		
		base.CloseMenu();
	}

	private void OnEnable()
	{
		VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false);
		VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(true);
	}

	void Update()
	{
		if (endTime >= 0)
		{
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetTimeText.text = "RESETS IN: <color=#e66767>" + TimeStringConverter.SecToString((int)DBTimeHelper.SecondsUntilTimestamp((int)endTime), TimeStringConverter.timeFormat.dayHourMinSec_Letters) + "</color>";
		}

		if (IntroTutorialManager.isTutorial)
		{
			// Stops the setup sequence so the forced close is not blocked by isCloseable.
			StopAllCoroutines();
			isCloseable = true;
			CloseMenu();
		}
	}
	
	/// <summary>
	/// Rebuilds the list from the reward table, with entry i standing for day i+1. With
	/// lastClaimedDay 3, indices 0 to 2 are marked redeemed and index 2 also gets SetDisplayValues.
	/// The amount is the reward item's count in its flattened item list, or 1 if it does not appear
	/// there.
	/// </summary>
	private void FillRewardSection(int dailyRewardID)
	{
		rewardList.Clear();
		List<DB.ItemDB.DailyItemReward> dailyRewards = DB.ItemDB.GetDailyRewards(dailyRewardID);
		if (dailyRewards == null)
		{
			Debug.LogError("NO DAILY REWARDS FOUND FOR DailyRewardID: " + dailyRewardID);
			return;
		}
	    for (int i = 0; i < dailyRewards.Count; ++i)
	    {
		    bool hacky = lastClaimedDay == (i + 1);
			bool prevRedeemed = i < lastClaimedDay;
			
		    Item itemReward = DB.ItemDB.GetItem(dailyRewards[i].itemID);
		    
		    List<Item> items = DB.CraftingDB.FlattenItem(dailyRewards[i].itemID);
		    Dictionary<int, int> itemCounts = DB.ItemDB.ItemCounts(items);
		    
		    int amount = itemCounts.ContainsKey(itemReward.ID) ? itemCounts[itemReward.ID] : 1;
		    var item = listItem_DailyRewards.Instantiate(itemReward, amount, dailyRewards[i].day, hacky, prevRedeemed, dailyRewards[i].isBonus == 1);
			rewardList.AddItem(item.gameObject.GetComponent<RectTransform>());
			
			if (hacky)
			{
				rewardList.GetItem(i).GetComponent<listItem_DailyRewards>().SetDisplayValues(true, false);
				hacky = false;
			}
	    }

		int rewardsRemaining = rewardList.GetCount() - lastClaimedDay;
		// Progress fraction, for example 3 of 7 days gives about 0.43, clamped to 0–1.
		float fillAmount = Mathf.Clamp((float)lastClaimedDay / (float)rewardList.GetCount(), 0.0f, 1.0f);
		VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressText.text = lastClaimedDay + " / " + rewardList.GetCount();
		VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressBar.fillAmount = fillAmount;
	}

	private ResetTimerManager.DailyRewardJsonObject DeserializeyRewardJson(string s)
	{
		var dailyReward = JsonConvert.DeserializeObject<ResetTimerManager.DailyRewardJsonObject>(s);

		// For example, startTs 1000 with dayClaimed 2 and a reset period of 86400 seconds gives
		// 173800.
		endTime = dailyReward.startTs + dailyReward.dayClaimed * DB.ResetTimeDB.GetResetTime(2).sec;
		lastClaimedDay = dailyReward.dayClaimed;
		
		FillRewardSection(dailyReward.dailyRewardID);

		return dailyReward;
	}
}
