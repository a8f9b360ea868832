/// <summary>
/// What a hero is equipped and upgraded with.
/// </summary>
public class UserEquipment
{
    /// <summary>
    /// Kinds of things a hero upgrade uses: Currency is the crafting requirement type of a currency cost
    /// (CraftingDB.CURRENCY_CRAFTING_REQUIREMENT_TYPE), ExpItem the item category of the exp potions.
    /// </summary>
    public enum ItemType
    {
        Currency = 3,
        ExpItem = 18
    }
}
