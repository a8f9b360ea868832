using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerObjects;

/// <summary>
/// Keeps the player's daily quests (BlitzHelper.currentUser.activeQuests): fetches them from the server,
/// moves their progress on after battles and tells the screens which ones are new.
/// </summary>
public class QuestManager : SingletonWithoutMonoBehaviour<QuestManager> {

	public delegate void QuestsUpdated(List<ActiveQuest> newQuests);
	public static event QuestsUpdated onQuestsUpdated = null;

	public delegate void QuestsViewed();
	public static event QuestsViewed onQuestsViewed = null;

	// quests (by row ID) the player has already seen in the daily quest menu
	private HashSet<int> m_SeenQuestIDs = new HashSet<int>();

	/// <summary>
	/// Called once the player is logged in: the quests of the login reply are the first list, then the day's list is asked for.
	/// </summary>
	public void Init() {
		NotifyNewQuests();
		RefreshQuestList();
	}

	/// <summary>
	/// Asks the server for the player's daily quests and replaces the local list with them.
	/// </summary>
	public void RefreshQuestList(Action onComplete = null) {
		ServerManager.Instance.SendMSG_getDailyQuests(delegate(ServerObj_Response resp) {
			if (resp != null && resp.success && BlitzHelper.currentUser != null) {
				SetQuests(resp.activeQuests);
			}
			if (onComplete != null) {
				onComplete();
			}
		});
	}

	/// <summary>
	/// The quests the player has not seen yet in the daily quest menu.
	/// </summary>
	public List<ActiveQuest> GetNewQuests() {
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null) {
			return new List<ActiveQuest>();
		}
		return BlitzHelper.currentUser.activeQuests.Where(x => !m_SeenQuestIDs.Contains(x.ID)).ToList();
	}

	/// <summary>
	/// Marks every current quest as seen.
	/// </summary>
	public void MarkQuestsSeen() {
		foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests) {
			m_SeenQuestIDs.Add(quest.ID);
			NotificationManager.Unnotify(quest.ID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.DailyGoal);
		}
		if (onQuestsViewed != null) {
			onQuestsViewed();
		}
	}

	/// <summary>
	/// Drops a quest whose reward was claimed.
	/// </summary>
	public void RemoveQuest(ActiveQuest quest) {
		BlitzHelper.currentUser.activeQuests = BlitzHelper.currentUser.activeQuests.Where(x => x.ID != quest.ID).ToArray();
		NotificationManager.Unnotify(quest.ID, NotificationManager.NotificationType.ActionAvailable, NotificationManager.NotificationCategory.DailyGoal);
		FireQuestsUpdated();
	}

	/// <summary>
	/// Follows the battle that is starting: its end counts for the quests.
	/// </summary>
	public void WatchBattle() {
		BattleManager.onBattleOver -= OnBattleOver;
		BattleManager.onBattleOver += OnBattleOver;
	}

	/// <summary>
	/// Counts a finished battle (won or lost, PvP or not, with the enemies defeated) for the quests,
	/// and sends the quests that moved on to the server.
	/// </summary>
	public void BattleComplete(bool won, bool pvp, List<Character> enemies) {
		CountBattle(won, pvp, enemies, 0);
	}

	// counts a battle for the quests; friendshipCombos: the friendship combos done in it
	private void CountBattle(bool won, bool pvp, List<Character> enemies, int friendshipCombos) {
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.activeQuests == null) {
			return;
		}

		long now = DBTimeHelper.GetCurrentDBTimestamp();
		var changed = new List<ServerManager.QuestProgressObj>();
		foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests) {
			DB.QuestDB.QuestDaily questData = DB.QuestDB.GetQuestById(quest.questID);
			if (questData == null || questData.num <= 0 || quest.IsComplete() || quest.expireTs < now) {
				continue;
			}

			int count = 0;
			switch ((DB.QuestDB.GoalType)questData.goalType) {
				case DB.QuestDB.GoalType.KillMonsters:
				case DB.QuestDB.GoalType.TypeHunt:
					if (!pvp && enemies != null && (questData.reqBattleDifficulty <= 0 || BattleInitData.difficulty >= questData.reqBattleDifficulty)) {
						count = enemies.Count(x => x != null && EnemyCounts(questData, x));
					}
					break;
				case DB.QuestDB.GoalType.WinPVPBattle:
					count = (pvp && won) ? 1 : 0;
					break;
				case DB.QuestDB.GoalType.friendshipCombo:
					count = friendshipCombos;
					break;
				default:
					break;
			}
			if (count <= 0) {
				continue;
			}

			int done = Mathf.Min(Mathf.RoundToInt(quest.progress * questData.num) + count, questData.num);
			quest.progress = (float)done / questData.num;
			changed.Add(new ServerManager.QuestProgressObj(quest.ID, quest.progress));
			if (quest.IsComplete()) {
				NotificationManager.Notify(quest.ID, NotificationManager.NotificationType.ActionAvailable, NotificationManager.NotificationCategory.DailyGoal);
			}
		}

		if (changed.Count > 0) {
			ServerManager.Instance.SendMSG_setDailyQuestProgress(changed.ToArray());
			FireQuestsUpdated();
		}
	}

	// an enemy counts for a kill quest when it matches the quest's class and property (affinity or race), where the quest asks for one
	private static bool EnemyCounts(DB.QuestDB.QuestDaily questData, Character enemy) {
		if (questData.reqClass > 0 && enemy.classID != questData.reqClass) {
			return false;
		}
		if (!string.IsNullOrEmpty(questData.reqProperty)) {
			return string.Equals(enemy.affinity, questData.reqProperty, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(enemy.race, questData.reqProperty, StringComparison.OrdinalIgnoreCase);
		}
		return true;
	}

	private void OnBattleOver(bool playerWin, List<BattleCharacter> defeatedEnemies) {
		BattleManager.onBattleOver -= OnBattleOver;
		List<Character> enemies = defeatedEnemies != null ? defeatedEnemies.Select(x => x.character).ToList() : new List<Character>();
		CountBattle(playerWin, BattleInitData.pvpID > 0, enemies, BattleInitData.friendshipCombosDone);
	}

	private void SetQuests(ActiveQuest[] quests) {
		List<ActiveQuest> list = quests != null ? quests.ToList() : new List<ActiveQuest>();
		list.Sort((x, y) => y.progress.CompareTo(x.progress));
		BlitzHelper.currentUser.activeQuests = list.ToArray();
		NotifyNewQuests();
		FireQuestsUpdated();
	}

	private void NotifyNewQuests() {
		foreach (ActiveQuest quest in GetNewQuests()) {
			NotificationManager.Notify(quest.ID, NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.DailyGoal);
		}
	}

	private void FireQuestsUpdated() {
		if (onQuestsUpdated != null) {
			onQuestsUpdated(GetNewQuests());
		}
	}
}
