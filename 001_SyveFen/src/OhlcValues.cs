/// <summary>
/// Immutable holder for one bar's open, high, low and close, set once by the constructor and read
/// through getters; the constructor takes high before low.
/// </summary>
public sealed class OhlcValues 
{
    private readonly double open;
    private readonly double low;

    private readonly double high;
    private readonly double close;

    public OhlcValues(double openValue, double highValue, double lowValue, double closeValue)
    {
        open = openValue;
        high = highValue;

        low = lowValue;
        close = closeValue;
    }

    public double GetOpen() 
    { 
        return open; 
    }

    public double GetHigh() 
    { 
        return high; 
    }

    public double GetLow()
    {
        return low;
    }

    public double GetClose()
    {
        return close;
    }
}
