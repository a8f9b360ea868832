using System;
using UnityEngine;

public class TutorialProgressManager
{
    public static void tutorialStepCompleted(string tutorialStepID, string description)
    {
    }

	public static void tutorialCompleted()
	{
		// need this because of the way the glitchy keys are implemented
		// this is a failsafe that all tutorial finishes happen only once

		if(BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1))
			return;

		var tutorialSuccess = new TrackingEvent("tutorial_complete");

		var whenCompleted = DBTimeHelper.GetCurrentDBDateTime();
		// creationTimestamp is read as Unix seconds in UTC.
		var whenStarted = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)BlitzHelper.currentUser.creationTimestamp);

		var interval = whenCompleted - whenStarted;

		// The interval is floored to whole seconds, so 90.7 becomes 90.
		tutorialSuccess.Payload["seconds_since_install"] = Mathf.FloorToInt((float)interval.TotalSeconds);

		Singleton<AnalyticsManager>.Instance.AddEvent(tutorialSuccess);

        ServerManager.Instance.SendMSG_addKey(IntroTutorialManager.KEY_TUTORIAL_END_1);
    }
}
