/*
 * Pulses a selection outline, scaling it between 1 and 1 + mPulseAmount by starting a fresh tween
 * whenever the last one finishes.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class SelectedSkillBehaviour : MonoBehaviour
{
    public RectTransform mOutline = null;
    public RectTransform mRectTransform = null;

    public float mPulseInterval = 0.5f;
    public float mPulseAmount = 0.2f;

    private Tweener mTweener = null;

    void Start()
    {
    }

    void Update()
    {
        if (mTweener == null)
        {
            float endScale = 1.0f;
            Ease easeType = Ease.OutSine;
            // The direction comes from comparing the current scale with the midpoint: with 0.2 the
            // midpoint is 1.1, so 1.0 grows to 1.2 and 1.2 shrinks back to 1.0.
            if (mOutline.localScale.x < 1.0f + mPulseAmount / 2.0f)
            {
                easeType = Ease.InSine;
                endScale += mPulseAmount;
            }

            mTweener = mOutline.DOScale(new Vector3(endScale,endScale,1.0f), mPulseInterval).OnComplete(() => { mTweener = null; }).SetEase(easeType);
        }
    }
}
