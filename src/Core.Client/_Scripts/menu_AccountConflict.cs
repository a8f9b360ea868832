/*
 * Fills and shows the account conflict dialog. It compares the linked account's name and level
 * with the local user's and warns that local progress will be lost. With no current user it shows
 * level 0 and a blank name.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class menu_AccountConflict : GameMenu
{
	public Text m_TxtDesc;

	public Text m_TxtHeader;

	public Button m_ButtLocal;

	public Button m_ButtRemote;

	private bool isChecking;

	public menu_AccountConflict() : base()
	{
	}

	public void Setup(AccountConflictObj conflictObj)
	{
		int localLevel = (BlitzHelper.currentUser == null) ? 0 : BlitzHelper.currentUser.GetLevel();
		// A single space stands in for the name when there is no current user.
		string localName = (BlitzHelper.currentUser == null) ? " " : BlitzHelper.currentUser.GetUsername();
		Debug.LogWarning("[SOCIAL CONF MENU]: locLvl " + localLevel, null);
		Debug.LogWarning("[SOCIAL CONF MENU]: locName " + localName, null);
		Debug.LogWarning("[SOCIAL CONF MENU]: confName " + conflictObj.username, null);
		Debug.LogWarning("[SOCIAL CONF MENU]: confLvl " + conflictObj.level, null);
		// Rich-text color tags highlight the found account in green and the local account in a
		// muted color.
		this.m_TxtDesc.text = string.Concat(new object[]
		{
			"account found: <color=#00cc00> ",
			conflictObj.username,
			", lvl: ",
			conflictObj.level,
			"</color> \n Do you want to load this game instead? \n Local progress will be lost <color=#666633>( ",
			localName,
			", level: ",
			localLevel,
			")</color>"
		});
		base.gameObject.SetActive(true);
	}
}
