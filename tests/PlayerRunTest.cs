using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>
/// A test that runs the stand-in server and the player program, as a player meets the game: the helpers.
/// </summary>
public abstract class PlayerRunTest : GameTest
{
    protected static readonly string[] s_ToVillage = { "real_start_scene", "StartScene", "SocialAccountCheck", "StartScene", "LoginScene", "StartScene", "Village" };

    protected static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// A program of the test's folder, run with dotnet; its output is collected line by line.
    protected sealed class Program : IDisposable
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

    protected static Program StartServer(out string endpoints, string more = "")
    {
        int port = FreePort();
        var server = new Program("GameServer.dll", "--port=" + port + " " + more);
        server.WaitFor("listening on");
        endpoints = "http://127.0.0.1:" + port + "/endpoints";
        return server;
    }

    protected static List<string> RunPlayer(string endpoints, string persistent, string more = "--frames=2500")
    {
        using (var player = new Program("Player.dll", more + " --endpoints=" + endpoints + " --persistent=" + persistent))
        {
            player.WaitForExit();
            return player.Lines;
        }
    }

    /// The taps, run from the start against a server of their own (serverArgs: its account file, say): the player's log, and
    /// the commands that the server got.
    protected List<string> RunTaps(string taps, out List<string> commands, string serverArgs = "")
    {
        string file = Path.Combine(root, "run.taps");
        File.WriteAllText(file, taps);
        using (Program server = StartServer(out string endpoints, serverArgs))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + file);
            commands = Commands(server.Lines);
            return log;
        }
    }

    protected static List<string> Scenes(List<string> log)
    {
        return log.Where(l => l.StartsWith("[scene] ")).Select(l => l.Substring(8)).ToList();
    }

    protected static List<string> Commands(List<string> log)
    {
        return log.Where(l => l.StartsWith("cmd: ")).Select(l => l.Substring(5)).ToList();
    }

    /// An account file of the test's folder: the server's, changed.
    protected string Account(Action<Newtonsoft.Json.Linq.JObject> change)
    {
        var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json")));
        change(account);
        string file = Path.Combine(root, "account.json");
        File.WriteAllText(file, account.ToString());
        return file;
    }

    /// An account file of the test's folder: the server's, with these keys (a battle's winKey: the battle beaten).
    protected string AccountWithKeys(params int[] keys)
    {
        return Account(account => { foreach (int key in keys) account["keys"][key.ToString()] = 1; });
    }

    /// The text of a printed path (the last one printed).
    protected static string Text(List<string> log, string path)
    {
        string line = log.LastOrDefault(l => l.StartsWith(path + ": "));
        return line?.Substring(path.Length + 2);
    }

    /// The text that a path prints, each time it printed.
    protected static List<string> Texts(List<string> log, string path)
    {
        return log.Where(l => l.StartsWith(path + ": ")).Select(l => l.Substring(path.Length + 2)).ToList();
    }

    /// Back in the village: the challenge event that opens there closed, the screen with the top bar.
    protected const string s_TopBar = "tap menu_EventChallenge.CloseMenu\nwait 30\ntexts\n";

    /// The taps from the village to a fight of the map's K-th mission with the first heroes, the last line the Fight button.
    protected static string ToFight(int mission, int heroes)
    {
        return "wait 1500\ntap VillageManager.ButtonMap\nwait 60\ntap MapMissionPanel#" + mission + ".m_SelectButton\nwait 10\n"
            + "tap menu_Map.ButtonOpenHeroPicker\nwait 30\n" + string.Concat(Enumerable.Repeat("tap MapHeroPanel#1.m_Button\n", heroes))
            + "wait 10\ntap subMenu_HeroPicker.ButtonFight\nwait 400\n";
    }
}
