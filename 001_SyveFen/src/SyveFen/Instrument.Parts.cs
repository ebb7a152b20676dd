using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace SyveFen
{
    public partial class Instrument
    {
        /// <summary>Splits a futures name into contract and expiry (ConvertInstrument); the data sink's batches go to AddTicks.</summary>
        public Instrument(string instrumentClass, string name, int digits, double tickSize, int id, string exchange, DateTime endTime, bool isCurrentCont)
        {
            locker = new object(); locker2 = new object(); todayLocker = new object(); currdaylocker = new object();
            var parts = ConvertInstrument(name);
            InitialName = name; this.name = (string)parts[0]; expiration = (string)parts[1]; expeMonth = (string)parts[2]; expirationTime = (DateTime)parts[3];
            _class = instrumentClass; Digits = digits; TickSize = tickSize; Id = id; Exchange = exchange; EndTime = endTime; IsCurrentCont = isCurrentCont;
            Dom = new DomManager();
            dataSink = new TradeAggregator(tickSize, name);
            dataSink.AddTickListener(GetQNewTick);
        }

        /// <summary>The live instrument with this id, which the data servers answer.</summary>
        internal ChartWindows.Instrument2 Live => AppSession.Instruments.FirstOrDefault(e => e.InstrumentId == Id);

        private static readonly Dictionary<int, Instrument> ByLiveId = new Dictionary<int, Instrument>();

        /// <summary>This engine's instrument for each live one, made once and kept (spread legs are looked up here).</summary>
        internal static List<Instrument> Instruments
        {
            get { lock (ByLiveId) return AppSession.Instruments.Select(e => ByLiveId.TryGetValue(e.InstrumentId, out var i) ? i : ByLiveId[e.InstrumentId] = new Instrument(e.Class, e.Name, e.GetDecimals(), e.TickSize, e.InstrumentId, e.ExchangeName, e.GetExpiration(), e.Continuous)).ToList(); }
        }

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
