/// <summary>
/// The player's currencies.
/// </summary>
public class Currency
{
    /// <summary>
    /// Currency IDs as the server and the currency items use them.
    /// </summary>
    public enum Type
    {
        MONIES = 1,     // crowns
        COINS = 2,
        TOKEN = 42      // DaveCoin
    }
}
