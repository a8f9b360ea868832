/*
 * Shows a hero's stats before and after a rank-up and counts the old values up to the new ones.
 * Setup captures both sets of stats by temporarily lowering the character's rank, then fills the
 * labels. StartStatsAnim, called separately, lets Update raise every lagging stat by one every
 * 0.08 seconds. When a tick moves no stat, AnimDone writes the gains into the "next" labels,
 * reloads the current values from the character and switches the Spine effect to a looping "Pulse"
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System;

public class subMenu_RankUpgrade : GameMenu
{

	/// <summary>
	/// Seconds between counting steps.
	/// </summary>
	private const float m_AnimTickMax = 0.08f;
	/// <summary>
	/// Number of counting steps in one sound-and-flash cycle; also passed as the flash effect's
	/// duration argument.
	/// </summary>
	private const float m_FxTickMax = 5f;

	public Text txtStats_curMaxLevel;
	public Text txtStats_curHP;
	public Text txtStats_curAtt;
	public Text txtStats_curDef;
	public Text txtStats_curSkl;
	public Text txtStats_curSpeed;
	
	public Text txtStats_nextMaxLevel;
	public Text txtStats_nextHP;
	public Text txtStats_nextAtt;
	public Text txtStats_nextDef;
	public Text txtStats_nextSkl;
	public Text txtStats_nextSpeed;
	
	public Text txtHeroName;
	public Text txtHeroClass;
	public Text txtPower;

	public RankStars starsCurrent;
	private bool m_AnimStarted = false;
	private int statCurrMaxLevel;
	private int statCurrHP;
	private int statCurrAtt;
	private int statCurrDef;
	private int statCurrSkl;
	private int statCurrSpeed;
	
	private int statNewMaxLevel;
	private int statNewHP;
	private int statNewAtt;
	private int statNewSkl;
	private int statNewDef;
	private int statNewSpeed;

	private Character character;

	private float m_AnimTick = 0f;
	
	private float m_FxTick = 0f;

	public GameObject m_RankupStarAnim;

	public Spine.Unity.SkeletonAnimation m_RankupSpine;
	public RarityBanner m_RarityBanner;

	/// <summary>
	/// Differences computed in Setup and shown as "+n" once counting ends.
	/// </summary>
	private int maxLevelGain;
	private int hpGain;
	private int damageGain;
	private int defenseGain;
	private int skillGain;
	
	/// <summary>
	/// Labels are blanked first. Stats come from properties of the character itself, so c.rank is
	/// lowered and then restored around the reads; the before and after values differ only through
	/// those properties' dependence on rank.
	/// </summary>
	public void Setup(Character c)
	{
		ResetDisplay();

		m_RankupStarAnim.SetActive(false);
		
		starsCurrent.SetStars(c.rank);
		
		character = c;
		
		//Set previous rank stats
		c.rank--;
		statCurrMaxLevel = c.maxLevel;
		statCurrHP = Mathf.RoundToInt(c.maxHP);
		statCurrAtt = Mathf.RoundToInt(c.attackDamageBasic);
		statCurrDef = Mathf.RoundToInt(c.defenseRating);
		statCurrSkl = Mathf.RoundToInt(c.skillPower);
		statCurrSpeed = Mathf.RoundToInt(c.speed);
		
		//go back to current rank and get difference
		c.rank++;
		statNewMaxLevel = c.maxLevel;
		statNewHP = Mathf.RoundToInt(c.maxHP);
		statNewAtt = Mathf.RoundToInt(c.attackDamageBasic);
		statNewDef = Mathf.RoundToInt(c.defenseRating);
		statNewSkl = Mathf.RoundToInt(c.skillPower);
		statCurrSpeed = Mathf.RoundToInt(c.speed);
		
		// Example: maxHP of 1200 at the old rank and 1350 at the new gives hpGain 150, and the
		// label counts from 1200 up to 1350.
		maxLevelGain = statNewMaxLevel - statCurrMaxLevel;
		hpGain = Mathf.RoundToInt(statNewHP - statCurrHP);
		damageGain = Mathf.RoundToInt(statNewAtt - statCurrAtt);
		defenseGain = Mathf.RoundToInt(statNewDef - statCurrDef);
		skillGain = Mathf.RoundToInt(statNewSkl - statCurrSkl);
		
		DisplayStats();
		
		txtHeroClass.text = c.name.ToUpper();
		txtPower.text = Mathf.RoundToInt(c.displayPower).ToString();
		txtHeroName.text = c.displayName.ToUpper();

		m_RarityBanner.Initialize(c);
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
	}
	
	public void StartStatsAnim()
	{
		m_AnimStarted = true;
	}
	
	private void AnimDone()
	{
		// The speed gain is always shown as +0.
		txtStats_nextMaxLevel.text = "+" + maxLevelGain;
		txtStats_nextHP.text = "+" + hpGain;
		txtStats_nextAtt.text = "+" + damageGain;
		txtStats_nextSkl.text = "+" + skillGain;
		txtStats_nextDef.text = "+" + defenseGain;
		txtStats_nextSpeed.text = "+" + 0;
		
		m_AnimStarted = false;
		
		// Re-reads the current stats from the character so the final numbers match its actual
		// values rather than the counted ones.
		statCurrMaxLevel = character.maxLevel;
		statCurrHP = Mathf.RoundToInt(character.maxHP);
		statCurrAtt = Mathf.RoundToInt(character.attackDamageBasic);
		statCurrDef = Mathf.RoundToInt(character.defenseRating);
		statCurrSkl = Mathf.RoundToInt(character.skillPower);
		statCurrSpeed = Mathf.RoundToInt(character.speed);

		DisplayStats();

		m_RankupSpine.loop = true;
		m_RankupSpine.AnimationName = "Pulse";
	}
	
	private void ResetDisplay()
	{
		txtStats_nextMaxLevel.text = string.Empty;
		txtStats_nextHP.text = string.Empty;
		txtStats_nextAtt.text = string.Empty;
		txtStats_nextSkl.text = string.Empty;
		txtStats_nextDef.text = string.Empty;
		txtStats_nextSpeed.text = string.Empty;
		
		txtStats_curMaxLevel.text = string.Empty;
		txtStats_curHP.text = string.Empty;
		txtStats_curAtt.text = string.Empty;
		txtStats_curSkl.text = string.Empty;
		txtStats_curDef.text = string.Empty;
		txtStats_curSpeed.text = string.Empty;
	}
	
	private void DisplayStats()
	{
		txtStats_curMaxLevel.text = string.Empty + statCurrMaxLevel;
		txtStats_curHP.text = string.Empty + statCurrHP;
		txtStats_curAtt.text =  string.Empty + statCurrAtt;
		txtStats_curSkl.text =  string.Empty + statCurrSkl;
		txtStats_curDef.text =  string.Empty + statCurrDef;
		txtStats_curSpeed.text = string.Empty + statCurrSpeed;
	}
	
	private void Update()
	{
		// Nothing happens until StartStatsAnim sets the flag.
		if(m_AnimStarted)
		{
			m_AnimTick+= Time.deltaTime;

			if(m_AnimTick >= m_AnimTickMax)
			{
				// With a cycle of 5, the sounds play on ticks 1, 6, 11 and so on.
				if(m_FxTick == 0)
				{
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_character_rankup_shine");
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_character_rankup_pop");
				}
				m_FxTick++;
				
				m_AnimTick = 0;
				
				bool change = false;
			
				// Each stat still below its target rises by one this tick. A yellow flash is
				// spawned on that stat's label only on ticks 5, 10, 15 and so on, and only when
				// the stat also moved.
				if(TryIncreaseNewStat(ref statCurrMaxLevel, ref statNewMaxLevel, ref change) && m_FxTick >= m_FxTickMax)
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, txtStats_curMaxLevel.rectTransform, new Vector2(0.84f, 0f), m_FxTickMax);

				if(TryIncreaseNewStat(ref statCurrHP, ref statNewHP, ref change) && m_FxTick >= m_FxTickMax)
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, txtStats_curHP.rectTransform, new Vector2(0.84f, 0f), m_FxTickMax);
				if(TryIncreaseNewStat(ref statCurrAtt, ref statNewAtt, ref change) && m_FxTick >= m_FxTickMax)
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, txtStats_curAtt.rectTransform, new Vector2(0.84f, 0f), m_FxTickMax);
				if(TryIncreaseNewStat(ref statCurrSkl, ref statNewSkl, ref change) && m_FxTick >= m_FxTickMax)
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, txtStats_curSkl.rectTransform, new Vector2(0.84f, 0f), m_FxTickMax);
				if(TryIncreaseNewStat(ref statCurrDef, ref statNewDef, ref change) && m_FxTick >= m_FxTickMax)
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, txtStats_curDef.rectTransform, new Vector2(0.84f, 0f), m_FxTickMax);
				if(TryIncreaseNewStat(ref statCurrSpeed, ref statNewSpeed, ref change) && m_FxTick >= m_FxTickMax)
					VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, txtStats_curSpeed.rectTransform, new Vector2(0.84f, 0f), m_FxTickMax);

				// Restarts the cycle so the next tick plays the sounds again.
				if(m_FxTick >= m_FxTickMax) m_FxTick = 0;

				DisplayStats();
			
				// change stays false only when every stat has reached its target, which ends the
				// animation.
				if(!change)
					AnimDone();
			}
		}
	}
	
	/// <summary>
	/// Only moves i upward, by one. A stat at or above its target is left alone. changed is only
	/// ever set to true here, so the caller's flag records whether any of the six stats moved.
	/// </summary>
	private bool TryIncreaseNewStat(ref int i, ref int iNew, ref bool changed)
	{
		if(i < iNew)
		{
			i++;
			changed = true;
			return true;
		}
		
		return false;
	}
}
