/*
 * Drives the arena main screen. Setup counts the placement-match keys the user holds and either
 * shows the placement sub-menu or fetches the current brawl. The static OnSetupWithBrawl routes
 * that brawl into SetupWithBrawl, which fills the rank, tooltips, tier rewards, ended-brawl popups
 * and mini leaderboard. Update counts the daily chest timer down and re-fetches the brawl once
 * nextRefresh passes, if no refresh is running. StartMatchmaking asks the server for opponents,
 * swaps in faked units while placement is unfinished, stores them in BattleInitData and opens the
 * versus menu. The refreshing and isMatchmaking flags keep these requests from overlapping.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;

public class menu_Pvp : GameMenu
{
    /// <summary>
    /// Active only once every placement-match key is present; Setup sets each of these from
    /// placementCompleted.
    /// </summary>
    public GameObject[] disabledPrePlacementObjects;
    /// <summary>
    /// Interactable only after placement is complete; Setup sets each from placementCompleted.
    /// </summary>
    public Button[] notInteractablePrePlacementObjects;
    public GameObject mainWindow;
    public Text playerNameText;
    public Text playerGuildText;
    public Image playerGuildImage;
    public Image playerLeagueIcon;
    public Text playerLevelText;
    public Text trophyCountText;
    public Text chestNextResetText;
    public Text gauntletProgressText;
    public GameObject gauntletProgressLines;

    public listItem_LeagueHeader leagueHeader;
    public Text rankNameText;
    public Text rankNumberText;
    public SpriteSwapper rankImage;

    public GameObject chestNextResetGo;
    public Text progressBarText;
    public Image progressBar;

    public Button battleLogsButton;
    public Button leaderboardButton;
    public Button fightButton;

    public subMenu_PvpTournamentRewards submenuPvpTournyRewards;

    public ToolTipAnimated toolTipTrophies;
    public ToolTipAnimated toolTipTourny;
    public ToolTipAnimated toolTipArenaChest;

    public Text txtToolTipTourny_CurrentRank;
    public Text txtToolTipTourny_HighestRank;
    public Text txtToolTipTourny_CurrentTrophies;
    public Text txtToolTipTourny_HighestTrophies;

    public subMenu_TournamentEnd subMenuTournamentEnd;
    public RectTransform currentRewardsParent;
    public bool endTournyMenuShown;

    public GameObject leagueHeaderPrefab;
    public GameObject leaderboardUserMiniPrefab;

    public menu_PvpPlacementMatches placementMatchMenu;

    public GameObject collectGauntletRewardsButton;

    /// <summary>
    /// Starts at positive infinity so UpdateChestTimer stays out of its reset branch until
    /// ShowDailyChestProgress stores a real countdown. Zero or below means the chest has reset.
    /// </summary>
    private float chestSecondsRemaining = float.PositiveInfinity;
    private int playerIndex;
    private int placementProgress;
    /// <summary>
    /// SetupWithBrawl adds this to the current DB timestamp to get nextRefresh, so the brawl is
    /// re-fetched 60 timestamp units after each setup.
    /// </summary>
    private long refreshInterval = 60;
    private long nextRefresh;
    /// <summary>
    /// Set by Setup or by an Update re-fetch, and cleared at the end of SetupWithBrawl; while it is
    /// set, Update starts no new brawl request. The placement branch of Setup never reaches
    /// SetupWithBrawl, so it stays set there.
    /// </summary>
    private bool refreshing;

    public bool isClosing;
    public bool isMatchmaking;

    private float testCD = 3;

    /// <summary>
    /// PlayerPrefs key holding rewards not yet collected; StartGauntletChestSequence clears it once
    /// the rewards are shown.
    /// </summary>
    public static readonly string UNCOLLECTED_REWARDS_JSON_KEY = "UncollectedPvpRewards";

    private bool placementCompleted = true;
    /// <summary>
    /// Filled by SetupGauntletChestSequence, then shown and cleared by StartGauntletChestSequence.
    /// </summary>
    private ServerObjects.ServerObj_Response rewardsResponseObj;

    public void Awake()
    {
    }

    /// <summary>
    /// Both flags are reset on every enable, so a menu that was closed, or hidden after
    /// matchmaking, can start matchmaking again.
    /// </summary>
    void OnEnable()
    {
        VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false);
        VillageManager.Instance.SetBottomVisible(false);

        isClosing = false;
        isMatchmaking = false;
    }

    /// <summary>
    /// Restores every top-bar element and the bottom bar that OnEnable hid. The skill-gem
    /// conditional tutorial check runs only when the intro tutorial is not active.
    /// </summary>
    public override void CloseMenu()
    {
        VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true);
        VillageManager.Instance.SetBottomVisible(true);

        isClosing = true;
        base.CloseMenu();
        if (IntroTutorialManager.Instance != null && IntroTutorialManager.isTutorial == false)
        {
            IntroTutorialManager.Instance.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SKILL_GEM);
        }
    }

    /// <summary>
    /// refreshing is raised first so Update cannot start its own brawl fetch while this setup is
    /// underway.
    /// </summary>
    public void Setup()
    {
        refreshing = true;
        NotificationManager.Get().ClearNotifications(NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.Pvp);
        playerNameText.text = BlitzHelper.currentUser.GetUsername();
        playerLevelText.text = BlitzHelper.currentUser.GetLevel().ToString();
        trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");

        //check placement state
        placementProgress = 0;
        // Counts the placement keys the user owns; with five keys defined and three held,
        // placementProgress is 3 and the placement sub-menu opens.
        for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
        {
            if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                placementProgress++;
        }
        if (placementProgress < DB.PvpDB.s_PlacementMatchkeys.Length)
        {
            placementMatchMenu.gameObject.SetActive(true);
            // Passes the progress shown last time, then stores the current progress so the next
            // open compares against it.
            placementMatchMenu.Setup(placementProgress, PlayerPrefs.GetInt("pvphighestplacementshown", 0));
            PlayerPrefs.SetInt("pvphighestplacementshown", placementProgress);
            // Tier 1 values drive the chest bar while no brawl is loaded.
            ShowDailyChestProgress(1);
        }
        else
        {
            placementMatchMenu.gameObject.SetActive(false);
            // The brawl arrives asynchronously and goes through the static lookup, so the animated
            // setup runs on the registered pvp menu.
            BrawlManager.Instance.GetBrawl(brawl => OnSetupWithBrawl(brawl, true));
        }

        placementCompleted = placementProgress >= DB.PvpDB.s_PlacementMatchkeys.Length;
        foreach (GameObject obj in disabledPrePlacementObjects)
        {
            obj.SetActive(placementCompleted);
        }

        foreach (Button button in notInteractablePrePlacementObjects)
        {
            button.interactable = placementCompleted;
        }

        // The collect button stays hidden until SetupGauntletChestSequence has a parsed response.
        collectGauntletRewardsButton.SetActive(false);
    }

    /// <summary>
    /// Needs SetupGauntletChestSequence to have run first. It shows the stored response, then
    /// clears the saved JSON key and the field, so the stored rewards are gone afterward.
    /// </summary>
    public void StartGauntletChestSequence()
    {
        menu_ShowRewards.ShowRewards(rewardsResponseObj);

        PlayerPrefs.SetString(UNCOLLECTED_REWARDS_JSON_KEY, null);

        rewardsResponseObj = null;

        collectGauntletRewardsButton.SetActive(false);
    }

    private void SetupGauntletChestSequence(string rewardsJson)
    {
        // BoolConverter is registered and null JSON values are ignored, so such fields keep their
        // defaults.
        var serializeSettings = new JsonSerializerSettings();
        serializeSettings.Converters.Add(new ServerManager.BoolConverter());
        serializeSettings.NullValueHandling = NullValueHandling.Ignore;

        rewardsResponseObj = JsonConvert.DeserializeObject<ServerObjects.ServerObj_Response>(rewardsJson, serializeSettings);

        collectGauntletRewardsButton.SetActive(true);
    }

    private void SetupWithBrawl(Brawl brawl, bool animated)
    {
        // Schedules the next periodic re-fetch checked in Update.
        nextRefresh = DBTimeHelper.GetCurrentDBTimestamp() + refreshInterval;

        subMenuTournamentEnd.gameObject.SetActive(false);

        //fill arena rewards tab
        if (brawl != null && brawl.tier > 0 && brawl.users != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
        {
            var player = brawl.UserByID(BlitzHelper.currentUser.ID);

            //show daily chest count
            ShowDailyChestProgress(brawl.tier);

            // A lower rank number is better, and 100 is the default when nothing is stored; for
            // example, rank 8 against a stored 12 saves 8.
            if (player.rank < PlayerPrefs.GetInt("highestPVPRank", 100))
            {
                PlayerPrefs.SetInt("highestPVPRank", player.rank);
            }
            if (BlitzHelper.currentUser.pvpTrophies > PlayerPrefs.GetInt("highestPVPTrophies", 0))
            {
                PlayerPrefs.SetInt("highestPVPTrophies", BlitzHelper.currentUser.pvpTrophies);
            }

            int h_trophy = PlayerPrefs.GetInt("highestPVPTrophies", 0);
            int h_rank = PlayerPrefs.GetInt("highestPVPRank", 100);

            txtToolTipTourny_CurrentRank.text = NumberFormatter.AddOrdinal(player.rank);
            txtToolTipTourny_HighestRank.text = NumberFormatter.AddOrdinal(h_rank);
            txtToolTipTourny_CurrentTrophies.text = "" + BlitzHelper.currentUser.pvpTrophies;
            txtToolTipTourny_HighestTrophies.text = "" + h_trophy;

            //get current rewards
            foreach (Transform item in currentRewardsParent)
            {
                GameObject.Destroy(item.gameObject);
            }

            var rewards = DB.PvpDB.GetTournamentRewards(brawl.tier);
            // Takes the first bracket whose inclusive range holds the rank; for example, rank 3
            // falls in a 1–5 bracket. No match leaves the reward row empty.
            var currentReward = rewards.FirstOrDefault(x => player.rank >= x.rankMin && player.rank <= x.rankMax);
            if (currentReward != null)
            {
                // The crafting DB flattens each reward item, and every resulting item carries its
                // source reward's quantity.
                var items = currentReward.rewards.SelectMany(x => DB.CraftingDB.FlattenItem(x.itemID).Select(i => new { item = i, x.quantity })).ToList();
                foreach (var rew in items)
                {
                    listItem_PvpMainHorizontalReward item = listItem_PvpMainHorizontalReward.InstantiateAsItem(rew.item, rew.quantity);
                    Vector3 pos = item.quantityText.rectTransform.localPosition;
                    pos.x = 90f;

                    item.transform.SetParent(currentRewardsParent, false);
                    item.transform.localScale = Vector3.one;
                    item.transform.rotation = Quaternion.identity;
                }
            }
        }
        else
        {
            leaderboardButton.interactable = false;

            ShowDailyChestProgress(1);
        }

        // Ended brawls are shown one after another in the tournament-end sub-menu.
        List<Brawl> endedBrawls = BrawlManager.Instance.GetEndedBrawls();
        if (endedBrawls != null)
        {
            System.Action onClose = () =>
            {
                BrawlManager.Instance.ClearEndedBrawls();
            };
            // Builds the chain back to front: each closure shows one ended brawl and passes the
            // previously built closure as its close action. With three brawls the order is 0, 1,
            // 2, then ClearEndedBrawls.
            for (int i = endedBrawls.Count - 1; i > 0; i--)
            {
                // Copied so each closure keeps its own index rather than the shared for-loop
                // variable.
                int index = i;
                System.Action next = onClose;
                onClose = () =>
                {
                    subMenuTournamentEnd.Setup(endedBrawls[index], next);
                };
            }

            subMenuTournamentEnd.Setup(endedBrawls[0], onClose);
        }

        // The animated path hides the window and zooms it in, and only then fills the mini
        // leaderboard and starts the tutorial story. The plain path does the same at once.
        if (animated)
        {
            LoadingManager.Instance.HideSmallLoad(() =>
            {
                mainWindow.gameObject.SetActive(false);

                ZoopAnimation.StartZoop(mainWindow, true, () =>
                {
                    FillMiniLeaderboard(brawl, animated);

                    DB.StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen");
                });
            });
        }
        else
        {
            LoadingManager.Instance.HideSmallLoad();
            mainWindow.gameObject.SetActive(true);

            FillMiniLeaderboard(brawl, animated);

            DB.StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen");
        }

        // Cleared only here, which lets Update schedule the next refresh.
        refreshing = false;
    }

    /// <summary>
    /// Static entry point for BrawlManager callbacks; it does nothing when the pvp menu is not
    /// found.
    /// </summary>
    public static void OnSetupWithBrawl(Brawl brawl, bool animated = false)
    {
        var menu = VillageManager.Instance.GetMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp);
        if (menu != null)
        {
            menu.SetupWithBrawl(brawl, animated);
        }
    }

    void ShowDailyChestProgress(int tier)
    {
        // Key is shown as progress and Value as the target for the next chest in this tier; for
        // example, 2 and 4 display 2/4 and a half-filled bar.
        var wins = DB.PvpDB.GetNextWinsRewardsValues(BlitzHelper.currentUser.pvpDailyWins, tier);
        var winsPerChest = wins.Value - wins.Key;
        var currentChestTier = DB.PvpDB.ChestTierForWins(BlitzHelper.currentUser.pvpDailyWins);

        progressBarText.text = string.Format("{0}/{1}", wins.Key, wins.Value);
        progressBar.fillAmount = (float)wins.Key / (float)wins.Value;

        // Shows 5 when the chest tier is 0 but the user already has daily wins, otherwise the tier
        // itself. The divider lines appear only when the target is 5.
        gauntletProgressText.text = (currentChestTier == 0 && BlitzHelper.currentUser.pvpDailyWins > 0 ? 5 : currentChestTier) + "/5";
        gauntletProgressLines.SetActive(wins.Value == 5);

        // Both values at zero means no chest is left today, so the text and fill set above are
        // replaced.
        if (wins.Value == 0 && wins.Key == 0)
        {
            progressBarText.text = "All chests claimed today!";
            progressBar.fillAmount = 1;
        }

        // A zero reset timestamp sets the countdown to 0, which sends UpdateChestTimer straight to
        // its reset branch.
        if (BlitzHelper.currentUser.pvpChestResetTS != 0)
        {
            chestSecondsRemaining = DBTimeHelper.SecondsUntilTimestamp(BlitzHelper.currentUser.pvpChestResetTS);
        }
        else
        {
            chestSecondsRemaining = 0;
        }
    }

    void FillMiniLeaderboard(Brawl brawl, bool animated)
    {
        if (brawl == null)
            return;

        // The league header is set up before the user lookup, so it still shows if the user is
        // missing from the brawl.
        LeagueHeaderData data = new LeagueHeaderData();
        data.brawl = brawl;
        leagueHeader.Setup(data);

        BrawlUser user = brawl.UserByID(BlitzHelper.currentUser.ID);
        if (user == null)
        {
            Debug.LogError("menu_Pvp.FillMiniLeaderboard: Current user does not exist in the current brawl.");
            return;
        }

        rankNumberText.text = user.rank.ToString();
    }

    

    public void StartMatchmaking()
    {
        //open up versus menu
        if (isMatchmaking)
            return;

        LoadingManager.Instance.EnableInputBlocker();

        isMatchmaking = true;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        //check match placement
        placementProgress = 0;
        // Recounted here rather than reusing the value from Setup, so the fake decision uses the
        // current keys.
        for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
        {
            if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                placementProgress++;
        }
        bool isFakePvp = placementProgress < DB.PvpDB.s_PlacementMatchkeys.Length;

        ServerManager.Instance.SendMSG_pvpGetOpponents(
            (ServerObjects.ServerObj_Response resp) =>
        {
            // On a missing response or opponent list, input and the matchmaking flag are released
            // so the player can retry.
            if(resp == null || resp.oppData == null)
            {
                LoadingManager.Instance.DisableInputBlocker();
                isMatchmaking = false;
                Debug.LogError(resp == null ? "menu_Pvp.StartMatchmaking: Matchmaking response is null." : "menu_Pvp.StartMatchmaking: Matchmaking opponent data is null.");
                PopupManager.Instance().NewOkayPopup("Arena Issue", "We could not find an opponent for you at this time. Please try again later.");
                return;
            }

            //convert the pet ids into actual pet instances so that we can send them to battle
            foreach (var oppData in resp.oppData)
            {
                if (oppData.pets != null)
                {
                    // Replaces each opponent's pet list with Pet instances built from the server
                    // data.
                    oppData.pets = oppData.pets.Select(pet => Pet.FromServer(pet)).ToList();
                }
            }

            //replace the opponent with a fake, if player has not finished the placement matches yet
            if (isFakePvp)
            {
                // Passed by ref because the array itself is replaced with a shorter one.
                ReplaceEnemiesWithFakes(ref resp.oppData);
            }

            //store it
            BattleInitData.potentialOpponentsData = new List<ServerObjects.pvpOppData>(resp.oppData);

            //show the fight menu
            VillageManager.Instance.OpenMenuAsync<menu_PvpVersusMenu>(VillageManager.MenuType.menu_PvpVersusMenu, (menu) =>
            {
                // This menu is hidden only after the versus menu has been set up with the
                // response.
                menu.Setup(resp);

                this.gameObject.SetActive(false);
            });
        });
    }

    public void ShowBattleLogs()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        VillageManager.Instance.OpenMenuAsync<menu_PvpBattleLogs>(VillageManager.MenuType.Menu_PvpBattleLogs, menu =>
        {
            menu.Setup();
        });
    }

    public void ShowTournamentRewards()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        submenuPvpTournyRewards.gameObject.SetActive(true);
    }

    public void ShowLeaderboard()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        VillageManager.Instance.OpenMenuAsync<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, (menu) =>
        {
            menu.Setup();
        });

    }

    public void ButtonOpenToolTipTrophy()
    {
        toolTipTrophies.gameObject.SetActive(true);
    }

    public void ButtonOpenToolTipTournament()
    {
        toolTipTourny.gameObject.SetActive(true);
    }

    public void ButtonOpenToolTipArenaChest()
    {
        toolTipArenaChest.gameObject.SetActive(true);
    }

    void Update()
    {
        UpdateChestTimer(Time.deltaTime);

        // Re-fetches once DB time reaches nextRefresh. refreshing stays set until SetupWithBrawl
        // clears it, so only one fetch runs at a time.
        if (!refreshing && DBTimeHelper.GetCurrentDBTimestamp() >= nextRefresh)
        {
            refreshing = true;
            BrawlManager.Instance.GetBrawl(brawl => OnSetupWithBrawl(brawl));
        }
    }

    /// <summary>
    /// Counts the cached seconds down by frame time. Once they reach zero, every frame resets the
    /// local daily win count to 0 and shows 0/1 on the chest bar.
    /// </summary>
    void UpdateChestTimer(float deltaTime)
    {
        if (chestSecondsRemaining > 0)
        {
            chestNextResetGo.SetActive(true);
            chestSecondsRemaining -= deltaTime;
            chestNextResetText.text = TimeStringConverter.SecToString((int)(chestSecondsRemaining), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
        else
        {
            chestNextResetGo.SetActive(false);
            BlitzHelper.currentUser.pvpDailyWins = 0;
            progressBarText.text = string.Format("{0}/{1}", 0, 1);
            progressBar.fillAmount = 0;
            chestNextResetText.text = string.Empty;
        }
    }

    /// <summary>
    /// With at least one opponent, keeps only the first and gives it the NPC units for the current
    /// placement progress. An empty array is left as is.
    /// </summary>
    void ReplaceEnemiesWithFakes(ref ServerObjects.pvpOppData[] pvpdata)
    {
        if (pvpdata.Length > 0)
        {
            var oppData = new ServerObjects.pvpOppData[1];
            var npcs = DB.PvpDB.GetFakedOpponents(this.placementProgress);

            oppData[0] = pvpdata[0];
            oppData[0].units = npcs;

            pvpdata = oppData;
            Debug.Log("pvp enemy has been faked");
        }
    }

    
}
