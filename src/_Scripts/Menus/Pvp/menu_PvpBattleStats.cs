using UnityEngine;
using UnityEngine.UI;

public class menu_PvpBattleStats : GameMenu
{
    [SerializeField] private listItem_PvpBattleStatPlayer player;
    [SerializeField] private listItem_PvpBattleStatPlayer opponent;

    /// <summary>
    /// Fills all the stats screen with the battle log
    /// </summary>
    public void Setup(DB.PvpDB.BattleLog log)
    {
        // The same log fills both panels. The flag is true for the player panel and false for the
        // opponent.
        player.Setup(log, true);
        opponent.Setup(log, false);
    }
}
