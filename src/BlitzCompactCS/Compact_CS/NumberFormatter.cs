/// <summary>
/// Appends an English ordinal suffix to a positive integer. Numbers whose last two digits are 11 to
/// 13 take "th" (112 gives "112th"); otherwise the last digit decides (22 gives "22nd", 101 gives
/// "101st"). Zero and negatives come back unchanged.
/// </summary>
public class NumberFormatter
{
    public static string AddOrdinal(int num)
    {
        if (num <= 0) return num.ToString();

        switch (num % 100)
        {
            case 11:
            case 12:
            case 13:
                return num + "th";
        }

        switch (num % 10)
        {
            case 1:
                return num + "st";
            case 2:
                return num + "nd";
            case 3:
                return num + "rd";
            default:
                return num + "th";
        }
    }
}
