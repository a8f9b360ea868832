/*
 * Drives the world-map screen: Awake turns each battle zone from DB.BattleDB into a MapLocation
 * with per-difficulty mission lists and a carousel list item. Every frame, Update takes the
 * carousel's current index as the selected location, locks or unlocks scrolling, and refreshes the
 * difficulty buttons, progress bar, stamina cost and mission picker. The picker is rebuilt only
 * once the carousel stops. On enable, a coroutine restores the saved difficulty and location, may
 * wait on a story popup, then scrolls to a newly unlocked location or the last one used. The hero
 * picker, after a stamina check, starts the battle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_Map : GameMenu
{
    public static readonly string LAST_SELECTED_DIFFICULTY_PREFKEY = "LastSelectedDifficulty";
    public static readonly string LAST_SELECTED_LOCATION_PREFKEY = "LastSelectedLocationIndex";

    /// <summary>
    /// Set while a location unlock is being shown, after a won battle matches that location's
    /// unlock key.
    /// </summary>
    public static bool s_PlayingIslandUnlockSequence = false;
    /// <summary>
    /// Static, so the chosen difficulty is shared by every instance and kept between openings of
    /// the menu; ValidateDifficulty also writes it to PlayerPrefs.
    /// </summary>
    public static int s_SelectedDifficulty = 0;

    [SerializeField] public CarouselMenu m_LocationCarousel = null;

    [SerializeField] Text m_LocationNameText = null;
    [SerializeField] Text m_LocationNameText2 = null;
    [SerializeField] Text m_LocationNameText3 = null;
    [SerializeField] Text m_LocationDescriptionText = null;
    [SerializeField] Text m_LocationLevelText = null;
    [SerializeField] Text m_ChapterText = null;
    [SerializeField] Image m_ProgressBar = null;
    [SerializeField] Text m_ProgressText = null;
    [SerializeField] MapMissionPicker m_MissionPicker = null;
    [SerializeField] subMenu_HeroPicker m_HeroPicker = null;
    [SerializeField] SpriteSwapper m_ImgMapBG = null;
    [SerializeField] Text m_TxtStamCost2 = null;
    [SerializeField] Button m_OpenHeroPickerButton = null;
    [SerializeField] GameObject m_Map = null;
    [SerializeField] GameObject m_LeftArrow = null;
    [SerializeField] GameObject m_RightArrow = null;
    [SerializeField] GameObject m_TutorialGlow = null;
    [SerializeField] GameObject m_TutorialGlowMap = null;
    [SerializeField] MapDifficultyButton[] m_DifficultyButtons = null;

    public GameObject m_FightButton;
    public GameObject m_QuickButton;
    public GameObject m_QuickLoot;
    public GameObject m_QuickToolTip;
    /// <summary>
    /// Indexed by carousel position: location i is carousel item i and chapter i + 1. It is filled
    /// in Awake and set to null in OnMenuClose.
    /// </summary>
    private MapLocation[] m_Locations = new MapLocation[0];
    private int m_SelectedLocation = 0;
    /// <summary>
    /// -1 means no mission is picked; the hero picker button and every lookup that reads a mission
    /// check for a negative value first.
    /// </summary>
    private int m_SelectedMission = -1;

    public int QUICK_LOOT_UNLOCK_LEVEL = 5;
    private int m_RecentlyUnlockedLocation = 0;
    private bool isReady = false;

    private bool m_CarouselIsMoving = false; // Used for animating text clear

    private bool m_LerpingProgress = false;
    /// <summary>
    /// Becomes true only when the first scroll after enabling finishes. Until then Update leaves
    /// the carousel locked, and OnDisable does not save the selection.
    /// </summary>
    public bool m_CarouselReady = false;
    /// <summary>
    /// m_SrcProgress, m_DestProgress and m_Timer animate the progress bar over
    /// PROGRESS_LERP_DURATION seconds; see UpdateProgress.
    /// </summary>
    private float m_SrcProgress = 0f;
    private float m_DestProgress = 0f;
    private float m_Timer = 0f;
    private static readonly float PROGRESS_LERP_DURATION = 0.33f;

    private bool isTutorialScrolling;

    private Canvas canvas;
    private CanvasScaler scaler;

    public void ButtonScrollLeft()
    {
        // The carousel is handed the out-of-range index at either end; Update hides the arrows
        // there, so these buttons normally are not reachable then.
        m_LocationCarousel.ScrollToIndex(m_LocationCarousel.GetCurrentIndex() - 1);
    }

    public void ButtonScrollRight()
    {
        m_LocationCarousel.ScrollToIndex(m_LocationCarousel.GetCurrentIndex() + 1);
    }

    /// <summary>
    /// Update calls this every frame with the carousel index, so the comparison makes the
    /// difficulty check and picker clear run only when the location really changes.
    /// </summary>
    public void SetLocation(int locationIndex)
    {
        if (m_SelectedLocation != locationIndex)
        {
            m_SelectedLocation = locationIndex;
            ValidateDifficulty();

            m_MissionPicker.AnimatedClear();
        }
    }

    public void SetMission(int missionIndex)
    {
        m_SelectedMission = missionIndex;
    }

    public void TutorialSetMission(int m)
    {
        m_SelectedMission = m;
        m_MissionPicker.SelectMission(m);
    }

    public void ButtonOpenHeroPicker()
    {
        if (IntroTutorialManager.isTutorial)
        {
            IntroTutorialManager.missionSelected = true;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        int staminaCost = 0;
        // If any index is still negative, the cost stays 0 and the lookups below use that negative
        // index as it is.
        if (s_SelectedDifficulty >= 0 &&
            m_SelectedLocation >= 0 &&
            m_SelectedMission >= 0)
        {
            staminaCost = DB.BattleDB.GetBattleStaminaCost(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID);
        }

        // Returns before anything changes when the player lacks PVE stamina, so the map stays
        // visible and the selection stays unsaved.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, staminaCost, true))
        {
            return;
        }

        m_HeroPicker.gameObject.SetActive(true);
        // ButtonStartBattle is the picker's start callback; the lambda shows the map again when
        // the picker goes back, undoing the SetActive(false) below.
        m_HeroPicker.SetUpPve(
            m_Locations[m_SelectedLocation],
            m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission],
            staminaCost,
            ButtonStartBattle,
            () => { m_Map.SetActive(true); });
        m_Map.SetActive(false);

        m_MissionPicker.Clear();

        // The selection is saved here as well as in OnDisable, so it survives even when the battle
        // scene loads without the menu being disabled first.
        PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_SelectedLocation);
        PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_SelectedMission);

        // One specific battle ID triggers a conditional tutorial check, outside the intro tutorial
        // only.
        if (!IntroTutorialManager.isTutorial && m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID == 203)
        {
            IntroTutorialManager.Instance.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.PRE_CAER_PROPERTY);
        }
    }

    /// <summary>
    /// Returns -1 unless a mission is really showing and chosen: the carousel must be stopped, the
    /// picker idle and filled, and m_SelectedMission not negative.
    /// </summary>
    public int GetBattleID()
    {
        if (!m_LocationCarousel.IsStopped())
        {
            return -1;
        }

        if (m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear())
        {
            return -1;
        }
        if (m_SelectedMission < 0)
        {
            return -1;
        }
        return m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID;
    }

    /// <summary>
    /// Same guards as GetBattleID, but with an empty string in place of -1.
    /// </summary>
    public string GetBattleName()
    {
        if (!m_LocationCarousel.IsStopped())
        {
            return string.Empty;
        }

        if (m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear())
        {
            return string.Empty;
        }
        if (m_SelectedMission < 0)
        {
            return string.Empty;
        }
        return m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_MissionName;
    }

    public void ButtonStartBattle()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);
        if (DialogueManager.Get() != null)
            DialogueManager.Get().Hide();
        int[] unitIDs = m_HeroPicker.GetSelectedUnits();
        List<Character> units = new List<Character>(unitIDs.Length);
        foreach (var id in unitIDs)
        {
            // -1 marks an empty hero slot and is skipped; an ID the user does not own is logged
            // and also left out, so the list can have fewer units than slots.
            if (id == -1)
                continue;

            if (!BlitzHelper.currentUser.units.ContainsKey(id))
            {
                Debug.LogError("menu_Map.ButtonStartBattle() Invalid unit id " + id);
            }
            else
            {
                units.Add(BlitzHelper.currentUser.units[id]);
            }
        }

        // BattleInitData is static and has to be filled before BattleStart.StartBattle is called.
        BattleInitData.areaName = m_Locations[m_SelectedLocation].m_LocationName;
        BattleInitData.levelName = m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_MissionName;
        BattleInitData.difficulty = s_SelectedDifficulty;

        BattleStart.StartBattle(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID, units);
    }

    public void ButtonSelectDifficulty(int difficulty)
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
        SelectDifficulty(difficulty);
    }

    /// <summary>
    /// Rejects values outside 0..DIFFICULTY_COUNT-1. A valid but locked difficulty may still be
    /// lowered by ValidateDifficulty, so s_SelectedDifficulty can end up below the value passed.
    /// </summary>
    public void SelectDifficulty(int difficulty)
    {
        if (difficulty < 0 || difficulty >= DB.BattleDB.DIFFICULTY_COUNT)
        {
            Debug.LogError(string.Format("menu_Map.ButtonSelectDifficulty: Trying to select invalid difficulty {0}.", difficulty));
            return;
        }

        s_SelectedDifficulty = difficulty;
        ValidateDifficulty();

        m_MissionPicker.AnimatedClear();
    }

    public void ButtonAddStam()
    {
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.staminaPVE);
    }

    public void ButtonQuickMenu()
    {
        // Quick loot opens only when GetBattleID gives a positive ID, meaning a mission is chosen
        // and the carousel is at rest.
        if (GetBattleID() > 0)
        {
            ZoopAnimation.StartZoop(m_QuickLoot, true);

            m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>().Setup();
        }
    }

    private void Awake()
    {
        canvas = GetComponentInParent<Canvas>();
        scaler = canvas.GetComponent<CanvasScaler>();

        // Setup the locations
        m_Locations = null;
        // Locations follow the dictionary's enumeration order, and that order fixes carousel
        // position and chapter number.
        Dictionary<int, DB.BattleDB.BattleZone> zones = DB.BattleDB.GetAllBattleZones();

        m_Locations = new MapLocation[zones.Keys.Count];
        int locIndex = 0;
        foreach (var zoneID in zones.Keys)
        {
            m_Locations[locIndex] = new MapLocation();
            m_Locations[locIndex].m_LocationName = zones[zoneID].name;
            m_Locations[locIndex].m_LocationDescription = zones[zoneID].desc;
            m_Locations[locIndex].m_BGSprite = zones[zoneID].bgSprite;
            m_Locations[locIndex].m_LevelRequirement = zones[zoneID].lvlReq;
            // Every location gets DIFFICULTY_COUNT entries, even if a difficulty has no battles;
            // that one then holds an empty mission array.
            m_Locations[locIndex].m_Difficulties = new MapLocation.Difficulty[DB.BattleDB.DIFFICULTY_COUNT];
            for (int diff = 0; diff < DB.BattleDB.DIFFICULTY_COUNT; ++diff)
            {
                List<DB.BattleDB.BattleDBItem> battleData = DB.BattleDB.GetBattlesInZone(zoneID, diff);
                m_Locations[locIndex].m_Difficulties[diff] = new MapLocation.Difficulty();

                m_Locations[locIndex].m_Difficulties[diff].m_Missions = new MapLocation.Mission[battleData.Count];
                for (int battle = 0; battle < m_Locations[locIndex].m_Difficulties[diff].m_Missions.Length; ++battle)
                {
                    m_Locations[locIndex].m_Difficulties[diff].m_Missions[battle] = new MapLocation.Mission();
                    m_Locations[locIndex].m_Difficulties[diff].m_Missions[battle].m_BattleID = battleData[battle].ID;
                    m_Locations[locIndex].m_Difficulties[diff].m_Missions[battle].m_MissionDescription = battleData[battle].desc;
                    m_Locations[locIndex].m_Difficulties[diff].m_Missions[battle].m_MissionName = battleData[battle].name;
                }
            }
            ++locIndex;
        }

        RectTransform[] listItemTransforms = new RectTransform[m_Locations.Length];
        for (int i = 0; i < m_Locations.Length; i++)
        {
            // Each MapLocation builds its own list item under the carousel, and the RectTransforms
            // are collected in the same order for the carousel to lay out.
            int index = i;

            m_Locations[i].Setup(m_LocationCarousel.transform, index);
            listItemTransforms[i] = m_Locations[i].m_ListItem.GetComponent<RectTransform>();
        }

        m_LocationCarousel.Setup(listItemTransforms);

        if (m_DifficultyButtons != null)
        {
            for (int i = 0; i < m_DifficultyButtons.Length; ++i)
            {
                // Only the button matching the static selection glows, and all start in colour;
                // UpdateProgress later greys out and locks the ones not yet unlocked.
                m_DifficultyButtons[i].glowImg.SetActive(i == s_SelectedDifficulty);
                m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
            }
        }

        isReady = true;
    }

    public override void OnMenuClose()
    {
        // The list items created in Awake are destroyed here, and m_Locations is left null; only
        // Awake builds it again.
        foreach (MapLocation loc in m_Locations)
        {
            Destroy(loc.m_ListItem.gameObject);
            loc.m_ListItem = null;
        }
        m_Locations = null;

        VillageManager.Instance.fxCamera.transform.DetachChildren();

        VillageManager.Instance.SetBottomVisible(true);
        VillageManager.Instance.SetTopVisible(true);
    }

    /// <summary>
    /// Steps the difficulty down until it has at least one unlocked mission, stopping at 0.
    /// Example: selected 2 has none unlocked, 1 has three, so the result is 1.
    /// </summary>
    private void ValidateDifficulty()
    {
        // Set the selected difficulty to the highest unlocked mission
        while (s_SelectedDifficulty > 0 && m_Locations[m_SelectedLocation].GetUnLockedMissionCount(s_SelectedDifficulty) == 0)
        {
            --s_SelectedDifficulty;
        }

        PlayerPrefs.SetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, s_SelectedDifficulty);

        if (m_DifficultyButtons != null)
        {
            for (int i = 0; i < m_DifficultyButtons.Length; ++i)
            {
                m_DifficultyButtons[i].glowImg.SetActive(i == s_SelectedDifficulty);
                m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
            }
        }
    }

    private IEnumerator ReSetupOnEnabled()
    {
        // The tutorial glows show only while the intro tutorial runs without free map control.
        if (!IntroTutorialManager.isTutorial || IntroTutorialManager.isTutorial && IntroTutorialManager.freeMapControl)
        {
            m_TutorialGlow.SetActive(false);
            m_TutorialGlowMap.SetActive(false);
        }
        else
        {
            m_TutorialGlow.SetActive(true);
            m_TutorialGlowMap.SetActive(true);
        }

        // The rest needs the locations built by Awake; if isReady is false, the coroutine ends
        // after setting the glows.
        if (!isReady)
        {
            yield break;
        }

        AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP);

        VillageManager.Instance.SetBottomVisible(false);
        VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false);

        // Restores the last difficulty through SelectDifficulty, so it is range-checked and
        // lowered to an unlocked one.
        SelectDifficulty(PlayerPrefs.GetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, 0));

        m_HeroPicker.gameObject.SetActive(false);
        // Refreshes each location's locked or unlocked look before the carousel scrolls.
        foreach (var loc in m_Locations)
        {
            loc.Update(s_SelectedDifficulty);
        }

        VillageManager.Instance.SetBottomVisible(false);

        m_ProgressBar.fillAmount = m_DestProgress;

        LoadingManager.Instance.HideSmallLoad();

        // A first-time map story takes precedence; the village story check runs only when that one
        // did not start.
        bool showingFTUE = DB.StoryDB.DoTutorialStoryIfNotDone("Map", null);

        if (!showingFTUE)
        {
            DB.StoryDB.BattleStory storyEvent = DB.StoryDB.CheckForVillageStory(DB.StoryDB.storyType.villageWorldMap);
            if (storyEvent != null)
            {
                // The popup's close callback clears this flag; the coroutine yields a frame at a
                // time until then, with the audio state switched to the story variant.
                bool isShowingCutscene = true;
                PopupManager.Instance().NewStoryPopup(storyEvent, () => { isShowingCutscene = false; });
                AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP, "story");

                while (isShowingCutscene)
                {
                    yield return null;
                }

                AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP);
            }
        }

        // Scrolling happens after any story popup closes.
        ScrollToLastSelectedBattle();

        UpdateProgress();
        UpdateLocationInfo();

        yield return null;
    }

    void OnEnable()
    {
        VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false);
        StartCoroutine(ReSetupOnEnabled());
        base.OnEnable();
    }

    public void ScrollToLastSelectedBattle()
    {
        // Defaults to -1 when no win is stored; the >= 0 check keeps that from matching a location
        // whose GetUnlockKey failed and also returned -1.
        int BattleWonKey = PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1);

        if (BattleWonKey >= 0)
        {
            for (int i = 0; i < m_Locations.Length; ++i)
            {
                int key = m_Locations[i].GetUnlockKey();

                if (key == BattleWonKey)
                {
                    // Unlock sequence: reset to the lowest difficulty, darken the location's item,
                    // briefly unlock the carousel so it can scroll, then lock it again.
                    // UnlockLocation runs when the scroll finishes.
                    s_PlayingIslandUnlockSequence = true;
                    s_SelectedDifficulty = 0;
                    ValidateDifficulty();
                    m_Locations[i].m_ListItem.SetDarkened(true);
                    m_LocationCarousel.Unlock();
                    m_LocationCarousel.ScrollToIndex(i, UnlockLocation);
                    m_LocationCarousel.Lock();
                    return;
                }
            }
        }

        // Otherwise the carousel goes back to the saved location, index 0 by default, and stays
        // locked until ScrollComplete sets m_CarouselReady.
        int index = PlayerPrefs.GetInt(LAST_SELECTED_LOCATION_PREFKEY, 0);

        m_LocationCarousel.ScrollToIndex(index, ScrollComplete);
        m_LocationCarousel.Lock();
    }

    void TempDarknLockedLocation(int i)
    {
        m_Locations[i].m_ListItem.Lock();
    }

    /// <summary>
    /// Called by the carousel at the end of the unlock scroll: plays the item's unlock animation
    /// and marks the carousel ready, as a normal scroll would.
    /// </summary>
    void UnlockLocation(int i)
    {
        m_Locations[i].m_ListItem.PlayUnlockAnim();
        ScrollComplete(i);
    }

    void ScrollComplete(int i)
    {
        m_CarouselReady = true;
    }

    void OnDisable()
    {
        // Saving only once the first scroll has finished stops the default index 0 from
        // overwriting the saved location when the menu closes early.
        if (m_CarouselReady)
        {
            PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_SelectedLocation);
            PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_SelectedMission);
        }

        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(true);
        }

        base.OnDisable();
    }

    private void PerformScaleAdjustments()
    {
        float scaleFactor = 1.0f;
        // Example: 1024x768 gives 1.333, which is below 4/3 + 0.01, so scale is 1.15; 1920x1080
        // gives 1.778, so scale stays 1.0.
        float aspectRatio = ((float)Screen.width) / ((float)Screen.height);

        // IPAD
        if (aspectRatio - (4.0f / 3.0f) < 0.01f)
        {
            scaleFactor = 1.15f;
        }

        // Each value is derived from the carousel's stored original, not the current one, so
        // running this every frame does not compound the scale.
        m_LocationCarousel.m_MaxScale = m_LocationCarousel.m_OriginalMaxScale * scaleFactor;
        m_LocationCarousel.m_MinScale = m_LocationCarousel.m_OriginalMinScale * scaleFactor;
        m_LocationCarousel.m_Spacing = m_LocationCarousel.m_OriginalSpacing * scaleFactor;
        m_LocationCarousel.m_SpacingAdjustment = m_LocationCarousel.m_OriginalSpacingAdjustment * scaleFactor;
    }

    private void UpdateProgress()
    {
        for (int i = 0; i < DB.BattleDB.DIFFICULTY_COUNT; ++i)
        {
            // Difficulty 0 always counts as unlocked; higher ones need at least one unlocked
            // mission at the current location.
            bool difficultyIsUnlocked = (i == 0) ? true : m_Locations[m_SelectedLocation].GetUnLockedMissionCount(i) > 0;

            if (i == s_SelectedDifficulty && !difficultyIsUnlocked)
            {
                // If the selected difficulty is locked here, the button's own click handlers run;
                // that is how it lands on a different difficulty.
                m_DifficultyButtons[i].button.onClick.Invoke();
            }

            m_DifficultyButtons[i].button.interactable = difficultyIsUnlocked;

            if (!difficultyIsUnlocked && m_DifficultyButtons != null)
            {
                m_DifficultyButtons[i].glowImg.SetActive(false);
                m_DifficultyButtons[i].lockImg.SetActive(true);
                m_DifficultyButtons[i].desaturator.SetGreyscaled(true);
            }
            else if (difficultyIsUnlocked && m_DifficultyButtons != null)
            {
                m_DifficultyButtons[i].lockImg.SetActive(false);
                m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
            }
        }

        // Progress is beaten missions over all missions at every difficulty. The Max with 1 keeps
        // an empty location at 0 rather than dividing by zero. Example: 2 of 9 gives 0.222, shown
        // as "22".
        float denom = Mathf.Max((float)(m_Locations[m_SelectedLocation].GetAllMissionCount()), 1f);
        float numer = (float)(m_Locations[m_SelectedLocation].GetAllCompletedMissionCount());
        float destProgress = numer / denom;

        // On a new target, the start value becomes where the bar is at that moment. Example: going
        // 0.2 to 0.5 at timer 0.165 gives start 0.35, so a retarget never jumps.
        if (!Core.Util.Approximately(m_DestProgress, destProgress))
        {
            m_SrcProgress = Mathf.Lerp(m_SrcProgress, m_DestProgress, m_Timer / PROGRESS_LERP_DURATION);
            m_DestProgress = destProgress;
            m_LerpingProgress = true;
            m_Timer = 0f;
        }

        if (m_LerpingProgress)
        {
            // This runs once per call from Update, so the timer advances by frame time; the
            // animation stops after the timer passes the duration.
            m_Timer += Time.deltaTime;
            m_ProgressBar.fillAmount = Mathf.Lerp(m_SrcProgress, m_DestProgress, m_Timer / PROGRESS_LERP_DURATION);
            if (m_Timer > PROGRESS_LERP_DURATION)
            {
                m_LerpingProgress = false;
            }
        }

        m_ProgressText.text = string.Format("{0:0}", (destProgress * 100.0f));
    }

    private void UpdateMissionPicker()
    {
        // Runs every frame while the carousel is stopped, so the picker is built only when empty;
        // AnimatedClear calls on location or difficulty change empty it.
        if (!m_MissionPicker.IsClear())
        {
            return;
        }

        if (m_Locations[m_SelectedLocation].m_BGSprite != null)
        {
            m_ImgMapBG.SetSprite(Resources.Load<Sprite>("tempBG/" + m_Locations[m_SelectedLocation].m_BGSprite));
        }
        m_MissionPicker.SetUp(m_Locations[m_SelectedLocation], s_SelectedDifficulty, SetMission);
    }

    /// <summary>
    /// Same as UpdateMissionPicker without the clear check, so it rebuilds the picker even when it
    /// already shows missions.
    /// </summary>
    public void ResetMissionPicker()
    {
        if (m_Locations[m_SelectedLocation].m_BGSprite != null)
        {
            m_ImgMapBG.SetSprite(Resources.Load<Sprite>("tempBG/" + m_Locations[m_SelectedLocation].m_BGSprite));
        }
        m_MissionPicker.SetUp(m_Locations[m_SelectedLocation], s_SelectedDifficulty, SetMission);
    }

    private void UpdateLocationInfo()
    {
        MapLocation loc = m_Locations[m_SelectedLocation];
        // The chapter is the 1-based location index turned into words by Core.Util.NumberToWords,
        // then uppercased.
        m_ChapterText.text = string.Format("CHAPTER {0}", Core.Util.NumberToWords(m_SelectedLocation + 1).ToUpper());
        m_LocationNameText.text = loc.m_LocationName.ToUpper();
        m_LocationNameText2.text = loc.m_LocationName.ToUpper();
        m_LocationNameText3.text = loc.m_LocationName.ToUpper();
        m_LocationDescriptionText.text = loc.m_LocationDescription;
        m_LocationLevelText.text = string.Format("  LEVEL {0}+", loc.m_LevelRequirement);
    }

    private void DoStopBloop()
    {
        BloopAnimation.StartBloop(m_LeftArrow.gameObject, 1.3f);
        BloopAnimation.StartBloop(m_RightArrow.gameObject, 1.3f);
    }

    private void UpdateStamina()
    {
        // Skipped while the carousel moves, so the cost shown stays the last settled value.
        if (m_CarouselIsMoving)
        {
            return;
        }

        int staminaCost = 0;
        // Every index is bounds-checked here, so a stale mission index from another location gives
        // cost 0, not an exception.
        if (s_SelectedDifficulty >= 0 &&
            m_SelectedLocation >= 0 &&
            m_SelectedMission >= 0 &&
            m_SelectedLocation < m_Locations.Length && s_SelectedDifficulty < m_Locations[m_SelectedLocation].m_Difficulties.Length && m_SelectedMission < m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions.Length)
        {
            staminaCost = DB.BattleDB.GetBattleStaminaCost(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID);
        }

        float currentStam = 0.0f;
        float maxStam = 0.0f;

        if (BlitzHelper.currentUser != null)
        {
            currentStam = StaminaManager.Instance.GetStamina();
            maxStam = StaminaManager.Instance.GetStaminaMax();
        }

        m_TxtStamCost2.text = staminaCost.ToString("0");
        // The cost text turns to the out-of-resources colour when the player cannot pay it.
        m_TxtStamCost2.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, staminaCost, false) ? Color.white : ColorConstants.outOfResources;
    }

    private void Update()
    {
        // The arrows show only while scrolling is allowed and there is a location in that
        // direction.
        m_LeftArrow.SetActive(!m_LocationCarousel.IsLocked() && m_LocationCarousel.GetCurrentIndex() > 0);
        m_RightArrow.SetActive(!m_LocationCarousel.IsLocked() && m_LocationCarousel.GetCurrentIndex() < m_Locations.Length - 1);

        // Lock priority: an open hero picker locks the carousel and skips the rest of the frame;
        // then an active popup, then the tutorial unless it is scrolling. Otherwise the carousel
        // unlocks once ready.
        if (m_HeroPicker.gameObject.activeSelf)
        {
            m_LocationCarousel.Lock();
            return;
        }
        else if (PopupManager.Instance().IsPopupActive())
        {
            m_LocationCarousel.Lock();
        }
        else if (IntroTutorialManager.isTutorial && !isTutorialScrolling)
        {
            m_LocationCarousel.Lock();
        }
        else if (m_CarouselReady)
        {
            m_LocationCarousel.Unlock();
        }

        if (m_TutorialGlowMap.activeInHierarchy && !IntroTutorialManager.isTutorial)
        {
            m_TutorialGlowMap.SetActive(false);
            VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false);
        }

        m_OpenHeroPickerButton.interactable = m_SelectedMission >= 0;

        // Scale and Space adjustments
        PerformScaleAdjustments();

        // Selection adjustments
        SetLocation(m_LocationCarousel.GetCurrentIndex());
        MapLocation loc = m_Locations[m_SelectedLocation];
        // Moves the selected location's item last among its siblings, so the UI draws it above the
        // others.
        loc.m_ListItem.transform.SetAsLastSibling();

        //--- Visual Updates
        UpdateStamina();
        UpdateLocationInfo();
        UpdateProgress();

        // The moving flag sees each change once: the first moving frame clears the picker with
        // animation, and the first stopped frame bloops the arrows.
        if (m_LocationCarousel.IsStopped())
        {
            UpdateMissionPicker();
            if (m_CarouselIsMoving)
            {
                m_CarouselIsMoving = false;
                DoStopBloop();
            }
        }
        else if (!m_CarouselIsMoving)
        {
            m_CarouselIsMoving = true;
            m_MissionPicker.AnimatedClear();
        }

        // The quick button and its tooltip reflect the chosen battle's quick-loot unlock; with no
        // battle chosen, the button stays greyed with no tooltip.
        if (GetBattleID() > 0)
        {
            if (DB.BattleDB.BattleQuickLootUnlocked(GetBattleID()))
            {
                m_QuickToolTip.SetActive(false);
                m_QuickButton.GetComponent<Button>().interactable = true;
                m_QuickButton.GetComponent<UIDesaturater>().SetGreyscaled(false);
            }
            else
            {
                m_QuickToolTip.SetActive(true);
                m_QuickButton.GetComponent<Button>().interactable = false;
                m_QuickButton.GetComponent<UIDesaturater>().SetGreyscaled(true);
            }
        }
        else
        {
            m_QuickToolTip.SetActive(false);
            m_QuickButton.GetComponent<Button>().interactable = false;
            m_QuickButton.GetComponent<UIDesaturater>().SetGreyscaled(true);
        }
    }

    /// <summary>
    /// Does not scroll by itself: it waits for Awake and the first scroll, then for the selected
    /// location to reach i.
    /// </summary>
    public IEnumerator TutorialScrollToIndex(int i)
    {
        while (!m_CarouselReady || !isReady)
        {
            yield return null;
        }

        while (m_SelectedLocation != i)
        {
            yield return null;
        }
    }

    public class MapLocation
    {
        public class Mission
        {
            public int m_BattleID = 0;
            public string m_MissionName = string.Empty;
            public string m_MissionDescription = string.Empty;
        }

        public class Difficulty
        {
            public Mission[] m_Missions = new Mission[0];
        }

        public int m_LevelRequirement = 0;

        public string m_BGSprite = null;

        /// <summary>
        /// Created at runtime by Setup and destroyed by menu_Map.OnMenuClose.
        /// </summary>
        [System.NonSerialized] public ListItem_MapLocation m_ListItem;

        public string m_LocationName = string.Empty;
        [TextArea]
        public string m_LocationDescription = string.Empty;
        public Difficulty[] m_Difficulties = new Difficulty[0];

        // For the inspector
        [System.NonSerialized]
        public int m_Index = -1;

        /// <summary>
        /// Loads the list-item prefab from Resources, links it back to this location, and parents
        /// it under the carousel with worldPositionStays false so it takes the parent's UI layout.
        /// </summary>
        public void Setup(Transform menuTransform, int index)
        {
            m_Index = index;

            GameObject listItemPrefab = Resources.Load<GameObject>("UI/ListItems/ListItem_MapLocation");

            GameObject newListItemObj = GameObject.Instantiate(listItemPrefab) as GameObject;
            m_ListItem = newListItemObj.GetComponent<ListItem_MapLocation>();

            m_ListItem.Setup(this);

            RectTransform rt = m_ListItem.GetComponent<RectTransform>();
            rt.SetParent(menuTransform, false);
        }

        /// <summary>
        /// The key is the needKey of the first mission at difficulty 0; if that mission or its
        /// battle record is missing, it logs and returns -1.
        /// </summary>
        public int GetUnlockKey()
        {
            if (m_Difficulties.Length <= 0 ||
                m_Difficulties[0].m_Missions.Length <= 0 ||
                !DB.BattleDB.s_Battles.ContainsKey(m_Difficulties[0].m_Missions[0].m_BattleID))
            {
                Debug.LogError(string.Format("menu_Map.MapLocation.GetUnlockKey: Map location {0} is not properly setup.", m_LocationName));
                return -1;
            }

            return DB.BattleDB.s_Battles[m_Difficulties[0].m_Missions[0].m_BattleID].needKey;
        }

        /// <summary>
        /// Throws if difficulty is outside m_Difficulties; callers pass values below
        /// DIFFICULTY_COUNT, the length given in Awake.
        /// </summary>
        public int GetUnLockedMissionCount(int difficulty)
        {
            int count = 0;
            foreach (Mission mission in m_Difficulties[difficulty].m_Missions)
            {
                if (DB.BattleDB.BattleIsUnlocked(mission.m_BattleID))
                {
                    count++;
                }
            }
            return count;
        }

        public int GetAllMissionCount()
        {
            int count = 0;
            foreach (var diff in m_Difficulties)
            {
                count += diff.m_Missions.Length;
            }

            return count;
        }

        public int GetCompletedMissionCount(int difficulty)
        {
            int count = 0;
            foreach (Mission mission in m_Difficulties[difficulty].m_Missions)
            {
                if (DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
                {
                    count++;
                }
            }
            return count;
        }

        public int GetAllCompletedMissionCount()
        {
            int count = 0;
            foreach (var diff in m_Difficulties)
            {
                foreach (var mission in diff.m_Missions)
                {
                    if (DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// The lock state depends only on whether difficulty 0 has any unlocked mission; the
        /// difficulty argument is not read.
        /// </summary>
        public void Update(int difficulty)
        {
            if (GetUnLockedMissionCount(0) == 0)
            {
                m_ListItem.Lock();
            }
            else
            {
                m_ListItem.Unlock();
            }
        }
    }
}
