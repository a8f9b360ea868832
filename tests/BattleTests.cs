using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    /// As CharSetup spawns a unit: its prefab from the asset bundles, a BattleCharacter on the copy, init.
    static BattleCharacter Spawn(bool isHero)
    {
        Character c = Character.FromCharacter(GSCharacter.ByID("knight"), 0);
        c.powerOverride = 1000f; // as DB_BattleDB sets a battle unit's power
        var o = (GameObject)GameObject.Instantiate(ABM.Instance.loadAsset<GameObject>(c.resourceName));
        BattleCharacter bc = o.AddComponent<BattleCharacter>();
        bc.character = c;
        bc.init(isHero);
        return bc;
    }

    [Fact]
    public void ADamageEffectTakesTheGameRulesDamageFromTheTarget()
    {
        var properties = new Dictionary<string, float> { { "hp weight", 2f }, { "damage weight", 0.3f }, { "speed weight", 1f }, { "crit weight", 1f },
            { "double chance weight", 1f }, { "speed power damage reduction fraction", 0f }, { "speed power crit bonus fraction", 0f }, { "low chance bonus fraction", 0f } };
        WriteTable("Properties", properties.ToDictionary(p => p.Key, p => new GSProperties { id = p.Key, value = p.Value }));
        WriteTable("EffectType", new Dictionary<string, GSEffectType> { { "damage", new GSEffectType { id = "damage", type = EffectType.Damage, displayName = "Damage" } } });
        WriteTable("Effect", new Dictionary<string, GSEffect> { { "strike hit", new GSEffect {
            id = "strike hit", type = EffectType.Damage, statAffected = StatType.hp, statSource = StatType.attackPower, statSourceFraction = 1.5f } } });
        WriteTable("Skill", new Dictionary<string, GSSkill> { { "strike", new GSSkill {
            id = "strike", skillID = "strike", displayName = "Strike", numTargets = 1, targetType = SkillTargetType.Enemies, effect1 = "strike hit", fraction1 = 1f } } });
        WriteTable("Character", new Dictionary<string, GSCharacter> { { "knight", new GSCharacter { id = "knight", classID = 1, name = "Knight", displayName = "Sir",
            rarity = 1, affinity = "Dark", race = "Human", fractionAttack = 0.4f, fractionDefense = 0.5f, defense = 0.25f, critDamage = 1.5f, resourceName = "knight", skillID1 = "strike" } } });
        WriteTable("LevelExperience", new Dictionary<string, GSLevelExperience> { { "level 1", new GSLevelExperience { id = "level 1", level = 1 } } });
        Engine.AddPrefab("knight", typeof(BattleChar), typeof(DeathEffects2));
        LoadBindata();
        GSProperties.LoadFromBinary(); GSEffectType.LoadFromBinary(); GSEffect.LoadFromBinary(); GSSkill.LoadFromBinary(); GSCharacter.LoadFromBinary(); GSLevelExperience.LoadFromBinary();
        // the lookups that a game built from the tables it read before (another test's game)
        new GSEffectType().ClearCache(); new GSEffect().ClearCache(); new GSSkill().ClearCache(); new GSCharacter().ClearCache();
        UnityEngine.Random.InitState(7);

        BattleCharacter hero = Spawn(true), foe = Spawn(false);
        // maxHP = fractionDefense 0.5 × power 1000 × hp weight 2 / (1 + defense 0.25)
        Assert.Equal(800f, foe.character.hp);

        // as a skill does: its effects spawned from the static effect rows, then applied
        Effect hit = hero.selectedSkill.SpawnEffects(hero, foe).Single();
        Assert.IsType<DamageEffect>(hit);
        hit.Apply();

        // damage = attackPower (fractionAttack 0.4 × 1000) × statSourceFraction 1.5 × damage weight 0.3 × (1 − defense 0.25) = 135; crit 0
        Assert.Equal(800f - 135f, foe.character.hp);
        Assert.Equal(800f, hero.character.hp);
    }
}
