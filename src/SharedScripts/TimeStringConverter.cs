/// <summary>
/// Turns a number of seconds into the short text the timers show.
/// </summary>
public static class TimeStringConverter
{
    public enum timeFormat
    {
        dayHourMinSec_Letters
    }

    /// <summary>
    /// The time as its two largest units with letters: "2d 5h", "5h 3m", "3m 20s", "20s" (0s for no time left).
    /// </summary>
    public static string SecToString(int seconds, timeFormat format)
    {
        if (seconds < 0)
            seconds = 0;

        int days = seconds / 86400;
        int hours = (seconds % 86400) / 3600;
        int minutes = (seconds % 3600) / 60;
        int secs = seconds % 60;

        if (days > 0)
            return string.Format("{0}d {1}h", days, hours);
        if (hours > 0)
            return string.Format("{0}h {1}m", hours, minutes);
        if (minutes > 0)
            return string.Format("{0}m {1}s", minutes, secs);
        return string.Format("{0}s", secs);
    }
}
