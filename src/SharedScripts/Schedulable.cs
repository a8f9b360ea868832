/// <summary>
/// Something that the event schedule (GSSchedule) places in time, such as a challenge event.
/// </summary>
public interface Schedulable
{
    GSSchedule schedule { get; }
}
