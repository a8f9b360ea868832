/*
 * Fills the hero skills submenu, with one list item per skill and each skill resolved to the
 * variant that matches the hero's awaken level. Clicking an item opens the skill info popup for
 * the character stored by the last Setup. The class also restricts or restores item interactivity
 * for the tutorial, and it closes the popup when disabled.
 */
using System.Collections.Generic;
using System;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_HeroSkills : MonoBehaviour
{
	[SerializeField] private SkillInfoPopup m_SkillInfoPopup;
	[SerializeField] private listItem_Skill[] m_SkillListItems = new listItem_Skill[0];
	/// <summary>
	/// Static, so every instance shares the last character passed to Setup, and the click listeners
	/// read it at click time.
	/// </summary>
	private static Character m_Character = null;

	public void Setup(Character character)
	{
		m_Character = character;
		SetupSkillListItems();

		if (!IntroTutorialManager.isTutorial)
		{
			StoryDB.DoTutorialStoryIfNotDone("Hero Skills", (() =>
				{
					// The Awakening story follows only once the user's level is strictly above the
					// awakening unlock level.
					if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero awakening"))
					{
						StoryDB.DoTutorialStoryIfNotDone("Awakening");
					}
				}));
		}

		// Reopens an already-open popup for the same hero so it shows fresh data, unless an
		// upgrade sequence is playing.
		if (m_SkillInfoPopup.gameObject.activeSelf && !m_SkillInfoPopup.m_PlayingUpgradeSequence && character.unitID == m_SkillInfoPopup.m_Character.unitID)
		{
			m_SkillInfoPopup.OpenPopup(character, m_SkillInfoPopup.m_Skill);
		}

		gameObject.SetActive(true);
	}

    // Return null if there are no skills upgradeable
	public listItem_Skill GetLevelableSkillListItem()
	{
	    if (m_SkillListItems == null) return null;

        foreach(listItem_Skill listItem_Skill in m_SkillListItems)
	    {
            if(listItem_Skill.IsAvailable)
                return listItem_Skill;
	    }

        return null;
	}

    public void TutorialUnlockSpecificSkill(string skillIDException)
    {
        for (int i = 0; i < m_SkillListItems.Length; i++)
        {
            // Every item except the one holding the named skill is desaturated and loses its
            // tutorial highlight type. Empty items are always locked.
            if (m_SkillListItems[i].m_Skill == null || m_SkillListItems[i].m_Skill.skillID != skillIDException)
			{
				m_SkillListItems[i].GetComponent<UITutorialStateHandler>().SetUIType(UITutorialStateHandler.UIType.UNSET);
                UIDesaturater.SetDesaturated(m_SkillListItems[i].gameObject, true);
            }
            else
			{
				UIDesaturater.SetDesaturated(m_SkillListItems[i].gameObject, false);
            }
        }
    }

	// allow all skill list items to show their tutorial highlighters
	public void ResetSkillTutorialStates()
	{
		for (int i = 0; i < m_SkillListItems.Length; i++)
		{
			m_SkillListItems[i].GetComponent<UITutorialStateHandler>().SetUIType(UITutorialStateHandler.UIType.HeroMenu_SkillListItem);
		}
	}

	private void SetupSkillListItems()
	{
		int skillItemsUsed = 0;

		// Each value holds one skill's variants across awaken levels. Once the slots run out, any
		// remaining skills are not shown.
		foreach(List<GSSkill> skills in m_Character.rawSkills.Values)
		{
			if (skillItemsUsed >= m_SkillListItems.Length)
			{
				break;
			}

			// Sort just in case the skills are not ordered by awaken level
			skills.Sort(delegate(GSSkill x, GSSkill y) {
				return x.awakenLevel.CompareTo (y.awakenLevel);
			});

			// First in the list is level 0, if we dont find any skill of the current awaken level, use level 0
			GSSkill skillData = skills.FindLast (delegate (GSSkill x) {
				return x.awakenLevel <= m_Character.awakenedLevel;
			});

			if (skillData == null)
			{
				skillData = skills [0];
			}

			Skill s = Skill.FromStaticSkill(skillData, m_Character);
			m_SkillListItems[skillItemsUsed].Setup(m_Character, s);

			skillItemsUsed++;
		}

		// Unused slots are set up with null so they show no skill.
		for (int i = skillItemsUsed; i < m_SkillListItems.Length; i++)
		{
			m_SkillListItems[i].Setup (null, null);
		}
	}

	private void Awake ()
	{
		for (int i = 0; i < m_SkillListItems.Length; i++)
		{
			// Copies the loop index so each listener captures its own item rather than the final
			// value of i.
			int index = i;
			m_SkillListItems [index].m_Button.onClick.AddListener (
				delegate {
					m_SkillInfoPopup.OpenPopup (m_Character, m_SkillListItems [index].m_Skill);
				});
		}
	}

	private void OnDisable ()
	{
		m_SkillInfoPopup.ButtonClosePopup();
	}
}
