/*
 * Builds the battle's characters from BattleInitData and places them on the RailManager, and also
 * logs their stats for debugging. setupHeroes and setupEnemies each walk an init-data array. They
 * report null entries or missing prefabs through onError and skip them, instantiate each prefab
 * with a BattleCharacter attached, and fill the caller's dictionary. They call init on every
 * entry, and only then register the characters with the rail. Rail group 0 holds the heroes, and
 * enemy group g goes to rail group g + 1. Groups of regular characters are ordered by capsule
 * radius; a group with any boss keeps its init-data order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using Core;

public class CharSetup
{
    private int idCounter = -10;
    /// <summary>
    /// Scale applied to MiniBoss enemies before their fixed dimensions are recalculated.
    /// </summary>
    private static readonly float MINIBOSS_SCALE = 1.2f;

    /// <summary>
    /// Heroes are keyed by unitID, so two init entries sharing a unitID make Dictionary.Add throw.
    /// init(true) runs after all heroes are created, for every value in the dictionary, including
    /// any entries that were already there.
    /// </summary>
    public void setupHeroes(RailManager m, Dictionary<int, BattleCharacter> heroes, System.Action<string> onError)
    {
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>(BattleInitData.heroes.Length);

        for (var heroIndex = 0; heroIndex < BattleInitData.heroes.Length; heroIndex++)
        {
            var c = BattleInitData.heroes[heroIndex];

            // Hero BattleInitChar should never be null.
            if (c == null)
            {
                // BI-10967
                if (onError != null)
                {
                    onError("hero missing, index " + heroIndex);
                }
                
                continue;
            }

            // Any BattleInitChar without a prefab should fail here.
            GameObject src = ABM.Instance.loadAsset<GameObject>(c.resourceName);

            if (src == null)
            {
                if (onError != null)
                {
                    onError("hero character prefab missing for " + c.displayName + " " + c.name);
                }
                
                continue;
            }
            
            GameObject o = (GameObject)GameObject.Instantiate(src);
            BattleCharacter comp = o.AddComponent<BattleCharacter>();

            // Drop shadows are on only at quality level 0.
            comp.battleChar.SetDropShadowActive(QualitySettings.GetQualityLevel() == 0);

            battleCharacters.Add(comp);
            heroes.Add(c.unitID, comp);
            comp.character = c;
            comp.cpuController = new CPUController(comp);
        }

        foreach (BattleCharacter bc in heroes.Values)
        {
            bc.init(true);
        }      

        AddCharactersInOrder(0, battleCharacters, m);
    }

    /// <summary>
    /// Enemies are keyed by their index in BattleInitData.enemies[group], not by unitID. A skipped
    /// entry therefore leaves a gap: if entry 1 fails, only keys 0, 2 and 3 exist. Each object is
    /// deactivated once it is set up.
    /// </summary>
    public void setupEnemies(RailManager m, int group, Dictionary<int, BattleCharacter> enemies, System.Action<string> onError)
    {
        bool allEnemiesRegular = true;
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>(BattleInitData.enemies[group].Length);

        for (var enemyIndex = 0; enemyIndex < BattleInitData.enemies[group].Length; enemyIndex++)
        {
            var c = BattleInitData.enemies[group][enemyIndex];

            // Enemy BattleInitChar should never be null.
            if (c == null)
            {
                // BI-10967
                if (onError != null)
                {
                    onError("enemy missing, group " + group + ", index " + enemyIndex);
                }

                continue;
            }

            // Any BattleInitChar without a prefab should fail here.
            GameObject src = ABM.Instance.loadAsset<GameObject>(c.resourceName);

            if (src == null)
            {
                // BI-10967
                if (onError != null)
                {
                    onError("enemy character prefab missing for " + c.displayName + " " + c.name);
                }

                continue;
            }

            GameObject o = (GameObject)GameObject.Instantiate(src);
            BattleCharacter comp = o.AddComponent<BattleCharacter>();
            battleCharacters.Add(comp);
            comp.cpuController = new CPUController(comp);
        
            // Enemies face the opposite way from heroes.
            comp.battleChar.flip();

            comp.battleChar.SetDropShadowActive(QualitySettings.GetQualityLevel() == 0);

            enemies.Add(enemyIndex, comp);
            comp.character = c;

            if (c.bossType == BattleInitChar.BossType.MiniBoss)
            {
                // Scaling comes first so that CalculateFixedDimensions stores the enlarged size.
                Core.FXUtil.Scale(o, MINIBOSS_SCALE);
                comp.battleChar.CalculateFixedDimensions();
            }
            
            // Any boss type other than NotBoss, MiniBoss included, turns off size ordering for the
            // whole group.
            if (c.bossType != BattleInitChar.BossType.NotBoss)
            {
                allEnemiesRegular = false;
            }

            o.SetActive(false);
        }

        foreach (BattleCharacter bc in enemies.Values)
        {
            bc.init(false);
        }

        if (allEnemiesRegular)
        {
            AddCharactersInOrder(group + 1, battleCharacters, m);
        }
        else
        {
            // With a boss present, the init-data order is kept and teamIndex matches the list
            // position. Characters whose isBoss is set go through AddBoss rather than AddMember.
            for (int x = 0; x < battleCharacters.Count; x++)
            {
                battleCharacters[x].teamIndex = x;
                if (battleCharacters[x].character.isBoss)
                {
                    m.AddBoss(group + 1, battleCharacters[x].transform, x);
                }
                else
                {
                    m.AddMember(group + 1, battleCharacters[x].transform, x);
                }
            }
        }
    }

    /// <summary>
    /// Writes two log entries: one with selected combat stats, and one with every public field of
    /// GSCharacter. Heroes are numbered from 1. Enemies are numbered by group, then by position,
    /// both from 1, so the second enemy of the first group prints as "Enemy 1 2".
    /// </summary>
    public void LogStats()
    {
        string statString = "STATS PRINTOUT";
        string messageBox = "FULL PRINTOUT";

        statString += "\n\nHeroes";
        messageBox += "\n\nHeroes";
        int count = 1;
        foreach (var c in BattleInitData.heroes)
        {
            statString += "\nHero " + count;
            statString += GetStatLog(c);
            messageBox += "\nHero " + count;
            messageBox += GetFullLog(c);
            count++;
        }
        statString += "\n\nEnemies";
        messageBox += "\n\nEnemies";
        count = 1;
        foreach (Character[] v in BattleInitData.enemies)
        {
            int count2 = 1;
            foreach (var c in v)
            {
                statString += "\nEnemy " + count + " " + count2;
                statString += GetStatLog(c);
                messageBox += "\nEnemy " + count + " " + count2;
                messageBox += GetFullLog(c);
                count2++;
            }
            count++;
        }

        Debug.Log(statString);
        Debug.Log(messageBox);
    }

    /// <summary>
    /// Skill Power is read from willPower.
    /// </summary>
    private string GetStatLog(Character character)
    {
        string statString = System.String.Format("\n   Name: {0}" +
                                          "\n   Attack Power: {1}" +
                                          "\n   Crit: {2}" +
                                          "\n   Crit Damage: {3}" +
                                          "\n   Damage: {4}" +
                                          "\n   Defense: {5}" +
                                          "\n   Defense Power: {6}" +
                                          "\n   Level: {7}" +
                                          "\n   Max HP: {8}" +
                                          "\n   Skill Power: {9}" +
                                          "\n   Speed: {10}",
                                        character.displayName + " " + character.name,
                                        character.attackPower,
                                        character.Crit,
                                        character.CritDamage,
                                        character.damage,
                                        character.defenseRating,
                                        character.defensePower,
                                        character.level,
                                        character.maxHP,
                                        character.willPower,
                                        character.Speed);
        return statString;
    }

    /// <summary>
    /// Fields come from typeof(GSCharacter), not from the argument's runtime type, so extra fields
    /// on subclasses are left out. For instance fields, GetValue requires the object to be a
    /// GSCharacter or derived from it.
    /// </summary>
    private string GetFullLog(Character character)
    {
        string completeStatString = String.Empty;
        FieldInfo[] fields = typeof(GSCharacter).GetFields();
        foreach (var f in fields)
        {
            completeStatString += String.Format("\n   {0}: {1}", f.Name, f.GetValue(character));
        }
        return completeStatString;
    }

    /// <summary>
    /// Sorts the caller's list in place by ascending capsule radius. For example, radii 0.5, 0.3
    /// and 0.8 become 0.3, 0.5, 0.8 with teamIndex and slots 0, 1 and 2. List.Sort is not stable,
    /// so equal radii may come out in either order.
    /// </summary>
    private void AddCharactersInOrder(int groupNumber, List<BattleCharacter> battleCharacters, RailManager m)
    {
        //no more id lookups, just sort and attach..
        battleCharacters.Sort((a, b) => CalculateSizeRating(a).CompareTo(CalculateSizeRating(b)));

        for (int x = 0; x < battleCharacters.Count; x++)
        {
            battleCharacters[x].teamIndex = x;
            // x stays below Count, so Mathf.Min leaves the slot equal to x.
            m.AddMember(groupNumber, battleCharacters[x].transform, Mathf.Min(battleCharacters.Count - 1, x));

        }
    }

    /// <summary>
    /// Uses the first CapsuleCollider found on the character or its children, so each character
    /// needs one. The radius is the collider's local value, unaffected by transform scale.
    /// </summary>
    private float CalculateSizeRating(BattleCharacter character)
    {
        CapsuleCollider bc = character.GetComponentInChildren<CapsuleCollider>();
        return bc.radius;
    }

    /// <summary>
    /// Finds the child at "g{group}/{spotPrefix}{spot}"; for example, group 2, prefix "e" and spot
    /// 1 give "g2/e1". Returns null when no such child exists.
    /// </summary>
    private Transform getStartingTransform(int group, int spot, GameObject startingPos, string spotPrefix)
    {

        return startingPos.transform.FindChild("g" + group + "/" + spotPrefix + spot);

    }
    /// <summary>
    /// Loads the prefab from Resources under "classes/" plus the resourceName that
    /// GSCharacter.ByClassID gives for classID.
    /// </summary>
    private GameObject instantiateFromResources(int classID)
    {
        GameObject o = (GameObject)GameObject.Instantiate(Resources.Load("classes/" + GSCharacter.ByClassID(classID).resourceName));
        BattleChar bat = o.GetComponentInChildren<BattleChar>();

        return o;
    }
}
