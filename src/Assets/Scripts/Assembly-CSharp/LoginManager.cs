/*
 * Runs the client's account bootstrap: it logs in with an account ID and password saved on the
 * device, or first asks the server to create an account and then logs in with the returned
 * credentials. Both requests go as JSON through ServerManager, and their replies come back to
 * Response_CreateNewUser and Response_Login. A successful login reply is turned into the static
 * BlitzHelper.currentUser, which also fills the event tables and sets the static loggedIn flag. A
 * rejected login can later be retried through AccountConflictResolved, which sends a
 * resolveConflict flag with the same saved ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The newInstall and firstLogin flags belong to this instance and are only set on the
/// account-creation path, so they affect only the next login it sends.
/// </summary>
public class LoginManager : MonoBehaviour
{
	// Token: 0x0400000A RID: 10
	public Text m_TxtUserName;

	// Token: 0x0400000B RID: 11
	public ProgressBarBehaviour m_ProgressBar;

	// Token: 0x0400000C RID: 12
	public menu_AccountError3 m_MenuAccountError3;
    
    // Token: 0x0400000D RID: 13
    public static bool loggedIn = false;
    
    // Token: 0x0400000E RID: 14
    private bool newInstall;

    // Token: 0x0400000F RID: 15
    private bool firstLogin;

	// Token: 0x00000003 RID: 3
	public void DevStart()
    {
        // Skips the login flow entirely and opens the battle test scene, so no currentUser is
        // built on this path.
        SceneManager.LoadScene("TestBattleSetup");
    }

	// Token: 0x06000001 RID: 1 RVA: 0x00002050 File Offset: 0x00000250
	private void Start()
	{
		// The timer started here is stopped in Response_Login only after a successful login, so
		// failed logins leave it running.
		ELog.startTimer("login");
		m_ProgressBar.SetCurrentFill(0f);
		// A saved userID means an account already exists on this device, so it logs in straight
		// away; otherwise it creates an account, and that reply starts the login.
		if (BlitzPlayerPrefs.HasKey("userID"))
		{
			m_TxtUserName.text = "user: " + BlitzPlayerPrefs.GetInt("userID", 0);
			StartLoginProcess();
            return;
        }
        firstLogin = true;
        CreateNewUser();
	}

	// Token: 0x06000002 RID: 2 RVA: 0x00002094 File Offset: 0x00000294
	public void StartLoginProcess()
	{
        // Does nothing when no userID has been saved; Response_CreateNewUser calls this only after
        // it has saved one.
        if (BlitzPlayerPrefs.HasKey("userID"))
        { AttemptLogin(BlitzPlayerPrefs.GetInt("userID", 0), BlitzPlayerPrefs.GetString("userPass")); }
    }

	// Token: 0x06000003 RID: 3 RVA: 0x000020C0 File Offset: 0x000002C0
	private void AttemptLogin(int userID, string pass, bool resolveConflict = false)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("cmd", "user.login");
		dict.Add("userID", userID.ToString());
		// Only sent on the login that follows account creation in this session, as bool.ToString()
		// gives "True".
		if (firstLogin) { dict.Add("firstLogin", firstLogin.ToString()); }
		dict.Add("pass", pass);
		dict.Add("gameVersion", Application.version);
		dict.Add("bundleId", Application.bundleIdentifier);
		// Only AccountConflictResolved passes true, so normal logins never carry this key.
		if (resolveConflict) { dict.Add("resolveConflict", "1"); }
		// Social fields are merged last and through the indexer, so their gameVersion and bundleId
		// overwrite the values added above instead of throwing a duplicate-key exception.
		GetSocialData().ToList().ForEach(delegate(KeyValuePair<string, string> x)
		{
			dict[x.Key] = x.Value;
		});
		string sendMessage = JsonConvert.SerializeObject(dict);
		// The reply is handled asynchronously in Response_Login; this method returns before any
		// login state changes.
		ServerManager.Instance.SendWWWMessage("json", sendMessage, "login", delegate(string text)
		{
			Response_Login(text);
		}, null, true);
	}
	
	// Token: 0x06000004 RID: 4 RVA: 0x00002150 File Offset: 0x00000350
	public void CreateNewUser()
	{
		m_TxtUserName.text = "creating new...";
		var dict = new Dictionary<string, string>();
		dict.Add("cmd", "user.create");
		// The indexer merge lets social fields join the single cmd entry; when social login
		// failed, the request carries only cmd.
		GetSocialData().ToList().ForEach(delegate (KeyValuePair<string, string> x)
		{
			dict[x.Key] = x.Value;
		});
		string sendMessage = JsonConvert.SerializeObject(dict);
		ServerManager.Instance.SendWWWMessage("json", sendMessage, "createUser", delegate(string text)
		{
			Response_CreateNewUser(text);
		}, null, true);
	}

    // Token: 0x06000005 RID: 5 RVA: 0x00001A90 File Offset: 0x00000C90
    private Dictionary<string, string> GetSocialData()
    {
        var dict = new Dictionary<string, string>();
        // Returns an empty dictionary unless platform sign-in succeeded, so unauthenticated
        // players send no social identity.
        if (SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful)
        {
            dict.Add("googlePlayID", Social.localUser.id);
            dict.Add("googlePlayName", Social.localUser.userName);
            dict["gameVersion"] = Application.version;
            dict.Add("bundleId", Application.bundleIdentifier);
            // playerId is added only when the platform ID is non-empty, so the server never
            // receives an empty value for it.
            if (!string.IsNullOrEmpty(SingletonWithoutMonoBehaviour<SocialManager>.Instance.PlatformID())){ dict.Add("playerId", SingletonWithoutMonoBehaviour<SocialManager>.Instance.PlatformID()); }
        }
        return dict;
    }

	// Token: 0x06000007 RID: 7 RVA: 0x00002334 File Offset: 0x00000534
	private void Response_CreateNewUser(string text)
	{
		// Every credential from the reply is saved before the login is attempted, because
		// StartLoginProcess and AttemptLogin read them back from BlitzPlayerPrefs.
		newUserLoginObj newUserLoginObj = JsonConvert.DeserializeObject<newUserLoginObj>(text);
		BlitzPlayerPrefs.SetInt("userID", newUserLoginObj.userID);
		ELog.setUserID(newUserLoginObj.userID);
		BlitzPlayerPrefs.SetString("userPass", newUserLoginObj.pass);
		BlitzPlayerPrefs.SetString("flarePlatformUserID", newUserLoginObj.flarePlatformUserID);
		BlitzPlayerPrefs.SetString("flarePass", newUserLoginObj.flarePass);
		BlitzPlayerPrefs.SetString("abTest", newUserLoginObj.abTest);
		m_TxtUserName.text = "user: " + BlitzPlayerPrefs.GetInt("userID", 0);
		// Marks this as a fresh install so a later successful login reports it to analytics.
		newInstall = true;
		// A statistics XML file left in the persistent data folder is deleted so the new account
		// does not inherit it.
		string text2 = Application.persistentDataPath + "/com.zendatra.ratebox.RateBoxStatistics.xml";
		Debug.Log(text2);
		if (File.Exists(text2))
		{
			File.Delete(text2);
		}
		// The userID key now exists, so StartLoginProcess goes on to AttemptLogin with the
		// password just saved.
		StartLoginProcess();
	}

	// Token: 0x06000008 RID: 8 RVA: 0x00002418 File Offset: 0x00000618
	private void Response_Login(string text)
	{
		// a failed reply comes as null, and ServerManager shows its own popup
		if (text == null) { return; }
		// Advances the bar to 80% once a reply has arrived; Start set it to 0.
		m_ProgressBar.SetCurrentFill(0.8f);
		string text2 = text;
		Debug.Log("login response: " + text2);
		// Empty JSON arrays become null, and with NullValueHandling.Ignore the matching fields
		// keep their defaults; for example "pets":[] leaves pets null, so the empty pet dictionary
		// below is used.
		text2 = text2.Replace("[]", "null");
		JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
		jsonSettings.NullValueHandling = NullValueHandling.Ignore;
		jsonSettings.Converters.Add(new ServerManager.BoolConverter());
		LoginObj loginObj = JsonConvert.DeserializeObject<LoginObj>(text2, jsonSettings);
		// When the reply has no flare block, the stored sessionID becomes "0" rather than keeping
		// an older value.
		string empty = "0";
		if (loginObj.flare != null) { empty = loginObj.flare.sessionId; }
		BlitzPlayerPrefs.SetString("sessionID", empty);

        // Each value below starts at an empty or zero default and is replaced only when the reply
        // supplies it, so LocalUser never receives a null dictionary for items, units, currency,
        // keys, pets or stamina.
        if (loginObj.success) {
	        DBTimeHelper.SetLoginTime(loginObj.DBTime);
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			Dictionary<int, Character>
				dictionary2 = new Dictionary<int, Character>();
			Dictionary<int, long> currency = new Dictionary<int, long>();
			Dictionary<int, int> dictionary3 = new Dictionary<int, int>();
			Dictionary<int, Pet> dictionary4 = new Dictionary<int, Pet>();
			DailyHeroPiece dailyPiece = null;
			DailyHeroPieceNew[] newDailyPieces = null;
			// By default, stamina entries 1 and 2 exist with zero use, covering replies that omit
			// stamina.
			Dictionary<int, DataUsedStamina> dictionary5 = new Dictionary<int, DataUsedStamina>(2)
			{
				{
					1,
					new DataUsedStamina(1, 0, 0L)
				},
				{
					2,
					new DataUsedStamina(2, 0, 0L)
				}
			};
			int[] pvpDefenders = new int[0];
			int[] abGroups = new int[0];
			int numTrophies = 0;
			int numDailyPvPWins = 0;
			long pvpChestResetTS = 0L;
			ActiveQuest[] activeQuests = new ActiveQuest[0];
			DailyShopHero shopHeroObj = null;
			long exp = 0L;
			long creationTimestamp = 0L;
			friendsObj[] friendsList = null;
			if (loginObj.userData.exp != 0L) { exp = loginObj.userData.exp; }
			if (loginObj.userData.friends != null) { friendsList = loginObj.userData.friends; }
			if (loginObj.userData.items != null) { dictionary = loginObj.userData.items; }
			// The unit dictionary is rebuilt with one Character per server unit, keyed by the same
			// unit key.
			if (loginObj.userData.units != null)
			{
				dictionary2 = new Dictionary<int, Character>(loginObj.userData.units.Count);
				foreach (KeyValuePair<int, Unit> keyValuePair in loginObj.userData.units)
				{
					Unit value = keyValuePair.Value;
					int key = keyValuePair.Key;
					var chara = GSCharacter.ByClassID(value.classID);
					// A unit whose classID is not known to GSCharacter is logged and left out, so
					// the user's unit count can be lower than the server's.
					if (chara == null)
					{
						Debug.LogError("The server says the player has classID " + value.classID + ", but there's no character with that classID in GSCharacter!");
					}
					else
					{
						Character value2 = Character.FromCharacter(
							chara, 
							value.exp, 
							key, 
							value.unitKeys, 
							-1f, 
							BattleInitChar.BossType.NotBoss);
						value2.rank = value.rank;
						dictionary2[key] = value2;
					}
				}
			}
			if (loginObj.userData.currency != null) { currency = loginObj.userData.currency; }
			if (loginObj.userData.keys != null) { dictionary3 = loginObj.userData.keys; }
			// Server pet records are converted through Pet.FromServer under their original keys.
			if (loginObj.userData.pets != null)
			{
				foreach (KeyValuePair<int, Pet> keyValuePair2 in loginObj.userData.pets)
				{
					dictionary4[keyValuePair2.Key] = Pet.FromServer(keyValuePair2.Value);
				}
			}
			if (loginObj.userData.pvpDefenders != null) { pvpDefenders = loginObj.userData.pvpDefenders; }
			numTrophies = loginObj.userData.numTrophies;
			if (loginObj.userData.pvpDailyWins > 0) { numDailyPvPWins = loginObj.userData.pvpDailyWins; }
			if (loginObj.userData.pvpChestResetTS > 0L) { pvpChestResetTS = loginObj.userData.pvpChestResetTS; }
			if (loginObj.userData.stamina != null) { dictionary5 = loginObj.userData.stamina; }
			if (loginObj.userData.activeQuests != null) { activeQuests = loginObj.userData.activeQuests; }
			if (loginObj.userData.dailyShopHero != null) { shopHeroObj = loginObj.userData.dailyShopHero; }
			if (loginObj.userData.dailyHeroPieces != null) { dailyPiece = loginObj.userData.dailyHeroPieces; }
			if (loginObj.userData.dailyHeroPiecesNew != null) { newDailyPieces = loginObj.userData.dailyHeroPiecesNew; }
			if (loginObj.userData.ABGroups != null) { abGroups = loginObj.userData.ABGroups; }
			if (loginObj.userData.creationTimestamp != 0L) { creationTimestamp = loginObj.userData.creationTimestamp; }
			// Each event table is filled from eventData, or from an empty dictionary when
			// eventData or that part is missing, so Fill always receives a non-null dictionary.
			var eventSchedules = (loginObj.eventData != null && loginObj.eventData.schedule != null) ? loginObj.eventData.schedule : new Dictionary<string, GSSchedule>();
			GSStaticData<GSSchedule>.Fill(eventSchedules);
			var newsItems = (loginObj.eventData != null && loginObj.eventData.news != null) ? loginObj.eventData.news : new Dictionary<string, GSNews>();
			GSStaticData<GSNews>.Fill(newsItems);
			var challengeEvents = (loginObj.eventData != null && loginObj.eventData.challengeEvents != null) ? loginObj.eventData.challengeEvents : new Dictionary<string, GSChallengeEvent>();
			GSStaticData<GSChallengeEvent>.Fill(challengeEvents);
			var challengeBattles = (loginObj.eventData != null && loginObj.eventData.challengeEventBattles != null) ? loginObj.eventData.challengeEventBattles : new Dictionary<string, GSChallengeEventBattle>();
			GSStaticData<GSChallengeEventBattle>.Fill(challengeBattles);
			var expEvents = (loginObj.eventData != null && loginObj.eventData.expEvents != null) ? loginObj.eventData.expEvents : new Dictionary<string, GSExpEvent>();
			GSStaticData<GSExpEvent>.Fill(expEvents);
			
			// Tutorial checkpoints reached on this device are added as keys with value 1 if the
			// server lacks them; for example, progress 3 adds checkpointKeys[1], [2] and [3], and
			// index 0 is never added.
			int num4 = PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0);
			if (num4 > 0)
			{
				for (int i = 1; i <= num4; i++)
				{
					if (!dictionary3.ContainsKey(IntroTutorialManager.checkpointKeys[i]))
					{
						dictionary3.Add(IntroTutorialManager.checkpointKeys[i], 1);
					}
				}
			}
			string username = loginObj.userData.username;
			// The account ID and password come from BlitzPlayerPrefs, not from userData.userID,
			// and the last argument is null when the reply has no eventData.
			BlitzHelper.currentUser = new LocalUser(BlitzPlayerPrefs.GetInt("userID", 0), username, BlitzPlayerPrefs.GetString("userPass"), exp, currency, dictionary, dictionary2, dictionary3, dictionary5, dictionary4, pvpDefenders, numTrophies, numDailyPvPWins, pvpChestResetTS, activeQuests, shopHeroObj, dailyPiece, newDailyPieces, abGroups, creationTimestamp, loginObj.eventData != null ? loginObj.eventData.challengeEventBattlesRewardsCollected : null);
			ELog.setUserID(BlitzHelper.currentUser.ID);
			// Friendship experience is grouped by classID1 and then classID2; the first entry for
			// a pair sets the value and later ones add to it, so (5,7,10) followed by (5,7,4)
			// gives classFriendships[5][7] = 14.
			if (friendsList != null)
			{
				for (int j = 0; j < friendsList.Length; j++)
				{
					int classID = friendsList[j].classID1;
					int classID2 = friendsList[j].classID2;
					int exp2 = friendsList[j].exp;
					if (BlitzHelper.currentUser.classFriendships.ContainsKey(classID))
					{
						if (BlitzHelper.currentUser.classFriendships[classID].ContainsKey(classID2))
						{
							BlitzHelper.currentUser.classFriendships[classID][classID2] += exp2;
						}
						else
						{
							BlitzHelper.currentUser.classFriendships[classID][classID2] = exp2;
						}
					}
					else
					{
						var dictionary6 = new Dictionary<int, int>
						{
							{
								classID2,
								exp2
							}
						};
						BlitzHelper.currentUser.classFriendships.Add(classID, dictionary6);
					}
				}
			}
			ELog.endTimer("login");
			
			// Set only after currentUser exists, so code checking loggedIn can rely on the user
			// data.
			loggedIn = true;
			
			// The install event is sent only on the login that follows account creation by this
			// instance; a session start is sent on every successful login.
			if (newInstall) { Singleton<AnalyticsManager>.Instance.DoInstall(); }
			
			Singleton<AnalyticsManager>.Instance.DoSessionStart();
			
			// Quests are initialised after currentUser is built; StartScene loads only outside the
			// tutorial and only if it has not already run.
			QuestManager.Instance.Init();
			if (!IntroTutorialManager.isTutorial && !BlitzHelper.startSceneRan) { SceneManager.LoadScene("StartScene"); }
		}
		else if (!loginObj.success && loginObj.code == 4)
		{
			// For error code 4, the error text has every "//" removed and is then parsed as JSON,
			// with nulls ignored, into flareErrorData, which carries a user and a conflictingUser.
			string text4 = loginObj.error.Replace("//", string.Empty);
			JsonSerializerSettings jsonSettings2 = new JsonSerializerSettings();
			jsonSettings2.NullValueHandling = NullValueHandling.Ignore;
			flareErrorData flareParsed = JsonConvert.DeserializeObject<flareErrorData>(text4, jsonSettings2);
		}
		else
		{
			// Any other failed login shows a popup whose only action restarts the game.
			PopupManager.Instance().NewOkayPopup("Connection Issue", "There was an issue connecting to the game server.", delegate
			{
				StartSceneManager.RestartGame();
			});
		}
	}

	// Token: 0x0600000A RID: 10 RVA: 0x00002FD0 File Offset: 0x000011D0
	public void AccountConflictResolved(flareUser chosenUser)
	{
		// The chosen account's platform credentials replace the saved ones, then login is retried
		// with the unchanged userID and userPass plus the resolveConflict flag.
		BlitzPlayerPrefs.SetString("flarePlatformUserID", chosenUser.platformUserId);
		BlitzPlayerPrefs.SetString("flarePass", chosenUser.password);
		AttemptLogin(BlitzPlayerPrefs.GetInt("userID", 0), BlitzPlayerPrefs.GetString("userPass"), true);
	}

	// Token: 0x02000012 RID: 18
	private class newUserLoginObj
	{
		// Token: 0x04000049 RID: 73
		public bool success;

		// Token: 0x0400004A RID: 74
		public int loginType;

		// Token: 0x0400004B RID: 75
		public int userID;

		// Token: 0x0400004C RID: 76
		public string pass;

		// Token: 0x0400004D RID: 77
		public string flarePlatformUserID;

		// Token: 0x0400004E RID: 78
		public string flarePass;

		// Token: 0x0400004F RID: 79
		public string abTest;
	}

	// Token: 0x02000013 RID: 19
	private class flareLoginResponse
	{
		// Token: 0x04000050 RID: 80
		public bool success;

		// Token: 0x04000051 RID: 81
		public int statusCode;

		// Token: 0x04000052 RID: 82
		public string platformUserId;

		// Token: 0x04000053 RID: 83
		public string password;

		// Token: 0x04000054 RID: 84
		public string status;

		// Token: 0x04000055 RID: 85
		public string sessionId;

		// Token: 0x04000056 RID: 86
		public string countryFromIp;
	}

	// Token: 0x02000014 RID: 20
	private class flareErrorData
	{
		// Token: 0x04000057 RID: 87
		public bool success;

		// Token: 0x04000058 RID: 88
		public flareLoginData flare;
	}

	// Token: 0x02000015 RID: 21
	private class flareLoginData
	{
		// Token: 0x04000059 RID: 89
		public string status;

		// Token: 0x0400005A RID: 90
		public string sessionId;

		// Token: 0x0400005B RID: 91
		public string countryFromIp;

		// Token: 0x0400005C RID: 92
		public flareUser user;

		// Token: 0x0400005D RID: 93
		public flareUser conflictingUser;
	}

	// Token: 0x02000016 RID: 22
	public class flareUser
	{
		// Token: 0x0400005E RID: 94
		public string platformUserId;

		// Token: 0x0400005F RID: 95
		public string password;
	}

	// Token: 0x02000017 RID: 23
	private class LoginObj
	{
		// Token: 0x04000060 RID: 96
		public bool success;

		// Token: 0x04000061 RID: 97
		public aUser userData;

		// Token: 0x04000062 RID: 98
		public flareLoginResponse flare;

		// Token: 0x04000063 RID: 99
		public string error = string.Empty;

		// Token: 0x04000064 RID: 100
		public int errorNum;

		// Token: 0x04000065 RID: 101
		public int code;
	    
        /// <summary>
        /// Handed to DBTimeHelper.SetLoginTime on every successful login.
        /// </summary>
        public long DBTime;
	    
	    /// <summary>
	    /// May be null; every read of it in Response_Login checks for null first.
	    /// </summary>
	    public ServerObjects.EventData eventData;
	}

	// Token: 0x02000018 RID: 24
	private class aUser
	{
		// Token: 0x04000066 RID: 102
		public int userID;

		// Token: 0x04000067 RID: 103
		public string username;

		// Token: 0x04000068 RID: 104
		public long exp;

		// Token: 0x04000069 RID: 105
		public Dictionary<int, int> keys;

		// Token: 0x0400006A RID: 106
		public Dictionary<int, Unit> units;

		// Token: 0x0400006B RID: 107
		public Dictionary<int, int> items;

		// Token: 0x0400006C RID: 108
		public Dictionary<int, long> currency;

		// Token: 0x0400006D RID: 109
		public Dictionary<int, Pet> pets;

		// Token: 0x0400006E RID: 110
		public DailyHeroPiece dailyHeroPieces;

		// Token: 0x0400006F RID: 111
		public DailyHeroPieceNew[] dailyHeroPiecesNew;

		// Token: 0x04000070 RID: 112
		public Dictionary<int, DataUsedStamina> stamina;

		// Token: 0x04000071 RID: 113
		public friendsObj[] friends;

		// Token: 0x04000072 RID: 114
		public int[] pvpDefenders;

		// Token: 0x04000073 RID: 115
		public int numTrophies;

		// Token: 0x04000074 RID: 116
		public int pvpDailyWins;

		// Token: 0x04000075 RID: 117
		public long pvpChestResetTS;

		// Token: 0x04000076 RID: 118
		public ActiveQuest[] activeQuests;

		// Token: 0x04000077 RID: 119
		public int[] ABGroups;

		// Token: 0x04000078 RID: 120
		public DailyShopHero dailyShopHero;

		// Token: 0x04000079 RID: 121
		public long creationTimestamp;
		
		public List<string> challengeEventBattleIDsCollected;
	}

	// Token: 0x02000019 RID: 25
	private class friendsObj
	{
		// Token: 0x0400007A RID: 122
		public int classID1;

		// Token: 0x0400007B RID: 123
		public int classID2;

		// Token: 0x0400007C RID: 124
		public int exp;
	}
}
