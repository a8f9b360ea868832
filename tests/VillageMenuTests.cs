using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The village's menus (shop, purchases, rewards, quests, mail, account, options) run from the village with the player's taps.
/// </summary>
public class VillageMenuTests : PlayerRunTest
{
    const string k_Top = "VillageManager/topBarMenu/currencySection/";
    const string k_Shop = "VillageManager/m_MenuParent/Menu_Shop(Clone)/";

    /// The taps after the village is reached and its challenge event closed, run against a server (with this account file).
    List<string> Run(Program server, string endpoints, string taps, string save = "save")
    {
        string file = Path.Combine(root, save + ".taps");
        File.WriteAllText(file, "wait 1500\ntap menu_EventChallenge.CloseMenu\nwait 30\n" + taps);
        return RunPlayer(endpoints, Path.Combine(root, save), "--frames=0 --input=" + file);
    }

    /// The taps (after the village is reached and its challenge event closed) run by the player in this process, whose game
    /// the test may then look into; its printed lines.
    List<string> RunHere(string endpoints, string taps)
    {
        string file = Path.Combine(root, "here.taps");
        File.WriteAllText(file, "wait 1500\ntap menu_EventChallenge.CloseMenu\nwait 30\n" + taps);
        Environment.SetEnvironmentVariable(EndpointManager.ENDPOINTS_URL_VARIABLE, endpoints);
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            // the game's own full restart clears what an earlier game in this process left, and the static tables that an
            // earlier test gave it are read anew; the player loads the first scene
            StartSceneManager.RestartGame();
            UnityEngine.Engine.Reset();
            foreach (Type table in typeof(GSCharacter).Assembly.GetTypes().Where(t => t.BaseType != null && t.BaseType.IsGenericType
                && t.BaseType.GetGenericTypeDefinition() == typeof(GSStaticData<>)))
            {
                table.BaseType.GetField("_data", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
                table.GetMethod("ClearCache").Invoke(System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(table), null);
            }
            global::Player.Main(new[] { "--frames=0", "--input=" + file, "--persistent=" + Path.Combine(root, "here") });
        }
        finally
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable(EndpointManager.ENDPOINTS_URL_VARIABLE, null);
        }
        return output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
    }

    [Fact]
    public void TheShopSellsADailyHeroAndAKeyForCoinsShowsItsPacksAndAFailedBuy()
    {
        string taps = "tap VillageManager.ButtonShop\nwait 100\ntap Shop_HeroDealItem#1.ButtonBuy\nwait 30\n"
            + "tap menu_ShopBuyConfirmHeroes.ButtonBuyConfirm\nwait 30\ntexts\ntap menu_ShopBuyConfirmHeroes.CloseMenu\nwait 30\n"
            + "tap menu_Shop.ButtonTabClicked 2\nwait 30\ntap listItem_Shop#2.Button_buy\nwait 30\ntap menu_ShopBuyConfirm.ButtonOk\nwait 100\ntexts\n"
            + "tap menu_ShopBuyConfirm.CloseMenu\nwait 30\ntap menu_Shop.ButtonTabClicked 4\nwait 30\ntap listItem_Shop#1.Button_buy\nwait 30\ntexts\n"
            + "tap menu_ShopPackPreview.CloseMenu\ntap menu_Shop.ButtonTabClicked 2\nwait 30\n"
            + "tap listItem_Shop#3.Button_buy\nwait 30\ntap menu_ShopBuyConfirm.ButtonOk\nwait 30\ntap menu_ShopBuyFailed.ButtonRetryPurchase\n";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = Run(server, endpoints, taps);
            // the Knight's token (500 coins, 5 a day): the deal's progress and what is left today
            Assert.Contains(k_Shop + "menuConfrmHeroes/txtRankProgress: 4/10", log);
            Assert.Contains(k_Shop + "menuConfrmHeroes/txtAvailableQ: Hero tokens available: <color=#01fe73> x4 </color>", log);
            // the keys tab sorted by order, a key for 1000 coins: the coins drop, the key is added
            Assert.Equal(new[] { "Key Chest", "Silver Key", "Token Trade" }, Texts(log, k_Shop + "purchasesList/contentBox/listItem_Shop(Clone)/txtName").Distinct());
            Assert.Equal(new[] { "4500", "3500" }, Texts(log, k_Top + "txtCoins").Distinct());
            Assert.Contains(log, l => l.Contains("response: {\"success\":true,\"itemsAdded\":[{\"itemID\":204,\"quantity\":1}]"));
            // the packs tab's new-buyer pack: its preview with the pack's contents (a Knight token, 100 crowns)
            Assert.Equal("Unicorn Bundle", Text(log, "VillageManager/m_MenuParent/Menu_ShopPackPreview(Clone)/m_TxtItemName"));
            Assert.Contains("VillageManager/m_MenuParent/Menu_ShopPackPreview(Clone)/layoutGroupTop/listitem_SpecialOfferItem(Clone)/quantityText: x100", log);
            // the trade asks for 5 Mage tokens, which the account lacks: the server refuses, the buy-failed menu shows
            Assert.Equal(new[] { "store.buyDailyHero", "village.craft", "village.craft" }, Commands(server.Lines).Where(c => c.StartsWith("store.") || c.StartsWith("village.craft")));
            Assert.Contains(log, l => l.Contains("response: {\"success\":false,\"error\":\"cannot pay for crafting 9203\"}"));
            Assert.Contains("Error: this button does nothing", log);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));

            // at the next start the new-buyer pack is offered, with its countdown
            File.WriteAllText(Path.Combine(root, "wait.taps"), "wait 1500\ntexts\n");
            List<string> again = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + Path.Combine(root, "wait.taps"));
            Assert.StartsWith("ENDS IN: ", Text(again, "VillageManager/m_MenuParent/Menu_ShopPackPreview(Clone)/m_TxtTimeLeft"));
        }
    }

    [Fact]
    public void AnInAppPurchaseNotPaidGrantsNothingAndOneThatTheTestPaysShowsItsRewards()
    {
        // the currencies tab's crowns, then the packs tab's new-buyer pack: the billing answers not paid, nothing is granted
        string pack = "tap menu_Shop.ButtonTabClicked 4\nwait 30\ntap listItem_Shop#1.Button_buy\nwait 30\ntap menu_ShopPackPreview.Button_Buy\n";
        string buy = "tap VillageManager.ButtonShop\nwait 100\ntap menu_Shop.ButtonTabClicked 3\nwait 30\ntap listItem_Shop#1.Button_buy\nwait 30\n" + pack + "wait 30\ntexts\n";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = Run(server, endpoints, buy);
            Assert.Contains("[IAP TEST] OnPurchaseFailed: FAIL. Product: 'ca.melvario.erpg.crowns', PurchaseFailureReason: PaymentDeclined", log);
            Assert.Contains("Warning: [STORE MENU FIXES TEST] IAP failure: cancelled", log);
            Assert.Equal(2, log.Count(l => l.StartsWith("AnalyticsManager event") && l.EndsWith("): purchase_failed")));
            Assert.DoesNotContain("store.buyIAP", Commands(server.Lines));
            Assert.Equal("100", Text(log, k_Top + "txtCrowns"));

            // the game run here, the test paying the pack: store.buyIAP grants its contents, which the rewards menu shows
            UnityEngine.Purchasing.UnityPurchasing.TestPaysNextPurchase("test receipt");
            List<string> paid = RunHere(endpoints, "tap VillageManager.ButtonShop\nwait 100\n" + pack + "wait 20\ntexts\nwait 30\ntexts\n");
            Assert.Contains("store.buyIAP", Commands(server.Lines));
            Assert.Equal("200", Text(paid, k_Top + "txtCrowns"));
            Assert.Equal(new[] { "x100", "x10" }, Texts(paid, "VillageManager/m_MenuParent/Menu_ShowRewards(Clone)/m_TextQuantity"));
        }
    }

    [Fact]
    public void TooFewCoinsCrownsOrKitsuneChipsOpenTheirMenusWhichBuyTheMissingAmount()
    {
        // 5000 coins for the 6000 of the key chest: the missing 1000 for 20 crowns (0.02 a coin) and the chest bought
        string taps = "tap VillageManager.ButtonShop\nwait 100\ntap menu_Shop.ButtonTabClicked 2\nwait 30\ntap listItem_Shop#1.Button_buy\nwait 30\ntexts\n"
            + "tap menu_OutOfCoins.ButtonBuyCoins\nwait 30\ntexts\ntap listItem_Shop#1.Button_buy\nwait 30\ntap menu_ShopBuyConfirm.ButtonOk\nwait 60\ntexts\n";
        string coins = "VillageManager/m_OverlayParent/Menu_OutOfCoins(Clone)/";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = Run(server, endpoints, taps);
            Assert.Contains(coins + "m_MessageText: You are missing <size=40><color=#E5102FFF>1 000</color></size> Coins.", log);
            Assert.Equal("20", Text(log, coins + "m_CrownCostText"));
            Assert.Equal(new[] { "5000", "6000", "0" }, Texts(log, k_Top + "txtCoins").Distinct());
            Assert.Equal(new[] { "100", "80" }, Texts(log, k_Top + "txtCrowns").Distinct());
            Assert.Equal(new[] { "village.purchaseCustomCoins", "village.craft" }, Commands(server.Lines).Where(c => c.StartsWith("village.purchase") || c == "village.craft"));
        }
        // 5 crowns: the coins cost too many crowns (the out-of-crowns menu leads to the shop's currencies); no kitsune chip for a
        // quick loot: one for 5 crowns
        taps = "tap VillageManager.ButtonShop\nwait 100\ntap menu_Shop.ButtonTabClicked 2\nwait 30\ntap listItem_Shop#1.Button_buy\nwait 30\n"
            + "tap menu_OutOfCoins.ButtonBuyCoins\nwait 30\ntexts\ntap menu_OutOfCrowns.ButtonShop\nwait 60\ntap menu_OutOfCoins.CloseMenu\nwait 30\ntexts\n"
            + "tap menu_Shop.CloseMenu\nwait 30\ntap VillageManager.ButtonMap\nwait 60\ntap MapMissionPanel.m_SelectButton\nwait 10\ntap menu_Map.ButtonQuickMenu\nwait 30\n"
            + "tap SubMenu_QuickLoot.ButtonGO\nwait 30\ntexts\ntap menu_OutOfKitsuneChips.ButtonBuyKitsuneChips\nwait 30\ntexts\n";
        using (Program server = StartServer(out string endpoints, "--account=" + Account(a => { a["currency"]["1"] = 5; a["quickLootStamina"] = 0; a["keys"]["1101"] = 1; })))
        {
            List<string> log = Run(server, endpoints, taps, "poor");
            Assert.Contains("VillageManager/m_OverlayParent/Menu_OutOfCrowns(Clone)/m_MessageText: You are missing <size=40><color=#E5102FFF>15</color></size> Crowns.", log);
            Assert.Contains(k_Shop + "purchasesList/contentBox/listItem_Shop(Clone)/txtName: Coin Pouch", log);
            string chips = "VillageManager/m_OverlayParent/Menu_OutOfKitsuneChips(Clone)/";
            Assert.Contains(chips + "m_MessageText: You are missing <size=40><color=#E5102FFF>1</color></size> Kitsune Chips.", log);
            Assert.Equal("5", Text(log, chips + "m_CrownCostText"));
            Assert.Contains(log, l => l.Contains("response: {\"success\":true,\"currency\":{\"1\":0,\"2\":5000},\"stamina\":30") && l.Contains("\"quickLootStamina\":1,"));
            Assert.Equal(new[] { "village.purchaseCustomQuickLootStamina" }, Commands(server.Lines).Where(c => c.StartsWith("village.purchase")));
        }
    }

    [Fact]
    public void TheRewardsMenuShowsTheCrownsCoinsItemsAndHeroesOfAReply()
    {
        // a mail of 100 crowns, 1000 coins, 2 Mage tokens and the Cleric (a hero the account lacks), read: each shown in turn
        string account = Account(a =>
        {
            ((Newtonsoft.Json.Linq.JObject)a["units"]).Remove("4");
            ((Newtonsoft.Json.Linq.JArray)a["mail"]).Add(Newtonsoft.Json.Linq.JObject.Parse("{ \"mailID\": 2, \"userMailID\": 2, \"sentTS\": 0, \"readTS\": 0, "
                + "\"head\": \"Gifts\", \"body\": \"\", \"items\": [ { \"itemID\": 100, \"quantity\": 1 }, { \"itemID\": 101, \"quantity\": 1 }, "
                + "{ \"itemID\": 3, \"quantity\": 2 }, { \"itemID\": 30004, \"quantity\": 1 } ] }"));
        });
        using (Program server = StartServer(out string endpoints, "--account=" + account))
        {
            List<string> log = Run(server, endpoints, "tap VillageManager.ButtonMail\nwait 60\ntap listItem_Mail#2.ButtonReadPresed\n"
                + string.Concat(Enumerable.Repeat("wait 15\ntexts\n", 10)));
            Assert.Equal(new[] { "x100", "x1000", "x2", "x1" }, Texts(log, "VillageManager/m_MenuParent/Menu_ShowRewards(Clone)/m_TextQuantity").Distinct());
            Assert.Contains(log, l => l.Contains("\"unitsAdded\":{\"4\":{\"unitID\":4,\"classID\":4,"));
            Assert.Equal("200", Text(log, k_Top + "txtCrowns"));
            Assert.Equal("6000", Text(log, k_Top + "txtCoins"));
            Assert.Contains("Warning: CLOSE MENU: Menu_ShowRewards", log);
        }
    }

    [Fact]
    public void TheDailyRewardIsClaimedOnceADay()
    {
        // day 1 of 3 (100 crowns, a Knight token, 1000 coins as the bonus): claimed and shown; the menu opens again only tomorrow
        string taps = "tap VillageManager.TryOpenDailyReward\nwait 20\ntexts\nwait 80\ntap menu_DailyRewards.CloseMenu\nwait 30\n"
            + "tap VillageManager.TryOpenDailyReward\nwait 30\ntexts\n";
        string list = "VillageManager/m_MenuParent/Menu_DailyRewards(Clone)/rewardList/contentBox/listItem_DailyRewards(Clone)/";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = Run(server, endpoints, taps);
            Assert.Equal(new[] { "x100", "x1", "x1000" }, Texts(log, list + "txtQ").Take(3));
            Assert.Equal(new[] { "TODAY", "DAY 2", "DAY 3" }, Texts(log, list + "txtDay").Take(3));
            Assert.Equal("1 / 3", Text(log, "VillageManager/m_DailyRewardsHeroWindow/m_ProgressText"));
            Assert.Equal("KNIGHT", Text(log, "VillageManager/m_DailyRewardsHeroWindow/m_HeroNameText"));
            Assert.Contains("VillageManager/m_MenuParent/Menu_ShowRewards(Clone)/m_TextQuantity: x100", log);
            Assert.Equal("200", Text(log, k_Top + "txtCrowns"));
            Assert.Equal(1, Commands(server.Lines).Count(c => c == "village.getDailyRewardTest"));
            Assert.DoesNotContain(log.SkipWhile(l => l != "Warning: CLOSE MENU: Menu_DailyRewards"), l => l.Contains("Menu_DailyRewards(Clone)"));
        }
        // day 2, day 1 claimed 25 hours ago: the menu counts to day 3 as the notification does, 23 hours on
        string account = Account(a => a["dailyReward"] = new Newtonsoft.Json.Linq.JObject { ["dailyRewardID"] = 1, ["dayClaimed"] = 1,
            ["startTs"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 25 * 3600, ["GSSummonKeyID"] = "1" });
        using (Program server = StartServer(out string endpoints, "--account=" + account))
        {
            List<string> log = Run(server, endpoints, "tap VillageManager.TryOpenDailyReward\nwait 20\ntexts\n", "day2");
            Assert.Equal("2 / 3", Text(log, "VillageManager/m_DailyRewardsHeroWindow/m_ProgressText"));
            var menu = System.Text.RegularExpressions.Regex.Match(Text(log, "VillageManager/m_DailyRewardsHeroWindow/m_ResetTimeText"), @"RESETS IN: <color=#e66767>(\d+)h (\d+)m");
            int queued = int.Parse(log.Single(l => l.StartsWith("LocalNotificationManager: queued \"Daily reward\" in ")).Split(' ')[5]);
            Assert.InRange(queued, 82000, 82800);
            Assert.InRange(queued - int.Parse(menu.Groups[1].Value) * 3600 - int.Parse(menu.Groups[2].Value) * 60, -5, 60);
        }
    }

    [Fact]
    public void ABattleMovesADailyQuestOnAndAFinishedQuestsRewardIsCollected()
    {
        // the battle taps (two slimes defeated) count for the monster hunt; the summoner quest is finished: collected, its Archer token shown;
        // the unfinished hunt has no collect button; its Go opens the map
        string quests = "VillageManager/m_MenuParent/Menu_DailyQuests(Clone)/scrollBox/contentBox/listItem_DailyQuest(Clone)/";
        string taps = File.ReadAllText(Path.Combine(Player.FindRoot(), "player", "battle.taps"))
            + "wait 100\ntap VillageManager.ButtonDailyQusts\nwait 30\ntexts\ntap listItem_DailyQuest#2.collectButton\ntap listItem_DailyQuest#1.collectButton\n"
            + "wait 30\ntexts\nwait 60\ntexts\ntap listItem_DailyQuest#1.goButton\nwait 60\ntexts\n";
        File.WriteAllText(Path.Combine(root, "quest.taps"), taps);
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + Path.Combine(root, "quest.taps"));
            Assert.Equal(new[] { "SUMMONER", "MONSTER HUNTER", "MONSTER HUNTER" }, Texts(log, quests + "titleText").Take(3));
            Assert.Equal(new[] { "1/1", "2/10", "2/10" }, Texts(log, quests + "progressBarText").Take(3));
            Assert.StartsWith("Ends: ", Text(log, quests + "timeRemainingText"));
            Assert.Contains("[input] tap listItem_DailyQuest#2.collectButton: nothing active", log);
            Assert.Contains("VillageManager/m_MenuParent/Menu_ShowRewards(Clone)/m_TextQuantity: x1", log);
            Assert.Contains(log, l => l.Contains("response: {\"success\":true,\"itemsAdded\":[{\"itemID\":2,\"quantity\":1}]"));
            Assert.Equal(new[] { "quest.setProgress", "quest.claimRewards" }, Commands(server.Lines).Where(c => c == "quest.setProgress" || c == "quest.claimRewards"));
            Assert.Contains(log.SkipWhile(l => l != "Warning: CLOSE MENU: Menu_DailyQuests"), l => l.EndsWith("Menu_Map(Clone)/m_ChapterText: CHAPTER ONE"));
        }
    }

    [Fact]
    public void AnExpiredQuestShowsEndedAndABattleNoLongerCountsForIt()
    {
        string account = Account(a => a["activeQuests"][0]["expireTs"] = 1);
        string quests = "VillageManager/m_MenuParent/Menu_DailyQuests(Clone)/scrollBox/contentBox/listItem_DailyQuest(Clone)/";
        File.WriteAllText(Path.Combine(root, "quest.taps"), File.ReadAllText(Path.Combine(Player.FindRoot(), "player", "battle.taps"))
            + "wait 100\ntap VillageManager.ButtonDailyQusts\nwait 30\ntexts\n");
        using (Program server = StartServer(out string endpoints, "--account=" + account))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + Path.Combine(root, "quest.taps"));
            Assert.Equal(new[] { "1/1", "0/10" }, Texts(log, quests + "progressBarText"));
            Assert.Equal(new[] { "Ends: ", "ENDED" }, Texts(log, quests + "timeRemainingText").Select(t => t.StartsWith("Ends: ") ? "Ends: " : t));
            Assert.DoesNotContain("quest.setProgress", Commands(server.Lines));
        }
    }

    [Fact]
    public void AMailReadMovesToTheReadTabGivesItsItemAndTurnsTheBadgeOff()
    {
        string mail = "VillageManager/m_MenuParent/Menu_Mail(Clone)/";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunHere(endpoints, "tap VillageManager.ButtonMail\nwait 60\ntexts\ntap listItem_Mail.ButtonReadPresed\nwait 100\ntexts\n"
                + "tap menu_Mail.ButtonShowOldMail\nwait 10\ntexts\n");
            bool badge = ((UnityEngine.UI.Image)typeof(MailCheckImage).GetField("imgNotification", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(UnityEngine.Object.FindObjectOfType<MailCheckImage>())).gameObject.activeSelf;
            Assert.Equal(new[] { "New mail: 1", "New mail: 0", "Old mail: 1" }, Texts(log, mail + "m_TxtMailCount"));
            Assert.Equal(2, log.Count(l => l == mail + "m_Scrollbox/contentBox/listItem_Mail(Clone)/m_TxtHead: Welcome"));
            Assert.Equal(2, BlitzHelper.currentUser.items[3]); // the Mage token of the mail

            Assert.False(badge, "the mail badge is on with no mail unread");
        }
    }

    [Fact]
    public void AnEmptyOrProfaneNameIsRefusedAndAGoodOneIsSavedAndShown()
    {
        string taps = "tap VillageManager.ButtonChangeAccountName\nwait 30\ntype menu_AccountName.txtInputName \ntap menu_AccountName.InputDone\nwait 10\ntexts\n"
            + "tap menu_AccountName.buttSave\ntap GenericPopup.m_OkayButton\nwait 10\ntype menu_AccountName.txtInputName Shitlord\ntap menu_AccountName.InputDone\n"
            + "wait 10\ntexts\ntap GenericPopup.m_OkayButton\nwait 10\ntype menu_AccountName.txtInputName User Bob\ntap menu_AccountName.InputDone\n"
            + "wait 10\ntexts\ntap GenericPopup.m_OkayButton\nwait 10\ntype menu_AccountName.txtInputName Ser Ada\ntap menu_AccountName.InputDone\n"
            + "tap menu_AccountName.ButtonSave\nwait 60\ntexts\n";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = Run(server, endpoints, taps);
            // a name may not start with "user " in any case
            Assert.Equal(new[] { "Name is too short (needs to be 4 characters or longer).", "Name contains profanity.", "Name contains invalid characters." },
                Texts(log, "PopupCanvas(Clone)/m_GenericPopup/m_MessageText").Distinct());
            Assert.Contains("[input] tap menu_AccountName.buttSave: not interactable", log);
            Assert.Equal(new[] { "user.changeName" }, Commands(server.Lines).Where(c => c.StartsWith("user.changeName")));
            Assert.Equal("Ser Ada", Text(log, "VillageManager/topBarMenu/usernameSection/txtUsername"));
        }
    }

    [Fact]
    public void OptionsKeepTheMusicVolumeAcrossRestartsAndItsDevButtonsDoWhatTheyName()
    {
        string options = "VillageManager/m_MenuParent/Menu_Options(Clone)/";
        string taps = "tap VillageManager.ButtonOptions\nwait 30\ntexts\ntap dmUI.menu_Options.m_ButtonMusic\nwait 10\ntexts\n"
            + "tap dmUI.menu_Options.ButtonAddCoin 1000\ntap dmUI.menu_Options.ButtonAddCrown 50\nwait 10\ntap dmUI.menu_Options.ButtonEmptyCrown\nwait 10\n"
            + "type dmUI.menu_Options.m_InputDevSummonItemID 201\ntype dmUI.menu_Options.m_InputDevSummonQ 2\ntap dmUI.menu_Options.DevMassSummon\nwait 30\n"
            + "tap dmUI.menu_Options.ButtonAddHeroPieces 5\ntap dmUI.menu_Options.ButtonAddExpItem\ntap dmUI.menu_Options.ButtonDevStamina\n"
            + "tap dmUI.menu_Options.ButtonAdd1PlayerLevel\ntap dmUI.menu_Options.ButtonDevGeneratePVP\ntap dmUI.menu_Options.DevPVPAddTrophies 30\n"
            + "tap dmUI.menu_Options.ButtonGetNewQuests\ntap dmUI.menu_Options.DevTest1\nwait 30\ntap dmUI.menu_Options.CloseMenu\nwait 30\ntexts\n";
        using (Program server = StartServer(out string endpoints, "--account=" + Account(a => a["pveStamina"] = 3)))
        {
            List<string> log = Run(server, endpoints, taps);
            Assert.Equal(new[] { "Music On", "Music Off" }, Texts(log, options + "m_ButtonMusic/m_ButtonText"));
            Assert.Equal(new[] { "dev.addCurrency", "dev.addCurrency", "dev.addItem", "dev.addItem", "dev.addItems", "dev.addItems", "dev.addTrophies", "dev.emptyCurrency",
                "dev.forceGetDailyQuests", "dev.refillStamina", "dev.resetCache", "pvp.generateTournaments", "pvp.getBrawl", "pvp.getCurrentTournament", "quest.getDailyQuests",
                "village.craft", "village.giveUserExp", "village.summon", "village.summon" },
                Commands(server.Lines).SkipWhile(c => c != "dev.addCurrency").OrderBy(c => c));
            Assert.Equal("6000", Text(log, k_Top + "txtCoins"));
            Assert.Equal("0", Text(log, k_Top + "txtCrowns"));
            Assert.Equal("2", Text(log, "VillageManager/topBarMenu/usernameSection/txtUserLevel"));
            Assert.Equal("30/30", Text(log, "VillageManager/topBarMenu/pveStamSection/txtStaminaPVE"));
            Assert.Contains(log, l => l.Contains("response: {\"success\":true,\"itemsAdded\":[{\"itemID\":1,\"quantity\":5},{\"itemID\":2,\"quantity\":5},{\"itemID\":3,\"quantity\":5},{\"itemID\":4,\"quantity\":5}"));
            Assert.Contains(log, l => l.Contains("\"numTrophies\":30"));
            Assert.Contains(log, l => l.Contains("\"activeQuests\":[{\"ID\":3,\"questID\":1,\"progress\":0,"));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));

            // the next start (the new-buyer pack offered first): the music is still off
            File.WriteAllText(Path.Combine(root, "again.taps"), "wait 1500\ntap menu_ShopPackPreview.CloseMenu\nwait 30\ntap VillageManager.ButtonOptions\nwait 30\ntexts\n");
            List<string> again = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + Path.Combine(root, "again.taps"));
            Assert.Contains("Music Volume Level: 0", again);
            Assert.Equal("Music Off", Text(again, options + "m_ButtonMusic/m_ButtonText"));
        }
    }

    [Fact]
    public void TheSocialAccountCheckGoesOnWithTheLocalAccountWhenNotSignedInAtStartAndFromOptions()
    {
        string taps = "tap VillageManager.ButtonOptions\nwait 30\ntap dmUI.menu_Options.DevSocialLogin\nwait 10\ntap dmUI.menu_Options.DevLinkAccount\nwait 10\n"
            + "tap dmUI.menu_Options.DevSocialDoAchivement\nwait 10\n";
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = Run(server, endpoints, taps);
            Assert.Equal(s_ToVillage, Scenes(log));
            Assert.Contains("Warning: [SOCIAL SCENE TEST]: proceeding with: UseLocalData num: 11", log);
            Assert.Equal(2, log.Count(l => l == "SocialManager: authentication failed"));
            Assert.Contains("Authentication failed", log);
            Assert.Contains("Warning: respTrue", log);
            Assert.Contains("Warning: achievements success: False", log);
            Assert.Equal(new[] { "user.checkForlinkedAccount" }, Commands(server.Lines).Where(c => c.StartsWith("user.") && c != "user.create" && c != "user.login"));
        }
    }

    static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
    }

    [Fact]
    public void TheVillagesServicesTooltipBackButtonPopupsBadgesNotificationsAudioAndAnalytics()
    {
        using (Program server = StartServer(out string endpoints))
        {
            // at start: new quests and a finished one, the quest badge is on
            RunHere(endpoints, "");
            var questBadge = (UnityEngine.UI.Image)Field(UnityEngine.Object.FindObjectOfType<QuestCheckImage>(), "imgNotification");
            Assert.True(questBadge.gameObject.activeSelf);

            // a daily reward's tooltip; the back button closes it and, with nothing else to go back from, asks to leave (no);
            // the quests seen and the finished one collected: the badge is off (at this second start, the new-buyer pack first)
            List<string> log = RunHere(endpoints, "tap menu_ShopPackPreview.CloseMenu\nwait 30\ntap VillageManager.TryOpenDailyReward\nwait 100\ntap listItem_DailyRewards#2.tooltip\nwait 10\ntexts\n"
                + "key Escape\nwait 10\ntexts\ntap GenericPopup.m_NoButton\nwait 10\ntap menu_DailyRewards.CloseMenu\nwait 30\n"
                + "tap VillageManager.ButtonDailyQusts\nwait 30\ntap listItem_DailyQuest#1.collectButton\nwait 100\ntap menu_DailyQuests.CloseMenu\nwait 30\ntexts\n"
                + "key Escape\nwait 10\ntap GenericPopup.m_YesButton\nwait 10\n");
            Assert.Equal(new[] { "Knight token", "Ranks up the Knight." }, log.Where(l => l.StartsWith("Tooltip/m_MainPanel/")).Select(l => l.Substring(l.IndexOf(": ") + 2)).Distinct());
            Assert.Single(log.Where(l => l.StartsWith("Tooltip/m_MainPanel/m_SectionalHeaderText: ")));
            Assert.Contains("Warning: Popup shown.  Title: \"LEAVING SO SOON?\"  Message: \"Are you sure you want to minimize the game?\"", log);
            // no, then yes: the device sends the game to the background once
            Assert.Single(log, "AndroidHomeBackButton.SendToBackground: Android home button press.");
            Assert.Contains("[device] com.unity3d.player.UnityPlayer.currentActivity.moveTaskToBack(True)", log);
            questBadge = (UnityEngine.UI.Image)Field(UnityEngine.Object.FindObjectOfType<QuestCheckImage>(), "imgNotification");
            Assert.False(questBadge.gameObject.activeSelf);
            // the local notification of the next daily reward, the village's audio state, analytics logged and sent nowhere
            Assert.Contains(log, l => l.StartsWith("LocalNotificationManager: queued \"Daily reward\" in ") && l.EndsWith(" s: Your daily reward is ready to collect!"));
            Assert.Equal(AudioManager.GameState.VILLAGE, Field(Singleton<AudioManager>.Instance, "m_gameState"));
            Assert.Contains(log, l => l.StartsWith("AnalyticsManager event (not sent to ") && l.EndsWith("): load_screen"));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
    }

    static DB.StoreDB.StoreObj Row(int id, int tab, int order, int visible = 1, int reqKey = 0, int hideKey = 0, int isEventItem = 0, int hideStoreItemID = 0)
    {
        return new DB.StoreDB.StoreObj { ID = id, tabID = tab, order = order, visible = visible, reqKey = reqKey, hideKey = hideKey, isEventItem = isEventItem,
            hideStoreItemID = hideStoreItemID, craftingID = id };
    }

    /// Forgets a static table that a test gave the game, so that a later game in this process reads its own.
    static void Forget(Type db, string field)
    {
        db.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
    }

    static LocalUser User(Dictionary<int, long> currency, Dictionary<int, int> keys, int abGroup)
    {
        return new LocalUser(1, "Tester", "s", 0, currency, new Dictionary<int, int>(), new Dictionary<int, Character>(), keys, null, new Dictionary<int, Pet>(),
            new int[0], 0, 0, 0, null, null, null, null, new[] { abGroup }, 0, null);
    }

    [Fact]
    public void TheStoreListsATabsVisibleRowsThatTheKeysAllowAndTheShopSortsThemByOrder()
    {
        // tab 2: a plain row; one needing key 7 (held) and one needing key 8 (not held); one hidden by key 9 (held); an invisible one;
        // an event row that replaces row 206; the new-buyer pack of group A on tab 4 though invisible, not group B's
        WriteTable("StoreDB", new DB.StoreDB.StoreImport
        {
            storeObj = new List<DB.StoreDB.StoreObj> { Row(201, 2, 5), Row(202, 2, 1, reqKey: 7), Row(203, 2, 2, reqKey: 8), Row(204, 2, 3, hideKey: 9),
                Row(205, 2, 4, visible: 0), Row(206, 2, 6), Row(207, 2, 7, isEventItem: 1, hideStoreItemID: 206),
                Row(91001, 4, 1, visible: 0), Row(91003, 4, 2, visible: 0) },
        });
        LoadBindata();
        DB.StoreDB.Init();
        BlitzHelper.currentUser = User(new Dictionary<int, long>(), new Dictionary<int, int> { { 7, 1 }, { 9, 1 } }, 1);
        try
        {
            List<DB.StoreDB.StoreObj> keys = DB.StoreDB.GetStoreItems(2);
            Assert.Equal(new[] { 201, 202, 207 }, keys.Select(r => r.ID));
            Assert.Equal(new[] { 202, 201, 207 }, keys.OrderBy(r => r.order).Select(r => r.ID)); // as menu_Shop.SetMenuState sorts them
            Assert.Equal(new[] { 91001 }, DB.StoreDB.GetStoreItems(4).Select(r => r.ID));
            BlitzHelper.currentUser = User(new Dictionary<int, long>(), new Dictionary<int, int>(), 2);
            Assert.Equal(new[] { 91003 }, DB.StoreDB.GetStoreItems(4).Select(r => r.ID));
        }
        finally
        {
            Forget(typeof(DB.StoreDB), "s_StoreData");
        }
    }

    [Fact]
    public void ARowsCostIsItsCraftingsCurrencyRequirementWhichTheUserAffordsWithEnoughOfThatCurrency()
    {
        // crafting 1: 5 tokens (an item requirement, which the shop does not price) and 1000 coins; crafting 2: 20 crowns; crafting 3: free
        WriteTable("CraftingDB", new DB.CraftingDB.cAll { craftingRequirement = new[] {
            new DB.CraftingDB.cRequirement { craftingID = 1, craftingReqType = 1, reqKey = 3, reqVal = 5 },
            new DB.CraftingDB.cRequirement { craftingID = 1, craftingReqType = 3, reqKey = 2, reqVal = 1000 },
            new DB.CraftingDB.cRequirement { craftingID = 2, craftingReqType = 3, reqKey = 1, reqVal = 20 } } });
        LoadBindata();
        DB.CraftingDB.init();
        BlitzHelper.currentUser = User(new Dictionary<int, long> { { 1, 19 }, { 2, 1000 } }, new Dictionary<int, int>(), 1);
        try
        {
            Assert.Equal(new KeyValuePair<int, int>(2, 1000), DB.StoreDB.GetStoreItemCost(1));
            Assert.Equal(new KeyValuePair<int, int>(1, 20), DB.StoreDB.GetStoreItemCost(2));
            Assert.Equal(new KeyValuePair<int, int>(0, 0), DB.StoreDB.GetStoreItemCost(3));
            Assert.True(BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, 1000));
            Assert.False(BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, 1001));
            Assert.False(BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, 20));
            Assert.True(BlitzHelper.currentUser.UserHasResources(2, 1000)); // by the currency's id, as the buy confirmation checks
        }
        finally
        {
            Forget(typeof(DB.CraftingDB), "s_CraftingData");
        }
    }
}
