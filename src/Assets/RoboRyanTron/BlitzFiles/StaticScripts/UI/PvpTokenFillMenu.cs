/*
 * Runs a coroutine that shows daily PvP win progress toward the next reward tier. It looks up the
 * tier bounds and sets the label and bar to the state before the latest win. After a delay it
 * hides the scene's token mesh, flies a coin image onto the bar, and animates the fill up to the
 * new value while a loop sound plays. Progress, timers and coin positions live in fields, so each
 * run starts from whatever the timers hold at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PvpTokenFillMenu : MonoBehaviour {

    [SerializeField] private Text txtProgress;
    [SerializeField] private Image progressBar;
    [SerializeField] private Image flyingCoin;
    
    private Vector2 flyingCoinEndPos;
    private Vector2 flyingCoinStartPos;

    private float fillVal;
    private float targetFillVal;

    /// <summary>
    /// Only the loop counts this down, and the 0.6 second coin flight does not reduce it; DoFill
    /// resets neither timer.
    /// </summary>
    private float timeTillClose = 2.3f;
    private float timeWaitToFill = 0.78f;

    /// <summary>
    /// Used as a progress pair: Key over Value forms both the label and the fill ratio.
    /// </summary>
    private KeyValuePair<int, int> winTierValues;

    public IEnumerator DoFill(bool isRewardWin, int tier) {
        gameObject.SetActive(true);
        // On a reward win, the lookup is given one fewer daily win.
        winTierValues = DB.PvpDB.GetNextWinsRewardsValues(isRewardWin ? BlitzHelper.currentUser.pvpDailyWins -1 : BlitzHelper.currentUser.pvpDailyWins, tier);
        int totWins = winTierValues.Value - winTierValues.Key;
        
        // Example: with Key 2 and Value 5 the target is 0.4, while the bar starts at (2-1)/5 = 0.2
        // and shows 1/5.
        targetFillVal = (float) winTierValues.Key/ winTierValues.Value;
        // A reward win fills the bar fully, and raising Key shifts the label. For example, Key 4
        // of 5 becomes 5, so the bar starts at 4/5 = 0.8 showing 4/5 and ends showing 5/5.
        if (isRewardWin) {
            targetFillVal = 1;
            winTierValues = new KeyValuePair<int, int>(winTierValues.Key +1, winTierValues.Value);
        }

        txtProgress.text = string.Format("{0}/{1}", winTierValues.Key-1, winTierValues.Value);
        fillVal = (winTierValues.Key-1f)/winTierValues.Value;
        progressBar.fillAmount = fillVal;

        // When both bounds are zero, the bar is shown full with a message instead of a count.
        if (winTierValues.Value == 0 && winTierValues.Key == 0) {
            txtProgress.text = "All chests claimed today!";
            progressBar.fillAmount = 1;
        }

        flyingCoin.gameObject.SetActive(false);

        bool playingSound = false;
        PlaySoundResult sr = null;
        
        while (timeTillClose > 0) {
            timeTillClose -= Time.deltaTime;
            if (timeTillClose < 0) {
                yield return null;
            }
            else if (fillVal < targetFillVal) {
                timeWaitToFill -= Time.deltaTime;
                if (timeWaitToFill < 0) {
                    // The mesh hide, the sound and the coin flight run once, on the first frame
                    // after the fill delay has passed.
                    if (!playingSound) {
                        if (GameObject.Find("token_pvp_mainmesh") != null) {
                            GameObject.Find("token_pvp_mainmesh").SetActive(false);
                        }
                        else {
                            Debug.LogError("token_pvp_mainmesh not found to hide! has the pvp token object been renamed?");
                        }
                        AudioManager.Instance.PlaySoundAndForget("ui_shop_newitems_crowns");
                        
                        flyingCoinEndPos = flyingCoin.GetComponent<RectTransform>().anchoredPosition;
                        flyingCoin.gameObject.SetActive(true);
                        // The coin starts from a fixed anchored position and tweens back to the
                        // anchored position it held before this move.
                        flyingCoin.GetComponent<RectTransform>().anchoredPosition = new Vector2(548.5f, -62);
                        flyingCoin.GetComponent<RectTransform>().DOAnchorPos(flyingCoinEndPos, 0.6f);
                        yield return new WaitForSeconds(0.6f);

                        flyingCoin.gameObject.SetActive(false);
                        playingSound = true;
                        sr = AudioManager.Instance.PlaySound("ui_victorypanel_playerxp_count_loop", 0);
                    }
                    // The fill grows by one full bar per second. On reaching the target it stops
                    // there and the label switches to the new count.
                    fillVal += Time.deltaTime;
                    if (fillVal >= targetFillVal) {
                        fillVal = targetFillVal;
                        txtProgress.text = string.Format("{0}/{1}", winTierValues.Key, winTierValues.Value);
                    }
                    progressBar.fillAmount = Mathf.Clamp(fillVal, 0, 1);
                }
            }
            else {
                // Once the bar is filled, the loop sound fades out over 0.1 seconds; this call
                // repeats each frame until the timer ends.
                if (sr != null) {
                    AudioManager.Instance.StopSound(sr, 0.1f);
                }
            }
            yield return null;
        }
        yield return null;
    }

}
