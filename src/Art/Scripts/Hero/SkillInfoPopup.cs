/*
 * Shows a hero skill's details in a popup and drives unlocking or upgrading it, extending the
 * list-item base class. OpenPopup hides any pet-info panel, animates the window in and runs the
 * base Setup. It then shows one of three label layouts: maxed, unlocked or locked.
 * ButtonUpgradeSkill checks gems and coins, sends a craft request to the server and starts the
 * unlock or upgrade animation right away. The server response only refreshes gem progress and
 * raises the static onHeroSkillLeveled event. ShowUpgradedValues reopens the popup with the data
 * for the next awaken level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DB;

 /// <summary>
 /// Hero skill info popup window.
 /// </summary>
public class SkillInfoPopup : listItem_Skill
{
	/// <summary>
	/// The event is static, so a subscriber hears upgrades from any popup instance; OnSkillUpgraded
	/// always passes 1.
	/// </summary>
	public delegate void heroSkillLeveled(int count);
	public static event heroSkillLeveled onHeroSkillLeveled;

	public Text m_DescriptionText				= null;
	public Text m_CooldownText					= null;
	public Text m_NextLevelText					= null;
	public Text m_GemInstructionText			= null;
	public Text m_CostText						= null;
	public Text m_RequiredLevelText				= null;

	public Image m_CostIcon						= null;

	public GameObject m_FirstLevelLabel			= null;
	public GameObject m_NextLevelLabel			= null;
	public GameObject m_MaxLevelLabel			= null;
	public GameObject m_RequiredLevelPanel		= null;

	public Spine.Unity.SkeletonGraphic m_LockedSkeletionGraphic		= null;
	public UIAnimationSequence m_UnlockAnimationSequence			= null;
	public UIAnimationSequence m_UpgradeAnimationSequence			= null;

	public bool tutSkillIsUpgraded = false; // used for tutorial logic

	// used by the tutorial to freeze the sequence until it's time to resume
	[NonSerialized]
	public bool m_PlayingUpgradeSequence = false;

	/// <summary>
	/// Opens the Skill Info Popup.
	/// </summary>
	/// <param name="character">The Character the skill belongs to.</param>
	/// <param name="skill">The Skill.</param>
	public void OpenPopup(Character character, Skill skill)
	{
		// Cleared on every open; only PlayUpgradeSequence sets it back to true.
		m_PlayingUpgradeSequence = false;

		// FindObjectOfType returns one active submenu_PetInfo or null, and that panel is hidden
		// before this popup zooms in.
		var petInfo = FindObjectOfType<submenu_PetInfo>();
		if (petInfo != null)
		{
			petInfo.HidePanel();
		}

		ZoopAnimation.StartZoop(gameObject, true, null);

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);

		// Called before the branches below, which read inherited state such as m_SkillMaxed,
		// m_SkillUnlocked, m_AwakenedSkill and m_GemItemRequirement.
		Setup(character, skill);

		m_DescriptionText.text = skill.description;
		m_CooldownText.text = string.Format("Cooldown: {0} Turns", skill.cooldown);

		// Skipping the Idle reset while the unlock sequence plays lets a reopen leave that
		// animation running.
		if (!m_UnlockAnimationSequence.IsPlaying())
		{
			m_LockedSkeletionGraphic.AnimationState.SetAnimation(0, "Idle", loop: false);
		}

		// Maxed hides the upgrade button and gem text, unlocked shows the next-level description,
		// and locked shows the first-level label with a looping locked animation.
		if (m_SkillMaxed)
		{
			m_Button.gameObject.SetActive(false);
			m_NextLevelText.gameObject.SetActive(false);
			m_FirstLevelLabel.SetActive(false);
			m_NextLevelLabel.SetActive(false);
			m_MaxLevelLabel.SetActive(true);
			m_GemInstructionText.gameObject.SetActive(false);
		}
		else if (m_SkillUnlocked)
		{
			m_NextLevelText.text = m_AwakenedSkill.upgradeDescription;
			m_NextLevelText.gameObject.SetActive(true);
			m_FirstLevelLabel.SetActive(false);
			m_NextLevelLabel.SetActive(true);
			m_MaxLevelLabel.SetActive(false);
			m_GemInstructionText.gameObject.SetActive(true);
		}
		else
		{
			m_NextLevelText.gameObject.SetActive(false);
			m_FirstLevelLabel.SetActive(true);
			m_NextLevelLabel.SetActive(false);
			m_MaxLevelLabel.SetActive(false);
			m_GemInstructionText.gameObject.SetActive(true);

			m_LockedSkeletionGraphic.AnimationState.SetAnimation(0, "Skill_Locked", loop: true);
		}

		// With no gem requirement, the instruction and cost texts keep whatever they showed last.
		if (m_GemItemRequirement != null)
		{
			m_GemInstructionText.text = string.Format("Collect {0}s", m_GemItemRequirement.name);
			m_CostText.text = GameUtil.FormatNumber(m_CoinQuantityRequirement);
		}
	}

	/// <summary>
	/// Shows the upgraded values.
	/// </summary>
	public void ShowUpgradedValues()
	{
		if (m_Character == null) { return; }

		// Sort works in place on the character's own list, so Find returns the lowest awaken level
		// above the current one; levels [2,0,1] at current 0 sort to [0,1,2] and yield 1.
		List<GSSkill> staticSkillsByID = m_Character.rawSkills[m_Skill.skillID];
		staticSkillsByID.Sort(delegate (GSSkill x, GSSkill y) { return x.awakenLevel.CompareTo(y.awakenLevel); } );
		GSSkill nextLevelSkill = staticSkillsByID.Find((x) => x.awakenLevel > m_Skill.awakenLevel);

		// When the skill is maxed (no higher level) or still locked, the lowest level is shown
		// instead.
		if (nextLevelSkill == null || !m_SkillUnlocked)
		{
			nextLevelSkill = staticSkillsByID[0];
		}

		Skill upgradedSkill = Skill.FromStaticSkill(nextLevelSkill, m_Character, -1);
		OpenPopup(m_Character, upgradedSkill);
	}

	/// <summary>
	/// Plays the unlock or upgrade animation sequence.
	/// </summary>
	public void PlayUpgradeSequence()
	{
		m_PlayingUpgradeSequence = true;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_skill_upgrade", false);

		// A locked skill is marked unlocked before its unlock animation plays, which switches the
		// unlock and upgrade labels.
		if (m_SkillUnlocked)
		{
			m_UpgradeAnimationSequence.Play();
		}
		else
		{
			SetSkillUnlocked(true);
			m_UnlockAnimationSequence.Play();
		}
	}

	public void ButtonClosePopup()
	{
		// The back sound plays only while the popup is active, but the zoom-out always starts.
		if (isActiveAndEnabled)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
		}

		ZoopAnimation.StartZoop(gameObject, false, null);
	}

	private bool CanUpgrade()
	{
		// Coins are checked first, then gems; a gem ID missing from the user's items counts as not
		// enough.
		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement, true)) { return false; }

		if (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) || BlitzHelper.currentUser.items[m_GemItemRequirement.ID] < m_GemQuantityRequirement)
		{
			return false;
		}

		return true;
	}

	public void ButtonUpgradeSkill()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// Set before any check, so the tutorial flag is true even when the attempt stops for lack
		// of gems or coins.
		tutSkillIsUpgraded = true;

		// Short on gems shows a tooltip; short on coins returns with no message.
		if (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) || BlitzHelper.currentUser.items[m_GemItemRequirement.ID] < m_GemQuantityRequirement)
		{
			var tooltipRegular = new GSTooltip();
			tooltipRegular.headerText = "Not Enough " + m_GemItemRequirement.name + "s";
			tooltipRegular.infoText = "Find them in the arena or sometimes out in the world!";
			tooltipRegular.image = m_GemItemRequirement.img;
			Tooltip.Get().OpenTooltip(tooltipRegular);
			return;
		} 

		//Crafting I am using to Level Skills
		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement, true)) { return; }

		// A non-interactable button sends no further clicks, so a second request cannot go out
		// from this button.
		m_Button.interactable = false;
		ServerManager.Instance.SendMSG_villageCraft(m_AwakenedSkillCraftingID, "skillUpgrade", m_Character.unitID, (ServerObjects.ServerObj_Response response) =>
		{
			OnSkillUpgraded(response);
		});

		// The animation starts as soon as the request is sent, not when the response arrives.
		PlayUpgradeSequence();
	}

	protected override void SetSkillUnlocked(bool unlocked)
	{
		base.SetSkillUnlocked(unlocked);

		m_NameText.SetBaseColor(Color.white);
		m_LevelLabel.SetBaseColor(Color.white);
		m_LevelText.SetBaseColor(Color.white);

		m_UnlockLabel.SetActive(!unlocked);
		m_UpgradeLabel.SetActive(unlocked);
	}

	/// <summary>
	/// m_IsAvailable is stored before the UI below reads it.
	/// </summary>
	protected override void SetUpgradeAvailable(bool available)
	{
		m_IsAvailable = available;

		m_GemProgress.SetActive(available);
		// The required-level panel shows only when an upgrade isn't available and the skill isn't
		// maxed; a maxed skill shows neither the panel nor the button.
		m_RequiredLevelPanel.SetActive(!available && !m_SkillMaxed);
		m_Button.gameObject.SetActive(available);

		if (m_IsAvailable)
		{
			// Coin shortage only tints the cost, and gem shortage only desaturates the button; the
			// button stays interactable in both cases.
			m_CostText.SetBaseColor(CanAffordCoins() ? Color.white : ColorConstants.outOfResources);
			Color affinityColor = ColorConstants.GetAffinityColor((ClassDB.Affinity)m_GemItemRequirement.property);
			m_GemProgressBar.SetBaseColor(affinityColor);

			m_Button.interactable = m_IsAvailable;
			m_Button.gameObject.SetDesaturated(!m_IsAvailable || !CanAffordGems());
		}
		else if (!m_SkillMaxed)
		{
			// With the required skill at level 2 of 5, the text ends "Level 2/5".
			m_RequiredLevelText.text = string.Concat(
				"Upgrade Requires\nSkill: <color=#FFEB70FF>",
				m_RequiredSkill.displayName.ToUpper(),
				"</color> Level ",
				m_RequiredSkillLevel,
				"/",
				m_RequiredSkillLevelCount);
		}
	}

	private void OnSkillUpgraded(ServerObjects.ServerObj_Response response)
	{
		UpdateGemProgress();

		// Null when nothing has subscribed.
		if(onHeroSkillLeveled != null)
		{
			onHeroSkillLeveled(1);
		}
	}
}
