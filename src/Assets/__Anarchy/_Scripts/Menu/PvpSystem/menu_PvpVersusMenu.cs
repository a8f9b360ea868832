/// <summary>
/// Hands the server response to its team-select submenu; closing reopens the main PvP menu and sets
/// isClosing before the base close.
/// </summary>
public class menu_PvpVersusMenu : GameMenu
{
    public SubMenu_PvpTeamSelect m_TeamSelect;

    public bool isClosing;
    public void Setup(ServerObjects.ServerObj_Response opponentData)
    {
        m_TeamSelect.Initialize(opponentData);
    }

    public override void CloseMenu()
    {
        VillageManager.Instance.OpenMenuAsync(VillageManager.MenuType.Menu_Pvp);
        isClosing = true;
        base.CloseMenu();
    }
}
