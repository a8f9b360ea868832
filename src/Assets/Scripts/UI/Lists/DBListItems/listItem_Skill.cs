/*
 * Shows one skill of a character in a skill list: name, level reached out of the levels in its
 * tier, icon, lock state and the gem and coin cost of the next awakening. Setup first finds the
 * next unreached skill level, then the skill one awakening level below it, then applies the maxed,
 * unlocked and upgrade-available visuals in that order. The maxed step loads the awakening
 * crafting requirements that the gem progress and affordability checks read. Subclasses can
 * override the unlocked and upgrade-available visuals.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_Skill : MonoBehaviour
{
	public Material m_DesaturateMaterial;
	public Material m_OverlayMaterial;
	
	public Button m_Button;
	public Text m_NameText;
	public Text m_LevelLabel;
	public Text m_LevelText;
	public Text m_GemProgressText;
	public Image m_GemProgressMask;
	public Image m_GemProgressBar;
	public Image m_LockIcon;
	public Image m_ButtonImage;
	public SpriteSwapper m_GemIcon;
	public SpriteSwapper m_SkillIcon;
	public GameObject m_GemProgress;
	public GameObject m_UpgradeIcon;
	public GameObject m_UnlockLabel;
	public GameObject m_UpgradeLabel;
	public GameObject m_UpArrow;
	
	[System.NonSerialized] public Skill m_Skill;
	[System.NonSerialized] public Character m_Character;

	/// <summary>
	/// Next level of this skill the character has not reached, or the skill itself while locked.
	/// Null means the skill is maxed.
	/// </summary>
	protected Skill m_AwakenedSkill;
	protected Skill m_RequiredSkill;
	/// <summary>
	/// Cost of the next awakening, filled by SetupAwakenRequirements. Coins are summed over all
	/// soft-currency requirements, while the gem item and count come from the last valid item
	/// requirement.
	/// </summary>
	protected int m_CoinQuantityRequirement;
	protected int m_GemQuantityRequirement;
	protected Item m_GemItemRequirement;
	protected bool m_SkillMaxed;
	protected bool m_SkillUnlocked;
	protected bool m_IsAvailable;
	/// <summary>
	/// Levels reached and total levels in this skill's tier; both stay -1 until Setup runs.
	/// </summary>
	protected int m_SkillLevel = -1;
	protected int m_SkillLevelCount = -1;
	protected int m_RequiredSkillLevel = -1;
	protected int m_RequiredSkillLevelCount = -1;
	protected int m_AwakenedSkillCraftingID = -1;

	public bool IsAvailable
	{
		get
		{
			return m_IsAvailable;
		}
	}
	
	/// <summary>
	/// Public wrapper over the protected coin-and-gem check.
	/// </summary>
	public bool TutorialCanAffordUpgrade()
	{
		return CanAffordUpgrade();
	}

	/// <summary>
	/// A null skill hides the row and returns. Otherwise the skill is unlocked when the character's
	/// awakened level is at least the skill's awaken level.
	/// </summary>
	public void Setup(Character character, Skill skill)
	{
		m_Character = character;
		m_Skill = skill;
		
		if (m_Skill == null)
		{
			gameObject.SetActive(false);
			return;
		}
		
		gameObject.SetActive(true);
		
		m_SkillUnlocked = (m_Character.awakenedLevel >= m_Skill.awakenLevel);
		
		FindAwakenedSkill();
		
		// Maxed means no tier entry above the character's awakened level was found.
		m_SkillMaxed = m_AwakenedSkill == null;
		
		FindRequiredSkill();
		
		m_NameText.text = m_Skill.displayName.ToUpper();
		m_LevelText.text = string.Format("{0}/{1}", m_SkillLevel, m_SkillLevelCount);
		m_SkillIcon.SetSprite(ResourcePaths.PATH_SKILL_ICONS + m_Skill.img);
		m_GemIcon.myImg.material = null;
		
		SetSkillMaxed(m_SkillMaxed);
		SetSkillUnlocked(m_SkillUnlocked);
		// The upgrade shows as available only when the next level unlocks at exactly the next
		// awakening, for example a character at awakening 2 and a next level at 3. The maxed check
		// short-circuits first, so m_AwakenedSkill is never read when it is null.
		SetUpgradeAvailable(!m_SkillMaxed && m_AwakenedSkill.awakenLevel == m_Character.awakenedLevel + 1);
	}

	/// <summary>
	/// Shows owned gems against the requirement. For example, 3 owned of 5 gives the text 3/5 and a
	/// mask fill of 0.6. A gem absent from the user's items counts as 0.
	/// </summary>
	protected void UpdateGemProgress()
	{
		if (m_GemItemRequirement != null)
		{
			m_GemProgress.SetActive(true);
			
			Color color = ColorConstants.GetAffinityColor((DB.ClassDB.Affinity) m_GemItemRequirement.property);
			
			int gemCount = 0;
			
			if (BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID))
			{
				gemCount = BlitzHelper.currentUser.items[m_GemItemRequirement.ID];
			}
			
			m_GemProgressText.text = string.Format("{0}/{1}", gemCount, m_GemQuantityRequirement);
			m_GemProgressMask.fillAmount = (float) gemCount / m_GemQuantityRequirement;
			m_GemIcon.SetSprite(m_GemItemRequirement.img);
			UITintable.SetBaseColor(m_GemIcon.myImg, Color.white);
		}
		else
		{
			Debug.LogError(string.Format("listItem_Skill.SetupAwakenRequirements: Craft with ID {0} has no item requirement.\nCurrent Skill ID {1}\nCurrent Level{2}\nNext Skill ID {3}", m_AwakenedSkillCraftingID, m_Skill.id, m_SkillLevel, m_AwakenedSkill.id));
		}
	}

	/// <summary>
	/// Both labels start hidden in either state. Unlocked restores full color and hides the lock;
	/// locked desaturates and greys the icon and shows the lock, leaving the text colors unchanged.
	/// </summary>
	protected virtual void SetSkillUnlocked(bool unlocked)
	{
		m_UnlockLabel.SetActive(false);
		m_UpgradeLabel.SetActive(false);

		if (unlocked)
		{
			m_SkillIcon.myImg.material = null;
			
			UITintable.SetBaseColor(m_SkillIcon.myImg, Color.white);
			UITintable.SetBaseColor(m_NameText, ColorConstants.skillNameYellow);
			UITintable.SetBaseColor(m_LevelLabel, Color.white);
			UITintable.SetBaseColor(m_LevelText, Color.white);

			if (m_LockIcon != null)
			{
				m_LockIcon.gameObject.SetActive(false);
			}
		}
		else
		{
			m_SkillIcon.myImg.material = m_DesaturateMaterial;
			
			UITintable.SetBaseColor(m_SkillIcon.myImg, Color.grey);

			if (m_LockIcon != null)
			{
				m_LockIcon.gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Stores availability for IsAvailable and shows the gem progress only when available. The
	/// green, affinity-tinted look needs both availability and a known gem item; if coins or gems
	/// are short, the labels take the out-of-resources color.
	/// </summary>
	protected virtual void SetUpgradeAvailable(bool available)
	{
		m_IsAvailable = available;
		
		m_GemProgress.SetActive(m_IsAvailable);

		if (m_GemItemRequirement != null && m_IsAvailable)
		{
			m_ButtonImage.gameObject.SetActive(true);

			UITintable.SetBaseColor(m_UpgradeIcon.GetComponent<Image>(), ColorConstants.buttonGreen);
			UITintable.SetBaseColor(m_UpArrow.GetComponent<Image>(), ColorConstants.upgradeArrowGreen);
			UITintable.SetBaseColor(m_UpgradeLabel.GetComponent<Text>(), Color.white);
			UITintable.SetBaseColor(m_UnlockLabel.GetComponent<Text>(), Color.white);
			
			Color color = ColorConstants.GetAffinityColor((DB.ClassDB.Affinity) m_GemItemRequirement.property);
			
			UITintable.SetBaseColor(m_GemProgressBar, color);

			if (!CanAffordUpgrade())
			{
				UITintable.SetBaseColor(m_UpgradeLabel.GetComponent<Text>(), ColorConstants.outOfResources);
				UITintable.SetBaseColor(m_UnlockLabel.GetComponent<Text>(), ColorConstants.outOfResources);
			}
		}
		else
		{
			m_ButtonImage.gameObject.SetActive(false);

			UITintable.SetBaseColor(m_UpgradeIcon.GetComponent<Image>(), ColorConstants.buttonGrey);
			UITintable.SetBaseColor(m_UpArrow.GetComponent<Image>(), Color.grey);
			UITintable.SetBaseColor(m_UpgradeLabel.GetComponent<Text>(), Color.grey);
			UITintable.SetBaseColor(m_UnlockLabel.GetComponent<Text>(), Color.grey);
		}
	}

	protected bool CanAffordCoins()
	{
		return BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement, false);
	}

	/// <summary>
	/// Returns false when no gem item is known, so an upgrade without a gem requirement never
	/// counts as affordable.
	/// </summary>
	protected bool CanAffordGems()
	{
		if (m_GemItemRequirement == null)
		{
			return false;
		}

		return BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) && BlitzHelper.currentUser.items[m_GemItemRequirement.ID] >= m_GemQuantityRequirement;
	}

	protected bool CanAffordUpgrade()
	{
		return CanAffordCoins() && CanAffordGems();
	}
	
	/// <summary>
	/// Walks every level in this skill's tier. Levels at or below the character's awakened level
	/// add to m_SkillLevel, and among the rest the one with the lowest awaken level becomes
	/// m_AwakenedSkill. Example: tier awaken levels 0, 2, 4 with the character at 2 gives 2/3 and
	/// the awaken-4 entry as next. While locked, the skill itself is the target and m_SkillLevel
	/// stays 0.
	/// </summary>
	private void FindAwakenedSkill()
	{
		m_AwakenedSkill = null;
		m_SkillLevel = 0;
		m_SkillLevelCount = m_Character.rawSkills[m_Skill.skillID].Count;
		
		if (!m_SkillUnlocked)
		{
			m_AwakenedSkill = m_Skill;
			return;
		}
		
		for (int i = 0; i < m_SkillLevelCount; i++)
		{
			if (m_Character.rawSkills[m_Skill.skillID][i].awakenLevel > m_Character.awakenedLevel)
			{
				if (m_AwakenedSkill == null || m_Character.rawSkills[m_Skill.skillID][i].awakenLevel < m_AwakenedSkill.awakenLevel)
				{
					m_AwakenedSkill = Skill.FromStaticSkill(m_Character.rawSkills[m_Skill.skillID][i], m_Character);
				}
			}
			else
			{
				m_SkillLevel++;
			}
		}
	}
	
	/// <summary>
	/// Scans tiers in the dictionary's order for an entry one awakening level below the target.
	/// Within each tier, m_RequiredSkillLevel counts entries at or below that level. The scan stops
	/// at the first tier with a match, so the level values describe that tier; with no match they
	/// describe the last tier scanned and an error is logged.
	/// </summary>
	private void FindRequiredSkill()
	{
		m_RequiredSkill = null;
		m_RequiredSkillLevel = -1;
		m_RequiredSkillLevelCount = -1;
		
		if (m_AwakenedSkill == null)
		{
			return;
		}
		
		foreach (System.Collections.Generic.List<GSSkill> skillTier in m_Character.rawSkills.Values)
		{
			m_RequiredSkillLevelCount = skillTier.Count;
			m_RequiredSkillLevel = m_RequiredSkillLevelCount;
			
			for (int i = 0; i < m_RequiredSkillLevelCount; i++)
			{
				if (skillTier[i].awakenLevel > m_AwakenedSkill.awakenLevel - 1)
				{
					m_RequiredSkillLevel--;
				}
				
				if (skillTier[i].awakenLevel == m_AwakenedSkill.awakenLevel - 1)
				{
					m_RequiredSkill = Skill.FromStaticSkill(skillTier[i], m_Character);
				}
			}
			
			if (m_RequiredSkill != null)
			{
				break;
			}
		}
		
		if (m_RequiredSkill == null)
		{
			Debug.LogError("listItem_Skill.FindRequiredSkill: Cannot find a skill at awakening level " + (m_AwakenedSkill.awakenLevel - 1) + " on character " + m_Character.id + ".");
		}
	}
	
	/// <summary>
	/// A maxed skill only hides the gem progress. Otherwise the requirements must be loaded before
	/// UpdateGemProgress reads them.
	/// </summary>
	private void SetSkillMaxed(bool maxed)
	{
		if (maxed)
		{
			m_GemProgress.SetActive(false);
		}
		else
		{
			SetupAwakenRequirements();
			UpdateGemProgress();
		}
	}
	
	/// <summary>
	/// Looks up the crafting recipe for the character's next awakening level and sorts its
	/// requirements. Soft-currency entries add to the coin cost, item entries set the gem item and
	/// count, and any other type or key is logged as an error.
	/// </summary>
	private void SetupAwakenRequirements()
	{
		m_AwakenedSkillCraftingID = DB.AwakenDB.GetAwakeningCraftingID(m_Character.classID, m_Character.awakenedLevel + 1);
		m_CoinQuantityRequirement = 0;
		
		foreach (DB.CraftingDB.cRequirement craftRequirement in DB.CraftingDB.GetCraftingRequirement(m_AwakenedSkillCraftingID))
		{
			if (craftRequirement.craftingReqType == DB.CraftingDB.CURRENCY_CRAFTING_REQUIREMENT_TYPE)
			{
				if (craftRequirement.reqKey == CurrencyManager.SOFT_CURRENCY_TYPE)
				{
					m_CoinQuantityRequirement += craftRequirement.reqVal;
				}
				else
				{
					Debug.LogError(string.Format("listItem_Skill.Setup: Craft with ID {0} has a currency requirement with the unexpected reqKey {1}.", m_AwakenedSkillCraftingID, craftRequirement.reqKey));
				}
			}
			else if (craftRequirement.craftingReqType == DB.CraftingDB.ITEM_CRAFTING_REQUIREMENT_TYPE)
			{
				Item item = DB.ItemDB.GetItem(craftRequirement.reqKey);
				
				if (item == null)
				{
					Debug.LogError(string.Format("listItem_Skill.Setup: Craft with ID {0} has an item requirement with the invalid reqKey {1}.", m_AwakenedSkillCraftingID, craftRequirement.reqKey));
				}
				else
				{
					m_GemQuantityRequirement = craftRequirement.reqVal;
					m_GemItemRequirement = item;
				}
			}
			else
			{
				Debug.LogError(string.Format("listItem_Skill.Setup: Craft with ID {0} has a requirement with the unexpected type {1}.", m_AwakenedSkillCraftingID, craftRequirement.craftingReqType));
			}
		}
	}
}
