/// <summary>
/// A character stat that skills and effects read or change.
/// </summary>
public enum StatType
{
	none,
	hp,
	maxHp,
	level,
	power,
	attackPower,
	attackPowerUnbuffed,
	defensePower,
	defense,
	defenseUnbuffed,
	defenseRating,
	skillPower,
	skillPowerUnbuffed,
	willPower,
	willPowerUnbuffed,
	speed,
	crit,
	critDamage,
	evasion,
	shield,
	damage,
	affinityBonus,
	affinityDefense,
	raceBonus,
	raceDefense,
	flatValue,
	result
}
