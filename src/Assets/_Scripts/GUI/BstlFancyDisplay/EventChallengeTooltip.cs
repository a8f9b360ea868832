/*
 * Reward tooltip for a challenge event checkpoint. Setup reparents it under the checkpoint's
 * tooltip anchor, shifts it to stay on screen, fills in hero or token details from the
 * checkpoint's reward and plays its open animation. Tapping forwards the stored checkpoint to the
 * callback, and Close plays the closing animation.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;
using System;
using Core;
using Core.Extensions;
using System.Linq;

public class EventChallengeTooltip : MonoBehaviour
{
    public GameObject heroPieceBG;
    public SpriteSwapper heroImage;
    public SpriteSwapper heroTokenImage;
    public SpriteSwapper heroRarity;

    public Text title;
    public Text collectTitle;
    public Text hero;
    public Text rarity;
    public Text quantity;

    public ZoopAnimation zoop;

    public GameObject behindCollectDark;

    private Action<listItem_EventChallengeCheckpoint> onTap;
    private listItem_EventChallengeCheckpoint checkpoint;

    public void Setup(listItem_EventChallengeCheckpoint checkpoint, Action<listItem_EventChallengeCheckpoint> onTap)
    {
        this.onTap = onTap;
        this.checkpoint = checkpoint;

        transform.SetParent(checkpoint.tooltipPosition);

        RectTransform rt = transform as RectTransform;
        rt.anchoredPosition = Vector2.zero;
        // Prevent the tooltip from going off-screen horizontally and vertically
        Rect tooltipPos = Util.ScreenRectForRectTransform(rt);
        // The offset needed to pull the screen rect inside the screen is added to
        // anchoredPosition. For example, on a 1080-wide screen a 300-wide tooltip at x 900 clamps
        // to 780, a shift of 120 to the left.
        Rect testTP = new Rect(new Vector2(Mathf.Clamp(tooltipPos.x, 0, Screen.width - tooltipPos.width), Mathf.Clamp(tooltipPos.y, 0, Screen.height - tooltipPos.height)), tooltipPos.size);
        rt.anchoredPosition += (testTP.position - tooltipPos.position);

        // SetParent keeps the world transform by default, which can leave a depth offset and a
        // scale from the new parent, so z and scale are reset here.
        Vector3 pos = transform.localPosition;
        pos.z = 0;
        transform.localPosition = pos;
        transform.localScale = Vector3.one;

        // Only unit and unit piece rewards are handled, the same two categories
        // listItem_EventChallengeCheckpoint uses to pick its reward item.
        switch ((ItemCategory)checkpoint.rewardItem.category)
        {
            case ItemCategory.Unit:
                heroImage.SetSprite(checkpoint.staticCharacter.image);
                heroRarity.SetSprite(checkpoint.staticCharacter.rarityIcon);
                heroImage.gameObject.SetActive(true);
                heroPieceBG.gameObject.SetActive(false);
                quantity.gameObject.SetActive(false);
                rarity.text = checkpoint.staticCharacter.rarityName.ToUpper() + " HERO";
                break;
            case ItemCategory.UnitPiece:
                heroTokenImage.SetSprite(checkpoint.staticCharacter.image);
                heroPieceBG.SetActive(true);
                heroImage.gameObject.SetActive(false);
                var itemQC = DB.CraftingDB.FlattenItemQC(checkpoint.challengeBattle.rewardItemID).FirstOrDefault(x => x.item.ID == checkpoint.rewardItem.ID);
                // Shows the midpoint of the quantity range using integer division; for example, a
                // range of 2 to 5 shows x3.
                quantity.text = "x" + (itemQC.minQuantity + itemQC.maxQuantity) / 2;
                quantity.gameObject.SetActive(true);
                rarity.text = checkpoint.staticCharacter.rarityName.ToUpper() + " TOKEN";
                break;
            default:
                Debug.LogError("Unhandled challenge event tooltip item category: " + (ItemCategory)checkpoint.rewardItem.category);
                break;
        }

        // While a beaten battle's reward is uncollected, the collect title replaces the battle
        // title. The dark backing is turned off here but never turned on by this method.
        var showCollect = checkpoint.beaten && !checkpoint.collected;
        if(!showCollect)
        {
            title.text = "BATTLE " + checkpoint.challengeBattle.battleIndex + " REWARD";

            behindCollectDark.SetActive(false);
        }

        title.gameObject.SetActive(!showCollect);
        collectTitle.gameObject.SetActive(showCollect);

        hero.text = checkpoint.staticCharacter.displayName + " " + checkpoint.staticCharacter.name;
        rarity.color = checkpoint.staticCharacter.rarityColor;

        zoop.ZoopEvent(true);
    }

    public void Tapped()
    {
        if(onTap != null)
        {
            onTap(checkpoint);
        }
    }

    public void Close()
    {
        ZoopAnimation.StartZoop(gameObject, false);
    }
}
