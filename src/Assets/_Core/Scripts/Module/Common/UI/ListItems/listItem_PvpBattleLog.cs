using DB;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;

//This class is part of the listItem_PvpBattleLog prefab, it is used to display the Pvp battle log shown in the battle log menu.
public class listItem_PvpBattleLog : MonoBehaviour
{
    [SerializeField]
    private Text opponentLevel;

    [SerializeField]
    private Text opponentUsername;

    [SerializeField]
    private Text opponentGuildName;

    [SerializeField]
    private Text trophyChange;

    [SerializeField]
    private Text timeSinceText;

    [SerializeField]
    private Button statsButton;

    [SerializeField]
    private Image rowBackground;

    [SerializeField]
    private TooltipButton attackWinIcon;

    [SerializeField]
    private TooltipButton attackLossIcon;

    [SerializeField]
    private TooltipButton defenceWinIcon;

    [SerializeField]
    private TooltipButton defenceLoseIcon;

    [SerializeField]
    private GameObject unitsParent;

    [SerializeField]
    private Color positiveTrophyColor;

    [SerializeField]
    private Color negativeTrophyColor;

    [SerializeField]
    private SpriteSwapper userPvpTierIcon;

    private menu_PvpBattleLogs battleLogsMenu;

    //We want to color the odd and even rows and also have a slight shadow effect on every even row.
    private int index;

    //The log that contains all the battle data.
    private PvpDB.BattleLog log;

    /// <summary>
    /// This method instantiates the PvpBattleLog Prefab.
    /// </summary>
    /// <param name="log"> The battlelog from which to extract the battle information. </param>
    /// <param name="battleLogsMenu"> The parent menu calling this method. </param>
    /// <param name="index"> The index of the prefab. </param>
    /// <returns> The instantiated list item. </returns>
    public static listItem_PvpBattleLog Instantiate(PvpDB.BattleLog log, menu_PvpBattleLogs battleLogsMenu, int index = 0)
    {
        listItem_PvpBattleLog preFab = Instantiate(Resources.Load<listItem_PvpBattleLog>(ResourcePaths.LISTITEM_PVPBATTLELOG_RESOURCES_PATH));
        preFab.battleLogsMenu = battleLogsMenu;
        // index and the menu are assigned before Setup because the row shading reads index.
        preFab.index = index;
        preFab.Setup(log);
        return preFab;
    }

    /// <summary>
    /// This method sets up all the UI elements in the prefab.
    /// </summary>
    /// <param name="log"> The battlelog from which to extract the battle information. </param>
    public void Setup(PvpDB.BattleLog log)
    {
        this.log = log;

        //Username
        opponentUsername.text = Core.Str.IsEmpty(log.username) ? "UnknowenUser" : log.username;

        //Level
        opponentLevel.text = log.userlevel.ToString();

        //Time of battle, piggyback on the TimeSince method.
        timeSinceText.text = TimeStringConverter.SecToString(((int)DBTimeHelper.GetCurrentDBTimestamp() - log.endTime) , TimeStringConverter.timeFormat.dayHourMinSec_Letters) + " ago";
        // The time text shares the trophy colour: a negative change uses negativeTrophyColor, and
        // zero or more uses the positive one.
        timeSinceText.color = log.player.trophyChange < 0 ? negativeTrophyColor : positiveTrophyColor;

        //Whether player won or lost and whether it was attacking or defending (No draw option in the game so no need to worry about that.)
        if (log.status == 1) //win
        {
            attackWinIcon.gameObject.SetActive(true);
            attackLossIcon.gameObject.SetActive(false);
            defenceWinIcon.gameObject.SetActive(false);
            defenceLoseIcon.gameObject.SetActive(false);
        }
        else if (log.status == 0) //Loss
        {
            attackWinIcon.gameObject.SetActive(false);
            attackLossIcon.gameObject.SetActive(true);
            defenceWinIcon.gameObject.SetActive(false);
            defenceLoseIcon.gameObject.SetActive(false);
        }

        string prefix = "";
        //We need to add the "+" sign to the trophyChange if it is positive
        if (log.player.trophyChange > 0)
        {
            prefix = "+";
        }
        
        trophyChange.text = $"{prefix}{log.player.trophyChange}";
        trophyChange.color = log.player.trophyChange < 0 ? negativeTrophyColor : positiveTrophyColor;

        //Height for the individual unit boxes so the values are inserted dynamically
        float prefabHeight = gameObject.GetComponent<RectTransform>().rect.height;

        //Fill all the unit boxes with the unit values, this works because heros that won't fit are removed from the unitsParent
        if (log.opponent.units != null) //Fail save inc ase the units list is empty
        {
            // Null units adds nothing and an empty list adds nothing. Each unit is rebuilt from
            // its class and level.
            foreach (PvpDB.BattleLogUnit unit in log.opponent.units)
            {
                GSCharacter unitClass = GSCharacter.ByClassID(unit.classID);
                Character unitCharacter = Character.FromCharacter(unitClass, GSLevelExperience.total(unit.lvl, unitClass.rarity));
                listItem_UnitPvp opponentUnitItem = listItem_UnitPvp.Instantiate(unitCharacter);
                opponentUnitItem.SetPreferredHeight(prefabHeight);
                opponentUnitItem.GetComponent<RectTransform>().SetParent(unitsParent.transform, false);
            }
        }
          
        //To make every other row a bit darker
        if (index % 2 == 0)
        {
            rowBackground.color = new Color(255, 255, 255, 0.65f);
        }
        else
        {
            rowBackground.color = Color.white;
        }

        statsButton.onClick.AddListener(OpenBattleStats);
    }

    public void OpenBattleStats()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The menu opens asynchronously, so the log is handed over in the callback once the menu
        // exists.
        VillageManager.Instance.OpenMenuAsync<menu_PvpBattleStats>(VillageManager.MenuType.Menu_PvpBattleStats, new System.Action<menu_PvpBattleStats>(
            delegate(menu_PvpBattleStats menu)
            {
                menu.Setup(this.log);
            }
        ));
    }
}
