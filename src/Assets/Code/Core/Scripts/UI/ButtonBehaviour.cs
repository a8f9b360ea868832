/*
 * Turns a Selectable into a button that tells taps, holds and selection apart and animates its
 * target's scale with DOTween. Pointer callbacks and FakePress drive the private ButtonDown,
 * ButtonClick and ButtonUp steps, while Update watches an open press and turns it into a hold once
 * MIN_HOLD_DURATION passes. A click may flip m_Selected, which raises onSelect or onDeSelect and
 * sets the resting scale. Scale changes go through m_CurrentTween, so ButtonUp and the selected
 * setter wait for a running tween. The clickable, holdable and selectable flags gate both the
 * events and the Selectable visual state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace Core.UI
{
    public class ButtonBehaviour : Selectable
    {
        /// <summary>
        /// Both limits are 0.25 s: a release up to 0.25 s after the press can click, while Update
        /// marks a hold once 0.25 s has passed, and a marked hold blocks the click.
        /// </summary>
        public static readonly float MIN_HOLD_DURATION = 0.25f;
        public static readonly float MAX_CLICK_DURATION = 0.25f;

        public RectTransform m_TargetTransform;

        public Image m_ButtonIcon;
        public Text m_ButtonText;

        /// <summary>
        /// Multipliers of Vector3.one; the selected button rests at m_SelectedScale, and the
        /// pressed size is derived from both values in ButtonDown.
        /// </summary>
        public float m_PressedScale = 1f;
        public float m_SelectedScale = 1f;
        public float m_PressDuration;

		/// <summary>
		/// When true a click flips the selected state; ButtonRadioBehaviour turns it off so that
		/// the group decides selection.
		/// </summary>
		public bool m_ToggleOnClick = true;

        public UnityEvent onClick = new UnityEvent();
        public UnityEvent onSelect = new UnityEvent();
        public UnityEvent onDeSelect = new UnityEvent();
        public UnityEvent onHold = new UnityEvent();
        public UnityEvent onRelease = new UnityEvent();

        /// <summary>
        /// Null when no scale tween is running; each tween's completion resets it, and QueScale
        /// uses it to choose between starting now and chaining.
        /// </summary>
        private Tweener m_CurrentTween = null;

        private float m_ButtonDownTime;

        private bool m_Clickable = true;
        private bool m_Holdable = true;
        private bool m_Selectable = true;

        private bool m_Down = false;
        private bool m_Held = false;
        private bool m_Selected = false;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // Any cleared flag blocks every visual transition except Disabled, so the button keeps
            // looking disabled until all three flags and interactable are true again.
            bool b = m_Clickable && m_Holdable && m_Selectable && interactable;
            if (!b && !(state == SelectionState.Disabled))
            {
                return;
            }
            base.DoStateTransition(state, instant);
        }

        public void AddListener_onClick(UnityAction call)
        {
            onClick.AddListener(call);
        }
        public void AddListener_onSelect(UnityAction call)
        {
            onSelect.AddListener(call);
        }
        public void AddListener_onDeSelect(UnityAction call)
        {
            onDeSelect.AddListener(call);
        }
        public void AddListener_onHold(UnityAction call)
        {
            onHold.AddListener(call);
        }
        public void AddListener_onRelease(UnityAction call)
        {
            onRelease.AddListener(call);
        }

        public bool clickable
        {
            get
            {
                return m_Clickable;
            }
            set
            {
                m_Clickable = value;
                SelectionStateChanged();
            }
        }
        public bool holdable
        {
            get
            {
                return m_Holdable;
            }
            set
            {
                m_Holdable = value;
                SelectionStateChanged();
            }
        }
        public bool selectable
        {
            get
            {
                return m_Selectable;
            }
            set
            {
                m_Selectable = value;
                SelectionStateChanged();
            }
        }
        public bool selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                // Ignored entirely while not selectable, so neither the scale nor the events
                // change.
                if (!m_Selectable)
                {
                    return;
                }
                if (m_Selected && !value)
                {
                    // A scale tween is queued only on a real change; setting the current value
                    // again leaves the scale alone, and ToggleSelected likewise raises no event.
                    QueScale(Vector3.one, m_PressDuration);
                }
                else if (!m_Selected && value)
                {
                    QueScale(Vector3.one * m_SelectedScale, m_PressDuration);
                }

                ToggleSelected(value);
            }
        }

        /// <summary>
        /// Runs a whole press in one call, ignoring interactable; onClick still depends on
        /// clickable and the object being active, and no hold can occur because m_Down is cleared
        /// before Update runs.
        /// </summary>
        public void FakePress()
        {
            ButtonDown();
            ButtonClick();
            ButtonUp();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // A non-left button or a non-interactable button ends any press still open instead of
            // starting one.
            if (!interactable || eventData.button != PointerEventData.InputButton.Left)
            {
                if (m_Down)
                {
                    ButtonUp();
                }
                return;
            }

            ButtonDown();

            base.OnPointerDown(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (m_Down)
            {
                ButtonUp();
            }
            base.OnPointerExit(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (!m_Down)
            {
                return;
            }

            // A click needs no hold, a press of at most 0.25 s and no drag; e.g. down at 10.00 and
            // up at 10.20 gives 0.20 and clicks, while up at 10.30 does not.
            if (!m_Held && (Time.realtimeSinceStartup - m_ButtonDownTime) <= MAX_CLICK_DURATION && !eventData.dragging)
            {
                ButtonClick();
            }

            ButtonUp();

            base.OnPointerUp(eventData);
        }

        private void SelectionStateChanged()
        {
            if (m_Clickable && m_Holdable && m_Selectable && interactable)
            {
                DoStateTransition(SelectionState.Normal, true);
            }
            else if (currentSelectionState != SelectionState.Disabled)
            {
                DoStateTransition(SelectionState.Disabled, true);
            }
        }

        protected override void OnDisable()
        {
            // Closes an open press so that onRelease fires for a hold and the scale goes back
            // before the object stops updating.
            if (m_Held || m_Down)
            {
                ButtonUp();
            }
            base.OnDisable();
        }

        void Update()
        {
            if (!m_Down)
            {
                return;
            }

            // If holdable is off or the object is inactive, ButtonHold leaves m_Held false and the
            // check is tried again every frame.
            if (!m_Held && (Time.realtimeSinceStartup - m_ButtonDownTime) >= MIN_HOLD_DURATION)
            {
                ButtonHold();
            }
        }

        private void ButtonDown()
        {
            m_ButtonDownTime = Time.realtimeSinceStartup;
            m_Down = true;

            // Example: selected 1.1 and pressed 0.9 give min(0.99, 0.9) = 0.9; selected 0.8 gives
            // min(0.72, 0.9) = 0.72, so a selected scale below 1 deepens the press.
            float press_depth = Mathf.Min(m_SelectedScale * m_PressedScale, m_PressedScale);

            m_CurrentTween = m_TargetTransform.DOScale(Vector3.one * press_depth, m_PressDuration).OnComplete(() =>
            {
                m_CurrentTween = null;
            });
        }

        private void ButtonUp()
        {
            if (m_Held)
            {
                ButtonRelease();
            }

            m_Down = false;

            // Returns to the selected size or to 1, waiting for the press tween if it is still
            // running.
            QueScale(m_Selected ? Vector3.one * m_SelectedScale : Vector3.one, m_PressDuration);
        }

        /// <summary>
        /// Raises onSelect or onDeSelect only on an actual change and then stores the value; the
        /// scale is left to the callers.
        /// </summary>
        private void ToggleSelected(bool value)
        {
            if (!m_Selectable)
            {
                return;
            }
            //toggle select down
            if (!m_Selected && value)
            {
                onSelect.Invoke();
            }
            //toggle select up
            else if (m_Selected && !value)
            {
                onDeSelect.Invoke();
            }
            m_Selected = value;
        }

        private void ButtonHold()
        {
            if (!m_Holdable || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_Held = true;
            onHold.Invoke();
        }

        private void ButtonRelease()
        {
            m_Held = false;
            onRelease.Invoke();
        }

        private void ButtonClick()
        {
            if (!m_Clickable || !gameObject.activeInHierarchy)
            {
                return;
            }
            onClick.Invoke();

			// The toggle comes after onClick, so listeners still read the old selected state.
			if (m_ToggleOnClick)
				ToggleSelected(!m_Selected);
        }

        /// <summary>
        /// While a tween runs, the new scale is chained to its completion; DOTween's OnComplete
        /// replaces the earlier callback, so only the latest queued scale runs, and the chained
        /// tween becomes m_CurrentTween until it finishes.
        /// </summary>
        private void QueScale(Vector3 scale, float duration)
        {
            if (m_CurrentTween == null)
            {
                m_CurrentTween = m_TargetTransform.DOScale(scale, duration).OnComplete(() =>
                {
                    m_CurrentTween = null;
                });
            }
            else
            {
                m_CurrentTween.OnComplete(() =>
                {
                    m_CurrentTween = m_TargetTransform.DOScale(scale, duration).OnComplete(() =>
                    {
                        m_CurrentTween = null;
                    });
                });
            }
        }
    }
}
