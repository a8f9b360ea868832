/*
 * Runtime pet owned by a player: a copy of its static GSPet row, plus a level, the unit it is
 * equipped to and up to three stat types. Costs and stat values come from curves whose exponent,
 * scale and offset are read per rarity from GSProperties. Upgrade cost and sell price are cached
 * against the level they were worked out for, and the passive skill against the unit ID. The
 * nested Stat class turns a slot's share of the pet's power into an amount for its stat type.
 */
using UnityEngine;
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

[Serializable]
public class Pet : GSPet
{
    public int petID;
    public int unitID;
    public int level;
    public PetStatType primaryStat;
    public PetStatType secondaryStat;
    public PetStatType tertiaryStat;

    /// <summary>
    /// The cost and power curves scale level over 1 to MAX_PET_LEVEL, so changing this value
    /// reshapes them.
    /// </summary>
    public static readonly int MAX_PET_LEVEL = 60;

    [JsonIgnore]
    public List<Stat> stats = new List<Stat>();

    private int _upgradeCost = -1;

	// static method to get upgradeCost
	public static float upgradeTotalForLevelAndRarity(int level, string rarity)
	{
		// Gives the total coins needed to reach a level. It uses a power curve over t =
		// (level-1)/59, plus a linear offset*(level-1) term. At level 60, t is 1, so the total is
		// (scale - 59*offset) + 59*offset = scale. With a positive exponent, level 1 totals 0.
		// Rarity is lower-cased before the property keys are built.
		rarity = rarity.ToLower();
		float exponent = GSProperties.ByIdAsFloat("pet upgrade " + rarity + " exponent");
		float scale = GSProperties.ByIdAsFloat("pet upgrade " + rarity + " scale");
		float offset = GSProperties.ByIdAsFloat("pet upgrade " + rarity + " offset");
		return Mathf.Pow((level-1)/(MAX_PET_LEVEL-1f), exponent) * (scale - offset*(MAX_PET_LEVEL-1)) + offset * (level-1);
	}


	private int _upgradeCostCachedForLevel;
	[JsonIgnore]
    public int upgradeCost
    {
        get
        {
            // Recomputed only when the level changes. The cost of one upgrade is the difference
            // between two totals: if the total is 100 at level 2 and 250 at level 3, a level-2 pet
            // costs 150 to upgrade.
            if (level != _upgradeCostCachedForLevel)
            {
                _upgradeCostCachedForLevel = level;
				float currentUpgradeCost = upgradeTotalForLevelAndRarity(level+1, rarity);
				float prevUpgradeCost = upgradeTotalForLevelAndRarity(level, rarity);
                _upgradeCost = Mathf.RoundToInt((currentUpgradeCost - prevUpgradeCost));
            }
            return _upgradeCost;
        }
    }

    public bool canUpgrade
    {
        get
        {
            // A unit ID the current user doesn't own returns false before the other checks.
            // Otherwise the pet must stay below both MAX_PET_LEVEL and its unit's level, and the
            // user needs enough coins for upgradeCost.
            if (!BlitzHelper.currentUser.units.ContainsKey(unitID)) return false;

            return level < MAX_PET_LEVEL
                && level < BlitzHelper.currentUser.units[unitID].level
                && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, upgradeCost);
        }
    }

	private int _sellPrice = -1;
	private int _sellPriceCachedForLevel;
	public float sellPrice
	{
		get
		{
			if (level != _sellPriceCachedForLevel)
			{
				_sellPriceCachedForLevel = level;
				// The price is a fraction of the upgrade total plus a rarity offset. That offset
				// is full at level 1 and falls linearly to zero at MAX_PET_LEVEL. With a positive
				// exponent the total is 0 at level 1, so a level-1 pet sells for just the offset.
				float currentUpgradeCost = upgradeTotalForLevelAndRarity(level, rarity);
				float fraction = GSProperties.ByIdAsFloat ("pet sell upgrade total fraction");
				float offset = GSProperties.ByIdAsFloat ("pet sell " + rarity.ToLower() + " offset");
				_sellPrice = Mathf.RoundToInt ((currentUpgradeCost * fraction) + offset - (level-1f)/(MAX_PET_LEVEL-1) * offset);
			}
			return _sellPrice;
		}
	}

    /// Creates a new pet with the given static pet data, stat types, and level
    public static Pet FromStatic(GSPet staticPet, int petID, int unitID, PetStatType primaryStat, PetStatType secondaryStat, PetStatType tertiaryStat, int level = 1)
    {
        // Sends the static row through JSON to copy its serialized public fields into a new Pet.
        // Members marked JsonIgnore, such as stats, start fresh.
        string jsonString = JsonConvert.SerializeObject(staticPet);
        Pet pet = JsonConvert.DeserializeObject<Pet>(jsonString);
        pet.petID = petID;
        pet.unitID = unitID;
        pet.level = level;
        pet.primaryStat = primaryStat;
        pet.secondaryStat = secondaryStat;
        pet.tertiaryStat = tertiaryStat;

        // Only stat types other than None get a Stat, so stats holds zero to three entries in slot
        // order.
        if (primaryStat != PetStatType.None)
            pet.stats.Add(new Stat(pet, PetStatSlot.Primary, primaryStat));
        if (secondaryStat != PetStatType.None)
            pet.stats.Add(new Stat(pet, PetStatSlot.Secondary, secondaryStat));
        if (tertiaryStat != PetStatType.None)
            pet.stats.Add(new Stat(pet, PetStatSlot.Tertiary, tertiaryStat));
        return pet;
    }

    public static Pet FromServer(Pet pet)
    {
        // Only id and the instance fields come from the server copy. Every static field is
        // reloaded from the local GSPet row with that id.
        GSPet staticPet = GSPet.ByID(pet.id);

        return Pet.FromStatic(staticPet, pet.petID, pet.unitID, pet.primaryStat, pet.secondaryStat, pet.tertiaryStat, pet.level);
    }

    [JsonIgnore]
    public Character equippedTo
    {
        get
        {
            // A unitID of 0 means the pet is not equipped. Otherwise the search checks the current
            // user's units, then every battle enemy. A unit still on a potential opponent's board
            // gives null with no log; anything else is logged as an error.
            if (unitID == 0)
                return null;

            if (BlitzHelper.currentUser.units.ContainsKey(unitID))
                return BlitzHelper.currentUser.units[unitID];

			// look in battle enemies
			if(BattleInitData.enemies != null)
			{
				var enemyUnits = BattleInitData.enemies.SelectMany(x => x);
				var enemy = enemyUnits.FirstOrDefault (x => x.unitID == unitID);
				if(enemy != null)
					return enemy;
			}

			// look in potential opponents, if this enemy is still on the board
			// it's fine, there's nothing to do (can't see another user's pets).
			// but if they're not, they must have already changed their placements.
			if(BattleInitData.potentialOpponentsData != null)
			{
				foreach (var opponent in BattleInitData.potentialOpponentsData) 
				{
					if(opponent.units.Values.Any(x=> x.unitID == unitID))
						return null;	
				}
			}

			// note to data designers: something freaky is happening
			Debug.LogError("Pet " + name + " is equipped to unit ID " + unitID 
				+ ", which you don't have and isn't in the battle.");
            return null;
        }
    }

    private Skill _skill;
    private int _skillCacheForUnitID = -1;
	private static readonly List<PetStatType> percentStats = new List<PetStatType>() { PetStatType.Crit, PetStatType.CritDamage, PetStatType.Defense };

    public Skill passiveSkill
    {
        get
        {
            // Cached per unitID, and _skillCacheForUnitID starts at -1, so the first read always
            // builds the skill. Equipping the pet to another unit rebuilds it, and an unequipped
            // pet gives null.
            if (_skillCacheForUnitID != unitID)
            {
                _skillCacheForUnitID = unitID;
                if (equippedTo == null)
                    _skill = null;
                else
                    _skill = Skill.FromStaticSkill(staticSkill, equippedTo);
            }
            return _skill;
        }
    }

    /// A simplified number just meant to give a user a general
    /// idea of how strong this pet is.
    public float displayPower
    {
        get
        {
            // Sums the slot fractions of the pet's stats, clamps the sum to 0 to 1, and scales the
            // level-and-rarity power by it. For example, fractions 0.5 and 0.3 give 80% of that
            // power.
            float power = Mathf.Clamp01(stats.Sum(x => x.powerFractionForSlot));
            return Stat.powerForLevelAndRarity(level, rarity) * power;
        }
    }

    public Pet()
    {

    }

    /// <summary>
    /// Keeps a reference to its pet and reads the pet's level and rarity on every access, so
    /// amounts follow upgrades without the Stat being rebuilt.
    /// </summary>
    public class Stat
    {
        private Pet pet;
        public PetStatSlot slot;
        public PetStatType type;

        public Stat(Pet pet, PetStatSlot slot, PetStatType type)
        {
            this.pet = pet;
            this.slot = slot;
            this.type = type;
        }

		public string icon { get { return GSPet.iconForStatType(type); } }

        /// Your current amount of a particular pet stat.
        public float amount
        {
            get
            {
                // Power at the pet's current level, times this slot's share, converted to stat
                // units for the stat type.
                float totalPower = powerForLevelAndRarity(pet.level, pet.rarity) * powerFractionForSlot;
                return amountForPower(totalPower);
            }
        }

        /// A max possible amount of a particular pet stat,
        public float maxAmount
        {
            get
            {
				// Same as amount but at MAX_PET_LEVEL, which gives the most this slot can reach at
				// this rarity.
				float totalPower = powerForLevelAndRarity(Pet.MAX_PET_LEVEL, pet.rarity) * powerFractionForSlot;
                return amountForPower(totalPower);
            }
        }

        /// A max possible amount of a particular pet stat,
        public float maxAmountForLegendaryPrimary
        {
            get
            {
                // Uses Legendary power at max level, but the primary share still comes from this
                // pet's own rarity.
                float totalPower = powerForLevelAndRarity(Pet.MAX_PET_LEVEL, "Legendary") * powerFractionForPrimary;
                return amountForPower(totalPower);
            }
        }

        public float powerFractionForSlot
        {
            get
            {
                // The key is built from the lower-cased rarity and slot name, so a Rare pet's
                // Primary slot reads "pet power fraction rare primary".
                return GSProperties.ByIdAsFloat("pet power fraction " + pet.rarity.ToLower() + " " + slot.ToString().ToLower());
            }
        }

        public float powerFractionForPrimary
        {
            get
            {
                return GSProperties.ByIdAsFloat("pet power fraction " + pet.rarity.ToLower() + " primary");
            }
        }

        /// A stat's "power" is basically the weighted value of
        /// what would normally be percentage/flat stats in battle.
        ///
        /// For example, if a pet had 50 power and was an attack pet,
        /// it'd have 50 flat attack.  If the pet had 50 power and was
        /// a crit pet it'd have 10 crit % (crit weight is 0.2, so 50 * 0.2 = 10).
        public float amountForPower(float power)
        {
            // Attack and Skill take power one-to-one; other types scale by a weight property, and
            // an unknown type is logged and gives 0.
            float ret = 0;
            switch (type)
            {
                case PetStatType.Attack:
                    ret = power;
                    break;
                case PetStatType.Crit:
                    ret = power * GSProperties.ByIdAsFloat("crit weight");
                    break;
                case PetStatType.CritDamage:
                    ret = power * GSProperties.ByIdAsFloat("crit damage weight");
                    break;
                case PetStatType.Defense:
                    ret = power * GSProperties.ByIdAsFloat("defense weight");
                    break;
                case PetStatType.Health:
                    ret = power * GSProperties.ByIdAsFloat("hp weight");
                    break;
                case PetStatType.Skill:
                    ret = power;
                    break;
                case PetStatType.Speed:
                    ret = power * GSProperties.ByIdAsFloat("speed weight");
                    break;
                default:
                    Debug.LogError("Unimplemented pet stat type: " + type.ToString());
                    break;
            }
            return ret;
        }

        /// Returns the "power" of this stat given its pet's
        /// level/rarity, as a floating value.  Remember that a given
        /// pet's power is spread out among its different stats.
        public static float powerForLevelAndRarity(int level, string rarity)
        {
            // The normalized level is moved into the range from the start fraction to 1 before the
            // curve is applied. With a start fraction of 0.2, level 1 maps to 0.2 and gives
            // 0.2^exponent*scale + offset, while MAX_PET_LEVEL maps to 1 and gives scale + offset.
            rarity = rarity.ToLower();
            float exponent = GSProperties.ByIdAsFloat("power graph " + rarity + " exponent");
            float scale = GSProperties.ByIdAsFloat("power graph " + rarity + " scale");
            float offset = GSProperties.ByIdAsFloat("power graph " + rarity + " offset");
            float petFraction = GSProperties.ByIdAsFloat("power distribution pet fraction");
            // a normalized "fraction" of how far a pet is between level 1 and level 60
            // 0 for level 1, 1 for level 60, 0.5 for level 30 (if level ranges from
			// 1 to 60
            float fraction = (level - 1f) / (Pet.MAX_PET_LEVEL - 1f);
            float petPowerStartFraction = GSProperties.ByIdAsFloat("pet power start fraction");
            fraction = petPowerStartFraction + fraction * (1f - petPowerStartFraction);
            return Mathf.Pow(fraction, exponent) * scale + offset;
        }

        public StatType statTypeForPetStatType
        {
            get
            {
                // Maps each pet stat to the battle StatType it adds to; Health adds to maxHp, and
                // any other type gives StatType.none.
                switch (type)
                {
                    case PetStatType.Attack:
                        return StatType.attackPower;
                    case PetStatType.Crit:
                        return StatType.crit;
                    case PetStatType.CritDamage:
                        return StatType.critDamage;
                    case PetStatType.Defense:
                        return StatType.defense;
                    case PetStatType.Health:
                        return StatType.maxHp;
                    case PetStatType.Skill:
                        return StatType.skillPower;
                    case PetStatType.Speed:
                        return StatType.speed;
                    default:
                        return StatType.none;
                }
            }
        }

        public string tooltipIDForPetStatType
        {
            get
            {
                switch (type)
                {
                    case PetStatType.Attack:
                        return "StatAttack";
                    case PetStatType.Crit:
                        return "StatCrit";
                    case PetStatType.CritDamage:
                        return "StatCritDamage";
                    case PetStatType.Defense:
                        return "StatDefense";
                    case PetStatType.Health:
                        return "StatHP";
                    case PetStatType.Skill:
                        return "StatSkill";
                    case PetStatType.Speed:
                        return "StatSpeed";
                    default:
                        return null;
                }
            }
        }

        public bool isPercent
        {
            get
            {
				return percentStats.Contains(type);
            }
        }

        public string statBarName
        {
            get
            {
                switch (type)
                {
                    case PetStatType.Attack:
                        return "ATK";
                    case PetStatType.Crit:
                        return "CRIT";
                    case PetStatType.CritDamage:
                        return "CRIT DMG";
                    case PetStatType.Defense:
                        return "DEF";
                    case PetStatType.Health:
                        return "HP";
                    case PetStatType.Skill:
                        return "SKL";
                    case PetStatType.Speed:
                        return "SPD";
                    default:
                        return null;
                }
            }
        }
	}
}
