using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// PvP from the village with the player's taps: the hub, matchmaking and the team, the match and its rewards,
/// the leaderboards and tournaments, the battle logs; and the rules they rest on.
/// </summary>
public class PvpTests : PlayerRunTest
{
    const string s_Hub = "VillageManager/m_MenuParent/Menu_Pvp(Clone)/";

    /// The server's account at level 5 (PvP unlocks there: LevelUnlock "pvp"), its heroes at 1500 exp; placed: the
    /// three placement matches won (keys 11-13) with 90 trophies.
    string PvpAccount(bool placed, Action<JObject> change = null)
    {
        return Account(account =>
        {
            account["exp"] = 1000;
            foreach (JToken unit in ((JObject)account["units"]).PropertyValues()) unit["exp"] = 1500;
            if (placed)
            {
                foreach (string key in new[] { "11", "12", "13" }) account["keys"][key] = 1;
                account["numTrophies"] = 90;
            }
            change?.Invoke(account);
        });
    }

    /// Back from a match's reward screen to the village, which opens the hub again.
    const string s_Back = "tap RewardSequencePVP.Button_BackToMap\nwait 1500\ntexts\n";

    /// The taps from the start to the PvP hub.
    const string s_ToHub = "wait 1500\ntap menu_EventChallenge.CloseMenu\nwait 30\ntap VillageManager.m_ButtonArena\nwait 100\n";

    List<string> Run(string account, string taps, out List<string> commands)
    {
        List<string> log = RunTaps(taps, out commands, " --account=" + account);
        Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        return log;
    }

    [Fact]
    public void TheArenaButtonIsLockedBelowPvpsLevel()
    {
        List<string> log = Run(Account(a => { }), s_ToHub, out List<string> commands);
        Assert.Contains("[input] tap VillageManager.m_ButtonArena: not interactable", log);
        Assert.DoesNotContain(commands, c => c.StartsWith("pvp."));
    }

    [Fact]
    public void TheHubShowsTheBrawlAfterPlacementAndItsTooltipTheRanks()
    {
        List<string> log = Run(PvpAccount(true), s_ToHub + "texts\ntap menu_Pvp.ButtonOpenToolTipTournament\nwait 10\ntexts\n", out List<string> commands);
        Assert.Contains("pvp.getBrawl", commands);
        Assert.Equal("Stand-in Hero", Text(log, s_Hub + "playerNameText"));
        Assert.Equal("5", Text(log, s_Hub + "playerLevelText"));
        Assert.Equal("90", Text(log, s_Hub + "trophyCountText"));
        Assert.Equal("0/1", Text(log, s_Hub + "progressBarText"));
        Assert.Equal("STRAW LEAGUE", Text(log, s_Hub + "leagueHeader/leagueTitle"));
        // 90 trophies: third of the brawl's five (Brunhild 150, Torvald 180 above), whose band 2-3 gives five Mage tokens and crowns
        Assert.Equal("3", Text(log, s_Hub + "rankNumberText"));
        Assert.Equal(new[] { "x5", "x100" }, log.Where(l => l.StartsWith(s_Hub + "currentRewardsParent/")).Select(l => l.Substring(l.LastIndexOf(' ') + 1)).Distinct());
        // the tournament tooltip's texts show once it opens
        Assert.Single(log, l => l.StartsWith(s_Hub + "toolTipTourny/txtToolTipTourny_CurrentRank: 3rd"));
    }

    [Fact]
    public void AFightAfterANewOpponentForCoinsMeetsThatOpponentsHeroesInTheBattle()
    {
        const string team = "VillageManager/m_MenuParent/menu_PvpVersusMenu(Clone)/m_TeamSelect/";
        List<string> log = Run(PvpAccount(true), s_ToHub + "tap menu_Pvp.StartMatchmaking\nwait 100\ntexts\ntap SubMenu_PvpTeamSelect.ButtonNewOpponent\nwait 60\ntexts\n"
            + "tap MapHeroPanel#1.m_Button\ntap MapHeroPanel#1.m_Button\nwait 10\ntexts\ntap SubMenu_PvpTeamSelect.StartBattle\nwait 400\ntexts\n", out List<string> commands);
        // the defenders and the match sent at once, either first
        Assert.Equal(new[] { "pvp.getOpponents", "pvp.refreshOpponents", "pvp.setPVPDefender", "pvp.startMatch" },
            commands.Where(c => c.StartsWith("pvp.") && c != "pvp.getBrawl").Take(2).Concat(commands.Where(c => c == "pvp.setPVPDefender" || c == "pvp.startMatch").OrderBy(c => c)));
        // Brunhild, then Osric for 14 coins (at level 5: (0^2 + 10) * 1.4), the next at 16
        Assert.Equal(new[] { "Brunhild", "Osric" }, Texts(log, team + "m_OpponentName").Distinct());
        Assert.Equal(new[] { "14", "16" }, Texts(log, team + "m_NewEnemyCost").Distinct());
        Assert.Equal("4986", Text(log, "VillageManager/topBarMenu/currencySection/txtCoins"));
        Assert.Equal("380", Text(log, team + "m_PlayerPowerTotal"));
        // in the Battle scene: the two heroes against Osric's defenders
        Assert.Equal(s_ToVillage.Concat(new[] { "PreBattleClear", "Battle" }), Scenes(log));
        Assert.Equal(new[] { "Mage", "Knight" }, new[] { 4, 5 }.Select(i => Text(log, "BattleUIManager/characterUIHandlers" + i + "/m_NameText")));
    }

    [Fact]
    public void AFledPlacementMatchLosesTrophiesAndAWonOneGainsThemWithThePlacementKeyAndTheDaysChest()
    {
        // Placement unfinished, so the opponent's heroes are the first placement fakes; the heroes strong enough to beat them.
        string account = PvpAccount(false, a =>
        {
            a["numTrophies"] = 40;
            foreach (JToken unit in ((JObject)a["units"]).PropertyValues()) unit["exp"] = 4500;
        });
        List<string> log = Run(account, s_ToHub + "tap menu_Pvp.StartMatchmaking\nwait 100\n" + string.Concat(Enumerable.Repeat("tap MapHeroPanel#1.m_Button\n", 4))
            + "tap SubMenu_PvpTeamSelect.StartBattle\nwait 400\ntap menu_BattleOptions.OnMenuButtonTapped\ntap menu_BattleOptions.Flee\nwait 10\n"
            + "tap GenericPopup.m_YesButton\nwait 300\ntexts\n" + s_Back
            + "tap menu_Pvp.StartMatchmaking\nwait 100\ntap SubMenu_PvpTeamSelect.StartBattle\nwait 400\ntap menu_BattleOptions.ChangeGameSpeed 2\n"
            + "tap menu_BattleOptions.m_AutoBattleButton\nwait 3000\ntap RewardSequencePVP.Button_OpenBox\nwait 300\ntexts\ntap RewardSequencePVP.Button_OpenChest\nwait 300\n" + s_Back,
            out List<string> commands);
        Assert.Equal(s_ToVillage.Concat(Enumerable.Repeat(new[] { "PreBattleClear", "Battle", "PostBattleClear", "Village" }, 2).SelectMany(s => s)), Scenes(log));
        // the fled match is lost; the won one sends the first placement key with its result (the two requests at once, either first)
        List<string> ends = commands.Where(c => c == "pvp.matchOver" || c == "dev.addKey").ToList();
        Assert.Equal("pvp.matchOver", ends[0]);
        Assert.Equal(new[] { "dev.addKey", "pvp.matchOver" }, ends.Skip(1).OrderBy(c => c));
        Assert.Contains(log, l => l.Contains("\"cmd\":\"dev.addKey\",\"keyID\":11"));
        Assert.Equal(new[] { "Ursus Warcaller", "Natalia", "Lesser Wolf" }, new[] { 4, 5, 6 }.Select(i => Text(log, "BattleUIManager/characterUIHandlers" + i + "/m_NameText")));
        // the reward screen: the trophies before and their change, then the hub's trophies
        const string reward = "BattleUIManager/rewardSequencePVP/";
        Assert.Equal(new[] { "40", "20" }, log.Where(l => l.StartsWith(reward + "txtTrophyTotal: ")).Select(l => l.Split(' ').Last()).Distinct());
        Assert.Equal(new[] { "-20", "+30" }, log.Where(l => l.StartsWith(reward + "txtTrophyChange: ")).Select(l => l.Split(' ').Last()).Distinct());
        Assert.Equal(new[] { "20", "50" }, log.Where(l => l.StartsWith(s_Hub + "trophyCountText: ")).Select(l => l.Split(' ').Last()));
        // the day's first win reaches the first chest (PvpDB: one win): its Archer tokens, the token bar full
        Assert.Contains(log, l => l.StartsWith(reward + "m_ScrollboxRewards/contentBox/listItem_HeroPiece(Clone)/m_Quantity: x"));
        Assert.Equal("1/1", Text(log, reward + "m_TokenFillMenu/txtProgress"));
        Assert.Equal("1/5", Text(log, s_Hub + "gauntletProgressText"));
    }

    [Fact]
    public void AnEndedBrawlShowsItsStandingsAndTheLeaderboardsTabsAndTheTournamentRewardsOpen()
    {
        // The brawl ended a minute before the server started: the hub shows it ended, then the leaderboard's brawl
        // tab (scrolled to the player), its world tab (scrolled down, which fetches the next hundred, to the player's
        // rank 149 behind 146 champions and two rivals), the tournament rewards of the player's league and the next one.
        List<string> log = Run(PvpAccount(true, a => a["brawlEnd"] = -60), s_ToHub + "texts\ntap subMenu_TournamentEnd.ButtonOk\nwait 30\n"
            + "tap menu_Pvp.ShowLeaderboard\nwait 60\ntap ScrollBox2.ScrollToIndex 2\nwait 10\ntexts\ntap menu_PvpLeaderboard.Button_World\nwait 30\n"
            + "tap ScrollBox2.ScrollToIndex 90\nwait 60\ntap ScrollBox2.ScrollToIndex 148\nwait 10\ntexts\ntap menu_PvpLeaderboard.Button_Brawl\nwait 30\ntexts\n"
            + "tap menu_PvpLeaderboard.ButtonOpenRewards\nwait 60\ntexts\n"
            + "tap subMenu_PvpTournamentRewards.Button_ShowNextUp\nwait 30\ntexts\n", out List<string> commands);
        Assert.Equal("Straw", Text(log, s_Hub + "subMenuTournamentEnd/txtLeageName"));
        Assert.StartsWith("End of Season (", Text(log, s_Hub + "subMenuTournamentEnd/txtLeagueTimeRange"));
        Assert.Contains(s_Hub + "subMenuTournamentEnd/scrollBox/contentBox/leaderboardUserPrefab(Clone)/username: Stand-in Hero", log);
        Assert.Equal(new[] { "pvp.getWorldPVPRankings", "pvp.getWorldPVPRankings" }, commands.Where(c => c == "pvp.getWorldPVPRankings"));
        const string board = "VillageManager/m_MenuParent/Menu_PvpLeaderboard(Clone)/";
        Assert.Equal("Straw League", Text(log, board + "tournamentNameText"));
        List<string> rows = log.Where(l => l.StartsWith(board + "scrollBox/contentBox/leaderboardUserPrefab(Clone)/")).Select(l => l.Substring(l.LastIndexOf('/') + 1)).ToList();
        Assert.Contains("username: Brunhild", rows);
        // the player's row on each tab: its rank is the line before its name
        Assert.Equal(new[] { "3.", "149." }, rows.Select((r, i) => i).Where(i => rows[i] == "username: Stand-in Hero").Select(i => rows[i - 1].Split(' ').Last()).Distinct());
        // back on the brawl tab: its last players, held inside the view, at once
        Assert.Equal("username: Maelis", rows.Last(r => r.StartsWith("username: ")));
        const string rewards = s_Hub + "submenuPvpTournyRewards/";
        Assert.Equal(new[] { "STRAW LEAGUE", "STONE LEAGUE" }, Texts(log, rewards + "txtTournyName").Distinct());
        Assert.Equal(new[] { "1", "2-3", "4-10", "1", "2-10" }, log.Where(l => l.StartsWith(rewards + "listRewards/contentBox/listItem_PvpTournyWeekReward(Clone)/txtRankRange: "))
            .Select(l => l.Split(' ').Last()));
        Assert.Equal("MAGE MAGE", Text(log, rewards + "characterName"));
    }

    [Fact]
    public void TheBattleLogsAreEmptyBeforeAMatchAndThenShowItWithItsStats()
    {
        // No match yet: no rows (the empty state). Then a match against Maelis (a stand-in with one Archer), fled,
        // is the log's row, whose stats show both sides.
        List<string> log = Run(PvpAccount(true, a => a["pvpRefreshCount"] = 2), s_ToHub + "tap menu_Pvp.ShowBattleLogs\nwait 60\ntexts\n"
            + "tap menu_PvpBattleLogs.CloseMenu\nwait 30\ntap menu_Pvp.StartMatchmaking\nwait 100\ntap MapHeroPanel#1.m_Button\ntap MapHeroPanel#1.m_Button\nwait 10\n"
            + "tap SubMenu_PvpTeamSelect.StartBattle\nwait 400\ntap menu_BattleOptions.OnMenuButtonTapped\ntap menu_BattleOptions.Flee\nwait 10\n"
            + "tap GenericPopup.m_YesButton\nwait 300\n" + s_Back + "tap menu_Pvp.ShowBattleLogs\nwait 60\ntexts\ntap listItem_PvpBattleLog.statsButton\nwait 60\ntexts\n",
            out List<string> commands);
        Assert.Equal(2, commands.Count(c => c == "pvp.getPVPLogs"));
        const string row = "VillageManager/m_MenuParent/Menu_PvpBattleLogs(Clone)/scrollBox/contentBox/listItem_PvpBattleLog(Clone)/";
        int firstRow = log.FindIndex(l => l.StartsWith(row));
        Assert.True(firstRow > log.FindIndex(l => l.StartsWith("[scene] PostBattleClear")), "a row before the match");
        Assert.Equal("Maelis", Text(log, row + "opponentUsername"));
        Assert.Equal("4", Text(log, row + "opponentLevel"));
        Assert.Equal("-20", Text(log, row + "trophyChange"));
        Assert.EndsWith(" ago", Text(log, row + "timeSinceText"));
        Assert.Equal("LEVEL 1", Text(log, row + "unitsParent/listItem_UnitPvp(Clone)/levelText"));
        const string stats = "VillageManager/m_MenuParent/Menu_PvpBattleStats(Clone)/";
        Assert.Equal(new[] { "Stand-in Hero", "DEFEATED", "70 -20", "380" },
            new[] { "playerName", "playerHeader", "playerTrophies", "playerPower" }.Select(t => Text(log, stats + "player/" + t)));
        Assert.Equal(new[] { "Maelis", "WINNER!", "20", "20" },
            new[] { "playerName", "playerHeader", "playerTrophies", "playerTrophyChange" }.Select(t => Text(log, stats + "opponent/" + t)));
        Assert.Equal(2, log.Count(l => l.StartsWith(stats + "player/unitsParent/listItem_UnitPvp(Clone)/levelText: ")));
    }

    /// The repository's tables as the game reads them.
    void UsePvpData()
    {
        UseGameData();
        LoadBindata();
        GSCharacter.LoadFromBinary();
        new GSCharacter().ClearCache();
    }

    [Fact]
    public void TheLeagueIsTheTierWhoseTrophyRangeHoldsTheTrophies()
    {
        UsePvpData();
        Assert.Equal(new[] { "Straw", "Straw", "Stone", "Stone", "Black Iron", "Black Iron" },
            new[] { 0, 199, 200, 499, 500, 100000 }.Select(t => PvpDB.GetPVPTierByTrophyCount(t).name));
    }

    [Fact]
    public void TheDaysWinsCountTheChestsReachedAndTheWinsToTheNext()
    {
        // PvpDB's chests at 1, 2, 4, 6 and 10 wins a day: the chests reached (0 once past the last, which the hub shows as 5/5)
        // and the next chest's wins so far and wins needed
        UsePvpData();
        Assert.Equal(new[] { 0, 1, 2, 2, 3, 3, 4, 0 }, new[] { 0, 1, 2, 3, 4, 5, 6, 10 }.Select(PvpDB.ChestTierForWins));
        Assert.Equal(new[] { (0, 1), (0, 1), (0, 2), (1, 2), (3, 4), (0, 0) },
            new[] { 0, 1, 2, 3, 9, 10 }.Select(w => PvpDB.GetNextWinsRewardsValues(w, 1)).Select(v => (v.Key, v.Value)));
    }

    [Fact]
    public void ANewOpponentCostsMoreWithEachRefreshAndWithThePlayersLevel()
    {
        // ceil((refreshes^2 + 10) * (1 + (level - 1) * 0.1)), as the team select shows it and the server takes it
        Func<string, JToken> table = name => JToken.Parse(File.ReadAllText(Path.Combine(Player.FindRoot(), "data", "tables", name + ".json")));
        foreach (var (exp, prices) in new[] { (0L, new[] { 10, 11, 14, 19 }), (1000L, new[] { 14, 16, 20, 27 }) })
        {
            JObject account = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json")));
            account["exp"] = exp;
            var commands = new Commands(account, (JObject)table("BattleDB"), (JObject)table("CraftingDB"), table);
            Assert.Equal(prices, Enumerable.Range(0, 4).Select(commands.RefreshPrice));
        }
    }

    [Fact]
    public void EachPlacementMatchHasItsFakeOpponentsOfHeroesInTheCharacterTable()
    {
        UsePvpData();
        Assert.Equal(new[] { "Ursus Warcaller", "Natalia", "Lesser Wolf" }, Fakes(0));
        Assert.Equal(new[] { "Red Branch Ranger", "Centaur Lancer", "Sap Stumbler" }, Fakes(1));
        Assert.Equal(new[] { "Trelis Barbarian", "Dark Wisp", "Lesser Wolf", "Unicorn" }, Fakes(2));
        Assert.Equal(Fakes(2), Fakes(3));
    }

    static IEnumerable<string> Fakes(int progress)
    {
        return PvpDB.GetFakedOpponents(progress).Values.Select(u => GSCharacter.ByClassID(u.classID).displayName);
    }
}
