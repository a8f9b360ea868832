/*
 * Each frame, in edit mode as well, sizes the attached camera's viewport to the on-screen area of
 * a RectTransform.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CameraViewportFromRectTransform : MonoBehaviour
{
    public RectTransform m_TargetRectTransform;

    private Camera m_Camera;

    void Update()
    {
        if (m_Camera == null)
        {
            m_Camera = GetComponent<Camera>();
        }
        if (m_TargetRectTransform == null || m_Camera == null)
        {
            return;
        }

        Rect rect = Core.Util.ScreenRectForRectTransform(m_TargetRectTransform);

        // Divides the pixel rect by the screen size to get 0–1 viewport units; e.g. a right edge
        // at 960 on a 1920-wide screen becomes 0.5.
        rect.max = new Vector2(rect.max.x / Screen.width, rect.max.y / Screen.height);
        rect.min = new Vector2(rect.min.x / Screen.width, rect.min.y / Screen.height);

        m_Camera.rect = rect;
    }
}
