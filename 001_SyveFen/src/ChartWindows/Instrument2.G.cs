using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace ChartWindows
{
    // Instrument members the chart engine, drawing objects and indicators use.
    public partial class Instrument2
    {
        /// <summary>The instrument's order book.</summary>
        public MarketDepthTracker Depth = new MarketDepthTracker();
        /// <summary>The security type the connectors are searched by, from the data server's symbol type.</summary>
        public SecType SecType => Type == SymbolType.Stock ? SecType.Stock : Type == SymbolType.Forex ? SecType.Forex
            : Type == SymbolType.Option || Type == SymbolType.FutureOption ? SecType.Option : Type == SymbolType.Index ? SecType.Unknown : SecType.Future;
        /// <summary>Russia for an exchange on Moscow time (the data server's exchange list gives its zone), else America.</summary>
        public SyveFen.InstrumentType InstrumentType => ExchangeInfo?.TimeZone == "Russian Standard Time" ? SyveFen.InstrumentType.Russia : SyveFen.InstrumentType.America;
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
