using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

/// <summary>
/// Data for one full leaderboard row. Every entry reports the same 970 by 78 size and maps to
/// listItem_PvpLeaderboard.
/// </summary>
[System.Serializable]
public class LeaderboardUserDataFull : ScrollBox2DataSource
{
    private static Vector2 size = new Vector2(970, 78);
    public BrawlUser user;
    public int tier;
    public int index;
    public Vector2 Size() { return size; }
    public System.Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboard);
    }
}

//This class is part of the listItem_PvpLeaderboard prefab, it is used to display the Pvp leaderboard shown in the leaderboards menu.
public class listItem_PvpLeaderboard : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataFull>
{
    [SerializeField]
    private Text rankingText;

    [SerializeField]
    private Text txtRankingChange;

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
    private Image rankChangeArrowUp;

    [SerializeField]
    private Image rankChangeArrowDown;

    [SerializeField]
    private SpriteSwapper userPvpTierIcon;

    [SerializeField]
    private GameObject trophyDeltaImage; //Make enable to show the small image and remove text field.

    [SerializeField]
    private Transform rewardList;

    //We want to color the odd and even rows and also have a slight shadow effect on every even row.
    private int index;

    /// <summary>
    /// This method instantiates the PvpLeaderboard Prefab.
    /// </summary>
    /// <param name="user"> The user from which to extract the information for the display. /param>
    /// <param name="index"> The index of the prefab. </param>
    /// <returns> The instantiated list item.</returns>
    public static listItem_PvpLeaderboard Instantiate(BrawlUser user, int tier, int index = 0)
    {
		listItem_PvpLeaderboard preFab = Instantiate(Resources.Load<listItem_PvpLeaderboard>(ResourcePaths.LISTITEM_PVPLEADERBOARD_RESOURCES_PATH));
        // index is set before Setup because the row shading reads it.
        preFab.index = index;
        preFab.Setup(user, tier);
        return preFab;
    }

    /// <summary>
    /// This method sets up all the UI elements in the prefab.
    /// </summary>
    /// <param name="user"> The user from which to extract the information for the display. /param>
    private void Setup(BrawlUser user, int tier)
    {
        //Fall back to a placeholder name if the username is empty.
        username.text = string.IsNullOrEmpty(user.username) ? "Unknown User" : user.username;
        
        //Trophy Count (shown as text)
        trophyCount.text = GameUtil.FormatNumber(user.trophies);
        // The delta image is always hidden, so the trophy count appears only as text.
        trophyDeltaImage.SetActive(false);

        //Current ranking
        rankingText.text = string.Format("{0}.", user.rank);

        //Player level
        playerLevel.text = user.level.ToString();

        //Pvp tier for the user's trophy count.
        PvpDB.pvpTier rankTier = PvpDB.GetPVPTierByTrophyCount(user.trophies);

        //Hide the ranking change arrows and text
        rankChangeArrowDown.gameObject.SetActive(false);
        rankChangeArrowUp.gameObject.SetActive(false);
        txtRankingChange.text = string.Empty;

        //Enable/Disable icon whether the item is the gold reward holder.
        rankIconGold.gameObject.SetActive(user.rank==1);

        //Enable/Disable icon whether the item is the silver reward holder.
        rankIconSilver.gameObject.SetActive(user.rank==2);

        //Enable/Disable icon whether the item is the bronze reward holder.
        rankIconBronze.gameObject.SetActive(user.rank==3);

        //To show the current player mark this prefab.
        playerBackground.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);

        //To make every other row a bit darker
        if (index % 2 == 0 && user.userID != BlitzHelper.currentUser.ID)
        {
            rowBackground.color = new Color(255, 255, 255, 0.65f);
        }
        else
        {
            rowBackground.color = Color.white;
        }

        //For only the brawl section, fill the rewards of the prefabs.
        menu_PvpLeaderboard parentMenu = GetComponentInParent<menu_PvpLeaderboard>();
        if (parentMenu != null && parentMenu.State == "brawl")
            FillRewardList(user.rank, tier);
    }

    /// <summary>
    /// This method loads the leaderboard data for the inital pages of the scrollbox from another script.
    /// </summary>
    public void Setup(LeaderboardUserDataFull data)
    {
        // Set before Setup so that a reused row takes the shading of its new position.
        index = data.index;
        Setup(data.user, data.tier);
    }

    /// <summary>
    /// This method fills the Reward List with rewards for the ranking of the prefab.
    /// </summary>
    /// <param name="rank"> The ranking of this user/prefab. </param>
    /// <param name="tier"> The tier corresponding to the rank of this prefab. </param>
    private void FillRewardList(int rank, int tier)
    {
        // Delete previously instantiated hero items, since the list is likely recreated for every scrollbox.
        for (int i = 0; i < rewardList.childCount; i++)
        {
            Destroy(rewardList.GetChild(i).gameObject);
        }

        //Get rewards for this tier as a list
        List<PvpDB.pvpTournyReward> rewardPacksForTier = PvpDB.GetTournamentRewards(tier);

        // A tier with no reward list leaves the list empty.
        if (rewardPacksForTier != null)
        {
            foreach (PvpDB.pvpTournyReward pack in rewardPacksForTier)
            {
                //If the rewards is corresponding to the current user's rank
                if (rank >= pack.rankMin && rank <= pack.rankMax)
                {
                    foreach (PvpDB.pvpTournyRewardItem reward in pack.rewards)
                    {
                        Item item = ItemDB.GetItem(reward.itemID);
                        
                        
                        // Each item inside a pack is shown with quantity 1. reward.quantity is
                        // used only for items that are not packs.
                        if (item.category == 2) //Packs (category 2) are flattened into their items.
                        {
                            foreach (Item p in CraftingDB.FlattenPack(item.ID))
                            {
                                listItem_HorizontalReward rewardItem = listItem_HorizontalReward.InstantiateAsItem(p, 1);

                                rewardItem.transform.SetParent(rewardList, false);
                                // Scale and position are reset after reparenting so that each
                                // reward starts at unit scale at the anchor.
                                rewardItem.GetComponent<RectTransform>().localScale = Vector3.one;
                                rewardItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                            }
                        }
                        else
                        {
                            listItem_HorizontalReward rewardItem = listItem_HorizontalReward.InstantiateAsItem(item, reward.quantity);

                            rewardItem.transform.SetParent(rewardList, false);
                            rewardItem.GetComponent<RectTransform>().localScale = Vector3.one;
                            rewardItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                        }
                    }
                }
            }
        }
    }
}
