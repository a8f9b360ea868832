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
public class StartTests : PlayerRunTest
{
    [Fact]
    public void AFirstStartCreatesTheAccountAndASecondOnlyLogsIn()
    {
        string persistent = Path.Combine(root, "save"), wait = Path.Combine(root, "wait.taps");
        File.WriteAllText(wait, "wait 1500\ntexts\n");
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

            // The inspector's switch to the streaming asset bundles reaches the village the same way.
            List<string> streamed = RunPlayer(endpoints, persistent, "--frames=0 --input=" + wait + " --set=StartSceneManager.useStreamingAssetBundles=true");
            Assert.Equal(s_ToVillage, Scenes(streamed));

            // A login that the server refuses (the stored password changed) shows the disconnection's popup.
            UnityEngine.Application.persistentDataPath = persistent;
            UnityEngine.PlayerPrefs.SetString("userPassdev", "changed");
            List<string> refused = RunPlayer(endpoints, persistent, "--frames=0 --input=" + wait);
            Assert.Equal("Disconnected", Text(refused, "PopupCanvas(Clone)/m_GenericPopup/m_TitleText"));
        }
    }

    [Fact]
    public void ANewPlayersIntroPlaysOnceAndEndsTheTutorial()
    {
        // An account without the tutorial's keys (900-910): the intro's two story steps, key 900 sent, then the village opens the
        // challenge event; the next start goes straight on.
        string account = Account(a => { for (int key = 900; key <= 910; key++) ((Newtonsoft.Json.Linq.JObject)a["keys"]).Remove(key.ToString()); });
        string persistent = Path.Combine(root, "save"), taps = Path.Combine(root, "intro.taps"), next = "tap StoryPopup.m_ContinueScreenwideButton\nwait 5\n";
        File.WriteAllText(taps, "wait 300\ntexts\n" + next + "texts\n" + next + "wait 1500\ntexts\n");
        using (Program server = StartServer(out string endpoints, "--account=" + account))
        {
            List<string> first = RunPlayer(endpoints, persistent, "--frames=0 --input=" + taps);
            Assert.Equal(new[] { "Village Elder", "Knight" }, Texts(first, "PopupCanvas(Clone)/m_StoryPopup/m_SpeakerNameText"));
            Assert.Contains(first, l => l.Contains("{\"cmd\":\"dev.addKey\",\"keyID\":900}"));
            Assert.Equal("SLIME CHALLENGE", Text(first, "VillageManager/m_MenuParent/Menu_EventChallenge(Clone)/title"));
            List<string> second = RunPlayer(endpoints, persistent, "--frames=0 --input=" + taps);
            Assert.Contains("IntroTutorialManager: tutorial done", second);
            Assert.Null(Text(second, "PopupCanvas(Clone)/m_StoryPopup/m_MessageText"));
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "dev.addKey"));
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
            // What no inspector shows is refused, as an unknown field is: the billing stand-in's test receipt, a private static.
            foreach (string hidden in new[] { "UnityEngine.Purchasing.UnityPurchasing.s_TestReceipt=PAID", "StartSceneManager.basicReqsDone=true" })
            {
                List<string> refused = RunPlayer(endpoints, Path.Combine(root, "refused"), "--frames=0 --input=" + wait + " --set=" + hidden);
                Assert.Contains(refused, l => l.Contains("MissingFieldException: " + hidden));
                Assert.Empty(Scenes(refused));
            }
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
