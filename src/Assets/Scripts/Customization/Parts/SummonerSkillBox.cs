/*
 * Fills one skill panel from a Skill: its name and description go to the two labels, and the icon
 * loads from the skill icon folder plus the skill's img name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SummonerSkillBox : MonoBehaviour
{
    [SerializeField]
    Text m_TxtSkillName;
    [SerializeField]
    Text m_TxtSkillDesc;
    [SerializeField]
    SpriteSwapper m_SkillImage;			

	public void Setup ( Skill aSkill )
	{
		m_TxtSkillName.text = aSkill.displayName;
		m_TxtSkillDesc.text = aSkill.description;

		m_SkillImage.SetSprite(ResourcePaths.PATH_SKILL_ICONS + aSkill.img, true);
	}
}
