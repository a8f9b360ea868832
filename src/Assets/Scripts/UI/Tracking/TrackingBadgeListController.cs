/*
 * Rebuilds a row of tracker badges under m_TrackingBadgeParent. It destroys the old children, adds
 * badges for today's scheduled items (skipping completed challenges), and then fills some of the
 * remaining slots with active quests. A rebuild runs when SetReadyToTrack is called, on each
 * enable after that, and whenever QuestManager reports quest updates while the object is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TrackingBadgeListController : MonoBehaviour
{
    [SerializeField]
    private Transform m_TrackingBadgeParent;

    private bool readyForTracking;

    public void SetReadyToTrack()
    {
        readyForTracking = true;
        Setup();
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the old badges stay in the
    /// hierarchy while this loop iterates over them and while the new badges are added.
    /// </summary>
    private void Setup()
    {
        if(m_TrackingBadgeParent != null)
        {
            foreach(Transform transform in m_TrackingBadgeParent)
            {
                Destroy(transform.gameObject);
            }
        }

        // In the tutorial the old badges are still cleared, but no new ones are added.
        if (IntroTutorialManager.isTutorial)
        {
            // Do not show any tracker badges in tutorial.
            return;
        }

		int numTrackersAdded = 0;
		// The slot count depends on screen shape. At 16:9 the aspect is about 1.78, which gives 4
		// slots; at 4:3 it is about 1.33, which gives 6.
		int numTrackersToAdd = Camera.main.aspect > 1.7 ? 4 : 6;

        List<Schedulable> schedulables = GSSchedule.GetSchedulablesForCurrentDate();
        // Keeps every item that is not a ChallengeEvent, and any ChallengeEvent that is not
        // completed.
        schedulables = schedulables.Where(x => !(x is ChallengeEvent) || !(x as ChallengeEvent).completed).ToList();
        for (int i = 0; i < schedulables.Count && numTrackersAdded < numTrackersToAdd; i++)
        {
            var schedulable = schedulables[i];
            listItem_TrackerBadge trackerBadgePrefab = null;
            // Only ChallengeEvent gets a badge. Other schedulable types log an error and do not
            // use up a slot.
            if (schedulable is ChallengeEvent)
            {
                trackerBadgePrefab = listItem_TrackerBadge.InstantiateAsChallengeEvent(schedulable as ChallengeEvent);
            }

            if(trackerBadgePrefab != null)
            {
                trackerBadgePrefab.transform.SetParent(m_TrackingBadgeParent);
                trackerBadgePrefab.transform.localScale = Vector3.one;
                Vector3 localPos = trackerBadgePrefab.transform.localPosition;
                // Zeroing z keeps the badge flat in its parent's plane after it is reparented.
                localPos.z = 0;
                trackerBadgePrefab.transform.localPosition = localPos;
                numTrackersAdded++;            }
            else
            {
                Debug.LogError("Could not add tracking badge for " + schedulable.schedule.scheduleItemID + ": type not yet supported", null);
            }
        }

        // Quests may fill at most half of the slots (2 of 4, or 3 of 6), and never more than the
        // slots left over. j counts only the quests actually added, so key-locked quests that are
        // skipped do not use up the cap.
        int maxQuests = numTrackersToAdd / 2;
        for (int i = 0, j = 0; i < BlitzHelper.currentUser.activeQuests.Length && numTrackersAdded < numTrackersToAdd && j < maxQuests; i++)
        {
            var quest = BlitzHelper.currentUser.activeQuests[i];

            // If this quest needs a key and the user doesn't have a key for this quest then don't make this quest eligible to show in the tracker.
            int keyNeeded = DB.QuestDB.GetQuestById(quest.questID).displayKey;
            // A displayKey of 0 means the quest needs no key.
            if (keyNeeded != 0 && !BlitzHelper.currentUser.keys.ContainsKey(keyNeeded))
            {
                continue;
            }

            listItem_TrackerBadge trackerBadgePrefab = listItem_TrackerBadge.InstantiateAsQuestTracker(quest);
            trackerBadgePrefab.transform.SetParent(m_TrackingBadgeParent);
            trackerBadgePrefab.transform.localScale = Vector3.one;
            numTrackersAdded++;
            j++;
        }
    }

    /// <summary>
    /// The list passed in is ignored; the rebuild reads the current user's quests directly.
    /// </summary>
    void QuestsUpdated(List<ActiveQuest> newQuests)
    {
        Setup();
    }

    void OnEnable()
    {
        QuestManager.onQuestsUpdated += QuestsUpdated;

        // Before SetReadyToTrack has been called, enabling only subscribes to quest updates and
        // builds nothing.
        if (readyForTracking)
        {
            Setup();
        }
    }

    void OnDisable()
    {
        // Unsubscribing here stops quest updates from rebuilding the badges while the object is
        // disabled.
        QuestManager.onQuestsUpdated -= QuestsUpdated;
    }
}
