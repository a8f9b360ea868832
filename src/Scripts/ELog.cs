using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's event log: times named steps (login, village load, downloads...) and tags the log
/// with the player's id. Its log server is not part of the game, so entries go to the console.
/// </summary>
public class ELog : MonoBehaviour
{
	private static string s_Url;
	private static int s_UserID;
	private static readonly Dictionary<string, float> s_Timers = new Dictionary<string, float>();

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public static void initAndSetAutoInit(string url, bool autoInit, bool logTimers)
	{
		s_Url = url;
	}

	public static void setUserID(int userID)
	{
		s_UserID = userID;
	}

	public static void startTimer(string name)
	{
		s_Timers[name] = Time.realtimeSinceStartup;
	}

	public static void endTimer(string name)
	{
		float start;
		if (s_Timers.TryGetValue(name, out start))
		{
			s_Timers.Remove(name);
			Debug.Log("ELog [user " + s_UserID + "] " + name + ": " + (Time.realtimeSinceStartup - start).ToString("0.000") + "s");
		}
	}
}
