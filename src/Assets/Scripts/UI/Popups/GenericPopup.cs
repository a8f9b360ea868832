/// <summary>
/// A modal popup with a title, a message and up to three buttons: okay, yes and no. A Setup
/// overload first calls Close, which hides every button and removes all listeners. It then fills in
/// the texts and colors and makes each button close the popup when clicked. An Open overload must
/// follow; it shows the matching buttons, attaches the caller's callbacks and activates the object.
/// Game time is paused while the popup is enabled and resumed when it is disabled.
/// </summary>
public class GenericPopup : UnityEngine.MonoBehaviour {

    public UnityEngine.UI.Text m_TitleText;
    public UnityEngine.UI.Text m_MessageText;

    public UnityEngine.UI.Button m_OkayButton;
    public UnityEngine.UI.Button m_YesButton;
    public UnityEngine.UI.Button m_NoButton;

    public UnityEngine.GameObject m_OkayButtonParent;
    public UnityEngine.GameObject m_YesButtonParent;
    public UnityEngine.GameObject m_NoButtonParent;

    public UnityEngine.UI.Text m_YesText;
    public UnityEngine.UI.Text m_NoText;
    public UnityEngine.UI.Text m_OkayText;

    public UnityEngine.UI.Image m_YesImage;
    public UnityEngine.UI.Image m_NoImage;
    public UnityEngine.UI.Image m_OkayImage;

    public void Setup( string title, string message ) {
        // Default labels with all three buttons blue; which buttons appear is decided only by the
        // Open overload used.
        Setup( title, message, "Yes", "No", "Okay", ColorConstants.buttonBlue, ColorConstants.buttonBlue, ColorConstants.buttonBlue );
    }

    public void Setup( string title, string message, string yesButtonTitle, string noButtonTitle, UnityEngine.Color yesColor, UnityEngine.Color noColor ) {
        // The okay label is null, which suits the yes/no Open overloads.
        Setup( title, message, yesButtonTitle, noButtonTitle, null, yesColor, noColor, ColorConstants.buttonBlue );
    }

    public void Setup( string title, string message, string okayButtonTitle, UnityEngine.Color okayColor ) {
        Setup( title, message, null, null, okayButtonTitle, ColorConstants.buttonBlue, ColorConstants.buttonBlue, okayColor );
    }

    public void Setup( string title, string message, string yesButtonTitle, string noButtonTitle, string okayButtonTitle, UnityEngine.Color yesColor, UnityEngine.Color noColor, UnityEngine.Color okayColor ) {
        // Closing first removes any listeners from a previous use, so callbacks do not pile up
        // across popups.
        Close();
        UnityEngine.Debug.LogWarning( "Popup shown.  Title: \"" + title + "\"  Message: \"" + message + "\"", null );

        m_TitleText.text = title;
        m_MessageText.text = message;

        m_YesText.text = yesButtonTitle;
        m_NoText.text = noButtonTitle;
        m_OkayText.text = okayButtonTitle;

        // These close listeners are added before any Open callback, and Close removes them, so
        // each Setup and Open cycle has exactly one of each.
        m_OkayButton.onClick.AddListener( () => Close() );
        m_YesButton.onClick.AddListener( () => Close() );
        m_NoButton.onClick.AddListener( () => Close() );

        m_YesImage.color = yesColor;
        m_NoImage.color = noColor;
        m_OkayImage.color = okayColor;
    }

    public void Open() {
        // Shows only the okay button; yes and no stay hidden from the Close in Setup.
        m_OkayButtonParent.SetActive( true );
		gameObject.SetActive( true );
		m_OkayButton.Select();
	}

	public void Open( UnityEngine.Events.UnityAction okayButtonCall ) {
        m_OkayButtonParent.SetActive( true );
		m_OkayButton.onClick.AddListener(okayButtonCall);
		gameObject.SetActive (true);
        m_OkayButton.Select();
	}

	public void Open( UnityEngine.Events.UnityAction<bool> boolCall) {
        m_YesButtonParent.SetActive( true );
        m_NoButtonParent.SetActive( true );

        // Yes reports true and no reports false to the same callback.
        m_YesButton.onClick.AddListener(() => boolCall(true));
		m_NoButton.onClick.AddListener(() => boolCall(false));
		
		gameObject.SetActive(true);
        m_YesButton.Select();
	}

	public void Open( UnityEngine.Events.UnityAction yesCall, UnityEngine.Events.UnityAction noCall) {
        m_YesButtonParent.SetActive( true );
        m_NoButtonParent.SetActive( true );

        m_YesButton.onClick.AddListener(yesCall);
		m_NoButton.onClick.AddListener(noCall);
		
		gameObject.SetActive(true);
        m_YesButton.Select();
	}

    public void Close() {
        // Deactivating triggers OnDisable, which resumes time. The rest resets the popup to the
        // state Setup expects.
        gameObject.SetActive( false );
        m_MessageText.text = string.Empty;
        m_TitleText.text = string.Empty;

        m_OkayButtonParent.SetActive( false );
        m_YesButtonParent.SetActive( false );
        m_NoButtonParent.SetActive( false );

        m_OkayButton.onClick.RemoveAllListeners();
        m_YesButton.onClick.RemoveAllListeners();
        m_NoButton.onClick.RemoveAllListeners();
    }

    private void OnEnable() {
        // TimeScaleManager.Get can return null, in which case enabling the popup does not pause
        // anything.
        if ( Core.TimeScaleManager.Get() != null ) {
            Core.TimeScaleManager.Get().Pause();
        }
    }

    private void OnDisable() {
        if ( Core.TimeScaleManager.Get() != null ) {
            Core.TimeScaleManager.Get().UnPause();
        }
    }
}
