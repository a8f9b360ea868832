/*
 * Builds a character list cell from a prefab in Resources. The Character overload shows an owned
 * unit in colour, with its power and rank-up progress, and forwards taps to a callback. The
 * GSCharacter overload shows only the portrait, greyscaled, and sets no callback, so taps do
 * nothing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class listItem_Character : MonoBehaviour {
    public SimpleCharacterPortrait characterPortrait;
    public Text power;
    public GameObject bottomOverlayPanel;
    public GameObject powerIcon;
    public UIDesaturater desaturater;
    public ProgressBarBehaviour rankProgressBar;

    private Action<Character> onTap;
    private Character c;

    public static listItem_Character Instantiate(Character c, Action<Character> onTap = null) {
        listItem_Character ms = Instantiate(Resources.Load<listItem_Character>(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH)) as listItem_Character;
        ms.Setup(c, onTap);
        return ms;
    }

    public static listItem_Character Instantiate(GSCharacter c) {
        listItem_Character ms = Instantiate(Resources.Load<listItem_Character>(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH)) as listItem_Character;
        ms.Setup(c);
        return ms;
    }

    /// <summary>
    /// Runs the plain setup first, which hides the overlay and the progress bar; the lines after it
    /// turn them back on for an owned unit.
    /// </summary>
    void Setup(Character c, Action<Character> onTap) {
        NotificationHandler.SetAssociatedID(gameObject, c.unitID);
        this.onTap = onTap;
        this.c = c;
        Setup((GSCharacter)c, false);
        bottomOverlayPanel.SetActive(true);
        powerIcon.SetActive(true);
        power.gameObject.SetActive(true);
        power.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.displayPower));
        rankProgressBar.SetCurrentFill(0f);
        rankProgressBar.gameObject.SetActive(true);

        // The fill is the owned count of the rank-up item divided by the required amount, clamped
        // to 0..1. For example, owning 3 of 10 gives 0.3. With no rank-up item the bar is hidden,
        // and an item the user does not own leaves the bar at 0.
        var item = DB.ClassDB.GetRankupItem(c.classID, c.rank);
        if( item == null ) {
            rankProgressBar.gameObject.SetActive(false);
        } else if( BlitzHelper.currentUser.items.ContainsKey( item.reqKey) ) {
            float percent = Mathf.Clamp( (float)BlitzHelper.currentUser.items[item.reqKey] / (float)item.reqVal, 0f, 1f  );

            rankProgressBar.SetCurrentFill( percent );
        }
        power.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.displayPower));
    }

    void Setup(GSCharacter c, bool desaturated = true) {
        characterPortrait.Initialize(c);
        bottomOverlayPanel.SetActive(false );
        rankProgressBar.gameObject.SetActive(false);
        desaturater.SetGreyscaled(desaturated);
    }

    /// <summary>
    /// Only cells built from a Character can have a callback.
    /// </summary>
    public void Tapped() {
        if (onTap != null) {
            onTap(c);
        }
    }

}
