/*
 * Replaces the current user's currency table and broadcasts how much the hard and soft amounts
 * changed. getCurrency treats a missing user, table or entry as zero.
 */
using System.Collections.Generic;

public class CurrencyManager
{
    public static readonly int HARD_CURRENCY_TYPE = 1;
    public static readonly int SOFT_CURRENCY_TYPE = 2;
    /// <summary>
    /// The first argument receives the hard currency change and the second the soft change.
    /// </summary>
    public delegate void currencyUpdated(long crownChange, long coinChange, string source);
    public static event currencyUpdated OnCurrencyUpdate;
    /// <summary>
    /// The new dictionary replaces the old one outright, with no merging. Changes are new minus
    /// old, so 50 before and 80 after reports +30. Upgrade notifications refresh before listeners
    /// are told.
    /// </summary>
    public static void updateCurrency(Dictionary<int, long> cur, string source)
    {
        var startHard = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
        var startSoft = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);
        if (BlitzHelper.currentUser.currency == null)
        {
            BlitzHelper.currentUser.currency = new Dictionary<int, long>();
        }
        BlitzHelper.currentUser.currency = cur;
        long finalHard = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
        long finalSoft = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);
        long hardDiff = finalHard - startHard;
        long softDiff = finalSoft - startSoft;
        NotificationManager.UpdateUpgradeNotifications();
        if (OnCurrencyUpdate != null)
        {
            OnCurrencyUpdate(hardDiff, softDiff, source);
        }
    }

    public static long getCurrency(int type)
    {
        if (BlitzHelper.currentUser == null)
        {
            return 0;
        }
        if (BlitzHelper.currentUser.currency == null)
        {
            return 0;
        }
        if (BlitzHelper.currentUser.currency.ContainsKey(type) == false)
        {
            return 0;
        }
        return BlitzHelper.currentUser.currency[type];
    }
}
