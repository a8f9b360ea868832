/*
 * Defines timed schedule entries, each with optional pre-phase and post-phase windows around a
 * start and end date, and finds which entries apply to the current player and time. Entries are
 * filtered by player level and A/B test group, then turned into Schedulable objects. Only IDs
 * found in GSChallengeEvent data produce one. The state, timeRemaining and iconText properties
 * read the DB time through DBTimeHelper on every access, so their values change as time passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Core;

/*
 Future = before the pre-phase start
 PrePhase
 MainPhase
 PostPhase
 Ended - after the post phase
 */
public enum ScheduleState
{
    Future,
    PrePhase,
    MainPhase,
    PostPhase,
    Ended
}

/* Simple Schema
    schedule_item_id
    start
    end
    pre_phase_hours
    post_phase_hours
    hud_before
    hud_during
    hud_after
    hud_icon
    show_hud_badge
    min_player_level
    max_player_level
    ab_test_group
 */

[Serializable]
public class GSSchedule : GSStaticData<GSSchedule>
{
    public string scheduleItemID;
    public DateTime start;
    public DateTime end;
    public float prePhaseHours;
    public float postPhaseHours;
    public string hudBefore;
    public string hudDuring;
    public string hudAfter;
    public string hudIcon;
    public string abTestGroup;
    /// <summary>
    /// A value of 0 or below turns off that level bound.
    /// </summary>
    public int minPlayerLevel = -1;
    public int maxPlayerLevel = -1;
    public bool showsHudBadge = true;

    public static List<Schedulable> GetSchedulablesForCurrentDate()
    {
        DateTime currDate = DBTimeHelper.GetCurrentDBDateTime();
        return GetSchedulablesForDateRange( currDate, currDate );
    }

    public static List<Schedulable> GetSchedulablesForDateRange( DateTime start, DateTime end )
    {
        List<Schedulable> results = new List<Schedulable>();
        // With no logged-in user, the level filter treats the player as level 1.
        int playerLevel = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;

        // The player's A/B group is read from player prefs under "abTest". A schedule whose group
        // is null passes this filter.
        string abTestGroup = BlitzPlayerPrefs.GetString( "abTest" );
        foreach ( GSSchedule schedule in data.Values )
        {
            // if schedule has min/max player levels and current player doesn't meet requirements, skip it
            if ( schedule.minPlayerLevel > 0 && playerLevel < schedule.minPlayerLevel || schedule.maxPlayerLevel > 0 && playerLevel > schedule.maxPlayerLevel )
            {
                continue;
            }

            // if schedule has ab test group and the user is not in it, skip it
            if ( schedule.abTestGroup != null && abTestGroup != schedule.abTestGroup )
            {
                continue;
            }

            // if either date is within, return object
            if ( !schedule.isDateWithin( start ) && !schedule.isDateWithin( end ) )
            {
                // Only the two ends of the query range are tested. A range that surrounds the
                // whole padded window, with neither end inside it, is skipped.
                continue;
            }

            Schedulable schedulable = schedule.GetSchedulable();
            if ( schedulable != null )
                results.Add( schedulable );
        }

        return results;
    }

    /// <summary>
    /// Returns the first current schedulable whose runtime type is exactly T (subclasses don't
    /// match) and whose schedule is in the given state, or null if none is.
    /// </summary>
    public static T GetPhase<T>( ScheduleState state ) where T : Schedulable
    {
        List<Schedulable> schedulablesForCurrDate = GetSchedulablesForCurrentDate();
        foreach ( var schedulable in schedulablesForCurrDate )
        {
            if ( schedulable.GetType() == typeof( T ) && schedulable.schedule.state == state )
            {
                return ( T )schedulable;
            }
        }
        return default( T );
    }

    public bool isDateWithin( DateTime dateTime )
    {
        // The window runs from prePhaseHours before start to postPhaseHours after end, and
        // includes both ends. For example, a start of 12:00 with prePhaseHours 2 opens the window
        // at 10:00.
        var preEventTime = start.AddHours( -prePhaseHours );
        var postEventTime = end.AddHours( postPhaseHours );

        return ( dateTime.CompareTo( preEventTime ) >= 0 && dateTime.CompareTo( postEventTime ) <= 0 );
    }

    public Schedulable GetSchedulable()
    {
        // Only schedule IDs that name a challenge event become schedulables. Any other ID yields
        // null, which GetSchedulablesForDateRange drops.
        if ( GSChallengeEvent.data.ContainsKey( scheduleItemID ) )
        {
            return ChallengeEvent.FromStatic(GSChallengeEvent.ByID(scheduleItemID), this);
        }

        return null;
    }

    public ScheduleState state
    {
        get
        {
            DateTime now = DBTimeHelper.GetCurrentDBDateTime();
            var preEventTime = start.AddHours( -prePhaseHours );
            var mainEventTime = start;
            var lastEventTime = end;
            var postEventTime = end.AddHours( postPhaseHours );

            // At exactly start the state is MainPhase. At exactly end it is PostPhase, or Ended
            // when postPhaseHours is 0.
            if ( now < preEventTime )
                return ScheduleState.Future;
            if ( now < mainEventTime )
                return ScheduleState.PrePhase;
            if ( now < lastEventTime )
                return ScheduleState.MainPhase;
            if ( now < postEventTime )
                return ScheduleState.PostPhase;

            return ScheduleState.Ended;
        }
    }

    public TimeSpan timeRemaining
    {
        get
        {
            if ( state != ScheduleState.MainPhase )
                return TimeSpan.Zero;

            return end - DBTimeHelper.GetCurrentDBDateTime();
        }
    }

    public string iconText
    {
        get
        {
            switch (state)
            {
                case ScheduleState.PrePhase:
                    return hudBefore;
                case ScheduleState.MainPhase:
                    if (hudDuring == null)
                        return null;
                    // Replaces the {timeRemaining} token with the time left in the main phase, cut
                    // to whole seconds and shown as days, hours, minutes and seconds.
                    string result = hudDuring.Replace("{timeRemaining}", TimeStringConverter.SecToString((int)timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
                    return result;
                case ScheduleState.PostPhase:
                    return hudAfter;
                default:
                    return null;
            }
        }
    }
}
