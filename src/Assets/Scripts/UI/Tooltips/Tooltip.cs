/*
 * Shows one tooltip panel next to the mouse cursor. Callers reach the live instance through Get()
 * and pass either a tooltip ID, which is looked up in GSStaticData, or a GSTooltip object.
 * OpenTooltip only queues the tooltip; the next Update fills in the text, picks a layout,
 * positions the panel and animates it in. In Update the close check for a left click or Escape
 * runs before the queued tooltip is shown, so a tooltip queued in that frame still opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public ZoopAnimation m_MainPanel;

    public Text m_FullHeaderText;
    public Text m_FullInfoText;

    public Text m_SectionalHeaderText;
    public Text m_SectionalInfoText;

    public SpriteSwapper m_SpriteSwapper;

    public VerticalLayoutGroup m_VerticalLayoutGroup;
    
    private RectTransform m_RectTransform;

    private GSTooltip m_TooltipToDisplay;

    void Awake()
    {
        // Each Awake overwrites the static reference, so if several instances exist, the last one
        // to wake is the one callers reach.
        s_Singleton = this;

        // The panel stays hidden until the first tooltip is displayed.
        m_MainPanel.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        s_Singleton = null;
    }

    private static Tooltip s_Singleton = null;
    public static Tooltip Get()
    {
        return s_Singleton;
    }
    
    /// <summary>
    /// An unknown ID logs an error with this object as context and queues nothing, so any tooltip
    /// already queued is kept.
    /// </summary>
    public void OpenTooltip(string tooltipID)
    {        
        GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(tooltipID);
        if (tooltip == null)
        {
            Debug.LogError("Tooltip.OpenTooltip: Tooltip id \"" + tooltipID + "\" on GameObject " + gameObject.name + " does not exist in the tooltip database.", gameObject);
            return;
        }

        OpenTooltip(tooltip);
    }

    /// <summary>
    /// Only stores the tooltip; the work is done in the next Update. If this is called several
    /// times in one frame, only the last tooltip is shown.
    /// </summary>
    public void OpenTooltip(GSTooltip tooltip)
    {
        m_TooltipToDisplay = tooltip;
    }

    /// <summary>
    /// Uses two layouts. With no image, the full-width texts are centred with 16 units of left
    /// padding. With an image, the sectional texts are left-aligned with 120 units of left padding,
    /// which leaves room for the sprite.
    /// </summary>
    private void DisplayTooltip()
    {
        if (string.IsNullOrEmpty(m_TooltipToDisplay.image))
        {
            m_FullHeaderText.gameObject.SetActive(true);
            m_FullInfoText.gameObject.SetActive(true);

            m_SectionalHeaderText.gameObject.SetActive(false);
            m_SectionalInfoText.gameObject.SetActive(false);

            m_SpriteSwapper.gameObject.SetActive(false);

            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            m_VerticalLayoutGroup.padding.left = 16;

            m_FullHeaderText.text = m_TooltipToDisplay.headerText;
            m_FullInfoText.text = m_TooltipToDisplay.infoText;
        }
        else
        {
            m_FullHeaderText.gameObject.SetActive(false);
            m_FullInfoText.gameObject.SetActive(false);

            m_SectionalHeaderText.gameObject.SetActive(true);
            m_SectionalInfoText.gameObject.SetActive(true);

            m_SpriteSwapper.gameObject.SetActive(true);

            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            m_VerticalLayoutGroup.padding.left = 120;

            m_SectionalHeaderText.text = m_TooltipToDisplay.headerText;
            m_SectionalInfoText.text = m_TooltipToDisplay.infoText;

            m_SpriteSwapper.SetSprite(m_TooltipToDisplay.image, false);
        }

        if (m_RectTransform == null)
        {
            m_RectTransform = GetComponent<RectTransform>();
        }

        // Dividing by this scale turns screen pixels from Input.mousePosition and Screen into
        // canvas units.
        float scale = Core.Util.GetCanvasScale(m_RectTransform);

        // The panel is switched on and the canvases are rebuilt so the panel's rect picks up the
        // new text size before it is used for clamping. The panel is then switched off again
        // before ZoopEvent is called.
        m_MainPanel.gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);
        RectTransform mpRectTransform = m_MainPanel.GetComponent<RectTransform>();
        // Example: scale 2, panel 300 wide, screen 1920 wide. A mouse x of 1000 gives 495, inside
        // the range 302 to 958, so it is kept. A mouse x of 100 gives 45, which is clamped up to
        // 302.
        m_RectTransform.anchoredPosition = new Vector2(Mathf.Clamp(Input.mousePosition.x / scale -5.0f, mpRectTransform.rect.width + 2.0f, Screen.width / scale -2.0f),
            Mathf.Clamp(Input.mousePosition.y / scale +5.0f, 2.0f, Screen.height / scale - mpRectTransform.rect.height -2.0f));

        m_MainPanel.ZoopEvent(true, false);
        // Clearing the queued tooltip makes Update display it only once per request.
        m_TooltipToDisplay = null;
    }

	void Update () 
    {
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
        {
            m_MainPanel.ZoopEvent(false, false);
        }

        if (m_TooltipToDisplay != null)
        {
            DisplayTooltip();
        }
	}
}
