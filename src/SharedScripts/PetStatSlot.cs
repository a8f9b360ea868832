/// <summary>
/// The three stat slots of a pet (the lower-case name keys the GSProperties power fractions).
/// </summary>
public enum PetStatSlot
{
    Primary,
    Secondary,
    Tertiary
}
