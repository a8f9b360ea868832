namespace DB
{
    /// <summary>
    /// The category of an item (Item.category) as the item tables use it; same values as the global ItemCategory.
    /// </summary>
    public enum ItemCategory
    {
        Craft = 1,
        Pack = 2,
        Hero = 3,
        ACCESS = 4,
        SummonKey = 4,
        Gear = 6,
        Stamina = 7,
        Reward = 10,
        Pet = 12
    }
}
