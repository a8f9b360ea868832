using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device's local push notifications (stamina full, daily reward ready), scheduled when the game
/// goes to the background. There is no OS here: the queue is kept and logged, nothing is shown.
/// </summary>
public class LocalNotificationManager : Singleton<LocalNotificationManager>
{
	private class LocalNotification
	{
		public float secondsFromNow;
		public string title;
		public string message;
	}

	private List<LocalNotification> queue = new List<LocalNotification>();

	/// <summary>
	/// Asks the OS for permission to notify; with no OS it is granted.
	/// </summary>
	public void RequestPermission()
	{
		RequestPermission(null);
	}

	public void RequestPermission(Action<bool> onAnswer)
	{
		if (onAnswer != null)
		{
			onAnswer(true);
		}
	}

	public void ClearNotificationQueue()
	{
		queue.Clear();
	}

	/// <summary>
	/// Replaces the queue with the notifications that the player's current state calls for.
	/// </summary>
	public void ClearAndBuildLocalNotificationQueue()
	{
		ClearNotificationQueue();
		if (BlitzHelper.currentUser == null || !DBTimeHelper.initialized)
		{
			return;
		}

		float secondsUntilFullStamina = StaminaManager.Instance.GetSecondsUntilFullStam();
		if (secondsUntilFullStamina > 0f)
		{
			Schedule(secondsUntilFullStamina, "Stamina full", "Your stamina is full. Your heroes are ready for battle!");
		}

		int secondsUntilDailyReward = ResetTimerManager.GetSecsTillNextDailyReward();
		if (secondsUntilDailyReward > 0)
		{
			Schedule(secondsUntilDailyReward, "Daily reward", "Your daily reward is ready to collect!");
		}
	}

	private void Schedule(float secondsFromNow, string title, string message)
	{
		queue.Add(new LocalNotification { secondsFromNow = secondsFromNow, title = title, message = message });
		Debug.Log("LocalNotificationManager: queued \"" + title + "\" in " + Mathf.CeilToInt(secondsFromNow) + " s: " + message);
	}
}
