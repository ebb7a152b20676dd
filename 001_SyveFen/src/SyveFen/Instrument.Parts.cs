using System;
using System.Collections.Generic;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace SyveFen
{
    public partial class Instrument
    {
        private LoggingLevel loggingLevel;

        public LoggingLevel LoggingLevel
        {
            get => loggingLevel;
            set
            {
                loggingLevel = value;
                LoggingSettingsChanged?.Invoke();
            }
        }

        public event Action LoggingSettingsChanged;
    }

    /// <summary>Today's big trades as one window asked for them; FinalTrades fills when they arrive.</summary>
    public class BigTradeGroup
    {
        public int WindowId;
        public DateTime Time;
        public List<BigTrade> FinalTrades = new List<BigTrade>();
    }

    /// <summary>Big trades built from QUIK ticks, and the still open one that was updated.</summary>
    public class QuikBigTrades
    {
        public BigTrade UpdatedBigTrade;
        public List<BigTrade> BigTrades;
    }

    public delegate void BigTradesCallback(List<BigTrade> bigTrades, int windowId);

    public delegate void IntermediateResultHandler(DateTime time, int windowId);

    public delegate void CandlesHandler(List<Candle> candles, int windowId);

    public delegate void AllPriceHandler(Candle allPrice, int windowId);

    public delegate void BBItemsHandler(List<BlackBoxItem> items, int windowId);

    public delegate void BBItemHandler(BlackBoxItem item);

    public delegate void DepthDataHandler(List<OBVENOMarketDepthEventArgs> depth);
}
