using UnityEngine;
using DG.Tweening;

/// <summary>
/// The game's ready-made tween sequences. Each one starts playing at once and is returned so that
/// the caller can wait while it plays.
/// </summary>
public static class TweenSequenceDB
{
    static readonly float FADE_IN_TIME = 0.25f;
    static readonly float WAVE_SHOW_TIME = 1.5f;
    static readonly float FIGHT_SHOW_TIME = 0.75f;
    static readonly float FADE_OUT_TIME = 0.25f;

    /// <summary>
    /// Shows the wave panel with the area, level and "Wave n/max" texts: fades it in, holds it, fades it out and hides it.
    /// </summary>
    public static Sequence GetBattleWaveIndicatorShowSequence(CanvasGroup canvasGroup, int wave, int maxWaves, string areaName, string levelName)
    {
        WaveIndicatorPanelBehaviour panel = canvasGroup.GetComponent<WaveIndicatorPanelBehaviour>();
        canvasGroup.gameObject.SetActive(true);
        if (panel != null)
        {
            panel.ShowWaveMessage(areaName, levelName, wave, maxWaves);
        }

        return GetPanelShowSequence(canvasGroup, WAVE_SHOW_TIME);
    }

    /// <summary>
    /// Shows the wave panel with its "FIGHT" text: fades it in, holds it, fades it out and hides it.
    /// </summary>
    public static Sequence GetFightPanelShowSequence(CanvasGroup canvasGroup)
    {
        WaveIndicatorPanelBehaviour panel = canvasGroup.GetComponent<WaveIndicatorPanelBehaviour>();
        canvasGroup.gameObject.SetActive(true);
        if (panel != null)
        {
            panel.ShowFightMessage();
        }

        return GetPanelShowSequence(canvasGroup, FIGHT_SHOW_TIME);
    }

    static Sequence GetPanelShowSequence(CanvasGroup canvasGroup, float showTime)
    {
        canvasGroup.alpha = 0f;

        Sequence sequence = DOTween.Sequence();
        sequence.Append(canvasGroup.DOFade(1f, FADE_IN_TIME));
        sequence.AppendInterval(showTime);
        sequence.Append(canvasGroup.DOFade(0f, FADE_OUT_TIME));
        sequence.OnComplete(() => {
            if (canvasGroup != null)
            {
                canvasGroup.gameObject.SetActive(false);
            }
        });
        return sequence;
    }
}
