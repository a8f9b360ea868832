/*
 * Shows the main menu by loading its canvas prefab asynchronously, first sending the player to
 * StartScene if that scene has not run yet. Canvas listeners are attached once the prefab loads
 * and detached on destroy, and quit returns to StartScene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour {

	MainMenuCanvasManager mmcm;

	void Awake(){
		if (!BlitzHelper.startSceneRan) {
			SceneManager.LoadScene ("StartScene");
		}
	}

	void OnDestroy() {
		removeListeners ();
	}
	void addListeners() {
		mmcm.findMatchEvent += findMatch;
		mmcm.quitEvent += quit;
	}
	void removeListeners() {
		mmcm.findMatchEvent -= findMatch;
		mmcm.quitEvent -= quit;
	}
		
	// Use this for initialization
	void Start () {
		// All bundles except menus;bindata are unloaded before the menu prefab is requested.
		ABM.Instance.unloadAllAssetBundlesExcept (new List<string> { "menus;bindata" }, false);

		ABM.Instance.GetPrefabAsync ("MainMenu Canvas", (prefab) => {
			GameObject obj = GameObject.Instantiate(prefab) as GameObject;


			mmcm = obj.GetComponent<MainMenuCanvasManager>();
			addListeners();
			StartCoroutine(CanvasScalerHack.fixCanvasScalerIssue());
		});
	}

	public void findMatch() {
	}

	public void quit() {
		SceneManager.LoadScene("StartScene");
	}
}
