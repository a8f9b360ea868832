using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dev start screen: picks the server from the server list and whether the next start makes a new user.
/// </summary>
public class DevStartManager : MonoBehaviour
{
	/// <summary>One entry of the server list: the same addresses as an endpoints reply.</summary>
	public class servListObj : EndpointsObject
	{
	}

	/// <summary>On: the next start makes a new user (PlayerPrefs "devStart_newUser", read by StartSceneManager).</summary>
	public Toggle newUserToggle;

	void Awake()
	{
		newUserToggle.isOn = PlayerPrefs.GetInt("devStart_newUser", 1) == 1;
		newUserToggle.onValueChanged.AddListener(delegate (bool isOn)
		{
			PlayerPrefs.SetInt("devStart_newUser", isOn ? 1 : 0);
		});
	}
}
