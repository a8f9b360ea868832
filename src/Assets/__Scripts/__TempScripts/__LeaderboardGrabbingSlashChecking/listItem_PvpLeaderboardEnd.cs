/*
 * Builds one row of the end-of-tournament PvP leaderboard. Both the static Instantiate and the
 * scroll-box Setup(data) lead into the private Setup, which fills the name, trophies, rank, level
 * and medal icons, then calls FillRewardList to rebuild the reward strip for that rank and tier.
 * The index field must be set before the private Setup runs, because it decides the alternating
 * row tint. LeaderboardUserData, declared alongside, is the scroll-box data source for the compact
 * leaderboard row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class listItem_PvpLeaderboardEnd : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataEnd>
{

    [SerializeField]
    private Text rankingText;
    [SerializeField]
    private Text username;
    [SerializeField]
    private Text trophyCount;
    [SerializeField]
    private Text playerLevel;
    [SerializeField]
    private Image rowBackground;
    [SerializeField]
    private Image rankIconGold;
    [SerializeField]
    private Image rankIconSilver;
    [SerializeField]
    private Image rankIconBronze;
    [SerializeField]
    private Image playerBackground;
    [SerializeField]
    private SpriteSwapper userPvpTierIcon;
    [SerializeField]
    private Transform rewardList;


    /// <summary>
    /// Position of the row in its list. Only its parity is read, to alternate the background tint
    /// of rows that are not the local player's.
    /// </summary>
    private int index;

    /// <summary>
    /// Loads the prefab from Resources and clones it, then sets index before Setup so the tint can
    /// use it. The default of 0 counts as an even row.
    /// </summary>
    public static listItem_PvpLeaderboardEnd Instantiate(BrawlUser user, int tier, int index = 0)
    {
        listItem_PvpLeaderboardEnd newObj = Instantiate(Resources.Load<listItem_PvpLeaderboardEnd>( ResourcePaths.LISTITEM_PVPLEADERBOARDEND_RESOURCES_PATH ));
        newObj.index = index;
        newObj.Setup(user, tier);
        return newObj;
    }

    private void Setup(BrawlUser user, int tier)
    {
        username.text = string.IsNullOrEmpty(user.username) ? "Unknown User" : user.username;
        // The local player's row takes its name from currentUser rather than from the leaderboard
        // entry, which also overrides the "Unknown User" fallback.
        if(BlitzHelper.currentUser.ID == user.userID)
        { username.text = BlitzHelper.currentUser.GetUsername(); }
        trophyCount.text = GameUtil.FormatNumber(user.trophies);
        rankingText.text = user.rank.ToString() + ".";
        playerLevel.text = user.level.ToString();
        DB.PvpDB.pvpTier currTier = DB.PvpDB.GetPVPTier(tier);
        // At most one medal shows: rank 1, 2 or 3 picks gold, silver or bronze, and any other
        // rank, including 0 or a negative one, hides all three.
        rankIconGold.gameObject.SetActive(user.rank == 1);
        rankIconSilver.gameObject.SetActive(user.rank == 2);
        rankIconBronze.gameObject.SetActive(user.rank == 3);
        playerBackground.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);
        // Even-indexed rows of other players get a partly transparent tint. Odd rows and the local
        // player's row, which has its own highlight background, stay plain white. For example,
        // index 4 of another user is tinted and index 5 is not.
        if(index % 2 == 0 && user.userID != BlitzHelper.currentUser.ID)
            rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        else
            rowBackground.color = Color.white;
        FillRewardList(user.rank, tier);
    }

    /// <summary>
    /// Entry point used by the scroll box. It copies the row index from the data first, because the
    /// private Setup reads it.
    /// </summary>
    public void Setup(LeaderboardUserDataEnd data)
    {
        index = data.index;
        Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {

        // Destroy is deferred to the end of the frame, so childCount stays fixed during this loop
        // and indexing by i reaches every old child.
        for(int i = 0; i < rewardList.childCount; i++)
        {
            Destroy(rewardList.GetChild(i).gameObject);
        }


        List<DB.PvpDB.pvpTournyReward> tRewards = DB.PvpDB.GetTournamentRewards(tier);
        if(tRewards != null)
        {
            foreach(DB.PvpDB.pvpTournyReward reward in tRewards)
            {
                // Every reward band whose inclusive range holds the rank contributes, so
                // overlapping bands add their items together. Rank 5 matches both a 4–10 band and
                // a 5–5 band.
                if(rank >= reward.rankMin && rank <= reward.rankMax)
                {
                    foreach(DB.PvpDB.pvpTournyRewardItem rewItem in reward.rewards)
                    {
                        Item item = DB.ItemDB.GetItem(rewItem.itemID);
                        // A pack is shown as its flattened contents, each item with quantity 1,
                        // rather than as the pack itself. Other items keep the configured
                        // quantity.
                        if(item.category == (int)ItemCategory.Pack)
                        {
                            List<Item> replacementItems = DB.CraftingDB.FlattenPack(item.ID);
                            foreach(Item subitem in replacementItems)
                            {
                                listItem_HorizontalReward horizontalReward = listItem_HorizontalReward.InstantiateAsItem(subitem, 1);
                                // SetParent with worldPositionStays false keeps the prefab's local
                                // layout. Scale and rotation are then reset so the parent's
                                // transform does not distort the icon.
                                horizontalReward.transform.SetParent(rewardList, false);
                                horizontalReward.transform.localScale = Vector3.one;
                                horizontalReward.transform.rotation = Quaternion.identity;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("rank: " + rank + " rewItem: " + item.ID + " cat: " + item.category + " name: " + item.name);
                            listItem_HorizontalReward horizontalReward = listItem_HorizontalReward.InstantiateAsItem(item, rewItem.quantity);
                            horizontalReward.transform.SetParent(rewardList, false);
                            horizontalReward.transform.localScale = Vector3.one;
                            horizontalReward.transform.rotation = Quaternion.identity;
                        }
                    }
                }
            }
        }
    }
    
}

/// <summary>
/// Scroll-box data for one compact leaderboard row. The size it reports is fixed at 647 by 77 for
/// every entry, and ListItemType names listItem_PvpLeaderboardMini as the row class to create.
/// </summary>
public class LeaderboardUserData : ScrollBox2DataSource
{
    public BrawlUser user;
    public int tier;

    static Vector2 size = new Vector2(647f, 77f);

    public Vector2 Size()
    {return size;}

    public Type ListItemType()
    {return typeof(listItem_PvpLeaderboardMini);}
}
