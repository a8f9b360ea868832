/*
 * Boots the game from the start scene, with Start branching on LoginManager.loggedIn. Before login
 * it fetches endpoint addresses if none are set, sends the user to SocialAccountCheck until
 * check-in is done, then readies the asset bundle managers through doBasicRequirements and opens
 * CustomSettings or LoginScene. After login it repeats the bundle setup only if the static
 * basicReqsDone is false, spawns the intro tutorial, adjusts tutorial keys and runs doOnceOffStuff
 * once per session. Progress is written to the shared LoadingManager as steps finish, rising from
 * 0.02 to 0.43. RestartGame clears the static flags and settings these paths read, so the next
 * pass starts from scratch.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Newtonsoft.Json;

using Core;


using ServerObjects;

using AssetBundles;

public class StartSceneManager : MonoBehaviour {

	public static int m_buildNum = 4814;

	/// <summary>
	/// Copied from Settings.loadCustomSettingsScene in Start; when true, the login flow opens
	/// CustomSettings instead of LoginScene.
	/// </summary>
	private bool loadSettingsScene = false;

	public DebugCanvasManager debugCanvas;

	public BlitzPlayerPrefs.GameMode gameMode;

	public SettingsScriptableObject settings;
	public bool autoLoadDemoBattle;
	/// <summary>
	/// Gates startBattlePressed. In this class it is set true only on the autoLoadDemoBattle path,
	/// and the first press clears it so a battle starts once.
	/// </summary>
	private bool readyToPlay = false;

	/// <summary>
	/// When true, bundles are read from local files under
	/// dataPath/AssetBundles/&lt;manager&gt;/Windows/ instead of from Settings.assetBundleAddress
	/// plus the manager name.
	/// </summary>
	public bool useStreamingAssetBundles;

	public GameObject rockAura;
	/// <summary>
	/// Seconds between the "tap to start" trigger and spawning rockAura; the Battle scene loads 0.5
	/// s after that.
	/// </summary>
	public float rockAuraDelay = 3f;
	public GameObject rockSpiral;
	public Animator rockAnimator;
	public GameObject loadingManager;
	public GameObject introTutorialPrefab;
	public GameObject masterAudioPrefab;

	/// <summary>
	/// Static, so it survives scene reloads and lets the logged-in path skip bundle setup. It is
	/// set at the end of doBasicRequirements and cleared by RestartGame.
	/// </summary>
	private static bool basicReqsDone = false;

	/// <summary>
	/// Callback handed to EndpointManager.Initialize. It fills the static Settings addresses that
	/// Start checks next: an empty serverAddress stops Start. The url argument is only forwarded to
	/// AnalyticsManager.DoEndpoints.
	/// </summary>
	private void InitializeFromEndpoints(string url, EndpointsObject endpointsObj)
	{
		Settings.serverAddress = endpointsObj.gameServer;
		Settings.assetBundleAddress = endpointsObj.assetBundleLocation;
		Settings.jsonAddress = endpointsObj.jsonLocation;
		Settings.enviroment = endpointsObj.enviroment;

		Debug.LogWarning("::::::::::::::::::::: login settings :::::::::::::::::::::");
		Debug.LogWarning(": " + endpointsObj.gameServer);
		Debug.LogWarning(": " + endpointsObj.assetBundleLocation);
		Debug.LogWarning(": " + endpointsObj.jsonLocation);
		Debug.LogWarning(": " + endpointsObj.enviroment);
		Debug.LogWarning("::::::::::::::::::::::::::::::::::::::::::::::::::::::::::");

		// The comparisons are exact and case-sensitive, so only "release", "stable" and "rc" pick
		// those modes. Anything else, including null or "Release", stays Dev.
		BlitzPlayerPrefs.GameMode environmentGameMode = BlitzPlayerPrefs.GameMode.Dev;
		if (endpointsObj.enviroment == "release")
		{
			environmentGameMode = BlitzPlayerPrefs.GameMode.Release;
		}
		else if (endpointsObj.enviroment == "stable")
		{
			environmentGameMode = BlitzPlayerPrefs.GameMode.Stable;
		}
		else if (endpointsObj.enviroment == "rc")
		{
			environmentGameMode = BlitzPlayerPrefs.GameMode.RC;
		}

		BlitzPlayerPrefs.setupGameMode(environmentGameMode);

		Analytics.Instance.UpdateCommonAttribute("environment", endpointsObj.enviroment);
		Analytics.Instance.UpdateCommonAttribute("game_server", endpointsObj.gameServer);
		Analytics.Instance.UpdateCommonAttribute("assetbundle", endpointsObj.assetBundleLocation);

		Debug.Log("Addresses found: " + endpointsObj.gameServer + ", AB location: " + endpointsObj.assetBundleLocation + ", json location: " + endpointsObj.jsonLocation);

		AnalyticsManager.Instance.SetUrl(endpointsObj.analyticsServer);
		AnalyticsManager.Instance.DoEndpoints(url, Settings.assetBundleAddress, endpointsObj.gameServer, Settings.jsonAddress, Settings.enviroment);
	}

	/// <summary>
	/// Lowers the screen resolution only when the native pixel count exceeds the target of
	/// 1280x720, or 1920x1080 at quality level 1. It never raises it. On a non-16:9 screen one side
	/// grows to keep the native shape. If ASPECT_16_9 holds 16/9, a 2400x1080 screen at level 0
	/// gives ratio 1.25 and width ceil(1.25*1280)=1600, so 1600x720. A 2048x1536 screen gives 0.75
	/// and height ceil(720/0.75)=960, so 1280x960.
	/// </summary>
	private void SetResolution()
	{
        int width = 1280;
        int height = 720;
        if (QualitySettings.GetQualityLevel() == 1)
        {
            width = 1920;
            height = 1080;
        }
        var qwerty = "TESTEST Mem: " + SystemInfo.graphicsMemorySize + " Level: " + SystemInfo.graphicsShaderLevel;
        Debug.Log(qwerty);
        if (Screen.width * Screen.height > width * height)
        {
            float ratio = (float)Screen.width / (float)Screen.height;

            // Approximately lets an exact 16:9 screen keep the target size unchanged.
            if (!Mathf.Approximately(ratio, Util.ASPECT_16_9))
            {
                // Stretch to 16:9
                if (ratio > Util.ASPECT_16_9)
                {
                    ratio /= Util.ASPECT_16_9;
                    width = Mathf.CeilToInt((float)(ratio * width));

                    Debug.Log("QualityManager: Stretching horizontally");
                }
                else
                {
                    ratio /= Util.ASPECT_16_9;
                    height = Mathf.CeilToInt((float)((1f / ratio) * height));

                    Debug.Log("QualityManager: Stretching vertically");
                }
            }

            Debug.Log("QualityManager: Setting resolution to " + width + "x" + height + ", native " + Screen.width + "x" + Screen.height);
            // The true argument keeps the game fullscreen at the new size.
            Screen.SetResolution(width, height, true);
        }
    }

	/// <summary>
	/// Called at the end of doBasicRequirements. The quality level must be set before SetResolution
	/// and the frame-rate line, since both read it back. Level 1 caps the rate at 30; other levels
	/// use -1.
	/// </summary>
	private void ApplyQualitySettings()
	{
		string log;
		QualitySettings.SetQualityLevel(GSQuality.GetDeviceQuality(out log));
		Application.targetFrameRate = QualitySettings.GetQualityLevel() == 1 ? 30 : -1;

		// Screen res.
		SetResolution();

		// Anti - Aliasing
		QualitySettings.antiAliasing = 0;

		Debug.Log("StartSceneManager.Start: Set quality level to " + QualitySettings.GetQualityLevel() + ".\n" +
			log + "\nModel Name: \"" + SystemInfo.deviceModel + "\"\nGPU Name: \"" + SystemInfo.graphicsDeviceName + "\"");
	}

    IEnumerator Start()
    {
        Debug.LogWarning("StartScene scene loaded");
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Set on iOS at the very top, so it is in place before any later step in this method
            // runs.
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

		Input.multiTouchEnabled = false;

		LocalNotificationManager.Instance.ClearNotificationQueue();

		if (!LoginManager.loggedIn)
		{

            // An empty serverAddress means a first launch or a RestartGame, which nulls it, so
            // endpoints are fetched only then.
            if (string.IsNullOrEmpty(Settings.serverAddress))
			{
				// The LoadingManager is kept across scenes with DontDestroyOnLoad; this check
				// stops a second copy when the scene is entered again.
				var preExistingLoadingManager = FindObjectOfType<LoadingManager>();
				if (preExistingLoadingManager == null)
				{
					var loadingManagerGO = GameObject.Instantiate(loadingManager);
					DontDestroyOnLoad(loadingManagerGO);
				}
				LoadingManager.Instance.progress = 0.02f;
				yield return null;
				// Waits for any fade to finish before progress is advanced.
				while (LoadingManager.Instance.isFading)
				{
					yield return null;
				}
				LoadingManager.Instance.progress = 0.03f;
				yield return null;
				yield return EndpointManager.Instance.Initialize(InitializeFromEndpoints);
				LoadingManager.Instance.progress = 0.04f;
				yield return null;

				// If the endpoint callback left serverAddress empty, the coroutine stops here with
				// no retry, and the scene stays as it is.
				if (string.IsNullOrEmpty(Settings.serverAddress))
				{
					yield break;
				}

				LoadingManager.Instance.progress = 0.05f;
				yield return null;
			}

			bool doSocialCheck = true;
			if (doSocialCheck && !SingletonWithoutMonoBehaviour<SocialManager>.Instance.userCheckinDone)
			{

				// Loading another scene ends this flow; nothing after this point runs on this
				// pass.
				SceneManager.LoadScene("SocialAccountCheck");


				yield break;
			}
			else
			{

				// The key is created once with 1 and not overwritten in this class, so a value
				// already stored is kept.
				if (!PlayerPrefs.HasKey("devStart_newUser"))
				{
					PlayerPrefs.SetInt("devStart_newUser", 1);
				}


				BlitzHelper.internalVersion = settings.internalGameVersion.ToString();

				LoadingManager.Instance.ShowBigLoad(null, 0.06f, null);
				LoadingManager.Instance.progress = 0.07f;
				yield return null;

				LoadingManager.Instance.progress = 0.08f;
				yield return null;



				loadSettingsScene = Settings.loadCustomSettingsScene;


				readyToPlay = false;

				// Kept across scene loads so the audio object outlives the move to the login or
				// settings scene.
				var masterAudioGO = GameObject.Instantiate(masterAudioPrefab);
				DontDestroyOnLoad(masterAudioGO);

				LoadingManager.Instance.progress = 0.1f;
				yield return null;

				yield return doBasicRequirements();

                // The demo path stays in this scene with readyToPlay true, waiting for
                // startBattlePressed.
                if (autoLoadDemoBattle)
				{
					readyToPlay = true;
					yield break;
				}
				if (loadSettingsScene)
				{
					yield return new WaitForSeconds(0.5f);

					SceneManager.LoadScene("CustomSettings");
				}
				else
				{
					SceneManager.LoadScene("LoginScene");
				}
				yield break;
			}
		}
		else
		{

            // Remains 0 when both setup steps already ran this session. Otherwise it becomes 0.34,
            // then 0.43, and the last value reached is passed to MarkPartialProgress.
            float partialProgress = 0;

			if (!basicReqsDone)
			{
				yield return doBasicRequirements();
				partialProgress = 0.34f;
			}

			bool introTakeOver = false;

			var introGO = GameObject.Instantiate(introTutorialPrefab);

			introTakeOver = true;

			//cheat so that we can select the story line in new world
			if (PlayerPrefs.HasKey("devStart_newUser") && PlayerPrefs.GetInt("devStart_newUser") == 1 &&
				PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0)
			{
				// The value returned by ExpToLevel(5) is sent as experience for the user.
				int LevelFive = (int)DB.AccountLevelDB.ExpToLevel(5);
				ServerManager.Instance.SendMSG_giveUserExp(LevelFive);

				// Collects the winKey of each battle whose mapID is 2000. addKeys is sent only
				// when at least one is found, so no empty array goes out.
				var keys = new List<int>();
				foreach (var battle in DB.BattleDB.GetAllBattles().Values)
				{
					if (battle.mapID == 2000)
					{
						keys.Add(battle.winKey);
					}
				}
				if (keys.Count > 0)
				{
					ServerManager.Instance.SendMSG_addKeys(keys.ToArray(), true);
				}
			}

			// Marks the tutorial complete when devStart_doIntro is 0 and the user lacks the
			// KEY_TUTORIAL_END_1 key.
			if (PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0 &&
				!BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1))
			{

				TutorialProgressManager.tutorialCompleted();
			}

            ELog.startTimer("onceOffStuff");
            
			// startSceneRan limits doOnceOffStuff to one run per session; it is set just below and
			// reset by RestartGame.
			if (!BlitzHelper.startSceneRan)
			{
				yield return StartCoroutine(doOnceOffStuff());
				partialProgress = 0.43f;
			}

			ELog.endTimer("onceOffStuff");

			Resources.UnloadUnusedAssets();

			BlitzHelper.startSceneRan = true;

			LoadingManager.Instance.MarkPartialProgress(partialProgress);

			if (!introTakeOver)
			{
				ELog.startTimer("villageLoad");
				SceneManager.LoadScene("Village");
			}

			yield return null;
		}
    }

	/// <summary>
	/// Runs in three phases over the three managers: point each at its bundle source and fetch
	/// sizes and prefabs; initialise each manifest; preload bindata. Progress starts at 0.19. Six
	/// callbacks add 0.01 each (0.25) and three manifests add 0.01 each (0.28). The preload then
	/// runs from 0.30 to 0.33, followed by 0.33 and 0.34.
	/// </summary>
	IEnumerator doBasicRequirements()
	{

		float progress = 0.19f;
		LoadingManager.Instance.progress = progress;

		string[] managers = new string[]{
            "environments",
			"menus",
			"characters"
		};

		int sizesComplete = 0;
		int prefabsComplete = 0;

		foreach (var manager in managers)
		{
			if (useStreamingAssetBundles)
			{
				AssetBundleManager.getInstance(manager).SetSourceAssetBundleDirectory("file://" + Application.dataPath + "/AssetBundles/" + manager + "/Windows/");
			}
			else
			{
                var location = Settings.assetBundleAddress + manager;
                AssetBundleManager.getInstance(manager).SetSourceAssetBundleURL(location);
			}

            // The callbacks may fire on later frames. They bump counters captured by the lambdas,
            // which the loop below polls; if one never fires, that loop keeps waiting.
            AssetBundleManager.getInstance(manager).GetSizes(() => { sizesComplete++; progress += 0.01f; LoadingManager.Instance.progress = progress; });
            AssetBundleManager.getInstance(manager).GetPrefabs(() => { prefabsComplete++; progress += 0.01f; LoadingManager.Instance.progress = progress; });
		}

		while (sizesComplete < managers.Length || prefabsComplete < managers.Length)
		{
			yield return null;
		}

		bool wasError;
		foreach (var manager in managers)
		{
			
			wasError = false;

			// The error lambda sets the captured wasError, checked once the request coroutine
			// finishes. A null request means nothing to wait for.
			var request = AssetBundleManager.getInstance(manager).Initialize((error) =>
			{
				PopupManager.Instance().NewOkayPopup("Connection Issue", "Unable to download assets.  Please ensure you are connected and try again later.", ()=> { RestartGame(); });
				Debug.LogError("StartScene: error downloading asset bundle manifest: " + error);
				wasError = true;
			});
			if (request != null)
				yield return StartCoroutine(request);

			// After an error the coroutine waits without end. RestartGame, run from the popup's
			// OK, stops all coroutines and ends it.
			if (wasError)
			{
				while (true)
				{
					yield return null;
				}
			}

			// In simulation mode the wait for a manifest object is skipped.
			if (!AssetBundleManager.getInstance(manager).allowSimulation)
			{
				while (AssetBundleManager.getInstance(manager).AssetBundleManifestObject == null)
				{
					yield return null;
				}
			}

            AssetBundleManager.getInstance(manager).UnloadAllExcept
                (new List<string>() {
                    "menus;bindata"
                }, false);

            progress += 0.01f;
            LoadingManager.Instance.progress = progress;
		}

        ELog.startTimer("preload AssetBundles");
        AssetBundleManager.GetAssetBundle("bindata", null);
        // The count is read once before the loop and used as the base for the fraction of
        // downloads finished.
        int startingAssetBundleDownloadsInProgress = ABM.Instance.getNumDownloadsInProgress();
        while (ABM.Instance.areDownloadsInProgress())
        {
            ABM.Instance.unloadAllAssetBundlesExcept
                (new List<string>() {
                        "menus;bindata"
                    }, false);

            int currentDownloads = ABM.Instance.getNumDownloadsInProgress();
            // With 4 downloads at the start and 1 left, pct is 0.75 and progress is 0.3 + 0.0225 =
            // 0.3225.
            float pct = (startingAssetBundleDownloadsInProgress * 1.0f - currentDownloads * 1.0f) /
                (startingAssetBundleDownloadsInProgress * 1.0f);
            LoadingManager.Instance.progress = 0.3f + 0.03f * pct;
            yield return null;
        }
        ELog.endTimer("preload AssetBundles");

		LoadingManager.Instance.progress = 0.33f;
		yield return null;

		DB.ClassDB.init();

		LoadingManager.Instance.progress = 0.34f;
		yield return null;
		ApplyQualitySettings();

		// Set only when every phase above has been reached, so an early stop leaves it false.
		basicReqsDone = true;
	}

	/// <summary>
	/// Runs once per session, after doBasicRequirements. When D.dcm is null this scene's
	/// debugCanvas is initialised; otherwise this scene's copy is destroyed. The DB inits follow in
	/// a fixed order, with progress moving from 0.35 to 0.43.
	/// </summary>
	IEnumerator doOnceOffStuff()
	{

        LocalNotificationManager.Instance.RequestPermission();

        // Init DOTween
        DG.Tweening.DOTween.Init();


		LoadingManager.Instance.progress = 0.35f;

		if (D.dcm == null)
		{
			debugCanvas.init();
			D.LogToScreen("debug box initialized");
		}
		else
		{
			Destroy(debugCanvas.gameObject.gameObject);
		}

		DB.BattleDB.init();

		LoadingManager.Instance.progress = 0.40f;
		DB.CraftingDB.init();
        
		LoadingManager.Instance.progress = 0.41f;
        DB.StoryDB.Init();

        LoadingManager.Instance.progress = 0.42f;

    	Singleton<BackgroundDownloadQueue>.Instance.Init();

		LoadingManager.Instance.progress = 0.43f;

        yield return null;
    }

	/// <summary>
	/// Builds BattleInitData from the preset JSON, using map 1. Wave keys are sorted as integers so
	/// the order of dictionary keys does not matter: keys 0, 1, 2 fill enemies[0], [1], [2].
	/// </summary>
	public void startBattlePressed()
	{
		if (!readyToPlay)
			return;

		readyToPlay = false;

		List<Character> party = JsonConvert.DeserializeObject<List<Character>>(getHeroPreset());
		Dictionary<int, List<Character>> wavesRaw = JsonConvert.DeserializeObject<Dictionary<int, List<Character>>>(getEnemyPreset());

		BattleInitData.mapID = 1;
		BattleInitData.heroes = party.ToArray();
		BattleInitData.enemies = new List<Character[]>();
        List<int> waveIDs = wavesRaw.Keys.ToList();
        waveIDs.Sort();
        foreach (var waveID in waveIDs)
        {
            BattleInitData.enemies.Add(wavesRaw[waveID].ToArray());
        }

		// Plays the animation, then startAura waits rockAuraDelay plus 0.5 s before loading
		// Battle.
		rockAnimator.SetTrigger("tap to start");

		StartCoroutine(startAura());
	}

	IEnumerator startAura()
	{
		yield return new WaitForSeconds(rockAuraDelay);
		GameObject.Instantiate(rockAura);
		yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene("Battle");
	}

    /// <summary>
    /// A JSON object keyed by wave number; each value is a list of Character objects.
    /// </summary>
    public string getEnemyPreset()
    {
        return "{\"0\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Blob 2\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":25,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"1\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Evil Barb\",\"classID\":5,\"maxHP\":35,\"speed\":10,\"skillIDs\":[5],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":20,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"2\":[{\"name\":\"Sand Golem\",\"classID\":13,\"maxHP\":80,\"speed\":10,\"skillIDs\":[1],\"id\":0,\"passiveIDs\":[],\"isBoss\":true}]}";
    }

    /// <summary>
    /// A JSON array of Character objects deserialized as the party.
    /// </summary>
    public string getHeroPreset()
    {
        return "[{\"name\":\"Bear\",\"classID\":10,\"maxHP\":100,\"speed\":10,\"skillIDs\":[10,11],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Ivy Druid\",\"classID\":3,\"maxHP\":100,\"speed\":10,\"skillIDs\":[12,14],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Barbarian\",\"classID\":1,\"maxHP\":100,\"speed\":10,\"skillIDs\":[9,2],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]";
    }

    /// <summary>
    /// Static so the error popup's lambda can call it. Coroutines are stopped first, so waiting
    /// loops such as the one in doBasicRequirements end. Statics and Settings are then cleared, so
    /// the next Start fetches endpoints and repeats bundle setup. Finally objects are destroyed and
    /// real_start_scene loads.
    /// </summary>
    public static void RestartGame()
    {
		Debug.Log("-------------RESETTING THE GAME-------------");
		foreach(var mb in FindObjectsOfType<MonoBehaviour>())
		{
			mb.StopAllCoroutines();
		}
		LoginManager.loggedIn = false;
		BlitzHelper.startSceneRan = false;
		
		basicReqsDone = false;


		ServerManager.Instance.ClearData();
		Settings.assetBundleAddress = null;
		Settings.jsonAddress = null;
        // defaulted language to EN since certain situations will be started where the default ends up with a null language value
        Settings.language = "EN";
		Settings.loadCustomSettingsScene = false;
		Settings.serverAddress = null;
		DG.Tweening.DOTween.KillAll(true);
        DG.Tweening.DOTween.Clear(true);
		IntroTutorialManager.checkpointsCleared = 0;
		DBTimeHelper.initialized = false;

        AssetBundleManager.Reset();
        BattleInitData.Reset();
        BattleOverData.Clear();


        // reset all singletons
        FindObjectsOfType<Singleton>().ToList().ForEach(s => s.Reset());


		// This also removes objects kept with DontDestroyOnLoad, such as the LoadingManager and
		// audio object. Only objects carrying an ELog component stay.
		foreach (var go in FindObjectsOfType<GameObject>())
		{
            if (go.GetComponent<ELog>() == null)
            {
                Destroy(go);
            }
		}
		Resources.UnloadUnusedAssets();
		System.GC.Collect();


		SceneManager.LoadScene("real_start_scene");

    }

	

}
