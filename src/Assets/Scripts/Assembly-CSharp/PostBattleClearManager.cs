/*
 * Frees memory after a battle over a fixed run of frames, then loads the next scene. Frame 1
 * unloads asset bundles, frame 7 unused assets and garbage, and frame 12 sets isDone and opens
 * BattleTester for battle tests or Village otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PostBattleClearManager : MonoBehaviour
{
	// Token: 0x040000B8 RID: 184
	private int m_FrameCount;

	// Token: 0x040000B9 RID: 185
	public bool isDone;

	// Token: 0x0600008B RID: 139 RVA: 0x00005D9C File Offset: 0x00003F9C
	private void Update()
	{
		m_FrameCount++;
		switch (m_FrameCount)
		{
		case 1:
            var exceptions = new List<string> { "menus;bindata" };
            // The intro bundle is kept while the tutorial runs.
            if (IntroTutorialManager.isTutorial) { exceptions.Add("menus;intro"); }
            ABM.Instance.unloadAllAssetBundlesExcept (exceptions, true);
            break;
		case 7:
			Resources.UnloadUnusedAssets();
			GC.Collect();
			break;
		case 12:
			isDone = true;
            if (BattleInitData.isBattleTest)
            {
                Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f, delegate
                {
                    SceneManager.LoadScene("BattleTester");
                });
            }
            else
            {
            // During the intro battle no scene is loaded here.
            if (!IntroTutorialManager.isIntroBattle)
				Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f, delegate
				{
					SceneManager.LoadScene("Village");
				});
            }

			break;
		}
	}
}
