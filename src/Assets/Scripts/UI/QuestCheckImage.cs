/*
 * Shows a notification image while there are new quests or any of the current user's active quests
 * is complete. While enabled it listens to QuestManager's update and viewed events and sets its
 * flag from GetNewQuests, and each frame it rechecks both sources.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class QuestCheckImage : MonoBehaviour
{
    [SerializeField] Image imgNotification;

    bool newQuestsFound = false;

    void OnEnable()
    {
        QuestManager.onQuestsUpdated += QuestsUpdated;
        QuestManager.onQuestsViewed += QuestsViewed;

        //if we open this screen multiple times between updates, update the notification state
        List<ActiveQuest> availableQuests = QuestManager.Instance.GetNewQuests();
        // A null or empty list leaves the flag as it was.
        if (availableQuests != null && availableQuests.Count > 0)
        {
            newQuestsFound = true;
        }
    }

    void OnDisable()
    {
        QuestManager.onQuestsUpdated -= QuestsUpdated;
        QuestManager.onQuestsViewed -= QuestsViewed;
    }

    void Update()
    {
        if(newQuestsFound || UnclaimedQuestRewards())
        {
            imgNotification.gameObject.SetActive(true);
        }else
        {
            imgNotification.gameObject.SetActive(false);
        }
    }

    void QuestsUpdated(List<ActiveQuest> updatedQuests)
    {
        // Any non-empty list sets the flag, and a null or empty list clears it.
        newQuestsFound = (updatedQuests != null && updatedQuests.Count > 0);
    }

    void QuestsViewed()
    {
        // Viewing quests clears the flag through the null case above.
        QuestsUpdated(null);
    }

    bool UnclaimedQuestRewards()
    {
        bool foundActiveQuestReward = false;

        // Scans every quest without stopping early and reports true if at least one is complete.
        foreach (ActiveQuest quest in BlitzHelper.currentUser.activeQuests)
        {
            if (quest.IsComplete())
            {
                foundActiveQuestReward = true;
            }
        }
        return foundActiveQuestReward; 
    }
}
