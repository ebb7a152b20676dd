/*
 * Holds a time window with a start and an end, a count defaulting to 5 and a label, each behind a
 * getter and a setter that store values without checks.
 */
using System;

public sealed class TimeWindowSettings
{
    private DateTime _fromDate;
    private DateTime _toDate;
    private int _period;
    private string _label;

    public TimeWindowSettings()
    {
        // By default the window ends now and starts five days earlier, and the label comes from a
        // resource lookup.
        var now = DateTime.Now;
        _fromDate = now.AddDays(-5);
        _toDate = DateTime.Now.ToUniversalTime();
        _label = ResourceStrings.LookupString(-1879483131);
        _period = 5;
    }

    public DateTime GetWindowStart()
    {
        return _fromDate;
    }

    public void SetWindowStart(DateTime value)
    {
        _fromDate = value;
    }

    public DateTime GetWindowEnd()
    {
        return _toDate;
    }

    public void SetWindowEnd(DateTime value)
    {
        _toDate = value;
    }

    public int GetCount()
    {
        return _period;
    }

    public void SetCount(int value)
    {
        _period = value;
    }

    public string GetLabel()
    {
        return _label;
    }

    public void SetLabel(string value)
    {
        _label = value;
    }
}
