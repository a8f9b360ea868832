/*
 * Builds a friend row by cloning a prefab loaded from Resources. It fills in the level text, a
 * portrait for the unit's class and the experience bar fill. It also keeps the level so that
 * callers can read it back through FriendLvl.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_Friend : MonoBehaviour
{
	// PRIVATE MEMBERS
	//------------------------------------
	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField] private Text m_TxtFriendLvl;
	[SerializeField] private ProgressBarBehaviour m_ExpBar;
	private int m_lvl;

	public static listItem_Friend Instantiate(Unit unitInfo, int friendLvl, float fProgress)
	{
		listItem_Friend c = MonoBehaviour.Instantiate<listItem_Friend>(Resources.Load<listItem_Friend>("UI/ListItems/listItem_Friend"));
		c.m_TxtFriendLvl.text = friendLvl.ToString();
		GSCharacter playerCharacter = GSCharacter.ByClassID(unitInfo.classID);
		c.m_CharacterPortrait.Initialize(playerCharacter);
		c.m_ExpBar.SetCurrentFill(fProgress);
		c.m_lvl = friendLvl;
		return c;
	}
	
	// ACESSSORS
	//------------------------------------
	
	public int FriendLvl																					{ get { return m_lvl;} }
}
