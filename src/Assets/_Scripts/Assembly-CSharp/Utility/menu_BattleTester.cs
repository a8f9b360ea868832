/*
 * Runs a test launcher for single battles: it fills hero pickers for four player slots and five
 * enemy slots, an area list and a battle list, and hands the chosen setup to the Battle scene.
 * Setup must run first, because it builds the slot lists that the character fill and the fight
 * start both read. Every choice (sort order, area, battle, full AI) is saved in PlayerPrefs and
 * restored on the next Setup. FightPressed starts a coroutine that fills the static BattleInitData
 * fields, loads the Battle scene and waits until the scene is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class menu_BattleTester : MonoBehaviour
{
  public listItem_BattleTesterHeroSelect playerTeam1;
  public listItem_BattleTesterHeroSelect playerTeam2;
  public listItem_BattleTesterHeroSelect playerTeam3;
  public listItem_BattleTesterHeroSelect playerTeam4;

  public listItem_BattleTesterHeroSelect enemyTeam1;
  public listItem_BattleTesterHeroSelect enemyTeam2;
  public listItem_BattleTesterHeroSelect enemyTeam3;
  public listItem_BattleTesterHeroSelect enemyTeam4;
  public listItem_BattleTesterHeroSelect enemyTeam5;

  public submenu_BattleTesterHeroInfo heroInfo;

  public Dropdown areaDropdown;

  public Dropdown battleDropdown;

  public Toggle fullAIToggle;

  /// <summary>
  /// Slot order matters: player slots take selector indices 0 to 3 and enemy slots take 4 to 8 in
  /// FillCharacterSelect.
  /// </summary>
  private List<listItem_BattleTesterHeroSelect> playerTeamSelect;
  private List<listItem_BattleTesterHeroSelect> enemyTeamSelect;

  public void Setup()
  {
    playerTeamSelect = new List<listItem_BattleTesterHeroSelect>() { playerTeam1, playerTeam2, playerTeam3, playerTeam4 };
    enemyTeamSelect = new List<listItem_BattleTesterHeroSelect>() { enemyTeam1, enemyTeam2, enemyTeam3, enemyTeam4, enemyTeam5 };

    bool sortAlphabetically = false;
    if (PlayerPrefs.HasKey("BattleTesterCharacterSortedAlphabetically"))
    {
      sortAlphabetically = PlayerPrefs.GetInt("BattleTesterCharacterSortedAlphabetically") == 1;
    }

    FillCharacterSelect(sortAlphabetically);

    areaDropdown.ClearOptions();
    areaDropdown.AddOptions(DB.BattleDB.GetAllBattleZones().Values.Select(x =>
      new Dropdown.OptionData(x.name)
    ).ToList());

    // The saved index is applied before the listener is attached, so restoring it does not write
    // it back again.
    if (PlayerPrefs.HasKey("BattleTesterAreaIndex"))
    {
      areaDropdown.value = PlayerPrefs.GetInt("BattleTesterAreaIndex");
    }

    areaDropdown.onValueChanged.AddListener((int val) => {
      PlayerPrefs.SetInt("BattleTesterAreaIndex", val);
    });

    // Option 0 is always "Custom", so battle N in GetAllBattles sits at dropdown value N+1, and
    // StartFight undoes that shift.
    battleDropdown.ClearOptions();
    battleDropdown.AddOptions(new List<string>() { "Custom" });
    battleDropdown.AddOptions(DB.BattleDB.GetAllBattles().Values.Select(x => new Dropdown.OptionData(x.ID + " - " + x.name)).ToList());

    if (PlayerPrefs.HasKey("BattleTesterBattleIndex"))
    {
      battleDropdown.value = PlayerPrefs.GetInt("BattleTesterBattleIndex");
    }

    battleDropdown.onValueChanged.AddListener((int val) =>
    {
      PlayerPrefs.SetInt("BattleTesterBattleIndex", val);

      // Enemy pickers can only be edited in Custom mode, because a database battle supplies its
      // own enemies.
      foreach (listItem_BattleTesterHeroSelect selector in enemyTeamSelect)
      {
        selector.dropdown.interactable = val == 0;
      }
    });

    // The same rule is applied once here, because setting the saved value above ran before this
    // listener existed.
    foreach (listItem_BattleTesterHeroSelect selector in enemyTeamSelect)
    {
      selector.dropdown.interactable = battleDropdown.value == 0;
    }

    fullAIToggle.isOn = false;
    if (PlayerPrefs.HasKey("BattleTesterFullAI"))
    {
      fullAIToggle.isOn = PlayerPrefs.GetInt("BattleTesterFullAI") == 1;
    }

    fullAIToggle.onValueChanged.AddListener((bool on) =>
    {
      PlayerPrefs.SetInt("BattleTesterFullAI", on ? 1 : 0);
    });
  }

  /// <summary>
  /// Rebuilds every picker with one shared option list. Entry 0 is "None" with a null character,
  /// and after it come the characters that have a resource name, either in data order or sorted by
  /// "displayName name". The list capacity is data.Count + 1 so that "None" fits as well.
  /// </summary>
  private void FillCharacterSelect(bool sortedAlphabetically = false)
  {
    List<listItem_BattleTesterHeroSelect> selectors = new List<listItem_BattleTesterHeroSelect>(playerTeamSelect);
    selectors.AddRange(enemyTeamSelect);

    List<listItem_BattleTesterHeroSelect.Entry> options = new List<listItem_BattleTesterHeroSelect.Entry>(GSStaticData<GSCharacter>.data.Count + 1);
    options.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData("None"), null));

    List<GSCharacter> chars = GSStaticData<GSCharacter>.data.Values.Where(x => !string.IsNullOrEmpty(x.resourceName)).ToList();
    if (sortedAlphabetically)
    {
      chars = chars.OrderBy(c => c.displayName + " " + c.name).ToList();
    }

    foreach (GSCharacter character in chars)
    {
      options.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData(character.displayName + " " + character.name), character));
    }

    for (int i = 0; i < selectors.Count; ++i)
    {
      listItem_BattleTesterHeroSelect selector = selectors[i];
      // Each selector gets its index and the same callback, so picking any slot shows that
      // character in the one shared heroInfo panel.
      selector.Setup(i, options, (c, listItem) =>
      {
        heroInfo.Setup(c, listItem);
      });
    }
  }

  private void OnHeroSelected(Character c)
  {

  }

  public void FightPressed()
  {
    StartCoroutine(StartFight());
  }

  /// <summary>
  /// The big loading screen must finish fading in before any data is set or the scene changes.
  /// </summary>
  private IEnumerator StartFight()
  {
    LoadingManager.Instance.ShowBigLoad();
    while (LoadingManager.Instance.isFading)
    {
      yield return null;
    }

    DB.BattleDB.BattleDBItem battle;

    if (battleDropdown.value == 0)
    {
      // In Custom mode the zone is found by matching the dropdown caption text against zone names.
      // That zone's first battle supplies the map and the ID, and the enemies come from the enemy
      // slots as a single array, with empty slots dropped.
      int zoneID = DB.BattleDB.GetAllBattleZones().FirstOrDefault(x => x.Value.name == areaDropdown.captionText.text).Key;
      battle = DB.BattleDB.GetBattlesInZone(zoneID).FirstOrDefault();

      BattleInitData.enemies = new List<Character[]>() { enemyTeamSelect.Select(x => x.character).Where(x => x != null).ToArray() };
    }
    else
    {
      // The value is shifted down by one to skip "Custom". For example, value 3 picks the third
      // battle, at index 2. This depends on GetAllBattles listing battles in the same order it did
      // in Setup.
      battle = DB.BattleDB.GetAllBattles().Values.ToList()[battleDropdown.value - 1];
      // Each value from GetBattleEnemies becomes its own Character array in the enemies list.
      BattleInitData.enemies = DB.BattleDB.GetBattleEnemies(battle.ID).Values.Select(x => x.ToArray()).ToList();
    }

    if (battle == null)
    {
      yield break;
    }

    BattleInitData.mapID = battle.mapID;
    BattleInitData.SetBattleID(battle.ID);

    BattleInitData.levelName = battle.name;
    BattleInitData.areaName = DB.BattleDB.s_BattleZones.ContainsKey(battle.zoneID)
        ? DB.BattleDB.s_BattleZones[battle.zoneID].name
        : null;
    BattleInitData.heroes = playerTeamSelect.Select(x => x.character).Where(x => x != null).ToArray();

    BattleInitData.isBattleTest = true;
    BattleInitData.fullAIOverride = fullAIToggle.isOn;

    SceneManager.LoadScene("Battle");
    // Waits until the scene is active and BattleManager exists, so the time-scale reset below
    // reaches the new battle.
    while (SceneManager.GetActiveScene().name != "Battle" || BattleManager.Instance() == null)
    {
      yield return null;
    }

    // make sure to reset time scale in case we left the battle 'paused'
    Core.TimeScaleManager.SetBaseTimeScale(1.0f);
  }

  public void DevStartButton()
  {
    UnityEngine.SceneManagement.SceneManager.LoadScene("real_start_scene");
  }

  /// <summary>
  /// Saves the choice so the next Setup restores this order.
  /// </summary>
  public void SortAlphabetically()
  {
    FillCharacterSelect(true);
    PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 1);
  }

  public void SortInDataOrder()
  {
    FillCharacterSelect(false);
    PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 0);
  }
}
