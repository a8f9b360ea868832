using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The start as a player meets it: the stand-in server, the player program, real_start_scene to the village.
/// </summary>
public class StartTests : GameTest
{
    static readonly string[] s_ToVillage = { "real_start_scene", "StartScene", "SocialAccountCheck", "StartScene", "LoginScene", "StartScene", "Village" };

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// A program of the test's folder, run with dotnet; its output is collected line by line.
    sealed class Program : IDisposable
    {
        readonly Process m_Process;
        readonly List<string> m_Lines = new List<string>();

        public Program(string dll, string args)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            m_Process = Process.Start(info);
            m_Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Lines) m_Lines.Add(e.Data); };
            m_Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (m_Lines) m_Lines.Add(e.Data); };
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
        }

        public List<string> Lines { get { lock (m_Lines) return m_Lines.ToList(); } }

        public void WaitFor(string line)
        {
            var clock = Stopwatch.StartNew();
            while (!Lines.Any(l => l.Contains(line)))
            {
                Assert.True(clock.Elapsed.TotalSeconds < 60, "no \"" + line + "\" in:\n" + string.Join("\n", Lines));
                System.Threading.Thread.Sleep(20);
            }
        }

        public void WaitForExit()
        {
            Assert.True(m_Process.WaitForExit(180000), "still running:\n" + string.Join("\n", Lines));
            m_Process.WaitForExit();
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.Dispose();
        }
    }

    Program StartServer(out string endpoints, string more = "")
    {
        int port = FreePort();
        var server = new Program("GameServer.dll", "--port=" + port + " " + more);
        server.WaitFor("listening on");
        endpoints = "http://127.0.0.1:" + port + "/endpoints";
        return server;
    }

    List<string> RunPlayer(string endpoints, string persistent, string more = "--frames=2500")
    {
        using (var player = new Program("Player.dll", more + " --endpoints=" + endpoints + " --persistent=" + persistent))
        {
            player.WaitForExit();
            return player.Lines;
        }
    }

    static List<string> Scenes(List<string> log)
    {
        return log.Where(l => l.StartsWith("[scene] ")).Select(l => l.Substring(8)).ToList();
    }

    static List<string> Commands(List<string> log)
    {
        return log.Where(l => l.StartsWith("cmd: ")).Select(l => l.Substring(5)).ToList();
    }

    [Fact]
    public void AFirstStartCreatesTheAccountAndASecondOnlyLogsIn()
    {
        string persistent = Path.Combine(root, "save"), wait = Path.Combine(root, "wait.taps");
        File.WriteAllText(wait, "wait 1500\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> first = RunPlayer(endpoints, persistent, "--frames=0 --input=" + wait);
            Assert.Equal(s_ToVillage, Scenes(first));
            Assert.Contains(first, l => l.StartsWith("[player] stopped") && l.EndsWith("in scene Village"));
            Assert.DoesNotContain(first, l => l.StartsWith("Exception"));
            List<string> created = Commands(server.Lines);
            Assert.Equal(new[] { "user.create", "user.login" }, created.Take(2));

            List<string> second = RunPlayer(endpoints, persistent, "--frames=0 --input=" + wait);
            Assert.Equal(s_ToVillage, Scenes(second));
            List<string> again = Commands(server.Lines).Skip(created.Count).ToList();
            Assert.Equal("user.login", again[0]);
            Assert.DoesNotContain("user.create", again);
        }
    }

    /// An account file of the test's folder: the server's, with these keys (a battle's winKey: the battle beaten).
    string AccountWithKeys(params int[] keys)
    {
        var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json")));
        foreach (int key in keys) account["keys"][key.ToString()] = 1;
        string file = Path.Combine(root, "account.json");
        File.WriteAllText(file, account.ToString());
        return file;
    }

    /// Back in the village: the challenge event that opens there closed, the screen with the top bar.
    const string s_TopBar = "tap menu_EventChallenge.CloseMenu\nwait 30\ntexts\n";

    /// The taps from the village to a fight of the map's K-th mission with the first heroes, the last line the Fight button.
    static string ToFight(int mission, int heroes)
    {
        return "wait 1500\ntap VillageManager.ButtonMap\nwait 60\ntap MapMissionPanel#" + mission + ".m_SelectButton\nwait 10\n"
            + "tap menu_Map.ButtonOpenHeroPicker\nwait 30\n" + string.Concat(Enumerable.Repeat("tap MapHeroPanel#1.m_Button\n", heroes))
            + "wait 10\ntap subMenu_HeroPicker.ButtonFight\nwait 400\n";
    }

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
        string taps = Path.Combine(root, "hand.taps");
        File.WriteAllText(taps, ToFight(1, 2) + "tap SkillSelectionPanelBehaviour.buttonPressed 0\ntap BattleManager.charClicked BattleCharacter#4\n"
            + "tap BattleManager.charClicked BattleCharacter#4\nwait 300\ntexts\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            // the slimes' health (333 each) on their overhead bars: one hit, the other only shows the next hero's preview
            List<int> health = log.Where(l => l.StartsWith("BattleUIManager/characterUIHandlers") && l.EndsWith("/333") && !l.Contains("<color"))
                .Select(l => int.Parse(l.Substring(l.IndexOf(": ") + 2).Split('/')[0])).ToList();
            Assert.Single(health, h => h < 333);
        }
    }

    [Fact]
    public void ABossBattleMeetsItsBossAfterTheFirstWaveAndIsWon()
    {
        // Battle 103 (101 and 102 beaten): a wolf and a goblin, then the Wyld Troll, whose intro plays before its wave.
        string taps = Path.Combine(root, "boss.taps");
        File.WriteAllText(taps, ToFight(3, 3) + "tap menu_BattleOptions.ChangeGameSpeed 2\ntap menu_BattleOptions.m_AutoBattleButton\n"
            + string.Concat(Enumerable.Repeat("wait 300\ntexts\n", 10)));
        using (Program server = StartServer(out string endpoints, " --account=" + AccountWithKeys(1101, 1102)))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            Assert.Contains("char Wolf Wolf dead: True", log);
            Assert.Contains("BattleUIManager/bossCharacterUIHandler/m_NameText: Wyld Troll", log);
            Assert.Contains("char Wyld Troll Wyld Troll dead: True", log);
            Assert.Equal(new[] { "battle.battleStart", "battle.battleOver" }, Commands(server.Lines).Where(c => c.StartsWith("battle.")));
        }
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
    public void TheReadmesTapsOpenTheMailFromTheVillageAndReadIt()
    {
        // The README's example, then a tap on the mail that is read and gone: reported, and the run goes on.
        string taps = Path.Combine(root, "mail.taps");
        File.WriteAllText(taps, File.ReadAllText(Path.Combine(Player.FindRoot(), "player", "mail.taps"))
            + "tap listItem_Mail.ButtonReadPresed\ntap VillageManager.ButtonMail\nwait 60\ntexts\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            List<string> texts = log.Where(l => l.StartsWith("VillageManager/m_MenuParent/Menu_Mail")).ToList();
            Assert.Contains(texts, l => l.EndsWith("listItem_Mail(Clone)/m_TxtHead: Welcome"));
            Assert.Equal(new[] { "New mail: 1", "New mail: 0", "New mail: 0" }, texts.Where(l => l.Contains("m_TxtMailCount")).Select(l => l.Substring(l.IndexOf(": ") + 2)));
            Assert.Contains("[input] tap listItem_Mail.ButtonReadPresed: nothing active", log);
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "mail.setMailRead"));
        }
    }

    [Fact]
    public void AFightWithTooLittleStaminaOpensTheOutOfStaminaMenuWhoseBuyRefillsIt()
    {
        string account = Path.Combine(root, "account.json"), taps = Path.Combine(root, "stamina.taps");
        var acc = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json")));
        acc["pveStamina"] = 2; // battle 101 costs 5
        File.WriteAllText(account, acc.ToString());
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
            Assert.Equal(new[] { "0/2", "1/2", "1/2", "1/2" }, log.Where(l => l.StartsWith(menu + "progress: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)));
            Assert.Contains(menu + "checkpointParent/checkpointPrefab(Clone)/tooltipPosition/tooltip/rarity: COMMON TOKEN", log);
            Assert.Contains("VillageManager/m_MenuParent/Menu_ShowRewards(Clone)/m_TextQuantity: x1", log);
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "event.collectChallengeEventBattleRewards"));
        }
    }

    [Fact]
    public void SetGivesTheInspectorsValueToEachBehaviourOfTheTypeAndASettingAtOnce()
    {
        string wait = Path.Combine(root, "wait.taps");
        File.WriteAllText(wait, "wait 1500\n");
        using (Program server = StartServer(out string endpoints))
        {
            // autoLoadDemoBattle: the new player's start stops in StartScene, ready for the demo battle.
            List<string> demo = RunPlayer(endpoints, Path.Combine(root, "demo"), "--frames=0 --input=" + wait + " --set=StartSceneManager.autoLoadDemoBattle=true");
            Assert.Equal(s_ToVillage.Take(4), Scenes(demo));
            // The development build's settings scene instead of the login.
            List<string> custom = RunPlayer(endpoints, Path.Combine(root, "custom"), "--frames=0 --input=" + wait + " --set=Settings.loadCustomSettingsScene=true");
            Assert.Equal(s_ToVillage.Take(4).Append("CustomSettings"), Scenes(custom).Take(5));
        }
    }

    [Fact]
    public void QuickLootOfABeatenBattleShowsItsLootAndTakesItsCosts()
    {
        // Battle 101 counts as beaten with its winKey (1101) on the account.
        var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json")));
        account["keys"]["1101"] = 1;
        string accountFile = Path.Combine(root, "account.json"), taps = Path.Combine(root, "loot.taps");
        File.WriteAllText(accountFile, account.ToString());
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

    /// Starts the game in this process, as the player does, with the endpoints from that address.
    void StartInProcess(string endpoints)
    {
        UseGameData();
        Environment.SetEnvironmentVariable("BLITZ_ENDPOINTS_URL", endpoints);
        // The game's own full restart: its statics anew, then real_start_scene.
        StartSceneManager.RestartGame();
    }

    static bool InVillage()
    {
        var topBar = UnityEngine.Object.FindObjectOfType<menu_VillageTop>();
        return SceneManager.GetActiveScene().name == "Village" && topBar != null
            && topBar.GetComponentsInChildren<UnityEngine.UI.Text>(true).Any(t => t.text == "Stand-in Hero");
    }

    [Fact]
    public void RestartGameBringsTheGameBackToTheVillage()
    {
        using (Program server = StartServer(out string endpoints))
        {
            StartInProcess(endpoints);
            Assert.True(Engine.RunUntil(InVillage, 20000), string.Join(" > ", SceneManager.history));
            // The top bar holds the account's name, level and currencies (crowns, coins).
            var texts = UnityEngine.Object.FindObjectOfType<menu_VillageTop>().GetComponentsInChildren<UnityEngine.UI.Text>(true).ToDictionary(t => t.name, t => t.text);
            Assert.Equal("Stand-in Hero", texts["txtUsername"]);
            Assert.Equal("1", texts["txtUserLevel"]);
            Assert.Equal("100", texts["txtCrowns"]);
            Assert.Equal("5000", texts["txtCoins"]);
            SceneManager.history.Clear();

            StartSceneManager.RestartGame();

            Assert.True(Engine.RunUntil(() => SceneManager.history.Count > 0 && InVillage(), 20000), string.Join(" > ", SceneManager.history));
            Assert.Equal("real_start_scene", SceneManager.history[0]);
            Assert.Equal("Village", SceneManager.history.Last());
        }
    }

    [Fact]
    public void WithNoServerAnsweringTheGameShowsConnectionIssueAndRestarts()
    {
        // The endpoints answer; the game server they name does not.
        int endpointsPort = FreePort(), deadPort = FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + endpointsPort + "/");
        listener.Start();
        listener.BeginGetContext(Answer, null);
        void Answer(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(ar); } catch (Exception) { return; }
            listener.BeginGetContext(Answer, null);
            byte[] body = Encoding.UTF8.GetBytes("{\"gameServer\":\"http://127.0.0.1:" + deadPort + "/game\",\"assetBundleLocation\":\"http://127.0.0.1:" + deadPort
                + "/bundles/\",\"jsonLocation\":\"http://127.0.0.1:" + deadPort + "/json/\",\"enviroment\":\"dev\"}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        try
        {
            StartInProcess("http://127.0.0.1:" + endpointsPort + "/endpoints");
            // ServerManager retries for 10 seconds of real time before it gives up.
            GenericPopup popup = null;
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 30 && !((popup = UnityEngine.Object.FindObjectOfType<GenericPopup>()) != null
                && popup.m_TitleText.text == "Connection Issue"))
            {
                Engine.Frame();
            }
            Assert.True(popup != null && popup.m_TitleText.text == "Connection Issue", string.Join(" > ", SceneManager.history));
            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            SceneManager.history.Clear();

            popup.m_OkayButton.onClick.Invoke();
            Engine.RunFrames(2);

            Assert.Equal("real_start_scene", SceneManager.history.First());
        }
        finally
        {
            listener.Stop();
        }
    }
}
