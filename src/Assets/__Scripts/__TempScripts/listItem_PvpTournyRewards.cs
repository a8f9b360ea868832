/*
 * Builds one row of the PvP tournament weekly-reward table: a rank range label, a highlight when
 * the range holds the player's rank, and a strip of reward icons. Pack items are expanded into
 * their contents, and each one is shown with the pack's configured quantity.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class listItem_PvpTournyWeekReward : MonoBehaviour
{
    public Text txtRankRange;
    public Transform horizontalRewardsParent;
    public GameObject playerBG;
    public SpriteSwapper imgBG;

    public static listItem_PvpTournyWeekReward Instantiate(int minRank, int maxRank, DB.PvpDB.pvpTournyRewardItem[] rewardItems, bool isPlayersRank, bool lightenBG)
    {
        listItem_PvpTournyWeekReward newObj = Instantiate(Resources.Load<listItem_PvpTournyWeekReward>( ResourcePaths.LISTITEM_PVPTOURNYREWARD_RESOURCES_PATH ));
        newObj.Setup(minRank, maxRank, rewardItems, isPlayersRank, lightenBG);
        return newObj;
    }

    public void Setup(int minRank, int maxRank, DB.PvpDB.pvpTournyRewardItem[] rewardItems, bool isPlayersRank, bool lightenBG)
    {
        // A single-rank band shows just the number, such as 1. A wider band joins its ends with a
        // hyphen, such as 4-10.
        if(minRank == maxRank)
        { txtRankRange.text = minRank.ToString(); }
        else
        { txtRankRange.text = minRank + "-" + maxRank; }

        playerBG.SetActive(isPlayersRank);
        // A lightenBG of true picks the Dark panel sprite, and false picks Light.
        imgBG.SetSprite("Bg_RoundedPanel_" + ((lightenBG) ? "Dark" : "Light"), false);

        // A null reward array leaves the strip empty. Children already under the parent are not
        // cleared here.
        if(rewardItems != null)
        {
            List<Item> itemsToCreate = new List<Item>();
            for(int i = 0; i < rewardItems.Length; i++)
            {
                Item item = DB.ItemDB.GetItem(rewardItems[i].itemID);
                if(item.category == (int)ItemCategory.Pack)
                {
                    List<Item> replacementItems;
                    // A null flattening result skips the pack and shows no icon for it. Otherwise
                    // every contained item takes the pack's quantity, so a pack of quantity 2
                    // holding three items creates three icons, each with quantity 2.
                    replacementItems = DB.CraftingDB.FlattenItem(item.ID);
                    if(replacementItems != null)
                    {
                        foreach(Item subItem in replacementItems)
                        {
                            listItem_HorizontalReward horizontalReward = listItem_HorizontalReward.InstantiateAsItem(subItem, rewardItems[i].quantity);
                            horizontalReward.transform.SetParent(horizontalRewardsParent, false);
                            horizontalReward.transform.localScale = Vector3.one;
                            horizontalReward.transform.rotation = Quaternion.identity;
                        }
                    }
                }
                else
                {
                    listItem_HorizontalReward horizontalReward = listItem_HorizontalReward.InstantiateAsItem(item, rewardItems[i].quantity);
                    horizontalReward.transform.SetParent(horizontalRewardsParent, false);
                    horizontalReward.transform.localScale = Vector3.one;
                    horizontalReward.transform.rotation = Quaternion.identity;
                }
            }
        }
    }
}
