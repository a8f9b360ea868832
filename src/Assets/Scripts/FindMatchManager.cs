using UnityEngine;
using UnityEngine.UI;
using UAAL_UI;

public class FindMatchManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}
}
