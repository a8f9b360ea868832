using System;

/// <summary>
/// Four values kept together (e.g. a unit's class ID, level, % hp left and power in the battle-end tracking data).
/// </summary>
public class qe<T1, T2, T3, T4> : Tuple<T1, T2, T3, T4>
{
    public qe(T1 item1, T2 item2, T3 item3, T4 item4) : base(item1, item2, item3, item4)
    {
    }
}
