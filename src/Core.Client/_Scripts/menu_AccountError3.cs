/*
 * Shows a one-button error dialog; confirming asks the LoginManager given to Setup to create a new
 * user and hides the dialog.
 */
using UnityEngine;

public class menu_AccountError3 : MonoBehaviour
{
	private LoginManager m_Parent;

	public menu_AccountError3() : base()
	{
	}

	public void Setup(LoginManager parent)
	{
		this.m_Parent = parent;
		base.gameObject.SetActive(true);
	}

	public void ButtonOk()
	{
		this.m_Parent.CreateNewUser();
		base.gameObject.SetActive(false);
	}
}
