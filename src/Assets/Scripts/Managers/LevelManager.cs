/// <summary>
/// Maintains the current user's experience and level. AddExp computes the level for the new total,
/// and only when that exceeds the current level does it set the level and raise OnLevelUpdate with
/// true. SetExp changes experience with no level check.
/// </summary>
public class LevelManager
{
    public delegate void levelUpdated(bool newLvl);
    public static event levelUpdated OnLevelUpdate;
    public static void AddExp(long amount)
    {
        var startLvl = DB.AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp + amount);
        bool newLvl = startLvl > BlitzHelper.currentUser.GetLevel();
        BlitzHelper.currentUser.exp += amount;
        if (newLvl)
        {
            SetLevel(DB.AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp));
        }
    }
    public static void SetExp(long newExp)
    {
        BlitzHelper.currentUser.exp = newExp;
    }
    public static void SetLevel(int newLevel)
    {
        BlitzHelper.currentUser.SetLevel(newLevel);
        if (OnLevelUpdate != null)
        {
            OnLevelUpdate(true);
        }
    }
}
