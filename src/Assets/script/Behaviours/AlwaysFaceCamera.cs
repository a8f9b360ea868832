/*
 * Rotates the object every frame to face the camera around the vertical axis only, falling back to
 * the main camera and applying once immediately on enable.
 */
using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour {
    public Camera m_Camera;

    #region MonoBehaviour API

    private void OnEnable() {
        if (m_Camera == null) { m_Camera = Camera.main; }
        Update();
    }

    private void Update() {
        if (m_Camera != null) {
            var v = m_Camera.transform.position - transform.position;
            // Dropping the height difference keeps the object upright instead of tilting it toward
            // the camera.
            v.y = 0.0f;
            var q = Quaternion.LookRotation(v);
            transform.rotation = q;
        }
    }

    #endregion
}
