/*
 * Places the attached camera on the scene RailManager's player rail, in edit mode as well as play
 * mode, so a map's camera framing can be previewed. Update finds the RailManager and loads the
 * orientation settings lazily, and reports any failure through m_CurrentCameraSettings. When the
 * map ID or boss toggle changes, it refreshes the settings name. It then normalises the 1-based
 * segment index and the fraction, and interpolates the camera position and aim between the first
 * and last waypoints of that segment.
 */
using System;
using UnityEngine;
using Core;

[ExecuteInEditMode, RequireComponent(typeof(Camera))]
public class CameraRailTester : MonoBehaviour
{
    public int m_CurrentMapID = -1;
    public string m_CurrentCameraSettings = string.Empty;

    public int m_SegmentIndex = 1;
    public float m_SegmentPercent = 0;

    public bool m_Boss = false;
    private bool m_BossCheck = false;

    private RailManager m_RailManager = null;
    private CameraOrientationSettings m_CameraOrientationSettings = null;

    private void OnRenderObject()
    {
        Camera camera = GetComponent<Camera>();
        // tan(vfov/2) = 1 / (FIXED_WIDTH · aspect), so tan(hfov/2) = 1 / FIXED_WIDTH: the
        // horizontal view stays fixed while the vertical angle adapts to the aspect ratio. Setting
        // it here as well as in Update keeps it right on renders that occur without an Update.
        camera.fieldOfView = Mathf.Atan(1.0f / (CameraMovementController.FIXED_WIDTH * camera.aspect)) * 360f / Mathf.PI;
    }

    /// <summary>
    /// Caches the map ID and boss flag so Update calls this again only when either changes. It also
    /// pushes the boss flag onto the shared rail and picks the name of the first orientation entry
    /// whose map ID matches, or a default name.
    /// </summary>
    private void UpdateMapID()
    {
        m_CurrentMapID = m_RailManager.m_MapID;
        m_BossCheck = m_Boss;

        // This writes to the RailManager's rail itself, so toggling m_Boss changes that shared
        // object, not just this preview.
        m_RailManager.m_PlayerRail.mBossRail = m_Boss;
        // Get the camera settings for the map
        if (m_Boss)
        {
            CameraOrientationSettings.MapSpecificOrientation boss = Array.Find(m_CameraOrientationSettings.m_BossCameraOrientations, x => x.m_MapID == m_CurrentMapID);
            m_CurrentCameraSettings = (boss == null) ? "Default_Boss" : boss.m_Name;
        }
        else
        {
            CameraOrientationSettings.MapSpecificOrientation orientation = Array.Find(m_CameraOrientationSettings.m_NormalCameraOrientations, x => x.m_MapID == m_CurrentMapID);
            m_CurrentCameraSettings = (orientation == null) ? "Default" : orientation.m_Name;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Occasionally database and such don't load and we will need to load them here
        if (m_RailManager == null)
            m_RailManager = FindObjectOfType<RailManager>();
        // This retries every frame until the load returns a non-null result.
        if (m_CameraOrientationSettings == null) m_CameraOrientationSettings = RailManager.LoadCameraOrientationSettings();
        // Something is null so we cannot update.
        if (m_RailManager == null || m_CameraOrientationSettings == null)
        {
            // Resetting to -1 makes the next frame that finds both objects call UpdateMapID,
            // unless the rail's own map ID is also -1.
            m_CurrentMapID = -1;
            m_CurrentCameraSettings = (m_RailManager == null) ? "No RailManager in scene." : "Cannot find CameraOrientationSettings file.";
            return;
        }

        // Occasionally the mapID changes
        if (m_CurrentMapID != m_RailManager.m_MapID || m_BossCheck != m_Boss)
            UpdateMapID();

        // Field of view
        Camera camera = GetComponent<Camera>();
        camera.fieldOfView = Mathf.Atan(1.0f / (CameraMovementController.FIXED_WIDTH * camera.aspect)) * 360f / Mathf.PI;

        // Get the position on the map
        if (m_SegmentPercent > 1 + Util.EPSILON && m_SegmentIndex < m_RailManager.m_PlayerRail.GetSegmentCount() + 1)
        {
            // Overflow rolls into the next segment, e.g. index 2 at 1.3 becomes index 3 at 0.3.
            // Only one step is taken per frame, so larger values settle over several frames.
            m_SegmentPercent -= 1f;
            m_SegmentIndex++;
        }

        if (m_SegmentPercent < 0 - Util.EPSILON && m_SegmentIndex > 1)
        {
            m_SegmentPercent += 1f;
            m_SegmentIndex--;
        }

        // Valid indices run from 1 to count + 1, where count + 1 stands for the very end of the
        // rail.
        m_SegmentIndex = Mathf.Clamp(m_SegmentIndex, 1, m_RailManager.m_PlayerRail.GetSegmentCount() + 1);
        m_SegmentPercent = Mathf.Clamp01(m_SegmentPercent);

        // If we are at the end, then we want to clamp to the furthest place we can be.
        if (m_SegmentIndex == m_RailManager.m_PlayerRail.GetSegmentCount() + 1)
            m_SegmentPercent = 0;

        // Converts to a 0-based segment index. With count 4, the end index 5 maps to segment 3
        // with processPercent 1, which places the camera at that segment's last waypoint.
        int segmentIndex = Mathf.Clamp(m_SegmentIndex - 1, 0, m_RailManager.m_PlayerRail.GetSegmentCount() - 1);
        float processPercent = (m_SegmentIndex == m_RailManager.m_PlayerRail.GetSegmentCount() + 1) ? 1f : m_SegmentPercent;

        // Time to cross the segment at the character speed.
        float segmentTime = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex).distance / CharacterMovementController.SPEED;

        // On the boss rail's final segment, the fraction is scaled by (t - ready) / t. With t = 10
        // and a ready time of 2, a fraction of 1 reaches only 0.8 of the way.
        float bossSegmentTime = segmentTime - RailManager.BOSSINTRO_READY_TIME;

        // Fix it if we are in the boss rail, as well as on the final segment
        if (m_Boss && m_SegmentIndex == m_RailManager.m_PlayerRail.GetSegmentCount())
            processPercent *= bossSegmentTime / segmentTime;

        // Do the rotations and positions dependent on each other.
        if (m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex).mWaypoints.Length < 1)
            return;

        // Only the first and last waypoints are used; any in between are ignored, and with a
        // single waypoint both ends are the same point.
        int pointsCheck = 0;
        int pointsCheck2 = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex).mWaypoints.Length - 1;

        Waypoint waypoint = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex).mWaypoints[pointsCheck];
        Waypoint waypoint2 = m_RailManager.m_PlayerRail.GetActiveSegment(segmentIndex).mWaypoints[pointsCheck2];

        if (waypoint == null || waypoint2 == null)
            return;

        // At the end of a boss rail the camera is not interpolated; it sits at the boss
        // orientation relative to the last waypoint.
        if (m_Boss && m_SegmentIndex == m_RailManager.m_PlayerRail.GetSegmentCount()+ 1)
        {
            Vector3 cameraOrientationStartPos;
            Vector3 cameraOrientationStartAim;
            // The returned position and aim are offsets in the waypoint's local space, turned into
            // world points via localToWorldMatrix.
            m_CameraOrientationSettings.GetCameraOrientation(m_CurrentMapID, true, out cameraOrientationStartPos, out cameraOrientationStartAim);

            Vector3 startPos = waypoint2.transform.localToWorldMatrix.MultiplyPoint(cameraOrientationStartPos);
            Vector3 startAim = waypoint2.transform.localToWorldMatrix.MultiplyPoint(cameraOrientationStartAim);

            transform.position = startPos;
            transform.rotation = Quaternion.LookRotation((startAim - transform.position).normalized);
        }
        else
        {
            Vector3 cameraOrientationStartPos;
            Vector3 cameraOrientationStartAim;

            m_CameraOrientationSettings.GetCameraOrientation(m_CurrentMapID, false, out cameraOrientationStartPos, out cameraOrientationStartAim);

            Vector3 cameraPosWaypoint0 = waypoint.transform.localToWorldMatrix.MultiplyPoint(cameraOrientationStartPos);
            Vector3 cameraPosWaypoint1 = waypoint2.transform.localToWorldMatrix.MultiplyPoint(cameraOrientationStartPos);

            Vector3 cameraAimWaypoint0 = waypoint.transform.localToWorldMatrix.MultiplyPoint(cameraOrientationStartAim);
            Vector3 cameraAimWaypoint1 = waypoint2.transform.localToWorldMatrix.MultiplyPoint(cameraOrientationStartAim);

            // Position and aim are interpolated separately, and the rotation is then derived from
            // the interpolated aim so the two stay consistent.
            transform.position = Vector3.Lerp(cameraPosWaypoint0, cameraPosWaypoint1, processPercent);
            Vector3 camAim = Vector3.Lerp(cameraAimWaypoint0, cameraAimWaypoint1, processPercent);
            transform.rotation = Quaternion.LookRotation((camAim - transform.position).normalized);
        }
    }
}
