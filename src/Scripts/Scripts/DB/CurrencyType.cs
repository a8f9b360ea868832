namespace DB
{
    /// <summary>
    /// The currency ID held in a currency item's first attribute (val1): 1 crowns, 2 coins.
    /// </summary>
    public enum CurrencyType
    {
        Gem = 1,
        Gold = 2
    }
}
