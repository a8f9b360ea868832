/*
 * Writes "v." followed by the application version into m_VersionText on start, if it is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumber : MonoBehaviour {

    public Text m_VersionText;

	// Use this for initialization
	void Start () {
        if (m_VersionText != null) {
            m_VersionText.text = "v."+UnityEngine.Application.version;
        }
	}
}
