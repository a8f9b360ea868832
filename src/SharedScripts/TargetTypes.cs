/// <summary>
/// Whom an effect lands on.
/// </summary>
public enum EffectTargetType
{
	None,
	Caster,
	Target,
	PreviousEffect
}

/// <summary>
/// Whom a skill may be aimed at.
/// </summary>
public enum SkillTargetType
{
	Any,
	Caster,
	Allies,
	Enemies
}
