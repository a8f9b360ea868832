/*
 * Each time this object is enabled, turns the first Canvas found on it or its children off and
 * back on.
 */
using UnityEngine;

public class DumbScriptToFixADumbThing : MonoBehaviour {

	private void OnEnable(){
		// Grab the canvas
		GetComponentInChildren<Canvas>().enabled = false;
		GetComponentInChildren<Canvas>().enabled = true;
		 
	}
}
