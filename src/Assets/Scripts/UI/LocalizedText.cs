/// <summary>
/// On Start, sets this object's Text to the localized string for textID in Settings.language. The
/// text is not refreshed after that, so later language changes are not applied.
/// </summary>
public class LocalizedText : UnityEngine.MonoBehaviour {
    public string textID;

    private UnityEngine.UI.Text txt;

    private void Start() {
        txt = GetComponent<UnityEngine.UI.Text>();
        setText();
    }

    private void setText() {
        string str = DB.LocTextDB.getLocText( textID, Settings.language );
        if ( txt != null ) {
            txt.text = str;
        }
    }
}
