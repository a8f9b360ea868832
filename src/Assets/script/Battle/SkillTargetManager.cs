/*
 * Builds the list of characters a skill may target in the current battle group and scores them. A
 * skill is reduced to three things: its target type, whether it hits a single target (only then
 * does taunt apply), and whether any static effect revives. The matching characters are wrapped in
 * SkillTarget entries, and taunt can narrow an enemy list. Dead or living characters are then
 * dropped depending on the revive flag. The static Prefer helpers later raise or scale each
 * entry's m_Points by health or class.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkillTargetManager {

    /// <summary>
    /// Pairs a BattleCharacter with a validity flag and a score that starts at 100, which the
    /// Prefer helpers add to or multiply.
    /// </summary>
    public class SkillTarget {

        public bool m_InvalidTarget;
        private BattleCharacter m_Character;

        public int m_Points = 100;

        public SkillTarget(BattleCharacter character) {
            this.m_Character = character;
            // Dead characters start out invalid; TargetDeadCharacters can later invert this for
            // revive skills.
            this.m_InvalidTarget = m_Character.character.isDead;
        }

        /// <summary>
        /// Entries follow the dictionary's value enumeration order, and the keys are discarded.
        /// </summary>
        public static List<SkillTarget> ToSkillTargetList(Dictionary<int, BattleCharacter> characters)
        {
            var targets = new List<SkillTarget>();
            foreach (var character in characters.Values) {
                targets.Add(new SkillTarget(character));
            }
            return targets;
        }

        public static List<SkillTarget> ToSkillTargetList(List<BattleCharacter> characters) {
            var targets = new List<SkillTarget>();
            foreach (var character in characters) {
                targets.Add(new SkillTarget(character));
            }
            return targets;
        }

        public static List<BattleCharacter> ToCharacterList(List<SkillTarget> targets) {
            var characters = new List<BattleCharacter>();
            foreach (var target in targets) {
                characters.Add(target.GetCharacter());
            }

            return characters;
        }

        public BattleCharacter GetCharacter() {
            return this.m_Character;
        }
    }

    /// <summary>
    /// numTargets == 1 marks a single-target skill, the only kind that taunt restricts; any Revive
    /// static effect switches the result to dead targets.
    /// </summary>
    public static List<SkillTarget> GetAllPossibleTargets(BattleCharacter battleCharacter, Skill skill) {
        var containsRevive = skill.staticEffectsWithSequences.Any(x => x.type == EffectType.Revive);
        return GetAllPossibleTargets(battleCharacter, skill.targetType, skill.numTargets == 1, containsRevive);
    }

    /// <summary>
    /// Example: for Enemies with affectedByTaunt true, if one living enemy has Taunt, only that
    /// enemy is returned. The default case behaves the same as Any.
    /// </summary>
    public static List<SkillTarget> GetAllPossibleTargets(BattleCharacter battleCharacter, SkillTargetType skillTargetType, bool affectedByTaunt, bool targetsDead = false) {
        var battleManager = BattleManager.Instance();
        var characterManager = battleManager.characterManager;

        var targets = new List<SkillTarget>();

        switch(skillTargetType) {
            case SkillTargetType.Allies:
                targets = SkillTarget.ToSkillTargetList(characterManager.getAllies(battleCharacter, battleManager.currentGroup));
                break;
            case SkillTargetType.Caster:
                // Key 0 has no meaning, because only the dictionary's values are read.
                targets = SkillTarget.ToSkillTargetList(new Dictionary<int, BattleCharacter> { { 0, battleCharacter } });
                break;
            case SkillTargetType.Enemies:
                Dictionary<int, BattleCharacter> possibleTargets = characterManager.getEnemies(battleCharacter, battleManager.currentGroup);
                if (affectedByTaunt) {
                    possibleTargets = CheckForTaunt(possibleTargets);
                }
                targets = SkillTarget.ToSkillTargetList(possibleTargets);
                break;
            case SkillTargetType.Any:
                targets = SkillTarget.ToSkillTargetList(characterManager.getChars(battleManager.currentGroup));
                break;
            default:
                targets = SkillTarget.ToSkillTargetList(characterManager.getChars(battleManager.currentGroup));
                break;
        }

        // Remove all dead or alive characters, depending on what we want
        if (targetsDead) {
            // Revive mode keeps only dead characters, and excludes bosses even when they are dead.
            targets.RemoveAll(x => !x.GetCharacter().character.isDead || x.GetCharacter().character.isBoss);
        }
        else {
            targets.RemoveAll(x => x.GetCharacter().character.isDead);
        }

        return targets;
    }

    /// <summary>
    /// Returns a new dictionary keyed by unitID that holds only the taunting characters, or the
    /// original dictionary untouched when none taunt.
    /// </summary>
    static Dictionary<int, BattleCharacter> CheckForTaunt(Dictionary<int, BattleCharacter> possibleTargets) {
        Dictionary<int, BattleCharacter> characterWithTaunt = new Dictionary<int, BattleCharacter>();

        // Check all characters in the possible targets for taunt
        // Save them all into characterWithTaunt if one was found

        foreach (var character in possibleTargets.Values) {
            if (character.character.HasEffect(EffectType.Taunt)) {
                characterWithTaunt.Add(character.character.unitID, character);
            }
        }

        if (characterWithTaunt.Count > 0) {
            return characterWithTaunt;
        }

        // If no effect with taunt was found, just return the possible targets that were initially passed in
        return possibleTargets;
    }

    /// <summary>
    /// Overwrites the flag the constructor set, so living characters become invalid and dead ones
    /// valid.
    /// </summary>
    static void TargetDeadCharacters(List<SkillTarget> targets) {
        foreach (var target in targets) {
            target.m_InvalidTarget = !target.GetCharacter().character.isDead;
        }
    }

    /// <summary>
    /// Adds (val1 − health percent) × modifier to each score, skipping targets whose score is
    /// already at or below zero. Example: val1 100, hp 30 of 120 gives 25%; with modifier 0.5 that
    /// adds (int)37.5 = 37, so the score goes from 100 to 137.
    /// </summary>
    static void PreferLowHealth(List<SkillTarget> targets, float modifier, int val1) {

        foreach (var target in targets)
        {
            if (target.m_Points <= 0)
                continue;

            BattleCharacter chara = target.GetCharacter();
            var healthPercent = (int)((chara.character.hp * 100f) / chara.character.maxHP);
            
            var add_pts = (int)((float)(val1 - healthPercent) * modifier);
            Debug.Log("add pts: " + add_pts);

            target.m_Points += add_pts;
        }

    }

    /// <summary>
    /// Multiplies the score of every target whose classID matches, truncating to int; for example
    /// 100 × 1.5 gives 150.
    /// </summary>
    static void PreferClass(List<SkillTarget> targets, float modifier, int classID, int pct)
    {
        foreach (SkillTarget target in targets)
        {
            BattleCharacter chara = target.GetCharacter();

            if (chara.character.classID == classID)
            {
                target.m_Points = (int)((float)target.m_Points * modifier);
            }
        }
    }

    /// <summary>
    /// A moreVal of 1 scales targets at or below percent; any other value scales targets at or
    /// above it. Both bounds are inclusive. Example: moreVal 0, percent 50 and a target at 60%
    /// health, so that target is scaled.
    /// </summary>
    static void PreferAboveOrBellowHealthPercent(List<SkillTarget> targets, float modifier, int moreVal, int percent) {
        bool lessThan = moreVal == 1 ? false : true;

        foreach (var target in targets)
        {
            BattleCharacter chara = target.GetCharacter();
            var healthPercent = (int)((chara.character.hp * 100f) / chara.character.maxHP);

            if (lessThan && healthPercent >= percent) {
                target.m_Points = (int)((float)target.m_Points * modifier);
            }
            else if (!lessThan && healthPercent <= percent) {
                target.m_Points = (int)((float)target.m_Points * modifier);
            }
        }
    }

}
