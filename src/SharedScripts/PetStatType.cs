/// <summary>
/// The stat a pet raises in one of its slots (None: the slot is empty).
/// </summary>
public enum PetStatType
{
    None,
    Attack,
    Defense,
    Speed,
    Health,
    Crit,
    CritDamage,
    Skill
}
