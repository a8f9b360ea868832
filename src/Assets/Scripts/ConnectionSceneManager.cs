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
		if (!BlitzHelper.startSceneRan) {
			SceneManager.LoadScene ("StartScene");
		} else {
			SceneManager.LoadScene ("LoginScene");
		}
	}
}
