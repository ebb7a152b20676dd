/*
 * Kinds of chart change, from new ticks and depth updates to layout, indicator and crosshair
 * changes; values count up from zero.
 */
namespace SyveFen.Chartingg.ChartControl
{
    public enum ChartChangedArgs
    {
        NewTick,
        DomChanged,
        MousePositionChanged,
        SizeChanged,
        ChartCoordinatesChanged,
        DrawingObjects,
        TradingObjects,
        Indicators,
        Histogram,
        Panels,
        VisualParameters,
        CandlesCountChanged,
        MaxLevelChanged,
        GlobalCrosshair,
        NewHighLow
    }
}
