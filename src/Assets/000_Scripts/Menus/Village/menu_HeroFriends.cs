/*
 * Fills a scroll list with the other heroes the user owns that have friendship progress with a
 * given hero, highest friendship level first, and shows that hero's friendship skill if it has
 * one. Setup clears the previous content first, so it can be called again for another character.
 * Closing the menu notifies the hero collections menu.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class menu_HeroFriends : GameMenu 
{
	public ScrollBox friendList;
	[SerializeField] SpriteSwapper m_SkillImg;
	[SerializeField] Text m_TxtFriendSkillName;
	[SerializeField] Text m_TxtFriendSkillDesc;


	public void Setup(Character c)
	{
		friendList.Clear();
		m_SkillImg.gameObject.SetActive(false);
		m_TxtFriendSkillName.text = string.Empty;
		m_TxtFriendSkillDesc.text = string.Empty;

		List<listItem_Friend> tempList = new List<listItem_Friend>();
		var heroCharCollection = BlitzHelper.currentUser.units;

		foreach (int key in heroCharCollection.Keys)
		{
			// Any owned unit with the same class ID as the shown hero is skipped, so a hero never
			// lists itself.
			if (heroCharCollection[key].classID == c.classID)
				continue;

			int friendLvl = BlitzHelper.currentUser.GetFriendshipLevel(c.classID, heroCharCollection[key].classID);
			if (friendLvl >= 0)
			{
				float pctToNext = BlitzHelper.currentUser.GetFriendshipPctToNext(c.classID, heroCharCollection[key].classID);
				// A friend is listed only at level 1 or above, or at level 0 with some progress.
				// For example, level 0 with 0.0 progress is left out, and a negative level is
				// never listed.
				if (friendLvl >= 1 || pctToNext > 0.0f)
				{
					var listItem = listItem_Friend.Instantiate(new Unit(0, heroCharCollection[key].classID, 1, 0, 1, "temp", new Dictionary<int, int>()), friendLvl, pctToNext);
					tempList.Add(listItem);
				}
			}
		}
		
		// sort list
		if (tempList.Count > 0)
		{
			// OrderByDescending is a stable sort, so friends with equal levels keep the order in
			// which the units dictionary enumerated them.
			tempList = tempList.OrderByDescending(a => a.FriendLvl).ToList();
			foreach (var item in tempList)
			{
				friendList.AddItem(item.GetComponent<RectTransform>());
			}
		}

		Skill curSkill = c.friendshipSkill;
		if (curSkill != null)
		{
			m_TxtFriendSkillName.text = curSkill.displayName.ToUpper();
			m_TxtFriendSkillDesc.text = curSkill.description;
			m_SkillImg.gameObject.SetActive(true);
			m_SkillImg.SetSprite(ResourcePaths.PATH_SKILL_ICONS + curSkill.img, false);
		}

		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Friends");
	}

	public override void OnMenuClose()
	{
		// Relies on a menu_HeroCollections being present in the scene when this submenu closes.
		FindObjectOfType<menu_HeroCollections>().SubmenuClosed();
	}
}
