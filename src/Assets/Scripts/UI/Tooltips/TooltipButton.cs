/*
 * Opens a tooltip when a press that began on this object is released without a drag and without
 * the pointer leaving the object in between. The tooltip shown is the one for m_TooltipID, unless
 * SetCustomTooltip has supplied content.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipButton : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public string m_TooltipID = string.Empty;

    private GSTooltip m_CustomTooltip;

    private bool m_InTouch;

    /// <summary>
    /// Once this is set, every later tap shows this content instead of the ID lookup. A null icon
    /// leaves the image empty, which gives Tooltip's text-only layout.
    /// </summary>
    public void SetCustomTooltip(string headerText, string infoText, string icon = null)
    {
        m_CustomTooltip = new GSTooltip();
        m_CustomTooltip.headerText = headerText;
        m_CustomTooltip.infoText = infoText;
        m_CustomTooltip.image = icon;        
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_InTouch = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_InTouch = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release is ignored if the pointer left the object after the press, or if no press
        // started here.
        if (!m_InTouch)
        {
            return;
        }
        m_InTouch = false;

        // Releases that end a drag do not open anything.
        if (!eventData.dragging)
        {
            if (Tooltip.Get() == null)
            {
                Debug.LogError("TooltipButton.OnPointerUp: No tooltip to open.", null);
                return;
            }

            if (m_CustomTooltip == null)
            {
                Tooltip.Get().OpenTooltip(m_TooltipID);
            }
            else
            {
                Tooltip.Get().OpenTooltip(m_CustomTooltip);
            }
        }
    }
}
