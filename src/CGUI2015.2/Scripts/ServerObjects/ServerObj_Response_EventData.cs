/*
 * Event payload carried in ServerObj_Response.eventData: string-keyed dictionaries of schedule,
 * news, challenge, challenge-battle, store and experience entries, plus collected challenge-battle
 * rewards.
 */
using System;
using System.Collections.Generic;

namespace ServerObjects
{
    [Serializable]
    public class EventData
    {
        public Dictionary<string, GSSchedule> schedule;

        public Dictionary<string, GSNews> news;

        public Dictionary<string, GSChallengeEvent> challengeEvents; 

        public Dictionary<string, GSChallengeEventBattle> challengeEventBattles;

        public Dictionary<string, GSStoreEvent> storeEvents;

        public Dictionary<string, GSExpEvent> expEvents;

        public List<string> challengeEventBattlesRewardsCollected;
    }
}
