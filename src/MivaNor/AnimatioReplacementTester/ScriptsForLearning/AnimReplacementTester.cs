/*
 * A MonoBehaviour whose Start hook is empty, so it does nothing.
 */
using UnityEngine;

public class AnimReplacementTester : MonoBehaviour 
{
	void Start () 
	{
	}
}
