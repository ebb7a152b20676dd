/*
 * Turns a text formula over exchange instruments into a synthetic spread instrument and streams
 * its prices. The constructor normalises the formula. SpreadInit, run on the thread pool by Init,
 * resolves instrument and class names to internal keys, parses the formula, waits until every leg
 * is subscribed and attaches handlers to each leg's trade and depth events. Those handlers convert
 * leg prices to money values and pass them to ChangeSpreads. ChangeSpreads keeps the latest value
 * per leg in three dictionaries and, once all three hold every leg, evaluates the formula and
 * raises OnSpreadTicks and BestBidAskUpdated in integer ticks. OnSpreadTicks fires only after
 * UpdateTickSize has run, and Deinit detaches the handlers again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using MoreLinq;

namespace SyveFen
{
    public class SpreadInstrument : BaseLoggerSource
    {
        /// <summary>
        /// Parses the working formula into entries, names and option flags; Substitute is called
        /// with those names and a key-to-value dictionary, and the Price and Time of its result are
        /// read.
        /// </summary>
        private readonly FormulaParser _data = new FormulaParser();
        /// <summary>
        /// Resolved legs, keyed by the token written into Input in place of their name: a \x01
        /// character, then the instrument Id with any '-' turned into '~'. Filled once by
        /// ChangeExchangeInstruments.
        /// </summary>
        private readonly Dictionary<string, Instrument> _exchangeInstruments = new Dictionary<string, Instrument>();
        /// <summary>
        /// ChangeSpreads stores Long-type leg values here, one per key.
        /// </summary>
        private readonly Dictionary<string, PriceTimeEntry> _lasts = new Dictionary<string, PriceTimeEntry>();
        /// <summary>
        /// ChangeSpreads stores Short-type leg values here, one per key.
        /// </summary>
        private readonly Dictionary<string, PriceTimeEntry> _longs = new Dictionary<string, PriceTimeEntry>();
        /// <summary>
        /// ChangeSpreads stores Tick-type (trade price) leg values here, one per key.
        /// </summary>
        private readonly Dictionary<string, PriceTimeEntry> _shorts = new Dictionary<string, PriceTimeEntry>();
        /// <summary>
        /// One closure per leg that removes the three handlers SpreadInit attached; Deinit runs
        /// them and clears the list.
        /// </summary>
        private readonly List<Action> _detachHandlers = new List<Action>();
        private Action _subscribed;
        private Action<bool> _initResult;
        /// <summary>
        /// The formula as given, except that a leading '-' is turned into "0-"; ToString shows it.
        /// </summary>
        public string Formula = string.Empty;
        /// <summary>
        /// Working copy of the formula: lower-cased, with decimal commas turned into dots; names
        /// are later replaced by keys.
        /// </summary>
        public string Input = "";
        public int Digits;
        public double TickSize;
        public string PriceFormat;
        /// <summary>
        /// Ask, Bid and Last hold the latest spread value in integer ticks of TickSize, as set by
        /// ChangeSpreads.
        /// </summary>
        public int Ask = 0;
        public int Bid = 0;
        public int Last = 0;
        /// <summary>
        /// Lower-cased formula in which SpreadInit rewrites each leg to its InitialName; the Name
        /// property returns it.
        /// </summary>
        public string FormulaForRequest = string.Empty;
        /// <summary>
        /// Gates OnSpreadTicks: UpdateTickSize sets it and Deinit clears it.
        /// </summary>
        private bool _isSubscribed;
        private ConfigBundle _spreadTradeParams;
        /// <summary>
        /// Latest EndTime over all legs; SpreadInit only ever raises it and never resets it.
        /// </summary>
        public DateTime Enddate;
        public Spreads.SpreadSettings Settings;
        /// <summary>
        /// Makes ChangeExchangeInstruments run only once per object.
        /// </summary>
        private bool _exchangeInstrumentsRetrieved;
        /// <summary>
        /// Becomes true once _lasts, _longs and _shorts each hold an entry for every leg, and then
        /// stays true; until then ChangeSpreads only stores values.
        /// </summary>
        private bool _initSetted;

        public SpreadInstrument(Spreads.SpreadSettings settings)
        {
            Settings = settings;

            var formula = settings.Formula;

            // A leading minus gets a zero operand in front, so the formula starts with a value:
            // "-ES+NQ" becomes "0-ES+NQ".
            if (formula.Length > 0)
            {
                if (formula[0] == '-')
                {
                    formula = "0" + formula;
                }
            }

            Formula = formula;
            Input = formula.ToLower();
            FormulaForRequest = Input;

            // The invariant separator is ".", so both replacements leave dots. "1,5*ES" becomes
            // "1.5*es" in Input, while FormulaForRequest keeps "1,5*es".
            var decSymbol = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;

            Input = Input.Replace(",", decSymbol).Replace(".", decSymbol);
        }

        /// <summary>
        /// Lock-free add and remove: the new delegate is written only if _subscribed still holds
        /// the value just read. Otherwise the loop retries with the newer value, so concurrent
        /// subscribers are not lost.
        /// </summary>
        public event Action Subscribed
        {
            add
            {
                var release = _subscribed;
                Action act;
                do
                {
                    act = release;
                    var prev = (Action) Delegate.Combine(act, value);
                    release = Interlocked.CompareExchange(ref _subscribed, prev, act);
                } while (release != act);
            }
            remove
            {
                var release = _subscribed;
                Action act;
                do
                {
                    act = release;
                    var prev = (Action) Delegate.Remove(act, value);
                    release = Interlocked.CompareExchange(ref _subscribed, prev, act);
                } while (release != act);
            }
        }

        /// <summary>
        /// Both accessors read _spreadTradeParams, which exists only after SpreadInit has parsed
        /// the formula.
        /// </summary>
        public OrderCollection GetTradingParams() => _spreadTradeParams.Display;
        /// <summary>
        /// Maps each parsed entry back to its leg through FallbackName; an entry whose key was
        /// never resolved throws KeyNotFoundException.
        /// </summary>
        public List<Instrument> GetInstruments() => _spreadTradeParams.Display.Entries.Select(e => _exchangeInstruments[e.FallbackName]).ToList();

        /// <summary>
        /// Checks only the first character, which must be a letter, a digit, '-', '+', '(' or ')'.
        /// An empty formula is rejected, and the rest of the string is not examined.
        /// </summary>
        public static bool CheckFormula(string formula)
        {
            if (formula.Length == 0)
            {
                return false;
            }

            var c = formula[0];

            if (!char.IsLetterOrDigit(c) && (c != '-' && c != '(' && c != ')' && c != '+'))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The variable min ends up holding the latest calendar date among the legs'
        /// CurrDay.BeginTime, as a date without time. With no legs it returns default(DateTime).
        /// </summary>
        public DateTime GetBeginTimeOfCurrentDay()
        {
            var min = default(DateTime);
            
            foreach (var item in _exchangeInstruments)
            {
                var date = item.Value.CurrDay.BeginTime;

                if (!(date.Date > min))
                {
                    continue;
                }

                min = item.Value.CurrDay.BeginTime.Date;
            }
            
            return min;
        }

        /// <summary>
        /// Resolves legs if that is not yet done and requests a subscription for each leg not yet
        /// subscribed. It then blocks the caller, polling every 100 ms, until every leg reports
        /// Subscribed, and finally raises Subscribed. With no legs the wait ends at once.
        /// </summary>
        public void SubscribeToAllInstruments()
        {
            ChangeExchangeInstruments();
            foreach (var instr in _exchangeInstruments.Values)
            {
                if (instr.Subscribed)
                {
                    continue;
                }

                AppSession.GetSoundPlayer().SubscribeInstrument(instr.Id);
            }
            while (true)
            {
                var allSubscribed = true;
                foreach (var instr in _exchangeInstruments.Values)
                {
                    if (!instr.Subscribed)
                    {
                        allSubscribed = false;
                    }
                }

                if (allSubscribed)
                {
                    break;
                }

                Thread.Sleep(100);
            }

            _subscribed.SafeInvoke();
        }

        /// <summary>
        /// Rewrites Input in two passes so that each leg appears as its key, first by exact
        /// instrument name and then by class name.
        /// </summary>
        private void ChangeExchangeInstruments()
        {
            if (_exchangeInstrumentsRetrieved)
            {
                return;
            }

            _exchangeInstrumentsRetrieved = true;

            foreach (var instrument in Instrument.Instruments)
            {
                // Matching is ordinal on lower-cased text, so a name that is a substring of
                // another name present in the formula also matches; contracts are replaced in
                // Instrument.Instruments order.
                if (Input.IndexOf(instrument.Name.ToLower(), StringComparison.Ordinal) == -1)
                {
                    continue;
                }

                // Example: Id 42 gives "\x01" followed by "42". The '-' to '~' swap keeps a minus
                // sign of the Id out of the key, since '-' is handled as an operator elsewhere
                // (see the '-' to '+' rewrite in SpreadInit).
                var name = $"\x01{instrument.Id.ToString(CultureInfo.InvariantCulture)}";

                name = name.Replace('-', '~');

                _exchangeInstruments.Add(name, instrument);
                Input = Input.Replace(instrument.Name.ToLower(), name);
            }

            // Second pass: a class name counts only as a whole word, with no letter or digit on
            // either side. It is replaced by the key of the first contract of that class flagged
            // IsCurrentCont.
            foreach (var instr in Instrument.Instruments)
            {
                var i = -1;
                while ((i = Input.IndexOf(instr.Class.ToLower(), i + 1, StringComparison.Ordinal)) != -1)
                {
                    if (i > 0)
                    {
                        var c = Input[i - 1];
                        if (char.IsLetterOrDigit(c))
                        {
                            continue;
                        }
                    }

                    var l = instr.Class.Length;
                    var end = i + l;
                    if (end < Input.Length)
                    {
                        var c = Input[end];
                        if (char.IsLetterOrDigit(c))
                        {
                            continue;
                        }
                    }

                    // If no contract of the class is current, the class text stays in Input
                    // unchanged.
                    var inst = Instrument.Instruments.FirstOrDefault(e => e.Class == instr.Class && e.IsCurrentCont);

                    if (inst == null)
                    {
                        continue;
                    }

                    var name = $"\x01{inst.Id.ToString(CultureInfo.InvariantCulture)}";
                    name = name.Replace('-', '~');

                    // If the current contract of the class already has a key, the class text at
                    // this position is left as it is.
                    if (_exchangeInstruments.ContainsKey(name))
                    {
                        continue;
                    }

                    _exchangeInstruments.Add(name, inst);
                    // The search resumes at i + 1 in the rewritten string; the inserted key starts
                    // with \x01, which is not a letter or digit.
                    Input = Input.Remove(i, l).Insert(i, name);
                }
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as Subscribed, applied to _initResult.
        /// </summary>
        public event Action<bool> InitResult
        {
            add
            {
                var release = _initResult;
                Action<bool> act;
                do
                {
                    act = release;
                    var prev = (Action<bool>) Delegate.Combine(act, value);
                    release = Interlocked.CompareExchange(ref _initResult, prev, act);
                } while (release != act);
            }
            remove
            {
                var release = _initResult;
                Action<bool> act;
                do
                {
                    act = release;
                    var prev = (Action<bool>) Delegate.Remove(act, value);
                    release = Interlocked.CompareExchange(ref _initResult, prev, act);
                } while (release != act);
            }
        }

        /// <summary>
        /// Returns at once. SpreadInit runs on a thread-pool thread, and its result arrives through
        /// InitResult on that thread.
        /// </summary>
        public void Init()
        {
            ThreadPool.QueueUserWorkItem(RunSpreadInit);
        }

        private void RunSpreadInit(object state)
        {
            var result = SpreadInit();
            _initResult.SafeInvoke(result);
        }

        /// <summary>
        /// Returns false if the parsed formula names anything not resolved to a leg, or on any
        /// exception. Otherwise it blocks until all legs are subscribed, then sets up handlers,
        /// tick size and format.
        /// </summary>
        protected bool SpreadInit()
        {
            try
            {
                ChangeExchangeInstruments();
                _spreadTradeParams = _data.ParseFormula(Input);
                var _message = "";
                var symbols = _data.GetVariableNames(Input);

                foreach (var i in _spreadTradeParams.Display.Entries)
                {
                    // Only legs whose key was resolved get a contract; the key of an unresolved leg is
                    // read on the next line, and any exception makes the whole init return false.
                    if (_exchangeInstruments.ContainsKey(i.FallbackName))
                    {
                        i.Symbol = _exchangeInstruments[i.FallbackName].Live;
                    }

                    i.Multiplier = Settings.IsCalculationByPointValue ? _exchangeInstruments[i.FallbackName].PointValue : 1;
                    _message += Environment.NewLine + i;
                }

                LoggerHelper.LogInfo(this, _message);

                // Formula variables that are not keys of resolved legs; any such name aborts init
                // before subscribing.
                var needToSubscribe = symbols.Where(e => !_exchangeInstruments.ContainsKey(e)).ToList();

                if (needToSubscribe.Count > 0)
                {
                    return false;
                }

                foreach (var instr in _exchangeInstruments.Values)
                {
                    if (!instr.Subscribed)
                    {
                        AppSession.GetSoundPlayer().SubscribeInstrument(instr.Id);
                    }
                }

                // Same 100 ms polling wait as in SubscribeToAllInstruments.
                while (true)
                {
                    var allSubscribed = true;
                    foreach (var instr in _exchangeInstruments.Values)
                    {
                        if (!instr.Subscribed)
                        {
                            allSubscribed = false;
                        }
                    }

                    if (allSubscribed)
                    {
                        break;
                    }

                    Thread.Sleep(100);
                }

                var d = 0;
                
                foreach (var i in _exchangeInstruments.Values)
                {
                    // A leg found by its own name is rewritten to its InitialName. A leg that was
                    // reached through its class is rewritten to its InitialName followed by '^'.
                    if (FormulaForRequest.IndexOf(i.Name.ToLower(), StringComparison.Ordinal) != -1)
                    {
                        FormulaForRequest = FormulaForRequest.Replace(i.Name.ToLower(), i.InitialName.ToLower());
                    }
                    else
                    {
                        FormulaForRequest = FormulaForRequest.Replace(i.Class.ToLower(), i.InitialName.ToLower() + "^");
                    }

                    if (i.EndTime > Enddate)
                    {
                        Enddate = i.EndTime;
                    }

                    if (i.Digits > d)
                    {
                        d = i.Digits;
                    }
                }

                // The copy in instrument is captured per iteration by the three lambdas and by the
                // detach closure, so each detach removes exactly the delegates added for its leg.
                foreach (var i in _exchangeInstruments)
                {
                    var instrument = i;
                    // Trade events pass the trades on. Depth events only trigger a fresh read of
                    // the leg's best bid and ask.
                    Instrument.BigTradesHandler onBigTrades = e => SubscribeData(e, instrument);
                    Instrument.BigTradeHandler onBigTrade = e => SubscribeData(e, instrument);
                    DepthDataHandler onDepthData = e => SubscribeData(instrument);

                    i.Value.OnNewBigTrades += onBigTrades;
                    i.Value.OnUpdateBigTrade += onBigTrade;
                    i.Value.OnNewDepthData += onDepthData;

                    _detachHandlers.Add(() =>
                    {
                        instrument.Value.OnNewBigTrades -= onBigTrades;
                        instrument.Value.OnUpdateBigTrade -= onBigTrade;
                        instrument.Value.OnNewDepthData -= onDepthData;
                    });
                }

                // Example: legs with 2 and 4 digits give d = 4 and a tick size of 0.0001.
                var tickSize = Math.Pow(10, -d);

                Digits = d;
                TickSize = tickSize;

                // A custom tick size sets Digits from its decimals: 0.25 gives 2, and 5 gives 0.
                if (!Settings.AutoTickSize)
                {
                    TickSize = Settings.CustomTickSize;
                    Digits = CalcDigits(TickSize);
                }
                else
                {
                    // Auto mode: evaluates the formula three times on each leg's last price,
                    // converted with TickSize and point value, and takes the most decimals any
                    // result shows.
                    var lasts = new Dictionary<string, PriceTimeEntry>();

                    var p = _data.ParseFormula(Input);
                    foreach (var i in _exchangeInstruments)
                    {
                        var pointValue = Settings.IsCalculationByPointValue ? i.Value.PointValue : 1;
                        var tick = i.Value.TickSize;
                        var ss = new PriceTimeEntry {Time = DateTime.Now, Price = Convert.ToDecimal(i.Value.LastPrice * tick * pointValue)};
                        lasts.Add(i.Key, ss);
                    }

                    var asks = _data.Substitute(p.Names, lasts);

                    for (var i = 0; i < p.Names.Count(); i++)
                    {
                        // Changing operators is done in place on p.Names; this is a separate parse,
                        // so _spreadTradeParams is left as it was.
                        p.Names[i] = p.Names[i].Replace('-', '+');
                    }

                    // Second evaluation, after the '-' to '+' rewrite.
                    var bars = _data.Substitute(p.Names, lasts);

                    for (var i = 0; i < p.Names.Count(); i++)
                    {
                        // The '/' to '*' rewrite is applied on top of the previous one, so the
                        // third evaluation carries both changes.
                        p.Names[i] = p.Names[i].Replace('/', '*');
                    }

                    var bids = _data.Substitute(p.Names, lasts);

                    // Example: results 1.5, 3.25 and 0.125 give 1, 2 and 3 digits, so Digits is 3
                    // and TickSize 0.001.
                    var dd1 = CalcDigits(Convert.ToDouble(asks.Price));
                    var dd2 = CalcDigits(Convert.ToDouble(bars.Price));
                    var dd3 = CalcDigits(Convert.ToDouble(bids.Price));

                    Digits = Math.Max(Math.Max(dd1, dd2), dd3);
                    TickSize = Math.Pow(10, -Digits);
                }

                // The format is "N", one '#' per digit, then "0"; Digits 2 gives "N##0".
                PriceFormat = "N";
                for (var i = 0; i < Digits; i++)
                {
                    PriceFormat += "#";
                }

                PriceFormat += "0";

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clearing _isSubscribed first stops OnSpreadTicks even if a detach throws. Exceptions are
        /// swallowed, and the list is cleared only when every detach succeeds.
        /// </summary>
        public void Deinit()
        {
            try
            {
                _isSubscribed = false;

                foreach (var detach in _detachHandlers)
                {
                    detach();
                }

                _detachHandlers.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Counts the digits after the decimal point in the decimal form of a. The
        /// double-to-decimal conversion keeps at most 15 significant digits, so 0.1+0.2 counts as 1
        /// digit, and whole numbers count 0.
        /// </summary>
        private static int CalcDigits(double a)
        {
            var s = Convert.ToDecimal(a).ToString(CultureInfo.InvariantCulture).Replace(',', '.');

            var res = 0;

            var i = s.IndexOf('.');

            if (i == -1)
            {
                return res;
            }

            var after = s.Substring(i + 1);

            res = after.Length;


            return res;
        }

        /// <summary>
        /// Depth path: the leg's option flag says whether it enters the formula inverted, and a
        /// Short spread type flips that flag.
        /// </summary>
        private void SubscribeData(KeyValuePair<string, Instrument> ii)
        {
            var spreads = new List<PriceTimeEntry>();
            var askes = new List<PriceTimeEntry>();

            var inverse = _spreadTradeParams.OptionFlags[ii.Key];

            if (Settings.Type == Spreads.SpreadSettings.SpreadType.Short)
            {
                inverse = !inverse;
            }

            // Leg prices are in ticks, so the money value is price × TickSize × point value: 4500
            // × 0.25 × 50 = 56250. The point value is 1 unless calculation by point value is on.
            var pointValue = Settings.IsCalculationByPointValue ? ii.Value.PointValue : 1;

            // Inverted legs feed their best ask as the Long value and their best bid as the Short
            // value; other legs do the reverse. A missing or zero side is skipped, so it never
            // overwrites a stored value.
            if (inverse)
            {
                if (ii.Value.Dom.BestAsk != null && ii.Value.Dom.BestAsk.price != 0)
                {
                    spreads.Add(new PriceTimeEntry {Price = Convert.ToDecimal(ii.Value.Dom.BestAsk.price * ii.Value.TickSize * pointValue), Time = ii.Value.Dom.BestAsk.time});
                }

                if (ii.Value.Dom.BestBid != null && ii.Value.Dom.BestBid.price != 0)
                {
                    askes.Add(new PriceTimeEntry {Price = Convert.ToDecimal(ii.Value.Dom.BestBid.price * ii.Value.TickSize * pointValue), Time = ii.Value.Dom.BestBid.time});
                }
            }
            else
            {
                if (ii.Value.Dom.BestBid != null && ii.Value.Dom.BestBid.price != 0)
                {
                    spreads.Add(new PriceTimeEntry {Price = Convert.ToDecimal(ii.Value.Dom.BestBid.price * ii.Value.TickSize * pointValue), Time = ii.Value.Dom.BestBid.time});
                }

                if (ii.Value.Dom.BestAsk != null && ii.Value.Dom.BestAsk.price != 0)
                {
                    askes.Add(new PriceTimeEntry {Price = Convert.ToDecimal(ii.Value.Dom.BestAsk.price * ii.Value.TickSize * pointValue), Time = ii.Value.Dom.BestAsk.time});
                }
            }

            ChangeSpreads(spreads, ii, Spreads.SpreadSettings.SpreadType.Long);
            ChangeSpreads(askes, ii, Spreads.SpreadSettings.SpreadType.Short);
        }

        /// <summary>
        /// Wraps one updated trade in a list for the batch overload.
        /// </summary>
        private void SubscribeData(BigTrade e, KeyValuePair<string, Instrument> ii)
        {
            var p = new List<BigTrade>();

            p.Add(e);
            SubscribeData(p, ii);
        }

        /// <summary>
        /// Trade path: each trade yields its first price, and its last price if different, as Tick
        /// values. It also yields the previous and new quotes as two Long and two Short values,
        /// with sides swapped for inverted legs as in the depth path. Order matters: the new quote
        /// is stored after the previous one.
        /// </summary>
        private void SubscribeData(IEnumerable<BigTrade> e, KeyValuePair<string, Instrument> ii)
        {
            var s = new List<PriceTimeEntry>();
            var a = new List<PriceTimeEntry>();
            var l = new List<PriceTimeEntry>();

            var inverse = _spreadTradeParams.OptionFlags[ii.Key];

            if (Settings.Type == Spreads.SpreadSettings.SpreadType.Short)
            {
                inverse = !inverse;
            }

            var pointValue = Settings.IsCalculationByPointValue ? ii.Value.PointValue : 1;

            foreach (var i in e)
            {
                l.Add(new PriceTimeEntry { Price = Convert.ToDecimal(i.FirstPrice * ii.Value.TickSize * pointValue), Time = i.Time });

                if (i.LastPrice != i.FirstPrice)
                {
                    l.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.LastPrice * ii.Value.TickSize * pointValue), Time = i.Time});
                }

                if (inverse)
                {
                    s.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.PrevAsk.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                    s.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.NewAsk.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                    a.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.PrevBid.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                    a.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.NewBid.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                }
                else
                {
                    s.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.PrevBid.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                    s.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.NewBid.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                    a.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.PrevAsk.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                    a.Add(new PriceTimeEntry {Price = Convert.ToDecimal(i.NewAsk.Price * ii.Value.TickSize * pointValue), Time = i.Time});
                }
            }

            ChangeSpreads(s, ii, Spreads.SpreadSettings.SpreadType.Long);
            ChangeSpreads(a, ii, Spreads.SpreadSettings.SpreadType.Short);
            ChangeSpreads(l, ii, Spreads.SpreadSettings.SpreadType.Tick);
        }

        /// <summary>
        /// Replays the stored ticks of all legs since lastTime as synthetic trades in time order.
        /// </summary>
        public void ДобавитьТиков(DateTime lastTime)
        {
            BigTrade bt;
            var allTick = new List<(KeyValuePair<string, Instrument> duo, Tick dup)>();

            foreach (var ii in _exchangeInstruments)
            {
                var ticks = ii.Value.GetTicks(lastTime);

                foreach (var tick in ticks)
                {
                    allTick.Add((ii, tick));
                }
            }

            // OrderBy is stable, so ticks with equal times keep the leg order of
            // _exchangeInstruments.
            allTick = allTick.OrderBy(e => e.dup.Time).ToList();

            foreach (var tick in allTick)
            {
                bt = new BigTrade();
                bt.Prints.Add(new Tick {Time = tick.dup.Time});

                bt.LastPrice = bt.FirstPrice = tick.dup.Print.Price;

                // Every price of the synthetic trade is the tick's price, so the leg's Long, Short
                // and Tick values all become that print.
                bt.PrevBid = bt.PrevAsk = bt.NewAsk = bt.NewBid = new MarketData {Price = tick.dup.Print.Price, Volume = 1};

                var b = new List<BigTrade>();

                b.Add(bt);

                SubscribeData(b, tick.duo);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as Subscribed, applied to _spreadTicks.
        /// </summary>
        public event Action<List<Tick>> OnSpreadTicks
        {
            add
            {
                var release = _spreadTicks;
                Action<List<Tick>> act;
                do
                {
                    act = release;
                    var prev = (Action<List<Tick>>) Delegate.Combine(act, value);
                    release = Interlocked.CompareExchange(ref _spreadTicks, prev, act);
                } while (release != act);
            }
            remove
            {
                var release = _spreadTicks;
                Action<List<Tick>> act;
                do
                {
                    act = release;
                    var prev = (Action<List<Tick>>) Delegate.Remove(act, value);
                    release = Interlocked.CompareExchange(ref _spreadTicks, prev, act);
                } while (release != act);
            }
        }

        private Action<List<Tick>> _spreadTicks;

        /// <summary>
        /// Same compare-and-swap pattern, for subscribers that receive (Bid, Ask) in ticks.
        /// </summary>
        public event Action<int, int> BestBidAskUpdated
        {
            add
            {
                var release = _bestBidAsk;
                Action<int, int> act;
                do
                {
                    act = release;
                    var prev = (Action<int, int>) Delegate.Combine(act, value);
                    release = Interlocked.CompareExchange(ref _bestBidAsk, prev, act);
                } while (release != act);
            }
            remove
            {
                var release = _bestBidAsk;
                Action<int, int> act;
                do
                {
                    act = release;
                    var prev = (Action<int, int>) Delegate.Remove(act, value);
                    release = Interlocked.CompareExchange(ref _bestBidAsk, prev, act);
                } while (release != act);
            }
        }

        private Action<int, int> _bestBidAsk;

        /// <summary>
        /// Same compare-and-swap pattern, applied to _intermediateTime.
        /// </summary>
        public event Action<DateTime> OnIntermediateTime
        {
            add
            {
                var release = _intermediateTime;
                Action<DateTime> act;
                do
                {
                    act = release;
                    var prev = (Action<DateTime>) Delegate.Combine(act, value);
                    release = Interlocked.CompareExchange(ref _intermediateTime, prev, act);
                } while (release != act);
            }
            remove
            {
                var release = _intermediateTime;
                Action<DateTime> act;
                do
                {
                    act = release;
                    var prev = (Action<DateTime>) Delegate.Remove(act, value);
                    release = Interlocked.CompareExchange(ref _intermediateTime, prev, act);
                } while (release != act);
            }
        }

        private Action<DateTime> _intermediateTime;

        /// <summary>
        /// Forwards the time to OnIntermediateTime subscribers on the caller's thread; no state
        /// changes.
        /// </summary>
        public void OnTime(DateTime time)
        {
            _intermediateTime?.Invoke(time);
        }

        private void ChangeSpreads(IEnumerable<PriceTimeEntry> spreads, KeyValuePair<string, Instrument> instr, Spreads.SpreadSettings.SpreadType type)
        {
            // Tick type uses _shorts, Long uses _lasts and Short uses _longs.
            Dictionary<string, PriceTimeEntry> dict = _shorts;

            if (type == Spreads.SpreadSettings.SpreadType.Long)
                dict = _lasts;

            if (type == Spreads.SpreadSettings.SpreadType.Short)
                dict = _longs;

            var lastTicks = new List<Tick>();
            var alreadyChanged = false;

            foreach (var i in spreads)
            {
                // Init phase: the entry is only stored. The check below can set _initSetted in the
                // same iteration, so the entry that completes the set is already evaluated.
                if (_initSetted == false)
                {
                    if (!dict.Keys.Contains(instr.Key))
                    {
                        dict.Add(instr.Key, i);
                    }
                    else
                    {
                        dict[instr.Key] = i;
                    }

                    // All three dictionaries must reach the leg count. While any leg has sent no
                    // depth or trades, the spread stays silent.
                    if (_lasts.Count == _exchangeInstruments.Count && _lasts.Count == _longs.Count && _shorts.Count == _exchangeInstruments.Count)
                    {
                        _initSetted = true;
                    }
                }

                if (_initSetted)
                {
                    dict[instr.Key] = i;

                    // The formula is evaluated against this one dictionary only, so each type
                    // yields its own spread from its own leg values.
                    var spr = _data.Substitute(_spreadTradeParams.Names, dict);
                    // Convert.ToInt32 rounds to the nearest integer with ties to even, so 1234.5
                    // ticks becomes 1234 and 1235.5 becomes 1236. Beyond the int range it throws
                    // OverflowException.
                    var tick = new Tick {Time = spr.Time, Print = new MarketData {Price = Convert.ToInt32(Convert.ToDouble(spr.Price) / TickSize)}};

                    // A zero result is not published as a tick, but it still updates Ask, Bid or
                    // Last.
                    if (tick.Print.Price != 0)
                    {
                        lastTicks.Add(tick);
                    }

                    if (type == Spreads.SpreadSettings.SpreadType.Long)
                    {
                        Ask = tick.Print.Price;
                        alreadyChanged = true;
                    }
                    else if (type == Spreads.SpreadSettings.SpreadType.Short)
                    {
                        Bid = tick.Print.Price;
                        alreadyChanged = true;
                    }
                    else
                    {
                        Last = tick.Print.Price;
                    }
                }
            }

            // Publishing rule: for the spread type with enum value 0, Tick-type values go out; for
            // any other type, Long-type values go out.
            var c1 = Settings.Type == 0 && type == Spreads.SpreadSettings.SpreadType.Tick;

            if (Settings.Type != 0 && type == Spreads.SpreadSettings.SpreadType.Long)
            {
                c1 = true;
            }

            if (c1 && lastTicks.Count != 0 && _spreadTicks != null && _isSubscribed)
            {
                _spreadTicks(lastTicks);
            }

            // Raised with (Bid, Ask) after any Long or Short batch produced a value, even a zero
            // one.
            if (alreadyChanged)
            {
                _bestBidAsk?.Invoke(Bid, Ask);
            }
        }

        /// <summary>
        /// Auto mode coarsens TickSize tenfold until delta spans fewer than 2000 ticks. Delta 50
        /// with TickSize 0.001 gives 50000, then 5000, then 500 ticks, ending at Digits 1. For a
        /// large delta Digits can drop below zero, and PriceFormat is then "N0".
        /// </summary>
        public void UpdateTickSize(double delta)
        {
            if (Settings.AutoTickSize)
            {
                var nob2 = delta / TickSize;

                while (nob2 >= 2000)
                {
                    Digits -= 1;
                    TickSize = Math.Pow(10, -Digits);

                    nob2 = delta / TickSize;
                }

                PriceFormat = "N";

                for (var i = 0; i < Digits; i++)
                {
                    PriceFormat += "#";
                }

                PriceFormat += "0";
            }

            // From here on the tick size is frozen into Settings, so a later SpreadInit uses it as
            // a custom size.
            _isSubscribed = true;

            Settings.CustomTickSize = TickSize;
            Settings.AutoTickSize = false;

            // Each leg is primed with its depth, then a synthetic trade at its last price, then
            // its depth again. The second depth read lets the book's bid and ask replace the last
            // price that the synthetic trade wrote into the Long and Short values.
            foreach (var i in _exchangeInstruments)
            {
                var instr = i;

                SubscribeData(instr);

                var tick = new BigTrade();

                tick.Prints.Add(new Tick {Time = instr.Value.LastPos});
                tick.LastPrice = tick.FirstPrice = instr.Value.LastPrice;
                tick.PrevBid = tick.PrevAsk = tick.NewAsk = tick.NewBid = new MarketData {Price = instr.Value.LastPrice, Volume = 1};

                var b = new List<BigTrade>();

                b.Add(tick);

                SubscribeData(b, instr);
                SubscribeData(instr);
            }
        }

        /// <summary>
        /// Needs _spreadTradeParams from SpreadInit. The result is the formula, the parsed display
        /// in parentheses, an optional fixed suffix when calculation by point value is on, then "
        /// tick=" and the tick size.
        /// </summary>
        public override string ToString()
        {
            var result = Formula + $" ( {_spreadTradeParams.Display} )";

            if (Settings.IsCalculationByPointValue)
            {
                result += " кол";
            }

            // TickSize shows up to 13 decimals, without trailing zeros.
            result = result + " tick=" + TickSize.ToString("0.#############") + ')';
            
            return result;
        }

        /// <summary>
        /// Returns FormulaForRequest, with the same suffix as ToString when calculation by point
        /// value is on.
        /// </summary>
        public string Name
        {
            get
            {
                var n = FormulaForRequest;

                if (Settings.IsCalculationByPointValue)
                {
                    n += " кол";
                }

                return n;
            }
        }
    }
}
