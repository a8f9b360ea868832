/*
 * Challenge menu panel holding world and personal progress bars and texts; Setup only hides the
 * small loading indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class menu_Challenge : GameMenu
{
    public RectTransform worldProgressBar;
    public Text worldProgress;
    public Text worldPercent;
    public RectTransform personalProgressBar;
    public Text personalProgress;
    public Text personalPercent;

    public void Setup()
    {
        Singleton<LoadingManager>.Instance.HideSmallLoad(null);
    }
}
