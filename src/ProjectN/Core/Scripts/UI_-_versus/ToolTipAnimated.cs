/*
 * Tooltip menu that, each time it is enabled, resets its scale and image colour to opaque white
 * and plays a short DOTween scale shake; CloseTooltip closes it through CloseMenu.
 */
using DG.Tweening; 
using UnityEngine;
using UnityEngine.UI;

public class ToolTipAnimated : GameMenu
{

	[SerializeField] private RectTransform m_RectTransform;

    bool closingAnimPlaying = false;

    void OnEnable()
    {
        closingAnimPlaying = false;

        m_RectTransform.localScale = Vector3.one;
        m_RectTransform.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);

        m_RectTransform.DOShakeScale(0.3f, 0.2f, 10, 90f);
    }

    void CloseTooltip()
    {
		CloseMenu();
    }
}
