/*
 * Creates a compact PvP list entry from a Resources prefab and fills its portrait, level and
 * rounded power from a Character. The health bar and its fill are set separately after creation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class listItem_UnitPvp : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortrait;

	[SerializeField]
	private Text levelText;

	[SerializeField]
	private Text powerText;

	[SerializeField]
	private GameObject healthBar;

	[SerializeField]
	private Image progressBar;

	public listItem_UnitPvp() : base()
	{
	}

	public static listItem_UnitPvp Instantiate(Character unitInfo)
	{
		listItem_UnitPvp item = UnityEngine.Object.Instantiate<listItem_UnitPvp>(Resources.Load<listItem_UnitPvp>(ResourcePaths.LISTITEM_UNITPVP_RESOURCES_PATH));
		GSCharacter character = GSCharacter.ByClassID(unitInfo.classID);
		item.m_CharacterPortrait.Initialize(character);
		item.levelText.text = string.Format("LEVEL {0}", unitInfo.level);
		item.powerText.text = Mathf.RoundToInt(unitInfo.displayPower).ToString();
		return item;
	}

	public void SetPreferredHeight(float preferredHeight)
	{
		// Needs a LayoutElement on the same object to set the height the parent layout uses.
		base.GetComponent<LayoutElement>().preferredHeight = preferredHeight;
	}

	public void ShowHealthbar(bool shouldShowHealthbar)
	{
		this.healthBar.gameObject.SetActive(shouldShowHealthbar);
	}

	public void SetHealth(float health)
	{
		// Image.fillAmount works in the 0..1 range, so health is a fraction, such as 0.25 for a
		// quarter.
		this.progressBar.fillAmount = health;
	}
}
