/*
 * Shows one PvP opponent card with a fight button. Instantiate stores the opponent and the
 * match-found menu before calling Setup, because Setup reads the opponent and wires the button to
 * Fight. Fight in turn calls back into that menu to open hero selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class listItem_PvpOpponent : MonoBehaviour
{

    [SerializeField]
    private Text playerNameText;
    [SerializeField]
    private Text guildNameText;
    [SerializeField]
    private Image guildImage;
    [SerializeField]
    private Text trophiesText;
    [SerializeField]
    private Text powerText;
    [SerializeField]
    private HorizontalLayoutGroup unitsParent;
    [SerializeField]
    private Button fightButton;
    [SerializeField]
    private SpriteSwapper imgAccountLevel; 
    [SerializeField]
    private Text accountLevel;

    private menu_PvpMatchFound matchFoundMenu;
    private List<Character> units;
    private ServerObjects.pvpOppData opponent;

    private int maxUnits = 4;

    public static listItem_PvpOpponent Instantiate(ServerObjects.pvpOppData opponent, menu_PvpMatchFound matchFoundMenu, int index = 0)
    {
        listItem_PvpOpponent newObj = Instantiate(Resources.Load<listItem_PvpOpponent>( ResourcePaths.LISTITEM_PVPOPPONENT_RESOURCES_PATH ));
        newObj.matchFoundMenu = matchFoundMenu;
        newObj.opponent = opponent;
        newObj.Setup();
        return newObj;
    }

    private void Setup()
    {
        fightButton.onClick.AddListener(Fight);
        // The league icon comes from the tier that matches the opponent's trophy count, not from a
        // stored tier.
        imgAccountLevel.SetSprite(ResourcePaths.PATH_LEAGUE_ACCOUNT_ICON + DB.PvpDB.GetLeagueAccountIcon(DB.PvpDB.GetPVPTierByTrophyCount(opponent.numTrophies).ID), true);
        accountLevel.text = opponent.level.ToString();

        // Clears any units already placed in the prefab. Destroy is deferred, so the index loop
        // sees a fixed child count.
        for(int i = 0; i < unitsParent.transform.childCount; i++)
        {
            Destroy(unitsParent.transform.GetChild(i).gameObject);
        }

        units = menu_PvpMatchFound.GetOpponentTeam(opponent);

        foreach(Character u in units)
        {
            listItem_UnitPvp listItemUnit = listItem_UnitPvp.Instantiate(u);
            listItemUnit.GetComponent<RectTransform>().SetParent(unitsParent.transform, false);
        }

        playerNameText.text = opponent.username;
       
        // The guild label is always set to the same text, and the guild image is not touched.
        guildNameText.text = "No Guild";

        trophiesText.text = string.Format("{0}", opponent.numTrophies);
        // Team power is the sum of each unit's displayPower, rounded once at the end. For example,
        // units of 120.4 and 99.7 give 220.
        powerText.text = string.Format("{0}", Mathf.RoundToInt(units.Sum(u => u.displayPower)));


    }

    public Button GetFightButton()
    {
        return fightButton;
    }

    /// <summary>
    /// Plays the button sound, then asks the stored menu to open hero selection against this
    /// opponent.
    /// </summary>
    public void Fight()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        matchFoundMenu.ShowHeroSelect(opponent);
    }
}
