/// <summary>
/// The category of an item (Item.category). The screens name the same categories differently,
/// so several names share one value.
/// </summary>
public enum ItemCategory
{
    Craft = 1,
    Chest = 1,
    BOX = 1,
    Pack = 2,
    Hero = 3,
    Character = 3,
    HERO = 3,
    GlyphHero = 3,
    Unit = 3,
    SummonKey = 4,
    buffs = 5,
    Gear = 6,
    GearPiece = 6,
    Stamina = 7,
    Consumable = 8,
    Consumables = 8,
    RESOURCE = 8,
    Songs = 9,
    Reward = 10,
    Currency = 10,
    CURRENCY = 10,
    currency = 10,
    HeroPiece = 11,
    UnitPiece = 11,
    glyphPiece = 11,
    RANKUP = 11,
    Pet = 12,
    Egg = 12,
    COMMON = 13
}
