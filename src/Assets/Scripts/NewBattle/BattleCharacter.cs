/*
 * Drives one fighter's part in a battle: it prepares the character when the battle starts, runs
 * its status effects at the start and end of turns and when it is attacked, and applies damage,
 * healing, revival and death. BattleManager calls these methods and waits on the coroutines, while
 * the HP changes here feed death tracking, threshold checks and the boss HP event. Passive skills
 * are split into two groups. ApplyPassives applies them instantly, and PlayPassives runs the
 * controller-driven, non-caster ones through the manager's action coroutine. A flag pair read in
 * LateUpdate keeps a value refresh pending for an extra frame, and LateUpdate also hides the model
 * once its death effect has finished.
 */
using Core;
using Core.Stats;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleCharacter : MonoBehaviour
{
    public Transform startingPos;
    public int teamIndex;
    public Character character;
    public CPUController cpuController;
    public List<Skill> activeSkills;
    public Skill selectedSkill;
    public static readonly float WOUNDED_AMOUNT = 0.3f;
    public bool isHeroTeam;
    public bool isFirstTurn;
    public bool isValidTarget;
    [NonSerialized]
    public DeathEffects2 deathHandler;
    [NonSerialized]
    public BattleChar battleChar;
    public Color targettingColor = Color.blue;

    [NonSerialized]
    public bool tutorialCantCrit = false;


    public delegate void bossCreated(BattleCharacter c, int hp, int maxHP);
    public static event bossCreated onBossCreated;

    public delegate void bossHPUpdated(float hp);
    /// <summary>
    /// Raised from ApplyDamage with the boss's HP after clamping, only when the character is a boss
    /// and at least one listener is attached.
    /// </summary>
    public static event bossHPUpdated onBossHPUpdate;

    /// <summary>
    /// Must run before the battle uses this fighter. It links the character back to this component,
    /// resets HP and effects, builds the active skill list and applies pet passives. HP is set to
    /// maxHP a second time at the end because pet effects may have changed maxHP. For example, a
    /// +20 maxHP pet buff on a 100 HP character would otherwise leave it at 100 of 120.
    /// </summary>
    public void init(bool isHeroTeam)
    {
        this.isHeroTeam = isHeroTeam;
        character.battleCharacter = this;

        if (character.isBoss && onBossCreated != null)
        {
        }

        if (character.isBoss && IntroManager.Get() != null)
        {
            IntroManager.Get().SetupBoss(this);
        }

        character.hp = character.maxHP;
        character.DumpAllEffects();
        name = "char " + character.displayName + " " + character.name;
        initSkills();

        // apply any pet effects
        applyPetEffects();

        character.hp = character.maxHP;
    }

    /// <summary>
    /// Each hit number hashes to its own queue key, so texts from different hits of one attack are
    /// kept apart, while texts for the same hit share one queue. The default of -1 maps to a single
    /// "no hit" key per unit.
    /// </summary>
    public int GetBattleTextQueueID(int hitNumber = -1)
    {
        if (hitNumber < 0)
        {
            return Animator.StringToHash(character.unitID + " no hit");
        }
        else
        {
            return Animator.StringToHash(character.unitID + " hit " + hitNumber);
        }
    }

    void applyPetEffects()
    {
        // The pet's passive is spawned and processed with this fighter as both caster and target,
        // so pet effects only ever land on their owner.
        if (character.pet != null && character.pet.passiveSkill != null)
        {
            EffectProcessor processor = new EffectProcessor(character.pet.passiveSkill.SpawnEffects(this, this));
            processor.processEverything(this, this, true); // usually for skill events
        }
    }

    /// <summary>
    /// With applyAll false, passives that have a controller and target something other than the
    /// caster are skipped, and PlayPassives handles exactly that set. With includeRevives false,
    /// passives carrying Deathless, or a LastGasp whose sequence revives, are skipped. Revive uses
    /// this so a revived fighter does not gain those effects again.
    /// </summary>
    public void ApplyPassives(bool applyAll, bool includeRevives = true)
    {
        foreach (Skill skill in character.skills.Where(x => x.isPassive))
        {
            if (!applyAll && skill.controller != null && skill.targetType != SkillTargetType.Caster)
            {
                continue;
            }

            if (!includeRevives)
            {
                bool deathless = skill.staticEffectsWithSequences.Any(x => x.type == EffectType.Deathless);
                bool lastGaspRevive = skill.staticEffectsWithSequences.Any(x => x.type == EffectType.LastGasp && x.staticSequence.Any(y => y.effectID != null && GSStaticData<GSEffect>.ByID(y.effectID).type == EffectType.Revive));

                if (deathless || lastGaspRevive)
                {
                    continue;
                }
            }

            if (skill.targetType != SkillTargetType.Caster)
            {
                // A passive that contains a Revive effect must be allowed to pick dead targets, or
                // it would never find anyone to use it on.
                bool targetsDead = skill.staticEffectsWithSequences.Any(x => x.type == EffectType.Revive);
                List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill.targetType, skill.numTargets == 1, targetsDead);

                if (possibleTargets.Count == 0)
                {
                    continue;
                }

                // One target is picked at random, and GetSkillTargets then widens it to the
                // skill's full area.
                BattleCharacter target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter();
                List<BattleCharacter> targets = SkillManager.GetSkillTargets(skill, this, target);

                List<EffectProcessor> processors = EffectProcessor.UseSkillOnAllTargets(skill, this, targets);
                for (int i = 0; i < targets.Count; i++)
                {
                    float currentMaxHp = targets[i].character.maxHP;
                    processors[i].processEverything(this, targets[i], true); // usually for skill events

                    // HP is rescaled to keep the same fraction of a changed maxHP, and never drops
                    // below 1. Example: 50/100 HP after maxHP rises to 120 gives a ratio of 1.2,
                    // so HP becomes 60.
                    var maxHpChange = targets[i].character.maxHP / currentMaxHp;
                    targets[i].character.hp = Mathf.Max(Mathf.RoundToInt(targets[i].character.hp * maxHpChange), 1);
                }
            }
            else
            {
                float currentMaxHp = character.maxHP;
                EffectProcessor processor = new EffectProcessor(skill.SpawnEffects(this, this));
                processor.processEverything(this, this, true); // usually for skill events

                var maxHpChange = character.maxHP / currentMaxHp;
                character.hp = Mathf.Max(Mathf.RoundToInt(character.hp * maxHpChange), 1);
            }
        }
    }

    /// <summary>
    /// Plays the passives that ApplyPassives(false) skipped, as real actions with animation, one at
    /// a time. Only the caster's own HP is rescaled afterwards, not the target's.
    /// </summary>
    public IEnumerator PlayPassives()
    {
        foreach (Skill skill in character.skills.Where(x => x.isPassive))
        {
            if (skill.controller != null && skill.targetType != SkillTargetType.Caster)
            {
                bool targetsDead = skill.staticEffectsWithSequences.Any(x => x.type == EffectType.Revive);
                List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill.targetType, skill.numTargets == 1, targetsDead);

                if (possibleTargets.Count == 0)
                {
                    continue;
                }

                var currentMaxHp = character.maxHP;
                var target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter();
                yield return BattleManager.Instance().startCharAction(this, target, skill, false); // usually for skill events

                var maxHpChange = character.maxHP / currentMaxHp;
                character.hp = Mathf.Max(Mathf.RoundToInt(character.hp * maxHpChange), 1);
            }
        }
    }

    /// <summary>
    /// Set by SetValueUpdateRequired or by a successful Deathless override. LateUpdate clears it on
    /// the second frame after it is set.
    /// </summary>
    bool m_ValueUpdateRequired;
    bool m_ValueUpdateFrame;
    public void SetValueUpdateRequired()
    {
        m_ValueUpdateRequired = true;
        m_ValueUpdateFrame = false;
    }

    public bool IsValueUpdateRequired()
    {
        return m_ValueUpdateRequired;
    }

    /// <summary>
    /// Goes through every EffectType in enum order and waits out each effect's start-of-turn
    /// action. When the fighter is dead, a Deathless effect in the current list gets a chance to
    /// override the death, and effects that should remain while dead are skipped. Spawn objects,
    /// new-turn passives, LastGasp and removal of start-of-turn effects all happen only if the
    /// fighter is alive after that loop.
    /// </summary>
    public IEnumerator newTurnStarting(BattleCharacter activeCharacter)
    {
        foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
        {
            List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
            if (effectsOfSameType.Count <= 0)
            {
                continue;
            }

            foreach (Effect effect in effectsOfSameType)
            {
                if (character.isDead)
                {
                    // Only the Deathless list can give a non-null result here, since every other
                    // list holds effects of a different type.
                    DeathlessEffect d = (DeathlessEffect)effectsOfSameType.FirstOrDefault(x => x.type == EffectType.Deathless);
                    if (d != null)
                    {
                        d.OverrideDeath();
                    }
                    else if (effect.ShouldRemainWhenDead())
                    {
                        continue;
                    }
                }

                yield return new WaitForSeconds(effect.WaitForStartOfTurnAction(activeCharacter));
            }
        }

        if (!character.isDead)
        {
            foreach (GameObject spawnObject in character.GetSpawningObjects())
            {
                if (spawnObject == null)
                {
                    continue;
                }

                spawnObject.SetActive(true);
                // Each spawn object is destroyed after a fixed lifetime, and the delay between
                // them staggers their appearance.
                Destroy(spawnObject, Core.Util.AOE_SPAWN_LIFETIME);
                yield return new WaitForSeconds(Core.Util.AOE_SPAWN_DELAY);
            }

            yield return character.PlayNewTurnStartingPassiveEffects(activeCharacter);

            // The new-turn passive effects may have killed the fighter, so LastGasp is fired here.
            // The alive check below is repeated because LastGasp can change that state.
            if (character.isDead)
            {
                PerformLastGasp();
            }

            if (!character.isDead)
            {
                character.RemoveStartingEffects();
            }
        }
    }

    public IEnumerator currentTurnEnding(BattleCharacter activeCharacter)
    {
        foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
        {
            List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
            if (effectsOfSameType.Count <= 0)
            {
                continue;
            }

            // Once the fighter dies, each remaining type's loop breaks on its first effect, so no
            // further end-of-turn actions play.
            foreach (Effect effect in effectsOfSameType)
            {
                if (character.isDead)
                {
                    break;
                }

                yield return effect.PlayEndOfTurnAction(activeCharacter);
            }
        }

        // The list is copied with ToList before cleanup. Cleanup runs even when the fighter is
        // dead, and RemoveEndingEffects follows only after every cleanup animation has finished.
        List<Effect> toCleanUp = character.GetAllEffects().Where(x => x.ShouldBeRemoved()).ToList();

        foreach (Effect effect in toCleanUp)
        {
            yield return effect.PlayCleanUpAction();
        }

        character.RemoveEndingEffects();
    }

    /// <summary>
    /// Returns how long the caller should wait: 1 if a Deathless override, a LastGasp, or the
    /// fighter surviving means an extra animation plays, otherwise 0. If the fighter is dead but
    /// its animator never got the killing hit, as with damage over time, the death animation is
    /// started here. The killing-hit flag is always cleared before returning.
    /// </summary>
    public float Killed()
    {
        if (battleChar.IsAnimatorDead() && !battleChar.recievedKillingHit)
        {
            Debug.LogError(character.displayName + ".BattleCharacter.Killed: Never recieved killing hit.");
        }
        bool wasAlreadyDead = OverridePotentialDeath();
        bool foundLastGasp = PerformLastGasp();

        // We were just killed by e.g. a DoT
        if (!character.isDead)
        {
            wasAlreadyDead = true;
        }

        // If the character was dead but never heard about it, fire the death event
        if (!wasAlreadyDead && character.isDead && !battleChar.recievedKillingHit)
        {
            Debug.Log(character.displayName + ".BattleCharacter.Killed: Delayed death completed.");
            battleChar.SetAnimatorDead(true);
            battleChar.TriggerAnimatorHit();
        }

        // clear this since we know the character died
        battleChar.recievedKillingHit = false;

        // if this hit was able to kill us, but we revived ourselves or had lastgasp then wait for that animation
        return wasAlreadyDead || foundLastGasp ? 1f : 0f;
    }

    /// <summary>
    /// For each effect type, the stacks are run together and the coroutine waits only for the
    /// longest of their wait times. Only the first stack gets firstStack true, so stack-wide
    /// reactions fire once. Waits at or below the epsilon are not yielded.
    /// </summary>
    public IEnumerator Attacked(BattleCharacter attacker, Skill skill)
    {
        foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
        {
            List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
            if (effectsOfSameType.Count <= 0)
            {
                continue;
            }

            bool firstStack = true;
            float waitTime = 0.0f;
            foreach (Effect effect in effectsOfSameType)
            {
                if (character.isDead)
                {
                    break;
                }

                waitTime = Mathf.Max(waitTime, effect.WaitForAttackedAction(attacker, skill, firstStack));
                firstStack = false;
            }

            if (waitTime > Core.Util.SUPER_LOW_PRECISION_EPSILON)
            {
                yield return new WaitForSeconds(waitTime);
            }
        }
    }

    /// <summary>
    /// Returns the team list that contains this fighter, searching the heroes first and then each
    /// enemy group. Callers get the whole list, including this fighter, or null with an error
    /// logged if it is not found.
    /// </summary>
    public List<BattleCharacter> GetAllies()
    {
        List<BattleCharacter> chars = BattleManager.Instance().characterManager.heroes.Values.ToList<BattleCharacter>();

        foreach (BattleCharacter bc in chars)
        {
            if (this == bc)
            {
                return chars;
            }
        }

        foreach (Dictionary<int, BattleCharacter> enemies in BattleManager.Instance().characterManager.enemies.Values)
        {
            List<BattleCharacter> chars2 = enemies.Values.ToList<BattleCharacter>();

            foreach (BattleCharacter bc in chars2)
            {
                if (this == bc)
                {
                    return chars2;
                }
            }
        }

        Debug.LogError("Could not find the allies for Character " + name + " and unitID " + character.unitID);
        return null;
    }

    public int GetSameRaceCount()
    {
        // The minus one removes the caller, which is counted while it is alive. Example: three
        // living allies of the same race, including self, give 2.
        return GetAllies().Count(x => !x.character.isDead && x.character.race == character.race) - 1;
    }

    /// <summary>
    /// Bonus and defense values apply only against the opposing team. A null opponent or a teammate
    /// gives 0, and f is not called in that case.
    /// </summary>
    float ifOtherTeam(BattleCharacter battleCharacter, Func<float> f)
    {
        if (battleCharacter == null
            || battleCharacter.isHeroTeam == this.isHeroTeam)
        {
            return 0.0f;
        }

        return f();
    }

    public float RaceBonusAgainst(BattleCharacter battleCharacter)
    {
        return ifOtherTeam(
            battleCharacter,
            () => character.RaceBonusAgainstRace(battleCharacter.character.race)
        );
    }

    public float RaceDefenseAgainst(BattleCharacter battleCharacter)
    {
        return ifOtherTeam(
            battleCharacter,
            () => character.RaceDefenseAgainstRace(battleCharacter.character.race)
        );
    }


    public float AffinityBonusAgainst(BattleCharacter battleCharacter)
    {
        return ifOtherTeam(
            battleCharacter,
            () => character.AffinityBonusAgainstAffinity(battleCharacter.character.affinity)
        );
    }

    public float AffinityDefenseAgainst(BattleCharacter battleCharacter)
    {
        return ifOtherTeam(
            battleCharacter,
            () => character.AffinityDefenseAgainstAffinity(battleCharacter.character.affinity)
        );
    }

    /// <summary>
    /// Passives are left out of activeSkills. Each active skill has its static effects cached and
    /// its cooldown reset, and the first one becomes the default selection. With no active skills,
    /// selectedSkill keeps its previous value.
    /// </summary>
    void initSkills()
    {
        activeSkills = new List<Skill>();

        foreach (Skill skill in character.skills)
        {
            if (skill.isPassive)
            {
                continue;
            }

            skill.CacheStaticEffects();
            skill.currentCooldown = 0;
            activeSkills.Add(skill);
        }

        if (activeSkills.Count > 0)
        {
            selectedSkill = activeSkills[0];
        }
    }

    public void ShowMissTextTargetingThis(int hitNumber = -1)
    {
        BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(), "evasion", "Miss", GetBattleTextQueueID(hitNumber), hitNumber);
    }

    public void ShowReviveTextTargetingThis(int hitNumber = -1)
    {
        BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(), "heal", "Revive", GetBattleTextQueueID(hitNumber), hitNumber);
    }

    /// <summary>
    /// Damage is rounded before it is subtracted. HP is floored at 0, or at 1 for the hero team in
    /// a tutorial battle that is neither the intro nor PvP. A fighter that was already at 1 HP
    /// under that clamp shows "Miss". Example: HP 1 and 30 damage gives HP 1 and a Miss text.
    /// </summary>
    public void ApplyDamage(float amount, bool triggerHit, string breakdown)
    {
        bool initiallyDead = character.isDead;
        bool wasAtOneHp = Mathf.Approximately(character.hp, 1.0f);
        float rounded = Mathf.Round(amount);
        breakdown += "rounded: " + rounded + "\n";
        character.hp -= rounded;

        bool clampHpToOne = isHeroTeam && IntroTutorialManager.isTutorial && !IntroTutorialManager.isIntroBattle && !(BattleInitData.pvpID > 0);
        character.hp = Mathf.Max(character.hp, clampHpToOne ? 1.0f : 0.0f);

        Debug.Log("Damage breakdown: \n" + breakdown + "\n final health of target character " + character.hp);
        if (menu_BattleOptions.s_FullDamageBreakdownOn)
        {
            PopupManager.Instance().NewOkayPopup("Full Damage Breakdown", breakdown);
        }

        // The fighter is recorded as killed only on the change from alive to dead, so further hits
        // on a corpse do not add it again.
        if (!initiallyDead && character.isDead)
        {
            BattleManager.Instance().charactersKilledThisTurn.Add(this);
        }
        
        if (clampHpToOne && wasAtOneHp)
        {
            ShowMissTextTargetingThis();
        }

        if (character.isBoss && onBossHPUpdate != null)
        {
            onBossHPUpdate(character.hp);
        }

        // Thresholds are checked after HP and the boss event are updated, so threshold effects see
        // the final HP.
        ThresholdEffect.CheckThresholds(character);

        if (triggerHit)
        {
            if (character.isDead)
            {
                battleChar.SetAnimatorDead(true);
            }

            battleChar.TriggerAnimatorHit();
        }
    }

    /// <summary>
    /// Heals on a dead fighter are ignored, since Revive is the only path back to life. The result
    /// is rounded and clamped to the range 0 to maxHP.
    /// </summary>
    public void ApplyHeal(float amount, bool triggerBuff, string breakdown)
    {
        if (character.isDead)
        {
            return;
        }

        float rounded = Mathf.Round(amount);
        breakdown += "rounded: " + rounded + "\n";
        character.hp += rounded;
        character.hp = Mathf.Clamp(character.hp, 0.0f, character.maxHP);
        breakdown += "(character hp clamped to maxHP)\n";

        Debug.Log("Heal amount breakdown:\n" + breakdown);
        if (menu_BattleOptions.s_FullDamageBreakdownOn)
        {
            PopupManager.Instance().NewOkayPopup("Full Heal Breakdown", breakdown);
        }

        ThresholdEffect.CheckThresholds(character);

        if (triggerBuff)
        {
            battleChar.TriggerAnimatorBuff();
        }
    }

    /// <summary>
    /// Order matters here. Cooldowns are reset and ChargeUp, inactive-rendering, detrimental,
    /// Deathless and reviving LastGasp effects are removed before HP is raised and the death
    /// visuals are undone. Passives are then reapplied without revive-type ones, so a fighter
    /// cannot earn another revive from its own passives.
    /// </summary>
    public void Revive(float amount)
    {
        if (!character.isDead)
        {
            // Already alive; leave.
            Debug.Log(gameObject.name + "." + GetType().Name + ".Revive: Trying to revive a character that is not dead.");
            return;
        }
        // refresh all skills;
        foreach (Skill skill in activeSkills)
        {
            skill.currentCooldown = 0;
        }

        character.RemoveEffect(EffectType.ChargeUp);
        character.RemoveEffectsWhere(x => x.rendersInactive);
        character.RemoveEffectsWhere(x => x.isDetrimental);
        character.RemoveEffect(EffectType.Deathless);
        character.RemoveEffectsWhere(x => x.type == EffectType.LastGasp && x.staticSequence.Any(y => y.type == EffectType.Revive));
        battleChar.GetAnimator().gameObject.SetActive(true);

        character.hp += Mathf.Round(amount);
        character.hp = Mathf.Clamp(character.hp, 0.0f, character.maxHP);

        deathHandler.UndoDeath();

        ApplyPassives(true, includeRevives: false);
        ThresholdEffect.CheckThresholds(character);
    }

    /// <summary>
    /// Every LastGasp effect gets OnDeath. The result tells Killed whether to wait for that
    /// animation.
    /// </summary>
    public bool PerformLastGasp()
    {
        List<Effect> effects = character.GetEffectsOfType(EffectType.LastGasp);

        if (effects.Count > 0)
        {
            foreach (LastGaspEffect le in effects)
            {
                le.OnDeath();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the first Deathless effect is tried. A successful override marks a value update
    /// directly, leaving the frame flag as it is.
    /// </summary>
    public bool OverridePotentialDeath()
    {
        List<Effect> deathless = character.GetEffectsOfType(EffectType.Deathless);

        if (deathless.Count > 0)
        {
            DeathlessEffect dless = (DeathlessEffect)deathless[0];
            if (dless.OverrideDeath())
            {
                m_ValueUpdateRequired = true;
                return true;
            }
        }

        return false;
    }

    void Awake()
    {
        // The death handler is searched for among inactive children too, while BattleChar is found
        // only on active ones.
        deathHandler = GetComponentInChildren<DeathEffects2>(true);
        if (deathHandler == null)
        {
            Debug.LogError(string.Format("BattleCharacter.Awake: Cannot find DeathEffects2 component on character {0}.", name), gameObject);
        }
        battleChar = GetComponentInChildren<BattleChar>();
        if (battleChar == null)
        {
            Debug.LogError(string.Format("BattleCharacter.Awake: Cannot find BattleChar component on character {0}.", name), gameObject);
        }
    }

    void LateUpdate()
    {
        if(m_ValueUpdateRequired)
        {
            // The first LateUpdate after the flag is set only marks the frame. The next one clears
            // the flag, so readers get a frame in which to pick up the new value.
            if (m_ValueUpdateFrame) // Make sure this goes though after health bar update
            {
                m_ValueUpdateRequired = false;
                m_ValueUpdateFrame = false;
            }
            else
            {
                m_ValueUpdateFrame = true;
            }
        }

        // Prevents issue where the death animation doesn't play because the GO was already deactivated.
        if (character == null || character.isDead)
        {
            // The model is hidden only after the death effect reports dead and no longer dying, so
            // the death animation can finish first. A missing character hides it at once.
            if (character == null || (deathHandler != null && character.isDead && deathHandler.IsDead() && !deathHandler.IsDying()))
            {
                battleChar.GetAnimator().gameObject.SetActive(false);
            }
        }
    }

    public override string ToString()
    {
        // Doubled braces produce literal braces around the base string, followed by the
        // character's names, or by the object name when no character is set.
        return $"{{{base.ToString()}}} {(character != null ? character.displayName + " " + character.name : name)}";
    }
}
