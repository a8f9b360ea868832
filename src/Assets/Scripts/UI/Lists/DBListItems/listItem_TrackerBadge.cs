/*
 * Builds HUD badges that track either a challenge event or a daily quest, both from one Resources
 * prefab, and opens the matching menu when tapped. Event badges keep their event in data so Update
 * can refresh the bar text whenever the schedule's icon text changes. Quest badges set their fill
 * bar once from the quest's progress and do not update it afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_TrackerBadge : MonoBehaviour
{
	public enum BadgeType
	{
		NONE,
		trackEvent,
		trackQuest
	}
	BadgeType m_BadgeType = BadgeType.NONE;

	[SerializeField] Text m_TxtName;
	[SerializeField] Text m_BarText;
	[SerializeField] SpriteSwapper m_Img;
	[SerializeField] Image m_ProgressBar;
	[SerializeField] GameObject m_ProgressBg;

	/// <summary>
	/// Set only for event badges. ButtonPressed casts it back to ChallengeEvent.
	/// </summary>
	object data; // the data of this thing we are tracking

	public static listItem_TrackerBadge InstantiateAsChallengeEvent(ChallengeEvent e)
	{
		listItem_TrackerBadge newListItem = Instantiate<listItem_TrackerBadge>(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
		
		newListItem.m_BadgeType = BadgeType.trackEvent;
		newListItem.data = e;
		newListItem.m_Img.SetSprite(e.schedule.hudIcon);
		newListItem.m_BarText.text = e.schedule.iconText;

		newListItem.m_BarText.gameObject.SetActive(true);
		newListItem.m_TxtName.gameObject.SetActive(false);
		newListItem.m_ProgressBg.SetActive(false);

		return newListItem;
	}

	public static listItem_TrackerBadge InstantiateAsQuestTracker(ActiveQuest aq)
	{
		listItem_TrackerBadge newListItem = Instantiate<listItem_TrackerBadge>(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));

		newListItem.m_BadgeType = BadgeType.trackQuest;

		// The name text is filled but hidden; the badge shows the quest icon and the progress bar.
		newListItem.m_TxtName.text = DB.QuestDB.GetQuestById(aq.questID).smallName;

		newListItem.m_TxtName.gameObject.SetActive(false);
		newListItem.m_BarText.gameObject.SetActive(false);
		newListItem.m_ProgressBg.SetActive(!false);
		// aq.progress is used directly as the fill amount, which Unity clamps to the 0 to 1 range.
		newListItem.m_ProgressBar.fillAmount = aq.progress;

		newListItem.m_Img.SetSprite(ResourcePaths.PATH_SKILL_ICONS + DB.QuestDB.GetQuestById(aq.questID).icon);

		return newListItem;
	}

	public void ButtonPressed()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// Quest badges open the daily quests menu. Event badges open the challenge menu only in
		// the main phase and do nothing before or after it.
		switch (m_BadgeType)
		{
			case BadgeType.trackQuest:
				VillageManager.Instance.OpenMenuAsync<menu_DailyQuests>(VillageManager.MenuType.Menu_DailyQuests, delegate(menu_DailyQuests aMenu)
				{
					aMenu.Setup(false);
				});
				break;

			case BadgeType.trackEvent:
				ChallengeEvent e = (ChallengeEvent)data;

				switch (e.schedule.state)
				{
					case ScheduleState.PrePhase:
						break;
					case ScheduleState.MainPhase:
						VillageManager.Instance.OpenMenuAsync<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, delegate (menu_EventChallenge aMenu)
						{
							aMenu.Setup(e);
						}
						);
                        break;
					case ScheduleState.PostPhase:
						break;
				}
				break;
			default:
				Debug.LogError("Unsupported badge type tapped: " + m_BadgeType.ToString());
				break;
		}
	}

	/// <summary>
	/// Last text written, so the label is reassigned only when the schedule's text changes.
	/// </summary>
	string lastBarText;
	void Update()
	{
		if (data is ChallengeEvent)
		{
			ChallengeEvent eData = data as ChallengeEvent;
			string barTxt = eData.schedule.iconText;

			if (barTxt != lastBarText)
			{
				m_BarText.text = barTxt;
				lastBarText = barTxt;
			}
		}
	}
}
