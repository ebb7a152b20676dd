using System;
using System.Collections.Generic;

namespace OBVENO.Indicators
{
    /// <summary>
    /// Hands a chart's bars (the candle creator's indicator candles) to its indicators and tells
    /// them which bar changed; keeps the ids of the chart's panels.
    /// </summary>
    public class IndicatorDataProvider : IDataProvider
    {
        // The chart's own ids of its candles panel and of a new panel below it (ChartDataManager's panel placing).
        public static readonly string CandlesPanel = ResourceStrings.LookupString(-1879445608);
        public static readonly string NewPanelAtBottom = ResourceStrings.LookupString(-1879445620);

        private readonly ICandleCreator _creator;

        public IndicatorDataProvider(ICandleCreator creator, IndicatorManager manager, decimal tickSize)
        {
            _creator = creator;
            Manager = manager;
            TickSize = tickSize;
            creator.OnNewCandle += c => BarChanged?.Invoke(CurrentBar - 1);
            creator.OnCandleChanged += c => BarChanged?.Invoke(CurrentBar - 1);
        }

        public IndicatorDataProvider(ICandleCreator creator, IndicatorManager manager, decimal tickSize, MarketDataProvider online,
            string chartPeriod, string instrumentName, string customHistogramInterval, string format)
            : this(creator, manager, tickSize)
        {
            Online = online;
            ChartPeriod = chartPeriod;
            InstrumentName = instrumentName;
            CustomHistogramInterval = customHistogramInterval;
            Format = format;
        }

        public IndicatorManager Manager { get; }
        public MarketDataProvider Online { get; }
        public string ChartPeriod { get; }
        public string InstrumentName { get; }
        public string CustomHistogramInterval { get; }
        public string Format { get; }
        public decimal TickSize { get; }
        public List<string> Panels { get; } = new List<string> { CandlesPanel };
        public int CurrentBar => _creator.Candles.Count;

        public event Action<int> BarChanged;

        public IndicatorCandle GetCandle(int bar) => _creator.Candles[bar];
    }
}
