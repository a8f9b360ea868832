/*
 * Shows the current user's active daily quests in a scroll list, counts down to the next daily
 * reset, and lets the player claim rewards or jump to the menu where a quest's goal type is worked
 * on. OnEnable subscribes to QuestManager.onQuestsUpdated and calls Setup, which rebuilds the list
 * and then computes nextUpdate, the DB timestamp of the next quest expiry or daily reset. Update
 * ticks the countdown and, once DB time passes nextUpdate, asks QuestManager for a refresh; the
 * QuestsUpdated handler then rebuilds or patches the list and schedules the next check.
 * CollectRewards uses isCollecting so that only one claim runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class menu_DailyQuests : GameMenu
{
	[SerializeField] private ScrollBox scrollBox;
	[SerializeField] private Text newDailyQuestsTimer;
	[SerializeField] private Button closeButton;

	[SerializeField] private GameObject emptyListState;

	[SerializeField] private Button blackBGCloseButton;

	/// <summary>
	/// Set true at the end of each Setup that is not skipped; nothing in this class sets it back to
	/// false.
	/// </summary>
	public static bool questsViewed = false;

	/// <summary>
	/// Starts at the seconds left until the next day and drops by Time.deltaTime every frame; it
	/// stays infinite until Setup initialises it.
	/// </summary>
	private float secondsUntilNewQuests = float.PositiveInfinity;
	/// <summary>
	/// DB timestamp at which Update next requests a quest refresh; infinity means no refresh is
	/// pending.
	/// </summary>
	private float nextUpdate = float.PositiveInfinity;

	private float lastUpdate = 0;

	/// <summary>
	/// While true, QuestsUpdated rebuilds the whole list with Setup instead of patching it with
	/// UpdateExistingList.
	/// </summary>
	private bool isFirstLoad = true;

	/// <summary>
	/// Blocks further CollectRewards calls while a claim is in flight; Setup clears it, and so does
	/// the end of CollectRewardSequence.
	/// </summary>
	private bool isCollecting = false;

	/// <summary>
	/// SetupForTutorial sets this false only when it finds and lists quest ID 1;
	/// CollectRewardSequence sets it true after a claim.
	/// </summary>
	public bool tutorialQuestCollected = false;

	void Awake()
	{
		closeButton.onClick.AddListener(() => { CloseMenu(); });
	}

	private void OnEnable()
	{
		// Adjusts the village top bar for this menu; OnDisable calls it again with the first
		// argument true.
		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false);

		// Subscribing here and unsubscribing in OnDisable means only an enabled menu handles quest
		// updates.
		QuestManager.onQuestsUpdated += QuestsUpdated;
    
		// Clearing the pending time lets AddItemForActiveQuest, run from Setup, search for the
		// earliest expiry starting from infinity.
		nextUpdate = float.PositiveInfinity;

		Setup();
	}

	private void OnDisable()
	{
		VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false);
		QuestManager.onQuestsUpdated -= QuestsUpdated;
	}

	public override void OnMenuClose()
	{
	    if (NotificationManager.Get() != null)
	    {
	        NotificationManager.Get().ClearNotifications(
	            NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.DailyGoal);
	    }
	}

	private void Update()
	{
		// During the intro tutorial neither the countdown nor automatic refreshes run.
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}

		UpdateNewQuestsTimer(Time.deltaTime);

		if (DBTimeHelper.GetCurrentDBTimestamp() > nextUpdate)
		{
            // Reset before refreshing so the check does not fire again every frame; QuestsUpdated
            // schedules the next time.
            nextUpdate = float.PositiveInfinity;
			this.Refresh();
		}
	}

	/// <summary>
	/// Outside the intro tutorial, or when tutIgnore is true, rebuilds the menu from the user's
	/// active quests and restarts the countdown; otherwise it returns at once.
	/// </summary>
	public void Setup(bool tutIgnore = false)
	{
		if (IntroTutorialManager.isTutorial && !tutIgnore)
		{
			return;
		}

		// If the object was inactive, Unity runs OnEnable here, and OnEnable also calls Setup.
		gameObject.SetActive(true);

		isCollecting = false;
		
		InitializeNewQuestsTimer();

		scrollBox.Clear();

		for (var i = 0; i < BlitzHelper.currentUser.activeQuests.Length; ++i)
		{
			var quest = BlitzHelper.currentUser.activeQuests[i];
			AddItemForActiveQuest(quest);
		}

		ConfigureEmptyListState();

		// This must run after the items are added, because ScheduleNextUpdate takes the earliest
		// expiry found by AddItemForActiveQuest as its floor.
		ScheduleNextUpdate();
		
		Singleton<LoadingManager>.Instance.HideSmallLoad();
		
		DB.StoryDB.DoTutorialStoryIfNotDone("Daily Quests");

		questsViewed = true;
	}

	/// <summary>
	/// Locks both close buttons and lists only the first active quest with questID 1; if none
	/// exists, tutorialQuestCollected stays true.
	/// </summary>
	public void SetupForTutorial()
	{
		tutorialQuestCollected = true;
		
		if (blackBGCloseButton)
		{
			blackBGCloseButton.interactable = false;
		}
		closeButton.interactable = false;

		scrollBox.Clear();
		
		for (var i = 0; i < BlitzHelper.currentUser.activeQuests.Length; ++i)
		{
			if (BlitzHelper.currentUser.activeQuests[i].questID == 1)
			{
				tutorialQuestCollected = false;
				var quest = BlitzHelper.currentUser.activeQuests[i];
				AddItemForActiveQuest(quest);
				break;
			}
		}
	}
	
	public void SetupForTutorial2()
	{
	}

	/// <summary>
	/// Patches the list in two passes matched by ActiveQuest.ID: first it removes items whose quest
	/// is no longer active, then it adds an item for each active quest that has none yet.
	/// </summary>
	private void UpdateExistingList()
	{
		for (var i = 0; i < scrollBox.GetCount(); ++i)
		{
			var item = scrollBox.GetItem(i);
			var listItemQuest = item.GetComponent<listItem_DailyQuest>().activeQuest;

			var found = false;
			foreach (var quest in BlitzHelper.currentUser.activeQuests)
			{
				if (quest.ID == listItemQuest.ID)
				{
					found = true;
				}
			}

			if (!found)
			{
				scrollBox.RemoveItem(item);
			}
		}

		foreach (var quest in BlitzHelper.currentUser.activeQuests)
		{
			// Here found stays true when no list item matches the quest, which means the quest
			// still needs an item.
			var found = true;
			for (var i = 0; i < scrollBox.GetCount(); ++i)
			{
				var item = scrollBox.GetItem(i);
				var listItemQuest = item.GetComponent<listItem_DailyQuest>().activeQuest;

				if (listItemQuest.ID == quest.ID)
				{
					found = false;
				}
			}

			if (found)
			{
				AddItemForActiveQuest(quest);
			}
		}

		ConfigureEmptyListState();
	}

	/// <summary>
	/// A quest whose definition has a nonzero displayKey is listed only if the user's keys contain
	/// that key; displayKey 0 is always listed. Each listed quest also pulls nextUpdate down to its
	/// expiry when that is earlier.
	/// </summary>
	private void AddItemForActiveQuest(ActiveQuest newActiveQuest)
	{
		var dailyQuest = DB.QuestDB.GetQuestById(newActiveQuest.questID);

		if (dailyQuest.displayKey != 0)
		{
			if (!BlitzHelper.currentUser.keys.ContainsKey(dailyQuest.displayKey))
			{
				return;
			}
		}

		// The current count is passed, which is the index the new item takes.
		var item = listItem_DailyQuest.Instantiate(this, scrollBox.GetCount());
		item.Setup(newActiveQuest);

		var itemRT = item.GetComponent<RectTransform>();
		scrollBox.AddItem(itemRT);
		var scrollBoxRT = scrollBox.GetComponent<RectTransform>();

		// Stretches the item to the scroll box's width while keeping its own height.
		itemRT.sizeDelta = new Vector2(scrollBoxRT.rect.width, itemRT.sizeDelta.y);

		if (newActiveQuest.expireTs < nextUpdate)
		{
			nextUpdate = newActiveQuest.expireTs;
		}
	}

	private void InitializeNewQuestsTimer()
	{
		secondsUntilNewQuests = DBTimeHelper.GetSecsTillNextDay();
	}

	private void UpdateNewQuestsTimer(float secondsElapsed)
	{
		secondsUntilNewQuests -= secondsElapsed;
		// The cast truncates, so 59.9 seconds shows as 59.
		newDailyQuestsTimer.text = string.Format("New Daily Goals: {0}", TimeStringConverter.SecToString((int)secondsUntilNewQuests, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
	}

	/// <summary>
	/// Picks the earlier of the daily reset and every quest's expiry, but never earlier than 20
	/// seconds after the previous value. Example: the previous value is 1000, the time is 900 and
	/// the reset is 3600 seconds away, so the candidate is 4500; a quest expiring at 1000 lowers it
	/// to 1000, and the max with 1020 gives 1020.
	/// </summary>
	private void ScheduleNextUpdate()
	{
		float prevTimeNextUpdate = nextUpdate;
		nextUpdate = DBTimeHelper.GetCurrentDBTimestamp() + secondsUntilNewQuests;
		for (int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++)
		{
			var activeQuest = BlitzHelper.currentUser.activeQuests[i];
			if (activeQuest.expireTs < nextUpdate)
			{
				nextUpdate = activeQuest.expireTs;
			}
		}
		nextUpdate = Mathf.Max(nextUpdate, prevTimeNextUpdate + 20);
	}

	/// <summary>
	/// Maps the quest's goal type to a menu to open; any goal type not listed opens nothing, but
	/// this menu still closes.
	/// </summary>
	public void GoToQuest(DB.QuestDB.QuestDaily quest)
	{
		DB.QuestDB.GoalType goalType = (DB.QuestDB.GoalType)quest.goalType;
		switch (goalType)
		{
			case DB.QuestDB.GoalType.KillMonsters:
			case DB.QuestDB.GoalType.TypeHunt:
				VillageManager.Instance.OpenMenuAsync(VillageManager.MenuType.Menu_Map);
				break;
			case DB.QuestDB.GoalType.Summon:
				VillageManager.Instance.OpenMenuAsync(VillageManager.MenuType.Menu_HeroSummoner);
				break;
			case DB.QuestDB.GoalType.LevelSkill:
				// The hero collection menu is loaded first, then the hero grid is opened and set
				// up in the open callback.
				VillageManager.Instance.LoadMenuAsync(VillageManager.MenuType.Menu_HeroCollection);
				VillageManager.Instance.OpenMenuAsync<menu_HeroGrid>(VillageManager.MenuType.Menu_HeroGrid, (menu) =>
				{
					menu.Setup();
				});
				break;
			case DB.QuestDB.GoalType.WinPVPBattle:
				VillageManager.Instance.OpenMenuAsync<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu) =>
				{
					menu.Setup();
				});
				break;
			default:
				break;
		}

		CloseMenu();
	}

	private void ConfigureEmptyListState()
	{
		// This tests the active quest count, not the list item count, so quests hidden by
		// displayKey still keep the empty state off.
		if (BlitzHelper.currentUser.activeQuests.Length == 0)
		{
			emptyListState.gameObject.SetActive(true);
		}
		else
		{
			emptyListState.gameObject.SetActive(false);
		}
	}

	private void Refresh()
	{
		// This menu sees the new data only through the QuestsUpdated handler subscribed in
		// OnEnable.
		QuestManager.Instance.RefreshQuestList();
	}

	private void QuestsUpdated(List<ActiveQuest> newQuests)
	{
		if (isFirstLoad)
		{
			this.Setup();
		}
		else
		{
			this.UpdateExistingList();
		}

		// Rescheduling happens after the list is rebuilt or patched, so it uses the fresh
		// nextUpdate as its floor.
		ScheduleNextUpdate();

		QuestManager.Instance.MarkQuestsSeen();
	}

	/// <summary>
	/// The quest's item is removed and its notification cleared right away, before the server
	/// answers the claim.
	/// </summary>
	public void CollectRewards(ActiveQuest activeQuest, RectTransform rt)
	{
		if (isCollecting)
		{
			return;
		}
		isCollecting = true;
		StartCoroutine(CollectRewardSequence(activeQuest, rt));

		for (var i = 0; i < scrollBox.GetCount(); ++i)
		{
			var item = scrollBox.GetItem(i);

			var questItem = item.GetComponent<listItem_DailyQuest>();
			if (questItem.activeQuest.ID == activeQuest.ID)
			{
				scrollBox.RemoveItem(i);
				break;
			}
		}
		
		NotificationManager.Get().ClearNotification(
			activeQuest.ID,
			NotificationManager.NotificationType.ActionAvailable, NotificationManager.NotificationCategory.DailyGoal);
	}

	/// <summary>
	/// The server callback removes the quest from QuestManager and shows the rewards. The loop ends
	/// as soon as either flag is set, so isCollecting clears once the server responds.
	/// </summary>
	private IEnumerator CollectRewardSequence(ActiveQuest activeQuest, RectTransform rt)
	{
		bool serverResponded = false;
		bool rewCollectDone = false;
		
		ServerManager.Instance.SendMSG_claimQuestReward(activeQuest.ID, (resp) => {
			serverResponded = true;
			
			QuestManager.Instance.RemoveQuest(activeQuest);
			menu_ShowRewards.ShowRewards(resp, (b) => { rewCollectDone = true;});
		});
		
		while (!serverResponded && !rewCollectDone)
		{
			yield return null;
		}
		isCollecting = false;
		
		tutorialQuestCollected = true;
	}
}
