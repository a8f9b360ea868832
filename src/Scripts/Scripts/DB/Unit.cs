namespace DB
{
    /// <summary>
    /// Rules of the player's heroes (units) that do not need a table.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// The highest level a hero of the given rank can reach (10 levels a rank, as Character.maxLevel).
        /// </summary>
        public static int GetMaxLevel(int rank)
        {
            return rank * 10;
        }
    }
}
