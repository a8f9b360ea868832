using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Owns a single GenericPopup and a single StoryPopup. Every New*Popup call reconfigures and
/// returns the same object, so opening one popup replaces whatever the previous call set up.
/// </summary>
public class PopupManager : MonoBehaviour
{
    [SerializeField] GenericPopup m_GenericPopup;
    [SerializeField] StoryPopup m_StoryPopup;

    private static PopupManager s_Singleton;
    private static readonly string CANVAS_RESOURCES_PATH = "UI/PopupCanvas";

    /// <summary>
    /// Gets the PopupManager singleton.
    /// If the PopupManager singleton doesn't exist, then this function will look for the popup prefab in the resources folder and instantiate it.
    /// If the prefab can't be found, then an error is logged and the popup will be unavailable.
    /// Use of this over Singleton<PopupManager>.Instance is due to the PopupManager being included in most prefabs, which are set to not destroy on load as well.
    /// The additional instances that are created make this unreliable, and override the original singleton.
    /// </summary>
    public static PopupManager Instance()
    {
        // Instantiate runs Awake on the new object, so s_Singleton is normally set by the time
        // this method returns.
        if (s_Singleton == null)
        {
            Object canvasGameObject = Resources.Load(CANVAS_RESOURCES_PATH);
            if (canvasGameObject == null)
            {
                Debug.LogError("PopupManager.Get: Popup canvas prefab does not exist at path " + CANVAS_RESOURCES_PATH + ".");
                // Callers must handle null; no popups are available until the prefab exists at
                // CANVAS_RESOURCES_PATH.
                return null;
            }
            else
            {
                Instantiate(canvasGameObject);
                //  s_Singleton will be set in Awake(), which is called on instantiation.
            }
        }
        return s_Singleton;
    }

    /// <summary>
    /// Returns true if any of the popup child popups are active.
    /// </summary>
    /// <returns></returns>
    public bool IsPopupActive()
    {
        // This uses activeSelf, so a popup counts as open even when its parent canvas is inactive.
        return m_GenericPopup.gameObject.activeSelf ||
            m_StoryPopup.gameObject.activeSelf;
    }

    /// <summary>
    /// Prepares the OkayPopup with the specified message, opens it and returns it.
    /// Use this popup if you need to know when the user has acknowledged it.
    /// </summary>
    public GenericPopup NewOkayPopup(string title, string message)
    {
        // A caller still holding the GenericPopup returned by an earlier call will now see this
        // title and message.
        m_GenericPopup.Setup(title, message);
        m_GenericPopup.Open();

        return m_GenericPopup;
    }

    /// <summary>
    /// Prepares the OkayPopup with the specified message, opens it and returns it, and function when okay is pressed.
    /// Use this popup if you need to know when the user has acknowledged it.
    /// </summary>
    public GenericPopup NewOkayPopup(string title, string message, UnityAction okayButtonCall)
    {
        m_GenericPopup.Setup(title, message);
        m_GenericPopup.Open(okayButtonCall);

        return m_GenericPopup;
    }

    /// <summary>
    /// Prepares the OkayPopup with the specified message, opens it and returns it, and function when okay is pressed.
    /// Use this popup if you need to know when the user has acknowledged it.
    /// </summary>
    public GenericPopup NewOkayPopup(string title, string message, string okayButtonTitle, UnityAction okayButtonCall, Color okayButtonColor)
    {
        m_GenericPopup.Setup(title, message, okayButtonTitle, okayButtonColor);
        m_GenericPopup.Open(okayButtonCall);

        return m_GenericPopup;
    }

    /// <summary>
    /// Prepares the YesNoPopup with the specified message, opens it and returns it, and sets the action to be invoked when the user has chosen.
    /// Use this popup if you just want to see what the user chose.
    /// </summary>
    public GenericPopup NewYesNoPopup(string title, string message, UnityAction<bool> boolButtonCall)
    {
        m_GenericPopup.Setup(title, message);
        m_GenericPopup.Open(boolButtonCall);

        return m_GenericPopup;
    }

    /// <summary>
    /// Prepares the YesNoPopup with the specified message, opens it and returns it, and sets the action to be invoked when the user has chosen.
    /// Use this popup if you need to know when the user has chosen an option.
    /// </summary>
    public GenericPopup NewYesNoPopup(string title, string message, UnityAction yesButtonCall, UnityAction noButtonCall)
    {
        m_GenericPopup.Setup(title, message);
        m_GenericPopup.Open(yesButtonCall, noButtonCall);

        return m_GenericPopup;
    }

    /// <summary>
    /// Prepares the YesNoPopup with the specified message, opens it and returns it, and sets the action to be invoked when the user has chosen.
    /// Use this popup if you need to know when the user has chosen an option.
    /// </summary>
    public GenericPopup NewConfirmationPopup(string title, string message, string yesButtonTitle, string noButtonTitle, UnityAction yesButtonCall, UnityAction noButtonCall, Color yesColor, Color noColor)
    {
        m_GenericPopup.Setup(title, message, yesButtonTitle, noButtonTitle, yesColor, noColor);
        m_GenericPopup.Open(yesButtonCall, noButtonCall);

        return m_GenericPopup;
    }

    /// <summary>
    /// Setups up a story popup and displays it.
    /// </summary>
    public void NewStoryPopup(DB.StoryDB.BattleStory story, bool closeManually = false)
    {
        // Close runs first, which invokes any completion action still pending from the previous
        // story. It also resets the entry index to -1 so that Setup starts at entry 0.
        m_StoryPopup.Close();
        m_StoryPopup.Setup(story, closeManually);
    }

    public void NewStoryPopup(DB.StoryDB.BattleStory story, UnityAction completeCall)
    {
        m_StoryPopup.Close();
        // With zero entries, Continue would read entry index -1 on its first step. In that case
        // the popup stays closed and completeCall is never invoked.
        if (story.storyEntry.Length > 0)
        {
            m_StoryPopup.Setup(story, false, completeCall);
        }
        else
        {
            Debug.LogError(string.Format("PopupManager.NewStoryPopup: Story with ID {0} has no story entries.", story.ID));
        }
    }

    public void CloseStoryPopup()
    {
        m_StoryPopup.Close();
    }

    void Awake()
    {
        // The first instance to wake keeps the singleton. Later copies do not replace it.
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }
        // Every instance, not only the singleton, keeps its parent canvas alive across scene
        // loads.
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            DontDestroyOnLoad(canvas.gameObject);
        }
    }

    void OnDestroy()
    {
        // Clearing this lets the next Instance() call load the prefab again.
        s_Singleton = null;
    }
}
