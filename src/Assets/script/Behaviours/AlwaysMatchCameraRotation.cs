/*
 * Copies the camera's world rotation every frame so the object stays parallel to the view,
 * defaulting to the main camera and applying immediately on enable.
 */
using UnityEngine;

public class AlwaysMatchCameraRotation : MonoBehaviour {
    public Camera m_Camera;

    #region MonoBehaviour API

    private void OnEnable() {
        if (m_Camera == null) { m_Camera = Camera.main; }
        Update();
    }

    private void Update() {
        if (m_Camera != null) {
            transform.rotation = m_Camera.transform.rotation;
        }
    }

    #endregion
}
