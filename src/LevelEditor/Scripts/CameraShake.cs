/*
 * Waits out the configured delay, then asks the shared camera controller for one shake.
 */
using UnityEngine;
using Core;

public class CameraShake : MonoBehaviour {

	[Tooltip("How long to wait before starting the shake")]
	[SerializeField] private float delay = 1;
	[SerializeField,Tooltip("How long to shake for...")] private float duration = 1;
	[Tooltip("Strength of the shake")]
	[SerializeField] private float strength = 3;
	private float timer;
	void Start () {
	
	}
	
	void Update () {
		if (timer<-Util.EPSILON)	return;
		timer +=Time.deltaTime;
		if (timer >= delay){
			// A negative timer marks the shake as fired, so the early return above stops any
			// further counting.
			timer = -1;
			CameraMovementController.Instance().StartShake(strength,duration,delay);
		}
	}
}
