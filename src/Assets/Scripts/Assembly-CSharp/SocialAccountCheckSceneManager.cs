/*
 * Decides, as soon as the scene wakes, whether to use the server account linked to the
 * social-platform login or the local one. ConflictCheckProcess authenticates with a 180-second
 * timeout and asks the server for linked accounts. It then proceeds directly or asks the player
 * through confirmation popups. Proceed marks the check done and either swaps in the linked
 * account's credentials and restarts, or continues to StartScene with local data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SocialAccountCheckSceneManager : MonoBehaviour 
{
	ServerObjects.AccountConflictObj conflictObj; 

	void Awake()
	{
		StartCoroutine (ConflictCheckProcess ());
	}

	private enum ConflictCaseResolution
	{
		noConflict,
		UseSocialData,
		UseLocalData
	}

	/// <summary>
	/// Stops the check coroutine before acting. UseLocalData and noConflict both reach StartScene
	/// through the default branch, and debugNum appears only in the log line.
	/// </summary>
	void Proceed(ConflictCaseResolution solution, int debugNum)
	{
		StopAllCoroutines ();
		Debug.LogWarning ("[SOCIAL SCENE TEST]: proceeding with: " + solution.ToString () + " num: " + debugNum);
		SocialManager.Instance.userCheckinDone = true;
		switch (solution) 
		{
			case ConflictCaseResolution.UseSocialData:
				// All PlayerPrefs are wiped before the linked account's ID and password are
				// written, so the restart logs in as that account.
				PlayerPrefs.DeleteAll();
				BlitzPlayerPrefs.SetInt ("userID", conflictObj.userID);
				BlitzPlayerPrefs.SetString ("userPass", conflictObj.password);
				StartSceneManager.RestartGame ();
				break;
			case ConflictCaseResolution.noConflict:
			default:
				SceneManager.LoadScene ("StartScene");
				break;
		}
	}

	IEnumerator ConflictCheckProcess()
	{
		Debug.LogWarning ("[SOCIAL SCENE TEST] starting conflict check");

		// The callback sets these captured locals so the loop below can poll for completion.
		bool authenticationDone = false;
		bool authenticationSuccessful = false;
		SocialManager.Instance.Authenticate (delegate(bool success)
		{
			authenticationDone = true;
			authenticationSuccessful = success;
		});

		// timeout
		float breakOut = Time.realtimeSinceStartup + 180f;
		// If authentication never reports back, the loop gives up after 180 real seconds and the
		// check continues anyway.
		while (!authenticationDone && Time.realtimeSinceStartup < breakOut) 
		{
			yield return null;
		}

		// With no platform ID there is nothing to look up, so local data is kept.
		if (string.IsNullOrEmpty (SocialManager.Instance.PlatformID ())) 
		{
			Proceed (ConflictCaseResolution.UseLocalData, 11);
			yield break;
		}

		ServerManager.Instance.SendMSG_checkLinkedAccounts (SocialManager.Instance.GetPlatformString (), SocialManager.Instance.PlatformID (), delegate(ServerObjects.ServerObj_Response resp) {
            Debug.LogWarning ("[SOCIAL SCENE TEST] response received: " + resp.success);
			// A failed request or a missing conflict object keeps local data.
			if (resp.success && resp.accountConflicts != null) 
			{
				Debug.LogWarning ("[SOCIAL SCENE TEST] response received 2");
				Debug.LogWarning ("[SOCIAL SCENE TEST] r userID: " + resp.accountConflicts.userID);
				Debug.LogWarning ("[SOCIAL SCENE TEST] r platuserID: " + SocialManager.Instance.PlatformID ());

				conflictObj = resp.accountConflicts;
	                                
	            // With no local account the linked one is adopted without asking; the same ID
	            // keeps local data; a different ID asks the player.
	            if (!BlitzPlayerPrefs.HasKey("userID"))
	            {
	                Proceed (ConflictCaseResolution.UseSocialData, 2);
	            } else if (BlitzPlayerPrefs.HasKey("userID") && BlitzPlayerPrefs.GetInt("userID", 0) == conflictObj.userID) {
	                Proceed (ConflictCaseResolution.UseLocalData, 3);
				} else {

					PopupManager.Instance().NewConfirmationPopup("Another Account Found",
						"Account found: <color=#00cc00>" + conflictObj.username + ", lvl: " + conflictObj.level + "</color>\n" +
						"Do you want to load this game instead?\n" +
						"Local progress will be lost.",
						"YES",
						"NO",
						delegate()
						{
							Proceed(ConflictCaseResolution.UseSocialData, 4);
											
						},
						delegate()
						{
							// Declining the linked account leads to a second question. YES removes
							// the social link from the linked account and then continues locally
							// whatever the reply, and NO continues locally at once.
							PopupManager.Instance().NewConfirmationPopup("Replace Account",
								"Do you want local progress to replace your stored account?\n" +
								"You will lose this account:\n" +
								"<color=#00cc00>" + conflictObj.username + ", lvl: " + conflictObj.level + "</color>",
								"YES",
								"NO",
								delegate()
								{
									ServerManager.Instance.SendMSG_removeSocialLink(conflictObj.platform, conflictObj.platformID, conflictObj.userID, conflictObj.password, delegate(ServerObjects.ServerObj_Response removeLinkResp)
									{
										Proceed(ConflictCaseResolution.UseLocalData, 4);
									});
								},
								delegate()
								{
									Proceed(ConflictCaseResolution.UseLocalData, 4);
								},
								ColorConstants.buttonYellow,
								ColorConstants.buttonRed
							);
						},
						ColorConstants.buttonYellow, 
						ColorConstants.buttonRed
					);
				}
			} else {
				Proceed (ConflictCaseResolution.UseLocalData, 1);
			}
		}); 

		yield break;
	}

	/// <summary>
	/// The conflict check calls SocialManager's GetPlatformString rather than this method.
	/// </summary>
	string GetPlatformString()
	{
		return "GP";
	}
}
