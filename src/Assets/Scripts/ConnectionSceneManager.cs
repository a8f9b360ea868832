/*
 * Awake loads StartScene when no server address is set, otherwise LoginScene; the public fields
 * are not read.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using UnityEngine.SceneManagement;

public class ConnectionSceneManager : MonoBehaviour
{
	public Text connText;
	public string server = "gameserver.example";
	public int port = 9933;

	void Awake() {
		if (string.IsNullOrEmpty(Settings.serverAddress)) {
			SceneManager.LoadScene ("StartScene");
		} else {
			SceneManager.LoadScene ("LoginScene");
		}
	}
}
