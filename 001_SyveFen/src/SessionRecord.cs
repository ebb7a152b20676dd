/*
 * A CounterHolder record that ties an instrument to a start and end time, an index and two time
 * spans.
 */
using System;
using ChartWindows;

public sealed class SessionRecord : CounterHolder
{
    public Instrument2 Key;
    public DateTime StartTime;
    public DateTime EndTime;
    public int Index;
    public TimeSpan Offset;
    public TimeSpan Length;

    /// <summary>
    /// price goes to the base class, volume becomes Index, delta1 becomes Offset and delta2 becomes
    /// Length.
    /// </summary>
    public SessionRecord(Instrument2 sec1, int price, DateTime beg, DateTime end, int volume, TimeSpan delta1, TimeSpan delta2)
        : base(price)
    {
        Key = sec1;
        StartTime = beg;
        EndTime = end;
        Index = volume;
        Offset = delta1;
        Length = delta2;
    }

    public override string ToString()
    {
        // Renders Counter and both times through a format string looked up from resources.
        var text = string.Format(ResourceStrings.LookupString(-1879447126), Counter, StartTime, EndTime);
        return text;
    }
}
