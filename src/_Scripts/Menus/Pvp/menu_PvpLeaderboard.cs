/*
 * Shows arena rankings in three tabs switched by SetState. The brawl tab fetches the current brawl
 * and lists its users, the world tab shows rankings cached by GetWorldRankings, and the guild tab
 * only clears the list. World ranks are requested in pages of 100, then merged, sorted by rank and
 * reindexed; OnScroll asks for the next page as the centred row nears the highest loaded rank.
 * Update shows the countdown to brawlEnd, which SetupBrawl sets, and each brawl shown is saved to
 * PlayerPrefs as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class menu_PvpLeaderboard : GameMenu
{
    public Text tournamentNameText;
    public Text tournamentTimerText;
    public ScrollBox2 scrollBox;
    public GameObject leaderboardUserPrefab;
    public GameObject leaderboard;
    public GameObject header;
    public GameObject worldTab;
    public GameObject guildTab;
    public GameObject weeklyBrawlTab;
    private int worldRankMin;
    private int worldRankMax;
    /// <summary>
    /// Grows as pages arrive and is not cleared in this class; each entry's index is its position
    /// after sorting by rank.
    /// </summary>
    List<LeaderboardUserDataFull> worldRankings = new List<LeaderboardUserDataFull>();
    public string State {
        get {
            return state;
        }
    }
    private string state;

    private bool gettingRankings;

    private long tournamentSecondsRemaining = long.MaxValue;
    
    /// <summary>
    /// Tapping the active tab again returns early, so the list is not rebuilt.
    /// </summary>
    private void SetState(string state)
    {
        if(this.state == state)
            return;

        this.state = state;

        Dictionary<string, GameObject> tabs = new Dictionary<string, GameObject>();
        tabs.Add("guild", guildTab);
        tabs.Add("world", worldTab);
        tabs.Add("brawl", weeklyBrawlTab);

        // The chosen tab is moved to the last sibling so it draws over the other tabs.
        foreach (KeyValuePair<string, GameObject> tab in tabs)
        {
            if(state == tab.Key)
            {
                tab.Value.transform.SetAsLastSibling();
            } else
            {
                tab.Value.transform.SetAsFirstSibling();
            }
        }

        // The header shows only in the brawl tab, which pushes the list top down to -129 instead
        // of -50.
        header.SetActive(state == "brawl");
        RectTransform leaderboard_RT = leaderboard.GetComponent<RectTransform>();
        leaderboard_RT.offsetMax = new Vector2(leaderboard_RT.offsetMax.x, state == "brawl" ? -129 : -50);

        scrollBox.Clear();

        if (state == "world")
        {
            //populate world tab from existing data.
            scrollBox.AddItems(worldRankings, leaderboardUserPrefab, false);
        } else if(state == "brawl")
        {
            BrawlManager.Instance.GetBrawl(brawl => SetupBrawl(brawl));
        }
    }

 

    /// <summary>
    /// Starts at long.MaxValue so Update shows a far-off end until SetupBrawl stores the real one.
    /// </summary>
    long brawlEnd = long.MaxValue;
    void Update()
    {
        tournamentSecondsRemaining = brawlEnd - DBTimeHelper.GetCurrentDBTimestamp();

        if (tournamentSecondsRemaining >= 0)
        {
            tournamentTimerText.text = string.Format("Brawl Ends: {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        }
        else
        {
            tournamentTimerText.text = "Brawl Ended";
        }
    }

    public void Setup()
    {
        VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false);

        SetState("brawl");

        // Starts loading world ranks 0 to 99 in the background while the brawl tab is shown.
        GetWorldRankings(0, 99);
    }

    void GetWorldRankings(int minRank, int maxRank, System.Action onComplete = null)
    {
        // OnScroll requests no more pages while this is set; it is cleared only after a
        // successful, non-empty response.
        gettingRankings = true;
        ServerManager.Instance.SendMSG_getWorldPVPRankings(
        minRank, 
        maxRank,
        (ServerObjects.ServerObj_Response resp) =>
        {    
            if(resp != null && resp.success && resp.leaderboardUsers != null && resp.leaderboardUsers.Count > 0)
            {
                resp.leaderboardUsers.ForEach(x => {
                    // Entries without a tier get one derived from their trophy count.
                    if (x.tier == 0)
                    {
                        x.tier = DB.PvpDB.GetPVPTierByTrophyCount(x.user.trophies).ID;
                    }
                });
                worldRankings.AddRange(resp.leaderboardUsers);
                // Merged pages are sorted by rank and reindexed, so positions stay continuous
                // across pages.
                worldRankings.Sort((x, y) => x.user.rank.CompareTo(y.user.rank));
                for (int i = 0; i < worldRankings.Count; i++)
                {
                    worldRankings[i].index = i;
                }
                // worldRankMin starts at 0, so Min keeps it there. worldRankMax becomes 99 after
                // the first page and 198 after the next.
                worldRankMin = Mathf.Min(worldRankMin, minRank);
                worldRankMax = Mathf.Max(worldRankMax, maxRank);
                gettingRankings = false;
                if(onComplete != null)
                {
                    onComplete();
                }
            }
        });
    }

    public void SetupBrawl(Brawl brawl)
    {
        Brawl prevBrawl = null;
        // Loads the brawl saved by the previous call, if there is one.
        if(!string.IsNullOrEmpty(PlayerPrefs.GetString("PrevBrawl", string.Empty)))
        {
            prevBrawl = JsonConvert.DeserializeObject<Brawl>(PlayerPrefs.GetString("PrevBrawl", string.Empty));
            Debug.Log("prev tourny data found!");
        }

        if (brawl != null)
        {
            tournamentNameText.text = DB.PvpDB.GetPVPTier(brawl.tier).name + " League";
            brawlEnd = brawl.end;

            if (brawl.users != null)
            {
                int leftBoardCount = 0;
                List<LeaderboardUserDataFull> users = new List<LeaderboardUserDataFull>(brawl.users.Count);
                for (int i = 0; i < brawl.users.Count; i++)
                {
                    LeaderboardUserDataFull user = new LeaderboardUserDataFull();
                    user.user = brawl.users[i];
                    user.tier = brawl.tier;
                    user.index = 1;
                    users.Add(user);
                    if(brawl.users[i].userID == BlitzHelper.currentUser.ID)
                    {
                        leftBoardCount = i;
                    }
                }

                scrollBox.AddItems<LeaderboardUserDataFull>(users, leaderboardUserPrefab, true);
            }
        }
        
        //save brawl data
        var lbData = JsonConvert.SerializeObject(brawl);
        // Saves the current brawl so the next call can read it back as PrevBrawl.
        if (!string.IsNullOrEmpty(lbData))
        {
            PlayerPrefs.SetString("PrevBrawl", lbData);
        }
    }

    public void ButtonOpenRewards()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Finds the pvp menu in the scene, opens its rewards sub-menu, then closes this
        // leaderboard.
        menu_Pvp parent = GameObject.FindObjectOfType<menu_Pvp>();
        parent.ShowTournamentRewards();

        CloseMenu();
    }

    void OnEnable()
    {
        scrollBox.onScroll += OnScroll;
        base.OnEnable();
    }

    void OnDisable()
    {
        // Clears the list, removes the scroll handler and restores only the third top-bar element.
        scrollBox.Clear();
        scrollBox.onScroll -= OnScroll;
        VillageManager.Instance.SetTopVisible(false, false, true, false, false, false, false);
        base.OnDisable();
    }

    private void OnScroll(ScrollBox2DataSource centerItem)
    {
        // Pages only in the world tab, and only when no request is pending.
        if(state != "world" || gettingRankings)
        {
            return;
        }

        LeaderboardUserDataFull data = centerItem as LeaderboardUserDataFull;
        // Fetches the next 100 ranks when the centred row is within 25 of the highest loaded rank;
        // for example, rank 80 with worldRankMax 99 requests 99 to 198. The list is rebuilt only
        // if the world tab is still active when the page arrives.
        if(data != null && (worldRankMax - data.user.rank) < 25)
        {
            GetWorldRankings(worldRankMax, worldRankMax + 99, () =>
            {
                if(state == "world")
                {
                    scrollBox.Clear();
                    scrollBox.AddItems(worldRankings, leaderboardUserPrefab, false);
                }
            });
        }
    }

    public void Button_World()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SetState("world");
    }

    public void Button_Guild()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SetState("guild");
    }

    public void Button_Brawl()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SetState("brawl");
    }
}
