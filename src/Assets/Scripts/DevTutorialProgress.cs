/*
 * Developer panel: OpenDevPanel sets the panel active to the yes/no popup's answer, and Start
 * fills the input field with the intro tutorial progress and saves each edit to the
 * TUTORIAL_PROGRESS_KEY preference.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevTutorialProgress : MonoBehaviour
{
    [SerializeField] private InputField m_DevProgressInputField;
    [SerializeField] private GameObject m_DevPanel;

    public void OpenDevPanel()
    {
        PopupManager.Instance().NewYesNoPopup("Are you dev?", "Don't lie to me! Do you work at TALDAVIO?", delegate (bool value)
        {
            m_DevPanel.SetActive(value);
        });
    }

    private void Start()
    {
        int savedProgress = PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0);
        m_DevProgressInputField.text = IntroTutorialManager.GetIntroTutorialProgress().ToString();
        m_DevProgressInputField.onEndEdit.AddListener(delegate (string value) 
        { 
            // Empty input counts as 0 and negative numbers are clamped to 0. The field is then
            // rewritten with the stored value.
            if(value == string.Empty)
            {
                value = "0";
            }
            FindObjectOfType<DevStartManager>().newUserToggle.isOn = false;

            int result = Mathf.Max(0, int.Parse(value));
            PlayerPrefs.SetInt("TUTORIAL_PROGRESS_KEY", result);
            m_DevProgressInputField.text = result.ToString();
            Debug.Log("Set Tutorial Progress");
        });
    }
}
