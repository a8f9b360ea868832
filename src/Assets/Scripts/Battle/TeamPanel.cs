/*
 * Shows a detail panel for one battle character. SetupPanel fills in the portrait, name, race,
 * affinity, stats, status bar and skill list, along with a strong/weak indicator measured against
 * the active hero. Select and Deselect grow or shrink the main panel with ZoopAnimation. A skill
 * info popup can be opened for the shown character or for another one. In the second case the
 * shown character is remembered, and closing the popup switches the panel back to it. Cleanse
 * previews are passed straight on to the status bar.
 */
#pragma warning disable 0642

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


public class TeamPanel : MonoBehaviour {

	private enum AnimationState {
		Selected,
		MoreInfo,
		Small
	}

	private static readonly float ANIMATION_DURATION;
	private static readonly float FIRST_FADE_DURATION = 0.25f;
	private static readonly float LAST_FADE_DURATION = 0.5f;

	private static readonly float SWIPE_DELTA_MINIMUM = 5f;

	public GameObject mainPanel;

	public SpriteSwapper heroImage;
	public SpriteSwapper affinityIcon;
	public Text nameText;
	public Text description;

	public Image raceIcon;

	public DMStrongWeakIndicators strongWeakIndicators;

	public Text hpText;
	public Text attackText;
	public Text powerText;

	public GameObject skillPrefab;
	public GameObject dividerPrefab;

	public Transform skillContainer;
	public GameObject skillInfoPopup;
	public GameObject closeSkillInfoPopup;

	public DMStatusBar m_StatusBar;
	public TooltipButton m_PropertyTooltip;


	[System.NonSerialized]
	public bool isBoss = false;
	[System.NonSerialized]
	public BattleCharacter battleCharacter;
	/// <summary>
	/// Rebuilt each time the panel switches to a new character.
	/// </summary>
	private List<TeamPanelSkill> teamPanelSkills;

	/// <summary>
	/// The character to switch back to when the info popup closes; null means there is nothing to
	/// restore.
	/// </summary>
	private BattleCharacter rememberedBattleCharacter;


	private AnimationState animationState = AnimationState.Small;

	/// <summary>
	/// Cached sprite paths, so the same image is not loaded again when consecutive characters share
	/// it.
	/// </summary>
	private string currentHeroImagePath;
	private string currentAffinityPath;


	public void ClearPotentialCleanse ()
	{
		m_StatusBar.ClearPotentialCleanse ();
	}

	public void DisplayPotentialCleanse (List<Effect> potentiallyRemovedEffects)
	{
		m_StatusBar.DisplayPotentialCleanse (potentiallyRemovedEffects);
	}

	public void Select (BattleCharacter battleCharacter)
	{
		SetupPanel (battleCharacter);
		ZoopAnimation.StartZoop (mainPanel, true);
	}

	public void Deselect ()
	{
		ZoopAnimation.StartZoop (mainPanel, false);
	}

	public void ButtonShowMoreInfo ()
	{
		// The same button toggles the popup: it closes if already open.
		if (closeSkillInfoPopup.activeSelf) {
			ButtonHideMoreInfo ();
		} else {
			// Opening for the current character means that closing should not switch characters.
			rememberedBattleCharacter = null;
			closeSkillInfoPopup.SetActive (true);
			ZoopAnimation.StartZoop (skillInfoPopup, true);
		}
	}

	public void ButtonShowMoreInfo (BattleCharacter battleCharacterToSelect)
	{
		// For another character, the main panel shrinks first, and only when that finishes are the
		// new character selected and the popup opened.
		if (battleCharacter != battleCharacterToSelect) {
			rememberedBattleCharacter = battleCharacter;
			ZoopAnimation.StartZoop (mainPanel, false, ()=>{
				Select (battleCharacterToSelect);
				closeSkillInfoPopup.SetActive (true);
				ZoopAnimation.StartZoop (skillInfoPopup, true);
			});
		} else {
			closeSkillInfoPopup.SetActive (true);
			ZoopAnimation.StartZoop (skillInfoPopup, true);
		}
	}

	public void ButtonHideMoreInfo ()
	{
		if (rememberedBattleCharacter != null) {
			// Switches back to the remembered character, unless it is already shown, in which case
			// only the reference is cleared.
			if (rememberedBattleCharacter != battleCharacter) {
				ZoopAnimation.StartZoop (mainPanel, false, ()=>{
					Select (rememberedBattleCharacter);
					rememberedBattleCharacter = null;
				});
			} else {
				rememberedBattleCharacter = null;
			}
		}

		closeSkillInfoPopup.SetActive (false);
		ZoopAnimation.StartZoop (skillInfoPopup, false);
	}

	public void SetupPanel (BattleCharacter battleCharacter)
	{
		gameObject.SetActive (true);

		// Showing the same character again only reactivates the panel. Text, status bar and skills
		// are not rebuilt, so stat changes since the last setup are not shown.
		if (this.battleCharacter == battleCharacter) {
			return;
		}

		animationState = AnimationState.Small;
		this.battleCharacter = battleCharacter;

		if (!Core.Str.Equals (currentHeroImagePath, battleCharacter.character.image)) {
			heroImage.SetSprite (battleCharacter.character.image);
			currentHeroImagePath = battleCharacter.character.image;
		}

		// Empty or null names become empty strings before ToUpper. The label reads "NAME TITLE",
		// joined by one space.
		string nameContent = string.IsNullOrEmpty (battleCharacter.character.displayName) ? string.Empty : battleCharacter.character.displayName;
		string titleContent = string.IsNullOrEmpty (battleCharacter.character.name) ? string.Empty : battleCharacter.character.name;
		nameText.text = nameContent.ToUpper() + " " + titleContent.ToUpper();

		description.text = battleCharacter.character.race.ToUpper();

		if (!Core.Str.Equals (currentAffinityPath, battleCharacter.character.affinityImage)) {
			affinityIcon.SetSprite (battleCharacter.character.affinityImage);
			currentAffinityPath = battleCharacter.character.affinityImage;
		}

		m_PropertyTooltip.m_TooltipID = battleCharacter.character.affinity;

		hpText.text = battleCharacter.character.hp.ToString ();
		attackText.text = Mathf.RoundToInt (battleCharacter.character.attackDamageSimulation).ToString ();
		powerText.text = Mathf.RoundToInt (battleCharacter.character.displayPower).ToString ();

		BattleCharacter activeCharacter = BattleManager.Instance ().characterTurnManager.activeCharacter;
		// The strong/weak indicator appears only when a hero is acting and the panel shows an
		// enemy; in every other case it is cleared.
		if (activeCharacter.isHeroTeam && battleCharacter != null && !battleCharacter.isHeroTeam) {
			float changeInModification = activeCharacter.character.GetDamageModifier (battleCharacter.character);
			strongWeakIndicators.ShowBonusDamageEffect (changeInModification);
		} else {
			strongWeakIndicators.ClearBonusDamageEffects ();
		}

		m_StatusBar.SetBattleCharacter (battleCharacter);

		for (int i = 0; i < skillContainer.childCount; i++) {
			// Destroy is deferred until the end of the frame, so childCount stays the same during
			// this loop and index i still reaches every child.
			Destroy (skillContainer.GetChild (i).gameObject);
		}

		teamPanelSkills = new List<TeamPanelSkill> (battleCharacter.activeSkills.Count);

		foreach (Skill skill in battleCharacter.character.skills) {

			GameObject newSkillObj = Instantiate (skillPrefab);
			newSkillObj.transform.SetParent (skillContainer);
			// SetParent keeps world space by default, so the scale is reset so the row matches the
			// container.
			newSkillObj.transform.localScale = Vector3.one;

			TeamPanelSkill teamPanelSkill = newSkillObj.GetComponent<TeamPanelSkill> ();
			teamPanelSkill.Setup (skill);

			teamPanelSkills.Add (teamPanelSkill);
		}

	}


	void Awake ()
	{
		// The skill info popup starts hidden until ButtonShowMoreInfo opens it.
		skillInfoPopup.SetActive (false);
	}
}
