/*
 * Builds one test button per configured entry. Each button is cloned from the sample button and
 * parented under this object. Its label shows the text type, and clicking it asks
 * BattleTextManager to show that text, either as screen text at the viewport centre or as world
 * text at the origin.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Core;

public class BattleTextTester : MonoBehaviour
{
    #region Properties

    [Serializable]
    public class TextTypeTester
    {
        public bool m_ScreenScrolling;
        public string m_TextType = "default";
        public string m_Text = "test";
    }

    // Prefab button
    public Button m_SampleButton;
    public Toggle m_QueueToggle;

    public TextTypeTester[] m_Testers = { new TextTypeTester() };
    #endregion

    #region Methods

    void Start()
    {
        foreach (var t in m_Testers)
        {
            Button buttonInstance = UnityEngine.Object.Instantiate(m_SampleButton);
            buttonInstance.gameObject.SetActive(true);
            // Passing false keeps the prefab's local position, rotation and scale instead of
            // preserving its world placement under the new parent.
            buttonInstance.transform.SetParent(transform, false);

            Text text = buttonInstance.GetComponentInChildren<Text>();
            text.text = t.m_TextType;

            // These locals are declared inside the loop, so each click handler captures its own
            // entry's values rather than the last entry's.
            string typeText = t.m_Text;
            string playText = t.m_TextType;

            // An empty text falls back to the upper-cased type, e.g. "default" becomes "DEFAULT".
            if (t.m_Text.Length == 0) typeText = playText.ToUpper();

            if (t.m_ScreenScrolling)
                buttonInstance.onClick.AddListener(() => { BattleTextManager.StartScreenText(new Vector2(0.5f, 0.5f), playText, typeText, 0);  });
            else
                buttonInstance.onClick.AddListener(() => { BattleTextManager.StartWorldText(Vector3.zero, playText, typeText, 0, 0);  });
        }
    }

    #endregion
}
