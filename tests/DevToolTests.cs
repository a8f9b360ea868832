using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Stories, tutorials, languages and the development scenes and tools, run with the player's taps.
/// </summary>
public class DevToolTests : PlayerRunTest
{
    const string s_Story = "PopupCanvas(Clone)/m_StoryPopup/m_MessageText: ";

    [Fact]
    public void StoriesShowOnceAndTheHeroesBanter()
    {
        // An account that has beaten battles 101 and 103: the map shows the village story (103 beaten); battle 102 with the
        // Knight, the Archer and the Cleric shows its pre-wave story (two steps) and its post-battle story; back in the village,
        // the mail's first-visit story. Each sends the key that hides it, which the server keeps: a second run shows none.
        string taps = Path.Combine(root, "story.taps");
        string next = "tap StoryPopup.m_ContinueScreenwideButton\nwait 5\n";
        File.WriteAllText(taps, ToFight(2, 0).Replace("tap MapMissionPanel#2", "texts\n" + next + "tap MapMissionPanel#2").Replace("wait 10\ntap subMenu_HeroPicker.ButtonFight",
                "tap MapHeroPanel#4.m_Button\ntap MapHeroPanel#3.m_Button\ntap MapHeroPanel#1.m_Button\nwait 10\ntap subMenu_HeroPicker.ButtonFight")
            + "texts\n" + next + "texts\n" + next + "wait 100\ntexts\n"
            + "tap menu_BattleOptions.ChangeGameSpeed 2\ntap menu_BattleOptions.m_AutoBattleButton\nwait 2500\ntexts\n" + next
            + "wait 200\ntouch\nwait 600\ntap RewardSequencePVE.ButtonVillage\nwait 1500\ntap menu_EventChallenge.CloseMenu\nwait 30\n"
            + "tap VillageManager.ButtonMail\nwait 60\ntexts\n");
        using (Program server = StartServer(out string endpoints, " --account=" + AccountWithKeys(1101, 1103)))
        {
            List<string> first = RunPlayer(endpoints, Path.Combine(root, "first"), "--frames=0 --input=" + taps);
            List<string> second = RunPlayer(endpoints, Path.Combine(root, "second"), "--frames=0 --input=" + taps);
            Assert.Equal(new[] { "Word travels fast: the Wyld Troll is beaten!", "Goblins on the road! Stay behind me.", "I have the high ground. Go!",
                "The field is clear. On to the pass!", "Letters and gifts for you arrive here." },
                first.Where(l => l.StartsWith(s_Story)).Select(l => l.Substring(s_Story.Length)).Distinct());
            Assert.Contains("PopupCanvas(Clone)/m_StoryPopup/m_SpeakerNameText: Village Elder", first);
            Assert.Contains(first, l => l == "DialogueManager/m_CommentDialoguePanel/m_Text: For the village!"
                || l == "DialogueManager/m_CommentDialoguePanel/m_Text: Arrows ready!");
            Assert.Equal(4, Commands(server.Lines).Count(c => c == "dev.addKey"));
            Assert.DoesNotContain(second, l => l.StartsWith(s_Story));
            Assert.Equal(new[] { "PreBattleClear", "Battle", "PostBattleClear", "Village" }, Scenes(second).Skip(s_ToVillage.Length));
            Assert.DoesNotContain(first.Concat(second), l => l.StartsWith("Exception"));
        }
    }

    [Fact]
    public void AConditionalTutorialPlaysOnceWithItsUIGatedAndTheDevPanelSetsTheTutorialProgress()
    {
        // A level-3 player (the fourth slot open): the hero picker asks for the slot-4 tutorial, whose story plays while only
        // its allowed UI is enabled (the map's own handler, Village_MenuMap, is not); the same player's next start has none.
        string account = Account(json =>
        {
            json["exp"] = 300;
            json["keys"]["2002"] = json["keys"]["2003"] = 1; // the rewards of levels 2 and 3 claimed
        });
        string taps = Path.Combine(root, "slot4.taps"), dev = Path.Combine(root, "dev.taps");
        File.WriteAllText(taps, "wait 1500\ntap menu_ShopPackPreview.CloseMenu\nwait 30\n" + ToFight(1, 0).Substring("wait 1500\n".Length)
            .Replace("wait 10\ntap subMenu_HeroPicker.ButtonFight\nwait 400\n", "texts\ntap UITutorialStateHandler.m_TutorialTargetButton\n"
                + "tap StoryPopup.m_ContinueScreenwideButton\nwait 5\ntap UITutorialStateHandler.m_TutorialTargetButton\n"));
        File.WriteAllText(dev, "wait 300\ntap DevTutorialProgress.OpenDevPanel\nwait 5\ntexts\ntap GenericPopup.m_YesButton\nwait 5\n"
            + "type DevTutorialProgress.m_DevProgressInputField 3\nwait 5\n");
        using (Program server = StartServer(out string endpoints, " --account=" + account))
        {
            string persistent = Path.Combine(root, "save");
            List<string> first = RunPlayer(endpoints, persistent, "--frames=0 --input=" + taps);
            List<string> second = RunPlayer(endpoints, persistent, "--frames=0 --input=" + taps);
            Assert.Contains(s_Story + "Your team has grown: a fourth hero can join the fight now!", first);
            Assert.Equal(new[] { "[input] tap UITutorialStateHandler.m_TutorialTargetButton: not interactable" }, first.Where(l => l.StartsWith("[input] tap UITutorialStateHandler")));
            Assert.Contains("IntroTutorialManager: conditional tutorial SLOT4UNLOCK reached", first);
            Assert.DoesNotContain(second, l => l.StartsWith(s_Story) || l.Contains("conditional tutorial SLOT4UNLOCK"));
            Assert.DoesNotContain(second, l => l.StartsWith("[input] tap UITutorialStateHandler"));

            // The development start's settings scene: "Are you dev?", yes, and the tutorial progress typed in.
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "dev"), "--frames=0 --input=" + dev + " --set=Settings.loadCustomSettingsScene=true");
            Assert.Contains("PopupCanvas(Clone)/m_GenericPopup/m_TitleText: Are you dev?", log);
            Assert.Contains("Set Tutorial Progress", log);
            UnityEngine.Application.persistentDataPath = Path.Combine(root, "dev");
            Assert.Equal(3, UnityEngine.PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0));
            Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt("devStart_newUser", 1));
        }

        // A player one battle short of level 3: the hero picker asks while the fourth slot is locked; the tutorial waits for the level.
        File.WriteAllText(taps, ToFight(1, 3) + "tap menu_BattleOptions.m_AutoBattleButton\nwait 3000\ntouch\nwait 600\ntap RewardSequencePVE.ButtonVillage\nwait 300\n");
        using (Program server = StartServer(out string endpoints, " --account=" + Account(json => { json["exp"] = 295; json["keys"]["2002"] = 1; })))
        {
            Assert.Contains("IntroTutorialManager: conditional tutorial SLOT4UNLOCK reached", RunPlayer(endpoints, Path.Combine(root, "later"), "--frames=0 --input=" + taps));
        }
    }

    [Fact]
    public void TheSettingsScenesLanguageShowsInTheVillagesLocalizedText()
    {
        // The settings scene's title in the language set (EN); French set there, then on into the game: the village's text in French.
        string taps = Path.Combine(root, "language.taps");
        File.WriteAllText(taps, "wait 300\ntexts\ntap SettingsSceneManager.setLanguage FR\ntap SettingsSceneManager.startGame\nwait 1500\ntexts\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps + " --set=Settings.loadCustomSettingsScene=true");
            Assert.Equal(new[] { "LocalizedText: Development settings", "LocalizedText: Bienvenue au village" }, log.Where(l => l.StartsWith("LocalizedText: ")));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
    }

    /// The player's settings for the development scenes: the server list at the stand-in server.
    static string ServerList(string endpoints)
    {
        return " --set=Settings.serverListAddress=" + endpoints.Replace("/endpoints", "/serverlist");
    }

    [Fact]
    public void TheDevelopmentStartGoesFromTheSettingsSceneIntoTheGameOrToTheTestBattleSetup()
    {
        // Start: the settings scene, on through the connection scene to the login, whose dev button opens the test battle
        // set-up while the login goes on into the village. Test battle: the settings scene's button opens the battle tester,
        // which downloads the server list from the address in the settings.
        string start = Path.Combine(root, "start.taps"), test = Path.Combine(root, "test.taps");
        File.WriteAllText(start, "wait 300\ntap SettingsSceneManager.startGame\nwait 2\ntap LoginManager.DevStart\nwait 1500\n" + s_TopBar);
        File.WriteAllText(test, "wait 300\ntap SettingsSceneManager.testBattlePressed\nwait 300\ntexts\n");
        using (Program server = StartServer(out string endpoints))
        {
            string settings = " --set=Settings.loadCustomSettingsScene=true" + ServerList(endpoints);
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "start"), "--frames=0 --input=" + start + settings);
            Assert.Equal(new[] { "real_start_scene", "StartScene", "SocialAccountCheck", "StartScene", "CustomSettings", "ConnectionScene", "LoginScene",
                "TestBattleSetup", "StartScene", "Village" }, Scenes(log));
            Assert.Contains("VillageManager/topBarMenu/currencySection/txtCoins: 5000", log);
            List<string> tester = RunPlayer(endpoints, Path.Combine(root, "test"), "--frames=0 --input=" + test + settings);
            Assert.Equal(new[] { "CustomSettings", "TestBattleSetup" }, Scenes(tester).Skip(4));
            Assert.Contains("BattleTesterSceneManager/battleTester/areaDropdown/Label: Green Fields", tester);
            Assert.Equal(2, server.Lines.Count(l => l == "serverlist"));
        }
    }

    [Fact]
    public void TheBattleTesterFightsTheFourHeroesItWasGivenAndComesBack()
    {
        // Four heroes in the slots, the Cleric's level, rank, skill level and power edited, a goblin as the custom enemy,
        // sorted by name; the fight, won by auto battle; back in the tester, the slots kept in PlayerPrefs.
        string taps = Path.Combine(root, "tester.taps");
        File.WriteAllText(taps, "wait 300\n" + string.Concat(Enumerable.Range(1, 4).Select(i => "tap listItem_BattleTesterHeroSelect#" + i + ".dropdown " + i + "\n"))
            + "type submenu_BattleTesterHeroInfo.level.input 5\ntype submenu_BattleTesterHeroInfo.rank.input 3\n"
            + "type submenu_BattleTesterHeroInfo.skillLevel.input 1\ntype submenu_BattleTesterHeroInfo.powerOverride.input 400\nwait 5\ntexts\n"
            + "tap listItem_BattleTesterHeroSelect#5.dropdown 6\ntap menu_BattleTester.SortAlphabetically\nwait 5\n"
            + "tap menu_BattleTester.FightPressed\nwait 400\ntexts\ntap menu_BattleOptions.ChangeGameSpeed 2\ntap menu_BattleOptions.m_AutoBattleButton\n"
            + "wait 1500\ntouch\nwait 600\ntexts\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --scene=BattleTester --input=" + taps + ServerList(endpoints));
            Assert.Equal(new[] { "BattleTester", "Battle", "PostBattleClear", "BattleTester" }, Scenes(log));
            string info = "BattleTesterSceneManager/battleTester/heroInfo/";
            Assert.Contains(info + "title: Cleric Cleric", log);
            Assert.Contains(info + "level/input/Text: 5", log);
            Assert.Contains(info + "rank/input/Text: 3", log);
            Assert.Contains(info + "power/value: 400", log);
            Assert.Equal(new[] { "Knight", "Archer", "Mage", "Cleric", "Goblin" },
                log.Where(l => l.StartsWith("BattleUIManager/characterUIHandlers") && l.Contains("/m_NameText: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).Distinct());
            Assert.Contains("char Goblin Goblin dead: True", log);
            // back in the tester: the four heroes and the enemy kept
            List<string> back = log.Skip(log.LastIndexOf("[scene] BattleTester")).ToList();
            Assert.Equal(new[] { "Knight Knight", "Archer Archer", "Mage Mage", "Cleric Cleric", "Goblin Goblin" },
                back.Where(l => l.Contains("dropdown/Label: ") && !l.EndsWith("None")).Select(l => l.Substring(l.IndexOf(": ") + 2)).Distinct());
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
            Assert.Empty(Commands(server.Lines));
        }
    }

    [Fact]
    public void TheActionTesterPlaysTheKnightsSlashOnTheSlime()
    {
        // Its own scene: the Knight (main) and the Slime (recipient) chosen in the dropdowns, placed in the map's boss formation,
        // the Knight's skill button plays its action on the slime (the action history shows its start and hit), a status
        // applied, pulsed and ended, the slime's death set.
        string taps = Path.Combine(root, "action.taps");
        File.WriteAllText(taps, "wait 10\ntap ActionTestManager.m_CharacterDropdowns[0] 1\ntap ActionTestManager.m_CharacterDropdowns[1] 2\n"
            + "tap ActionTestManager.m_MapDropdown 1\ntap ActionTestManager.m_BossToggle\ntap ActionTestManager.m_AutoStartToggle\n"
            + "tap ActionTestManager.m_SkillButtons[0]\nwait 200\ntexts\ntap ActionTestManager.m_StatusDropdown 1\ntap ActionTestManager.m_ApplyButton\n"
            + "tap ActionTestManager.m_PulseButton\nwait 30\ntap ActionTestManager.m_EndButton\nwait 30\ntap ActionTestManager.m_DeathButtons[1]\nwait 5\ntexts\n"
            + "tap ActionTestManager.m_DeathButtons[1]\nwait 5\ntexts\n");
        List<string> log = RunPlayer("http://127.0.0.1:1/endpoints", Path.Combine(root, "save"), "--frames=0 --scene=ActionTestManager --input=" + taps);
        Assert.Contains("ActionTestManager/m_CharacterDropdowns0/Label: Knight", log);
        Assert.Contains("ActionTestManager/m_CharacterDropdowns1/Label: Slime", log);
        Assert.Contains("ActionTestManager/m_MapDropdown/Label: Green Fields Boss", log);
        Assert.Contains("ActionTestManager/m_SkillButtons0: Knight_Slash", log);
        int history = log.IndexOf("ActionHistoryManager/m_HistoryText: Knight(Clone)");
        Assert.True(history >= 0);
        Assert.Contains("Slash StartActionEvent", log[history + 2]);
        Assert.Contains("Slash HitEvent", log[history + 1]);
        Assert.Contains("Slime(Clone) dead: True", log);
        // the death button: its death animation played (revive), then undone (kill)
        Assert.Equal(new[] { "revive", "kill" }, Texts(log, "ActionTestManager/m_DeathButtons1"));
        Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void TheSmallTestersDoWhatTheirCodeDoes()
    {
        // The battle text tester: one button per text type, each starting its text (damage and heal in the world, status on screen).
        string taps = Path.Combine(root, "texts.taps");
        File.WriteAllText(taps, "wait 10\ntexts\n" + string.Concat(Enumerable.Range(1, 3).Select(i => "tap UnityEngine.UI.Button#" + i + ".onClick\n"))
            + string.Concat(Enumerable.Repeat("wait 20\ntexts\n", 4)));
        List<string> log = RunPlayer("http://127.0.0.1:1/endpoints", Path.Combine(root, "texts"), "--frames=0 --scene=BattleTextTester --input=" + taps);
        Assert.Equal(new[] { "damage", "heal", "status" }, Texts(log, "BattleTextTester/m_SampleButton(Clone)").Distinct());
        Assert.Equal(new[] { "120", "45", "Stunned" }, log.Where(l => l.StartsWith("BattleTextManager/")).Select(l => l.Substring(l.IndexOf(": ") + 2)).Distinct());
        // The audio tester and the animation replacement tester open and run: their code shows nothing.
        foreach (string scene in new[] { "AudioTestManager", "AnimReplacementTester" })
        {
            List<string> run = RunPlayer("http://127.0.0.1:1/endpoints", Path.Combine(root, scene), "--frames=200 --scene=" + scene);
            Assert.Equal(new[] { "[scene] " + scene, "[player] stopped after 200 frames in scene " + scene }, run);
        }
        // The camera rail tester: the camera on the map's rail (segment 2, half way) with the map's camera settings, normal and boss.
        UseGameData();
        SceneManager.LoadScene("CameraRailTester");
        Engine.RunFrames(3);
        CameraRailTester tester = UnityEngine.Object.FindObjectOfType<CameraRailTester>();
        Assert.Equal(1, tester.m_CurrentMapID);
        Assert.Equal("Green Fields", tester.m_CurrentCameraSettings);
        Assert.Equal(new UnityEngine.Vector3(6, 4, -4), tester.transform.position);
        tester.m_Boss = true;
        Engine.RunFrames(1);
        Assert.Equal("Green Fields Boss", tester.m_CurrentCameraSettings);
    }

    [Fact]
    public void TheOptionsCheatsReachTheBattleAndTheServer()
    {
        // The options' dev buttons: friend boost +500, the FPS counter (its transcript when the game loses the focus), all
        // battles unlocked (dev.addKeys). Then battle 101 by hand with the Knight and the Archer: each uses its skill with a
        // cooldown, the Archer's shows on its next turn until the dev reset clears it; won on auto, its friendship is boosted.
        string taps = Path.Combine(root, "cheats.taps");
        string skill = "tap SkillSelectionPanelBehaviour.buttonPressed 1\ntap BattleManager.charClicked BattleCharacter#3\ntap BattleManager.charClicked BattleCharacter#3\nwait 400\n";
        File.WriteAllText(taps, "wait 1500\ntap menu_EventChallenge.CloseMenu\nwait 30\ntap VillageManager.ButtonOptions\nwait 60\n"
            + "tap dmUI.menu_Options.ButtonDevFriendship\ntap dmUI.menu_Options.ButtonFrameRateCounter\ntap dmUI.menu_Options.UnlockAllBattles\nwait 30\ntexts\n"
            + "focus false\nfocus true\ntap dmUI.menu_Options.CloseMenu\nwait 30\n"
            + ToFight(1, 0).Substring("wait 1500\n".Length).Replace("wait 10\ntap subMenu_HeroPicker.ButtonFight", "tap MapHeroPanel#4.m_Button\ntap MapHeroPanel#3.m_Button\nwait 10\ntap subMenu_HeroPicker.ButtonFight")
            + skill + skill + "texts\ntap BattleUIManager.DevResetCooldowns\nwait 5\ntexts\n"
            + "tap menu_BattleOptions.ChangeGameSpeed 2\ntap menu_BattleOptions.m_AutoBattleButton\nwait 1500\n");
        using (Program server = StartServer(out string endpoints))
        {
            List<string> log = RunPlayer(endpoints, Path.Combine(root, "save"), "--frames=0 --input=" + taps);
            Assert.Contains("VillageManager/m_MenuParent/Menu_Options(Clone)/txtFriendCheatVal: friend boost ", log);
            Assert.Contains("FPS Transcript", log);
            Assert.Contains("dev.addKeys", Commands(server.Lines));
            string cooldown = "BattleUIManager/skillSelectionPanel/mSkillButtons1/mCoolDownText: ";
            List<string> texts = log.Where(l => l.StartsWith(cooldown) || l.StartsWith("BattleUIManager/skillSelectionPanel/mSkillToolTip/skillNameText: ")).ToList();
            Assert.Equal(new[] { "BattleUIManager/skillSelectionPanel/mSkillToolTip/skillNameText: SHOT", cooldown + "2",
                "BattleUIManager/skillSelectionPanel/mSkillToolTip/skillNameText: SHOT" }, texts);
            Assert.Contains(log, l => l.Contains("\"cmd\":\"battle.battleOver\"") && l.Contains("{\"classID1\":1,\"classID2\":2,\"exp\":550}"));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
    }
}
