/*
 * Fills a hero info panel with the character's combat stats as plain rounded numbers. When the
 * panel closes, it tells an open hero collections menu that its submenu has closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class subMenu_HeroInfo : GameMenu
{
	[SerializeField] public Text m_txtHp;
	[SerializeField] public Text m_txtDef;
	[SerializeField] public Text m_txtCrit;
	[SerializeField] public Text m_txtPen;
	[SerializeField] public Text m_txtAtt;
	[SerializeField] public Text m_txtSpd;
	[SerializeField] public Text m_txtCritDmg;
	[SerializeField] public Text m_txtSpecial;
	[SerializeField] public Text m_txtStory;

	public void Setup (Character c)
	{
		// Crit and crit damage are fractions shown as percentages; for example, 0.25 becomes 25.
		int critInt = Mathf.RoundToInt(c.Crit * 100f);
		int critDmgInt = Mathf.RoundToInt(c.CritDamage * 100f);

		m_txtHp.text = "" + Mathf.RoundToInt(c.maxHP);
		m_txtDef.text = "" + Mathf.RoundToInt(c.defenseRating).ToString();
		m_txtCrit.text = "" + critInt;
		// Penetration and special always display 0.
		m_txtPen.text = "" + 0;
		m_txtAtt.text = "" + c.damage;
		m_txtSpd.text = "" + c.Speed;
		m_txtCritDmg.text = "" + critDmgInt;
		m_txtSpecial.text = "" + 0;
	}

	public override void OnMenuClose ()
	{
		if (FindObjectOfType<menu_HeroCollections>() != null)
		{
			FindObjectOfType<menu_HeroCollections>().SubmenuClosed();
		}
	}
}
