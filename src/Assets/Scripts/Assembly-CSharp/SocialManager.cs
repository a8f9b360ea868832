using System;
using UnityEngine;

/// <summary>
/// The player's platform account (Google Play / Game Center) through UnityEngine.Social: sign-in,
/// the platform's player id, achievements and the PvP leaderboard.
/// </summary>
public class SocialManager : SingletonWithoutMonoBehaviour<SocialManager>
{
	public const string PVP_LEADERBOARD_ID = "PVP_TROPHIES";

	/// <summary>
	/// Set once the SocialAccountCheck scene has settled which account this device plays.
	/// </summary>
	public bool userCheckinDone = false;

	public bool authenticationSuccessful = false;

	/// <summary>
	/// Signs in the platform's local user; onComplete gets whether it succeeded.
	/// </summary>
	public void Authenticate(Action<bool> onComplete)
	{
		Social.localUser.Authenticate(delegate (bool success)
		{
			authenticationSuccessful = success;
			Debug.Log("SocialManager: authentication " + (success ? "successful" : "failed"));
			if (onComplete != null)
			{
				onComplete(success);
			}
		});
	}

	/// <summary>
	/// The signed-in player's platform id, or an empty string when nobody is signed in.
	/// </summary>
	public string PlatformID()
	{
		if (!authenticationSuccessful || !Social.localUser.authenticated)
		{
			return string.Empty;
		}
		return Social.localUser.id;
	}

	/// <summary>
	/// The server's name for the platform: "GC" (Game Center) on iOS, else "GP" (Google Play).
	/// </summary>
	public string GetPlatformString()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? "GC" : "GP";
	}

	/// <summary>
	/// Reports the player's trophies to the PvP leaderboard when signed in.
	/// </summary>
	public void ReportPVPScore()
	{
		if (!authenticationSuccessful || BlitzHelper.currentUser == null)
		{
			return;
		}
		Social.ReportScore(BlitzHelper.currentUser.pvpTrophies, PVP_LEADERBOARD_ID, delegate (bool success)
		{
			Debug.Log("SocialManager: PvP score report " + (success ? "successful" : "failed"));
		});
	}

	public void ShowAchievements()
	{
		Social.ShowAchievementsUI();
	}
}
