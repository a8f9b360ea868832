/*
 * Fills the hero stats panel with formatted, rounded stats and the hero's quote, and starts the
 * Hero Stats tutorial story if it has not been done. When the panel closes, it tells an open hero
 * collections menu that its submenu has closed.
 */
using DB;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_HeroStats : GameMenu
{
	[SerializeField] public Text m_txtHp;
	[SerializeField] public Text m_txtDef;
	[SerializeField] public Text m_txtCrit;
	[SerializeField] public Text m_txtAtt;
	[SerializeField] public Text m_txtSpd;
	[SerializeField] public Text m_txtCritDmg;
	[SerializeField] public Text m_txtQuote;
	[SerializeField] public Text m_txtSkill;

	public void Setup(Character c)
	{
		m_txtHp.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.maxHP));
		m_txtDef.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.defenseRating));
		// Crit values are fractions shown with a percent sign; for example, 0.25 shows "25%".
		m_txtCrit.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.Crit * 100f)) + "%";
		m_txtCritDmg.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.CritDamage * 100f)) + "%";
		m_txtAtt.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.attackDamageBasic));
		m_txtSpd.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.Speed));
		m_txtSkill.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.skillPower));
		m_txtQuote.text = c.quote;

		StoryDB.DoTutorialStoryIfNotDone("Hero Stats");
	}

	public override void OnMenuClose ()
	{
		if (FindObjectOfType<menu_HeroCollections>() != null)
		{
			FindObjectOfType<menu_HeroCollections>().SubmenuClosed();
		}
	}
}
