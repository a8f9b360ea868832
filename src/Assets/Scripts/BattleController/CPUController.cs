/*
 * Picks and fires one skill for a computer-controlled battle character each time startCPUTurn is
 * called. Each turn first checks a forced tutorial case, then a fixed rotation for characters
 * flagged to use skills in sequence, then a random roll. That roll chooses between the first
 * usable skill and a scored search. The scored search runs GetScoreAllTargets over every usable
 * skill and target, which sums GetScoreOneTarget over the characters the skill would hit.
 * IsSkillUsable is the shared gate, and the chosen skill is written to the character's
 * selectedSkill before BattleManager.UseSkill is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// CPU Controller is a class that controls CPU characters' actions in the battle scene.
/// </summary>
public class CPUController {	
	private BattleCharacter m_Character;
	
	// SkillBot Sequence
	private int sequenceIndex;
	
	public CPUController(BattleCharacter c) {
		m_Character=c;
	}
	
	/// <summary>
	/// Every path ends in exactly one call to UseSkill, SkipTurn or the charActionDone coroutine.
	/// </summary>
	public void startCPUTurn() {
		// make sure this character has at least one skill
		if(m_Character.activeSkills.Count<=0){
			Debug.LogError("CPUController.startCPUTurn: "+m_Character.character.displayName+" "+m_Character.character.name+" has no skills.");
			// With no skills, the turn is closed through the charActionDone coroutine started on
			// BattleManager instead of SkipTurn.
			BattleManager.Instance().StartCoroutine(BattleManager.Instance().charActionDone());
			return;
		}

		// Cleared so that the sequence loop below, which runs while this is null, starts fresh
		// each turn.
		m_Character.selectedSkill=null;
		
		// In the first group of battle 106 during the tutorial, the skill picked by
		// ChooseAndSetSelectedSkill is aimed at the target whose object name contains "Nat";
		// without such a target the turn falls through to the logic below.
		if (BattleInitData.GetBattleID() == 106 && IntroTutorialManager.isTutorial && BattleManager.Instance().currentGroup == 0) {
			List<SkillTargetManager.SkillTarget> possibleTargets;
			possibleTargets = ChooseAndSetSelectedSkill();
			if (possibleTargets != null) {
				foreach (SkillTargetManager.SkillTarget target in possibleTargets) {
					if (target.GetCharacter().name.Contains("Nat")) {
						BattleManager.Instance().UseSkill(m_Character, target.GetCharacter(), m_Character.selectedSkill, true);	
						return;
					}
				}
			}

		}

		if (m_Character.character.useSkillsInSequence) {
			// Remembered so the rotation stops after one full lap of the skill list.
			int oldSequenceIndex = sequenceIndex;
			List<SkillTargetManager.SkillTarget> possibleTargets = null;
			// Example with three skills and sequenceIndex 1: skill 1 is unusable and skill 2 is
			// usable, so skill 2 is selected and the index wraps to 0, and the next turn starts
			// from skill 0. If no skill is usable, the index comes back to 1 and the loop breaks
			// with no selection.
			while(m_Character.selectedSkill == null) {
				Skill skill = m_Character.activeSkills[sequenceIndex];
				if(IsSkillUsable(skill, out possibleTargets)) {
					m_Character.selectedSkill = skill;
				}
				// The index advances past the skill just tried, including the selected one, so
				// sequenced characters rotate through their skills turn by turn.
				sequenceIndex = (sequenceIndex + 1)%(m_Character.activeSkills.Count);
				if(sequenceIndex == oldSequenceIndex) {
					break;
				}
			}

			if(m_Character.selectedSkill == null) {
				Debug.LogError(m_Character.character.displayName+" "+m_Character.character.name+"'s CPUController: No usable skill found.");
				BattleManager.Instance().SkipTurn();
				return;
			}
			// These possibleTargets belong to the selected skill, because the loop ends as soon as
			// a skill is selected; the target is picked uniformly at random.
			BattleManager.Instance().UseSkill(m_Character, possibleTargets[Random.Range(0, possibleTargets.Count)].GetCharacter(), m_Character.selectedSkill, true);
			return;
		}
		
		// Probability of taking the scored path; it stays 1 when BattleInitData.fullAIOverride is
		// set.
		float defaultSmartDecisionChance = 1;
		if(!BattleInitData.fullAIOverride) {
			float aiOverride = m_Character.character.aiOverride;
			// A per-character aiOverride in 0..1 takes priority; values outside that range fall
			// back to the hero autoplay, PvP or battle difficulty properties.
			if(aiOverride >= 0 && aiOverride <= 1) {
				defaultSmartDecisionChance = aiOverride;
			} else if(m_Character.isHeroTeam) {
				defaultSmartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance player autoplay");
			}
			else if (BattleInitData.pvpID != 0) {
				defaultSmartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance pvp");
			} else {
				// Battles missing from BattleDB use difficulty 0.
				int difficulty = 0;
				if(DB.BattleDB.GetAllBattles().ContainsKey(BattleInitData.GetBattleID())) {
					difficulty=DB.BattleDB.GetAllBattles()[BattleInitData.GetBattleID()].difficulty;
				}
				// Maps difficulty 0, 1 and 2 to a property name suffix; any other difficulty
				// throws KeyNotFoundException from the indexer.
				string key=new Dictionary<int, string>() {
					{0, "normal"},
					{1, "hard"},
					{2, "eclipse"}
				} [difficulty];
				defaultSmartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance "+key);
			}
		}
		// Random.value lies in 0..1 inclusive, so a chance of 1 always takes the scored path, and
		// 0.7 takes it about 70% of the time.
		bool smartDecision = Random.value <= defaultSmartDecisionChance;
		if(!smartDecision) {
			List<SkillTargetManager.SkillTarget> possibleTargets = null;
			// The unscored choice: the first usable skill in list order, on a random target.
			foreach(Skill skill in m_Character.activeSkills) {
				if(IsSkillUsable(skill, out possibleTargets)) {
					m_Character.selectedSkill = skill;
					BattleCharacter target = possibleTargets[Random.Range(0, possibleTargets.Count)].GetCharacter();
					Debug.Log("AI "+m_Character.character.displayName+" "+m_Character.character.name+" - stupidly using "+skill.displayName+" on "+target.character.displayName+" "+target.character.name);
					BattleManager.Instance().UseSkill(m_Character, target, m_Character.selectedSkill, true);
					return;
				}
			}
			
			Debug.LogError(m_Character.character.displayName+" "+m_Character.character.name+"'s CPUController: No usable skill found.");
			BattleManager.Instance().SkipTurn();
			return;
		}

		Skill bestSkill = null;
		// Starting at float.MinValue lets any finite score, even a negative one, win the first
		// comparison.
		float bestScore = float.MinValue;
		BattleCharacter bestTarget = null;
		foreach(Skill skill in m_Character.activeSkills) {
			List<SkillTargetManager.SkillTarget> possibleTargets = null;
			if(!IsSkillUsable(skill, out possibleTargets)) {
				continue;
			}
			foreach(BattleCharacter target in possibleTargets.Select(x => x.GetCharacter()).ToList()) {
				float score = GetScoreAllTargets(skill, target);
				// The comparison is strict, so on equal scores the earlier skill and target in
				// iteration order are kept.
				if(score > bestScore) {
					bestScore = score;
					bestSkill = skill;
					bestTarget = target;
				}
			}
		}
		
		if(bestSkill == null || bestTarget == null) {
			Debug.LogError(m_Character.character.displayName+" "+m_Character.character.name+"'s CPUController: No usable skill found.");
			BattleManager.Instance().SkipTurn();
			return;
		}
		m_Character.selectedSkill = bestSkill;
		string characterString = m_Character.character.displayName+" "+m_Character.character.name;
		string targetString = bestTarget.character.displayName+" "+bestTarget.character.name;
		Debug.Log("AI "+characterString+" - using "+bestSkill.displayName+" on "+targetString+". Score: "+bestScore);
		BattleManager.Instance().UseSkill(m_Character, bestTarget, m_Character.selectedSkill, true);
	}
	
	/// <summary>
	/// Scores one skill aimed at one chosen target. The result is the sum of GetScoreOneTarget over
	/// every character that SkillManager.GetSkillTargets returns for that choice, minus a cooldown
	/// penalty. Example: cooldown 7 and weight 2 give a penalty of 2, so a skill scoring 3 over its
	/// targets ends at 1.
	/// </summary>
	private float GetScoreAllTargets(Skill skill, BattleCharacter target) {
		float cooldownScore = 0;
		float cooldownScoreWeight = GSProperties.ByIdAsFloat("ai cooldown score weight");
		cooldownScore -= skill.cooldown/7f * cooldownScoreWeight;
		
		float totalScore = SkillManager.GetSkillTargets(skill, m_Character, target).Sum(x => GetScoreOneTarget(skill, x));
		return totalScore + cooldownScore;
	}
	
	private float GetScoreOneTarget(Skill skill, BattleCharacter target) {
		// Effects are spawned to read their previews, chance and flags; each one is simulated in
		// list order below.
		List<Effect> effects = skill.SpawnEffects(m_Character, target);

		float damageScore = 0;
		float damageScoreWeight = GSProperties.ByIdAsFloat("ai damage score weight");
		float killShotScoreBonus = GSProperties.ByIdAsFloat("ai kill shot damage score bonus");

		float healScore = 0;
		float healScoreWeight = GSProperties.ByIdAsFloat("ai heal score weight");
		float overhealMaxDetriment = GSProperties.ByIdAsFloat("ai overheal max detriment");
		float lowHealthHealScoreMaxBonus = GSProperties.ByIdAsFloat("ai low health heal score max bonus");
		
		float buffScore = 0;
		float buffScoreWeight = GSProperties.ByIdAsFloat("ai buff score weight");
		
		float debuffScore = 0;
		float debuffScoreWeight = GSProperties.ByIdAsFloat("ai debuff score weight");
		
		float controlScore = 0;
		float controlScoreWeight = GSProperties.ByIdAsFloat("ai control score weight");
		
		float chargeUpScore = 0;
		float chargeUpScoreWeight = GSProperties.ByIdAsFloat("ai charge up score weight");
		bool killShot = false;
		
		// Simulated health per unitID, so several effects on the same character stack: a second
		// effect starts from the health left by the first, not from the real hp.
		Dictionary<int, float> healthCache = new Dictionary<int, float>();
		foreach (Effect effect in effects) {
			BattleCharacter character = effect.applyTo;
			
			int id = character.character.unitID;
			float currentHealth = healthCache.ContainsKey(id) ? healthCache[id] : character.character.hp;
			
			float effectHealPreview = effect.healPreviewWithoutSequence;
			
			// Heal and damage previews are each floored at 1, so an effect with neither nets out
			// to no change. Example: 80 hp, damage 30 and heal 0 give 80 + 1 - 30 = 51.
			float healthAfterEffect = currentHealth + Mathf.Max(1, effectHealPreview) - Mathf.Max(1, effect.damagePreviewWithoutSequence);
			float overheal = Mathf.Max(0, healthAfterEffect - target.character.maxHP);
			
			// we don't care about this unless it's a heal
			float overhealPercent = effectHealPreview != 0 ? overheal/effectHealPreview : 0;
			
			// Clamped to 0..maxHP before caching and before the percent change is taken, so damage
			// or healing past those limits earns no score.
			float healthAfterClamp = Mathf.Clamp(healthAfterEffect, 0, character.character.maxHP);
			healthCache[id] = healthAfterClamp;
			
			bool sameTeam = character.isHeroTeam == m_Character.isHeroTeam;
			
			float healthChange = healthAfterClamp - currentHealth;
			float healthPercent = currentHealth/character.character.maxHP;
			float healthPercentAfter = healthAfterClamp/character.character.maxHP;
			
			float healthPercentChangeTaken = healthPercentAfter - healthPercent;
			
			// Counts as a death when the effect would make a character that is still active
			// inactive.
			bool isDeath = !character.character.IsRenderedInactive() && effect.rendersInactive;
			bool hasChargeUp = character.character.HasEffectWhere(x => x.type == EffectType.ChargeUp);
			
			// Heal score is the fraction of maxHP restored plus a bonus proportional to the share
			// already missing, scaled by weight and the effect's chance. It is positive for allies
			// and negative for foes. Example: 40/100 healed to 69 gives 0.29 plus 0.6 times the
			// low-health bonus.
			if(healthPercentChangeTaken > 0) {
				float healthMissing = 1 - healthPercent;
				float lowHealthBonus = healthMissing * lowHealthHealScoreMaxBonus;
				healScore += (sameTeam ? 1 : -1) * (healthPercentChangeTaken + lowHealthBonus) * healScoreWeight * effect.chance;
				// Overheal costs score only on the same team; healing an enemy is already negative
				// above.
				healScore += (sameTeam ? -1 : 0) * overhealPercent * overhealMaxDetriment * effect.chance;
			}
			// Damage score mirrors healing: positive against enemies and negative against allies,
			// with a bonus when simulated health reaches 0.
			if(healthPercentChangeTaken < 0) {
				// Reassigned at each damaging effect, so after the loop it reflects the last
				// damaging effect.
				killShot = healthAfterClamp == 0;
				float killshotBonus = killShot ? killShotScoreBonus : 0;
				damageScore += (sameTeam ? -1 : 1) * (-healthPercentChangeTaken + killshotBonus) * damageScoreWeight * effect.chance;
			}

			List<BattleCharacter> wave = null;
			float highestPower = 0;
			// Status effects are valued when beneficial, or when detrimental without killing; a
			// killing effect is scored as control instead.
			if(effect.isBeneficial || (effect.isDetrimental && !isDeath)) {
				List<BattleCharacter> heroTeam = BattleManager.Instance().GetHeroTeam();
				List<BattleCharacter> enemyTeam = BattleManager.Instance().GetEnemyTeam();
				float heroAverageHealth = heroTeam.Sum(x => x.character.hp/x.character.maxHP) / heroTeam.Count;
				float enemyAverageHealth = enemyTeam.Sum(x => x.character.hp/x.character.maxHP) / enemyTeam.Count;
				// One 0..1 value that is higher when both teams are healthier, scaling the wave
				// start bonus below.
				float averageHealthBothTeams = Mathf.Clamp01((heroAverageHealth + enemyAverageHealth)*0.5f);

				wave = character.isHeroTeam ? heroTeam : enemyTeam;
				// The strongest displayPower on the affected character's team, floored at 1 so the
				// division below never divides by zero.
				highestPower = wave != null ? Mathf.Max(1, wave.Max(x => x.character.displayPower)) : 1;
				
				if(effect.isBeneficial) {
					// Reaches the full bonus when the affected character is the strongest on its
					// team; half the top power earns half the bonus.
					float highestPowerPercent = Mathf.Clamp01(character.character.displayPower / highestPower) * GSProperties.ByIdAsFloat("ai buff highest power max bonus");
					float waveStartPercent = averageHealthBothTeams * GSProperties.ByIdAsFloat("ai buff wave start max bonus");
					
					float tauntScore = 0;
					if(effect.type == EffectType.Taunt && sameTeam) {
						int numAlive = wave.Count(x => !x.character.isDead);
						if(numAlive > 1) {
							tauntScore = GSProperties.ByIdAsFloat("ai taunt bonus");
						}
					}
					
					// Each buff scores a base of 1 plus both bonuses, positive on allies and
					// negative on enemies.
					buffScore += (sameTeam ? 1 : -1) * (1 + highestPowerPercent + waveStartPercent) * buffScoreWeight * effect.chance;
				}
				if(effect.isDetrimental) {
					float highestPowerPercent = Mathf.Clamp01(character.character.displayPower / highestPower) * GSProperties.ByIdAsFloat("ai debuff highest power max bonus");
					float waveStartPercent = averageHealthBothTeams * GSProperties.ByIdAsFloat("ai debuff wave start max bonus");
					debuffScore += (sameTeam ? -1 : 1) * (1 + highestPowerPercent + waveStartPercent) * debuffScoreWeight * effect.chance;
				}
			}
			// Control score rewards making an enemy inactive, with an extra bonus when it holds a
			// ChargeUp effect.
			if(isDeath) {
				float cancelChargeUpBonus = hasChargeUp ? GSProperties.ByIdAsFloat("ai cancel charge up bonus") : 0;
				controlScore += (sameTeam ? -1 : 1) * (1 + cancelChargeUpBonus) * controlScoreWeight * effect.chance;
			}
			if(effect.type == EffectType.ChargeUp) {
				ChargeUpEffect chargeUpEffect = (ChargeUpEffect)effect;
				// A ChargeUp effect is valued by recursively scoring the skill it will release
				// against the same target.
				float skillScore = GetScoreAllTargets(chargeUpEffect.chargeUpSkill, target);
				chargeUpScore += skillScore * chargeUpScoreWeight;
			}
		}
		
		// When the last damaging effect leaves its character at 0 health, debuff and control
		// scores are zeroed so they are not added on top of the kill bonus.
		if(killShot) {
			debuffScore = 0;
			controlScore = 0;
		}
		
		float score = healScore + damageScore + buffScore + debuffScore + controlScore + chargeUpScore;
		var characterString = m_Character.character.displayName+" "+m_Character.character.name;
		var targetString = target.character.displayName+" "+target.character.name;
		Debug.Log("AI "+characterString+" - "+skill.displayName+" on "+targetString+": "+score+"\nheal: "+healScore+"  damage: "+damageScore+"  buff: "+buffScore+"  debuff: "+debuffScore+"  control: "+controlScore+"  charge up: "+chargeUpScore);
		return score;
	}
	
	/// <summary>
	/// Alternative turn logic: it prefers healing the most hurt ally, then falls back to the first
	/// skill on the first turn or to the last usable skill in the list.
	/// </summary>
	public void startCPUTurnOld() {
		// make sure this character has at least one skill
		if(m_Character.activeSkills.Count<=0){
			Debug.LogError("CPUController.startCPUTurn: "+m_Character.character.displayName+" "+m_Character.character.name+" has no skills.");
			BattleManager.Instance().StartCoroutine(BattleManager.Instance().charActionDone());
			return;
		}

		Skill lowestEnemyDefenseSkill = null;
		List<SkillTargetManager.SkillTarget> possibleTargets = null;
		// The last usable Allies skill with a heal effect wins, since the inner break only leaves
		// the effect loop.
		foreach (Skill skill in m_Character.activeSkills) {
			List<SkillTargetManager.SkillTarget> skillTargets;
			if (skill.targetType == SkillTargetType.Allies && IsSkillUsable(skill, out skillTargets)) {
				foreach (SkillTargetManager.SkillTarget target in skillTargets) {
					List<Effect> effects = skill.SpawnEffects(m_Character, target.GetCharacter());
					foreach (Effect effect in effects) {
						if (effect.isHeal) {
							lowestEnemyDefenseSkill = skill;
							possibleTargets = skillTargets;
							break;
						}
					}
				}
			}
		}

		SkillTargetManager.SkillTarget bestTarget = null;
		float bestScore = 0.0f;
		if (lowestEnemyDefenseSkill != null) {
			foreach (var target in possibleTargets) {
				var chara = target.GetCharacter().character;
				// Missing health fraction: 70/100 gives 0.3 and qualifies, while 95/100 gives 0.05
				// and fails the 0.1 threshold.
				var score = 1f - (chara.hp / chara.maxHP);
				if (score > 0.1f && score > bestScore)
				{
					bestScore = score;
					bestTarget = target;
				}
			}
		}

		if (bestTarget != null) {
			m_Character.selectedSkill = lowestEnemyDefenseSkill;
			BattleManager.Instance().UseSkill(m_Character, bestTarget.GetCharacter(), m_Character.selectedSkill, true);
		} else {
			m_Character.selectedSkill = m_Character.activeSkills[0];
			possibleTargets = null;
			// The condition short-circuits: the first skill is kept only on the first turn and
			// only if usable; otherwise ChooseAndSetSelectedSkill picks again.
			if(!m_Character.isFirstTurn || !IsSkillUsable(m_Character.selectedSkill, out possibleTargets)) {
				possibleTargets = ChooseAndSetSelectedSkill();
			}
			// cpu has no usable skill to use, skip turn
			if(m_Character.selectedSkill == null) {
				Debug.Log("CPUController.startCPUTurn: "+m_Character.character.displayName+" "+m_Character.character.name+" has no usable skills. Skipping turn.");
				BattleManager.Instance().SkipTurn();
				return;
			}

			// force natalie to be the target for the intro tutorial
			// battle 106 has only one possible target, so this does not affect randomization
			if (BattleInitData.GetBattleID() == 106 && IntroTutorialManager.isTutorial && BattleManager.Instance().currentGroup == 0) {
				foreach (SkillTargetManager.SkillTarget target in possibleTargets) {
					if (target.GetCharacter().name.Contains("Nat")) {
						BattleManager.Instance().UseSkill(m_Character, target.GetCharacter(), m_Character.selectedSkill, true);	
						return;
					}
				}
			}

			BattleManager.Instance().UseSkill(m_Character, possibleTargets[Random.Range(0, possibleTargets.Count)].GetCharacter(), m_Character.selectedSkill, true);
		}
	}
	
	/// <summary>
	/// Gate used by every choice: the skill must be AI-usable, off cooldown, unlocked and have at
	/// least one target. possibleTargets is null after the first three failures and an empty list
	/// after the last; callers index it only after a true result.
	/// </summary>
	private bool IsSkillUsable(Skill skill, out List<SkillTargetManager.SkillTarget> possibleTargets) {
		possibleTargets = null;
		if(!skill.aiUsable) {
			return false;
		}
		if (skill.currentCooldown>0) {
			return false;
		}
		if(skill.isLocked) {
			return false;
		}
		possibleTargets = SkillTargetManager.GetAllPossibleTargets(m_Character, skill);
		return possibleTargets.Count>0;
	}

	// The skills will be checked in order from the last to the first.
	// Therefore, when you evaluate, you should sort the list by who you want the AI to use, with the latter being higher priority (index 0 should be lowest priority)
	private List<SkillTargetManager.SkillTarget> ChooseAndSetSelectedSkill() {

		m_Character.selectedSkill = null;
		List<SkillTargetManager.SkillTarget> targets = new List<SkillTargetManager.SkillTarget>();

		// Leaves selectedSkill on the first usable skill met from the end and returns its targets;
		// when none qualifies, it returns null with selectedSkill cleared.
		for (int i = m_Character.activeSkills.Count - 1; i >= 0; i--) {
			m_Character.selectedSkill = m_Character.activeSkills[i];
			if (IsSkillUsable(m_Character.selectedSkill, out targets)) {
				return targets;
			}
		}

		m_Character.selectedSkill = null;
		return null;
	}
}
