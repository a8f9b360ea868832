/*
 * Frees memory over several frames before a battle. Frame 1 unloads bundles except menus;bindata,
 * frame 5 unloads unused assets and collects garbage, and frame 10 loads Battle behind the loading
 * screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PreBattleClearManager : MonoBehaviour
{
	// Token: 0x040000F8 RID: 248
	private int m_FrameCount;

	// Token: 0x060000BB RID: 187 RVA: 0x000072F0 File Offset: 0x000054F0
	private void Update()
	{
		m_FrameCount++;
		if (m_FrameCount == 1)
		{
			ABM.Instance.unloadAllAssetBundlesExcept(new List<string>		{
					"menus;bindata"
			}, true);
		}
		else if (m_FrameCount == 5)
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
		else if (m_FrameCount == 10)
		{
			Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f, delegate
			{
				SceneManager.LoadScene("Battle");
			});
		}
	}
}
