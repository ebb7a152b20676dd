using SyveFen;

// Chart data members the chart settings window uses.
public sealed partial class ChartDataManager
{
    /// <summary>The chart's first candle time was picked by the user (UTC), not the session start.</summary>
    public bool FirstCandletimeinUTC;

    /// <summary>Reversal (Renko) bars, which are not tied to time.</summary>
    public bool IsRenko() => settings.chartPeriod == ChartPeriod.ReversalX;
}
