/*
 * Rotates the object about its local axis by rotationSpeed degrees per second, every frame.
 */
using UnityEngine;

public class ContinuousSpin : MonoBehaviour
{
	public Vector3 rotationAxis = Vector3.forward;
	public float rotationSpeed = 5;
	DG.Tweening.Tweener t;

	void Update ()
	{
		transform.localRotation = transform.localRotation* Quaternion.AngleAxis (rotationSpeed*Time.deltaTime, rotationAxis.normalized);
	}
}
