/*
 * Data record for an end-of-leaderboard row: a fixed 785.5 by 80 size and
 * listItem_PvpLeaderboardEnd as its item type.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

[System.Serializable]
public class LeaderboardUserDataEnd : ScrollBox2DataSource
{
    private static Vector2 size = new Vector2(785.5f, 80);
    public BrawlUser user;
    public int index;
    public int tier;
    public Vector2 Size() { return size; }
    public System.Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboardEnd);
    }
}
