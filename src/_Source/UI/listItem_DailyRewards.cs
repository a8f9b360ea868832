/*
 * Displays one day of a daily-reward calendar: item icon, quantity, day label, and whether that
 * day is today or already collected. Instantiate loads the prefab, fills the text and tooltip, and
 * applies the display state. DoAnim can then run as a coroutine to animate a day into the today
 * state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class listItem_DailyRewards : MonoBehaviour {
    public enum AnimType {none, doneIn, nextIn}

    [SerializeField] Color bannerColor_Normal = new Color(0.992f, 0.377f, 0.365f);
	[SerializeField] Color bannerColor_Today = new Color(0.992f, 0.377f, 0.365f);

	[SerializeField] CanvasGroup canvasGroup;
    [SerializeField] RectTransform done;
    [SerializeField] Image dayBanner;
    [SerializeField] Image todayBackground;
    [SerializeField] Image normalBackground;
    [SerializeField] Text txtQ;
    [SerializeField] Text txtDay;
    [SerializeField] SpriteSwapper itemAvatar;
    [SerializeField] TooltipButton tooltip;

    public static listItem_DailyRewards Instantiate(Item anItem, int q, int day, bool isToday, bool isCollected, bool isBonus) {
        listItem_DailyRewards ms = Instantiate(Resources.Load<listItem_DailyRewards>(ResourcePaths.LISTITEM_DAILYREWARDS_RESOURCES_PATH)) as listItem_DailyRewards;
        ms.txtQ.text = "x" + q;
        ms.txtDay.text = "DAY " + day;
        ms.itemAvatar.SetSprite(DB.ItemDB.LoadSpriteImageName(anItem.ID, true));
        ms.tooltip.SetCustomTooltip(anItem.name, anItem.description, anItem.img);
        ms.SetDisplayValues(isToday, isCollected);
        return ms;
    }

	/// <summary>
	/// A collected day other than today is dimmed, with group alpha 0.7 and icon alpha 0.55; today
	/// is never dimmed. The banner is hidden only for a collected day other than today. txtDay is
	/// overwritten with TODAY only when isToday is true.
	/// </summary>
	public void SetDisplayValues(bool isToday, bool isCollected) {
		done.gameObject.SetActive(isCollected);
        dayBanner.gameObject.SetActive(!isCollected || isToday );
        todayBackground.gameObject.SetActive(isToday);
        normalBackground.gameObject.SetActive(!isToday);
		dayBanner.color = isToday ? bannerColor_Today : bannerColor_Normal;
        canvasGroup.alpha = isCollected && !isToday ? 0.7f : 1f;
        itemAvatar.myImg.color = isCollected && !isToday ? new Color(1f, 1f, 1f, 0.55f) : Color.white;
        if (isToday) {
            txtDay.text = "TODAY";
        }
    }

    /// <summary>
    /// For doneIn, the cell takes the today, uncollected look and the day text pops from 0.1 to 1.7
    /// scale over 0.2s, then settles back to 1 over 0.08s. For every AnimType, the coroutine then
    /// waits 0.5s and one more frame, so a caller yielding on it pauses that long.
    /// </summary>
    public System.Collections.IEnumerator DoAnim(AnimType anim) {
        if (anim == AnimType.doneIn) {
            SetDisplayValues(true, false );
            txtDay.rectTransform.localScale = new Vector3(0.1f, 0.1f, 1f);
            txtDay.rectTransform.DOScale(1.7f, 0.2f).OnComplete(() => { txtDay.rectTransform.DOScale(1f, 0.08f); });
        }

        yield return new WaitForSeconds(0.5f);
        yield return null;
    }
}
