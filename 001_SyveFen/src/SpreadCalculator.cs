/*
 * Builds a synthetic spread price from a text formula over several instruments and streams it to
 * listeners. The constructor normalizes the formula text, and ResolveSymbols replaces instrument
 * names and classes in LowerFormula with generated keys while filling the instruments map.
 * TryCalculate runs on a pool thread through StartCalculation: it parses the rewritten formula
 * into bundle, waits for the instruments to load, derives PriceScale, TickSize and PriceFormat,
 * and attaches trade and depth handlers. Those handlers turn integer instrument prices into
 * decimal values and keep the latest one per key for the long, short and tick sides. Publish
 * substitutes those values into the parsed formula and raises tick and price listeners.
 * ChangeTickSize sets isStreaming, which gates tick listeners, and seeds every side from current
 * market state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SyveFen.Spreads;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;

/// <summary>
/// Derives from BaseLoggerSource so that TryCalculate can pass this instance to
/// LoggerHelper.LogInfo.
/// </summary>
public sealed class SpreadCalculator : BaseLoggerSource
{
  /// <summary>
  /// Raised by Refresh once every resolved instrument reports IsLoaded.
  /// </summary>
  private Action completed;
  /// <summary>
  /// Number of decimals in the spread tick. ChangeTickSize can drive it to zero or below.
  /// </summary>
  public int PriceScale;
  public double TickSize;
  public string PriceFormat;
  /// <summary>
  /// The LastLong, LastShort and LastTickPrice fields hold spread values in whole ticks of
  /// TickSize. For example, a spread of 1.25 with TickSize 0.01 is stored as 125.
  /// </summary>
  public int LastLongPrice;
  public int LastShortPrice;
  public int LastTickPrice;
  public string NormalizedName;
  /// <summary>
  /// False until ChangeTickSize runs, and reset by UnsubscribeAll. Publish only calls tickListeners
  /// while it is true.
  /// </summary>
  private bool isStreaming;
  /// <summary>
  /// Null until TryCalculate parses the formula. GetData, GetInstruments, ToString and the depth
  /// and trade handlers all dereference it.
  /// </summary>
  private ConfigBundle bundle;
  public DateTime LastTradeTime;
  public SpreadSettings Config;
  /// <summary>
  /// Makes ResolveSymbols run only once. A second pass would call Dictionary.Add with keys already
  /// present, which throws.
  /// </summary>
  private bool symbolsResolved;
  private Action<bool, SpreadCalculator> resultListeners;
  /// <summary>
  /// Latches to true once the long, short and tick maps each hold an entry for every instrument.
  /// Before that, Publish only records prices.
  /// </summary>
  private bool allSidesReady;
  private Action<List<Tick>> tickListeners;
  private Action<int, int> priceListeners;
  private Action<DateTime> dateListeners;
  /// <summary>
  /// Formula keeps the possibly prefixed text as given. LowerFormula is rewritten in place by the
  /// constructor and ResolveSymbols.
  /// </summary>
  public string Formula = string.Empty;
  public string LowerFormula = string.Empty;
  private readonly FormulaParser parser = new FormulaParser();
  /// <summary>
  /// Maps each generated key to its instrument. A key is a looked-up prefix followed by the
  /// invariant instrument id, with '-' changed to '~', so no minus sign from a negative id enters a
  /// formula where '-' acts as an operator.
  /// </summary>
  private readonly Dictionary<string, Instrument2> instruments = new Dictionary<string, Instrument2>();
  /// <summary>
  /// The latest converted price per instrument key for each side. Publish chooses one of these
  /// three maps and substitutes it into the formula.
  /// </summary>
  private readonly Dictionary<string, PriceTimeEntry> longPrices = new Dictionary<string, PriceTimeEntry>();
  private readonly Dictionary<string, PriceTimeEntry> shortPrices = new Dictionary<string, PriceTimeEntry>();
  private readonly Dictionary<string, PriceTimeEntry> tickPrices = new Dictionary<string, PriceTimeEntry>();

  public SpreadCalculator(SpreadSettings settings)
  {
    this.Config = settings;
    string formula = settings.Formula;
    // A formula that begins with '-' gets a looked-up string put in front of it, so Formula,
    // LowerFormula and NormalizedName all carry that prefix.
    if (formula.Length != 0 && formula[0] == '-')
      formula = ResourceStrings.LookupString(-1879445470) + formula;
    this.Formula = formula;
    this.LowerFormula = formula.ToLower();
    // Taken before any key substitution, so it still holds readable names. TryCalculate later
    // swaps those names for instrument codes.
    this.NormalizedName = this.LowerFormula;
    string numberDecimalSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
    // Replaces two looked-up strings with the invariant decimal separator, so the parser sees
    // numbers in a single format whichever form was typed.
    this.LowerFormula = this.LowerFormula.Replace(ResourceStrings.LookupString(-1879448366), numberDecimalSeparator).Replace(ResourceStrings.LookupString(-1879463173), numberDecimalSeparator);
  }

  /// <summary>
  /// Lock-free subscribe. The method reads the field, builds the combined delegate and publishes it
  /// with CompareExchange. If another thread changed the field in the meantime, the returned value
  /// differs from previous, and the loop retries with that newer value. Every other Add and Remove
  /// method in this class uses the same pattern.
  /// </summary>
  public void AddCompletedHandler(Action action)
  {
    Action current = this.completed;
    Action previous;
    do
    {
      previous = current;
      Action value = (Action) Delegate.Combine(previous, action);
      current = Interlocked.CompareExchange<Action>(ref this.completed, value, previous);
    }
    while (current != previous);
  }

  /// <summary>
  /// Delegate.Remove drops the last matching occurrence from the invocation list. If the handler is
  /// absent, the list is left unchanged.
  /// </summary>
  public void RemoveCompletedHandler(Action action)
  {
    Action current = this.completed;
    Action previous;
    do
    {
      previous = current;
      Action value = (Action) Delegate.Remove(previous, action);
      current = Interlocked.CompareExchange<Action>(ref this.completed, value, previous);
    }
    while (current != previous);
  }

  public OrderCollection GetData() => this.bundle.Display;

  /// <summary>
  /// Entries receive their Symbol from the instruments map in TryCalculate, so this must run after
  /// a calculation has parsed the formula.
  /// </summary>
  public List<Instrument2> GetInstruments()
  {
    return this.bundle.Display.Entries.Select(x => x.Symbol).ToList();
  }

  /// <summary>
  /// An empty string returns false. Otherwise the first character must be a letter, a digit, or one
  /// of '-', '(', ')', '+'. For example, "(a+b)" passes and "*a" fails.
  /// </summary>
  public static bool IsValidNameStart(string expression)
  {
    if (expression.Length == 0)
      return false;
    char first = expression[0];
    return char.IsLetterOrDigit(first) || first == '-' || first == '(' || first == ')' || first == '+';
  }

  /// <summary>
  /// Starts from the default DateTime value and keeps the latest TickBuffer begin date, cut to
  /// midnight. With no instruments, it returns that default value.
  /// </summary>
  public DateTime GetLatestBeginDate()
  {
    DateTime dateTime1 = new DateTime();
    foreach (KeyValuePair<string, Instrument2> keyValuePair in this.instruments)
    {
      DateTime dateTime2 = keyValuePair.Value.TickBuffer.BeginTime;
      if (dateTime2.Date > dateTime1)
        dateTime1 = keyValuePair.Value.TickBuffer.BeginTime.Date;
    }
    return dateTime1;
  }

  /// <summary>
  /// Resolves symbols and subscribes any instrument that is not loaded. It then blocks the calling
  /// thread, polling every 100 ms until all instruments load, and finally raises completed. It does
  /// not parse the formula.
  /// </summary>
  public void Refresh()
  {
    this.ResolveSymbols();
    foreach (Instrument2 instrument in this.instruments.Values)
    {
      if (!instrument.IsLoaded)
        AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
    }
    while (this.instruments.Values.Any(x => !x.IsLoaded))
      Thread.Sleep(100);
    Extensions.SafeInvoke(this.completed);
  }

  /// <summary>
  /// Runs two passes over the session instruments. The first matches stock, index and forex names
  /// as plain substrings. The second matches instrument classes on word boundaries and maps each
  /// one to the current contract of that class. Every match in LowerFormula is rewritten to its
  /// generated key.
  /// </summary>
  private void ResolveSymbols()
  {
    if (this.symbolsResolved)
      return;
    this.symbolsResolved = true;
    List<Instrument2> allSymbols = new List<Instrument2>();
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.Stock));
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.Index));
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.Forex));
    foreach (Instrument2 symbol in allSymbols)
    {
      // An ordinal substring test with no boundary check, unlike the class pass below.
      if (this.LowerFormula.IndexOf(symbol.Name.ToLower(), StringComparison.Ordinal) == -1)
        continue;
      string key = ResourceStrings.LookupString(-1879482902) + symbol.InstrumentId.ToString((IFormatProvider) CultureInfo.InvariantCulture);
      key = key.Replace('-', '~');
      this.instruments.Add(key, symbol);
      // Replaces every occurrence of the name at once, so later searches see the key instead of
      // the name.
      this.LowerFormula = this.LowerFormula.Replace(symbol.Name.ToLower(), key);
    }
    // allSymbols still holds the first-pass instruments, so the class pass also scans their
    // classes.
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.FutureOption));
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.Option));
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.Combo));
    allSymbols.AddRange(AppSession.Instruments.Where(e => e.Type == SymbolType.Future));
    using (List<Instrument2>.Enumerator enumerator = allSymbols.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        Instrument2 target = enumerator.Current;
        int startIndex = -1;
        // Starts at -1 so the first search begins at index 0. Each later search resumes one
        // character past the previous hit.
        while ((startIndex = this.LowerFormula.IndexOf(target.Class.ToLower(), startIndex + 1, StringComparison.Ordinal)) != -1)
        {
          // Boundary check. In "es-nq", class "es" at index 0 has no preceding character and is
          // followed by '-', so it matches. Inside "mes", the hit at index 1 follows 'm' and is
          // skipped.
          if (startIndex > 0 && char.IsLetterOrDigit(this.LowerFormula[startIndex - 1]))
            continue;
          int length = target.Class.Length;
          int end = startIndex + length;
          if (end < this.LowerFormula.Length && char.IsLetterOrDigit(this.LowerFormula[end]))
            continue;
          // Chooses the first IsCurrent instrument of the same class, which may be a different
          // object from target. If there is none, the text is left as it is.
          Instrument2 instrument = allSymbols.FirstOrDefault(e => e.Class == target.Class && e.IsCurrent);
          if (instrument != null)
          {
            string key = ResourceStrings.LookupString(-1879482915) + instrument.InstrumentId.ToString((IFormatProvider) CultureInfo.InvariantCulture);
            key = key.Replace('-', '~');
            // A key already present is not re-added, but each occurrence is substituted. The search
            // then moves on from startIndex + 1.
            if (!this.instruments.ContainsKey(key))
              this.instruments.Add(key, instrument);
            // Only this occurrence is replaced, unlike the Replace call in the name pass.
            this.LowerFormula = this.LowerFormula.Remove(startIndex, length).Insert(startIndex, key);
          }
        }
      }
    }
  }

  /// <summary>
  /// Listeners receive the success flag and this instance from CalculateCallback, on the pool
  /// thread.
  /// </summary>
  public void AddResultListener(Action<bool, SpreadCalculator> action)
  {
    Action<bool, SpreadCalculator> current = this.resultListeners;
    Action<bool, SpreadCalculator> previous;
    do
    {
      previous = current;
      Action<bool, SpreadCalculator> value = (Action<bool, SpreadCalculator>) Delegate.Combine(previous, action);
      current = Interlocked.CompareExchange<Action<bool, SpreadCalculator>>(ref this.resultListeners, value, previous);
    }
    while (current != previous);
  }

  public void RemoveResultListener(Action<bool, SpreadCalculator> action)
  {
    Action<bool, SpreadCalculator> current = this.resultListeners;
    Action<bool, SpreadCalculator> previous;
    do
    {
      previous = current;
      Action<bool, SpreadCalculator> value = (Action<bool, SpreadCalculator>) Delegate.Remove(previous, action);
      current = Interlocked.CompareExchange<Action<bool, SpreadCalculator>>(ref this.resultListeners, value, previous);
    }
    while (current != previous);
  }

  /// <summary>
  /// Returns at once. The outcome arrives later through resultListeners.
  /// </summary>
  public void StartCalculation()
  {
    ThreadPool.QueueUserWorkItem(new WaitCallback(this.CalculateCallback));
  }

  /// <summary>
  /// Returns false when the formula names a variable with no resolved instrument, or when any
  /// exception is thrown. Exceptions are swallowed.
  /// </summary>
  protected bool TryCalculate()
  {
    try
    {
      this.ResolveSymbols();
      this.bundle = this.parser.ParseFormula(this.LowerFormula);
      List<string> strings = this.parser.GetVariableNames(this.LowerFormula);
      string str = ResourceStrings.LookupString(-1879482932);
      foreach (OrderSummary entry in this.bundle.Display.Entries)
      {
        // Links each parsed entry to the instrument stored under its FallbackName. The multiplier
        // is PriceMultiplier when calculating by point value, and 1 otherwise.
        if (this.instruments.ContainsKey(entry.FallbackName))
          entry.Symbol = this.instruments[entry.FallbackName];
        entry.Multiplier = this.Config.IsCalculationByPointValue ? entry.Symbol.PriceMultiplier : 1.0;
        str = str + Environment.NewLine + entry;
      }
      LoggerHelper.LogInfo(this, str, new object[0]);
      // The check happens after logging but before any subscription or handler is attached, so a
      // failed formula leaves the instruments untouched.
      List<string> unknown = strings.Where(e => !this.instruments.ContainsKey(e)).ToList();
      if (unknown.Count != 0)
        return false;
      foreach (Instrument2 instrument in this.instruments.Values)
      {
        if (!instrument.IsLoaded)
          AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
      }
      // Blocks this pool thread, polling every 100 ms until all instruments load.
      while (this.instruments.Values.Any(v => !v.IsLoaded))
        Thread.Sleep(100);
      int num1 = 0;
      foreach (Instrument2 instrument in this.instruments.Values)
      {
        // When the instrument's name appears in NormalizedName, it is swapped for the code.
        // Otherwise its class is swapped for the code plus a looked-up suffix.
        if (this.NormalizedName.IndexOf(instrument.Name.ToLower(), StringComparison.Ordinal) != -1)
          this.NormalizedName = this.NormalizedName.Replace(instrument.Name.ToLower(), instrument.Code.ToLower());
        else
          this.NormalizedName = this.NormalizedName.Replace(instrument.Class.ToLower(), instrument.Code.ToLower() + ResourceStrings.LookupString(-1879482974));
        if (instrument.LastTickTime > this.LastTradeTime)
          this.LastTradeTime = instrument.LastTickTime;
        // num1 ends as the largest decimal count among the instruments.
        if (instrument.GetDecimals() > num1)
          num1 = instrument.GetDecimals();
      }
      foreach (KeyValuePair<string, Instrument2> keyValuePair in this.instruments)
      {
        // Each lambda captures its own pair, so big-trade batches, single trades and depth changes
        // all reach ProcessTrades or OnDepthChanged with the right key.
        KeyValuePair<string, Instrument2> pair = keyValuePair;
        pair.Value.AddBigTradesHandler(new Instrument2.BigTradeHandler(trades => this.ProcessTrades(trades, pair)));
        pair.Value.AddTradeHandler(new Instrument2.TradeCallback(trade => this.OnBigTrade(trade, pair)));
        pair.Value.AddDepthHandler(new DepthEventsHandler(depth => this.OnDepthChanged(pair)));
      }
      // The default tick is 10 to the power of minus the largest decimal count. For example, 2
      // decimals gives 0.01.
      double num2 = Math.Pow(10.0, (double) -num1);
      this.PriceScale = num1;
      this.TickSize = num2;
      if (!this.Config.AutoTickSize)
      {
        this.TickSize = this.Config.CustomTickSize;
        // The scale is derived from the custom tick's digits. For example, 0.25 gives 2.
        this.PriceScale = SpreadCalculator.CountDecimals(this.TickSize);
      }
      else
      {
        Dictionary<string, PriceTimeEntry> dictionary1 = new Dictionary<string, PriceTimeEntry>();
        // A separate parse from bundle, so the operator changes below never touch bundle.Names.
        ConfigBundle parsed = this.parser.ParseFormula(this.LowerFormula);
        foreach (KeyValuePair<string, Instrument2> keyValuePair in this.instruments)
        {
          double num3 = this.Config.IsCalculationByPointValue ? keyValuePair.Value.PriceMultiplier : 1.0;
          double num4 = keyValuePair.Value.TickSize;
          PriceTimeEntry entry = new PriceTimeEntry();
          entry.Time = DateTime.Now;
          // LastPrice is in instrument ticks. For example, 1025 with TickSize 0.01 and multiplier
          // 1 gives 10.25.
          entry.Price = Convert.ToDecimal(keyValuePair.Value.LastPrice * num4 * num3);
          dictionary1.Add(keyValuePair.Key, entry);
        }
        // Evaluates the formula three ways: as written, then with '-' turned into '+', then also
        // with '/' turned into '*'. The scale is the largest decimal count of the three results.
        // For example, a-b with both at 10.25 gives 0, which has 0 decimals, while a+b gives 20.5,
        // which has 1.
        PriceTimeEntry left1 = this.parser.Substitute(parsed.Names, dictionary1);
        for (int index = 0; index < parsed.Names.Count(); ++index)
          parsed.Names[index] = parsed.Names[index].Replace('-', '+');
        PriceTimeEntry left2 = this.parser.Substitute(parsed.Names, dictionary1);
        for (int index = 0; index < parsed.Names.Count(); ++index)
          parsed.Names[index] = parsed.Names[index].Replace('/', '*');
        PriceTimeEntry left3 = this.parser.Substitute(parsed.Names, dictionary1);
        int num8 = SpreadCalculator.CountDecimals(Convert.ToDouble(left1.Price));
        int num9 = SpreadCalculator.CountDecimals(Convert.ToDouble(left2.Price));
        int num10 = SpreadCalculator.CountDecimals(Convert.ToDouble(left3.Price));
        this.PriceScale = Math.Max(Math.Max(num8, num9), num10);
        this.TickSize = Math.Pow(10.0, (double) -this.PriceScale);
      }
      // PriceFormat is a looked-up start, then one looked-up piece per decimal of PriceScale, then
      // a looked-up end.
      this.PriceFormat = ResourceStrings.LookupString(-1879463572);
      for (int index = 0; index < this.PriceScale; ++index)
        this.PriceFormat += ResourceStrings.LookupString(-1879445470);
      this.PriceFormat += ResourceStrings.LookupString(-1879463600);
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>
  /// Clears isStreaming so Publish stops calling tick listeners, then calls the remove methods for
  /// every instrument. Any exception is ignored.
  /// </summary>
  public void UnsubscribeAll()
  {
    try
    {
      this.isStreaming = false;
      foreach (KeyValuePair<string, Instrument2> keyValuePair in this.instruments)
      {
        KeyValuePair<string, Instrument2> pair = keyValuePair;
        pair.Value.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(trades => this.ProcessTrades(trades, pair)));
        pair.Value.RemoveTradeHandler(new Instrument2.TradeCallback(trade => this.OnBigTrade(trade, pair)));
        pair.Value.RemoveDepthHandler(new DepthEventsHandler(depth => this.OnDepthChanged(pair)));
      }
    }
    catch
    {
    }
  }

  /// <summary>
  /// Counts the digits after '.' in the invariant decimal form. For example, 0.25 gives "0.25",
  /// which is 2 digits, and 3.0 gives "3", which is 0.
  /// </summary>
  private static int CountDecimals(double fraction)
  {
    string str = Convert.ToDecimal(fraction).ToString((IFormatProvider) CultureInfo.InvariantCulture).Replace(',', '.');
    int num = 0;
    int startIndex = str.IndexOf('.');
    if (startIndex == -1)
      return num;
    string s = str.Substring(startIndex + 1);
    int length = s.Length;
    return length;
  }

  /// <summary>
  /// OptionFlags for the key, inverted for a Short spread, decides which book side feeds which
  /// series. When true, the best ask goes to Long and the best bid to Short; otherwise the two
  /// swap. A missing or zero level leaves its list empty, and Publish then does nothing for that
  /// side.
  /// </summary>
  private void OnDepthChanged(KeyValuePair<string, Instrument2> pair)
  {
    List<PriceTimeEntry> source = new List<PriceTimeEntry>();
    List<PriceTimeEntry> objList = new List<PriceTimeEntry>();
    bool flag = this.bundle.OptionFlags[pair.Key];
    if (this.Config.Type == SpreadSettings.SpreadType.Short)
      flag = !flag;
    double num = this.Config.IsCalculationByPointValue ? pair.Value.PriceMultiplier : 1.0;
    if (flag)
    {
      if (pair.Value.Depth.BestAsk() != null && pair.Value.Depth.BestAsk().price != 0)
        source.Add(new PriceTimeEntry()
        {
          Price = Convert.ToDecimal(pair.Value.Depth.BestAsk().price * pair.Value.TickSize * num),
          Time = pair.Value.Depth.BestAsk().time
        });
      if (pair.Value.Depth.BestBid() != null && pair.Value.Depth.BestBid().price != 0)
        objList.Add(new PriceTimeEntry()
        {
          Price = Convert.ToDecimal(pair.Value.Depth.BestBid().price * pair.Value.TickSize * num),
          Time = pair.Value.Depth.BestBid().time
        });
    }
    else
    {
      if (pair.Value.Depth.BestBid() != null && pair.Value.Depth.BestBid().price != 0)
        source.Add(new PriceTimeEntry()
        {
          Price = Convert.ToDecimal(pair.Value.Depth.BestBid().price * pair.Value.TickSize * num),
          Time = pair.Value.Depth.BestBid().time
        });
      if (pair.Value.Depth.BestAsk() != null && pair.Value.Depth.BestAsk().price != 0)
        objList.Add(new PriceTimeEntry()
        {
          Price = Convert.ToDecimal(pair.Value.Depth.BestAsk().price * pair.Value.TickSize * num),
          Time = pair.Value.Depth.BestAsk().time
        });
    }
    this.Publish(source, pair, SpreadSettings.SpreadType.Long);
    this.Publish(objList, pair, SpreadSettings.SpreadType.Short);
  }

  /// <summary>
  /// Wraps a single trade so it follows the same path as a batch.
  /// </summary>
  private void OnBigTrade(BigTrade trade, KeyValuePair<string, Instrument2> pair)
  {
    List<BigTrade> trades = new List<BigTrade>();
    trades.Add(trade);
    this.ProcessTrades(trades, pair);
  }

  /// <summary>
  /// The Tick series gets each trade's first price, plus its last price if that differs. The Long
  /// and Short series get the previous and new ask or bid, chosen by the same flag rule as
  /// OnDepthChanged. The three lists are published in the order Long, Short, Tick.
  /// </summary>
  private void ProcessTrades(IEnumerable<BigTrade> trades, KeyValuePair<string, Instrument2> pair)
  {
    List<PriceTimeEntry> js1 = new List<PriceTimeEntry>();
    List<PriceTimeEntry> js2 = new List<PriceTimeEntry>();
    List<PriceTimeEntry> source = new List<PriceTimeEntry>();
    bool flag = this.bundle.OptionFlags[pair.Key];
    if (this.Config.Type == SpreadSettings.SpreadType.Short)
      flag = !flag;
    double num = this.Config.IsCalculationByPointValue ? pair.Value.PriceMultiplier : 1.0;
    foreach (BigTrade trade in trades)
    {
      source.Add(new PriceTimeEntry()
      {
        Time = trade.Time,
        Price = Convert.ToDecimal(trade.FirstPrice * pair.Value.TickSize * num)
      });
      if (trade.LastPrice != trade.FirstPrice)
        source.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.LastPrice * pair.Value.TickSize * num)
        });
      if (flag)
      {
        js1.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.PrevAsk.Price * pair.Value.TickSize * num)
        });
        js1.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.NewAsk.Price * pair.Value.TickSize * num)
        });
        js2.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.PrevBid.Price * pair.Value.TickSize * num)
        });
        js2.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.NewBid.Price * pair.Value.TickSize * num)
        });
      }
      else
      {
        js1.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.PrevBid.Price * pair.Value.TickSize * num)
        });
        js1.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.NewBid.Price * pair.Value.TickSize * num)
        });
        js2.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.PrevAsk.Price * pair.Value.TickSize * num)
        });
        js2.Add(new PriceTimeEntry()
        {
          Time = trade.Time,
          Price = Convert.ToDecimal(trade.NewAsk.Price * pair.Value.TickSize * num)
        });
      }
    }
    this.Publish(js1, pair, SpreadSettings.SpreadType.Long);
    this.Publish(js2, pair, SpreadSettings.SpreadType.Short);
    this.Publish(source, pair, SpreadSettings.SpreadType.Tick);
  }

  /// <summary>
  /// Collects history ticks from every instrument since from and orders them by time. OrderBy is
  /// stable, so ties keep instrument order. It replays each tick as a trade whose bid and ask
  /// levels all equal the print price, so the long, short and tick sides all receive that price.
  /// </summary>
  public void ProcessHistory(DateTime from)
  {
    List<TickEntry> entries = new List<TickEntry>();
    foreach (KeyValuePair<string, Instrument2> keyValuePair in this.instruments)
    {
      foreach (Tick tick in keyValuePair.Value.GetHistory(from))
      {
        entries.Add(new TickEntry()
        {
          Entry = keyValuePair,
          Tick = tick
        });
      }
    }
    entries = entries.OrderBy(e => e.Tick.Time).ToList();
    foreach (TickEntry entry in entries)
    {
      BigTrade trade = new BigTrade();
      trade.Prints.Add(new Tick()
      {
        Time = entry.Tick.Time
      });
      int price = entry.Tick.Print.Price;
      trade.LastPrice = price;
      trade.FirstPrice = price;
      MarketData level = new MarketData();
      level.Price = entry.Tick.Print.Price;
      level.Volume = 1;
      trade.PrevBid = level;
      trade.NewBid = level;
      trade.NewAsk = level;
      trade.PrevAsk = level;
      List<BigTrade> trades = new List<BigTrade>();
      trades.Add(trade);
      this.ProcessTrades(trades, entry.Entry);
    }
  }

  public void AddTickListener(Action<List<Tick>> message)
  {
    Action<List<Tick>> current = this.tickListeners;
    Action<List<Tick>> previous;
    do
    {
      previous = current;
      Action<List<Tick>> value = (Action<List<Tick>>) Delegate.Combine(previous, message);
      current = Interlocked.CompareExchange<Action<List<Tick>>>(ref this.tickListeners, value, previous);
    }
    while (current != previous);
  }

  public void RemoveTickListener(Action<List<Tick>> message)
  {
    Action<List<Tick>> current = this.tickListeners;
    Action<List<Tick>> previous;
    do
    {
      previous = current;
      Action<List<Tick>> value = (Action<List<Tick>>) Delegate.Remove(previous, message);
      current = Interlocked.CompareExchange<Action<List<Tick>>>(ref this.tickListeners, value, previous);
    }
    while (current != previous);
  }

  public void AddPriceListener(Action<int, int> message)
  {
    Action<int, int> current = this.priceListeners;
    Action<int, int> previous;
    do
    {
      previous = current;
      Action<int, int> value = (Action<int, int>) Delegate.Combine(previous, message);
      current = Interlocked.CompareExchange<Action<int, int>>(ref this.priceListeners, value, previous);
    }
    while (current != previous);
  }

  public void RemovePriceListener(Action<int, int> message)
  {
    Action<int, int> current = this.priceListeners;
    Action<int, int> previous;
    do
    {
      previous = current;
      Action<int, int> value = (Action<int, int>) Delegate.Remove(previous, message);
      current = Interlocked.CompareExchange<Action<int, int>>(ref this.priceListeners, value, previous);
    }
    while (current != previous);
  }

  public void AddDateListener(Action<DateTime> message)
  {
    Action<DateTime> current = this.dateListeners;
    Action<DateTime> previous;
    do
    {
      previous = current;
      Action<DateTime> value = (Action<DateTime>) Delegate.Combine(previous, message);
      current = Interlocked.CompareExchange<Action<DateTime>>(ref this.dateListeners, value, previous);
    }
    while (current != previous);
  }

  public void RemoveDateListener(Action<DateTime> message)
  {
    Action<DateTime> current = this.dateListeners;
    Action<DateTime> previous;
    do
    {
      previous = current;
      Action<DateTime> value = (Action<DateTime>) Delegate.Remove(previous, message);
      current = Interlocked.CompareExchange<Action<DateTime>>(ref this.dateListeners, value, previous);
    }
    while (current != previous);
  }

  public void RaiseDateChanged(DateTime from)
  {
    // Invoked on the caller's thread. With no listeners, nothing happens.
    this.dateListeners?.Invoke(from);
  }

  /// <summary>
  /// The side map defaults to tickPrices. Once allSidesReady is true, every entry updates its key
  /// and re-evaluates bundle.Names against that side's map only. The result is divided by TickSize
  /// and rounded by Convert.ToInt32, so 1.2549 with TickSize 0.01 gives 125.49, which becomes 125.
  /// </summary>
  private void Publish(IEnumerable<PriceTimeEntry> sourceData, KeyValuePair<string, Instrument2> pair, SpreadSettings.SpreadType type)
  {
    Dictionary<string, PriceTimeEntry> dictionary1 = this.tickPrices;
    if (type == SpreadSettings.SpreadType.Long)
      dictionary1 = this.longPrices;
    if (type == SpreadSettings.SpreadType.Short)
      dictionary1 = this.shortPrices;
    List<Tick> js = new List<Tick>();
    bool flag = false;
    foreach (PriceTimeEntry entry in sourceData)
    {
      if (!this.allSidesReady)
      {
        if (!dictionary1.ContainsKey(pair.Key))
          dictionary1.Add(pair.Key, entry);
        else
          dictionary1[pair.Key] = entry;
        // Checked after each stored entry. The entry that completes readiness is evaluated in the
        // same iteration by the block below.
        if (this.longPrices.Count == this.instruments.Count && this.longPrices.Count == this.shortPrices.Count && this.tickPrices.Count == this.instruments.Count)
          this.allSidesReady = true;
      }
      if (this.allSidesReady)
      {
        dictionary1[pair.Key] = entry;
        PriceTimeEntry result = this.parser.Substitute(this.bundle.Names, dictionary1);
        Tick tick = new Tick();
        tick.Time = result.Time;
        tick.Print = new MarketData()
        {
          Price = Convert.ToInt32(Convert.ToDouble(result.Price) / this.TickSize)
        };
        Tick tick1 = tick;
        // A zero result is not streamed, but it still overwrites the matching Last price field.
        if (tick1.Print.Price != 0)
          js.Add(tick1);
        if (type == SpreadSettings.SpreadType.Long)
        {
          this.LastLongPrice = tick1.Print.Price;
          flag = true;
        }
        else if (type == SpreadSettings.SpreadType.Short)
        {
          this.LastShortPrice = tick1.Print.Price;
          flag = true;
        }
        else
          this.LastTickPrice = tick1.Print.Price;
      }
    }
    // A Portfolio configuration streams Tick-type results, and any other configuration streams
    // Long-type results. Either way, listeners are called only while isStreaming is true.
    bool isPortfolio = this.Config.Type == SpreadSettings.SpreadType.Portfolio && type == SpreadSettings.SpreadType.Tick;
    if (this.Config.Type != SpreadSettings.SpreadType.Portfolio && type == SpreadSettings.SpreadType.Long)
      isPortfolio = true;
    if (isPortfolio && js.Count > 0)
    {
      Action<List<Tick>> ticks = this.tickListeners;
      if (ticks != null && this.isStreaming)
        ticks(js);
    }
    // Raised only when this call produced a Long or Short result. The arguments are passed in the
    // order short, then long.
    if (!flag)
      return;
    Action<int, int> prices = this.priceListeners;
    if (prices == null)
      return;
    prices(this.LastShortPrice, this.LastLongPrice);
  }

  /// <summary>
  /// In auto mode, lowers PriceScale, which multiplies TickSize by 10, while today divided by
  /// TickSize is at least 2000. For example, 150 at 0.01 gives 15000, so the scale drops to 1 and
  /// the tick becomes 0.1, giving 1500, where the loop stops. A zero or negative value never enters
  /// the loop.
  /// </summary>
  public void ChangeTickSize(double today)
  {
    if (this.Config.AutoTickSize)
    {
      double num1 = today / this.TickSize;
      while (num1 >= 2000.0)
      {
        --this.PriceScale;
        this.TickSize = Math.Pow(10.0, (double) -this.PriceScale);
        num1 = today / this.TickSize;
      }
      this.PriceFormat = ResourceStrings.LookupString(-1879463572);
      for (int index = 0; index < this.PriceScale; ++index)
        this.PriceFormat += ResourceStrings.LookupString(-1879445470);
      this.PriceFormat += ResourceStrings.LookupString(-1879463600);
    }
    this.isStreaming = true;
    // Freezes the chosen tick into Config and turns auto mode off, so a later TryCalculate takes
    // the custom tick path.
    this.Config.CustomTickSize = this.TickSize;
    this.Config.AutoTickSize = false;
    foreach (KeyValuePair<string, Instrument2> pairInContext in this.instruments)
    {
      KeyValuePair<string, Instrument2> pair = pairInContext;
      // The synthetic trade below sets the long and short entries to LastPrice. The second
      // OnDepthChanged call then restores them to the book's best bid and ask, leaving the tick
      // side at the last trade.
      this.OnDepthChanged(pair);
      BigTrade trade = new BigTrade();
      trade.Prints.Add(new Tick()
      {
        Time = pair.Value.LastTickTime
      });
      int price = pair.Value.LastPrice;
      trade.LastPrice = price;
      trade.FirstPrice = price;
      MarketData level = new MarketData();
      level.Price = pair.Value.LastPrice;
      level.Volume = 1;
      trade.PrevBid = level;
      trade.NewBid = level;
      trade.NewAsk = level;
      trade.PrevAsk = level;
      List<BigTrade> trades = new List<BigTrade>();
      trades.Add(trade);
      this.ProcessTrades(trades, pair);
      this.OnDepthChanged(pair);
    }
  }

  public override string ToString()
  {
    // Reads bundle.Display, which is set by TryCalculate. The point-value marker is the same
    // looked-up suffix that Name uses.
    string str = this.Formula + ResourceStrings.LookupString(-1879482968) + (object) this.bundle.Display + ResourceStrings.LookupString(-1879457674);
    if (this.Config.IsCalculationByPointValue)
      str += ResourceStrings.LookupString(-1879482977);
    str = str + ResourceStrings.LookupString(-1879482994) + this.TickSize.ToString(ResourceStrings.LookupString(-1879444497)) + ResourceStrings.LookupString(-1879445121);
    return str;
  }

  public string Name
  {
    get
    {
      string s = this.NormalizedName;
      if (this.Config.IsCalculationByPointValue)
        s += ResourceStrings.LookupString(-1879482977);
      return s;
    }
  }

  /// <summary>
  /// Runs on a pool thread, and the result listeners are invoked on that same thread through
  /// SafeInvoke.
  /// </summary>
  private void CalculateCallback(object state)
  {
    bool result = this.TryCalculate();
    Extensions.SafeInvoke<bool, SpreadCalculator>(this.resultListeners, result, this);
  }
}
