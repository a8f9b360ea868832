using UnityEngine;
using UnityEngine.SceneManagement;

public class SettingsSceneManager : MonoBehaviour
{
	// Token: 0x0400042A RID: 1066
	[SerializeField]
	private Canvas uiCanvas;

	// Token: 0x060003E9 RID: 1001 RVA: 0x000149FA File Offset: 0x00012BFA
	private void Awake()
	{
		// An empty serverAddress sends the player back to StartScene instead of staying in
		// settings.
		if (string.IsNullOrEmpty(Settings.serverAddress)) {
			SceneManager.LoadScene("StartScene");
		} else {
			Resources.UnloadUnusedAssets();
		}
	}

	// Token: 0x060003EB RID: 1003 RVA: 0x00002050 File Offset: 0x00000250
	public void startGame()
	{
		SceneManager.LoadScene("ConnectionScene");
	}
	
	// Token: 0x060003ED RID: 1005 RVA: 0x00014A71 File Offset: 0x00012C71
	public void setLanguage(string langCode)
	{
		// Only stores the code. Nothing here refreshes text already shown.
		Settings.language = langCode;
	}
	
	// Token: 0x060003F0 RID: 1008 RVA: 0x00003C15 File Offset: 0x00001E15
	public void testBattlePressed()
	{
		SceneManager.LoadScene("TestBattleSetup");
	}
}
