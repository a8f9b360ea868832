// The start: the short program that does Unity's part and no more. It sets the game's folders, holds the
// scene table, loads real_start_scene and runs the frame loop until the game quits or the frame count
// given as --frames=N is reached. Where the endpoints come from is the game's own setting,
// --endpoints=<url> (read by EndpointManager).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
    /// Each scene that the code loads, with the behaviours at its root.
    static readonly string[][] s_Scenes =
    {
        new[] { "real_start_scene", "RealStartSceneManager" },
        new[] { "StartScene", "StartSceneManager" },
        new[] { "SocialAccountCheck", "SocialAccountCheckSceneManager" },
        new[] { "LoginScene", "LoginManager" },
        new[] { "CustomSettings", "SettingsSceneManager" },
        new[] { "ConnectionScene", "ConnectionSceneManager" },
        new[] { "Village", "VillageManager" },
        new[] { "PreBattleClear", "PreBattleClearManager" },
        new[] { "Battle", "BattleManager" },
        new[] { "PostBattleClear", "PostBattleClearManager" },
        new[] { "BattleTester", "BattleTesterSceneManager" },
        new[] { "TestBattleSetup", "BattleTesterSceneManager" },
    };

    public static int Main(string[] args)
    {
        string root = Arg(args, "--root", FindRoot());
        Application.dataPath = Path.Combine(root, "data");
        Application.persistentDataPath = Arg(args, "--persistent", Path.Combine(root, "player", "save"));
        int frames = int.Parse(Arg(args, "--frames", "-1"));
        Setup();
        SceneManager.LoadScene("real_start_scene");
        for (int i = 0; (frames < 0 || i < frames) && !Engine.quitRequested; i++)
        {
            Engine.Frame();
        }
        Engine.Broadcast("OnApplicationQuit");
        Console.WriteLine("[player] stopped after " + Time.frameCount + " frames in scene " + SceneManager.GetActiveScene().name);
        return 0;
    }

    /// Builds the static tables and the scene table from Application.dataPath: what a test does too.
    public static void Setup()
    {
        StaticData.Build(Application.dataPath);
        Assembly game = typeof(Settings).Assembly;
        foreach (string[] scene in s_Scenes)
        {
            SceneManager.AddScene(scene[0], scene.Skip(1).Select(n => game.GetType(n, true)).ToArray());
        }
    }

    static string Arg(string[] args, string name, string fallback)
    {
        string arg = args.FirstOrDefault(a => a.StartsWith(name + "="));
        return arg != null ? arg.Substring(name.Length + 1) : fallback;
    }

    static string FindRoot()
    {
        for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
        {
            if (Directory.Exists(Path.Combine(d.FullName, "data")) && File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj")))
            {
                return d.FullName;
            }
        }
        return Directory.GetCurrentDirectory();
    }
}
