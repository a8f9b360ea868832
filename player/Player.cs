// The start: the short program that does Unity's part and no more. It sets the game's folders, holds the
// scene table, loads real_start_scene (or --scene=NAME) and runs the frame loop until the game quits or the
// frame count given as --frames=N is reached, running the player's taps (--input=FILE, "-" for standard
// input) between frames. --set=TYPE.FIELD=VALUE gives a behaviour's field the value that a scene's inspector
// would. Where the endpoints come from is the game's own setting, --endpoints=<url> (read by EndpointManager).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
    /// Each scene that the code loads, with the behaviours at its root (an engine component rides on the root before
    /// it) and what its inspector gives their fields:
    /// "field.path[N]", an array of N placeholders; "field.path=", None; "field.path=VALUE" (Engine.SetInInspector).
    static readonly string[][] s_Scenes =
    {
        new[] { "real_start_scene", "RealStartSceneManager" },
        new[] { "StartScene", "StartSceneManager" },
        new[] { "SocialAccountCheck", "SocialAccountCheckSceneManager" },
        new[] { "LoginScene", "LoginManager" },
        new[] { "CustomSettings", "SettingsSceneManager", "DevStartManager", "DevTutorialProgress", "m_DevPanel=inactive",
            "LocalizedText", "UnityEngine.UI.Text", "textID=settings_title", "LocalizedPrefab", "prefabName=SettingsLogo", "addAsChild=true" },
        new[] { "ConnectionScene", "ConnectionSceneManager" },
        new[] { "Village", "VillageManager", "VillageEffects", "NotificationManager", "MailCheckImage", "QuestCheckImage", "Tooltip", "UnityEngine.Canvas",
            "AndroidHomeBackButton", "LocalizedText", "UnityEngine.UI.Text", "m_MapHeroWindows.m_Windows[4]", "m_effectsList[17]", "mainCanvas=m_MenuParent",
            "m_MenuParent=mainCanvas", "mainCanvas.worldCamera=villageCamera", "textID=village_welcome",
            "m_ButtonArena.PlayerLevelUnlock.feature=pvp", "m_ButtonArena.onClick=ButtonPvp" },
        new[] { "PreBattleClear", "PreBattleClearManager" },
        new[] { "Battle", "BattleManager", "BattleUIManager", "UnityEngine.CanvasGroup", "CharTurnManager", "TargetSelectionManager", "CharIndicatorManager",
            "DialogueManager", "UnityEngine.Canvas", "IntroManager", "BattleTextManager", "UnityEngine.Canvas", "menu_BattleOptions", "Core.TimeScaleManager",
            "Tooltip", "UnityEngine.Canvas", "characterUIHandlers[9]",
            "skillSelectionPanel.mSkillButtons[4]", "lastEnemyTarget=", "m_BossIntroPanel=inactive",
            "m_BattleTextData[7]", "m_BattleTextData.m_TextType=status|heal|damage|critical damage|strong damage|weak damage|evasion", "worldCamera=Main Camera" },
        new[] { "PostBattleClear", "PostBattleClearManager" },
        new[] { "BattleTester", "BattleTesterSceneManager" },
        new[] { "TestBattleSetup", "BattleTesterSceneManager" },
        new[] { "ActionTestManager", "DarkTonic.MasterAudio.MasterAudio", "ActionTestManager", "m_Characters[2]", "m_Characters.m_CharacterPrefab=Knight|Slime", "m_Characters.m_ActionPrefabs[1]",
            "m_Characters.m_ActionPrefabs=Knight_Slash|Slime_Bump", "m_Statuses[1]", "m_Statuses.m_Name=Burning", "m_StatusDropdown.options[1]",
            "m_StatusDropdown.options.text=None", "m_CharacterDropdowns[2]", "m_CharacterDropdowns.options[1]", "m_CharacterDropdowns.options.text=None", "m_MainTesterSelector[2]", "m_RecipientTesterSelector[2]", "m_DeathButtons[2]",
            "m_SkillButtons[2]", "m_OverheadPanels[2]", "m_AudioDropdown=", "ActionHistoryManager", "m_CharacterButtonSample=" },
        new[] { "BattleTextTester", "DarkTonic.MasterAudio.MasterAudio", "BattleTextTester", "m_SampleButton=inactive", "m_Testers[3]", "m_Testers.m_TextType=damage|heal|status",
            "m_Testers.m_Text=120|45|Stunned", "m_Testers.m_ScreenScrolling=false|false|true", "BattleTextManager", "UnityEngine.Canvas", "m_BattleTextData[3]",
            "m_BattleTextData.m_TextType=damage|heal|status" },
        new[] { "AudioTestManager", "AudioTestManager" },
        new[] { "CameraRailTester", "CameraRailTester", "m_SegmentIndex=2", "m_SegmentPercent=0.5", "RailManager", "m_MapID=1",
            "m_PlayerRail.mSegments[3]", "m_PlayerRail.mSegments.mWaypoints[2]", "m_PlayerRail.mBossSegment.mWaypoints[2]" },
        new[] { "AnimReplacementTester", "AnimReplacementTester" },
    };

    /// Each prefab that the code instantiates and then expects to hold a behaviour, with the behaviours at
    /// its root, by the name its reference or load goes by ("A|B": prefabs alike), and what its inspector gives their fields
    /// ("field.path=OTHER": a component field holds that component on the object that the path OTHER names).
    static readonly string[][] s_Prefabs =
    {
        new[] { "introTutorialPrefab", "IntroTutorialManager" },
        new[] { "masterAudioPrefab", "DarkTonic.MasterAudio.MasterAudio" },
        new[] { "Menu_HeroSummoner", "menu_HeroSummoner", "m_Prefab.m_SummoningFXPrefab[5]", "m_Prefab.m_HeroPiecePrefabs[3]",
            "m_Prefab.m_KeyNames=key_hero|key_daily" },
        new[] { "Menu_AccountName", "menu_AccountName" },
        new[] { "Menu_Mail", "menu_Mail" },
        new[] { "Menu_Map", "menu_Map", "m_DifficultyButtons[3]", "m_HeroPicker.m_OpponentProperties[5]", "m_HeroPicker.m_FriendIcons[4]", "m_MissionPicker.m_SelectedMission=",
            "UITutorialStateHandler", "m_UIType=Village_MenuMap" },
        new[] { "ListItem_MapLocation", "ListItem_MapLocation" },
        new[] { "Menu_ShopPackPreview", "menu_ShopPackPreview" },
        new[] { "Menu_ShowRewards", "menu_ShowRewards" },
        new[] { "Menu_EventChallenge", "menu_EventChallenge", "heroPicker.m_OpponentProperties[5]", "heroPicker.m_FriendIcons[4]",
            "tooltip.zoop=tooltip" },
        new[] { "Menu_OutOfPVEStamina", "menu_OutOfPVEStamina", "m_RefillButton.onClick=Button_BuyEnergy" },
        new[] { "PopupCanvas", "PopupManager", "m_StoryPopup.m_Orientations[5]", "m_StoryPopup=inactive", "m_GenericPopup=inactive" },
        new[] { "Knight|Archer|Mage|Cleric|Slime|Goblin|Wolf|WyldTroll", "BattleChar", "DeathEffects2", "Animator.m_Events=dead>StartDeath" },
        new[] { "Knight_Slash|Knight_Bash|Archer_Shot|Archer_Volley|Mage_Bolt|Mage_Fireball|Mage_Hex|Cleric_Smite|Cleric_Mend|Cleric_Bless|"
            + "Slime_Bump|Goblin_Stab|Goblin_Firebomb|Wolf_Bite|Wolf_Howl|Troll_Club|Troll_Slam|Troll_Rage", "ActionController",
            "actionSetup.movementType=None", "addons.cutScene=", "addons.getHitAddons[1]", "delays.delayAfterGetHit=0.5", "autoStart=true" },
        new[] { "WyldTroll_Intro01", "IntroController", "m_CutScenePrefab.cutSceneData[1]" },
        new[] { "Map_GreenFields", "RailManager", "m_PlayerRail.mSegments[3]", "m_PlayerRail.mSegments.mWaypoints[2]", "m_PlayerRail.mBossSegment.mWaypoints[2]" },
        new[] { "Menu_Shop", "menu_Shop", "heroDealItems[3]", "categoryToggles[4]", "selectionImages[4]", "menuShopPackPreview=",
            "menuPackScroller.shopItemPanels[3]", "menuPackScroller.selectionDots[3]", "menuConfrmHeroes.imageRefRarity[6]" },
        new[] { "listItem_Shop|listItem_ShopPack", "listItem_Shop" },
        new[] { "Menu_OutOfCoins", "menu_OutOfCoins" },
        new[] { "Menu_OutOfCrowns", "menu_OutOfCrowns" },
        new[] { "Menu_OutOfKitsuneChips", "menu_OutOfKitsuneChips" },
        new[] { "Menu_Pvp", "menu_Pvp", "placementMatchMenu.Checkmarks[3]", "submenuPvpTournyRewards=inactive", "subMenuTournamentEnd=inactive",
            "toolTipTrophies=inactive", "toolTipTourny=inactive", "toolTipArenaChest=inactive" },
        new[] { "menu_PvpVersusMenu", "menu_PvpVersusMenu", "m_TeamSelect.m_PlayerUnits[4]", "m_TeamSelect.m_EnemyUnits[4]", "m_TeamSelect.ScaleBounce.m_TargetTransforms[4]" },
        new[] { "Map_Arena", "RailManager", "m_PlayerRail.mSegments[1]", "m_PlayerRail.mSegments.mWaypoints[2]" },
        new[] { "Menu_PvpLeaderboard", "menu_PvpLeaderboard" },
        new[] { "Menu_PvpBattleLogs", "menu_PvpBattleLogs" },
        new[] { "Menu_PvpBattleStats", "menu_PvpBattleStats" },
        new[] { "Menu_HeroGrid", "menu_HeroGrid" },
        new[] { "Menu_HeroCollection", "menu_HeroCollections", "m_Tabs[5]", "m_Tabs.m_Name=PROFILE|STATS|SKILLS|FRIENDS|PETS",
            "m_submenu_Skills.m_SkillListItems[3]", "m_submenu_Skills.m_SkillInfoPopup=inactive",
            "m_submenu_Pets.petInfo=inactive",
            "m_submenu_PetPreview.petInfo=inactive", "m_submenu_PetPreview.petInfo=m_submenu_Pets.petInfo", "m_ExpItemMenu=inactive", "m_submenuLevelUp=inactive",
            "m_submenuLevelUp.toSlideLeft[1]", "m_submenuLevelUp.toSlideRight[1]", "m_submenuLevelUp.toSlideDown[1]" },
        new[] { "RankupAnim", "RankupCameraController" },
        new[] { "ExpandListItem_SummonKey", "expandListItem_SummonKey", "m_GreyscaleStateMaterials[2]" },
        new[] { "Menu_UserLevelPopup", "menu_UserLevelPopup" },
        new[] { "Menu_DailyRewards", "menu_DailyRewards" },
        new[] { "listItem_DailyRewards", "listItem_DailyRewards" },
        new[] { "Menu_DailyQuests", "menu_DailyQuests" },
        new[] { "listItem_DailyQuest", "listItem_DailyQuest", "rewards[3]" },
        new[] { "Menu_Options", "dmUI.menu_Options" },
    };

    /// Where a scene's (or a prefab's) objects sit when the placeholders would leave them apart: in a scene, the object that a
    /// field names (owner type, field path) is a child of the object that another field names (or of an object
    /// of that name inside the owner; no field: only that object, which the code finds by its name).
    static readonly string[][] s_Layout =
    {
        new[] { "Village", "VillageManager", "m_villageMain.txtUsername", "topBarMenu.usernameSection" },
        new[] { "Village", "VillageManager", "m_villageMain.txtUserLevel", "topBarMenu.usernameSection" },
        new[] { "Village", "VillageManager", "m_villageMain.userLevelProgressBar", "topBarMenu.usernameSection" },
        new[] { "Village", "VillageManager", "m_villageMain.txtCrowns", "topBarMenu.currencySection" },
        new[] { "Village", "VillageManager", "m_villageMain.txtCoins", "topBarMenu.currencySection" },
        new[] { "Village", "VillageManager", "m_villageMain.txtStaminaPVE", "topBarMenu.pveStamSection" },
        new[] { "Village", "VillageManager", "m_villageMain.txtQuicklootStamina", "topBarMenu.quickLootSection" },
        new[] { "Battle", "BattleUIManager", "progressText", "progressPanel" },
        new[] { "Village", "Tooltip", "m_FullHeaderText", "m_MainPanel" },
        new[] { "Village", "Tooltip", "m_FullInfoText", "m_MainPanel" },
        new[] { "Village", "Tooltip", "m_SectionalHeaderText", "m_MainPanel" },
        new[] { "Village", "Tooltip", "m_SectionalInfoText", "m_MainPanel" },
        new[] { "Battle", "Tooltip", "m_FullHeaderText", "m_MainPanel" },
        new[] { "Battle", "Tooltip", "m_FullInfoText", "m_MainPanel" },
        new[] { "Battle", "Tooltip", "m_SectionalHeaderText", "m_MainPanel" },
        new[] { "Battle", "Tooltip", "m_SectionalInfoText", "m_MainPanel" },
        new[] { "Menu_Shop", "menu_Shop", "menuPackScroller", "panelDeals" },
        new[] { "Menu_Shop", "menu_Shop", "heroDealItems", "panelDeals" },
        new[] { "listItem_DailyQuest", "listItem_DailyQuest", "collectButton", "collectButtonContainer" },
        new[] { "Menu_HeroCollection", "menu_HeroCollections", "m_submenu_Pets.petInfo", "petInfoPanel" },
        new[] { "Menu_Pvp", "menu_Pvp", "txtToolTipTourny_CurrentRank", "toolTipTourny" },
        new[] { "Menu_Pvp", "menu_Pvp", "txtToolTipTourny_HighestRank", "toolTipTourny" },
        new[] { "Menu_Pvp", "menu_Pvp", "txtToolTipTourny_CurrentTrophies", "toolTipTourny" },
        new[] { "Menu_Pvp", "menu_Pvp", "txtToolTipTourny_HighestTrophies", "toolTipTourny" },
        new[] { "Village", "VillageManager", "m_PopupParent", "Canvas" },
        new[] { "Village", "VillageManager", "", "Village_03_Material(SummoningStone_01)_LMI(0)" },
    };

    public static int Main(string[] args)
    {
        string root = Arg(args, "--root", FindRoot());
        Application.dataPath = Path.Combine(root, "data");
        Application.persistentDataPath = Arg(args, "--persistent", Path.Combine(root, "player", "save"));
        int frames = int.Parse(Arg(args, "--frames", "-1"));
        string inputFile = Arg(args, "--input", null);
        TapInput input = inputFile == null ? null : new TapInput(inputFile == "-" ? Console.In : File.OpenText(inputFile));
        Setup();
        foreach (string set in args.Where(a => a.StartsWith("--set=")))
        {
            InspectorValue(set.Substring("--set=".Length));
        }
        SceneManager.LoadScene(Arg(args, "--scene", "real_start_scene"));
        for (int i = 0; !Engine.quitRequested; )
        {
            int wait = input == null ? -1 : input.RunToWait();
            if (wait < 0)
            {
                input = null;
                if (frames >= 0 && i >= frames) break;
                Engine.Frame();
                i++;
                continue;
            }
            // Frames that run while a web request waits for its answer do not count towards a wait: how many
            // frames a reply takes is the machine's speed, not the player's.
            for (int n = 0; n < wait && !Engine.quitRequested; i++)
            {
                if (!Engine.webRequestsInFlight) n++;
                Engine.Frame();
            }
        }
        Engine.Broadcast("OnApplicationQuit");
        Console.WriteLine("[player] stopped after " + Time.frameCount + " frames in scene " + SceneManager.GetActiveScene().name);
        return 0;
    }

    /// Builds the static tables, the scene table (with its layout) and the prefab table from Application.dataPath: what a test does too.
    public static void Setup()
    {
        StaticData.Build(Application.dataPath);
        foreach (string[] scene in s_Scenes)
        {
            Type[] behaviours = scene.Skip(1).Where(n => !InInspector(n)).Select(FindType).ToArray();
            string[] inspector = scene.Where(n => InInspector(n)).ToArray();
            SceneManager.AddScene(scene[0], behaviours);
            if (inspector.Length == 0) continue;
            string name = scene[0];
            Engine.sceneObjectCreated += go =>
            {
                if (SceneManager.GetActiveScene().name != name) return; // the values of this scene's entry
                foreach (Component c in behaviours.SelectMany(t => go.GetComponents(t)))
                    foreach (string value in inspector) Engine.SetInInspector(c, value);
            };
        }
        SceneManager.sceneLoaded += (scene, mode) => LayOut(scene.name);
        Engine.prefabCreated += (name, prefab) =>
        {
            foreach (string[] entry in s_Layout.Where(e => e[0] == name)) Place(prefab.GetComponent(FindType(entry[1])), entry);
        };
        foreach (string[] prefab in s_Prefabs)
        {
            foreach (string name in prefab[0].Split('|'))
                Engine.AddPrefab(name, prefab.Skip(1).Where(n => !InInspector(n)).Select(FindType).ToArray(), prefab.Where(n => InInspector(n)).ToArray());
        }
    }

    /// "TYPE.FIELD=VALUE": the field is given the value on each behaviour of that type that a scene creates,
    /// before its Awake; a static field is given it at once. A stand-in's field, or a game's field that no inspector shows, is refused.
    static void InspectorValue(string setting)
    {
        int eq = setting.IndexOf('='), dot = setting.LastIndexOf('.', eq);
        Type type = FindType(setting.Substring(0, dot));
        FieldInfo field = TapInput.FindField(type, setting.Substring(dot + 1, eq - dot - 1));
        // only what an inspector gives: a field that Unity serializes on the game's own behaviour, or the game's own public static setting
        if (field == null || field.DeclaringType.Assembly != typeof(Settings).Assembly
            || !(field.IsStatic ? field.IsPublic : field.IsPublic || field.IsDefined(typeof(SerializeField))))
            throw new MissingFieldException(setting);
        if (!TapInput.TryConvert(setting.Substring(eq + 1), field.FieldType, out object value)) throw new FormatException(setting);
        if (field.IsStatic)
        {
            field.SetValue(null, value);
            return;
        }
        Engine.sceneObjectCreated += go =>
        {
            foreach (Component c in go.GetComponentsInChildren(type, true)) field.SetValue(c, value);
        };
    }

    /// Puts the loaded scene's objects where s_Layout says.
    static void LayOut(string scene)
    {
        foreach (string[] entry in s_Layout.Where(e => e[0] == scene))
        {
            UnityEngine.Object owner = UnityEngine.Object.FindObjectOfType(FindType(entry[1]));
            if (owner != null) Place(owner, entry);
        }
    }

    /// Puts the object that the entry's field names (an array: each element) inside the one that its other field names.
    static void Place(UnityEngine.Object owner, string[] entry)
    {
        object held = Follow(owner, entry[2]);
        // a parent that no field names is an object of that name inside the owner (a placeholder, as the scene's objects are)
        object parent = Follow(owner, entry[3]) ?? ((Component)owner).transform.Find(entry[3])
            ?? Engine.CreatePlaceholder(entry[3]).transform;
        if (parent is Transform made && made.parent == null) made.SetParent(((Component)owner).transform, false);
        Transform parentTransform = parent is GameObject go ? go.transform : (parent as Component)?.transform;
        foreach (Component child in held is Array all ? all.OfType<Component>() : new[] { held as Component })
            if (child != null && parentTransform != null) child.transform.SetParent(parentTransform, false);
    }

    /// A table entry that gives a field its inspector value ("field.path[N]", "field.path=VALUE") rather than naming a behaviour.
    static bool InInspector(string entry) { return entry.Contains('[') || entry.Contains('='); }

    static object Follow(object from, string path)
    {
        foreach (string name in path.Split('.'))
        {
            if (from == null) return null;
            from = TapInput.FindField(from.GetType(), name)?.GetValue(from);
        }
        return from;
    }

    /// A type of the game or of a stand-in, by its full or plain name.
    static Type FindType(string name)
    {
        Type type = TapInput.FindType(name);
        if (type == null) throw new TypeLoadException("No type " + name);
        return type;
    }

    static string Arg(string[] args, string name, string fallback)
    {
        string arg = args.FirstOrDefault(a => a.StartsWith(name + "="));
        return arg != null ? arg.Substring(name.Length + 1) : fallback;
    }

    /// The repository's root: the folder above the program that holds data/ and the game's build file.
    public static string FindRoot()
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
