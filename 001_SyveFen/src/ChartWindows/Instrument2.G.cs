using OBVENO.DataFeedsCore;

namespace ChartWindows
{
    // Instrument members the chart engine, drawing objects and indicators use.
    public partial class Instrument2
    {
        /// <summary>The instrument's order book.</summary>
        public MarketDepthTracker Depth = new MarketDepthTracker();
        public SecType SecType;
        public SyveFen.InstrumentType InstrumentType;
        /// <summary>Prices shown as fractions instead of decimals.</summary>
        public bool IsFractional;
        private int _listenerCount;

        /// <summary>How many depth users (DOM overlays, charts) hold the instrument's book.</summary>
        public int GetListenerCount() => _listenerCount;
        public void SetListenerCount(int count) => _listenerCount = count;
        public bool IsRussianMarket() => InstrumentType == SyveFen.InstrumentType.Russia;
        public bool UsesExchangeTime() => ExchangeInfo != null;
        public double SessionBeginHour => ExchangeInfo?.SessionStart.TotalHours ?? 0;
    }
}
