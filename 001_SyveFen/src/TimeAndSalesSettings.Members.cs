using System;
using System.Drawing;

/// <summary>The chart state the drawing objects, indicators and chart window read by name.</summary>
public sealed partial class TimeAndSalesSettings
{
    // Names the chart window reads/writes for the fields its settings restore and save fill.
    public DateTime Enddate { get => lastUpdate; set => lastUpdate = value; }
    public int DaysToLoad { get => timeFrameUnit; set => timeFrameUnit = value; }
    public int OrderFlowFilter { get => orderFlowBars; set => orderFlowBars = value; }
    public int OpenOffset { get => rangeUsBars; set => rangeUsBars = value; }
    public double Width { get => candleCount; set => candleCount = (int)value; }
    public string Layout = string.Empty;
    public string Format = "F2";
    public OBVENO.Types.PaintingMode HoveredPaintingMode;
    public readonly Font OrderFont = new Font(FontFamily.GenericSansSerif, 8f);

    public SyveFen.ChartPeriod ChartType { get => chartPeriod; set => chartPeriod = value; }
    public SyveFen.BarsType BarsType { get => barsType; set => barsType = value; }
    public OBVENO.Types.TF MinuteInterval { get => timeFrame; set => timeFrame = value; }
    public int CustomMinutesInterval { get => timeFrameMinutes; set => timeFrameMinutes = value; }
    public int TickPeriod { get => tickPeriod; set => tickPeriod = value; }
    public int VolumePeriod { get => volumePeriod; set => volumePeriod = value; }
    public int DeltaPeriod { get => deltaPeriod; set => deltaPeriod = value; }
    public int RangePeriod { get => rangePeriod; set => rangePeriod = value; }
    public int SecondsBarsPeriod { get => secondsPeriod; set => secondsPeriod = value; }
    public int TickTrend { get => reversalBoxes; set => reversalBoxes = value; }
    public int TickReversal { get => reversalStep; set => reversalStep = value; }
    public int ReversalBarsProveValue { get => reversalSize; set => reversalSize = value; }
    public int ReversalBarsValue { get => reversalCount; set => reversalCount = value; }
    public int CumulativeTradesFilter { get => cumulativeFirst; set => cumulativeFirst = value; }
    public int MaxCumulativeTradesFilter { get => cumulativeSecond; set => cumulativeSecond = value; }
    public int ClusterWidth { get => clusterWidth; set => clusterWidth = value; }
    /// <summary>Bar width in pixels.</summary>
    public int BarWidth { get => candleCount; set => candleCount = value; }
    /// <summary>Price of one scaled tick (tick size times ChartScale).</summary>
    public double TickSize { get => minPriceStep; set => minPriceStep = value; }
    /// <summary>Bars that fit on the chart's width.</summary>
    public double BarsPerPage { get => priceMultiplier; set => priceMultiplier = value; }
    public Font Font => labelFont;
    public bool ChartTraderIsEnabled => autoScroll;
}
