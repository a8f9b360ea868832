/*
 * Draws one pet stat as a labelled bar: the bar's width reflects how high the stat's maximum is,
 * and its fill reflects the current amount. When the same pet's stat rises between Setup calls, it
 * plays a three-part flash. lastAmount carries over between calls so that a rise can be detected,
 * and the pet field tells a redraw of the same pet from a switch to another.
 */
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class submenu_PetInfoStatBar : MonoBehaviour
{
    public Text text;
    public RectTransform bar;
    public SpriteSwapper icon;
    public RectTransform fill;
    public SkeletonGraphic flashLeft;
    public SkeletonGraphic flashMid;
    public SkeletonGraphic flashRight;
    public TooltipButton tooltipButton;
    public Pet pet;
    /// <summary>
    /// Starts at -1 so the first real amount counts as a rise. A flash still needs the same pet to
    /// have been shown before.
    /// </summary>
    private float lastAmount = -1f;
    public static float barMaxWidth = 240f;
    public static float barMinWidth = 120f;

    public void Setup(Pet pet, Pet.Stat stat)
    {
        // Compares Pet object references, not IDs.
        bool flag = (this.pet == pet);
        this.pet = pet;
        base.gameObject.SetActive(true);
        this.icon.SetSprite(stat.icon, false);
        float amount = stat.amount;
        bool flag2 = amount > this.lastAmount;
        this.lastAmount = amount;
        // Percent stats are scaled by 100 and rounded, so 0.12 gives "+12%" followed by a space
        // and the bar name. Plain stats are only rounded, so 7.6 gives "+8" followed by a space
        // and the bar name.
        this.text.text = "+" + Mathf.RoundToInt((!stat.isPercent) ? amount : (amount * 100f)).ToString() + (stat.isPercent ? "%" : null) + " " + stat.statBarName;
        Vector2 sizeDelta = this.bar.sizeDelta;
        float num = submenu_PetInfoStatBar.barMaxWidth - submenu_PetInfoStatBar.barMinWidth;
        // Width runs from 120 to 240 in proportion to maxAmount / maxAmountForLegendaryPrimary.
        // For example, a ratio of 0.5 gives 120 + 0.5 × 120 = 180.
        sizeDelta.x = submenu_PetInfoStatBar.barMinWidth + (stat.maxAmount / stat.maxAmountForLegendaryPrimary) * num;
        this.bar.sizeDelta = sizeDelta;
        Vector3 localScale = this.fill.localScale;
        // The fill scales horizontally by amount / maxAmount, so 3 of 6 fills half the bar.
        localScale.x = stat.amount / stat.maxAmount;
        bool full = stat.amount == stat.maxAmount;
        this.fill.localScale = localScale;
        // Stretches the middle flash piece to span the bar. At width 180 the scale is (180 − 26) /
        // 41.5 ≈ 3.71.
        this.flashMid.transform.localScale = new Vector3((sizeDelta.x - 26f) / 41.5f, 1f, 1f);
        // Hides any flash that is still running before a new one may start.
        this.HideFX();
        if (flag && flag2) {
            this.Flash(full);
        }
        this.tooltipButton.m_TooltipID = stat.tooltipIDForPetStatType;
    }

    private void Flash(bool full)
    {
        List<SkeletonGraphic> list = new List<SkeletonGraphic>(3);
        list.Add(this.flashLeft);
        list.Add(this.flashMid);
        list.Add(this.flashRight);
        using (List<SkeletonGraphic>.Enumerator enumerator = list.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                enumerator.Current.gameObject.SetActive(true);
            }
        }
        this.flashLeft.AnimationState.SetAnimation(0, "Bar", false);
        this.flashLeft.AnimationState.Update(0f);
        this.flashMid.AnimationState.SetAnimation(0, "Bar", false);
        this.flashMid.AnimationState.Update(0f);
        // The right end plays "Bar_Full" only when the amount equals the maximum exactly.
        this.flashRight.AnimationState.SetAnimation(0, (!full) ? "Bar" : "Bar_Full", false);
        this.flashRight.AnimationState.Update(0f);
        TrackEntry current = this.flashRight.AnimationState.GetCurrent(0);
        // All three pieces are hidden after the right piece's clip duration divided by its
        // timeScale.
        base.Invoke("HideFX", current.animation.duration / current.timeScale);
    }

    private void HideFX()
    {
        List<SkeletonGraphic> list = new List<SkeletonGraphic>(3);
        list.Add(this.flashLeft);
        list.Add(this.flashMid);
        list.Add(this.flashRight);
        using (List<SkeletonGraphic>.Enumerator enumerator = list.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                enumerator.Current.gameObject.SetActive(false);
            }
        }
    }

    private void OnDisable()
    {
        base.CancelInvoke();
    }
}
