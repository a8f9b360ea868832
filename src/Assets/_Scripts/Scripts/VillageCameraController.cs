/*
 * A camera controller component that is empty and has no behaviour.
 */
using UnityEngine;

public class VillageCameraController : MonoBehaviour {
}
