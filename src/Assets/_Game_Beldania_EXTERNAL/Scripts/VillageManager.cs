/*
 * Runs the village scene: it downloads its asset bundles, loads menus on demand, decides which
 * menu to show first after a load or a battle, and keeps the village HUD in step with the game's
 * managers. Each menu is a prefab named after its MenuType. It is fetched through the ABM
 * singleton, instantiated inactive under one of three parents, and stored in m_GameMenus at the
 * index of its enum value. Closing a menu destroys it and unloads its bundle, except the hero
 * summoner, which is loaded once in Start and only hidden. Start sets m_VillageReady last, and the
 * button handlers, IsLoaded and the level-up check in Update all wait on that flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALBEVIK;
using ZendaTra;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//This class handle assets and menus loading
public class VillageManager : MonoBehaviour
{

    //Menu parents
    public Transform m_MenuParent;
    /// <summary>
    /// Menus listed in POPUP_MENUS are parented here, menus in OVERLAY_MENUS under m_OverlayParent,
    /// and every other menu under m_MenuParent (see InstantiateMenu).
    /// </summary>
    public Transform m_PopupParent;
    public Transform m_OverlayParent;

    //Animations
    public Transform m_HeroModelAnchor;

    //hero windows
    public MapHeroWindows m_MapHeroWindows;
    public DailyRewardsHeroWindow m_DailyRewardsHeroWindow;
    public ShopPackPreviewHeroWindow m_ShopPreviewHeroWindow;

    //Assets
    public SummonKeyNotifier m_SummonAlertKey;
    public Transform m_CharacterCamera;

    public GameObject m_TargetCoin;
    public GameObject m_TargetCrown;
    public GameObject m_TargetQuickLoot;
    public GameObject m_TargetStamina;
    public GameObject bottomUI;

    public GameObject m_DarkSummonBG;

    /// <summary>
    /// Static backing for Instance. It is assigned only in Start after the bundle downloads finish,
    /// so Instance is null during the download phase, and OnDestroy sets it back to null.
    /// </summary>
    static VillageManager instance = null;

    /// <summary>
    /// Start waits on its InstantiateAssets, and Update shows or hides its m_VillageModel every
    /// frame.
    /// </summary>
    public VillageModelAssetHandler m_assetHandler;


    public IdleCharacterManager m_IdleCharacterManager;

    public menu_VillageMain m_villageMain;

    [SerializeField] menu_VillageTop topBarMenu;
    [SerializeField] GameObject topBar2;
    public Canvas mainCanvas;

    /// <summary>
    /// SetBottomVisible toggles this box except during the tutorial while a subMenu_HeroPicker
    /// exists.
    /// </summary>
    public GameObject m_SummonerClickBox;

    //cameras
    public Camera villageCamera;
    public Camera summonCamera;
    public Camera fxCamera;
    public SpriteRenderer cameraCoverSprite;

    public Button m_ButtonWorld;
    public Button m_ButtonHeroes;
    public Button m_ButtonSummon;
    public Button m_ButtonStore;
    public Button m_ButtonArena;
    public Button m_ButtonQuests;

    /// <summary>
    /// Set true only at the very end of Start, after any startup menus have been resolved. Until
    /// then every Button* handler returns early, IsLoaded reports false even for a menu already in
    /// m_GameMenus, and Update skips the level-up check.
    /// </summary>
    public bool m_VillageReady = false;

    public TrackingBadgeListController m_TrackingBadgeList;

    public bool hasSeenRateUsThisSession;

    /// <summary>
    /// One slot per MenuType, indexed by (int)value, and a null slot means the menu is not loaded.
    /// The indexing works because the enum assigns no explicit values, so the values run 0..N-1.
    /// Awake resizes the array from the empty initial one.
    /// </summary>
    GameMenu[] m_GameMenus = new GameMenu[0];
    /// <summary>
    /// Menus with a load in flight. LoadMenu adds an entry before requesting the prefab and removes
    /// it in the prefab callback, and the waiters poll this list each frame.
    /// </summary>
    List<MenuType> m_LoadingMenus = new List<MenuType>();

    /// <summary>
    /// ToString() of each member is used as the prefab name passed to GetPrefabAsync, the bundle
    /// key passed to unloadPrefabsAssetBundle, and the download list built in Start. Renaming a
    /// member therefore changes which asset is requested.
    /// </summary>
    public enum MenuType
    {
        Menu_None,
        Menu_HeroSummoner,
        Menu_HeroCollection,
        Menu_HeroVault,
        Menu_Options,
        Menu_Options02,
        Menu_Shop,
        Menu_Mine,
        Menu_UserLevelPopup,
        Menu_Pvp,
        Menu_PvpMatchFound,
        Menu_PvpMatchFoundOLD,
        Menu_PvpBattleLogs,
        Menu_PvpBattleStats,
        Menu_PvpLeaderboard,
        Menu_HeroGrid,
        Menu_OutOfResources, //name left over from when this had multiple resources to check for. if we need to split this up in the future that should be easy to do.
        Menu_Map,
        Menu_Mail,
        Menu_DailyQuests,
        Menu_AccountName,
        Menu_EventChallenge,
        Menu_DailyRewards,
        Menu_ReceiveRewards,
        Menu_IAPOffer,
        Menu_ShowRewards,
        Menu_ShopPackPreview,
        Menu_OutOfPVEStamina,
        menu_PvpVersusMenu,
        Menu_OutOfCoins,
        Menu_OutOfCrowns,
        Menu_OutOfKitsuneChips,
    }

    //Can be used to loop through all MenuType values
    public static readonly MenuType[] ALL_MENU_TYPES = System.Enum.GetValues(typeof(MenuType)) as MenuType[];

    /// <summary>
    /// Update hides the village model while any of these menus is active in the hierarchy.
    /// </summary>
    private static readonly MenuType[] HIDE_VILLAGE_MODEL_MENUS = new MenuType[]
	{
        MenuType.Menu_HeroCollection,
        MenuType.Menu_Shop,
        MenuType.Menu_Pvp,
		MenuType.Menu_HeroGrid,
		MenuType.Menu_Map,
		MenuType.Menu_PvpMatchFound,
        MenuType.menu_PvpVersusMenu,
    };
    /// <summary>
    /// InstantiateMenu checks this list before OVERLAY_MENUS, so a type listed in both would go
    /// under the popup parent.
    /// </summary>
    private static readonly List<MenuType> POPUP_MENUS = new List<MenuType>()
    {
        MenuType.Menu_UserLevelPopup,
    };
    private static readonly List<MenuType> OVERLAY_MENUS = new List<MenuType>()
	{
		MenuType.Menu_OutOfResources,
        MenuType.Menu_OutOfPVEStamina,
        MenuType.Menu_OutOfCoins,
        MenuType.Menu_OutOfCrowns,
        MenuType.Menu_OutOfKitsuneChips,
	};
    /// <summary>
    /// For these menus LoadMenu shows the small loading screen and waits for its fade before
    /// fetching the prefab, unless showSmallLoad is false.
    /// </summary>
    private static readonly List<MenuType> SHOW_LOADING_MENUS = new List<MenuType>()
    {
        MenuType.Menu_Shop,
        MenuType.Menu_HeroGrid,
        MenuType.Menu_Map,
    };

    /// <summary>
    /// Static, so it outlives this component. It stays true until the first VillageManager is
    /// destroyed and then reads false for every later village load.
    /// </summary>
    static bool firstSessionVillageLoad = true;
    /// <summary>
    /// Static guard that limits the new-buyer pack preview in Start to one showing while the static
    /// keeps its value.
    /// </summary>
    static bool newBuyerPackShown = false;
    public static VillageManager Instance { get { return instance; } }
    public bool IsFirstVillageLoad { get { return firstSessionVillageLoad; } }

    /// <summary>
    /// Sizes the menu array and holds sprite swaps until Start has downloaded the bundles. It also
    /// clears the static levelupChecked so each new village instance runs the level-up check again.
    /// </summary>
    void Awake()
    {
        m_GameMenus = new GameMenu[ALL_MENU_TYPES.Length];
        SpriteSwapper.s_DelaySwap = true;

        // Make sure all hero window are disabled when we first enter the village
        m_MapHeroWindows.gameObject.SetActive(false);
        m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        m_ShopPreviewHeroWindow.gameObject.SetActive(false);

        levelupChecked = false;
    }

    public bool IsReady()
    {
        return m_VillageReady;
    }

    /// <summary>
    /// Returns false before the village is ready even when the slot is filled. During Start,
    /// LoadMenu therefore treats every menu as not yet loaded.
    /// </summary>
    public bool IsLoaded(MenuType menuType)
    {
        return m_VillageReady && null != GetMenu(menuType);
    }

    public bool IsLoading(MenuType menuType)
    {
        return m_LoadingMenus.Contains(menuType);
    }

    /// <summary>
    /// True when no loaded menu is active, and a hidden summoner counts as closed. Empty slots are
    /// skipped.
    /// </summary>
    public bool AtVillageHome()
    {
        foreach (GameMenu menu in m_GameMenus)
        {
            if (null != menu && menu.gameObject.activeInHierarchy)
                return false;
        }
        return true;
    }

    public bool IsMenuOpen(MenuType menuType)
    {
        return null != GetMenu(menuType) && GetMenu(menuType).gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Returns null for a menu that is not loaded. Every MenuType maps to a valid index once Awake
    /// has sized the array.
    /// </summary>
    public GameMenu GetMenu(MenuType menuType)
    {
        return m_GameMenus[(int)menuType];
    }

    /// <summary>
    /// The direct cast throws InvalidCastException if the stored menu is not a T. An empty slot
    /// returns null.
    /// </summary>
    public T GetMenu<T>(MenuType menuType) where T : GameMenu
    {
        return (T)m_GameMenus[(int)menuType];
    }

    /// <summary>
    /// The coroutine runs on this MonoBehaviour, so Unity stops it if this component is disabled or
    /// destroyed.
    /// </summary>
    public void OpenMenuAsync(MenuType menuType)
    {
        StartCoroutine(OpenMenu(menuType));
    }

    public void OpenMenuAsync<T>(MenuType menuType, System.Action<T> setupCall) where T : GameMenu
    {
        StartCoroutine(OpenMenu<T>(menuType, setupCall));
    }

    /// <summary>
    /// A menu that is not loaded is ignored. Audio always returns to the village state. The
    /// summoner is only deactivated because mHeroSummonerMenu and ButtonSummoner keep using the
    /// instance created in Start. Any other menu is destroyed and its bundle unloaded, so reopening
    /// it loads it again.
    /// </summary>
    public void CloseMenu(MenuType menuType)
    {
        GameMenu menu = GetMenu(menuType);

        if (null == menu)
            return;
        Debug.LogWarning("CLOSE MENU: " + menuType);

        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE);

        menu.OnMenuClose();
        if (menuType == MenuType.Menu_HeroSummoner)
        {
            menu.gameObject.SetActive(false);
        }
        else
        {
            UnloadMenu(menuType);
        }
    }

    /// <summary>
    /// Start calls this for every MenuType while the slots are still empty, so in that case it only
    /// unloads bundles. The bundle unload and UnloadUnusedAssets run whether or not a menu was
    /// present.
    /// </summary>
    public void UnloadMenu(MenuType menuType)
    {
        //Nothing to unload for Menu_None
        if (menuType == MenuType.Menu_None)
            return;

        //To unload an asset bundle we need to do these steps
        //1.) Destroy all the objects that uses it
        //2.) Set all variable pointers to those objects to null
        //3.) Run UnloadUnusedAssets
        //4.) Unload the asset bundle


        if (m_GameMenus[(int)menuType] != null)
        {
            // Destroy takes effect at the end of the frame. Clearing the slot on the next line
            // makes GetMenu and IsLoaded report "not loaded" immediately.
            GameObject.Destroy(m_GameMenus[(int)menuType].gameObject);
            m_GameMenus[(int)menuType] = null;
        }

        // Called for Menu_None is excluded above. For every other type it runs even when no menu
        // was destroyed.
        Singleton<ABM>.Instance.unloadPrefabsAssetBundle(menuType.ToString());
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads the menu without opening it, then passes it to call.
    /// </summary>
    public void CallMenuFunctionAsync<T>(MenuType menuType, System.Action<T> call) where T : GameMenu
    {
        StartCoroutine(CallMenuFunction<T>(menuType, call));
    }

    public void LoadMenuAsync(MenuType menuType)
    {
        StartCoroutine(LoadMenu(menuType));
    }

    /// <summary>
    /// After loading, an empty slot means the prefab was not delivered or had no GameMenu. In that
    /// case a fatal popup is shown whose OK button restarts the game, and the menu is not opened.
    /// </summary>
    IEnumerator OpenMenu(MenuType menuType)
    {
        yield return LoadMenu(menuType);
        if (null == GetMenu(menuType))
        {
            PopupManager.Instance().NewOkayPopup("Fatal Error", string.Format("Failed loading menu {0}.", menuType.ToString()),
                () => { StartSceneManager.RestartGame(); });
            yield break;
        }

        GetMenu(menuType).OpenMenu();
    }

    /// <summary>
    /// setupCall runs after OpenMenu, on a menu that is already open. It is skipped when either the
    /// callback or the menu is null.
    /// </summary>
    IEnumerator OpenMenu<T>(MenuType menuType, System.Action<T> setupCall) where T : GameMenu
    {
        yield return OpenMenu(menuType);

        if (null != setupCall && null != GetMenu<T>(menuType))
            setupCall(GetMenu<T>(menuType));
    }

    /// <summary>
    /// Unlike OpenMenu this does not check the slot, so call receives null if loading failed.
    /// </summary>
    IEnumerator CallMenuFunction<T>(MenuType menuType, System.Action<T> call) where T : GameMenu
    {
        yield return LoadMenu(menuType);
        call(GetMenu<T>(menuType));
    }

    /// <summary>
    /// Concurrent requests share one load: a second caller for the same type just waits on
    /// m_LoadingMenus and returns. The input blocker is enabled here and disabled in the prefab
    /// callback. That callback runs the Remove and Disable steps even when instantiation failed, so
    /// a failed load still ends the wait and releases input.
    /// </summary>
    IEnumerator LoadMenu(MenuType menuType, bool showSmallLoad = true)
    {
        if (IsLoaded(menuType) || IsLoading(menuType))
        {
            yield return WaitForMenuLoad(menuType);
            yield break;
        }
        m_LoadingMenus.Add(menuType);

        LoadingManager.Instance.EnableInputBlocker();

        if (SHOW_LOADING_MENUS.Contains(menuType) && showSmallLoad)
        {
            // The 0.8f argument is passed through to ShowSmallLoad. The loop then waits until
            // isFading turns false before continuing.
            LoadingManager.Instance.ShowSmallLoad(0.8f);
            while (LoadingManager.Instance.isFading)
                yield return null;
        }

        // Waits for every download the ABM singleton reports as in progress, not just this menu's
        // bundle.
        while (Singleton<ABM>.Instance.areDownloadsInProgress() == true)
        {
            yield return null;
        }


        Singleton<ABM>.Instance.GetPrefabAsync(menuType.ToString(),
        (GameObject menuPrefab) =>
        {
            var gameMenu = InstantiateMenu(menuPrefab, menuType);
            if (null != gameMenu)
                m_GameMenus[(int)menuType] = gameMenu;

            m_LoadingMenus.Remove(menuType);

            LoadingManager.Instance.DisableInputBlocker();
            // Each menu load overwrites the analytics area with the menu name, and Start sets it
            // back to "village" after its startup loads.
            Singleton<AnalyticsManager>.Instance.area = menuType.ToString();
        });

        // Ends when the callback above removes the entry.
        while (m_LoadingMenus.Contains(menuType))
        {
            yield return null;
        }

    }

    IEnumerator WaitForMenuLoad(MenuType menuType)
    {
        while (IsLoading(menuType))
            yield return null;
    }

    /// <summary>
    /// The prefab is deactivated before cloning, so the clone starts inactive and its scripts'
    /// Awake and OnEnable wait until something activates it. SetParent with worldPositionStays
    /// false keeps the prefab's local layout under the chosen parent.
    /// </summary>
    GameMenu InstantiateMenu(GameObject menuPrefab, MenuType menuType)
    {
        if (null == menuPrefab)
            return null;

        menuPrefab.SetActive(false);
        GameObject menuObject = GameObject.Instantiate(menuPrefab);

        // Determine parent
        if (POPUP_MENUS.Contains(menuType))
            menuObject.transform.SetParent(m_PopupParent, false);
        else if (OVERLAY_MENUS.Contains(menuType))
            menuObject.transform.SetParent(m_OverlayParent, false);
        else
            menuObject.transform.SetParent(m_MenuParent, false);

        GameMenu gameMenu = menuObject.GetComponent<GameMenu>();
        if (null == gameMenu)
        {
            // A null return here leaves the slot empty, which OpenMenu turns into the fatal popup.
            Debug.LogError(string.Format("VillageManager.InstantiateMenu: There is no GameMenu component on {0}.", menuObject.name));
            return null;
        }
        // Stores the menu's own slot on it.
        gameMenu.m_MenuType = menuType;

        return gameMenu;
    }

    /// <summary>
    /// Loading progress runs in steps: downloads fill 0 to 0.7, then 0.75, 0.77, 0.8, 0.85 and
    /// 0.95. For example, a download progress of 0.5 shows 0.5 * 0.7 = 0.35.
    /// </summary>
    IEnumerator Start()
    {
        m_VillageReady = false;
        LoadingManager.Instance.progress = 0;

        // Download any applicable village assetBundles
        HashSet<string> assetBundlesToDownload = new HashSet<string>()
        {
            "sprite_hero_bundle",
            "sprite_storyavatar_bundle",
            "sprite_background_bundle",
            "sprite_property_bundle",
            "sprite_itemandcurrency_bundle",
            "sprite_skill_bundle",
            "shared_ui",
            "shared_menus_village",
            "sprite_storeicon_bundle",
            "sprite_healthbars_bundle",
            "sprite_pet_bundle",
            "prefab_summonkeys",
            "event_challenge",
        };

        // Download any applicable village prefabs
        List<string> prefabsToDownload = new List<string>(); 
        // Every MenuType name and the village main prefab are mapped to their bundle names. The
        // HashSet drops bundles already in the fixed list above.
        foreach (MenuType menuType in ALL_MENU_TYPES)
            prefabsToDownload.Add(menuType.ToString());
        prefabsToDownload.Add("Village03_Main");
        foreach (string assetBundleName in Singleton<ABM>.Instance.GetAssetBundleNamesForPrefabNames(prefabsToDownload, true))
            assetBundlesToDownload.Add(assetBundleName);


        yield return Singleton<ABM>.Instance.batchDownloadAssetBundlesCoroutine(
            assetBundlesToDownload.ToList(),
            (float progress) => { LoadingManager.Instance.progress = progress * 0.7f; });

        // Unloads every menu bundle right after the batch download, while the menu slots are still
        // empty.
        foreach (MenuType menu in ALL_MENU_TYPES)
            UnloadMenu(menu);

        LoadingManager.Instance.progress = 0.75f;

        // This is very important way up here because its used in alot of places
        SpriteSwapper.s_DelaySwap = false;
        instance = this;
        // Unity finishes SceneManager.LoadScene on the next frame, so the rest of this coroutine
        // still runs until its next yield.
        if (BlitzHelper.startSceneRan == false)
        {
            SceneManager.LoadScene("StartScene");
        }

        // OnDestroy removes each of these handlers. The direct calls below push the current totals
        // once, because CurrencyUpdated reads CurrencyManager and ignores its arguments.
        CurrencyManager.OnCurrencyUpdate += this.CurrencyUpdated;
        LevelManager.OnLevelUpdate += this.lvlUpdated;
        StaminaManager.OnStaminaUpdate += this.staminaUpdated;
        UnitManager.OnUnitsUpdate += this.unitsUpdated;
        ItemManager.OnItemsUpdate += this.itemsUpdated;

        QuickLootStaminaManager.OnQuickLootStaminaUpdate += this.quicklootStaminaUpdated;
        CurrencyUpdated(0, 0, null);
        itemsUpdated(null, null);
        LoadingManager.Instance.progress = 0.77f;

        ELog.startTimer("village load assets");
        yield return m_assetHandler.InstantiateAssets();
        ELog.endTimer("village load assets");
        LoadingManager.Instance.progress = 0.8f;

        //prewarm the summon menu
        yield return LoadMenu(MenuType.Menu_HeroSummoner);
        LoadingManager.Instance.progress = 0.85f;
        // The summoner menu was only loaded, not opened, so it stays inactive until ButtonSummoner
        // shows it. This cached reference stays valid because CloseMenu never destroys the
        // summoner.
        mHeroSummonerMenu = GetMenu<menu_HeroSummoner>(MenuType.Menu_HeroSummoner);

        mHeroSummonerMenu.Initialize();
        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE);

        // IMPORTANT: aMenuWasOpened should be false by default and only when a
        // more important menu is being opened should this be set to true. (i.e.
        // EventChallengeMenu -> DailyRewardsMenu -> VillageMap).
        bool aMenuWasOpened = false;

        //check to see if battle over was a story battle, if so open map
        if (!aMenuWasOpened && BattleInitData.GetLastBattleID() > 0 && !IntroTutorialManager.isTutorial)
        {
            //Check if battle was an event battle
            if (ChallengeEvent.currentEvent != null)
            {
                if (ChallengeEvent.currentEvent.battles.Any(x => x.battleID == BattleInitData.GetLastBattleID()))
                {
                    aMenuWasOpened = true;
                    Instance.OpenMenuAsync<menu_EventChallenge>(MenuType.Menu_EventChallenge, (menu_EventChallenge aMenu) =>
                    {
                        aMenu.Setup(ChallengeEvent.currentEvent);
                    });

                    // Waits only while the menu is in m_LoadingMenus, not until it is closed.
                    yield return WaitForMenuLoad(MenuType.Menu_EventChallenge);
                }
            }

            if (!aMenuWasOpened && !BattleInitData.returnToVillageHome)
            {
                aMenuWasOpened = true;

                instance.OpenMenuAsync(MenuType.Menu_Map);

                yield return WaitForMenuLoad(MenuType.Menu_Map);
            }
        }
        LoadingManager.Instance.progress = 0.95f;
        Singleton<AnalyticsManager>.Instance.area = "village";

        Singleton<AchievementManager>.Instance.CheckAllProgress();

        MailManager.CheckForMail(() =>
        {
            if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp"))
                Singleton<BrawlManager>.Instance.GetBrawl(null, false);
        });

        // Needed for ipads, some ipads had edge clicks not registering. Didn't want to force all devices to do this, so it mimics the behavior of the iphone.
        float aspect = (float)Screen.width / (float)Screen.height;
        Matrix4x4 newProjectionMatrix = villageCamera.projectionMatrix;
        newProjectionMatrix[0, 0] = 3.38423f;
        newProjectionMatrix[1, 1] = newProjectionMatrix[0, 0] * aspect;
        float m_BaseFOV = Mathf.Atan(1 / newProjectionMatrix[1, 1]) * 360 / Mathf.PI;
        villageCamera.projectionMatrix = newProjectionMatrix;
        villageCamera.fieldOfView = m_BaseFOV;
        fxCamera.projectionMatrix = newProjectionMatrix;
        fxCamera.fieldOfView = m_BaseFOV;
        summonCamera.projectionMatrix = newProjectionMatrix;
        summonCamera.fieldOfView = m_BaseFOV;

        NotificationManager.UpdateUpgradeNotifications();

        IntroTutorialManager.pendingConditionalCheck = true;
        m_TrackingBadgeList.SetReadyToTrack();

        //after the battle over was resolved, show the daily every 24 hours while logging in, wait until daily reward 1 is beaten
        if (!IntroTutorialManager.isTutorial && !aMenuWasOpened && DB.BattleDB.BattleIsBeaten(203) && BattleInitData.pvpID <= 0 && !menu_DailyRewards.SeenToday())

        {
            aMenuWasOpened = true;
            OpenMenuAsync<menu_DailyRewards>(MenuType.Menu_DailyRewards, (menu_DailyRewards menu) =>
            {
                menu.Setup();
            });

            //ugly reference for singletons for daily rewards
            //Wait until that is closed to open event challenge
            menu_DailyRewards dailyRewRef = null;

            // The big loading screen is hidden before polling so the rewards menu is visible while
            // this coroutine waits for it to close.
            LoadingManager.Instance.HideBigLoad();


            //wait until daily rew ref gets set
            while (dailyRewRef == null)
            {
                // FindObjectOfType only finds active objects, so this waits until the menu is
                // instantiated and opened.
                dailyRewRef = FindObjectOfType<menu_DailyRewards>();
                yield return null;
            }

            //wait until Daily rewards is hidden
            while (dailyRewRef != null && dailyRewRef.isActiveAndEnabled)
            {
                yield return null;
            }

            // The event challenge is shown only after daily rewards have closed, so the two menus
            // never open at the same time.
            if (!IntroTutorialManager.isTutorial && ChallengeEvent.currentEvent != null &&
                !ChallengeEvent.currentEvent.SeenToday)
            {
                Instance.OpenMenuAsync<menu_EventChallenge>(MenuType.Menu_EventChallenge, (menu_EventChallenge aMenu) =>
                {
                    aMenu.Setup(ChallengeEvent.currentEvent);
                });

                yield return WaitForMenuLoad(MenuType.Menu_EventChallenge);
            }
        }
        else if (!IntroTutorialManager.isTutorial && !aMenuWasOpened && ChallengeEvent.currentEvent != null &&
                 !ChallengeEvent.currentEvent.SeenToday)
        {
            Instance.OpenMenuAsync<menu_EventChallenge>(MenuType.Menu_EventChallenge, (menu_EventChallenge aMenu) =>
            {
                aMenu.Setup(ChallengeEvent.currentEvent);
            });

            yield return WaitForMenuLoad(MenuType.Menu_EventChallenge);
        }

        // A positive pvpID means the player is returning from PvP. The big loading screen is then
        // hidden inside the setup callback, so it covers the screen until the PvP menu is set up.
        if (!IntroTutorialManager.isTutorial && !aMenuWasOpened && BattleInitData.pvpID > 0)
        {
            aMenuWasOpened = true;
            OpenMenuAsync<menu_Pvp>(MenuType.Menu_Pvp, (menu_Pvp menu) =>
            {
                menu.Setup();
                LoadingManager.Instance.HideBigLoad();
            });
        }
        else
        {
            LoadingManager.Instance.HideBigLoad();
        }


        //IAP timeout
        float iapInitTimeout = 2f;
        if (IAPPurchaser.Instance != null)
        {
            while (!IAPPurchaser.Instance.IsInitialized() && iapInitTimeout > 0)
            {
                iapInitTimeout -= Time.deltaTime;
                yield return null;
            }
        }

        int newBuyerTimeLeft = ResetTimerManager.GetNewBuyerPackTimeLeft();
        if (!aMenuWasOpened && newBuyerTimeLeft > 0 && !IntroTutorialManager.isTutorial &&
            !newBuyerPackShown && IAPPurchaser.Instance.IsInitialized())
        {
            // General A/B group 'A' gets the store item s_NewBuyPackUnicornStoreItemID, and any
            // other group gets s_NewBuyPackRangerStoreItemID. Both receive the same remaining
            // time.
            if (BlitzHelper.currentUser.GetABGeneralGroup() == 'A')
            {
                Instance.OpenMenuAsync<menu_ShopPackPreview>(MenuType.Menu_ShopPackPreview, (menu_ShopPackPreview menu) =>
                {
                    menu.Setup(DB.StoreDB.GetStoreItem(DB.StoreDB.s_NewBuyPackUnicornStoreItemID),
                        newBuyerTimeLeft, null, DB.StoreDB.GetAndroidIAP(DB.StoreDB.s_NewBuyPackUnicornStoreItemID));
                });
            }
            else
            {
                Instance.OpenMenuAsync<menu_ShopPackPreview>(MenuType.Menu_ShopPackPreview, (menu_ShopPackPreview menu) =>
                {
                    menu.Setup(DB.StoreDB.GetStoreItem(DB.StoreDB.s_NewBuyPackRangerStoreItemID),
                        newBuyerTimeLeft, null, DB.StoreDB.GetAndroidIAP(DB.StoreDB.s_NewBuyPackRangerStoreItemID));
                });
            }

            aMenuWasOpened = true;
            newBuyerPackShown = true;

            // As with daily rewards, the code waits for the preview to appear and then to close.
            // This delays m_VillageReady until the player dismisses it.
            menu_ShopPackPreview specOfferRef = null;
            //wait until the pack preview ref gets set
            while (specOfferRef == null)
            {
                specOfferRef = FindObjectOfType<menu_ShopPackPreview>();
                yield return null;
            }

            //wait until this menu is hidden
            while (specOfferRef != null && specOfferRef.isActiveAndEnabled)
            {
                yield return null;
            }
        }

        // Only from here do the buttons respond and Update begin checking for level-ups.
        m_VillageReady = true;
        m_villageMain.VillageLoadingDone();
        ELog.endTimer("villageLoad");

        if (!IntroTutorialManager.isTutorial && IntroTutorialManager.Instance != null)
            IntroTutorialManager.Instance.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.HARDMODE);

    }


    /// <summary>
    /// Static, and set true only when a level-up is found. Until then CheckForUserLevelUp runs
    /// every frame once the village is ready.
    /// </summary>
    static bool levelupChecked = false;

    /// <summary>
    /// Does nothing while a level-up is already showing or daily rewards are open or loading. It
    /// scans levels 2 up to the current level and counts a level whose keyID is positive and
    /// missing from the user's keys. The last match wins, so for a level-5 user holding level 3's
    /// key but not level 5's, newLevel is 5. At level 1 or below the loop never runs.
    /// </summary>
    void CheckForUserLevelUp()
    {
        if (IntroTutorialManager.isShowingLevelUp ||
            IsMenuOpen(MenuType.Menu_DailyRewards) ||
            IsLoading(MenuType.Menu_DailyRewards)
        )
            return;

        bool levelupFound = false;
        int newLevel = 2;

        for (int i = 2; i <= BlitzHelper.currentUser.GetLevel() && BlitzHelper.currentUser.GetLevel() > 1; i++)
        {
            int keyIDForLevel = DB.AccountLevelDB.GetAccountLevelData(i).keyID;
            if (keyIDForLevel <= 0)
                continue;

            if (!BlitzHelper.currentUser.keys.ContainsKey(keyIDForLevel))
            {
                levelupFound = true;
                newLevel = i;
            }
        }

        if (levelupFound)
        {
            // Set before the asynchronous brawl fetch so later frames do not start a second
            // sequence while it is pending.
            levelupChecked = true;

            // Get current brawl tier
            Singleton<BrawlManager>.Instance.GetBrawl((Brawl brawl)=>
            {
                // Falls back to tier 1 when no brawl is returned.
                StartCoroutine(PlayUserLevelUpSequence(newLevel, brawl != null ? brawl.tier : 1));
            }, false);

        }
    }


    /// <summary>
    /// First closes every menu (the summoner is only hidden), then opens the level popup. After the
    /// popup is found, it waits for it to close before offering the rate box.
    /// </summary>
    IEnumerator PlayUserLevelUpSequence(int newLevel, int tier)
    {
        IntroTutorialManager.isShowingLevelUp = true;

        ButtonContextualBack();

        OpenMenuAsync<menu_UserLevelPopup>(MenuType.Menu_UserLevelPopup, (menu_UserLevelPopup menu) =>
        {
            menu.Setup(newLevel, tier);
        });

        yield return WaitForMenuLoad(MenuType.Menu_UserLevelPopup);

        menu_UserLevelPopup lvlRef = null;
        while (lvlRef == null)
        {
            lvlRef = FindObjectOfType<menu_UserLevelPopup>();
            yield return null;
        }

        while (lvlRef != null && lvlRef.isActiveAndEnabled)
            yield return null;

        // Show the rate us popup if player is first leveling up to 4 or 10
        if (!hasSeenRateUsThisSession)
        {
            // Uses the user's current level rather than newLevel. hasSeenRateUsThisSession is an
            // instance field, so each VillageManager offers the rate box at most once.
            if (BlitzHelper.currentUser.GetLevel() == 4)
            {
                RateBox.Instance.Show("THANKS FOR PLAYING!", "Epic boss ahead! Rate us before it's too late?", "RATE US!", "NOT NOW");
                hasSeenRateUsThisSession = true;
            }
            else if (BlitzHelper.currentUser.GetLevel() == 10)
            {
                RateBox.Instance.Show("LEVEL 10!", "Let us know how your journey's going with a rating!", "RATE US!", "NOT NOW");
                hasSeenRateUsThisSession = true;
            }
        }
    }

    /// <summary>
    /// Called every frame from Update. Both the handler and its model may be null, in which case
    /// nothing happens.
    /// </summary>
    private void SetVillageModelVisible(bool b)
    {
        if (m_assetHandler != null)
        {
            if (m_assetHandler.m_VillageModel != null)
            {
                m_assetHandler.m_VillageModel.SetActive(b);
            }
        }
    }

    /// <summary>
    /// Opens the daily reward menu if it has not been seen today.
    /// </summary>
    public void TryOpenDailyReward()
    {
        // Unlike the startup path in Start, this checks only SeenToday.
        if (!menu_DailyRewards.SeenToday())
        {
            OpenMenuAsync<menu_DailyRewards>(MenuType.Menu_DailyRewards, (menu_DailyRewards menu) =>
            {
                menu.Setup();
            });
        }
    }

    /// <summary>
    /// Runs every frame. The summon alert lookup stops once m_SummonAlertKey is set, whether it was
    /// assigned or found through a MotherKey.
    /// </summary>
    void Update()
    {
        bool hideVillageModel = false;
        foreach (MenuType menuType in HIDE_VILLAGE_MODEL_MENUS)
        {
            if (IsMenuOpen(menuType))
            {
                hideVillageModel = true;
                break;
            }
        }
        this.SetVillageModelVisible(!hideVillageModel);

        //try to set summon alert key if global isn't set
        if (m_SummonAlertKey == null && FindObjectOfType<MotherKey>() != null)
            m_SummonAlertKey = FindObjectOfType<MotherKey>().gameObject.AddComponent<SummonKeyNotifier>();

        if (IsReady() && !levelupChecked)
        {
            CheckForUserLevelUp();
        }
    }

    /// <summary>
    /// Also marks later village loads as not first and clears Instance.
    /// </summary>
    void OnDestroy()
    {
        CurrencyManager.OnCurrencyUpdate -= this.CurrencyUpdated;
        LevelManager.OnLevelUpdate -= this.lvlUpdated;
        StaminaManager.OnStaminaUpdate -= this.staminaUpdated;
        UnitManager.OnUnitsUpdate -= this.unitsUpdated;
        ItemManager.OnItemsUpdate -= this.itemsUpdated;

        QuickLootStaminaManager.OnQuickLootStaminaUpdate -= quicklootStaminaUpdated;

        firstSessionVillageLoad = false;
        instance = null;
    }

    private void CurrencyUpdated(long crownChange, long coinChange, string source)
    {
        m_villageMain.CurrencyUpdated(
            CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE),
            CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE)
        );
    }

    /// <summary>
    /// Pushes the user's current level and exp to the HUD and re-runs the conditional tutorial
    /// checks when a tutorial manager exists.
    /// </summary>
    private void lvlUpdated(bool isNew)
    {
        m_villageMain.LevelUpdated(BlitzHelper.currentUser.GetLevel(), BlitzHelper.currentUser.exp);

        if (IntroTutorialManager.Instance != null)
        {
            IntroTutorialManager.Instance.ConditionalTutorialsCheck();
        }
    }

    private void staminaUpdated(float before, float after, string source)
    {
        m_villageMain.StaminaUpdated(
            after,
            StaminaManager.Instance.GetStaminaMax()
        );
    }

    private void quicklootStaminaUpdated(float before, float after, string source)
    {
        m_villageMain.QuicklootStaminaUpdated(
            after,
            "quickLootStaminaUpdated"
        );
    }

    /// <summary>
    /// Refreshes the hero collection only while it is active, passing whether the update contains
    /// any units.
    /// </summary>
    private void unitsUpdated(Character[] newUnits, string source)
    {
        if (GetMenu(MenuType.Menu_HeroCollection) != null && GetMenu(MenuType.Menu_HeroCollection).isActiveAndEnabled)
        {
            GetMenu<menu_HeroCollections>(MenuType.Menu_HeroCollection).Setup(newUnits.Length > 0);
        }
    }

    private void itemsUpdated(Dictionary<int, int> newItems, string source)
    {
    }

    /// <summary>
    /// The bottom UI always follows b. The summoner click box is left unchanged during the tutorial
    /// while a hero picker is present.
    /// </summary>
    public void SetBottomVisible(bool b)
    {
        if (m_SummonerClickBox != null)
        {
            if (!IntroTutorialManager.isTutorial || (IntroTutorialManager.isTutorial && FindObjectOfType<subMenu_HeroPicker>() == null))
            {
                m_SummonerClickBox.SetActive(b);
            }
        }
        bottomUI.SetActive(b);
    }

    /// <summary>
    /// Hiding the top bar (b false) also forces the quest button off, whatever showQuestButton was.
    /// </summary>
    public void SetTopVisible(bool b, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showQuestButton = true, bool showPVEStam = true, bool showChat= true, bool showQuickLoot = false)
    {
        // Disable the quest button manually if the menu is closed
        if (!b)
            showQuestButton = false;

        if (topBarMenu != null)
        {
            topBarMenu.Setup(b, showUsername, showCurrency, showOptions, showPVEStam, showChat, showUsername, showQuickLoot);
        }
        if (topBar2 != null){
			topBar2.gameObject.SetActive(showQuestButton);
		}
    }

	/// <summary>
	/// Each Button* handler below ignores input until the village is ready, then plays the generic
	/// button sound and opens its menu.
	/// </summary>
	public void ButtonMap()
	{
		if(!IsReady())
		    return;
        
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		OpenMenuAsync(MenuType.Menu_Map);
	}

	public void ButtonPvp()
	{
		if(!IsReady())
		    return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        OpenMenuAsync<menu_Pvp>(MenuType.Menu_Pvp, (menu_Pvp menu)=>{menu.Setup();});
    }

    // This function is called from VillageMain and thus has a signature matching buttonpressed (i.e. a void function with a int parameter)
    // The type int is not allowed to be part of function signatures for the VillageMain buttons, and instead we cast int to UserResoureType, matching the functionality of the original function.
    public void ButtonShopCurrencies(int forceScrollType)
    { ButtonShopCurrencies((LocalUser.UserResoureType)forceScrollType); }

    // The original implementation of this function, simply overloaded and casted to fit the int overload (see function above).
    public void ButtonShopCurrencies(LocalUser.UserResoureType forceScrollType)
	{
		if(!IsReady())
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// An already open shop is reconfigured in place with forceToCoinTab true. Otherwise the
		// shop is opened with forceToCoinTab false, and every other menu is closed once it has
		// loaded.
		if(IsMenuOpen(MenuType.Menu_Shop))
			GetMenu<menu_Shop>(MenuType.Menu_Shop).Setup(menu_Shop.StoreCategory.currencies, forceRefresh: false, forceToCoinTab: true, forceType: forceScrollType);
		else
		{
			OpenMenuAsync<menu_Shop>(MenuType.Menu_Shop, (menu_Shop menu)=>
			{
				CloseAllMenusExcept(MenuType.Menu_Shop);
				menu.Setup(menu_Shop.StoreCategory.currencies, forceRefresh: false, forceToCoinTab: false, forceType: forceScrollType);
			});

		}
	}

	public void ButtonShop()
	{
		if(!IsReady())
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// Closes every menu first, so an open shop is destroyed and loaded again.
		CloseAllMenus();
		OpenMenuAsync<menu_Shop>(MenuType.Menu_Shop, (menu_Shop menu)=>
		{
            menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none);
		});
	}

	public void CloseAllMenus()
	{
		CloseAllMenusExcept();
	}

	/// <summary>
	/// Calls CloseMenu for every type not listed in args. With no args that means all types.
	/// Unloaded types, including Menu_None, are skipped inside CloseMenu, and the summoner is only
	/// hidden.
	/// </summary>
	public void CloseAllMenusExcept(params MenuType[] args)
	{
        for (int i = 0; i < ALL_MENU_TYPES.Length; i++)
        {
            bool isException = false;
            for (int j = 0; j < args.Length; j++)
            {
                if(ALL_MENU_TYPES[i] == args[j])
                {
                    isException = true;
                    break;
                }
            }
            if (isException)
                continue;

			CloseMenu(ALL_MENU_TYPES[i]);
		}
	}

	public void ButtonOptions()
	{
		if(!IsReady())
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		OpenMenuAsync(MenuType.Menu_Options);
	}

	public void ButtonOptions02()
	{
		if(!IsReady())
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		OpenMenuAsync(MenuType.Menu_Options02);
	}

	public void ButtonHeroCollection()
	{
		if(!IsReady())
			return;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        OpenMenuAsync<menu_HeroGrid>(MenuType.Menu_HeroGrid, (menu_HeroGrid menu) => { menu.Setup(); });
    }

	public void ButtonAwakening()
	{
		if(!IsReady())
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

	}

	public void ButtonDailyQusts()
	{
		if(!IsReady())
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		OpenMenuAsync(MenuType.Menu_DailyQuests);
	}

	menu_HeroSummoner mHeroSummonerMenu = null;
	/// <summary>
	/// Shows the summoner instance created in Start, without a button sound.
	/// </summary>
	public void ButtonSummoner()
	{
		if(!IsReady())
			return;
		if (IsReady())
		{
		    mHeroSummonerMenu.gameObject.SetActive(true);
		}

	}

	public void ButtonMail()
	{
		if(!IsReady())
			return;
		
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
	    OpenMenuAsync<menu_Mail>(MenuType.Menu_Mail, (menu_Mail menu) => { menu.Setup(); });
	}



	public void ButtonChangeAccountName()
	{
		if(!IsReady())
			return;
		
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
	    OpenMenuAsync<menu_AccountName>(MenuType.Menu_AccountName, (menu_AccountName menu) => { menu.Setup(true); });
    }

	/// <summary>
	/// Closes every menu the same way CloseAllMenus does.
	/// </summary>
	public void ButtonContextualBack()
	{
		CloseAllMenus();
	}
}
