/*
 * Lets the player edit the account name. The save button stays enabled only while the typed name
 * passes every check in GetNameErrors. On save the name goes to the server, and on success the
 * local user and village display are updated, the callback is called with true and the menu
 * closes. Setup calls the callback only if it was registered first, so SetNameChangeCallback has
 * to be called before Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class menu_AccountName : GameMenu {

	public InputField txtInputName;
	public Button buttSave;
	public Button buttClose;
	private System.Action<bool> nameChangeCallBack;

    /// <summary>
    /// Passes only names of 4 to 12 characters drawn from Hangul syllables, ASCII letters, digits,
    /// space, square brackets and dot, with no two spaces in a row and no case-insensitive "user "
    /// at the start; "ab  cd" fails on the double space.
    /// </summary>
    private bool validate(string name) {
		Regex patten = new Regex(@"(?!(?i)user\ )(?:(?!.*[ ]{2}))^[가-힣A-Za-z0-9 \[\]\.]{4,12}$");
		MatchCollection matches = patten.Matches(name);

		return matches.Count > 0;
	}

	public void InputDone()
	{
		string errors = GetNameErrors();
		if(errors == null) {
			buttSave.interactable = true;
		} else {
			buttSave.interactable = false;
			PopupManager.Instance().NewOkayPopup("Invalid Name", errors);
		}
	}

	public void InputChanged()
	{
		// The red tint reflects only the regex, while the save button also needs the length and
		// profanity checks to pass.
		txtInputName.textComponent.color = validate(txtInputName.text) ? Color.white : Color.red;

		string errors = GetNameErrors();
		if(errors == null) {
			buttSave.interactable = true;
		} else {
			buttSave.interactable = false;
		}
	}

	public void SetNameChangeCallback(System.Action<bool> nameChangeCallBack){
		this.nameChangeCallBack = nameChangeCallBack;
	}

	/// <summary>
	/// A non-closable menu starts with an empty field and a closable one with the current name;
	/// save stays off until an edit passes GetNameErrors.
	/// </summary>
	public void Setup(bool isClosable = true){
		if(!isClosable){
			txtInputName.text = string.Empty;
		}else{
			txtInputName.text = BlitzHelper.currentUser.GetUsername();
		}
		buttSave.interactable = false;
		buttClose.interactable = isClosable;
		if(isClosable){
			closeOnOutsideTap = true;
		}
		if(nameChangeCallBack != null){
			nameChangeCallBack(true);
		}
		// focus, select, and display keyboard
		txtInputName.Select();
		txtInputName.ActivateInputField();
	}

	public void ButtonSave()
	{
		LoadingManager.Instance.EnableInputBlocker();
		ServerManager.Instance.SendMSG_changeAccountName(txtInputName.text, (ServerObjects.ServerObj_Response resp) => {
			// The blocker is lifted before either branch, so a rejected name still leaves the menu
			// usable.
			LoadingManager.Instance.DisableInputBlocker();
			if(resp.error != null){
				PopupManager.Instance().NewOkayPopup("Invalid Name", "Invalid Name");
			} else {
				BlitzHelper.currentUser.SetUsername(txtInputName.text);
				VillageManager.Instance.m_villageMain.UsernameChanged();

				if(nameChangeCallBack != null) {
					nameChangeCallBack(true);
				}

				CloseMenu();
			}
		});
	}

	/// <summary>
	/// Runs the checks in order and returns the first message, or null when all pass: "abc" is too
	/// short, a 13-character name is too long, "abcd!" has invalid characters, and only a name that
	/// passes these reaches the profanity filter.
	/// </summary>
	string GetNameErrors()
	{
		if(string.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length < 4){
			return "Name is too short (needs to be 4 characters or longer).";
		}
		else if (string.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length > 12){
			return "Name is too long (needs to be 12 characters or fewer).";
		}
		else if (!validate (txtInputName.text)) {
			return "Name contains invalid characters.";
		}
		else if (BadwordsFilter.ContainsBadWords (txtInputName.text)) {
			return "Name contains profanity.";
		}

		return null;
	}
}
