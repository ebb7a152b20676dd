/*
 * Chart period kinds with fixed numbers. Seconds is 7 although it is listed after ReversalX = 8.
 * ChartPeriodText gives display text to some members, such as Minute for TimeFrame.
 */
namespace SyveFen
{
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionConverter))]
    public enum ChartPeriod
    {
        [ChartPeriodText("Minute")]
        TimeFrame = 0,
        Tick = 1,
        RangeX = 2,
        RangeZ = 3,
        Range = 4,
        Volume = 5,
        Delta = 6,
        [ChartPeriodText("Reversal")]
        ReversalX = 8,
        Seconds = 7,
        [ChartPeriodText("Order Flow")]
        OrderFlow = 9,
        [ChartPeriodText("Cumulative Trades")]
        CumulativeTrades = 10,
        RangeXV = 11,
        RangeUS = 12
    }
}
