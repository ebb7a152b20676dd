/*
 * Keeps the live and historical market state of one contract and fans it out through events. Best
 * bid/ask and trades go straight to a TradeAggregator, while depth updates and ticks are queued in
 * locked lists and drained by a background thread that Subscribe starts. TreatTick groups ticks
 * into big trades, rolls the day, week and month candles and raises the tick and big-trade events,
 * and TreatDOM feeds the DomManager. History requests go out through AppSession.GetSoundPlayer()
 * or Live and come back through ReceiveCandle, ReceiveBigTrades and OnHistoryTicks, which prepend
 * older data to TickList and BigTradeList. Once SenEndSubscription sets Subscribed, connected
 * data-feed connectors are searched for a matching Security and registered with it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace SyveFen
{
    public partial class Instrument : ILoggerSource
    {
        /// <summary>
        /// Month key to the text used in the expiration string. The keys are the same twelve
        /// strings that ConvertInstrument's switch assigns for months 1 to 12. ConvertInstrument
        /// looks keys up by a single character, so a code outside these keys throws
        /// KeyNotFoundException there, which is caught and logged.
        /// </summary>
        private static readonly Dictionary<string, string> _monthCodes = new Dictionary<string, string>
        {
            { StringTable.Get(-1745238083), StringTable.Get(-1745226307) }, 
            { StringTable.Get(-1745226417), StringTable.Get(-1745226425) }, 
            { StringTable.Get(-1745226408), StringTable.Get(-1745226416) }, 
            { StringTable.Get(-1745226396), StringTable.Get(-1745226372) }, 
            { StringTable.Get(-1745226384), StringTable.Get(-1745226488) }, 
            { StringTable.Get(-1745226466), StringTable.Get(-1745226474) }, 
            { StringTable.Get(-1745226453), StringTable.Get(-1745226461) }, 
            { StringTable.Get(-1745226440), StringTable.Get(-1745226448) }, 
            { StringTable.Get(-1745253693), StringTable.Get(-1745253669) }, 
            { StringTable.Get(-1745253653), StringTable.Get(-1745253661) }, 
            { StringTable.Get(-1745224452), StringTable.Get(-1745253643) }, 
            { StringTable.Get(-1745253754), StringTable.Get(-1745253730) }
        };

        /// <summary>
        /// Same keys as _monthCodes, mapped to month numbers 1 to 12; ConvertInstrument uses them
        /// to build the expiration date.
        /// </summary>
        private static readonly Dictionary<string, int> _monthNumbers = new Dictionary<string, int>
        {
            { StringTable.Get(-1745238083), 1 }, 
            { StringTable.Get(-1745226417), 2 }, 
            { StringTable.Get(-1745226408), 3 }, 
            { StringTable.Get(-1745226396), 4 }, 
            { StringTable.Get(-1745226384), 5 }, 
            { StringTable.Get(-1745226466), 6 }, 
            { StringTable.Get(-1745226453), 7 }, 
            { StringTable.Get(-1745226440), 8 }, 
            { StringTable.Get(-1745253693), 9 }, 
            { StringTable.Get(-1745253653), 10 }, 
            { StringTable.Get(-1745224452), 11 }, 
            { StringTable.Get(-1745253754), 12 }
        };

        /// <summary>
        /// Security found for each connector. A key with a null value means a search was started
        /// but no single match has been stored yet. ConvertInstrument is unrelated;
        /// ConnectorSubscribe starts a search only when the key is absent.
        /// </summary>
        private readonly SyncDictionary<IDataFeedConnector, Security> _securitiesByConnector = new SyncDictionary<IDataFeedConnector, Security>();

        /// <summary>
        /// Connectors that connected before Subscribed was set; SecuritySubscribe walks them after
        /// the subscription ends. Entries are not removed here.
        /// </summary>
        private readonly List<IDataFeedConnector> _awaitingConnectors = new List<IDataFeedConnector>();

        /// <summary>
        /// Maps each filter passed to SearchSecurities back to its connector, so OnSearchReceived
        /// can tell which connector answered and ignore filters it did not send.
        /// </summary>
        private readonly Dictionary<SecurityFilter, IDataFeedConnector> _searchConnectors = new Dictionary<SecurityFilter, IDataFeedConnector>(100);

        /// <summary>
        /// One group per historical request start time. It records which window asked first and,
        /// once loaded, the trades it got, so later requests for the same start reuse them.
        /// </summary>
        private readonly List<BigTradeGroup> _todaybigTrades = new List<BigTradeGroup>();

        /// <summary>
        /// Receives every best bid/ask and trade as UniversalMarketData before any other
        /// processing.
        /// </summary>
        private readonly TradeAggregator dataSink;

        /// <summary>
        /// Second argument of the Specification format.
        /// </summary>
        private readonly string expeMonth;

        /// <summary>
        /// Depth updates queued by ReceiveDOM; TreatDOM empties it on the worker thread.
        /// </summary>
        private readonly List<OBVENOMarketDepthEventArgs> localdomlist = new List<OBVENOMarketDepthEventArgs>();

        /// <summary>
        /// Serializes GetBigTrades, including its wait for Subscribed.
        /// </summary>
        private readonly object locker;

        /// <summary>
        /// Guards candle updates, history delivery and the end-of-subscription step against each
        /// other.
        /// </summary>
        private readonly object locker2;

        /// <summary>
        /// Serializes GetTodayBigTrades so that only one caller at a time can claim todayWindowID
        /// or register a request group.
        /// </summary>
        private readonly object todayLocker;

        /// <summary>
        /// Ticks queued by AddTicks that TreatTick has not yet taken.
        /// </summary>
        private readonly List<Tick> qtickList = new List<Tick>();

        /// <summary>
        /// Big trades for the window todayWindowID. TreatTick clears it when a new trade falls on
        /// another local date, so it holds a single day.
        /// </summary>
        private readonly List<BigTrade> todaybigtradeList = new List<BigTrade>();

        /// <summary>
        /// Time of the oldest stored big trade, or of the oldest tick after a history merge;
        /// GetBigTrades compares request bounds against it.
        /// </summary>
        public DateTime BeginingTime;

        /// <summary>
        /// Rolling store of big trades. It grows at the end from live ticks and at the front from
        /// history, and is cut back to 5000 entries once it exceeds 10000.
        /// </summary>
        public List<BigTrade> BigTradeList = new List<BigTrade>();

        /// <summary>
        /// Accumulates every tick processed while subscribed and is never reset by the rollover in
        /// TreatTick.
        /// </summary>
        public Candle Contract = new Candle();

        public Candle CurrDay = new Candle();

        public Candle CurrMonth = new Candle();

        public Candle CurrWeek = new Candle();

        public int Digits;

        public DateTime EndTime;

        public string Exchange;

        public string ShortExchange;

        /// <summary>
        /// Instrument id sent with every history and candle request.
        /// </summary>
        public int Id;

        public string InitialName;

        public InstrumentType InstrumentType;

        /// <summary>
        /// Previous local day. It is filled from CurrDay on rollover, from history in
        /// GetCurrDayhCandles, or by ReceiveCandle type 5.
        /// </summary>
        public Candle LastDay = new Candle();

        public Candle LastMonth = new Candle();

        /// <summary>
        /// Time of the newest tick or history candle processed. TreatTick compares against it to
        /// detect a new day, month or week, and ReGetCurrDay centres its request on it.
        /// </summary>
        public DateTime LastPos;

        public int LastPrice;

        public Candle LastWeek = new Candle();

        public string PriceFormat;

        /// <summary>
        /// Set by SenEndSubscription. GetBigTrades and GetAllPrice sleep in a loop until it is
        /// true, and TreatTick skips candle and event work while it is false.
        /// </summary>
        public bool Subscribed;

        /// <summary>
        /// Recent ticks. History is prepended and live ticks appended, and the list is cut to the
        /// newest 500 once it holds more than 1000.
        /// </summary>
        public List<Tick> TickList = new List<Tick>();

        /// <summary>
        /// Divides a price into whole ticks for depth entries; for example, price 101.25 with
        /// TickSize 0.25 gives 405.
        /// </summary>
        public double TickSize;

        /// <summary>
        /// Hours added to tick and candle times before their date, day, month or week is compared.
        /// </summary>
        public int TimeZone;

        public string Description;

        /// <summary>
        /// Receives best bid/ask directly from OnBestBidAsk and batched depth from TreatDOM.
        /// </summary>
        public DomManager Dom;

        public string Group;

        public bool IsCurrentCont;

        public bool IsUSBond;

        public double PointValue;

        /// <summary>
        /// Guards the CurrDay and LastDay swap in GetCurrDayhCandles.
        /// </summary>
        public object currdaylocker;

        /// <summary>
        /// Big trade still being built by GetQuikTrades. It carries over from one batch to the
        /// next, so a trade split across batches keeps growing.
        /// </summary>
        private SimpleBigTrade qBigTrade;

        /// <summary>
        /// Window that loads today's big trades; GetTodayBigTrades treats -1 as no such request
        /// yet.
        /// </summary>
        private int todayWindowID;

        /// <summary>
        /// Auto-reset handle that AddTicks and ReceiveDOM signal to wake WriteHelper. Several
        /// signals before a wake collapse into one, but the drain takes everything queued.
        /// </summary>
        private EventWaitHandle SubscribeHelper;

        /// <summary>
        /// Makes Subscribe start the worker only once.
        /// </summary>
        private bool Subscribe_b;

        private Thread thrdsub;

        /// <summary>
        /// Created on first use in ReGetCurrDay and reused, so repeated requests answer to the same
        /// receiver id and handler.
        /// </summary>
        private BigTradeSubscription currDayReceiver;

        /// <summary>
        /// Big trade in progress across GetFortsTrades calls for ticks without ZenFireTick data.
        /// </summary>
        private BigTrade currentBigTrade;

        /// <summary>
        /// Day of month of the last rollover seen by TreatTick. Only the day number is compared, so
        /// it stops a batch from rolling twice.
        /// </summary>
        private int tempdate;

        /// <summary>
        /// Set once ReceiveBigTrades delivers a non-empty list for todayWindowID. Until then, other
        /// callers are pointed at that window instead of being given the list.
        /// </summary>
        private bool todayLoaded;

        /// <summary>
        /// Source of big-trade IDs. Being a byte, it wraps from 255 to 0, so IDs repeat every 256
        /// trades.
        /// </summary>
        private byte bigTradeCounter;

        /// <summary>
        /// Raised when a connector's search yields exactly one security, after that security is
        /// stored and registered.
        /// </summary>
        public event Action<Instrument, Security, IDataFeedConnector> SecurityReceived;

        private string _additionalString;

        public string AdditionalString
        {
            get => _additionalString;
            set => _additionalString = value;
        }

        private string _class;

        public string Class
        {
            get => _class;
            set => _class = value;
        }

        private Instrument linkToOriginal;

        public Instrument LinkToOriginal
        {
            get => linkToOriginal;
            set => linkToOriginal = value;
        }

        private string expiration;

        public string Expiration
        {
            get => expiration;
            set => expiration = value;
        }

        private bool continuous;

        public bool Continuous
        {
            get => continuous;
            set => continuous = value;
        }

        private DateTime expirationTime;

        public DateTime ExpirationTime
        {
            get => expirationTime;
            set => expirationTime = value;
        }

        private string name;

        public string Name
        {
            get => name;
            // Raises SourceNameChanged after each assignment, even when the value is unchanged.
            set
            {
                name = value;
                SourceNameChanged?.SafeInvoke();
            }
        }

        /// <summary>
        /// Continuous contracts are named from a table format filled with Class, not from name.
        /// </summary>
        public string NameCode
        {
            get
            {
                if (Continuous)
                    return string.Format(StringTable.Get(-1745228549), StringTable.Get(-1745253713), Class);
                return name;
            }
        }

        public event Action NewDay;

        public event BigTradesCallback OnHistoryBigTrades;

        public event IntermediateResultHandler OnIntermediateResult;

        public event HistoricalDepthHandler OnHistoricalDepth;

        public event EndSubscriptionHandler OnEndSubscription;

        public event CandlesHandler OnHistoryCandles;

        public event AllPriceHandler OnAllPrice;

        public event BBItemsHandler OnNewBBItems;

        public event BBItemHandler OnNewBBItem;

        public event DepthDataHandler OnNewDepthData;

        public event BigTradesHandler OnNewBigTrades;

        public event BigTradeHandler OnUpdateBigTrade;

        public event TicksHandler OnNewTick;

        /// <summary>
        /// When AdditionalString is not empty, the first argument joins Description (if any) and
        /// AdditionalString between two table strings; otherwise it is empty. expeMonth is always
        /// the second argument.
        /// </summary>
        public string Specification => string.Format(StringTable.Get(-1745253698), AdditionalString != string.Empty ? StringTable.Get(-1745253809) + (Description != string.Empty ? Description + StringTable.Get(-1745239876) : string.Empty) + AdditionalString + StringTable.Get(-1745253817) : string.Empty, expeMonth);

        public bool IsRussianInstrument => InstrumentType == InstrumentType.Russia;

        /// <summary>
        /// Does nothing while AppSession.isEnabled is false. Otherwise it forwards the raw quote to
        /// dataSink and then stores it as the best ask or bid on Dom, with the price converted to
        /// whole ticks. Any type other than Ask is stored as a bid.
        /// </summary>
        public void OnBestBidAsk(MarketDepth obj)
        {
            if (!AppSession.isEnabled)
                return;
            var marketData = new UniversalMarketData
            {
                Type = obj.Type,
                OrdersCount = obj.OrdersCount,
                Price = obj.Price,
                Time = obj.Time,
                Volume = obj.Volume
            };
            dataSink.OnMarketData(marketData);

            var marketDepthEventArgs = new OBVENOMarketDepthEventArgs
            {
                time = obj.Time,
                OrdersCount = obj.OrdersCount,
                price = Convert.ToInt32(Convert.ToDouble(obj.Price) / TickSize),
                Volume = obj.Volume,
                type = obj.Type == OBVENO.DataFeedsCore.MarketDataType.Ask ? OBVENO.DataFeedsCore.MarketDataType.Ask : OBVENO.DataFeedsCore.MarketDataType.Bid
            };
            if (marketDepthEventArgs.type == OBVENO.DataFeedsCore.MarketDataType.Ask)
                Dom.BestAsk = marketDepthEventArgs;
            else
                Dom.BestBid = marketDepthEventArgs;
        }

        /// <summary>
        /// Does nothing while AppSession.isEnabled is false; otherwise it passes the trade on as
        /// UniversalMarketData of type Trade.
        /// </summary>
        public void OnNewTrade(Trade trade)
        {
            if (!AppSession.isEnabled)
                return;
            var marketData = new UniversalMarketData
            {
                Type = OBVENO.DataFeedsCore.MarketDataType.Trade,
                Price = trade.Price,
                Time = trade.Time,
                Volume = trade.Volume,
                Direction = trade.OrderDirection
            };
            dataSink.OnMarketData(marketData);
        }

        /// <summary>
        /// Wraps a single depth update and queues it through ReceiveDOM, so Dom sees it later on
        /// the worker thread. Subscribe must have run first, because ReceiveDOM signals the handle
        /// it creates.
        /// </summary>
        public void OnMarketDepth(MarketDepth marketDepth)
        {
            if (!AppSession.isEnabled)
                return;
            var marketDepthEventArgs = new OBVENOMarketDepthEventArgs
            {
                time = marketDepth.Time,
                OrdersCount = marketDepth.OrdersCount,
                price = Convert.ToInt32(Convert.ToDouble(marketDepth.Price) / TickSize),
                Volume = marketDepth.Volume,
                type = marketDepth.Type == OBVENO.DataFeedsCore.MarketDataType.Ask ? OBVENO.DataFeedsCore.MarketDataType.Ask : OBVENO.DataFeedsCore.MarketDataType.Bid
            };
            ReceiveDOM(new List<OBVENOMarketDepthEventArgs> {marketDepthEventArgs});
        }

        /// <summary>
        /// Copies only the eight values the constructor takes; candles, lists, events and
        /// subscription state start fresh in the copy.
        /// </summary>
        public static Instrument DeepClone(Instrument instrument)
        {
            return new Instrument(instrument.Class, instrument.Name, instrument.Digits, instrument.TickSize, instrument.Id, instrument.Exchange, instrument.EndTime, instrument.IsCurrentCont);
        }

        public void ReGetCurrDay()
        {
            if (currDayReceiver == null)
            {
                currDayReceiver = new BigTradeSubscription(this);
                currDayReceiver.AddCandlesHandler(GetCurrDayhCandles);
            }

            // Requests candles from five days before LastPos up to one day after it.
            AppSession.GetSoundPlayer().SendHistoryRequest(Id, currDayReceiver.ReceiverId, LastPos.AddDays(-5), LastPos.AddDays(1));
        }

        /// <summary>
        /// Merges history candles into one candle per local day, where each candle's BeginTime is
        /// shifted by TimeZone before comparing dates. For example, with TimeZone 3, candles at
        /// 20:00 and 22:00 fall on local 23:00 and 01:00 of the next day, so they start separate
        /// days. Merging adds into the first incoming candle of each day itself. Any exception is
        /// swallowed, which leaves CurrDay unchanged.
        /// </summary>
        private void GetCurrDayhCandles(List<Candle> list, int receiverID)
        {
            try
            {
                var li = new List<Candle>();
                foreach (var candle in list)
                {
                    if (li.Count == 0)
                    {
                        li.Add(candle);
                        continue;
                    }

                    var lastbeTime = li[li.Count - 1].BeginTime;
                    if (lastbeTime.AddHours(TimeZone).Date != candle.BeginTime.AddHours(TimeZone).Date)
                    {
                        li.Add(candle);
                        continue;
                    }

                    li[li.Count - 1].AddCandle(candle);
                    // The merged day closes at the close of the latest candle folded into it.
                    li[li.Count - 1].Close = candle.Close;
                }

                if (li.Count != 0)
                {
                    // Ticks newer than the last candle's LastTime are applied, so the current day
                    // includes trades that arrived after the history ended.
                    var qticklist = GetTicks(li[li.Count - 1].LastTime);
                    foreach (var qtick in qticklist)
                        li[li.Count - 1].CalculateTick(qtick);
                    lock (currdaylocker)
                    {
                        // The last merged day becomes CurrDay and, when there are two or more, the
                        // one before it becomes LastDay.
                        CurrDay = li[li.Count - 1];
                        if (li.Count > 1) LastDay = li[li.Count - 2];
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Splits a contract name into display name, expiration text, month string and an
        /// expiration date on the 15th of the month; the year is the one ending in the year digit
        /// that lies nearest the current year.
        /// </summary>
        public static object[] ConvertInstrument(string name)
        {
            string expe;
            var finalName = name;
            var expiration = string.Empty;
            var monthString = string.Empty;
            var expdate = default(DateTime);
            try
            {
                // Names without the marker string are parsed for an expiry; names containing it
                // only lose the marker, and two specific names are remapped.
                if (name.IndexOf(StringTable.Get(-1745253794), StringComparison.Ordinal) == -1)
                {
                    expe = string.Empty;
                    // If the separator is present, the numeric format is read by position from the
                    // end. For a 10-character name, the month is characters 5 and 6, the year
                    // digit is character 9, and the base name is characters 0 to 3.
                    var startMonthPos = name.IndexOf(StringTable.Get(-1745239876), StringComparison.Ordinal);
                    if (startMonthPos != -1)
                    {
                        var month = Convert.ToInt32(name.Substring(name.Length - 5, 2));
                        // A month outside 1 to 12 leaves expe empty, so after the year digit is
                        // appended expe has one character, expe[1] throws, and the exception is
                        // caught.
                        switch (month)
                        {
                            case 1:
                                expe = StringTable.Get(-1745238083);
                                break;

                            case 2:
                                expe = StringTable.Get(-1745226417);
                                break;

                            case 3:
                                expe = StringTable.Get(-1745226408);
                                break;

                            case 4:
                                expe = StringTable.Get(-1745226396);
                                break;

                            case 5:
                                expe = StringTable.Get(-1745226384);
                                break;

                            case 6:
                                expe = StringTable.Get(-1745226466);
                                break;

                            case 7:
                                expe = StringTable.Get(-1745226453);
                                break;

                            case 8:
                                expe = StringTable.Get(-1745226440);
                                break;

                            case 9:
                                expe = StringTable.Get(-1745253693);
                                break;

                            case 10:
                                expe = StringTable.Get(-1745253653);
                                break;

                            case 11:
                                expe = StringTable.Get(-1745224452);
                                break;

                            case 12:
                                expe = StringTable.Get(-1745253754);
                                break;
                        }

                        // expe becomes the month key followed by the year digit; a non-digit last
                        // character makes Convert.ToInt32 throw, which is caught.
                        expe = expe + Convert.ToInt32(name[name.Length - 1].ToString(CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                        monthString = name.Substring(0, name.Length - 6);
                        if (monthString == StringTable.Get(-1745253807))
                            monthString = StringTable.Get(-1745253787);
                        if (monthString == StringTable.Get(-1745253767))
                            monthString = StringTable.Get(-1745253754);
                        finalName = monthString + expe;
                    }
                    else
                    {
                        // Without the separator, the last two characters are taken as the month
                        // code and the year digit.
                        expe = name.Substring(name.Length - 2);
                    }

                    if (expe != string.Empty)
                    {
                        var monthCode = expe[0].ToString(CultureInfo.InvariantCulture);
                        var yearl = Convert.ToInt32(expe[1].ToString(CultureInfo.InvariantCulture));
                        yearl = ContractHelper.NearestYearEndingIn(yearl);
                        expiration = _monthCodes[monthCode] + StringTable.Get(-1745239876) + yearl.ToString(CultureInfo.InvariantCulture);
                        // The expiration date is always set to the 15th of the resolved month.
                        expdate = new DateTime(yearl, _monthNumbers[monthCode], 15);
                    }
                }
                else
                {
                    finalName = name.Replace(StringTable.Get(-1745253794), string.Empty);
                    if (finalName == StringTable.Get(-1745253873))
                        finalName = monthString = StringTable.Get(-1745253860);
                    if (finalName == StringTable.Get(-1745253841))
                        finalName = monthString = StringTable.Get(-1745253828);
                }
            }
            catch (Exception ex)
            {
                // On any failure, the values set so far are returned, and the rest keep their
                // empty or default values.
                LoggerHelper.LogDebug(string.Empty, ex.Message);
            }

            // Order is name, expiration text, month string, expiration date; callers index by this
            // order.
            return new object[] {finalName, expiration, monthString, expdate};
        }

        /// <summary>
        /// Creates the handle before starting the thread, because WriteHelper waits on it
        /// immediately. Later calls return at once.
        /// </summary>
        public void Subscribe()
        {
            if (Subscribe_b)
                return;
            Subscribe_b = true;
            SubscribeHelper = new EventWaitHandle(false, EventResetMode.AutoReset);
            thrdsub = new Thread(WriteHelper) {IsBackground = true};
            thrdsub.Start();
        }

        private void GetQNewTick(List<Tick> ticklist)
        {
            AddTicks(ticklist);
        }

        /// <summary>
        /// Returns a new list of ticks strictly after from, taken under the TickList lock, so
        /// callers can iterate it while ticks keep arriving.
        /// </summary>
        public List<Tick> GetTicks(DateTime from)
        {
            lock (TickList)
            {
                return TickList.Where(e => e.Time > from).ToList();
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public void ClearTodayBigTrades()
        {
            lock (_todaybigTrades)
            {
                _todaybigTrades.Clear();
            }
        }

        /// <summary>
        /// Historical requests are keyed by their start time. The first one registers a group and
        /// loads trades. A later one that arrives while loading is re-pointed to the first window's
        /// id, so it receives the same answer, and once trades are present it gets them directly.
        /// Live requests work the same way through todayWindowID: the first caller's window loads
        /// today's trades, and later callers are re-pointed until todayLoaded is set.
        /// </summary>
        public void GetTodayBigTrades(DateTime from, DateTime to, int windowId, int minvol, int maxVol, bool historical, BigTradeSubscription receiver)
        {
            lock (todayLocker)
            {
                if (historical)
                {
                    lock (_todaybigTrades)
                    {
                        var found = _todaybigTrades.FirstOrDefault(e => e.Time == from);
                        if (found != null)
                        {
                            if (found.FinalTrades.Count == 0)
                            {
                                lock (BigTradeSubscription.SyncRoot)
                                {
                                    receiver.ReceiverId = found.WindowId;
                                }
                            }
                            else
                            {
                                if (OnHistoryBigTrades != null)
                                    OnHistoryBigTrades(found.FinalTrades, windowId);
                            }
                        }
                        else
                        {
                            _todaybigTrades.Add(new BigTradeGroup
                            {
                                WindowId = windowId,
                                Time = from
                            });
                            GetBigTrades(from, to, windowId, minvol, maxVol);
                        }
                    }
                }
                else
                {
                    lock (todaybigtradeList)
                    {
                        if (todayWindowID == -1)
                        {
                            todayWindowID = windowId;
                            GetBigTrades(from, to, windowId, minvol, maxVol);
                        }
                        else if (todaybigtradeList.Count == 0 || !todayLoaded)
                        {
                            lock (BigTradeSubscription.SyncRoot)
                            {
                                receiver.ReceiverId = todayWindowID;
                            }
                        }
                        else
                        {
                            if (OnHistoryBigTrades != null)
                                OnHistoryBigTrades(todaybigtradeList.GetRange(0, todaybigtradeList.Count), windowId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until Subscribed, holding locker. With BeginingTime 10:00 and EndTime 12:00, a
        /// request for 11:00 to 13:00 matches the first case and is served from memory from 11:00
        /// with no upper bound. A request for 10:30 to 11:30 matches the second case. A request for
        /// 9:00 to 11:00 is sent to Live on the thread pool. A maxVol of 0 means no volume ceiling.
        /// </summary>
        public void GetBigTrades(DateTime from, DateTime to, int windowId, int minvol, int maxVol)
        {
            lock (locker)
            {
                try
                {
                    while (!Subscribed)
                        Thread.Sleep(200);
                    // A request that starts within the stored span (with one minute of slack) and
                    // runs past its end is treated as open-ended.
                    if (from.AddMinutes(1) > BeginingTime && to > EndTime)
                    {
                        lock (BigTradeList)
                        {
                            ReceiveBigTrades(
                                BigTradeList.Where(e => e.Time >= from && (e.CumulativeVol >= minvol && (e.CumulativeVol < maxVol || maxVol == 0))).ToList(), windowId);
                        }

                        return;
                    }

                    if (from > BeginingTime && to < EndTime)
                    {
                        lock (BigTradeList)
                        {
                            ReceiveBigTrades(BigTradeList.Where(e => e.Time >= from && e.Time <= to && e.CumulativeVol >= minvol && (e.CumulativeVol < maxVol || maxVol == 0)).ToList(),
                                windowId);
                        }
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(o => { Live.RequestBigTrades(from, to, windowId, minvol, maxVol); });
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            }
        }

        /// <summary>
        /// Asks for the last `minutes` before EndTime up to five days after it. The end therefore
        /// always lies beyond EndTime, and the request is served from memory unless the start falls
        /// more than a minute before BeginingTime.
        /// </summary>
        public void GetBigTrades(int minutes, int windowId, int minvol, int maxVol)
        {
            while (!Subscribed)
                Thread.Sleep(100);
            GetBigTrades(EndTime.AddMinutes(-minutes), EndTime.AddDays(5), windowId, minvol, maxVol);
        }

        /// <summary>
        /// Waits for the subscription to end, then asks for the whole period; the answer comes back
        /// through ReceiveCandle type 8 for that window.
        /// </summary>
        public void GetAllPrice(DateTime beginTime, DateTime endTime, int windowID)
        {
            while (!Subscribed)
                Thread.Sleep(100);
            AppSession.GetSoundPlayer().SendHistoryRequest(Id, windowID, beginTime, endTime);
        }

        /// <summary>
        /// Returns at once; the candles are sent from a thread-pool thread.
        /// </summary>
        public void GetRTData(List<TimeStamped> candles, int windowID, int candlesCount)
        {
            ThreadPool.QueueUserWorkItem(o => { AppSession.GetSoundPlayer().SendCandles(candles, candlesCount, Id, windowID); });
        }

        public void IntermediateResult(DateTime time, int windowID)
        {
            OnIntermediateResult?.Invoke(time, windowID);
        }

        private byte GetCounter()
        {
            bigTradeCounter++;
            return bigTradeCounter;
        }

        /// <summary>
        /// For today's window, stored trades inside the time span between the first and last items
        /// of list are replaced by list. The list is also stored as the result of any group with
        /// this window id, and then handed to every OnHistoryBigTrades handler with the id.
        /// </summary>
        public void ReceiveBigTrades(List<BigTrade> list, int receiverID)
        {
            if (receiverID == todayWindowID)
            {
                lock (todaybigtradeList)
                {
                    if (list.Count != 0)
                    {
                        todaybigtradeList.RemoveAll(e => e.Time >= list[0].Time && e.Time <= list[list.Count - 1].Time);
                        todaybigtradeList.AddRange(list);
                        todayLoaded = true;
                    }
                }
            }

            lock (_todaybigTrades)
            {
                var found = _todaybigTrades.FirstOrDefault(e => e.WindowId == receiverID);
                if (found != null)
                {
                    found.FinalTrades = list;
                }
            }

            if (OnHistoryBigTrades != null)
                OnHistoryBigTrades(list, receiverID);
        }

        /// <summary>
        /// Runs handlers under locker2, so they never overlap SenEndSubscription or ReceiveCandle.
        /// </summary>
        public void ReceiveCandles(List<Candle> list, int receiverID)
        {
            lock (locker2)
            {
                if (OnHistoryCandles != null)
                    OnHistoryCandles(list, receiverID);
            }
        }

        public void ReceiveBBItems(List<BlackBoxItem> list, int receiverID)
        {
            if (OnNewBBItems != null)
                OnNewBBItems(list, receiverID);
        }

        public void ReceiveBBItem(BlackBoxItem item)
        {
            if (OnNewBBItem != null)
                OnNewBBItem(item);
        }

        /// <summary>
        /// Queues the updates for TreatDOM and wakes the worker; Subscribe must have created the
        /// handle first.
        /// </summary>
        public void ReceiveDOM(List<OBVENOMarketDepthEventArgs> list)
        {
            lock (localdomlist)
            {
                localdomlist.AddRange(list);
            }

            SubscribeHelper.Set();
        }

        public void ReceiveHistoricalDepth(List<OBVENOMarketDepthEventArgs> list, int windowID)
        {
            if (OnHistoricalDepth != null)
                OnHistoricalDepth(list, windowID);
        }

        /// <summary>
        /// EndTime and Subscribed are set first, so loops waiting for Subscribed can proceed.
        /// CurrDay is then reloaded only when TimeZone is not zero. Connectors that connected
        /// earlier are then searched, and only after all that is OnEndSubscription raised.
        /// </summary>
        public void SenEndSubscription(DateTime lastTime)
        {
            lock (locker2)
            {
                EndTime = lastTime;
                Subscribed = true;
                if (TimeZone != 0)
                    ReGetCurrDay();
                SecuritySubscribe();
                if (OnEndSubscription != null)
                    OnEndSubscription();
            }
        }

        /// <summary>
        /// LastPos and LastPrice only move forward in time. Window 0 with types 1 to 7 fills the
        /// stored period candles, and other windows only act on type 8 by raising OnAllPrice. Any
        /// other combination only updates LastPos.
        /// </summary>
        public void ReceiveCandle(Candle allPrice, int windowid, byte type)
        {
            if (allPrice.LastTime > LastPos)
            {
                LastPos = allPrice.LastTime;
                LastPrice = allPrice.Close;
            }

            lock (locker2)
            {
                if (windowid == 0)
                {
                    if (type == 1)
                    {
                        Contract.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253425));
                    }

                    if (type == 2)
                    {
                        CurrMonth.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253417));
                    }

                    if (type == 3)
                    {
                        CurrWeek.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253382));
                    }

                    if (type == 4)
                    {
                        CurrDay.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253474));
                    }

                    if (type == 5)
                    {
                        LastDay.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253469));
                    }

                    if (type == 6)
                    {
                        LastWeek.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253557));
                    }

                    if (type == 7)
                    {
                        LastMonth.InsertCandle(allPrice);
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253550));
                    }
                }
                else
                {
                    if (type == 8)
                    {
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745253512), windowid);
                        if (OnAllPrice != null)
                            OnAllPrice(allPrice, windowid);
                    }
                }
            }
        }

        /// <summary>
        /// Groups ticks into big trades. A group continues while ticks share the first tick's time
        /// and direction and the price does not move against it: buys must not fall and sells must
        /// not rise. For example, with no group open, ticks buy 100 at T, buy 101 at T, sell 101 at
        /// T and buy 102 at T+1 give UpdatedBigTrade made of the two buys, and BigTrades holding
        /// the sell and the T+1 buy.
        /// </summary>
        private QuikBigTrades GetQuikTrades(List<Tick> ticks, bool returnListOfTrades)
        {
            if (ticks.Count == 0)
                return new QuikBigTrades {UpdatedBigTrade = null, BigTrades = new List<BigTrade>()};

            SimpleBigTrade lastitem = null;
            // In history mode the live group in progress is set aside, so history starts with no
            // open group and the live group is restored at the end.
            if (returnListOfTrades)
            {
                if (qBigTrade != null)
                {
                    lastitem = qBigTrade.GetCopy();
                    qBigTrade = null;
                }
            }

            var qsbtList = new List<SimpleBigTrade>();
            BigTrade returnitem = null;
            // agrState 0 means no group has ended in this call yet. A 1 means the first group,
            // possibly carried over from the previous call, has grown in this call. A 2 means a
            // later group has started.
            var agrState = 0;
            foreach (var qtick in ticks)
            {
                // Each tick's OI is copied into Iceberg before grouping.
                qtick.Iceberg = qtick.OI;
                if (qBigTrade == null)
                {
                    qBigTrade = new SimpleBigTrade(qtick, GetCounter());
                    continue;
                }

                if (qtick.Time == qBigTrade.FirstTick.Time && qtick.Direction == qBigTrade.FirstTick.Direction)
                {
                    if (qtick.Direction == TradeDirection.Buy && qtick.Print.Price >= qBigTrade.LastTick.Print.Price ||
                        qtick.Direction == TradeDirection.Sell && qtick.Print.Price <= qBigTrade.LastTick.Print.Price)
                    {
                        qBigTrade.AddTick(qtick);
                        if (agrState == 0)
                            agrState = 1;
                        continue;
                    }
                }

                // The first group of the call grew, so it is reported as UpdatedBigTrade; it also
                // goes into the list only in history mode.
                if (agrState == 1)
                {
                    returnitem = new BigTrade(qBigTrade);
                    if (returnListOfTrades)
                        qsbtList.Add(qBigTrade);
                    qBigTrade = new SimpleBigTrade(qtick, GetCounter());
                }
                else if (agrState == 0)
                {
                    if (qBigTrade != null)
                        returnitem = new BigTrade(qBigTrade);
                    qBigTrade = new SimpleBigTrade(qtick, GetCounter());
                }
                else
                {
                    // IsAdded stops a group from being listed twice when it stays open into the
                    // next call.
                    if (qBigTrade != null && !qBigTrade.IsAdded)
                    {
                        qBigTrade.IsAdded = true;
                        qsbtList.Add(qBigTrade);
                    }

                    qBigTrade = new SimpleBigTrade(qtick, GetCounter());
                }

                agrState = 2;
            }

            // A group still open at the end is listed now. If it is the first group and it grew,
            // it becomes UpdatedBigTrade instead.
            if (agrState != 1)
            {
                if (qBigTrade != null && !qBigTrade.IsAdded)
                {
                    qsbtList.Add(qBigTrade);
                    qBigTrade.IsAdded = true;
                }
            }
            else
            {
                if (qBigTrade != null)
                    returnitem = new BigTrade(qBigTrade);
            }

            if (returnListOfTrades)
                qBigTrade = lastitem;
            var result = new QuikBigTrades
            {
                UpdatedBigTrade = returnitem,
                BigTrades = qsbtList.Select(cl => new BigTrade(cl)).ToList()
            };
            return result;
        }

        /// <summary>
        /// Ticks without ZenFireTick data use the prior bid/ask mode. Ticks with it are grouped by
        /// ZenFireTick Id and Time. Which mode applies is decided by the first tick alone.
        /// </summary>
        private List<BigTrade> GetFortsTrades(List<Tick> ticks)
        {
            var tradeList = new List<BigTrade>();
            if (!CollectionChecks.HasItems(ticks))
                return tradeList;

            if (ticks[0].ZenFireTick == null)
            {
                foreach (var tick in ticks)
                {
                    // Ticks before the first one carrying a nonzero PrevAsk price are skipped,
                    // because no trade exists to add them to.
                    if (currentBigTrade == null && tick.PrevAsk.Price == 0)
                        continue;

                    // A nonzero PrevAsk price always starts a new trade from the previous bid and
                    // ask.
                    if (tick.PrevAsk.Price != 0)
                        currentBigTrade = new BigTrade(tick.PrevBid, tick.PrevAsk) {ID = GetCounter()};

                    if (currentBigTrade != null)
                    {
                        currentBigTrade.AddTick(tick);
                        // The trade is appended after a tick only if its Calculated flag is set at
                        // that moment.
                        if (currentBigTrade.Calculated)
                            tradeList.Add(currentBigTrade);
                    }
                }

                return tradeList;
            }

            try
            {
                BigTrade currentTrade = null;
                for (var i = 0; i < ticks.Count(); i++)
                {
                    var tick = ticks[i];

                    // A change of ZenFireTick Id or Time closes the current trade and starts a new
                    // one.
                    if (currentTrade == null ||
                        currentTrade.ID != tick.ZenFireTick.Id ||
                        currentTrade.Time != tick.ZenFireTick.Time)
                    {
                        if (currentTrade != null)
                        {
                            // When the closing trade has icebergs, the count is written to the
                            // nearest earlier Passive tick in the batch.
                            if (currentTrade.Icebergs != 0)
                            {
                                for (var j = i - 1; j >= 0; j--)
                                {
                                    if (ticks[j].ZenFireTick.Type == ZenFireTickType.Passive)
                                    {
                                        ticks[j].Iceberg = currentTrade.Icebergs;
                                        break;
                                    }
                                }
                            }

                            tradeList.Add(currentTrade);
                        }

                        currentTrade = new BigTrade(tick.ZenFireTick);
                    }

                    currentTrade.AddZenFireTick(tick.ZenFireTick, tick.Direction);
                }

                // After the loop, currentTrade holds the last group, because ticks is non-empty
                // here.
                tradeList.Add(currentTrade);

                if (currentTrade != null && currentTrade.Icebergs != 0)
                {
                    for (var j = ticks.Count() - 1; j >= 0; j--)
                    {
                        if (ticks[j].ZenFireTick.Type == ZenFireTickType.Passive)
                        {
                            ticks[j].Iceberg = currentTrade.Icebergs;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }

            return tradeList;
        }

        /// <summary>
        /// History mode of GetQuikTrades keeps the live group untouched. Only unfiltered requests
        /// (minVol and maxVol both 0) whose batch straddles the first stored tick are merged. For
        /// example, with TickList starting at 10:00, a batch from 9:00 to 10:30 prepends its ticks
        /// before 10:00 and its big trades older than the first stored one. All big trades are then
        /// delivered to the receiver regardless.
        /// </summary>
        public void OnHistoryTicks(List<Tick> ticklist, int receiverID, int minVol, int maxVol)
        {
            List<BigTrade> btList;
            if (IsRussianInstrument)
            {
                var quTrades = GetQuikTrades(ticklist, true);
                btList = quTrades.BigTrades;
            }
            else
            {
                btList = GetFortsTrades(ticklist);
            }

            lock (locker2)
            {
                if (minVol == 0 && maxVol == 0 && ticklist.Count != 0)
                {
                    lock (TickList)
                    {
                        if (TickList.Count != 0 && ticklist[0].Time < TickList[0].Time && ticklist[ticklist.Count - 1].Time > TickList[0].Time)
                        {
                            TickList.InsertRange(0, ticklist.Where(e => e.Time < TickList[0].Time).ToList());

                            lock (BigTradeList)
                            {
                                var bt = btList.Where(e => e.Time < BigTradeList[0].Time).ToList();
                                BigTradeList.InsertRange(0, bt);
                            }

                            BeginingTime = TickList[0].Time;
                        }
                    }
                }
            }

            ReceiveBigTrades(btList, receiverID);
        }

        /// <summary>
        /// Does nothing while AppSession.isEnabled is false; otherwise it queues the ticks for
        /// TreatTick and wakes the worker.
        /// </summary>
        public void AddTicks(List<Tick> ticklist)
        {
            if (!AppSession.isEnabled)
                return;
            lock (qtickList)
            {
                qtickList.AddRange(ticklist);
            }

            SubscribeHelper.Set();
        }

        /// <summary>
        /// TryEnter keeps the worker from blocking on ReceiveDOM. If the lock is busy, the queued
        /// updates wait for the next signal. The queue is copied and cleared inside the lock, so
        /// Dom and the handlers run outside it.
        /// </summary>
        private void TreatDOM()
        {
            if (!Monitor.TryEnter(localdomlist))
                return;
            var dom = localdomlist.GetRange(0, localdomlist.Count);
            localdomlist.Clear();
            Monitor.Exit(localdomlist);
            if (dom.Count == 0)
                return;
            Dom.CalculateDepth(dom);
            if (OnNewDepthData != null)
                OnNewDepthData(dom);
        }

        /// <summary>
        /// Takes all queued ticks with the same non-blocking pattern as TreatDOM, builds big trades
        /// from them, rolls and updates candles, publishes events, and appends to the rolling
        /// lists.
        /// </summary>
        private void TreatTick()
        {
            if (!Monitor.TryEnter(qtickList))
                return;
            var localqtickList = qtickList.GetRange(0, qtickList.Count);
            qtickList.Clear();
            Monitor.Exit(qtickList);
            if (localqtickList.Count == 0)
                return;
            try
            {
                BigTrade updatebt = null;
                List<BigTrade> btList;
                if (IsRussianInstrument)
                {
                    var QT = GetQuikTrades(localqtickList, false);
                    btList = QT.BigTrades;
                    updatebt = QT.UpdatedBigTrade;
                }
                else
                {
                    btList = GetFortsTrades(localqtickList);
                }

                if (!AppSession.GetSoundPlayer().IsConnected())
                {
                    Monitor.TryEnter(qtickList);
                }

                foreach (var qtick in localqtickList)
                {
                    if (!Subscribed)
                        continue;
                    var tempDate = qtick.Time.AddHours(TimeZone);

                    // LastPos still holds the previous batch's last tick here. A new local day
                    // therefore rolls CurrDay into LastDay once, and month and week roll only when
                    // they also differ. For example, with TimeZone 3 and LastPos at 20:30 on day 5
                    // (local 23:30), a tick at 21:10 is local 00:10 on day 6 and triggers a roll.
                    if (tempDate.Day != tempdate)
                    {
                        if (qtick.Time.AddHours(TimeZone).Day != LastPos.AddHours(TimeZone).Day)
                        {
                            tempdate = qtick.Time.AddHours(TimeZone).Day;
                            LastDay = new Candle();
                            LastDay.InsertCandle(CurrDay);
                            CurrDay = new Candle();
                            if (qtick.Time.AddHours(TimeZone).Month != LastPos.AddHours(TimeZone).Month)
                            {
                                LastMonth = new Candle();
                                LastMonth.InsertCandle(CurrMonth);
                                CurrMonth = new Candle();
                            }

                            if (TimeHelper.WeekNumber(qtick.Time.AddHours(TimeZone)) != TimeHelper.WeekNumber(LastPos.AddHours(TimeZone)))
                            {
                                LastWeek = new Candle();
                                LastWeek.InsertCandle(CurrWeek);
                                CurrWeek = new Candle();
                            }

                            NewDay?.SafeInvoke();
                        }
                    }

                    Contract.CalculateTick(qtick);
                    CurrWeek.CalculateTick(qtick);
                    CurrMonth.CalculateTick(qtick);
                    CurrDay.CalculateTick(qtick);
                }

                if (Subscribed)
                {
                    lock (todaybigtradeList)
                    {
                        // The updated trade replaces today's last entry only when the IDs match.
                        if (updatebt != null)
                        {
                            if (todaybigtradeList.Count > 0)
                            {
                                if (updatebt.ID == todaybigtradeList[todaybigtradeList.Count - 1].ID)
                                    todaybigtradeList[todaybigtradeList.Count - 1] = updatebt;
                            }
                        }

                        foreach (var item in btList)
                        {
                            if (todaybigtradeList.Count > 0)
                            {
                                // A trade on a different local date from the last stored one
                                // clears the list, so only one day is kept.
                                if (todaybigtradeList[todaybigtradeList.Count - 1].Time.AddHours(TimeZone).Date != item.Time.AddHours(TimeZone).Date)
                                    todaybigtradeList.Clear();
                            }

                            todaybigtradeList.Add(item);
                        }
                    }

                    if (OnNewTick != null)
                        OnNewTick(localqtickList[0].ZenFireTick != null ? localqtickList.Where(e => e.ZenFireTick.Type == ZenFireTickType.Passive).ToList() : localqtickList);
                    if (updatebt != null && OnUpdateBigTrade != null)
                        OnUpdateBigTrade(updatebt);
                    if (OnNewBigTrades != null)
                        OnNewBigTrades(btList);
                }

                lock (BigTradeList)
                {
                    if (updatebt != null)
                    {
                        if (BigTradeList.Count > 0)
                        {
                            // Here the updated trade replaces the last entry without an ID check.
                            BigTradeList[BigTradeList.Count - 1] = updatebt;
                        }
                    }

                    BigTradeList.AddRange(btList);
                    var surplus = BigTradeList.Count - 5000;
                    // For example, 10001 entries lose the oldest 5001, leaving 5000; below 10001
                    // nothing is removed.
                    if (BigTradeList.Count > 10000 && surplus > 0)
                        BigTradeList.RemoveRange(0, surplus);
                    if (BigTradeList.Count != 0)
                    {
                        BeginingTime = BigTradeList[0].Time;
                        EndTime = BigTradeList[BigTradeList.Count - 1].Time;
                    }
                }

                lock (TickList)
                {
                    TickList.AddRange(localqtickList);
                    var surplus = TickList.Count - 500;
                    // For example, 1001 ticks lose the oldest 501, leaving 500.
                    if (TickList.Count > 1000 && surplus > 0)
                        TickList.RemoveRange(0, surplus);
                }

                if (localqtickList.Count != 0)
                {
                    LastPos = localqtickList[localqtickList.Count - 1].Time;
                    LastPrice = localqtickList[localqtickList.Count - 1].Print.Price;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Runs for the life of the process. Each signal drains ticks and then depth, and an
        /// exception is logged without ending the loop.
        /// </summary>
        private void WriteHelper()
        {
            while (true)
                try
                {
                    SubscribeHelper.WaitOne();

                    TreatTick();
                    TreatDOM();
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
        }

        /// <summary>
        /// Before the subscription ends, connectors are only remembered; SecuritySubscribe handles
        /// them later.
        /// </summary>
        public void OnConnectorConnected(IDataFeedConnector connector)
        {
            if (Subscribed)
            {
                ConnectorSubscribe(connector);
            }
            else
            {
                lock (_awaitingConnectors)
                {
                    _awaitingConnectors.Add(connector);
                }
            }
        }

        /// <summary>
        /// Walks every remembered connector on each call. For connectors already searched,
        /// ConnectorSubscribe only re-registers a known security.
        /// </summary>
        private void SecuritySubscribe()
        {
            lock (_awaitingConnectors)
            {
                foreach (var connector in _awaitingConnectors)
                {
                    ConnectorSubscribe(connector);
                }
            }
        }

        private void ConnectorSubscribe(IDataFeedConnector connector)
        {
            if (!connector.IsConnected) // Если конкретный коннектор не подключен, то пропускаем
            {
                return;
            }
            lock (_securitiesByConnector)
            {
                if (_securitiesByConnector.ContainsKey(connector))
                {
                    // Если у этого коннектора уже были найдены инструменты...
                    if (_securitiesByConnector[connector] != null)
                    {
                        ThreadPool.QueueUserWorkItem((o) => connector.RegisterSecurity(_securitiesByConnector[connector]));
                    }
                    
                    // Если не были то ждем получения в событии SearchSecuritiesResult
                    return;
                }
                // The null entry is added before the search starts, so a repeated call while the
                // search is pending returns without searching again.
                _securitiesByConnector.Add(connector, null);
            }
            
            // Если для коннектора раньше данный инструмент не искали - ищем.
            var filterCode = Name.Replace(StringTable.Get(-1745253586),StringTable.Get(-1745253599));

            // Russian instruments search with an empty exchange; other instruments search with
            // ShortExchange.
            var filter = new SecurityFilter() {Code = filterCode, Exchange = ShortExchange, };
            if (IsRussianInstrument)
            {
                filter.Exchange = string.Empty;
            }
            lock (_searchConnectors)
            {
                _searchConnectors.Add(filter,connector);
            }
            // The handler is attached on each new search. It also sees results for filters it did
            // not send, which OnSearchReceived ignores.
            connector.SearchSecuritiesResult += OnSearchReceived;

            LoggerHelper.LogInfo(this, StringTable.Get(-1745253576), filter);
            connector.SearchSecurities(filter);
        }

        /// <summary>
        /// Zero results are logged and ignored. Several results are only logged, which leaves the
        /// connector's entry null, so no later search happens for it. Exactly one result is stored
        /// only if none was stored before. It is then added to the feed client's SecurityStates
        /// with Live, registered on a thread-pool thread, and announced through SecurityReceived.
        /// </summary>
        private void OnSearchReceived(SecurityFilter filter, Exception ex, IEnumerable<Security> securities)
        {
            try
            {
                IDataFeedConnector connector;
                lock (_searchConnectors)
                {                                  
                    if (!_searchConnectors.ContainsKey(filter))
                    {
                        return;
                    }
                  
                    connector = _searchConnectors[filter];
                }

                if (ex == null)
                {
                    // Проверим не вернулось ли пустое множество инструментов - некорректный инструмент    
                    if (!securities.Any())
                    {
                        LoggerHelper.LogInfo(this, StringTable.Get(-1745254181));
                        return;
                    }

                    if (securities.Count() > 1)
                    {
                        foreach (var security in securities)
                        {
                            LoggerHelper.LogInfo(this, StringTable.Get(-1745254263), security.Instrument, security.Exchange);
                        }
                    }
                    else
                    {
                        if (_securitiesByConnector[connector] == null)
                        {
                            _securitiesByConnector[connector] = securities.First();

                            AppSession.GetFeedClient().SecurityStates.Add(_securitiesByConnector[connector], Live);

                            foreach (var security in securities)
                            {
                                LoggerHelper.LogInfo(this, StringTable.Get(-1745254322), security);
                                var sendingSecurity = security;
                                // The loop variable is copied into a local before the lambda
                                // captures it, so the queued registration uses this security.
                                ThreadPool.QueueUserWorkItem((o) => connector.RegisterSecurity(sendingSecurity));
                            }

                            SecurityReceived?.SafeInvoke(this, _securitiesByConnector[connector], connector);
                        }
                    }
                    
                }
                else
                {
                    LoggerHelper.LogError(this, StringTable.Get(-1745254276), ex);
                }
            }
            catch (Exception ex2)
            {
                LoggerHelper.LogError(this, StringTable.Get(-1745254276), ex2);
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy.
        /// </summary>
        public SyncDictionary<IDataFeedConnector, Security> SecuritiesByConnector => _securitiesByConnector;

        public event Action SourceNameChanged;

        public delegate void BigTradesHandler(List<BigTrade> bigTrades);

        public delegate void EndSubscriptionHandler();

        public delegate void TicksHandler(List<Tick> ticks);

        public delegate void BigTradeHandler(BigTrade bigTrade);

        public delegate void HistoricalDepthHandler(List<OBVENOMarketDepthEventArgs> depth, int windowId);
    }
}
