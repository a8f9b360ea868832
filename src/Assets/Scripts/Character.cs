using System.Collections.Generic;
using System.Linq;
using DB;
using Core;
using System;
using ServerObjects;
using Newtonsoft.Json;

using UnityEngine;

/// <summary>
/// A wrapper for a GameSparks GSCharacter that handles things like Experience
/// </summary>
public class Character : GSCharacter
{
	//Multiplier applied to our own power calculations. Use this to make a character more/less powerful, like a boss or pet. Don't edit the power directly.
	public float aiOverride = -1f;
	protected float _multiplier = 1f;

	protected int _maxAwakenLevel = -1;

	public int rank;
	public int exp;
	public float hp;
	public float powerOverride;
	public Dictionary<int, int> unitKeys;
	public bool useSkillsInSequence;
	private List<Effect> effects;
	private int effectsHash;
	private PetManager.AnyUpdated petsUpdatedHandler;

	public BattleInitChar.BossType bossType { get; protected set; }

	public int unitID { get; set; }

	public BattleCharacter battleCharacter;

	//PROPERTIES

	public bool isMaxRank { get { return rank >= maxRank; } }

	public override Color rarityColor
	{
		get { return isMaxRank ? ColorConstants.RarityColor(rarity + 1) : ColorConstants.RarityColor(rarity); }
	}

	public string rarityNameWithRank
	{
		get { return GSCharacter.rarityNameForNumber(isMaxRank ? rarity + 1 : rarity); }
	}

	public override string rarityIcon
	{
		get { return "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityNameWithRank).Replace(" ", string.Empty); }
	}

	public string displayRarity
	{
		get
		{
			return isMaxRank ?
				GSCharacter.rarityNameForNumber(rarity + 1).ToUpper() :
				string.Format("{0} {1}", GSCharacter.rarityNameForNumber(rarity), Core.Util.NumberToRomanNumerals(rank));
		}
	}

	public float multiplier
	{
		get { return _multiplier; }
		set
		{
			_multiplier = value;
			if (hp > maxHP)
			{
				hp = maxHP;
			}
		}
	}

	//FACTORY METHOD

	public static Character FromCharacter(GSCharacter character, int exp, int unitID = -1, Dictionary<int, int> unitKeys = null, float currentHp = -1f, BattleInitChar.BossType bossType = BattleInitChar.BossType.NotBoss)
	{
		var str = Newtonsoft.Json.JsonConvert.SerializeObject(character);
		var temp = Newtonsoft.Json.JsonConvert.DeserializeObject<Character>(str);

		temp.exp = exp;
		temp.unitKeys = unitKeys != null ? unitKeys : new Dictionary<int, int>();
		temp.unitID = unitID >= 0 ? unitID : character.classID;
		temp.bossType = bossType;
		temp.effects = new List<Effect> ();
		temp.effectsHash = temp.GetEffectsHash();
		temp.hp = currentHp >= 0f ? Mathf.Round(currentHp) : temp.maxHP;

		// held weakly, so that the static event keeps no character alive and the finalizer can unsubscribe it
		var weakTemp = new WeakReference<Character>(temp);
		temp.petsUpdatedHandler = (pets, source) => { Character c; if (weakTemp.TryGetTarget(out c)) { c.PetsUpdated(pets, source); } };
		PetManager.OnAnyUpdate += temp.petsUpdatedHandler;

		return temp;
	}


	~Character()
	{
		PetManager.OnAnyUpdate -= petsUpdatedHandler;
	}

	//STATS


	private int _level = -1;
	private int _levelCacheForExp = 0;
	private int _levelCacheEffectsHash = 0;
	public int level
	{
		get
		{
			if (effectsHash != _levelCacheEffectsHash || exp != _levelCacheForExp || _level < 1)
			{
				_level = GSLevelExperience.levelFromExperience(rarity, exp);
				_level += Mathf.FloorToInt(CheckForEffectAndPetAddition(StatType.level, _level));
				_levelCacheForExp = exp;
				_levelCacheEffectsHash = effectsHash;
			}
			return _level;
		}
	}

	//Skills

	List<Skill> _skills = null;
	private int skillCacheAwakenLevel = -1;
	public List<Skill> skills
	{
		get
		{
			var awakenLevel = awakenedLevel;
			if (_skills == null || awakenLevel != skillCacheAwakenLevel)
			{
				_skills = new List<Skill>();
				//Look through the list of raw skills and see which ones to add to the list
				foreach (var kvp in rawSkills)
				{
					List<GSSkill> skillsInTree = kvp.Value;

					int baseSkillAwakenLevel = skillsInTree.Min(x => x.awakenLevel);
					int awakenToUse = awakenLevel;
					if (skillsOverridden)
					{
						awakenToUse = Mathf.Max(awakenLevel, baseSkillAwakenLevel);
					}

					var validSkills = skillsInTree.Where(x => x.awakenLevel <= awakenToUse);
					var mostAwakenedSkill = validSkills.OrderByDescending(x => x.awakenLevel).FirstOrDefault();
					if (mostAwakenedSkill != null)
					{
						_skills.Add(Skill.FromStaticSkill(mostAwakenedSkill, this));
					}
				}
				skillCacheAwakenLevel = awakenLevel;
			}
			return _skills;
		}
	}

	public int maxAwakeningLevel
	{
		get
		{
			if (_maxAwakenLevel < 0)
			{
				foreach (var kvp in rawSkills)
				{
					foreach (var skill in kvp.Value)
					{
						_maxAwakenLevel = Mathf.Max(_maxAwakenLevel, skill.awakenLevel);
					}
				}
			}
			return _maxAwakenLevel;
		}
	}

	public bool canAwaken
	{
		get
		{
			//Can't awaken if we're already fully awakened
			if (awakenedLevel >= maxAwakeningLevel)
			{
				return false;
			}

			//Get the currency and item costs of the next awakening
			int craftId = DB.AwakenDB.GetAwakeningCraftingID(classID, awakenedLevel + 1);
			List<DB.CraftingDB.cRequirement> requirements = DB.CraftingDB.GetCraftingRequirement (craftId);
			foreach (var item in requirements) {

				//Check for this amount of required currency
				if (item.craftingReqType == DB.CraftingDB.CURRENCY_CRAFTING_REQUIREMENT_TYPE) {
					if (!BlitzHelper.currentUser.UserHasResources (item.reqKey, item.reqVal))
						return false;
				}
				//Check for this amount of required item
				else if (item.craftingReqType == DB.CraftingDB.ITEM_CRAFTING_REQUIREMENT_TYPE) {
					if (!BlitzHelper.currentUser.items.ContainsKey (item.reqKey) || 
						BlitzHelper.currentUser.items[item.reqKey] < item.reqVal) {
						return false;
					}
				}

			}

			return true;
		}
	}

	public bool canRankUp
	{
		get
		{
			if (rank >= maxRank)
			{
				return false;
			}
			DB.CraftingDB.cRequirement requirement = ClassDB.GetRankupItem(classID, rank);
			return BlitzHelper.currentUser.items.ContainsKey(requirement.reqKey) &&
			            BlitzHelper.currentUser.items[requirement.reqKey] >= requirement.reqVal;
		}
	}

	public Skill nextAwakeningSkill
	{
		get
		{
			foreach (var kvp in rawSkills)
			{
				var nextSkill = kvp.Value.Find(x => x.awakenLevel == awakenedLevel + 1);
				if (nextSkill != null)
				{
					return Skill.FromStaticSkill(nextSkill, this);
				}
			}
			return null;
		}
	}

	Skill _friendshipSkill = null;
	public Skill friendshipSkill
	{
		get
		{
			if (_friendshipSkill == null)
			{
				_friendshipSkill = rawFriendshipSkill != null ? Skill.FromStaticSkill(rawFriendshipSkill, this) : null;
			}
			return _friendshipSkill;
		}
	}

	public bool isBoss
	{
		get { return bossType != BattleInitChar.BossType.NotBoss; }
	}

	//INTERNAL STATS

	protected float powerFromLevel
	{
		get
		{
			// Calculate power.
			float exponent = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " exponent");
			float scale = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " scale");
			float offset = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " offset");
			float levelFraction = GSProperties.ByIdAsFloat("power distribution level fraction");
			float levelProgress = (float)(level - 1) / 59 * levelFraction;
			return (Mathf.Pow(levelProgress, exponent) * scale + offset) * multiplier;
		}
	}

	/// <summary>
	/// Returns the internal, raw power of the Character. This is geared towards power stat
	///	and shouldn't be used for display purposes.
	/// </summary>
	float _power = -1f;
	int _powerCacheForLevel = -1, _powerCacheForAwakenedLevel = -1, _powerCacheForRank = -1, _powerCacheEffectsHash = -1;
	float _powerCacheForMultiplier = -1f;
	public float power
	{
		get
		{
			// If the power is overridden (by MAD/quest stuff), then just use its value.
			if (powerOverride > 0f)
			{
				return powerOverride * multiplier;
			}
            
			if (level != _powerCacheForLevel || rank != _powerCacheForRank || awakenedLevel != _powerCacheForAwakenedLevel || effectsHash != _powerCacheEffectsHash || multiplier != _powerCacheForMultiplier || _power < 0f)
			{
				string log;
				float calculatedPower = Power(level, rarity, awakenedLevel, maxAwakeningLevel, rank, multiplier, out log);
				_power = calculatedPower + CheckForEffectAndPetAddition(StatType.power, calculatedPower);
				_powerCacheForLevel = level;
				_powerCacheForAwakenedLevel = awakenedLevel;
				_powerCacheForRank = rank;
				_powerCacheForMultiplier = multiplier;
				_powerCacheEffectsHash = effectsHash;
			}

			return _power;
		}
	}
    
	public float displayPower
	{
		get { return DisplayPower(power, awakenedLevel, maxAwakeningLevel, pet); }
	}

	// Utility methods for calculating power
	public static float Power(int level, int rarity, int awakenedLevel, int maxAwakenLevel, int rank, float multiplier, out string log)
	{
		// Calculate power from the parameters provided.
		float exponent = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " exponent");
		float scale = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " scale");
		float offset = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " offset");
		float levelFraction = GSProperties.ByIdAsFloat("power distribution level fraction");
		float rankFraction = GSProperties.ByIdAsFloat("power distribution rank fraction");
		float awakenFraction = GSProperties.ByIdAsFloat("power distribution awaken fraction");

		float awakenProgress = maxAwakenLevel > 0 ? Mathf.Clamp01((float)awakenedLevel / maxAwakenLevel) : 1;

		float calculatedPowerPoints = (level - 1) / 59.0f * levelFraction + 
			awakenProgress * awakenFraction +
			rank / 6.0f * rankFraction;
		float calculatedPower = Mathf.Pow(calculatedPowerPoints, exponent) * scale + offset;
		float newPower = calculatedPower * multiplier;

		log = "power = " + newPower + " = multiplier " + multiplier
			+ " * calculated " + calculatedPower +
				"\ncalculated = ((level " + level + " - 1) / 59 * levelFraction " + levelFraction +
				" + awakenProgress " + awakenProgress + " * awakenFraction " + awakenFraction +
				" + rank " + rank + " / 6 * rankFraction " + rankFraction +") ^ exp " + exponent +
				" * scale " + scale + " + offset " + offset;
		return newPower;
	}

	public static float DisplayPower(int level, int rarity, int awakenedLevel, int maxAwakenLevel, int rank, float multiplier, Pet pet)
	{
		string log;
		float power = Power(level, rarity, awakenedLevel, maxAwakenLevel, rank, multiplier, out log);
		return DisplayPower(power, awakenedLevel, maxAwakenLevel, pet);
	}

	public static float DisplayPower(float power, int awakenedLevel, int maxAwakenLevel, Pet pet)
	{
		// Get power from pet - but only for display
		float petDisplayPower = pet != null ? pet.displayPower : 0f;
        
		// Get properties for calculations
		float awakenPower = GSProperties.ByIdAsFloat("display power skill upgrades");
        
		// Get awaken progress
		float awakenedDisplayFraction = maxAwakenLevel == 0 ? 1f : Mathf.Clamp01((float)awakenedLevel / maxAwakenLevel);

		// calculate display power
		float basePower = power + petDisplayPower;
		float awakenedAmount = awakenedDisplayFraction * basePower * awakenPower;

		return basePower * (1f - awakenPower) + awakenedAmount;
	}

	private float _defensePower = -1f;
	int _defensePowerCacheEffectsHash = -1;
	float _defensePowerCachePower = -1f;
	public float defensePower
	{
		get
		{
			if (power != _defensePowerCachePower || effectsHash != _defensePowerCacheEffectsHash || _defensePower < 0)
			{
				float basePower = fractionDefense * power;
				_defensePower = basePower + CheckForEffectAndPetAddition(StatType.defensePower, basePower);
				_defensePowerCacheEffectsHash = effectsHash;
				_defensePowerCachePower = power;
			}
			return _defensePower;
		}
	}

	float _defenseRating = -1f;
	int _defenseRatingCacheEffectsHash = -1;
	int _defenseRatingCacheLevel = -1;
	public float defenseRating
	{
		get
		{
			if (_defenseRating < 0f || _defenseRatingCacheEffectsHash != effectsHash || _defenseRatingCacheLevel != level)
			{
				float defensePowerCurve = GSProperties.ByIdAsFloat("defense rating curve");
				float minDefenseRating = GSProperties.ByIdAsFloat("defense rating min");
				float maxDefenseRating = GSProperties.ByIdAsFloat("defense rating max");

				_defenseRating = Mathf.Pow(level / 60f, defensePowerCurve) * (maxDefenseRating - minDefenseRating) * Defense + minDefenseRating;
				_defenseRating = _defenseRating + CheckForEffectAndPetAddition(StatType.defenseRating, _defenseRating);
				_defenseRatingCacheEffectsHash = effectsHash;
				_defenseRatingCacheLevel = level;
			}
			return _defenseRating;
		}
	}

	protected float _maxHP = -1f;
	int _maxHPCacheEffectsHash = -1;
	float _maxHPCachePower = -1f;

	protected float _maxHPUnscaled = -1f;
	int _maxHPUnscaledCacheEffectsHash = -1;
	float _maxHPUnscaledCachePower = -1f;

	public float maxHP
	{
		get
		{
			float power = defensePower;
			if (effectsHash != _maxHPCacheEffectsHash || power != _maxHPCachePower || _maxHP < 0f)
			{
				_maxHP = maxHPForPower(defensePower);
				_maxHPCachePower = power;
				_maxHPCacheEffectsHash = effectsHash;
			}
			return _maxHP;
		}
	}
    
	public float maxHPUnscaled
	{
		get
		{
			float power = defensePower;
			if (effectsHash != _maxHPUnscaledCacheEffectsHash || power != _maxHPUnscaledCachePower || _maxHPUnscaled < 0f)
			{
				_maxHPUnscaled = maxHPForPower(defensePower, false);
				_maxHPUnscaledCachePower = power;
				_maxHPUnscaledCacheEffectsHash = effectsHash;
			}
			return _maxHPUnscaled;
		}
	}

	public float maxHPLevelOnly
	{
		get
		{
			return maxHPForPower(fractionDefense * powerFromLevel);
		}
	}

	float maxHPForPower(float defPow, bool bossScaled = true)
	{
		float defenseWeight = GSProperties.ByIdAsFloat("hp weight");
		// Noob implementation
		float newMaxHP = defPow * defenseWeight / (1 + defense);

		if (bossScaled) {
			// Do the extra math
			newMaxHP = newMaxHP * bossMultiplier;
		}

		float hpAdjustment = CheckForEffectAndPetAddition(StatType.maxHp, newMaxHP);
		return Mathf.RoundToInt(newMaxHP + hpAdjustment);
	}

	public float bossMultiplier {
		get {
			float multiplier = 1f;
			if (bossType == BattleInitChar.BossType.MiniBoss) {
				multiplier = GSProperties.ByIdAsFloat ("miniboss hp multiplier");
			} else if (bossType == BattleInitChar.BossType.Boss) {
				multiplier = GSProperties.ByIdAsFloat ("boss hp multiplier");
			} else if (bossType == BattleInitChar.BossType.IntroBoss) {
				multiplier = GSProperties.ByIdAsFloat ("intro boss hp multiplier");
			}
			return multiplier;
		}
	}

	public float hpDescaled
	{
		get
		{
			return hp / bossMultiplier;
		}
	}

	public Skill attackSkill { 
		get {
			Skill god = null;
			foreach (var item in skills) {
				if (item.staticEffects.Any (x => x.type == EffectType.Damage 
					&& x.statSourceTarget == EffectTargetType.Caster
					&& x.statSource == StatType.attackPower)) {
					god = item;
				}
			}
			if (god == null) {
				Skill skill = skills.FirstOrDefault (x => x.skillID == this.skillID1);
				if (skill != null && skill.cooldown == 0) {
					god = skill;
				}
			}
			return god;
		}
	}

	public float attackPower
	{
		get
		{
			return attackPowerFromPower(fractionAttack * power);
		}
	}

	public float attackPowerUnbuffed
	{
		get
		{
			return attackPowerFromPowerUnbuffed(fractionAttack * power);
		}
	}

	public float attackPowerFromLevel
	{
		get
		{
			return attackPowerFromPower(fractionAttack * powerFromLevel);
		}
	}

	float attackPowerFromPower(float pow)
	{
		float attackPow = attackPowerFromPowerUnbuffed(pow);
		return attackPow + CheckForEffectAndPetAddition(StatType.attackPower, attackPow);
	}

	float attackPowerFromPowerUnbuffed(float pow)
	{
		float attackPow = pow;
		float doubleChanceWeight = GSProperties.ByIdAsFloat("double chance weight");
		float speedWeight =  GSProperties.ByIdAsFloat("speed weight");
		float speedPower = speed / speedWeight;
		float speedCritReduction = speedPower * GSProperties.ByIdAsFloat("speed power damage reduction fraction");
		attackPow = attackPow / (1f + (doubleChance * doubleChanceWeight + crit * (critDamage - 1f))) - speedCritReduction;
		return attackPow;
	}

	public float damage
	{ 
		get
		{
			return damageForPower(attackPower);
		}
	}

	public float damageLevelOnly
	{
		get
		{
			return damageForPower(attackPowerFromLevel);
		}
	}

	float damageForPower(float pow)
	{
		float damageWeight = GSProperties.ByIdAsFloat ("damage weight");
		float calcDamage = pow * damageWeight;
		float damageAdjust = CheckForEffectAndPetAddition(StatType.damage, calcDamage);
		return calcDamage + damageAdjust;
	}

	public float attackDamageBasic
	{
		get
		{
			return attackPower * GSProperties.ByIdAsFloat ("damage weight");
		}
	}

	private float _attackSkillDamage = -1f;
	private float _attackSkillDamagePowerCache = -1f;
	private float _attackSkillDamageHpCache = -1f;

	public float attackDamageSimulation
	{
		get
		{
			var attackSkill = this.attackSkill;
			var basicDmg = attackDamageBasic;

			if (attackSkill == null)
				return basicDmg;
			
			bool hasHPExpression = false;
			if (attackSkill.spawnedEffects != null)
			{
				hasHPExpression = attackSkill.spawnedEffects.Any(x => x.statSource == StatType.hp);
			}
			else
			{
				hasHPExpression = attackSkill.staticEffects.Any(x => x.statSource == StatType.hp);
			}

			if (_attackSkillDamage < 0f || power != _attackSkillDamagePowerCache || 
				(hasHPExpression && hp != _attackSkillDamageHpCache))
			{
				if (battleCharacter == null)
					return basicDmg;
				// Set defense to zero and roll the effect spawning/preview calculations
				float defPower = battleCharacter.character.defense;
				battleCharacter.character.defense = 0f;
				var effects2 = attackSkill.SpawnEffects(battleCharacter, battleCharacter);
				_attackSkillDamage = effects2.Sum(x => x.damagePreviewWithoutSequence);
				_attackSkillDamagePowerCache = power;
				_attackSkillDamageHpCache = hp;
				// Put defense back to its original value
				battleCharacter.character.defense = defPower;
				// decide between actual attack damage or 
				// respective skill damage whichever is higher
				if (basicDmg > _attackSkillDamage)
				{
					_attackSkillDamage = basicDmg;
					_attackSkillDamagePowerCache = attackPower;
				}
			}
			return _attackSkillDamage;
		}
	}

	public float willPower
	{
		get
		{
			float willPow = willPowerUnbuffed;
			return willPow + CheckForEffectAndPetAddition(StatType.willPower, willPow);
		}
	}

	public float willPowerUnbuffed
	{
		get
		{
			return fractionWill * power;
		}
	}

	public float skillPower
	{
		get
		{
			var skillPow = skillPowerUnbuffed;
			return skillPow + CheckForEffectAndPetAddition(StatType.skillPower, skillPow);
		}
	}

	public float skillPowerUnbuffed
	{
		get
		{
			float willWeight = GSProperties.ByIdAsFloat("will power weight for skills");
			float attackWeight = GSProperties.ByIdAsFloat("attack power weight for skills");
			float avgWeight = (willWeight + attackWeight) / 2f;
			float attDiff = attackPower - attackPowerUnbuffed;
			float willDiff = willPower - willPowerUnbuffed;
			float finalPow = power - defensePower + attDiff + willDiff;
			return finalPow * avgWeight;
		}
	}

	public bool isDead { get { return hp <= Util.SUPER_LOW_PRECISION_EPSILON; } }

	//LOW-LEVEL STATS - you should use these to access the basic stats of a character because they include bonuses from effects

	/// <summary>
	/// Returns the speed stat of the character including any effects or pet bonuses.
	/// </summary>
	public float Speed
	{
		get
		{
			return speed + CheckForEffectAndPetAddition(StatType.speed, speed);
		}
	}

	/// <summary>
	/// Returns the defense stat of the character including any effects or pet bonuses.
	/// </summary>
	public float Defense
	{
		get
		{
			return defense + CheckForEffectAndPetAddition(StatType.defense, defense, false);
		}
	}

	/// <summary>
	/// Returns the crit stat of the character including any effects or pet bonuses.
	/// </summary>
	public float Crit
	{
		get
		{
			// more speed gives you more crit chance
			float speedP = Speed / GSProperties.ByIdAsFloat("speed weight");
			float speedWeight = speedP * GSProperties.ByIdAsFloat("speed power crit bonus fraction");

			float critWeight =  GSProperties.ByIdAsFloat("crit weight");
			return crit + (speedWeight * critWeight) + CheckForEffectAndPetAddition(StatType.crit, crit);
		}
	}

	/// <summary>
	/// Returns the crit damage stat of the character including any effects or pet bonuses.
	/// </summary>
	public float CritDamage
	{
		get
		{
			return critDamage + CheckForEffectAndPetAddition(StatType.critDamage, critDamage);
		}
	}

	//Other properties

	private int _awakenedLevelForKeyCount;
	private int _awakenedLevel = -1;
	public int awakenedLevel
	{
		get
		{
			if (unitKeys == null)
			{
				return 0;
			}
			if (unitKeys.Count != _awakenedLevelForKeyCount || _awakenedLevel < 0)
			{
				_awakenedLevel = DB.AwakenDB.GetAwakendLevel(unitKeys);
				_awakenedLevelForKeyCount = unitKeys.Count;
			}
			return _awakenedLevel;
		}
	}

	public int maxLevel { get { return rank * 10; } }

	public int experienceThisLevel { get { return exp - GSLevelExperience.total(level, rarity); } }

	public int experienceToNextLevel { get { return GSLevelExperience.toNext(level, rarity) - experienceThisLevel; } }

	private Pet _pet = null;
	private bool _petCached = false;
	void PetsUpdated(List<Pet> pets, string source)
	{
		_petCached = false;
	}

	[JsonIgnore]
	public Pet pet
	{
		get
		{
			// If we don't have one - then don't go through the process to check
			if (BlitzHelper.currentUser == null)
				return null;
			// Might be confused by this but it is intentional. If the cache hasn't been updated - update it. BUT if _pet after that is null then we don't have a pet!
			if (!_petCached) {
				_petCached = true;
				List<Pet> pets = BlitzHelper.currentUser.pets.Values.ToList ();

				// check pvp pets, could contain same unit
				if (BattleInitData.pvpOpponentData != null && BattleInitData.pvpOpponentData.pets != null) {
					pets.AddRange (BattleInitData.pvpOpponentData.pets);
				}
				// check potential opponents pet, could contain same unit
				if (BattleInitData.potentialOpponentsData != null) {
					foreach (pvpOppData item in BattleInitData.potentialOpponentsData) {
						if (item.pets != null)
							pets.AddRange (item.pets);
					}
				}
				_pet = pets.FirstOrDefault (x => x.unitID == unitID);
			}
			// Return it
			return _pet;
		}
	}


	//RACES AND AFFINITIES
	public float RaceBonusAgainstRace(string race)
	{
		return GetEffectsOfType(EffectType.Buff)
			.Where(x => x.statAffected == StatType.raceBonus && x.property == race && x.isEnabled)
			.Sum(x => x.setAmount);
	}

	public float RaceDefenseAgainstRace(string race)
	{
		return GetEffectsOfType(EffectType.Buff)
			.Where(x => x.statAffected == StatType.raceDefense && x.property == race && x.isEnabled)
			.Sum(x => x.setAmount);
	}

	public float AffinityBonusAgainstAffinity(string affinity)
	{
		return GetEffectsOfType(EffectType.Buff)
			.Where(x => x.statAffected == StatType.affinityBonus && x.property == affinity && x.isEnabled)
			.Sum(x => x.setAmount);
	}

	public float AffinityDefenseAgainstAffinity(string affinity)
	{
		return GetEffectsOfType(EffectType.Buff)
			.Where(x => x.statAffected == StatType.affinityDefense && x.property == affinity && x.isEnabled)
			.Sum(x => x.setAmount);
	}

	//INTERNAL STAT METHODS

	private float CheckForEffectAndPetAddition(StatType statType, float baseAmount, bool positiveOnly = true)
	{
		float amount = 0f;

		// special case because you're gotta check the unit battle state
		if(statType == StatType.speed && HasEffect(EffectType.Chill))
		{
			amount -= baseAmount * GSProperties.ByIdAsFloat("chill speed reduction");
		}

		List<Effect> combinedEffects = GetEffectsOfType(EffectType.Buff);
		combinedEffects.AddRange(GetEffectsOfType(EffectType.Debuff));


		foreach (var effect in combinedEffects)
		{
			if (effect.statAffected == statType && effect.isEnabled)
			{
				amount += effect.setAmount;
			}
		}

		if (pet != null)
		{
			foreach (var stat in pet.stats)
			{
				if (stat.statTypeForPetStatType == statType)
				{
					amount += stat.amount;
				}
			}
		}

		if (positiveOnly && baseAmount + amount < 0f)
		{
			amount = -baseAmount;
		}

		return amount;
	}

	//EFFECT METHODS

	public bool RollForEvasion()
	{
		List<Effect> evasions = GetEffectsOfType(EffectType.Evasion);
		if (evasions.Count > 0 && EvasionEffect.AttackEvaded(evasions))
		{
			return true;
		}
		return false;
	}

	public void StackEffect(Effect newEffect, int maxStacks)
	{
		battleCharacter.SetValueUpdateRequired();
		//If there are max stacks already, remove stacks until there are max - 1 of the same type
		int existingEffects = effects.Count(x => x.type == newEffect.type);
		if (existingEffects >= maxStacks)
		{
			RemoveEffect(newEffect.type, (existingEffects - maxStacks) + 1);
		}
		//Add the new effect
		effects.Add(newEffect);
		effectsHash = GetEffectsHash();
	}

	public void StackEffect(Effect newEffect)
	{
		int maxStacks = newEffect.effectType.maxStacks;
		StackEffect(newEffect, maxStacks);
	}

	//Removes old effect of same type and applies new one. Use this for things that can't stack or don't have a duration.
	public void ReplaceEffect(Effect newEffect)
	{
		RemoveEffect(newEffect.type);
		StackEffect(newEffect);
	}

	public void DumpAllEffects()
	{
		battleCharacter.SetValueUpdateRequired();
		effects.Clear();
		effectsHash = GetEffectsHash();
	}

	/// <summary>
	/// Removes all effects
	/// </summary>
	public void RemoveAllEffects()
	{
		battleCharacter.SetValueUpdateRequired();
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			Effect effect = effects[i];
			effects.Remove(effect);
			effectsHash = GetEffectsHash();
			effect.CleanUp();
		}
	}


	public void RemoveEffectsWhere(System.Func<Effect, bool> predicate)
	{
		battleCharacter.SetValueUpdateRequired();
		var actualRemovals = effects.Where(predicate).ToList();
		foreach (Effect effect in actualRemovals)
		{
			effects.Remove(effect);
			effectsHash = GetEffectsHash();
			effect.CleanUp();
		}
	}


	public void RemoveEffect(EffectType effectType, int count)
	{
		battleCharacter.SetValueUpdateRequired();
		List<Effect> eff = GetEffectsOfType(effectType);
		//Take the effects with the lowest duration
		eff.Sort((a, b) => a.durationRemaining.CompareTo(b.durationRemaining));
		for (int j = 0; j < Mathf.Min(eff.Count, count); ++j)
		{
			Effect effect = eff[j];
			effects.Remove(effect);
			effectsHash = GetEffectsHash();
			effect.CleanUp();
		}
	}

	public void RemoveEffect(EffectType effectType)
	{
		battleCharacter.SetValueUpdateRequired();
		List<Effect> eff = GetEffectsOfType(effectType);
		foreach (Effect effect in eff)
		{
			effects.Remove(effect);
			effectsHash = GetEffectsHash();
			effect.CleanUp();
		}
	}

	public void RemoveEffect(Effect effect)
	{
		battleCharacter.SetValueUpdateRequired();
		effects.Remove(effect);
		effectsHash = GetEffectsHash();
		effect.CleanUp();
	}

	/// <summary>
	/// Is the current character at risk of being rendered in the "inactive" state?
	/// </summary>
	/// <returns></returns>
	public bool IsRenderedInactive()
	{
		return HasEffectWhere(effect => effect.rendersInactive);
	}

	/// <summary>
	/// Removes all effects that have run out of duration
	/// </summary>
	public void RemoveEndingEffects()
	{
		battleCharacter.SetValueUpdateRequired();
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			Effect effect = effects[i];
			if(effect.ShouldBeRemoved())
			{
				effects.RemoveAt(i);
				effectsHash = GetEffectsHash();
				effect.CleanUp();
			}
		}
	}

	/// <summary>
	/// Removes the effects that outlived their duration before this character's turn started
	/// </summary>
	public void RemoveStartingEffects()
	{
		RemoveEffectsWhere(effect => effect.ShouldBeRemoved() && effect.durationRemaining < 0);
	}

	/// <summary>
	/// At the start of this character's own turn, what passes with the turn counts down by one:
	/// the cooldowns of its skills and the duration of its effects (the end of its turn removes those that run out);
	/// then its skills are locked or freed by the effects that lock skills
	/// </summary>
	public System.Collections.IEnumerator PlayNewTurnStartingPassiveEffects(BattleCharacter activeCharacter)
	{
		if (activeCharacter != battleCharacter)
		{
			yield break;
		}

		battleCharacter.SetValueUpdateRequired();
		foreach (Effect effect in effects.Where(x => !x.isPermanent))
		{
			effect.durationRemaining--;
		}
		foreach (Skill skill in battleCharacter.activeSkills)
		{
			skill.currentCooldown = Mathf.Max(skill.currentCooldown - 1, 0);
			skill.isLocked = effects.Any(x => x.LocksSkill(skill));
		}
	}

	/// <summary>
	/// The area-of-effect objects waiting to be shown at the start of this character's turn: no effect leaves any
	/// </summary>
	public IEnumerable<GameObject> GetSpawningObjects()
	{
		return Enumerable.Empty<GameObject>();
	}

	///<summary>
	/// Checks whether this character has an effect of this type which is applying right now this turn
	///</summary>
	public bool HasEffect(EffectType effectType)
	{
		return effects.Any(x => x.type == effectType);
	}

	public bool HasEffectWhere(System.Predicate<Effect> predicate)
	{
		return effects.Any(x => predicate(x));
	}

	///<summary>
	/// Gets all effects of this type
	///</summary>
	public List<Effect> GetEffectsOfType(EffectType effectType)
	{
		return effects.Where(x => x.type == effectType).ToList();
	}

	public List<Effect> GetAllEffects()
	{
		return effects;
	}

	private int GetEffectsHash()
	{
		int hash = 27;
		foreach (Effect effect in effects)
		{
			hash = (13 * hash) + effect.GetHashCode();
		}
		return hash;
	}

	/// <summary>
	/// Returns effects in a dictionary that is keyed by effect type
	/// </summary>
	public Dictionary<EffectType, List<Effect>> GetAllEffectsByType()
	{
		Dictionary<EffectType, List<Effect>> map = new Dictionary<EffectType, List<Effect>>();

		foreach (Effect effect in GetAllEffects())
		{
			if (!map.ContainsKey(effect.type))
			{
				map[effect.type] = new List<Effect>();
			}
			map[effect.type].Add(effect);
		}

		return map;
	}

	/// <summary>
	/// Returns effects in a dictionary that is keyed by effect id
	/// </summary>
	public Dictionary<string, List<Effect>> GetAllEffectsByID()
	{
		Dictionary<string, List<Effect>> map = new Dictionary<string, List<Effect>>();

		foreach (Effect effect in GetAllEffects())
		{
			if (!map.ContainsKey(effect.id))
			{
				map[effect.id] = new List<Effect>();
			}
			map[effect.id].Add(effect);
		}

		return map;
	}
		

	public void AddUnitKey(int kID, int q)
	{
		if (unitKeys == null)
			unitKeys = new Dictionary<int, int>();
		if (unitKeys.ContainsKey(kID))
		{
			unitKeys [kID] += q;
		}
		else
		{
			unitKeys.Add (kID, q);
		}
	}

	/// <summary>
	/// Returns true IF the character OWNS the Key passed in
	/// </summary>
	public bool HasKey(int i)
	{
		if (unitKeys == null)
			return false;
		if (!unitKeys.ContainsKey (i))
			return false;
		if (unitKeys [i] <= 0)
			return false;
		return true;
	}

	public float shield { 
		get {
			if (effectsHash != _shieldCacheEffectsHash || _shield < 0) {
				_shield = GetEffectsOfType (EffectType.Shield).Sum (x => x.setAmount);
				_shieldCacheEffectsHash = effectsHash;
			}
			return _shield;
		}
	}

	private float _shield = -1f;
	private int _shieldCacheEffectsHash = -1;

	public override void ClearCache() {
		base.ClearCache ();
		_skills = null;
		_friendshipSkill = null;
		_level = -1;
	}
}
