/*
 * Shows each optional edge marker of a ScrollRect only when the content overflows the viewport on
 * that axis and there is more content beyond that side. The markers are updated every frame and on
 * enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollRectEdges : MonoBehaviour
{

    [SerializeField] private ScrollRect m_ScrollRect;
    [SerializeField] private GameObject m_LeftEdge;
    [SerializeField] private GameObject m_RightEdge;
    [SerializeField] private GameObject m_TopEdge;
    [SerializeField] private GameObject m_BottomEdge;



    [SerializeField] void OnEnable()
    {
        // Running the update on enable means the markers are correct from the first frame.
        Update();
    }

	void Update ()
	{
        if (m_ScrollRect == null || m_ScrollRect.viewport == null || m_ScrollRect.content == null)
        {
            return;
        }

        // Horizontal markers can only appear when the content is wider than the viewport; the
        // vertical check works the same way for height.
        bool showHorizontalEdges = m_ScrollRect.viewport.rect.width < m_ScrollRect.content.rect.width;
        bool showVerticalEdges = m_ScrollRect.viewport.rect.height < m_ScrollRect.content.rect.height;

        if (m_LeftEdge != null)
        {
            // A normalized x of 0 is the left end and 1 is the right end. The epsilon keeps a
            // marker hidden when the view is within a hair of that end.
            m_LeftEdge.SetActive(showHorizontalEdges && m_ScrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }

        if (m_RightEdge != null)
        {
            m_RightEdge.SetActive(showHorizontalEdges && m_ScrollRect.normalizedPosition.x < 1.0f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }

        if (m_TopEdge != null)
        {
            // A normalized y of 1 is the top, so the top marker shows whenever the view is below
            // it.
            m_TopEdge.SetActive(showVerticalEdges && m_ScrollRect.normalizedPosition.y < 1.0f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }

        if (m_BottomEdge != null)
        {
            m_BottomEdge.SetActive(showVerticalEdges && m_ScrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }
    }
}
