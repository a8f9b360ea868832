/*
 * Boots the game by setting common analytics attributes, creating the ELog object once per process
 * and making sure a persistent LoadingManager exists. It then loads StartScene from the loading
 * screen. The static flag stops ELog from being created again when this scene is entered a second
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RealStartSceneManager : MonoBehaviour
{
	private static bool hasInstantiatedELog = false;

	public GameObject elogPrefab;

	public GameObject loadingManagerPrefab;

	private void Start() {
        Singleton<Analytics>.Instance.UpdateCommonAttribute ("buildNum", StartSceneManager.m_buildNum);
        Singleton<Analytics>.Instance.UpdateCommonAttribute ("platform", Application.platform.ToString());
		Singleton<Analytics>.Instance.UpdateCommonAttribute("os_type", "Android");
		Singleton<Analytics>.Instance.sendEvent("test_aug22_2", new Dictionary<string, object>());

		if (!RealStartSceneManager.hasInstantiatedELog)
		{
			RealStartSceneManager.hasInstantiatedELog = true;
			UnityEngine.Object.Instantiate(elogPrefab);
			ELog.initAndSetAutoInit("http://elog.example/phpTools/elog_log.php", true, true);
		}
        
		Singleton<Analytics>.Instance.UpdateCommonAttribute("livemode", "true");
		
        LoadingManager loadingManager = UnityEngine.Object.FindObjectOfType<LoadingManager>();
		// The LoadingManager prefab is created only when none exists and is kept across scene
		// loads, so later scenes reuse it.
		if (loadingManager == null)
		{
			GameObject original = (GameObject)Instantiate(loadingManagerPrefab);
			UnityEngine.Object.DontDestroyOnLoad(original);
		}
		Singleton<LoadingManager>.Instance.ShowBigLoad(delegate
		{
			SceneManager.LoadScene("StartScene");
		}, -1f, null);
	}
}
