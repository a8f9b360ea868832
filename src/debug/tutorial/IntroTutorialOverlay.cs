/*
 * Overlay for the intro tutorial that references the prompt objects the tutorial toggles and
 * handles restricted input, focus highlights and the black fade. While `SetAllowedButtons` is in
 * effect, an input blocker catches raycasts, and each mouse press is ray-cast through the UI by
 * hand. Clicks are forwarded only to `UITutorialStateHandler` targets whose type is allowed.
 * `FadeOverlay` is a coroutine that animates the black cover's alpha, and the map and back buttons
 * notify `SpecialActionComplete` before hiding themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using UnityEngine.EventSystems;

public class IntroTutorialOverlay : MonoBehaviour
{
    public Button skipButton;
    public Image blackCover;

    public SkeletonGraphic glowFocusSkeleton;

    public GameObject specialActionKey;
    public GameObject specialActionKey2;
    public GameObject specialActionMap;
    public GameObject specialActionBack;
    public GameObject specialActionDefeatPotions;
    public GameObject specialActionPropertyWheel;
    public GameObject specialActionPropertyDialog, specialActionSlot4UnlockAnim;
    public GameObject specialActionPropertyDialog_Strong;
    public GameObject specialActionPropertyDialog_Weak;

    public RectTransform keyTarget;

    public GameObject keyDemoAnimation;
    public GameObject tapToAttack;
    public ZoopAnimation zoopAnim;
    public GameObject potion;


    public GameObject SelectEnemiesArrows;
    public RectTransform arrowGeneral;
    public RectTransform arrowParent;
    public RectTransform arrowGeneralTextBox;
    public Text arrowGeneralText;

    public GameObject dragHero;

    [SerializeField]
    private GameObject focusGradient;
    [SerializeField]
    private GameObject focusGradientTextContainer;
    [SerializeField]
    private Text txtFocusGradient;

    public Button overlayButton;
    public bool overlayButtonPressed = false;

    public delegate void OnSpecialActionComplete();

    public OnSpecialActionComplete SpecialActionComplete;
    
    [SerializeField]
    private Image tutorialInputBlocker;

    private UITutorialStateHandler.UIType[] allowedButtons;

    private bool wasDraggingKey;

    public ZoopAnimation zoopTapToAttack;
    public ZoopAnimation zoopUseAoe;
    public Text zoopUseAoeTextHead;
    public Text zoopUseAoeTextBody;
    public ZoopAnimation zoopDefeatPotions;

    private float keyAnimationTimer = float.PositiveInfinity;
    private Vector3 droppedKeyPosition = Vector3.zero;


    private void Update()
    {
        // This is active only between `SetAllowedButtons` and `ClearUITutorialRequiredTarget`,
        // which nulls the list.
        if (Input.GetMouseButtonDown(0) && allowedButtons != null)
        {
            // A pointer id of -1 is the id Unity's input module uses for the left mouse button.
            var pointer = new PointerEventData(EventSystem.current) { pointerId = -1 };

            pointer.position = Input.mousePosition;
    
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            
            
            if(pointer != null && EventSystem.current != null)
            {
                // `RaycastAll` returns every UI hit under the pointer, not only the top one, so
                // targets beneath the raised blocker are still reached.
                EventSystem.current.RaycastAll(pointer,raycastResults);

                if (raycastResults.Count > 0)
                {
                    foreach (var go in raycastResults)
                    {
                        if (go.gameObject.GetComponent<UITutorialStateHandler>() != null)
                        {
                            UITutorialStateHandler handler = go.gameObject.GetComponent<UITutorialStateHandler>();
                            foreach (var uiType in allowedButtons)
                            {
                                // A type listed twice in `allowedButtons` invokes the handler
                                // twice for one press.
                                if (handler.MyUIType == uiType)
                                {
                                    handler.InvokeClickTargetButton();
                                }

                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anchors and pivot are set before `anchoredPosition`, so the position is measured from the
    /// new anchors. A null text hides the caption container, while an empty string shows it blank.
    /// </summary>
    public void Focus(Vector2 anchorPosition, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector3 scale, string text = null)
    {
        focusGradient.SetActive(true);
        focusGradientTextContainer.SetActive(text != null);

        if (text != null)
            txtFocusGradient.text = text;

        RectTransform focusRectTransform = focusGradient.GetComponent<RectTransform>();

        focusRectTransform.anchorMin = anchorMin;
        focusRectTransform.anchorMax = anchorMax;
        focusRectTransform.pivot = pivot;
        focusRectTransform.anchoredPosition = anchorPosition;
        focusRectTransform.localScale = scale;
    }

    public void HideFocus()
    {
        focusGradient.SetActive(false);
    }

    public void SetAllowedButtons(UITutorialStateHandler.UIType[] uiTypes)
    {
        // This activates the blocker, but `ClearUITutorialRequiredTarget` only turns off its
        // raycasting, so the blocker stays active afterwards.
        tutorialInputBlocker.gameObject.SetActive(true);
        allowedButtons = uiTypes;
        tutorialInputBlocker.raycastTarget = true;
    }

    public void ClearUITutorialRequiredTarget()
    {
        allowedButtons = null;
        tutorialInputBlocker.raycastTarget = false;
    }

    public void ShowSpecialActionPropertyDialog(bool showStrong, bool showWeak)
    {
        // The parent dialog shows when either part is requested, and each part then follows its
        // own flag.
        if (!showStrong && !showWeak)
            specialActionPropertyDialog.SetActive(false);
        else
            specialActionPropertyDialog.SetActive(true);

        specialActionPropertyDialog_Strong.SetActive(showStrong);
        specialActionPropertyDialog_Weak.SetActive(showWeak);
    }

    public void SetOverlayBlack()
    {
        // Keeps the cover's color and sets full opacity at once, unlike the gradual `FadeOverlay`.
        blackCover.color = new Color(blackCover.color.r, blackCover.color.g, blackCover.color.b, 1f);
    }

    public IEnumerator FadeOverlay(float alpha, float duration)
    {

        Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!!!! [INTRO FADING OVERLAY]: currentAlpha: " + blackCover.color.a + " targetAlpha: " + alpha + " duration: " + duration);

        // This is an exact float comparison, so the method returns early only when the alpha
        // already equals the target.
        if (alpha == blackCover.color.a)
            yield break;

        float time = Time.time;

        Color c = blackCover.color;

        float startAlpha = blackCover.color.a;
        float alphaChange = alpha - startAlpha;

        // A mouse press in any frame ends the fade early, and the code after the loop then snaps
        // to the target.
        while (!Input.GetMouseButtonDown(0))
        {
            float elapsed = Time.time - time;

            // The alpha changes linearly. Fading from 0 to 1 over 2 seconds gives 0.25 after 0.5
            // seconds. A duration of 0 gives a non-finite value, but the loop breaks before
            // yielding and the target is set below.
            c.a = startAlpha + (elapsed / duration) * alphaChange;

            blackCover.color = c;

            if (elapsed >= duration)
                break;

            yield return null;
        }

        // Ending by time or by a press both leave the alpha exactly at the target.
        c = blackCover.color;

        c.a = alpha;

        blackCover.color = c;
    }

    public void ButtonOverlayPressed()
    {
        // Nothing here resets the flag to false.
        overlayButtonPressed = true;
    }

    public void ButtonMap()
    {
        // The callback runs while the map prompt is still active, and the prompt is hidden
        // afterwards.
        if (SpecialActionComplete != null)
            SpecialActionComplete();
        specialActionMap.SetActive(false);
    }

    public void ButtonBack()
    {
        if (SpecialActionComplete != null)
            SpecialActionComplete();
        specialActionBack.SetActive(false);
    }
}
