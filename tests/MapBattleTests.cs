using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The map battles and what the world map leads to, run from the village with the player's taps.
/// </summary>
public class MapBattleTests : PlayerRunTest
{
    [Fact]
    public void TheBattleTapsWinAMapBattleWhoseRewardsTheRewardScreenAndTheTopBarShow()
    {
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + Path.Combine(Player.FindRoot(), "player", "battle.taps"));
            Assert.Equal(s_ToVillage.Concat(new[] { "PreBattleClear", "Battle", "PostBattleClear", "Village" }), Scenes(log));
            Assert.Equal(new[] { "battle.battleStart", "battle.battleOver" }, Commands(server.Lines).Where(c => c.StartsWith("battle.")));
            // battle 101's reward row: 50-100 coins, 10 player exp, 10-20 exp for each of the three heroes
            string reward = "BattleUIManager/rewardSequencePVE/";
            string coins = log.Single(l => l.StartsWith(reward + "m_ItemRewardArea/listItem_GenericItem(Clone)/m_TxtQuantity: x"));
            int won = int.Parse(coins.Substring(coins.LastIndexOf('x') + 1));
            Assert.InRange(won, 50, 100);
            Assert.Contains(reward + "m_TxtXPEarned: +10", log);
            IEnumerable<int> exp = log.Where(l => l.StartsWith(reward + "m_UnitRewardArea/listItem_RewardUnit(Clone)/m_ExpBar/m_XPText: "))
                .Select(l => int.Parse(l.Substring(l.IndexOf(": ") + 2).Split(' ')[0]));
            Assert.Equal(3, exp.Count());
            Assert.All(exp, e => Assert.InRange(e, 10, 20));
            Assert.Contains("VillageManager/topBarMenu/currencySection/txtCoins: " + (5000 + won), log);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
    }

    [Fact]
    public void ASkillChosenByHandHitsTheTargetTappedTwice()
    {
        // Two heroes; on the first hero's turn its first skill, then the second slime (BattleCharacter#4) tapped twice.
        List<string> log = RunTaps(ToFight(1, 2) + "tap SkillSelectionPanelBehaviour.buttonPressed 0\ntap BattleManager.charClicked BattleCharacter#4\n"
            + "tap BattleManager.charClicked BattleCharacter#4\nwait 300\ntexts\n", out _);
        // the slimes' health (333 each) on their overhead bars: one hit, the other only shows the next hero's preview
        List<int> health = log.Where(l => l.StartsWith("BattleUIManager/characterUIHandlers") && l.EndsWith("/333") && !l.Contains("<color"))
            .Select(l => int.Parse(l.Substring(l.IndexOf(": ") + 2).Split('/')[0])).ToList();
        Assert.Single(health, h => h < 333);
    }

    [Fact]
    public void AStatusIconsTooltipShowsItsText()
    {
        // One hero, the Cleric: its Bless on itself, then a tap on its status icon.
        List<string> log = RunTaps(ToFight(1, 1) + "tap SkillSelectionPanelBehaviour.buttonPressed 2\ntap BattleManager.charClicked BattleCharacter#1\n"
            + "tap BattleManager.charClicked BattleCharacter#1\nwait 300\ntap DMStatusPanel.m_TooltipButton\nwait 10\ntexts\n", out _);
        Assert.Equal("ATTACK UP", Text(log, "Tooltip/m_MainPanel/m_SectionalHeaderText"));
        Assert.Equal("Attack raised by 30%.", Text(log, "Tooltip/m_MainPanel/m_SectionalInfoText"));
    }

    [Fact]
    public void TheEventsBattleWhoseStoryIsUnseenIsFoughtToItsRewards()
    {
        // Battle 101 beaten: the event's fight is battle 102, whose story (two steps before the wave, one after) the popup
        // canvas, first made in the battle, shows.
        string next = "tap StoryPopup.m_ContinueScreenwideButton\nwait 5\n";
        List<string> log = RunTaps("wait 1500\ntap menu_EventChallenge.FightPressed\nwait 30\ntap MapHeroPanel#1.m_Button\ntap MapHeroPanel#2.m_Button\nwait 30\n"
            + "tap subMenu_HeroPicker.ButtonFight\nwait 400\n" + next + next + "tap menu_BattleOptions.ChangeGameSpeed 2\n"
            + "tap menu_BattleOptions.m_AutoBattleButton\nwait 3000\n" + next + "wait 200\ntouch\nwait 600\ntexts\n", out List<string> commands,
            " --account=" + AccountWithKeys(1101));
        Assert.Contains(log, l => l.Contains("{\"cmd\":\"battle.battleStart\",\"battleID\":102"));
        Assert.NotNull(Text(log, "BattleUIManager/rewardSequencePVE/m_TxtXPEarned"));
        Assert.Contains("battle.battleOver", commands);
    }

    [Fact]
    public void ABossBattleMeetsItsBossAfterTheFirstWaveAndIsWon()
    {
        // Battle 103 (101 and 102 beaten): a wolf and a goblin, then the Wyld Troll, whose intro plays before its wave.
        List<string> log = RunTaps(ToFight(3, 3) + "tap menu_BattleOptions.ChangeGameSpeed 2\ntap menu_BattleOptions.m_AutoBattleButton\n"
            + string.Concat(Enumerable.Repeat("wait 300\ntexts\n", 10)), out List<string> commands, " --account=" + AccountWithKeys(1101, 1102));
        Assert.Contains("char Wolf Wolf dead: True", log);
        Assert.Contains("BattleUIManager/bossCharacterUIHandler/m_NameText: Wyld Troll", log);
        Assert.Contains("char Wyld Troll Wyld Troll dead: True", log);
        Assert.Equal(new[] { "battle.battleStart", "battle.battleOver" }, commands.Where(c => c.StartsWith("battle.")));
    }

    [Fact]
    public void ALostOrFledBattleGoesBackToTheVillageWithoutRewards()
    {
        // Lost: the Knight alone against battle 103, back from the lost panel. Fled: from the options, confirmed.
        string lose = Path.Combine(root, "lose.taps"), flee = Path.Combine(root, "flee.taps");
        File.WriteAllText(lose, ToFight(3, 1).Replace("tap MapHeroPanel#1", "tap MapHeroPanel#4") + "tap menu_BattleOptions.ChangeGameSpeed 2\n"
            + "tap menu_BattleOptions.m_AutoBattleButton\nwait 2500\ntap BattleUIManager.ButtonBackToVillage\nwait 1500\n" + s_TopBar);
        File.WriteAllText(flee, ToFight(1, 2) + "tap menu_BattleOptions.OnMenuButtonTapped\ntap menu_BattleOptions.Flee\nwait 10\ntexts\n"
            + "tap GenericPopup.m_YesButton\nwait 1500\n" + s_TopBar);
        using (Program server = StartServer(out string endpoints, " --account=" + AccountWithKeys(1101, 1102)))
        {
            List<string> lost = RunPlayer(endpoints, Path.Combine(root, "lose"), "--frames=0 --input=" + lose);
            Assert.Contains("char Knight Knight dead: True", lost);
            List<string> fled = RunPlayer(endpoints, Path.Combine(root, "flee"), "--frames=0 --input=" + flee);
            Assert.Contains("PopupCanvas(Clone)/m_GenericPopup/m_TitleText: Quit Battle", fled);
            foreach (List<string> log in new[] { lost, fled })
            {
                Assert.Equal(new[] { "PreBattleClear", "Battle", "PostBattleClear", "Village" }, Scenes(log).Skip(s_ToVillage.Length));
                Assert.Contains("VillageManager/topBarMenu/currencySection/txtCoins: 5000", log);
            }
            Assert.DoesNotContain("battle.battleOver", Commands(server.Lines));
        }
    }

    [Fact]
    public void AFightWithTooLittleStaminaOpensTheOutOfStaminaMenuWhoseBuyRefillsIt()
    {
        string account = Account(acc => acc["pveStamina"] = 2), taps = Path.Combine(root, "stamina.taps"); // battle 101 costs 5
        File.WriteAllText(taps, "wait 1500\ntap VillageManager.ButtonMap\nwait 60\ntap MapMissionPanel#1.m_SelectButton\nwait 10\n"
            + "tap menu_Map.ButtonOpenHeroPicker\nwait 60\ntexts\ntap menu_OutOfPVEStamina.Button_BuyEnergy\nwait 60\ntexts\n");
        using (Program server = StartServer(out string endpoints, " --account=" + account))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            // amount, cost (crowns), refill time, stamina; then the same after the buy (store item 90301: 30 for 50 crowns)
            IEnumerable<string> texts = log.Where(l => l.StartsWith("VillageManager/m_OverlayParent/Menu_OutOfPVEStamina(Clone)/"))
                .Select(l => l.Substring(l.IndexOf(": ") + 2)).Select(t => t.StartsWith("FILLS IN") ? "FILLS IN" : t);
            Assert.Equal(new[] { "x30", "50", "FILLS IN", "2/30", "x30", "50", "ENERGY FULL!", "32/30" }, texts);
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "village.craft"));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
    }

    [Fact]
    public void TheRefillTappedTwiceBeforeItsReplyBuysOnce()
    {
        List<string> log = RunTaps("wait 1500\ntap VillageManager.ButtonMap\nwait 60\ntap MapMissionPanel#1.m_SelectButton\nwait 10\ntap menu_Map.ButtonOpenHeroPicker\n"
            + "wait 60\ntap menu_OutOfPVEStamina.m_RefillButton\ntap menu_OutOfPVEStamina.m_RefillButton\nwait 60\n", out List<string> commands,
            "--account=" + Account(acc => acc["pveStamina"] = 2));
        Assert.Contains("[input] tap menu_OutOfPVEStamina.m_RefillButton: not interactable", log);
        Assert.Equal(1, commands.Count(c => c == "village.craft"));
    }

    [Fact]
    public void AnEventLeftWithNoBattleStillOpensInTheVillage()
    {
        // the server leaves out an event battle that BattleDB lacks: here all of them
        List<string> log = RunTaps("wait 1500\ntexts\n", out _, "--account=" + Account(acc => acc["eventData"]["challengeEventBattles"] = new Newtonsoft.Json.Linq.JObject()));
        Assert.Equal("0/0", Text(log, "VillageManager/m_MenuParent/Menu_EventChallenge(Clone)/progress"));
        Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void TheChallengeEventsFirstBattleIsFoughtFromTheEventAndItsRewardCollected()
    {
        // The event that opens at start: its fight, an auto battle, back to the event, the beaten checkpoint's
        // reward collected from its tooltip; then the event again from its tracker badge.
        string taps = Path.Combine(root, "event.taps");
        File.WriteAllText(taps, "wait 1500\ntexts\ntap menu_EventChallenge.FightPressed\nwait 30\ntap MapHeroPanel#1.m_Button\ntap MapHeroPanel#2.m_Button\n"
            + "wait 30\ntap subMenu_HeroPicker.ButtonFight\nwait 400\ntap menu_BattleOptions.m_AutoBattleButton\nwait 3600\ntap RewardSequencePVE.ButtonVillage\n"
            + "wait 5000\ntexts\ntap EventChallengeTooltip.Tapped\nwait 10\ntexts\nwait 200\ntap menu_EventChallenge.CloseMenu\nwait 60\n"
            + "tap listItem_TrackerBadge.ButtonPressed\nwait 60\ntexts\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            string menu = "VillageManager/m_MenuParent/Menu_EventChallenge(Clone)/";
            Assert.Equal(new[] { "0/2", "1/2", "1/2", "1/2" }, Texts(log, menu + "progress"));
            Assert.Contains(menu + "checkpointParent/checkpointPrefab(Clone)/tooltipPosition/tooltip/rarity: COMMON TOKEN", log);
            Assert.Contains("VillageManager/m_MenuParent/Menu_ShowRewards(Clone)/m_TextQuantity: x1", log);
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "event.collectChallengeEventBattleRewards"));
        }
    }

    [Fact]
    public void QuickLootOfABeatenBattleShowsItsLootAndTakesItsCosts()
    {
        // Battle 101 counts as beaten with its winKey (1101) on the account.
        string accountFile = AccountWithKeys(1101), taps = Path.Combine(root, "loot.taps");
        File.WriteAllText(taps, "wait 1500\ntap VillageManager.ButtonMap\nwait 60\ntap MapMissionPanel.m_SelectButton\nwait 10\ntap menu_Map.ButtonQuickMenu\nwait 30\n"
            + "tap SubMenu_QuickLoot.ButtonGO\nwait 200\ntexts\ntap SubMenu_QuickLoot.ButtonTapToClose\nwait 60\ntap menu_Map.CloseMenu\nwait 60\ntexts\n");
        using (Program server = StartServer(out string endpoints, "--account=" + accountFile))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "battle.quickLoot"));
            // the quick loot's costs (stamina, kitsune chips), then the chest: the coins rolled and the Knight tokens
            Assert.Contains("VillageManager/m_MenuParent/Menu_Map(Clone)/m_QuickLoot/m_EnergyCost: 5", log);
            Assert.Contains("VillageManager/m_MenuParent/Menu_Map(Clone)/m_QuickLoot/m_TimeScrollCost: 1", log);
            string coins = log.Single(l => l.StartsWith("VillageManager/fxCamera/m_ItemRewardArea/listItem_GenericItem(Clone)/m_TxtQuantity: x"));
            int added = int.Parse(coins.Substring(coins.LastIndexOf('x') + 1));
            Assert.InRange(added, 50, 100);
            Assert.Contains(log, l => l.StartsWith("VillageManager/fxCamera/m_ItemRewardArea/listItem_HeroPiece(Clone)/m_Quantity: x"));
            // back in the village, the top bar: the coins with the loot, the PvE stamina less the battle's 5
            Assert.Contains("VillageManager/topBarMenu/currencySection/txtCoins: " + (5000 + added), log);
            Assert.Contains("VillageManager/topBarMenu/pveStamSection/txtStaminaPVE: 25/30", log);
        }
    }
}
