/*
 * When Escape is released and neither a back button nor a popup should handle it, asks through a
 * yes/no popup whether to minimise the game, and on confirmation moves the Android task to the
 * background.
 */
using UnityEngine;
using UnityEngine.UI;
public class AndroidHomeBackButton : MonoBehaviour
{
    [SerializeField] private bool m_OnLoadingScreen = false;

    void ConfirmSendToBackground(bool confirmed)
    {
        if (!confirmed)
            return;
        Debug.Log("AndroidHomeBackButton.SendToBackground: Android home button press.");
        AndroidJavaClass unity_main_player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unity_main_player.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call<bool>("moveTaskToBack", true);
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // On the loading screen the test is whether a popup is showing; elsewhere it is
            // whether the back-button list is empty.
            if ((m_OnLoadingScreen && !PopupManager.Instance().IsPopupActive()) || !m_OnLoadingScreen && AndroidBackButton.IsStackEmpty())
            {
                PopupManager.Instance().NewYesNoPopup("LEAVING SO SOON?", "Are you sure you want to minimize the game?", ConfirmSendToBackground);
            }
        }
    }
}
