using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    /// As CharSetup spawns a unit: its prefab from the asset bundles, a BattleCharacter on the copy, init.
    static BattleCharacter Spawn(bool isHero, int unitID)
    {
        Character c = Character.FromCharacter(GSCharacter.ByID("knight"), 0, unitID);
        c.powerOverride = 1000f; // as DB_BattleDB sets a battle unit's power
        var o = (GameObject)GameObject.Instantiate(ABM.Instance.loadAsset<GameObject>(c.resourceName));
        BattleCharacter bc = o.AddComponent<BattleCharacter>();
        bc.character = c;
        bc.init(isHero);
        return bc;
    }

    /// The static tables of a knight with a strike, a bash that stuns (cooldown 2) and a firebomb that burns (2 turns),
    /// and the properties their math reads; then a hero and a foe, and the battle's manager (not started).
    void SetUpKnights(out BattleCharacter hero, out BattleCharacter foe)
    {
        var properties = new Dictionary<string, float> { { "hp weight", 2f }, { "damage weight", 0.3f }, { "speed weight", 1f }, { "crit weight", 1f },
            { "double chance weight", 1f }, { "speed power damage reduction fraction", 0f }, { "speed power crit bonus fraction", 0f }, { "low chance bonus fraction", 0f },
            { "cooldown 0 multiplier", 1f } };
        WriteTable("Properties", properties.ToDictionary(p => p.Key, p => new GSProperties { id = p.Key, value = p.Value }));
        WriteTable("EffectType", new[] { EffectType.Damage, EffectType.Burning, EffectType.Stun }.ToDictionary(t => t.ToString(),
            t => new GSEffectType { id = t.ToString(), type = t, displayName = t.ToString(), maxStacks = 1, isDetrimental = t != EffectType.Damage }));
        WriteTable("Effect", new Dictionary<string, GSEffect> {
            { "strike hit", new GSEffect { id = "strike hit", type = EffectType.Damage, statAffected = StatType.hp, statSource = StatType.attackPower, statSourceFraction = 1.5f, chance = 1f } },
            { "stun", new GSEffect { id = "stun", type = EffectType.Stun, duration = 1, chance = 1f } },
            { "burn", new GSEffect { id = "burn", type = EffectType.Burning, statAffected = StatType.hp, statSource = StatType.attackPower, statSourceFraction = 0.5f, duration = 2, chance = 1f } } });
        WriteTable("Skill", new Dictionary<string, GSSkill> {
            { "strike", new GSSkill { id = "strike", skillID = "strike", displayName = "Strike", numTargets = 1, targetType = SkillTargetType.Enemies, effect1 = "strike hit", fraction1 = 1f } },
            { "bash", new GSSkill { id = "bash", skillID = "bash", displayName = "Bash", numTargets = 1, targetType = SkillTargetType.Enemies, cooldown = 2, effect1 = "stun", fraction1 = 1f } },
            { "firebomb", new GSSkill { id = "firebomb", skillID = "firebomb", displayName = "Firebomb", numTargets = 1, targetType = SkillTargetType.Enemies, effect1 = "burn", fraction1 = 1f } } });
        WriteTable("Character", new Dictionary<string, GSCharacter> { { "knight", new GSCharacter { id = "knight", classID = 1, name = "Knight", displayName = "Sir",
            rarity = 1, affinity = "Dark", race = "Human", fractionAttack = 0.4f, fractionDefense = 0.5f, defense = 0.25f, critDamage = 1.5f, resourceName = "knight",
            skillID1 = "strike", skillID2 = "bash", skillID3 = "firebomb" } } });
        WriteTable("LevelExperience", new Dictionary<string, GSLevelExperience> { { "level 1", new GSLevelExperience { id = "level 1", level = 1 } } });
        Engine.AddPrefab("knight", typeof(BattleChar), typeof(DeathEffects2));
        LoadBindata();
        GSProperties.LoadFromBinary(); GSEffectType.LoadFromBinary(); GSEffect.LoadFromBinary(); GSSkill.LoadFromBinary(); GSCharacter.LoadFromBinary(); GSLevelExperience.LoadFromBinary();
        // the lookups that a game built from the tables it read before (another test's game)
        new GSEffectType().ClearCache(); new GSEffect().ClearCache(); new GSSkill().ClearCache(); new GSCharacter().ClearCache();
        UnityEngine.Random.InitState(7);
        // the Battle scene's manager (not started) with the units of one wave, its banter and its camera
        BattleManager battle = new GameObject("battle").AddComponent<BattleManager>();
        battle.enabled = false;
        Engine.CreateScene(new[] { typeof(DialogueManager) });
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        CameraMovementController.Instance();
        hero = Spawn(true, 1);
        foe = Spawn(false, 2);
        BattleInitData.enemies = new List<Character[]> { new[] { foe.character } };
        battle.characterManager = new CharManager { heroes = new Dictionary<int, BattleCharacter> { { 0, hero } },
            enemies = new Dictionary<int, Dictionary<int, BattleCharacter>> { { 0, new Dictionary<int, BattleCharacter> { { 0, foe } } } } };
    }

    /// Runs a coroutine of the battle on the frame loop to its end.
    static void Run(MonoBehaviour owner, IEnumerator routine)
    {
        bool done = false;
        owner.StartCoroutine(Then(routine, () => done = true));
        Assert.True(Engine.RunUntil(() => done, 1000));
    }

    static IEnumerator Then(IEnumerator routine, System.Action then)
    {
        yield return routine;
        then();
    }

    /// The skill used as SkillManager uses one whose action has no controller: its effects at once.
    static void Use(BattleCharacter caster, BattleCharacter target, string skillID)
    {
        SkillManager skills = SkillManager.createSkillManager();
        Run(skills, skills.startSkill(caster, target, caster.activeSkills.Single(k => k.skillID == skillID), null, true));
    }

    /// A turn of the unit: every unit's turn start, then its end (BattleManager.initNextCharTurn, charActionDone).
    static void Turn(BattleCharacter active, params BattleCharacter[] all)
    {
        foreach (BattleCharacter bc in all) Run(bc, bc.newTurnStarting(active));
        foreach (BattleCharacter bc in all) Run(bc, bc.currentTurnEnding(active));
    }

    [Fact]
    public void ADamageEffectTakesTheGameRulesDamageFromTheTargetAndACritMultipliesIt()
    {
        SetUpKnights(out BattleCharacter hero, out BattleCharacter foe);
        // maxHP = fractionDefense 0.5 × power 1000 × hp weight 2 / (1 + defense 0.25)
        Assert.Equal(800f, foe.character.hp);

        // as a skill does: its effects spawned from the static effect rows, then applied
        Effect hit = hero.selectedSkill.SpawnEffects(hero, foe).Single();
        Assert.IsType<DamageEffect>(hit);
        hit.Apply();

        // damage = attackPower (fractionAttack 0.4 × 1000) × statSourceFraction 1.5 × damage weight 0.3 × (1 − defense 0.25) = 135; crit 0
        Assert.Equal(800f - 135f, foe.character.hp);
        Assert.Equal(800f, hero.character.hp);

        // a sure crit (crit 1): the attack power shrinks by 1 + crit × (critDamage − 1), the hit grows × critDamage 1.5: 90 × 1.5
        hero.character.crit = 1f;
        hero.selectedSkill.SpawnEffects(hero, foe).Single().Apply();
        Assert.Equal(800f - 135f - 135f, foe.character.hp);
    }

    [Fact]
    public void ASkillUsedWaitsItsCooldownInItsOwnersTurnsAndAStunnedUnitIsInactiveForItsTurn()
    {
        SetUpKnights(out BattleCharacter hero, out BattleCharacter foe);
        Use(hero, foe, "bash");
        Skill bash = hero.activeSkills.Single(k => k.skillID == "bash");
        Assert.True(foe.character.IsRenderedInactive());
        // the turn of the stunned unit passes (BattleManager skips it); at its end the stun is gone
        Turn(foe, hero, foe);
        Assert.False(foe.character.IsRenderedInactive());
        // cooldown 2 counts down at the starts of its owner's turns, not the foe's, and stops at 0
        var left = new List<int>();
        foreach (BattleCharacter active in new[] { hero, foe, hero, hero, hero })
        {
            Turn(active, hero, foe);
            left.Add(bash.currentCooldown);
        }
        Assert.Equal(new[] { 2, 2, 1, 0, 0 }, left);
    }

    [Fact]
    public void BurningHurtsItsHolderAtTheEndOfEachOfItsTurnsUntilItRunsOut()
    {
        SetUpKnights(out BattleCharacter hero, out BattleCharacter foe);
        Use(hero, foe, "firebomb");
        var health = new List<float> { foe.character.hp };
        for (int i = 0; i < 3; i++)
        {
            Turn(foe, hero, foe);
            health.Add(foe.character.hp);
        }
        // two ticks of the same damage, none on the third turn: the burn has run out
        float tick = health[0] - health[1];
        Assert.True(tick > 0f);
        Assert.Equal(new[] { 800f, 800f - tick, 800f - 2 * tick, 800f - 2 * tick }, health);
        Assert.False(foe.character.HasEffect(EffectType.Burning));
        Assert.Equal(800f, hero.character.hp);
    }

    [Fact]
    public void AnActionLeftWithNoTargetEndsAndItsControllerGoes()
    {
        // a skill whose one target could not be targeted: SkillManager waits until the action's controller is gone
        SetUpKnights(out BattleCharacter hero, out _);
        ActionController action = new GameObject("action").AddComponent<ActionController>();
        action.character = hero.gameObject;
        action.targetChars = new List<GameObject>();
        Run(action, action.startAction());
        Assert.True(Engine.RunUntil(() => action == null, 100));
    }

    [Fact]
    public void TheDeadAreCountedAndAWaveOrTheHeroesAllDeadEndTheBattle()
    {
        SetUpKnights(out BattleCharacter hero, out BattleCharacter foe);
        CharManager manager = BattleManager.Instance().characterManager;
        Assert.False(manager.isEnemyGroupDead(0));
        foe.ApplyDamage(1000f, true, "");
        Assert.True(foe.character.isDead);
        Assert.Contains(foe, BattleManager.Instance().charactersKilledThisTurn);
        Assert.True(manager.isEnemyGroupDead(0));
        Assert.False(manager.areAllHeroesDead());
        hero.ApplyDamage(1000f, true, "");
        Assert.True(manager.areAllHeroesDead());
    }
}
