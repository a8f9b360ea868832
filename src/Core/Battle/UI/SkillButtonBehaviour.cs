/*
 * A selectable skill button that scales while pressed and tells a tap from a long press.
 * OnPointerDown records the unscaled press time and starts the press tween. OnPointerUp then fires
 * onClick, unless Update has already fired onLongPress after 0.5 s or the pointer has left; both
 * of those cancel the press.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using DG.Tweening;

public class SkillButtonBehaviour : Selectable
{
    public Transform mIconMask;
    public RectTransform mRectTransform;
    public UIDesaturater m_Desaturater;
    public Text mCoolDownText;
    public Image mCoolDownImage;
    public Button.ButtonClickedEvent onClick;
    public Button.ButtonClickedEvent onLongPress;
    public SpriteSwapper mSprite;

    private Tweener mCurrentTween;

    private float mPressDuration;
    private Vector3 mPressedScale;

    private bool mPressed = false;

    private float mLongPressDuration = 0.5f;
    /// <summary>
    /// Infinity means no press is being timed: the difference in Update is then negative infinity
    /// and never exceeds the long-press duration.
    /// </summary>
    private float mTimeOfPress = Mathf.Infinity;

    public void AddListener_onClick(UnityAction call)
    {
        onClick.AddListener(call);
    }
    public void AddListener_onLongPress(UnityAction call)
    {
        onLongPress.AddListener(call);
    }

    public void SetPressDuration(float duration)
    {
        mPressDuration = duration;
    }
    public void SetPressedScale(Vector3 scale)
    {
        mPressedScale = scale;
    }

    public void Update()
    {
        // Unscaled time keeps long presses working while the game's time scale is changed or zero.
        float currentTime = Time.unscaledTime;
        if (currentTime - mTimeOfPress > mLongPressDuration)
        {
            // Time press initiates long click. Don't send any other kind of up click
            mTimeOfPress = Mathf.Infinity;
            if (mPressed)
            {
                // Clearing mPressed here is what keeps the later pointer-up from also firing
                // onClick.
                UnPress();
            }
            onLongPress.Invoke();
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // Non-left buttons, or a non-interactable button, cancel any press and skip the base
        // handling.
        if (!interactable || eventData.button != PointerEventData.InputButton.Left)
        {
            if (mPressed)
            {
                UnPress();
            }
            return;
        }

        mTimeOfPress = Time.unscaledTime;
        Press();
        base.OnPointerDown(eventData);
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        mTimeOfPress = Mathf.Infinity;
        if (mPressed)
        {
            UnPress();
        }
        base.OnPointerExit(eventData);
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        mTimeOfPress = Mathf.Infinity;
        // Ignore events that happen when we didn't register a press
        if (!mPressed)
        {
            base.OnPointerUp(eventData);
            return;
        }
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_SKILL);
        onClick.Invoke();
        UnPress();
        base.OnPointerUp(eventData);
    }

    private void Press()
    {
        mPressed = true;
        this.mCurrentTween = mRectTransform.DOScale(mPressedScale, mPressDuration).OnComplete(() => { this.mCurrentTween = null; });
    }

    private void UnPress()
    {
        mPressed = false;
        if (this.mCurrentTween == null)
        {
            this.mCurrentTween = mRectTransform.DOScale(Vector3.one, mPressDuration).OnComplete(() => { this.mCurrentTween = null; });
        }
        else
        {
            // If the press tween is still running, its completion callback is replaced, so the
            // return to scale 1 starts only after that tween finishes.
            this.mCurrentTween.OnComplete(() => { this.mCurrentTween = mRectTransform.DOScale(Vector3.one, mPressDuration).OnComplete(() => { this.mCurrentTween = null; }); });
        }
    }
}
