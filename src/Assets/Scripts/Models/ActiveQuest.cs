/// <summary>
/// One of the player's daily quests as the server keeps it (a row of the login reply's activeQuests).
/// </summary>
public class ActiveQuest {
	public int ID;				// the server's row ID (userQuestDailyID)
	public int questID;			// the quest in QuestDB
	public float progress;		// 0..1
	public long expireTs;

	/// <summary>
	/// True when the goal is reached and the reward may be claimed.
	/// </summary>
	public bool IsComplete() {
		return progress >= 1f;
	}
}
