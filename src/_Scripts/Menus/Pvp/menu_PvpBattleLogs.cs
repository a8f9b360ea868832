/*
 * Lists the player's arena battle logs. Setup clears the scroll box and requests the logs from the
 * server. The callback adds one row per log, stretched to the scroll box width, or shows the
 * empty-state object when there are none.
 */
using UnityEngine;
using UnityEngine.UI;

public class menu_PvpBattleLogs : GameMenu
{
    [SerializeField]
    ScrollBox scrollBox;

    [SerializeField]
    GameObject emptyListState;

    DB.PvpDB.BattleLog[] battleLogs;
   
    public void Setup()
    {
        scrollBox.Clear();
        emptyListState.SetActive(false);

        ServerManager.Instance.SendMSG_pvpGetLogs((ServerObjects.ServerObj_Response resp) =>
        {
			// A null response returns without showing the empty state.
			if (resp == null) {
				return;
			}
            battleLogs = resp.PVPLogs;

            if (battleLogs == null)
            {
                //start empty state
                emptyListState.SetActive(true);
                return;
            }

            for (int i = 0; i < battleLogs.Length; i++)
            {
                listItem_PvpBattleLog item = listItem_PvpBattleLog.Instantiate(battleLogs[i], this, i);
                RectTransform item_RT = item.GetComponent<RectTransform>();
                scrollBox.AddItem(item_RT);
                // Width is set after AddItem so each row matches the scroll box width.
                item_RT.sizeDelta = new Vector2(scrollBox.GetComponent<RectTransform>().rect.width, item_RT.sizeDelta.y);
            }

            emptyListState.SetActive(battleLogs.Length <= 0);

            DB.StoryDB.DoTutorialStoryIfNotDone("PvP Battle Logs");
        });

    }

    
}
