using System;
using System.Collections.Generic;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace ChartWindows
{
    /// <summary>
    /// An instrument as the data server lists it: code, class, exchange and price scale, with the
    /// handler lists the charts, indicators and DOM subscribe to for ticks, big trades and depth.
    /// </summary>
    public partial class Instrument2
    {
        public delegate void HandlerWrapper(List<Tick> ticks);

        public delegate void BigTradeHandler(List<BigTrade> bigTrades);

        public delegate void TradeCallback(BigTrade bigTrade);

        private readonly object _handlersLock = new object();
        private HandlerWrapper _ticks;
        private BigTradeHandler _bigTrades;
        private TradeCallback _bigTrade;
        private DepthEventsHandler _depth;
        private string _exchangeCode = string.Empty;
        private readonly int _decimals;
        private readonly DateTime _expiration;

        public string Code;
        public string Name;
        public string Class;
        public string ExchangeName;
        public string Description;
        public double TickSize;
        public SymbolType Type;
        public Exchange Exchange;
        public int TimeZoneOffset;
        public double PriceMultiplier;
        public bool Continuous;
        public bool IsSubscribed;

        public Instrument2(string code, string name, int decimals, double priceMultiplier, int instrumentId, string instrumentClass, DateTime expiration, bool continuous)
        {
            Code = code;
            Name = name;
            OriginalName = name;
            PriceMultiplier = priceMultiplier;
            _decimals = decimals;
            InstrumentId = instrumentId;
            Class = instrumentClass;
            _expiration = expiration;
            Continuous = continuous;
        }

        public int GetDecimals() => _decimals;
        public DateTime GetExpiration() => _expiration;
        public string GetExchangeCode() => _exchangeCode;
        public void SetExchangeCode(string code) => _exchangeCode = code ?? string.Empty;
        /// <summary>The exchange's time zone and session hours, from the data server.</summary>
        public Exchange ExchangeInfo { get; set; }

        public void AddTicksHandler(HandlerWrapper h) { lock (_handlersLock) _ticks += h; }
        public void RemoveTicksHandler(HandlerWrapper h) { lock (_handlersLock) _ticks -= h; }
        public void AddBigTradesHandler(BigTradeHandler h) { lock (_handlersLock) _bigTrades += h; }
        public void RemoveBigTradesHandler(BigTradeHandler h) { lock (_handlersLock) _bigTrades -= h; }
        public void AddTradeHandler(TradeCallback h) { lock (_handlersLock) _bigTrade += h; }
        public void RemoveTradeHandler(TradeCallback h) { lock (_handlersLock) _bigTrade -= h; }
        public void AddDepthHandler(DepthEventsHandler h) { lock (_handlersLock) _depth += h; }
        public void RemoveDepthHandler(DepthEventsHandler h) { lock (_handlersLock) _depth -= h; }

        private BigTrade _liveTrade;
        private bool _liveTradeListed;
        private SimpleBigTrade _liveRussianTrade;

        /// <summary>Keeps new ticks and adds them to the period candles, hands them to every tick handler, then the big trades they make or extend.</summary>
        public void ApplyTicks(List<Tick> ticks)
        {
            RecordTicks(ticks);
            UpdatePeriodCandles(ticks);
            _ticks?.Invoke(ticks);
            BigTrade updated;
            List<BigTrade> trades = IsRussianMarket() ? GroupRussianTrades(ticks, ref _liveRussianTrade, out updated) : GroupBigTrades(ticks, ref _liveTrade, ref _liveTradeListed, out updated);
            ApplyBigTrades(trades, updated);
        }

        /// <summary>New big trades to the list handlers; an extended earlier one (if any) first to the update handlers.</summary>
        public void ApplyBigTrades(List<BigTrade> trades, BigTrade updated = null)
        {
            if (updated != null) _bigTrade?.Invoke(updated);
            _bigTrades?.Invoke(trades);
        }

        public void ApplyMarketDepth(List<OBVENOMarketDepthEventArgs> depth)
        {
            Depth.ApplyUpdates(depth);
            _depth?.Invoke(depth);
        }

        /// <summary>Trading day a time belongs to: from the exchange's session hours when known, else the date.</summary>
        private DateTime SessionDay(DateTime time) => ExchangeInfo?.GetWorkingDateTime(time, false)?.Item2.Date ?? time.Date;

        public bool IsNewSession(DateTime curr, DateTime prev, bool checkTradingType = true) => SessionDay(curr) != SessionDay(prev);

        public bool IsNewDay(DateTime curr, DateTime prev, bool checkTradingType = true) => curr.Date != prev.Date;

        public bool IsNewWeek(DateTime curr, DateTime prev, bool checkTradingType = true) =>
            TimeHelper.WeekNumber(SessionDay(curr)) != TimeHelper.WeekNumber(SessionDay(prev)) || Math.Abs((SessionDay(curr) - SessionDay(prev)).TotalDays) >= 7;

        public bool IsNewMonth(DateTime curr, DateTime prev, bool checkTradingType = true) =>
            SessionDay(curr).Month != SessionDay(prev).Month || SessionDay(curr).Year != SessionDay(prev).Year;

        public bool IsNewTradingWeek(DateTime curr, DateTime prev, bool checkTradingType = true) => IsNewWeek(curr, prev, checkTradingType);

        public bool IsNewTradingMonth(DateTime curr, DateTime prev, bool checkTradingType = true) => IsNewMonth(curr, prev, checkTradingType);

        public override string ToString() => Name;
    }
}
