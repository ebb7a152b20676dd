using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Types;
using Candle = SyveFen.Candle;

namespace ChartWindows
{
    /// <summary>The instrument's recent ticks as received, oldest first.</summary>
    public sealed class InstrumentTickBuffer
    {
        private readonly List<Tick> _ticks = new List<Tick>();

        /// <summary>Time of the oldest tick held (MinValue while empty).</summary>
        public DateTime BeginTime { get { lock (_ticks) return _ticks.Count == 0 ? DateTime.MinValue : _ticks[0].Time; } }

        public void Add(List<Tick> ticks) { lock (_ticks) _ticks.AddRange(ticks); }

        public void Reset() { lock (_ticks) _ticks.Clear(); }

        public List<Tick> From(DateTime from) { lock (_ticks) return _ticks.Where(e => e.Time > from).ToList(); }
    }

    // Instrument members the spread, tape, price-table, favourites and chart-data code use: the tick
    // buffer, the server's period candles (type codes as the data server sends them) and the
    // window-addressed replies (candles, history progress, black box items, depth).
    public partial class Instrument2
    {
        public readonly InstrumentTickBuffer TickBuffer = new InstrumentTickBuffer();
        /// <summary>Last trade price, in ticks.</summary>
        public int LastPrice;
        private readonly Dictionary<byte, Candle> _periodCandles = new Dictionary<byte, Candle>();
        private Candle _customCandle = new Candle();
        private Action _histogram, _reset;
        private CandleListHandler _candles;
        private BigTradeListHandler _bigTradesReply;
        private CandleIndexHandler _candle;
        private BlackBoxListHandler _blackBox;
        private Action<List<OBVENOMarketDepthEventArgs>, int> _depthReply;
        private TimeIndexHandler _progress;

        /// <summary>Continuous entries go by their class, the others by name.</summary>
        public string NameCode => Continuous ? "@." + Class + "#" : Name;

        /// <summary>For a continuous entry, the current listed contract of its class; else itself.</summary>
        public Instrument2 GetOriginal() => !Continuous ? this : AppSession.Instruments.FirstOrDefault(e => !e.Continuous && e.Class == Class && e.IsCurrent);

        /// <summary>Keeps received ticks and the last price; called with each tick batch.</summary>
        public void RecordTicks(List<Tick> ticks)
        {
            if (ticks.Count == 0) return;
            TickBuffer.Add(ticks);
            LastPrice = ticks[ticks.Count - 1].Print.Price;
            if (ticks[ticks.Count - 1].Time > LastTickTime) LastTickTime = ticks[ticks.Count - 1].Time;
        }

        public List<Tick> GetHistory(DateTime from) => TickBuffer.From(from);

        public bool HasExpiration() => GetExpiration() != DateTime.MinValue;

        /// <summary>Last big trades over the given minutes up to now, for window appId.</summary>
        public void RequestBigTrades(int minutes, int appId, int minVol, int maxVol) =>
            RequestBigTrades(CurrentTime.AddMinutes(-minutes), CurrentTime.AddDays(5), appId, minVol, maxVol);

        /// <summary>Asks the data server for the from..to candle; it comes back as type 8 for appId.</summary>
        public void RequestHistory(DateTime from, DateTime to, int appId) => AppSession.GetSoundPlayer().SendHistoryRequest(InstrumentId, appId, from, to);

        private Candle PeriodCandle(byte type) { lock (_periodCandles) return _periodCandles.TryGetValue(type, out var c) ? c : _periodCandles[type] = new Candle(); }

        /// <summary>Raised when a live tick opens a new trading day (after the day candles rolled over).</summary>
        public event Action NewDay;

        /// <summary>
        /// Once subscribed (history is not counted twice), live ticks go into the contract, month, week and day
        /// candles; a tick of a new trading day first makes the day (and a new week's or month's) candle the previous one
        /// and raises NewDay.
        /// </summary>
        private void UpdatePeriodCandles(List<Tick> ticks)
        {
            if (!IsSubscribed) return;
            lock (_periodCandles)
                foreach (Tick tick in ticks)
                {
                    DateTime prev = PeriodCandle(4).LastTime;
                    if (prev.Year != 1 && IsNewSession(tick.Time, prev))
                    {
                        RollCandle(4, 5);
                        if (IsNewWeek(tick.Time, prev)) RollCandle(3, 6);
                        if (IsNewMonth(tick.Time, prev)) RollCandle(2, 7);
                        NewDay?.Invoke();
                    }
                    for (byte type = 1; type <= 4; type++) PeriodCandle(type).CalculateTick(tick);
                }
        }

        private void RollCandle(byte current, byte previous) { _periodCandles[previous] = PeriodCandle(current); _periodCandles[current] = new Candle(); }

        // 1 contract, 2 month, 3 week, 4 day, 5 previous day, 6 previous week, 7 previous month,
        // 9 quarter, 10 year; 8 is a window's custom range.
        public Candle CurrentCandle => PeriodCandle(4);
        public Candle GetContractCandle() => PeriodCandle(1);
        public Candle GetCurrentMonthCandle() => PeriodCandle(2);
        public Candle GetCurrentWeekCandle() => PeriodCandle(3);
        public Candle GetPreviousDayCandle() => PeriodCandle(5);
        public Candle GetPreviousWeekCandle() => PeriodCandle(6);
        public Candle GetPreviousMonthCandle() => PeriodCandle(7);
        public Candle GetCurrentQuarterCandle() => PeriodCandle(9);
        public Candle GetCurrentYearCandle() => PeriodCandle(10);
        public Candle GetCustomCandle() => _customCandle;

        /// <summary>
        /// A period candle from the data server: window 0 gets the instrument's own period candles,
        /// any other window its custom range (type 8).
        /// </summary>
        public void UpdateCandle(Candle candle, int appId, byte type)
        {
            if (candle.LastTime > LastTickTime) { LastTickTime = candle.LastTime; LastPrice = candle.Close; }
            if (appId == 0)
            {
                lock (_periodCandles)
                {
                    if (!_periodCandles.TryGetValue(type, out var held)) _periodCandles[type] = held = new Candle();
                    held.InsertCandle(candle);
                }
                _histogram?.Invoke();
            }
            else if (type == 8)
            {
                _customCandle = candle;
                _candle?.Invoke(candle, appId);
            }
        }

        /// <summary>Drops the period candles on a new subscription and tells the listeners.</summary>
        public void ResetSubscription()
        {
            lock (_periodCandles) _periodCandles.Clear();
            _reset?.Invoke();
        }

        public void SetHistoryCandles(List<Candle> candles, int appId) => _candles?.Invoke(candles, appId);
        public void ReportHistoryProgress(DateTime time, int appId) => _progress?.Invoke(time, appId);
        public void AddBlackBoxItems(List<BlackBoxItem> items, int appId) => _blackBox?.Invoke(items, appId);
        public void ReportBigTrades(List<BigTrade> trades, int appId) => _bigTradesReply?.Invoke(trades, appId);

        public void AddHistogramHandler(Action h) { lock (_handlersLock) _histogram += h; }
        public void RemoveHistogramHandler(Action h) { lock (_handlersLock) _histogram -= h; }
        public void AddResetHandler(Action h) { lock (_handlersLock) _reset += h; }
        public void RemoveResetHandler(Action h) { lock (_handlersLock) _reset -= h; }
        public void AddCandlesReplyHandler(CandleListHandler h) { lock (_handlersLock) _candles += h; }
        public void AddBigTradesReplyHandler(BigTradeListHandler h) { lock (_handlersLock) _bigTradesReply += h; }
        public void AddCandleReplyHandler(CandleIndexHandler h) { lock (_handlersLock) _candle += h; }
        public void AddBlackBoxHandler(BlackBoxListHandler h) { lock (_handlersLock) _blackBox += h; }
        public void AddDepthReplyHandler(Action<List<OBVENOMarketDepthEventArgs>, int> h) { lock (_handlersLock) _depthReply += h; }
        public void AddProgressHandler(TimeIndexHandler h) { lock (_handlersLock) _progress += h; }
    }
}
