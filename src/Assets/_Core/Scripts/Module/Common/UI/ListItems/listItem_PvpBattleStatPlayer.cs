using DB;
using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// Fills one side of the battle stats screen. It is set up once for the player and once for the
/// opponent from the same log.
/// </summary>
public class listItem_PvpBattleStatPlayer : MonoBehaviour
{
    [SerializeField]
    private Text playerName;

    [SerializeField]
    private Image playerIcon;

    [SerializeField]
    private Text playerLevel;

    [SerializeField]
    private Text playerGuildName;

    [SerializeField]
    private Image playerGuildIcon;

    [SerializeField]
    private Text playerTrophies;

    [SerializeField]
    private Text playerPower;

    [SerializeField]
    private Text playerHeader;

    [SerializeField]
    private Text playerTrophyChange;

    [SerializeField]
    private GameObject unitsParent;

    [SerializeField]
    private SpriteSwapper accountLvlImg;

    //Header and trophy change colors
    private Color winnerColor = new Color(0.15f, 0.87f, 0.70f, 1f);
    private Color loserColor = new Color(0.94f, 0.2f, 0.27f, 1f);

    public void Setup(PvpDB.BattleLog log, bool isPlayer)
    {
        //Set names
        if (isPlayer)
        {
            // The player's own name and level come from the current user, not from the log.
            playerName.text = BlitzHelper.currentUser.GetUsername();
            playerLevel.text = BlitzHelper.currentUser.GetLevel().ToString();
        }
        else
        {
            playerName.text = log.username;
            playerLevel.text = log.userlevel.ToString();
        }

        //Temporary variable to this battleStatsBox to set the users trophies and trophyChange, we have two of those boxes which get initialized through this code
        //so we need to use a variable for their trophyChanges because they're always opposing.
        PvpDB.BattleLogUser currPlayer = isPlayer ? log.player : log.opponent;

        accountLvlImg.SetSprite(ResourcePaths.PATH_LEAGUE_ACCOUNT_ICON + PvpDB.GetLeagueAccountIcon(PvpDB.GetPVPTierByTrophyCount(currPlayer.trophies).ID));

        //Guild Info, not implemented yet, just some placeholder code here so it's ready for when it's implemented.
        playerGuildName.text = "No Guild";

        //The top row that shows if you won or lost (This is relative to the player like if someone loses or wins in defence it will be the same color as the opponent.
        bool winner = (isPlayer && log.status == 1) || (!isPlayer && log.status == 0);

        //Just set the colors from the colors we defined above.
        playerHeader.color = winner ? winnerColor : loserColor;
        playerHeader.text = winner ? "WINNER!" : "DEFEATED";
        playerTrophyChange.color = playerHeader.color;
        playerTrophyChange.text = currPlayer.trophyChange.ToString();

        //Set trophy values
        if (isPlayer)
        {
            // Only the player's box shows the change next to the total, with "+" for zero or more.
            // For example, 1200 trophies and a change of 15 read "1200 +15".
            playerTrophies.text = $"{currPlayer.trophies} {(currPlayer.trophyChange >= 0 ? "+" : "")}{currPlayer.trophyChange}";
            playerTrophies.color = playerHeader.color;
        }
        else
        {
            playerTrophies.text = currPlayer.trophies.ToString();
        }

        //First we need to delete all previous instantiated objects of unit Prefabs.
        foreach (Transform child in unitsParent.transform)
        {
            Destroy(child.gameObject);
        }

        //Get units for display
        int powerSum = 0; //To get the overal power of the player for this battle.
        if (currPlayer.units != null) //Null-check
        {
            foreach (PvpDB.BattleLogUnit unit in currPlayer.units)
            {
                GSCharacter unitClass = GSCharacter.ByClassID(unit.classID);
                Character unitCharacter = Character.FromCharacter(unitClass, GSLevelExperience.total(unit.lvl, unitClass.rarity));
                listItem_UnitPvp unitItem = listItem_UnitPvp.Instantiate(unitCharacter);
                // A fixed height of 100, unlike the battle log row, which uses its own height.
                unitItem.SetPreferredHeight(100);
                unitItem.ShowHealthbar(true);
                unitItem.SetHealth(unit.hpPct);
                unitItem.GetComponent<RectTransform>().SetParent(unitsParent.transform, false);

                // Power is summed over the listed units only. With no units it stays 0.
                powerSum += unit.power;
            }
        }

        //Set overall power of player for this battle
        playerPower.text = powerSum.ToString();
    }
}
