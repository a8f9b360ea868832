/*
 * Holds one battle's live BattleCharacter objects and answers queries about them. Heroes are keyed
 * by unitID; enemies are keyed by group, then by index within the group. cs must be assigned
 * before setupHeroes or setupEnemies, which hand construction to CharSetup. The other methods
 * filter, count, recolor or strip effects from these dictionaries, some reading BattleManager's
 * state. Group lookups index enemies directly, so the group must be set up and not yet removed by
 * CleanUpPreviousWaves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CharManager
{
    
    public CharManager() { }
    public CharSetup cs;
    public Dictionary<int, BattleCharacter> heroes;
    public Dictionary<int, Dictionary<int, BattleCharacter>> enemies;
        

    /// <summary>
    /// Only enemies whose death handler reports dying or dead have their objects destroyed. The
    /// enemy groups and cs are cleared regardless, and heroes are left alone.
    /// </summary>
    public void CleanUp()
    {
        
        
        foreach (var enemyGroup in enemies.Values)
        {
            foreach (var char2 in enemyGroup.Values)
            {
                if(char2 != null)
                {
                    if (char2.deathHandler.IsDying())
                    {
                        GameObject.Destroy(char2.gameObject);
                    }
                    else if(char2.deathHandler.IsDead())
                    {
                        GameObject.Destroy(char2.gameObject);
                    }
                }
            }
        }
        enemies.Clear();
        cs = null;
    }

    public void UpdateValidTargets()
    {
        // Covers the heroes and the current group's enemies. A null possibleTargets marks all of
        // them invalid.
        foreach (BattleCharacter c in getChars(BattleManager.Instance().currentGroup))
        {
            c.isValidTarget = BattleManager.Instance().possibleTargets != null && BattleManager.Instance().possibleTargets.Contains(c);
        }
    }

    public void CleanUpPreviousWaves(int currentWave)
    {
        // currentWave 2 checks groups 0 and 1.
        for(int i = 0; i < currentWave; i++)
        {
            if(enemies.ContainsKey(i) && enemies[i].Count > 0)
            {
                bool wave_dead = true;
                foreach(int j in enemies[i].Keys)
                {
                    if(enemies[i][j] != null)
                    {
                        DeathEffects2 deathFx = enemies[i][j].GetComponentInChildren<DeathEffects2>(true);
                        // The true argument lets the search reach inactive children. An object is
                        // destroyed only once its death has started and all its fades, dissolves
                        // and death particles have finished.
                        if (deathFx != null && deathFx.IsDead() && !deathFx.IsDying())
                        {
                            GameObject.Destroy(enemies[i][j].gameObject);
                        }
                        else
                        {
                            // One enemy not yet finished keeps the whole group for a later call;
                            // null entries do not hold a group back.
                            wave_dead = false;
                        }
                    }
                }
                if (wave_dead)
                {
                    enemies[i].Clear();
                    enemies.Remove(i);
                }
            }
        }

    }

    /**
	 * Set up character data based on class ID
	 */
    public void setupHeroes(RailManager m, System.Action<string> onError)
    {
        // A fresh dictionary replaces any earlier one before CharSetup fills it.
        heroes = new Dictionary<int, BattleCharacter>();
        cs.setupHeroes(m, heroes, onError);
    }

    /**
	 * Handles grabbing the data for enemies and inserting it into the enemies dictionary
	 * Modifications the enemies var below
	 */
    public void setupEnemies(RailManager m, int group, System.Action<string> onError)
    {
        // The outer dictionary is created on first use. Calling again for the same group replaces
        // that group's dictionary instead of merging into it.
        if (enemies == null)
        {
            enemies = new Dictionary<int, Dictionary<int, BattleCharacter>>();
        }

        enemies[group] = new Dictionary<int, BattleCharacter>();

        cs.setupEnemies(m, group, enemies[group], onError);
    }

    
    public void removeEnemies(int groupNum)
    {
        if (!enemies.ContainsKey(groupNum))
        { // not doing a remove for missing data.
            return;
        }

       
    }

    public float moveHeroesToNextGroup(RailManager map, int groupNum)
    {
        float delay = 10f;

        {
            // The delay is whatever StartMovement reports for rail group 0, the heroes' group,
            // regardless of groupNum.
            delay = map.StartMovement(0);
        }

        return delay;

    }
    public float rotateHeroes(RailManager map, int groupNum)
    {

        // A fixed delay is returned; map and groupNum are not read.
        float delay = 0.2f;
        
        return delay;
    }

    /**
	 * Get all characters that are not dead
	 */
    public List<BattleCharacter> getAvailableChars(int groupNum)
    {
        // Heroes come first, then the group's enemies, leaving out the dead.
        List<BattleCharacter> charList = new List<BattleCharacter>();
        foreach (BattleCharacter c in heroes.Values)
        {
            if (c.character.isDead)
            {
                continue;
            }
            charList.Add(c);
        }

        foreach (BattleCharacter c in enemies[groupNum].Values)
        {
            if (c.character.isDead)
            {
                continue;
            }
            charList.Add(c);
        }

        return charList;
    }

    public List<BattleCharacter> getChars(int groupNum)
    {
        List<BattleCharacter> charList = new List<BattleCharacter>();
        foreach (BattleCharacter c in heroes.Values)
        {
            charList.Add(c);
        }

        foreach (BattleCharacter c in enemies[groupNum].Values)
        {
            charList.Add(c);
        }

        return charList;
    }

    public void SetTargettingColors(BattleCharacter currChar, int groupID)
    {
        // Only a hero's turn recolors enemies, by damage modifier: 0.75 gives grey, 1.5 gives
        // green, and exactly 1.0 gives white. An enemy's turn leaves colors unchanged.
        if(currChar.isHeroTeam)
        {
            foreach (BattleCharacter enemy in enemies[groupID].Values)
            {
                float dmgMod = currChar.character.GetDamageModifier(enemy.character);
                if (dmgMod < 1.0f)
                {
                    enemy.targettingColor = Color.grey;
                }else if(dmgMod > 1.0f)
                {
                    enemy.targettingColor = Color.green;
                }
                else
                {
                    enemy.targettingColor = Color.white;
                }
            }
            
        }
    }

    public bool HeroExists(System.Predicate<BattleCharacter> comparison)
    {
        foreach (var c in this.heroes.Values)
        {
            // Dead characters are skipped before the predicate runs, so it never sees them. An
            // empty team gives false.
            if (!c.character.isDead && comparison(c))
            {
                return true;
            }
        }

        return false;
    }

    public bool EnemyExists(int group, System.Predicate<BattleCharacter> comparison)
    {
        foreach (var c in this.enemies[group].Values)
        {
            if (!c.character.isDead && comparison(c))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasAllyWhere(BattleCharacter battleCharacter, int group, System.Predicate<BattleCharacter> comparison)
    {
        // The side is chosen by the isHeroTeam flag, not by dictionary membership.
        if (battleCharacter.isHeroTeam)
        {
            return HeroExists(comparison);
        }
        else
        {
            return EnemyExists(group, comparison);
        }
    }

    public bool HasEnemyWhere(BattleCharacter battleCharacter, int group, System.Predicate<BattleCharacter> comparison)
    {
        if (battleCharacter.isHeroTeam)
        {
            return EnemyExists(group, comparison);
        }
        else
        {
            return HeroExists(comparison);
        }
    }

    public Dictionary<int, BattleCharacter> getAllies(BattleCharacter c, int group)
    {
        // Here membership in heroes decides the side, so a hero dropped by removeDeadHeroes gets
        // the enemy group back.
        if (heroes.ContainsValue(c))
        {
            return heroes;
        }
        return enemies[group];
    }

    public Dictionary<int, BattleCharacter> getEnemies(BattleCharacter c, int group)
    {
        // Any character outside this enemy group, heroes included, gets the group as its enemies.
        if (enemies[group].ContainsValue(c))
        {
            return heroes;
        }
        return enemies[group];
    }
    /**
	 * Is this group missing?
	 */
    public bool doesEnemyGroupExist(int groupID)
    {
            // Checks BattleInitData, not the enemies dictionary, so a group removed by
            // CleanUpPreviousWaves still exists here. With three groups, ids 0 to 2 give true and
            // 3 gives false.
            if (BattleInitData.enemies.Count <= groupID)
            {
                return false;
            }

        return true;
    }

    /**
	 * is everyone in this group dead?
	 */
    public bool isEnemyGroupDead(int groupID)
    {
        // An empty group counts as dead.
        foreach (BattleCharacter c in enemies[groupID].Values)
        {
            if (!c.character.isDead)
            {
                return false; // someone is still alive
            }
        }

        return true;
    }

    /**
	 * Are all heroes dead (aka game over)?
	 */
    public bool areAllHeroesDead()
    {
        foreach (BattleCharacter c in heroes.Values)
        {
            if (!c.character.isDead)
            {
                return false; // someone is still alive
            }
        }
        return true;
    }

    /**
	 * Count the number of dead enemies. Used to calculate the drop rate
	 */
    public int getDeadEnemyCount()
    {
        int count = 0;

        // Only groups still held in enemies are counted, so removed waves add nothing.
        foreach (int group in enemies.Keys)
        {
            foreach (BattleCharacter c in enemies[group].Values)
            {
                if (c.character.isDead)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /**
	 * Removes all heroes that have died from the heroes dictionary
	 */
    public void removeDeadHeroes()
    {
        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        List<int> deadHeroes = new List<int>();

        foreach (int key in heroes.Keys)
        {
            if (heroes[key].character.isDead)
            {
                deadHeroes.Add(key);
            }
        }

        foreach (int deadHeroKey in deadHeroes)
        {
            heroes.Remove(deadHeroKey);
        }
    }

    // remove all effects with rendersInactive = true
    public void removeEffectsOnRoundOver()
    {
        // Only heroes are checked. Effects with rendersInactive set, or of type ChargeUp, are
        // gathered first and removed in a second pass.
        foreach (BattleCharacter c in heroes.Values)
        {
            List<Effect> toRemove = new List<Effect>();

            foreach (Effect ef in c.character.GetAllEffects())
            {
                if (ef.rendersInactive || ef.type == EffectType.ChargeUp)
                {
                    toRemove.Add(ef);
                }
            }

            foreach (Effect r in toRemove)
            {
                c.character.RemoveEffect(r);
            }
        }
    }

    public void removeEffectsFromDeadChars(int group)
    {
        // Teams come from BattleManager, and group is not read. Each dead character loses all its
        // effects. Every character also loses effects with negative duration that the dead one
        // cast from a passive skill. The lazy Concat re-enumerates both teams on each pass.
        IEnumerable<BattleCharacter> chars = System.Linq.Enumerable.Concat(BattleManager.Instance().GetHeroTeam(), BattleManager.Instance().GetEnemyTeam());
        foreach (BattleCharacter deadBC in chars.Where(x => x.character.isDead))
        {
            deadBC.character.RemoveAllEffects();
            foreach (BattleCharacter bc in chars)
            {
                bc.character.RemoveEffectsWhere(x => x.caster == deadBC && x.sourceSkill.isPassive && x.duration < 0);

            }
        }


        
    }

    public bool isCharOnHeroTeam(BattleCharacter c)
    {
        // Membership in heroes decides the answer, so a hero removed by removeDeadHeroes reads as
        // not on the hero team.
        return heroes.ContainsValue(c);
    }

    public bool areCharsOnSameTeam(BattleCharacter c1, BattleCharacter c2)
    {
        bool isC1OnHero = isCharOnHeroTeam(c1);
        bool isC2OnHero = isCharOnHeroTeam(c2);

        return isC1OnHero == isC2OnHero;
    }
}
