using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The village's heroes, run from the village with the player's taps (the hero grid, a hero's profile and its tabs,
/// exp items, rank-up, pets, summoning, the player's level-up rewards), and the rules they rest on.
/// </summary>
public class HeroTests : PlayerRunTest
{
    const string s_Village = "wait 1500\ntap menu_EventChallenge.CloseMenu\nwait 30\n";

    /// From the village (the challenge event closed) to these taps, on the server's account as changed; the texts and the server's commands of the run.
    List<string> Run(string taps, out List<string> commands, Action<JObject> account = null, string start = s_Village)
    {
        List<string> log = RunTaps(start + taps, out commands, account == null ? "" : " --account=" + Account(account));
        Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        return log;
    }

    const string s_Grid = "VillageManager/m_MenuParent/Menu_HeroGrid(Clone)/", s_Profile = "VillageManager/m_MenuParent/Menu_HeroCollection(Clone)/";

    [Fact]
    public void TheHeroGridShowsTheOwnedHeroesThenTheMissingOneFiltersByAffinityAndOpensAHero()
    {
        List<string> log = Run("tap VillageManager.ButtonHeroCollection\nwait 60\ntexts\ntap menu_HeroGrid.SortHeroAffinity Elemental\nwait 10\ntexts\n"
            + "tap menu_HeroGrid.SortHeroAffinity Gaea\nwait 10\ntap listItem_Character#1.Tapped\nwait 60\ntexts\n", out _);
        // four heroes owned of five; the Ranger (Elemental) is the one missing; the Gaea hero is the Mage
        Assert.Equal(new[] { "4 of 5 Unlocked", "0 of 1 Unlocked" }, Texts(log, s_Grid + "m_TxtHeroCount"));
        Assert.Equal(new[] { "MAGE" }, Texts(log, s_Profile + "txtHeroName"));
        Assert.Equal(new[] { "RARE I" }, Texts(log, s_Profile + "txtRarity"));
    }

    /// The account with the Ranger (unit 5) owned.
    static void WithRanger(JObject account)
    {
        account["units"]["5"] = JObject.FromObject(new { unitID = 5, classID = 5, level = 1, exp = 0, rank = 1, unitKeys = new { } });
    }

    [Fact]
    public void TheProfilesTabsShowTheHerosStatsFriendsAndSkillsAndASkillLevelsUpThroughACraft()
    {
        List<string> log = Run("tap VillageManager.ButtonHeroCollection\nwait 60\ntap menu_HeroGrid.SortHeroAffinity Elemental\nwait 10\n"
            + "tap listItem_Character#1.Tapped\nwait 60\ntap menu_HeroCollections.SetMenuState 2\nwait 10\ntexts\ntap menu_HeroCollections.SetMenuState 4\nwait 10\ntexts\n"
            + "tap menu_HeroCollections.SetMenuState 3\nwait 10\ntap listItem_Skill#1.m_Button\nwait 30\ntexts\ntap SkillInfoPopup.ButtonUpgradeSkill\nwait 120\ntexts\n"
            + "tap menu_HeroCollections.ButtonNextHero\nwait 30\ntexts\n", out List<string> commands, WithRanger);
        Assert.Equal(new[] { "STATS", "FRIENDS", "SKILLS", "SKILLS", "SKILLS" }, Texts(log, s_Profile + "m_Txt"));
        Assert.Equal(new[] { "303" }, Texts(log, s_Profile + "m_submenuStats/m_txtHp"));
        Assert.Equal(4, log.Count(l => l.StartsWith(s_Profile + "m_submenuHeroFriends/friendList/contentBox/listItem_Friend(Clone)/m_TxtFriendLvl: 1")));
        // the Ranger's Arrow: its upgrade (5 Elemental gems, 500 coins) crafted on the unit, then the Knight next
        string skills = s_Profile + "m_submenu_Skills/";
        Assert.Equal(new[] { "Hits 30% harder.", "Hits 30% harder.", "Hits 30% harder." }, Texts(log, skills + "m_SkillInfoPopup/m_NextLevelText"));
        Assert.Equal(new[] { "ARROW", "ARROW", "SLASH" }, Texts(log, skills + "m_SkillListItems0/m_NameText"));
        Assert.Equal(new[] { "1/2", "2/2", "1/1" }, Texts(log, skills + "m_SkillListItems0/m_LevelText"));
        Assert.Equal("village.craft", commands.Last());
        Assert.Equal("4500", Texts(log, "VillageManager/topBarMenu/currencySection/txtCoins").Last());
        Assert.Equal(new[] { "RANGER", "RANGER", "RANGER", "RANGER", "KNIGHT" }, Texts(log, s_Profile + "txtHeroName"));
    }

    [Fact]
    public void AnExpItemGivesTheKnightALevelWhichTheLevelUpShows()
    {
        List<string> log = Run("tap VillageManager.ButtonHeroCollection\nwait 60\ntap listItem_Character#4.Tapped\nwait 60\n"
            + "tap menu_HeroCollections.ButtonTemp_Exp\nwait 10\ntexts\ntap listItem_ExpCrystal#1.ButtonPressed\nwait 200\ntexts\n"
            + "tap submenu_LevelUp.ButtonOkay\nwait 100\ntexts\n", out List<string> commands);
        // the Knight (Wyld) is offered the plain crystal (+150), not the Gaea one; 150 exp: level 2 and 50 of its 200
        string crystal = s_Profile + "m_ExpItemMenu/m_ExpItemList/contentBox/listItem_ExpCrystal(Clone)/";
        Assert.Equal(new[] { "+150 XP", "+150 XP", "+150 XP" }, Texts(log, crystal + "m_TxtDesc"));
        Assert.Equal(new[] { "x3", "x2", "x2" }, Texts(log, crystal + "m_TxtQuantity"));
        Assert.DoesNotContain(log, l => l.Contains("m_ExpItemPropertyList/contentBox/"));
        Assert.Equal(new[] { "0 / 100", "50 / 200", "50 / 200" }, Texts(log, s_Profile + "m_ExpBar/m_XPText"));
        Assert.Equal(new[] { "lvl 1", "lvl 2", "lvl 2" }, Texts(log, s_Profile + "txtLvl"));
        Assert.Equal(new[] { "LEVEL 1 > 2" }, Texts(log, s_Profile + "m_submenuLevelUp/title"));
        Assert.Equal(new[] { "+6" }, Texts(log, s_Profile + "m_submenuLevelUp/power/increase"));
        Assert.Equal(new[] { "158", "164", "164" }, Texts(log, s_Profile + "txtOvr"));
        Assert.Equal(1, commands.Count(c => c == "village.consumeUnitEXPItem"));
    }

    [Fact]
    public void TheArcherRanksUpForItsTenTokensAndAThousandCoins()
    {
        List<string> log = Run("tap VillageManager.ButtonHeroCollection\nwait 60\ntap listItem_Character#1.Tapped\nwait 60\ntexts\n"
            + "tap menu_HeroCollections.Button_Rankup\nwait 30\ntexts\nwait 600\ntexts\ntap RankupCameraController.ButtonClose\nwait 30\n", out List<string> commands);
        Assert.Equal(new[] { "1000" }, Texts(log, s_Profile + "m_TxtRankupCurrencyCost")); // none at the max rank
        Assert.Equal(new[] { "10 / 10", "MAX RANK", "MAX RANK" }, Texts(log, s_Profile + "txtHeroPieces"));
        Assert.Equal(new[] { "COMMON I", "RARE", "RARE" }, Texts(log, s_Profile + "txtRarity"));
        Assert.Contains("VillageManager/Canvas/Text_scrolling/m_text: RANK UP!", log);
        // the rank-up's stats: rank 1 to 2 raises the level cap from 10 to 20
        Assert.Equal(new[] { "20" }, Texts(log, "RankupAnim(Clone)/m_RankupPopup/txtStats_curMaxLevel"));
        Assert.Equal(new[] { "+10" }, Texts(log, "RankupAnim(Clone)/m_RankupPopup/txtStats_nextMaxLevel"));
        Assert.Equal(new[] { "5000", "4000", "4000" }, Texts(log, "VillageManager/topBarMenu/currencySection/txtCoins"));
        Assert.Equal(1, commands.Count(c => c == "village.rankUpUnit"));
        Assert.DoesNotContain(log, l => l.StartsWith("[input]"));
    }

    [Fact]
    public void APetIsEquippedUpgradedUnequippedAndSold()
    {
        // the Knight at level 2 (150 exp): the cat (level 1) can go up one level
        List<string> log = Run("tap VillageManager.ButtonHeroCollection\nwait 60\ntap listItem_Character#1.Tapped\nwait 60\ntap menu_HeroCollections.SetMenuState 5\nwait 10\n"
            + "tap listItem_CollectionPet#1.Tapped\nwait 30\ntexts\ntap submenu_PetInfo.EquipPressed\nwait 30\ntap submenu_PetInfo.HidePanel\nwait 30\n"
            + "tap menu_HeroCollections.SetMenuState 1\nwait 10\ntap submenu_PetPreview.Tapped\nwait 30\ntexts\ntap submenu_PetInfo.UpgradePressed\nwait 60\ntexts\ntap submenu_PetInfo.UnequipPressed\nwait 30\ntexts\n"
            + "tap submenu_PetInfo.SellPressed\nwait 10\ntexts\ntap GenericPopup.m_YesButton\nwait 30\ntexts\n", out List<string> commands,
            account => account["units"]["1"]["exp"] = 150);
        // the pet info opens from the pets tab's list and from the profile tab's pet slot
        string info = s_Profile + "petInfoPanel/petInfo/";
        Assert.Equal(new[] { "CAT", "CAT", "CAT", "CAT", "CAT" }, Texts(log, info + "petName"));
        Assert.Equal(new[] { "1/60", "1/60", "2/60", "2/60", "2/60" }, Texts(log, info + "level"));
        // equipped: the upgrade costs 150; at level 2 it is at its hero's level; unequipped it sells for 173
        Assert.Equal(new[] { "150" }, Texts(log, info + "upgradeCost"));
        Assert.Equal(new[] { "AT HERO LVL", "AT HERO LVL", "AT HERO LVL" }, Texts(log, info + "upgradeFullText"));
        Assert.Equal("173", Texts(log, info + "sellPrice").Last());
        Assert.Equal(new[] { "+114 ATK", "+114 ATK", "+119 ATK", "+119 ATK", "+119 ATK" }, Texts(log, info + "stat1/text"));
        Assert.Contains(log, l => l.EndsWith("/m_TitleText: SELL PET?"));
        // the hero's power with the cat on it, then without; the coins: 150 paid, 173 back
        Assert.Equal(new[] { "164", "354", "363", "164", "164", "164" }, Texts(log, s_Profile + "txtOvr"));
        Assert.Equal(new[] { "5000", "5000", "4850", "4850", "4850", "5023" }, Texts(log, "VillageManager/topBarMenu/currencySection/txtCoins"));
        Assert.Equal(new[] { "village.equipPet", "village.upgradePet", "village.unequipPet", "village.sellPet" }, commands.Where(c => c.Contains("Pet")));
        Assert.DoesNotContain(log, l => l.StartsWith("[input]"));
    }

    [Fact]
    public void TheHeroKeySummonsTheRangerTheDailyKeyGivesTokensAndWithNoKeysTheOutOfKeysPanelShows()
    {
        // at level 3 (its rewards claimed) the daily key comes free; a key is used by dropping it on the portal (a touch where it sits)
        const string useKey = "ToggleState\ntouch 0 0\nwait 400\ntexts\ntap subMenu_SummonResult.CloseMenu\nwait 30\n";
        List<string> log = Run("tap VillageManager.ButtonSummoner\nwait 60\ntexts\ntap expandListItem_SummonKey#1.ButtonInfo\nwait 30\ntexts\n"
            + "tap submenu_ShopPotentialSummons.CloseMenu\nwait 30\ntap expandListItem_SummonKey#1." + useKey + "tap expandListItem_SummonKey#2." + useKey
            + "tap menu_HeroSummoner.CloseMenu\nwait 30\ntap VillageManager.ButtonSummoner\nwait 60\ntap expandListItem_SummonKey#1.ToggleState\nwait 30\ntexts\n"
            + "tap menu_HeroSummoner.CloseMenu\nwait 30\ntap VillageManager.ButtonHeroCollection\nwait 60\ntexts\n", out List<string> commands,
            account => { account["exp"] = 300; account["keys"]["2002"] = 1; account["keys"]["2003"] = 1; });
        string summoner = "VillageManager/m_MenuParent/Menu_HeroSummoner(Clone)/", key = summoner + "m_KeyList/contentBox/ExpandListItem_SummonKey(Clone)/";
        Assert.Equal(new[] { "Hero key", "Daily summon key" }, Texts(log, key + "m_TxtName").Take(2));
        Assert.Equal(new[] { "x1", "x1" }, Texts(log, key + "m_TxtQuantity").Take(2));
        Assert.Equal("NEW", Texts(log, key + "m_TxtFreeSummonTime")[0]);
        Assert.Equal(new[] { "Hero key" }, Texts(log, summoner + "m_PotentialSummonsMenu/txtHeader"));
        // the hero key's group is the Ranger, new; the daily key's the Knight or the Archer, owned: their tokens
        List<string> summoned = Texts(log, summoner + "m_SummonResultMenu/m_TxtName");
        Assert.Equal(2, summoned.Count);
        Assert.Equal("RANGER", summoned[0]);
        Assert.Contains(summoned[1], new[] { "KNIGHT", "ARCHER" });
        Assert.Matches(@"^(4|5|11|12)/10 COLLECTED$", Texts(log, summoner + "m_CollectedText").Single());
        // both keys used: the hero key's row opens the out-of-keys panel; the daily key waits for its reset
        Assert.Equal(new[] { "Hero key" }, Texts(log, summoner + "m_OutOfKeysMenu/txtName"));
        Assert.Equal(new[] { "0" }, Texts(log, summoner + "m_OutOfKeysMenu/txtQ"));
        Assert.Matches(@"^23h 5\dm$", Texts(log, key + "m_TxtFreeSummonTime").Last());
        Assert.Equal(new[] { "5 of 5 Unlocked" }, Texts(log, s_Grid + "m_TxtHeroCount"));
        Assert.Equal(2, commands.Count(c => c == "village.summon"));
        Assert.Equal(2, commands.Count(c => c == "village.doResetableAction"));
    }

    [Fact]
    public void TheGoldenKeySummonsARareHero()
    {
        List<string> log = Run("tap VillageManager.ButtonSummoner\nwait 60\ntap expandListItem_SummonKey#1.ToggleState\ntouch 0 0\nwait 400\ntexts\n", out List<string> commands,
            account => { ((JObject)account["items"]).Remove("201"); account["items"]["202"] = 1; });
        string summoner = "VillageManager/m_MenuParent/Menu_HeroSummoner(Clone)/";
        Assert.Equal("Golden key", Texts(log, summoner + "m_KeyList/contentBox/ExpandListItem_SummonKey(Clone)/m_TxtName")[0]);
        Assert.Contains(log, l => l.Contains("{\"cmd\":\"village.summon\",\"summonKeyID\":\"4\",\"q\":1}"));
        Assert.Equal(new[] { "RANGER" }, Texts(log, summoner + "m_SummonResultMenu/m_TxtName"));
        Assert.DoesNotContain("Error: itemID 202 was not found!", log);
    }

    [Fact]
    public void APlayerAtLevelThreeCollectsTheRewardsOfLevelsTwoAndThreeOneStepEach()
    {
        // 300 exp: level 3, the keys of levels 2 and 3 not held; the popup opens over the village by itself
        List<string> log = Run("texts\ntap menu_UserLevelPopup.ButtonOk\nwait 300\ntexts\ntap menu_UserLevelPopup.ButtonOk\nwait 60\ntexts\n",
            out List<string> commands, account => account["exp"] = 300, "wait 1800\n");
        string popup = "VillageManager/Canvas/m_PopupParent/Menu_UserLevelPopup(Clone)/";
        Assert.Equal(new[] { "2", "3" }, Texts(log, popup + "m_TxtNewUserLvl"));
        Assert.Equal(new[] { "+2", "+2" }, Texts(log, popup + "m_TxtAddedStam"));
        // level 2: two exp crystals; level 3: a hero key; then the popup is closed
        Assert.Equal(new[] { "x2", "x1" }, Texts(log, popup + "m_RewardList/listItem_GenericItem(Clone)/m_TxtQuantity"));
        Assert.Equal(2, commands.Count(c => c == "village.craft"));
        Assert.Contains("Warning: CLOSE MENU: Menu_UserLevelPopup", log);
    }

    /// The game's own tables, read as the game reads them.
    void GameData()
    {
        UseGameData();
        LoadBindata();
        GSProperties.LoadFromBinary(); GSLevelExperience.LoadFromBinary(); GSSkill.LoadFromBinary(); GSCharacter.LoadFromBinary();
        new GSSkill().ClearCache(); new GSCharacter().ClearCache();
    }

    static Character Hero(int classID, int exp, int unitID)
    {
        return Character.FromCharacter(GSCharacter.ByClassID(classID), exp, unitID);
    }

    [Fact]
    public void TheGridSortsByPowerThenAffinityThenRarity()
    {
        GameData();
        // at equal power the affinities' order (Dark, Gaea, Mirror, Elemental, Wyld); a level more comes first
        Character knight = Hero(1, 0, 1), archer = Hero(2, 0, 2), mage = Hero(3, 0, 3), knight2 = Hero(1, 100, 4);
        var heroes = new List<Character> { knight, mage, archer, knight2 };
        heroes.Sort(menu_HeroGrid.CompareTo);
        Assert.Equal(new[] { 4, 2, 3, 1 }, heroes.Select(h => h.unitID));
        Assert.True(knight2.displayPower > archer.displayPower);
        // the same power and affinity: the rarer first
        Character mageLike = Hero(3, 0, 5);
        mageLike.rarity = 1;
        Assert.True(menu_HeroGrid.CompareTo(mage, mageLike) < 0);
    }

    [Fact]
    public void AHerosLevelFollowsItsExpByItsRarity()
    {
        GameData();
        // common: level 2 from 100, 3 from 300; rare: level 2 from 200; the exp this level and to the next
        Assert.Equal(new[] { 1, 2, 2, 3 }, new[] { 0, 100, 150, 300 }.Select(exp => Hero(1, exp, 1).level));
        Assert.Equal(new[] { 1, 1, 2 }, new[] { 0, 150, 200 }.Select(exp => Hero(3, exp, 1).level));
        Character knight = Hero(1, 150, 1);
        Assert.Equal(50, knight.experienceThisLevel);
        Assert.Equal(150, knight.experienceToNextLevel);
    }

    [Fact]
    public void ARankUpCostsTheHerosTokensAndCoinsUpToItsRaritysMaxRank()
    {
        GameData();
        DB.ClassDB.init(); DB.CraftingDB.init();
        // rank 1 to 2: ten of the hero's own tokens, and 1000 coins as the profile counts them
        DB.CraftingDB.cRequirement pieces = DB.ClassDB.GetRankupItem(2, 1);
        Assert.Equal((2, 10), (pieces.reqKey, pieces.reqVal));
        Assert.Equal(1000, DB.CraftingDB.GetCraftingRequirement(pieces.craftingID)
            .Where(r => r.craftingReqType == (int)UserEquipment.ItemType.Currency && r.reqKey == CurrencyManager.SOFT_CURRENCY_TYPE).Sum(r => r.reqVal));
        // a common hero's max rank is 2: no rank-up beyond it
        Character archer = Hero(2, 0, 2);
        archer.rank = 2;
        Assert.True(archer.isMaxRank);
        Assert.Null(DB.ClassDB.GetRankupItem(2, 2));
    }

    [Fact]
    public void APetsUpgradeCostAndSellPriceFollowItsLevelAndRarity()
    {
        GameData();
        Pet common = new Pet { rarity = "Common", level = 1 }, rare = new Pet { rarity = "Rare", level = 1 };
        Assert.Equal((150, 100f), (common.upgradeCost, common.sellPrice));
        Assert.Equal((300, 250f), (rare.upgradeCost, rare.sellPrice));
        // each level costs more; the price is half what went into it, the rarity's offset fading out by level 60
        common.level = 2;
        Assert.Equal((350, 173f), (common.upgradeCost, common.sellPrice));
        common.level = Pet.MAX_PET_LEVEL;
        Assert.Equal(Mathf.RoundToInt(Pet.upgradeTotalForLevelAndRarity(60, "Common") / 2), (int)common.sellPrice);
        // a crit pet's 50 power is 10 % crit, a fraction as the battle reads it
        Assert.Equal(0.1f, new Pet.Stat(rare, PetStatSlot.Secondary, PetStatType.Crit).amountForPower(50), 4);
    }
}
