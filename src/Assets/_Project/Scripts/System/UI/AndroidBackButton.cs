/*
 * Lets the Escape key, the Android back key, press the most recently activated interactable
 * Button. Instance IDs sit in a static list with the newest at index 0: enabling a button or
 * making it interactable again puts it at the front, disabling it or losing interactability
 * removes it, and only the front entry responds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class AndroidBackButton : MonoBehaviour
{
    [SerializeField] private bool m_OnPopup;

    static List<int> m_Stack = new List<int>();
    private Button m_Button;

    public static bool IsStackEmpty()
    {
        return m_Stack.Count == 0;
    }

    private void Initialize()
    {
        m_Stack.Insert(0, GetInstanceID());
        if (m_Button == null)
        {
            m_Button = GetComponent<Button>();
        }
        if (m_Button == null)
        {
            Debug.LogError(string.Format("AndroidBackButton.OnEnable: No button exists on game object {0}.", gameObject.name), gameObject);
            enabled = false;
        }
    }

    private void OnEnable()
    {
        Initialize();
    }
    private void CleanUp()
    {
        m_Stack.Remove(GetInstanceID());
    }
    private void OnDisable()
    {
        if (m_Stack.Contains(GetInstanceID()))
        {
            CleanUp();
        }
    }

    private void Update()
    {
        // During loading only buttons marked as on a popup keep reacting or updating their place
        // in the list.
        if (!m_OnPopup && Singleton<LoadingManager>.Instance.IsLoading())
        {
            return;
        }
        if (m_Button == null || !m_Button.interactable)
        {
            if (m_Stack.Contains(GetInstanceID()))
            {
                CleanUp();
            }
            return;
        }
        if (!m_Stack.Contains(GetInstanceID()))
        {
            Initialize();
        }

        if (Input.GetKeyUp(KeyCode.Escape) && m_Stack[0] == GetInstanceID())
        {
            m_Button.onClick.Invoke();
        }
    }
}
