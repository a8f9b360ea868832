using System.Collections.Generic;
using System.IO;
using DB;
using UnityEngine;
using Xunit;

public class StaticDataTests : GameTest
{
    [Fact]
    public void MapDBReadsTheTableFromTheBindataBundle()
    {
        WriteTable("MapDB", new Dictionary<int, MapDB.MapItem>
        {
            { 1, new MapDB.MapItem(1, "Forest", "forest_map") },
            { 2, new MapDB.MapItem(2, "Desert", "desert_map") },
        });
        LoadBindata();

        Assert.Equal("Desert", MapDB.getMap(2).name);
        Assert.Equal(1, MapDB.getMap("Forest").ID);
    }

    [Fact]
    public void GSStaticDataLoadsItsTableAndLevelsFollowTotals()
    {
        var levels = new Dictionary<string, GSLevelExperience>();
        int[] totals = { 0, 100, 300 };
        for (int i = 0; i < totals.Length; i++)
        {
            levels["level " + (i + 1)] = new GSLevelExperience { id = "level " + (i + 1), level = i + 1, commonTotal = totals[i] };
        }
        WriteTable("LevelExperience", levels);
        LoadBindata();
        GSLevelExperience.LoadFromBinary();

        Assert.Equal(2, GSLevelExperience.levelFromExperience(1, 150));
        Assert.Equal(3, GSLevelExperience.levelFromExperience(1, 300));
        Assert.Equal(100, GSLevelExperience.total(2, 1));
    }

    [Fact]
    public void LocTextDBGivesTheTextOfTheLanguage()
    {
        var rows = new List<Dictionary<string, string>>
        {
            new Dictionary<string, string> { { "textID", "ok" }, { "langCode", "EN" }, { "textString", "Okay" } },
            new Dictionary<string, string> { { "textID", "ok" }, { "langCode", "FR" }, { "textString", "D'accord" } },
        };
        WriteTable("LocTextDB", new Dictionary<string, List<Dictionary<string, string>>> { { "textValues", rows } });
        LoadBindata();
        LocTextDB.init(); // this table, not the one an earlier game in the test run read

        Assert.Equal("D'accord", LocTextDB.getLocText("ok", "FR"));
        Assert.Equal("Okay", LocTextDB.getLocText("ok", "EN"));
    }

    public class TipList
    {
        public List<string> tips;
    }

    [Fact]
    public void JSONManagerReadsLocalJSONFromResources()
    {
        string dir = Path.Combine(Application.dataPath, "Resources", "json");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "tips.json"), "{\"tips\":[\"Summon heroes\",\"Win battles\"]}");

        Assert.Equal("Win battles", JSONManager.loadLocalJSON<TipList>("tips").tips[1]);
        Assert.Contains("Summon heroes", JSONManager.Instance.readLocalJSON("tips"));
    }

    [Fact]
    public void StoreCostsAreGroupedInThousands()
    {
        Assert.Equal("1 000 000", StoreUtility.FormatStoreCostString("1000000"));
        Assert.Equal("999", StoreUtility.FormatStoreCostString("999"));
    }
}
