/*
 * Describes challenge events from static data and chooses which one to show. A GSChallengeEvent
 * finds its battles by its id and counts as completed once every battle reward is collected.
 * ChallengeEvent copies a static entry, attaches a GSSchedule and fetches the past, current or
 * future event by schedule phase. releventEvent caches the main-phase event, or else whichever of
 * the last and next events is nearer in time. SeenToday and MarkSeen keep a per-event timestamp in
 * BlitzPlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class GSChallengeEvent : GSStaticData<GSChallengeEvent> {
   
	public string title;
	public string useOnlyProperty;
	public string aboveFightText;
	public string mainBackgroundImage;
    public string story;
    public string allBattlesCompleteMessage;

    [Newtonsoft.Json.JsonIgnore]
    public List<GSChallengeEventBattle> battles {
        get {
            // A null lookup becomes an empty list, so completed can enumerate the battles without
            // a null check.
            return GSChallengeEventBattle.ByChallengeEventID(id) ?? new List<GSChallengeEventBattle>();
        }
    }

    public bool completed {
        get {
            // An event with no battles reports true here, because All over an empty list is true.
            return battles.All(x => x.collected);
        }
    }

}

public class ChallengeEvent : GSChallengeEvent, Schedulable {
    public GSSchedule schedule { get; set; }

    private static ChallengeEvent _relevantEvent = null;
    private static ScheduleState _relevantEventState;

    public static ChallengeEvent FromStatic(GSChallengeEvent challengeEvent, GSSchedule schedule) {
        // Copies the static entry into a new ChallengeEvent by a JSON round trip, then attaches
        // the schedule.
        string eventJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(challengeEvent);
        ChallengeEvent retEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ChallengeEvent>(eventJsonString);
        retEvent.schedule = schedule;
        return retEvent;
    }

    public static ChallengeEvent pastEvent {
        get {
            return GSSchedule.GetPhase<ChallengeEvent>(ScheduleState.PostPhase);
        }
    }

    public static ChallengeEvent currentEvent {
        get {
            return GSSchedule.GetPhase<ChallengeEvent>(ScheduleState.MainPhase);
        }
    }

    public static ChallengeEvent futureEvent {
        get {
            return GSSchedule.GetPhase<ChallengeEvent>(ScheduleState.PrePhase);
        }
    }

    public static ChallengeEvent releventEvent {
        get {
            // A cached event is reused only if it is still in the main phase and its state has not
            // changed since it was stored; otherwise the choice is recomputed.
            if (_relevantEvent == null || _relevantEvent.schedule.state != _relevantEventState || _relevantEvent.schedule.state != ScheduleState.MainPhase) {
                ChallengeEvent pastEvent = ChallengeEvent.pastEvent;
                ChallengeEvent currentEvent = ChallengeEvent.currentEvent;
                ChallengeEvent futureEvent = ChallengeEvent.futureEvent;
                DateTime dbNow = DBTimeHelper.GetCurrentDBDateTime();

                if (currentEvent != null) {
                    _relevantEvent = currentEvent;
                    return _relevantEvent;
                }

                // MaxValue marks a missing side, so that side loses the comparison. For example, a
                // past event that ended 2 days ago beats a future event that starts in 3 days.
                TimeSpan lengthSiceLastEvent = TimeSpan.MaxValue;
                TimeSpan timeUntilNextEvent = TimeSpan.MaxValue;

                if (pastEvent != null) {
                    lengthSiceLastEvent = dbNow - pastEvent.schedule.end;
                }
                if (futureEvent != null) {
                    timeUntilNextEvent = futureEvent.schedule.start - dbNow;
                }

                // Ties go to the past event. When both events are missing, both spans are
                // MaxValue, so pastEvent is chosen and it is null.
                if (lengthSiceLastEvent <= timeUntilNextEvent) {
                    _relevantEvent = pastEvent;
                } else if (timeUntilNextEvent < lengthSiceLastEvent) {
                    _relevantEvent = futureEvent;
                }

                if (_relevantEvent != null) {
                    _relevantEventState = _relevantEvent.schedule.state;
                }
            }
            return _relevantEvent;
        }
    }

    public bool SeenToday {
        get {
            int lastSeen = BlitzPlayerPrefs.GetInt("ChallengeEventSeen" + id, 0);
            // Seen means marked within the last 86400 seconds, a rolling 24 hours rather than a
            // calendar day; an unset key reads as 0.
            return DBTimeHelper.GetCurrentDBTimestamp() - lastSeen < 86400;
        }
    }

    public void MarkSeen() {
        BlitzPlayerPrefs.SetInt("ChallengeEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
    }
}
