/*
 * Ways an indicator series can be drawn; values count up from Histogram at zero.
 */
namespace SyveFen.Indicators.other
{
    public enum VisualMode
    {
        Histogram,
        Line,
        Dots,
        Hide,
        Upper,
        Lower,
        Arrows,
        OnlyValueOnAxis,
        BigTrades,
        PaintBars,
        Blocks,
        HBlocks,
        ClusterData,
        HighLow,
        Candle,
        Bars,
        Columns,
        LevelLine,
        LevelLineArea
    }
}
