using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the engine stand-in anew, with its own data/ and persistent folders.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string root = Path.Combine(Path.GetTempPath(), "blitz-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Engine.Reset();
        AssetBundles.AssetBundleManager.Reset();
        Application.dataPath = Path.Combine(root, "data");
        Application.persistentDataPath = Path.Combine(root, "persistent");
        Directory.CreateDirectory(Application.dataPath);
    }

    /// Points the game at the repository's data/, its tables turned into the bindata blobs as the player does.
    protected static void UseGameData()
    {
        Application.dataPath = Path.Combine(Player.FindRoot(), "data");
        Player.Setup();
    }

    /// Writes a static table the way the game's tables are made: with ObjectSerializer, into the bindata bundle.
    protected void WriteTable<T>(string name, T table)
    {
        string dir = Path.Combine(Application.dataPath, "bundles", "bindata");
        Directory.CreateDirectory(dir);
        new ObjectSerializer<T>().SaveSerializedObjectToPath(table, Path.Combine(dir, name + ".bytes"));
    }

    /// Downloads the bindata bundle as StartSceneManager does before it reads a table.
    protected void LoadBindata()
    {
        foreach (string manager in new[] { "environments", "menus", "characters" })
        {
            AssetBundles.AssetBundleManager.getInstance(manager).SetSourceAssetBundleURL("http://127.0.0.1/bundles/" + manager);
        }
        AssetBundles.AssetBundleManager.GetAssetBundle("bindata", null);
        Assert.True(Engine.RunUntil(() => !ABM.Instance.areDownloadsInProgress(), 100));
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(root, true); } catch (IOException) { }
    }
}
