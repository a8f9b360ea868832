/*
 * Turns this object toward a camera every frame, optionally placing it at a set distance from an
 * origin along the origin-to-camera direction. The mode either zeroes one axis of that direction
 * or swaps it for the camera's forward vector before the rotation is built.
 */
using UnityEngine;
using Core;

// recommended to use vertex animation, effects will move with this object

public class Billboard : MonoBehaviour 
{
	public enum Mode
	{
		None,
		LockXAxis,
		LockYAxis,
		LockZAxis,
		MatchCamera,
		MatchCameraInv
	}

	public Camera m_Camera;
	public Vector3 m_OffsetFromOrigin = Vector3.zero;
	public Transform m_Origin;
	public float m_DistanceFromOrigin;
	public Mode m_Mode;

	/// <summary>
	/// Falls back to the main camera and runs Update at once, so the object faces correctly on the
	/// frame it is enabled.
	/// </summary>
	void OnEnable()
	{
		if (m_Camera == null)
		{
			m_Camera = Camera.main;
		}
		Update();
	}

	void Update()
	{
		if (m_Camera == null)
		{
			return;
		}

		Vector3 toCam = m_Camera.transform.position - this.transform.position;

		if (m_Origin != null)
		{
			toCam = m_Camera.transform.position - m_Origin.transform.position;
		}

		// A near-zero vector has no usable direction to normalize or look along.
		if (toCam.magnitude < Util.EPSILON)
		{
			return;
		}

		if (m_Origin != null)
		{
			// With distance 2, the object sits 2 units from the origin toward the camera, plus the
			// offset.
			transform.position = m_Origin.position + m_OffsetFromOrigin + toCam.normalized * m_DistanceFromOrigin;
		}

		if (m_Mode == Mode.LockXAxis)
		{
			toCam.x = 0;
		}
		else if (m_Mode == Mode.LockYAxis)
		{
			toCam.y = 0;
		}
		else if (m_Mode == Mode.LockZAxis)
		{
			toCam.z = 0;
		}
		else if (m_Mode == Mode.MatchCamera)
		{
			// MatchCamera aligns the object's forward axis with the camera's and MatchCameraInv
			// reverses it; the other modes aim forward at the camera.
			toCam = m_Camera.transform.forward;
		}
		else if (m_Mode == Mode.MatchCameraInv)
		{
			toCam = -m_Camera.transform.forward;
		}

		if (toCam.magnitude < Util.EPSILON)
		{
			return;
		}

		transform.rotation = Quaternion.LookRotation(toCam.normalized);
	}
}
