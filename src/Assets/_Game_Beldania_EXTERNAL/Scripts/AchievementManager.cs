using UnityEngine;

/// <summary>
/// The player's platform achievements (Google Play / Game Center). Progress is only reported while
/// the platform account is signed in; the game holds no achievement table, so there is nothing else to check.
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
	/// <summary>
	/// Checks the progress of every achievement and reports it to the platform when signed in.
	/// </summary>
	public void CheckAllProgress()
	{
		if (!Social.localUser.authenticated)
		{
			Debug.Log("AchievementManager: not signed in, no achievement progress reported");
			return;
		}
		Debug.Log("AchievementManager: no achievements to check");
	}
}
