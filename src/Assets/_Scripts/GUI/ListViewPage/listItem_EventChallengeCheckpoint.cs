/*
 * List entry for one battle of a challenge event. Setup resolves the battle, its hero or hero
 * token reward and the related character. It then shows a checkmark, a collect-ready background or
 * the reward icon based on the beaten and collected flags. EventChallengeTooltip reads the public
 * non-serialized fields when this entry is passed to it on tap.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DB;
using Core;
using Core.Extensions;
using System.Linq;

public class listItem_EventChallengeCheckpoint : MonoBehaviour
{
    public SpriteSwapper reward;
    public GameObject checkmark;
    public GameObject collectReadyBackground;
    public RectTransform tooltipPosition;
    public Transform box;

    [NonSerialized]
    public GSChallengeEventBattle challengeBattle;
    [NonSerialized]
    public Item rewardItem;
    [NonSerialized]
    public GSCharacter staticCharacter;
    [NonSerialized]
    public bool beaten;
    [NonSerialized]
    public bool collected;

    private Action<listItem_EventChallengeCheckpoint> onTapped;

    public void Setup(GSChallengeEventBattle challengeBattle, Action<listItem_EventChallengeCheckpoint> onTapped)
    {
        this.challengeBattle = challengeBattle;
        this.onTapped = onTapped;

        // Each lookup failure logs a warning and returns early, leaving the fields and display
        // objects below unset.
        if (!DB.BattleDB.GetAllBattles().ContainsKey(challengeBattle.battleID))
        {
            Debug.LogWarning("The challenge battle is trying to use battleID " + challengeBattle.battleID + ", but no battle with that id was found"); return;
        }

        var insertedBattle = DB.BattleDB.GetAllBattles()[challengeBattle.battleID];

        rewardItem = DB.CraftingDB.FlattenItem(challengeBattle.rewardItemID).FirstOrDefault(x => x.category == (int)ItemCategory.Unit || x.category == (int)ItemCategory.UnitPiece);

        if (rewardItem == null)
        {
            Debug.LogWarning("Couldn't find a hero (piece) reward for challenge event battle \"" + challengeBattle.id + "\", itemID " + challengeBattle.rewardItemID); return;
        }

        // For a unit reward, the class ID comes from val1 of the item's first attribute; for a
        // piece, the character is found by token ID.
        staticCharacter = rewardItem.category == (int)ItemCategory.Unit ? GSCharacter.ByClassID(ItemDB.GetItemAttributes(rewardItem.ID).FirstOrDefault().val1) : GSCharacter.ByTokenID(rewardItem.ID);
        if (staticCharacter == null)
        {
            Debug.LogWarning("Couldn't find the character information related to itemID " + rewardItem.ID); return;
        }

        beaten = DB.BattleDB.BattleIsBeaten(challengeBattle.battleID);
        collected = challengeBattle.collected;

        // Beaten and collected shows the checkmark, and beaten but uncollected shows the collect
        // background; an unbeaten battle shows neither. The reward icon, named Ico_Hero_ or
        // Ico_Token_ followed by the rarity, stays visible until the reward is collected.
        checkmark.SetActive(beaten && collected);
        collectReadyBackground.SetActive(beaten && !collected);

        if(!collected)
        {
            reward.SetSprite("Ico_" + (rewardItem.category == (int)ItemCategory.Unit ? "Hero" : "Token") + "_" + staticCharacter.rarity);
        }

        reward.gameObject.SetActive(!collected);
    }

    public void Tapped()
    {
        if(onTapped != null)
        {
            onTapped(this);
        }
    }
}
