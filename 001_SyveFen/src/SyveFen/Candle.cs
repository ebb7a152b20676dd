/*
 * Builds one price-clustered candle: every traded price, as an integer key in ticks, gets a
 * PriceInfo in AllPrices, while the candle keeps OHLC, sell-side, buy-side and between volume
 * totals, extremes of cumulative delta and open interest, and the price keys of the levels with
 * the highest volume, trade count, bid, ask, delta and time. Live trades enter through
 * CalculateTick, merges go through AddPriceInfo and AddCandle, and InsertCandle replaces all
 * state; the BinaryReader constructor reads back what GetBytes writes. CalculateTick,
 * AddPriceInfo, InsertPriceInfo, AddCandle, InsertCandle and GetBytes all run under syncRoot.
 * IndicatorCandle stores the tick size that ToPriceVolumeInfo and GetPriceVolumeInfo later use, so
 * call it before them for any tick size other than 1.
 */
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyveFen
{
    public partial class Candle : ISupportedPriceInfo
    {
        /// <summary>
        /// Candle-wide totals of sell-side, buy-side and between volume; assigning them through
        /// their properties recomputes Volume and Delta.
        /// </summary>
        private int bid = 0;
        private int ask = 0;
        private int betweens = 0;
        /// <summary>
        /// Price key of the previous tick; CalculateTick credits the time elapsed since LastTime to
        /// this level before it overwrites the key.
        /// </summary>
        private int lastPrice = 0;
        /// <summary>
        /// In CalculateTick these hold the running extremes of the cumulative candle delta (Ask -
        /// Bid after each tick), and zero means not yet set.
        /// </summary>
        public int MaxDelta = 0; //Maximum delta of all levels
        public int MinDelta = 0; //Minimum delta of all levels
        /// <summary>
        /// These Max*LevelPrice fields hold keys into AllPrices, not volumes or counts; the
        /// matching Max*Level properties look the values up.
        /// </summary>
        public int MaxVolumeLevelPrice = 0; //Maximum volume level
        public int MaxTickLevelPrice = 0; //Maximum number of deals level
        public int MaxBidLevelPrice = 0; //Maximum bid clip level
        public int MaxAskLevelPrice = 0; //Maximum ask clip level
        public int MaxPositiveDeltaLevelPrice = 0; //Maximum positive delta
        public int MaxNegativeDeltaLevelPrice = 0; //Maximum negative delta
        public int MaxTimeLevelPrice = 0; //Maximum totalTime level
        /// <summary>
        /// CalculateTick accrues elapsed time only while LastTime is not the default DateTime (year
        /// 1).
        /// </summary>
        public DateTime LastTime = DateTime.Now; //Candle last update time      
        /// <summary>
        /// Keys are integer prices in tick units; AddPriceInfo, InsertPriceInfo and CalculateTick
        /// store PriceInfo objects that they create themselves rather than the caller's instance.
        /// </summary>
        public Dictionary<int, PriceInfo> AllPrices = new Dictionary<int, PriceInfo>(); //All clusters
        /// <summary>
        /// False only after the parameterless constructor; the first CalculateTick then takes
        /// BeginTime from the tick.
        /// </summary>
        public bool TimeIsInitialized = false;
        private readonly object syncRoot = new object();
        /// <summary>
        /// MinOI of zero counts as unset in CalculateTick, so the first nonzero open interest seeds
        /// it.
        /// </summary>
        private int maxOI = 0;
        private int minOI = 0;
        private int open = 0;
        private int close = 0;
        private int high = 0;
        /// <summary>
        /// Low of zero counts as unset throughout, so the first price seen always replaces it.
        /// </summary>
        private int low = 0;
        private int ticks = 0;
        private int volume = 0;
        private int delta = 0;
        private int openInterest = 0;
        private DateTime beginTime = DateTime.Now;       
        /// <summary>
        /// Multiplier from tick keys to display prices; only IndicatorCandle changes it, and the
        /// value of 1 stays until then.
        /// </summary>
        private decimal tickSize = 1;

        #region Конструкторы
        /// <summary>
        /// Leaves TimeIsInitialized false so that the first processed tick fixes BeginTime.
        /// </summary>
        public Candle()
        { }
        /// <summary>
        /// Starts a candle at a known time; LastTime is set too, so the first tick's elapsed-time
        /// accrual is measured from beginTime.
        /// </summary>
        public Candle(DateTime beginTime)
        {
            TimeIsInitialized = true;
            BeginTime = LastTime = beginTime;
        }
        /// <summary>
        /// Reads one candle header and its level records. The new layout is 56 bytes (two Int64
        /// times, then ten Int32 values with the level count at offset 52); the old layout is 44
        /// bytes with no open-interest fields and the count at offset 40.
        /// </summary>
        public Candle(BinaryReader reader, bool isNewVersion)
        {
            TimeIsInitialized = true;
            try
            {
                lock (syncRoot)
                {
                    PriceInfo pinf;
                    // Example: new layout gives 8*2 + 4*10 = 56 bytes, and old layout gives 8*2 +
                    // 4*7 = 44 bytes.
                    var size = isNewVersion ? sizeof(long) * 2 + sizeof(int) * 10 : sizeof(long) * 2 + sizeof(int) * 7;
                    var candleBytes = reader.ReadBytes(size);
                    BeginTime = new DateTime(BitConverter.ToInt64(candleBytes, 0));
                    LastTime = new DateTime(BitConverter.ToInt64(candleBytes, 8));
                    MaxDelta = BitConverter.ToInt32(candleBytes, 16);
                    MinDelta = BitConverter.ToInt32(candleBytes, 20);
                    High = BitConverter.ToInt32(candleBytes, 24);
                    Low = BitConverter.ToInt32(candleBytes, 28);
                    Open = BitConverter.ToInt32(candleBytes, 32);
                    Close = BitConverter.ToInt32(candleBytes, 36);
                    if (isNewVersion)
                    {
                        OI = BitConverter.ToInt32(candleBytes, 40);
                        MaxOI = BitConverter.ToInt32(candleBytes, 44);
                        MinOI = BitConverter.ToInt32(candleBytes, 48);
                    }                   
                    // The count must be read after the header, because it decides how many level
                    // bytes the next ReadBytes call takes.
                    var count =  BitConverter.ToInt32(candleBytes, isNewVersion ? 52: 40);
                    // Each level record is 24 bytes in the new layout and 36 in the old; for
                    // example, 3 levels in the new layout read 72 bytes.
                    candleBytes = reader.ReadBytes(count * (isNewVersion ? sizeof(int) * 6 : sizeof(int) * 9));
                    // Maxima are tracked locally from empty PriceInfo seeds and stored as keys
                    // only after the loop; a >= comparison lets a later record with an equal value
                    // take over the key.
                    var maxVolLevel = new PriceInfo();
                    var maxTimeLevel = new PriceInfo();
                    var maxTickLevel = new PriceInfo();
                    var maxBidLevel = new PriceInfo();
                    var maxAskLevel = new PriceInfo();
                    var minDeltaLevel = new PriceInfo();
                    var maxDeltaLevel = new PriceInfo();
                    for (int i = 0; i < count; i++)
                    {
                        pinf = new PriceInfo(candleBytes, i, isNewVersion);
                        // InsertPriceInfo adds each level's bid, ask, between and tick counts to
                        // the totals, which start at zero here, and only widens the High and Low
                        // already read from the header; a duplicate price in the stream makes Add
                        // throw, which ends in the catch below with the candle only partly filled.
                        InsertPriceInfo(pinf);
                        if (pinf.Vol >= maxVolLevel.Vol) maxVolLevel = pinf;
                        if (pinf.Time >= maxTimeLevel.Time) maxTimeLevel = pinf;
                        if (pinf.Ticks > maxTickLevel.Ticks) maxTickLevel = pinf;
                        if (pinf.Bid >= maxBidLevel.Bid) maxBidLevel = pinf;
                        if (pinf.Ask >= maxAskLevel.Ask) maxAskLevel = pinf;
                        if (pinf.Delta >= maxDeltaLevel.Delta) maxDeltaLevel = pinf;
                        // The "== 0" test lets the first record seed the minimum delta, because
                        // the empty seed starts at zero.
                        if (pinf.Delta <= minDeltaLevel.Delta || minDeltaLevel.Delta == 0) minDeltaLevel = pinf;
                    }
                    MaxVolumeLevelPrice = maxVolLevel.Price;
                    MaxTickLevelPrice = maxTickLevel.Price;
                    MaxBidLevelPrice = maxBidLevel.Price;
                    MaxAskLevelPrice = maxAskLevel.Price;
                    MaxPositiveDeltaLevelPrice = maxDeltaLevel.Price;
                    MaxNegativeDeltaLevelPrice = minDeltaLevel.Price;
                    MaxTimeLevelPrice = maxTimeLevel.Price;
                }
            }
            catch (Exception e)
            {
                // Any read or parse failure is logged, and the candle keeps whatever fields were
                // set before the failure.
                this.LogError(ResourceStrings.LookupString(-1879446854), e);
            }
        }
        #endregion

        public int MaxOI
        {
            get { return maxOI; }
            set { maxOI = value; }
        }

        public int MinOI
        {
            get { return minOI; }
            set { minOI = value; }
        }
        public int Open
        {
            get { return open; }
            set { open = value; }
        }
        public int Close
        {
            get { return close; }
            set { close = value; }
        }
        public int High
        {
            get { return high; }
            set { high = value; }
        } 
        public int Low
        {
            get { return low; }
            set { low = value; }
        }
        public DateTime BeginTime
        {
            get { return beginTime; }
            set { beginTime = value; }
        }
        /// <summary>
        /// Assigning Bid, Ask or Betweens rewrites Volume and Delta; for example, Bid 5, Ask 8 and
        /// Betweens 2 give Volume 15 and Delta 3.
        /// </summary>
        public int Bid
        {
            get { return bid; }
            set
            {
                bid = value;
                RecalculateTotals();
            }
        }
        public int Ask
        {
            get { return ask; }
            set
            {
                ask = value;
                RecalculateTotals();
            }

        } 
        public int Ticks
        {
            get { return ticks; }
            set { ticks = value; }

        }    
        public int Betweens
        {
            get { return betweens; }
            set
            {
                betweens = value;
                RecalculateTotals();
            }
        }
        /// <summary>
        /// Volume and Delta have plain setters, but the next assignment to Bid, Ask or Betweens
        /// overwrites them with values derived from those totals.
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set { volume = value; }
        }
        public int Delta
        {
            get { return delta; }
            set { delta = value; }
        }

        #region Дополнительные свойства возвращающие информацию по определённому уровню (процесс аналогичный константам максимумов лишь с запросом по ключу)
        /// <summary>
        /// When the stored key has no level and the lookup yields null, these properties return a
        /// fresh empty PriceInfo, so comparisons against them see default values; each such call
        /// allocates a new object.
        /// </summary>
        public PriceInfo MaxVolLevel
        {
            get { return AllPrices.TryGetValueSync(MaxVolumeLevelPrice) ?? new PriceInfo(); }
        }
        public PriceInfo MaxTickLevel
        {
            get { return AllPrices.TryGetValueSync(MaxTickLevelPrice) ?? new PriceInfo(); }
        }
        public PriceInfo MaxBidLevel
        {
            get { return AllPrices.TryGetValueSync(MaxBidLevelPrice) ?? new PriceInfo(); }
        }
        public PriceInfo MaxAskLevel
        {
            get { return AllPrices.TryGetValueSync(MaxAskLevelPrice) ?? new PriceInfo(); }
        }
        public PriceInfo MaxPositiveDeltaLevel
        {
            get { return AllPrices.TryGetValueSync(MaxPositiveDeltaLevelPrice) ?? new PriceInfo(); }
        }
        public PriceInfo MaxNegativeDeltaLevel
        {
            get { return AllPrices.TryGetValueSync(MaxNegativeDeltaLevelPrice) ?? new PriceInfo(); }
        }
        public PriceInfo MaxTimeLevel
        {
            get { return AllPrices.TryGetValueSync(MaxTimeLevelPrice) ?? new PriceInfo(); }
        }
        #endregion

        /// <summary>
        /// Holds the latest open interest; CalculateTick and AddCandle overwrite it instead of
        /// accumulating it.
        /// </summary>
        public int OI
        {
            get { return openInterest; }
            set { openInterest = value; }
        }

        /// <summary>
        /// Конвертирует "C# свечу" к "IndicatorCandle" для отрисовки.
        /// </summary>
        public IndicatorCandle IndicatorCandle(decimal ticksize)
        {          
            // Side effect: the tick size is kept for later GetPriceVolumeInfo and Max*PriceInfo
            // calls. OHLC keys are scaled to prices, for example Close 41250 with tick size 0.25
            // gives 10312.5, while volumes and deltas are passed through unscaled.
            tickSize = ticksize;
            var ic = new IndicatorCandle(this)
            {
                Ask = Ask,
                Betweens = Betweens,
                Bid = Bid,
                Delta = Delta,
                Ticks = Ticks,
                Time = BeginTime,
                Volume = Volume,
                Open = Open * ticksize,
                High = High * ticksize,
                Low = Low * ticksize,
                Close = Close * ticksize,
                OI = OI,
                MaxOI = MaxOI,
                MinOI = MinOI,
                MaxDelta = MaxDelta,
                MinDelta = MinDelta
            };
            return ic;
        }
        /// <summary>
        /// Сохранение свечи в байтовом буфере.
        /// </summary>
        public List<byte> GetBytes()
        {
            // The lock keeps a concurrent tick from changing AllPrices during the enumeration
            // below; changing a Dictionary while it is enumerated throws.
            lock (syncRoot)
            {
                var bytes = new List<byte>();
                try
                {
                    // The header always uses the 56-byte new layout in the same field order that
                    // the constructor reads with isNewVersion true.
                    bytes.AddRange(BitConverter.GetBytes(BeginTime.Ticks));
                    bytes.AddRange(BitConverter.GetBytes(LastTime.Ticks));
                    bytes.AddRange(BitConverter.GetBytes(MaxDelta));
                    bytes.AddRange(BitConverter.GetBytes(MinDelta));
                    bytes.AddRange(BitConverter.GetBytes(High));
                    bytes.AddRange(BitConverter.GetBytes(Low));
                    bytes.AddRange(BitConverter.GetBytes(Open));
                    bytes.AddRange(BitConverter.GetBytes(Close));
                    bytes.AddRange(BitConverter.GetBytes(OI));
                    bytes.AddRange(BitConverter.GetBytes(MaxOI));
                    bytes.AddRange(BitConverter.GetBytes(MinOI));
                    // The level count comes before the records, so the reader can size its second
                    // read.
                    bytes.AddRange(BitConverter.GetBytes(AllPrices.Count));
                    foreach (var price in AllPrices.Values)
                        bytes.AddRange(price.GetBytes(true, 0));
                    return bytes;
                }
                catch (Exception exception)
                {
                    // On failure the partially filled list is still returned, so the caller gets a
                    // truncated buffer instead of an exception.
                    this.LogError(string.Empty, exception);
                    return bytes;
                }
            }
        }

        /// <summary>
        /// Пересчитывает основные значения свечи в случае изменения основных значений (Bid, Ask, Between).
        /// </summary>
        private void RecalculateTotals()
        {
            // Volume counts all three sides, while Delta counts only buy-side minus sell-side, so
            // between volume never moves delta.
            Volume = Bid + Ask + Betweens;
            Delta = Ask - Bid;
        }

        /// <summary>
        /// Возвращает значение цены с учетом шагов отображения. 
        /// </summary>
        /// <param name="value">Значение цены.</param>
        /// <param name="scale">Шаг по цене.</param>
        /// <param name="scaleByLowerValue">Округление по нижнему значению (иначе - по верхнему)?</param>
        private int ScaleValue(int value, int scale, bool scaleByLowerValue)
        {
            // Divides value by scale after moving it to a multiple of scale. With
            // scaleByLowerValue the remainder is removed (toward zero); otherwise the value is
            // pushed away from zero. Example with scale 5: 47 gives 9 (lower) or 10 (upper), and
            // -47 gives -9 (lower) or -10 (upper). The result is in units of scale and is not
            // multiplied back, and a scale of 0 throws DivideByZeroException.
            int remainder = value % scale;
            if(scaleByLowerValue)
            {
                remainder *= -1;
            }
            else if (remainder != 0)
            {
                remainder = Math.Sign(value) * scale - remainder;
            }
            int result = (value + remainder) / scale;
            return result;
        }
        public Candle Copy()
        {
            // The new Candle starts empty, so AddPriceInfo with true rebuilds its Bid, Ask,
            // Betweens and Ticks totals, and through the setters its Volume and Delta, together
            // with every max-level key.
            var copy = new Candle();
            copy.TimeIsInitialized = TimeIsInitialized;
            copy.BeginTime = this.BeginTime;
            copy.LastTime = this.LastTime;
            copy.Open = Open;
            copy.Close = Close;
            copy.High = High;
            copy.Low = Low;
            copy.MaxDelta = MaxDelta;
            copy.MinDelta = MinDelta;
            copy.OI = OI;
            copy.MinOI = MinOI;
            copy.MaxOI = MaxOI;            
            // Walks each integer key from High down to Low, so only levels inside that range are
            // copied, and the cost grows with the price range instead of the number of levels.
            for (int i = High; i >= Low; i--)
            {
                var pinf = this[i];
                if (pinf != null)
                {
                    var copyPrice = pinf.GetCopy();
                    copy.AddPriceInfo(copyPrice, true);
                }
            }
            return copy;
        }

        /// <summary>
        /// Builds a coarser candle in which every price, including OHLC, is mapped through
        /// ScaleValue; levels that land on the same scaled key are summed by AddPriceInfo.
        /// </summary>
        public Candle ScaleIt(int scale, bool ScaleByLowerValue)
        {
            var copy = new Candle();
            copy.TimeIsInitialized = TimeIsInitialized;
            copy.BeginTime = this.BeginTime;
            copy.LastTime = LastTime;
            copy.Open = ScaleValue(Open, scale, ScaleByLowerValue);
            copy.Close = ScaleValue(Close, scale, ScaleByLowerValue);
            copy.High = ScaleValue(High, scale, ScaleByLowerValue);
            copy.Low = ScaleValue(Low, scale, ScaleByLowerValue);
            copy.MaxDelta = MaxDelta;
            copy.MinDelta = MinDelta;
            copy.OI = OI;
            copy.MinOI = MinOI;
            copy.MaxOI = MaxOI;
            for (int i = High; i >= Low; i--)
            {
                var pinf = this[i];
                if (pinf != null)
                {
                    var copyPrice = pinf.GetCopy();
                    // Example with scale 5 rounding down: levels 46 and 49 both map to key 9, so
                    // the second one adds its counts to the first one's entry.
                    copyPrice.Price = ScaleValue(pinf.Price, scale, ScaleByLowerValue);
                    copy.AddPriceInfo(copyPrice, true);
                }
            }
            return copy;
        }
        /// <summary>
        /// Вычисляет основные параметры свечи полученные с входящего тика, такие как: количество между, аск, бид, количество сделок правило обновление объекта, тип срабатывания тика.
        /// Например добавляющие количество контор с каждым обновлением свечи, переопределяет максимальные значения и т.д.
        /// </summary>
        /// <param name="t">Входящий тик.</param>
        public void CalculateTick(Tick t)
        {
            lock (syncRoot)
            {
                // Ticks whose feed-specific data marks them as something other than a trade print
                // or transaction are dropped before any state changes.
                if (t.ObvenoMarketData != null && !t.ObvenoMarketData.IsPrint) return;
                if (t.ZenFireTick != null && t.ZenFireTick.Type != ZenFireTickType.Transaction) return;
                try
                {
                    if (!TimeIsInitialized)
                    {
                        TimeIsInitialized = true;
                        BeginTime = t.Time;
                    }

                    // Credits the time since the previous tick to the level where that tick
                    // traded, so a level's time measures how long price stayed there. Example: a
                    // print at 100 at 10:00:00.000 followed by one at 101 at 10:00:01.500 adds
                    // 1500 ms to level 100.
                    if (LastTime.Year != 1)
                    {
                        try
                        {
                            TimeSpan span = t.Time - LastTime;
                            double spanValue = span.TotalMilliseconds;
                            PriceInfo oldPrice = this[lastPrice];
                            if (oldPrice != null)
                            {
                                oldPrice.Milliseconds = oldPrice.Milliseconds + spanValue;
                                if (oldPrice.Time > MaxTimeLevel.Time)
                                {
                                    MaxTimeLevelPrice = lastPrice;
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    // Updated only after the accrual above, so the next tick credits time to this
                    // tick's level.
                    lastPrice = t.Print.Price;
                    // Open of zero means unset, so the first processed print becomes the open.
                    if (Open == 0)
                        Open = t.Print.Price;
                    LastTime = t.Time;
                    if (t.Print.Price > High)
                        High = t.Print.Price;
                    if (t.Print.Price < Low || Low == 0)
                        Low = t.Print.Price;
                    Close = t.Print.Price;
                    // Buy prints go to ask, Sell prints to bid and Between prints to between; any
                    // other direction adds no volume but still counts as a tick.
                    int bid = 0;
                    int ask = 0;
                    int beetween = 0;
                    if (t.Direction == TradeDirection.Between)
                        beetween = t.Print.Volume;
                    if (t.Direction == TradeDirection.Buy)
                        ask = t.Print.Volume;
                    if (t.Direction == TradeDirection.Sell)
                        bid = t.Print.Volume;
                    // Each += goes through the setter, so Volume and Delta are already current
                    // when delta is read below.
                    Bid += bid;
                    Ask += ask;
                    //Добавляем делту
                    int delta = Ask - Bid;
                    if (delta > MaxDelta || MaxDelta == 0)
                        MaxDelta = delta;
                    if (delta < MinDelta || MinDelta == 0)
                        MinDelta = delta;
                    Betweens += beetween;
                    Ticks += 1;
                    var price = this[t.Print.Price];
                    // A new level's max keys are judged on this single print; MaxTickLevel moves
                    // to it only when the current tick maximum is zero, because a new level has
                    // just one tick.
                    if (price == null)
                    {
                        var priceInfo = new PriceInfo
                        {
                            Price = t.Print.Price,
                            Between = beetween,
                            Bid = bid,
                            Ask = ask,
                            Ticks = 1
                        };
                        // The level is added before the comparisons, so a max-level key that
                        // points to this price already sees it.
                        AllPrices.Add(t.Print.Price, priceInfo);

                        if (t.Print.Volume >= MaxVolLevel.Vol)
                            MaxVolumeLevelPrice = t.Print.Price;
                        if (MaxTickLevel.Ticks == 0)
                            MaxTickLevelPrice = t.Print.Price;
                        if (bid >= MaxBidLevel.Bid || MaxBidLevel.Bid == 0)
                            MaxBidLevelPrice = t.Print.Price;
                        if (ask >= MaxAskLevel.Ask || MaxAskLevel.Ask == 0)
                            MaxAskLevelPrice = t.Print.Price;
                        if (ask - bid >= MaxPositiveDeltaLevel.Delta || MaxPositiveDeltaLevel.Delta == 0)
                            MaxPositiveDeltaLevelPrice = t.Print.Price;
                        if (ask - bid <= MaxNegativeDeltaLevel.Delta || MaxNegativeDeltaLevel.Delta == 0)
                            MaxNegativeDeltaLevelPrice = t.Print.Price;
                    }
                    else
                    {
                        // For an existing level the comparisons use >=, so on a tie the key moves
                        // to the level that traded most recently.
                        price.Ticks++;
                        price.Ask += ask;
                        price.Bid += bid;
                        price.Between += beetween;
                        if (price.Vol >= MaxVolLevel.Vol)
                            MaxVolumeLevelPrice = t.Print.Price;
                        if (price.Ticks >= MaxTickLevel.Ticks || MaxTickLevel.Ticks == 0)
                            MaxTickLevelPrice = t.Print.Price;
                        if (price.Bid >= MaxBidLevel.Bid || MaxBidLevel.Bid == 0)
                            MaxBidLevelPrice = t.Print.Price;
                        if (price.Ask >= MaxAskLevel.Ask || MaxAskLevel.Ask == 0)
                            MaxAskLevelPrice = t.Print.Price;
                        if (price.Delta >= MaxPositiveDeltaLevel.Delta || MaxPositiveDeltaLevel.Delta == 0)
                            MaxPositiveDeltaLevelPrice = t.Print.Price;
                        if (price.Delta <= MaxNegativeDeltaLevel.Delta || MaxNegativeDeltaLevel.Delta == 0)
                            MaxNegativeDeltaLevelPrice = t.Print.Price;

                    }
                    // Open interest is taken from every tick, and a MinOI of zero is treated as
                    // unset.
                    OI = t.OI;
                    if (OI > MaxOI) MaxOI = OI;
                    if (OI < MinOI || MinOI == 0) MinOI = OI;
                }
                catch (Exception e)
                {
                    // Errors are logged at debug level and the tick's partial updates remain in
                    // the candle.
                    this.LogDebug(e.Message);
                }
            }
        }
        /// <summary>
        /// Добавляет объект PriceInfo к свече.
        /// </summary>
        /// <param name="pinf">PriceInfo для добавления в свечу.</param>
        /// <param name="calculateCandleParameters">Если рассчитывание параметров свечи (т.к. может обновляться историческая свеча, что делать не нужно) - Volume, Between, Ask, Bid, LC)</param>
        public void AddPriceInfo(PriceInfo pinf, bool calculateCandleParameters)
        {
            // Widens High and Low, optionally adds the level's counts to the candle totals, then
            // either stores a new copy of the level or sums into the existing one, and
            // re-evaluates each max-level key against only that level.
            lock (syncRoot)
            {
                if (pinf.Price > High)
                    High = pinf.Price;
                if (pinf.Price < Low || Low == 0)
                    Low = pinf.Price;
                int bid = pinf.Bid;
                int ask = pinf.Ask;
                int between = pinf.Between;
                // With false, the candle-wide Bid, Ask, Betweens and Ticks stay as they are, but
                // the level itself is still merged into AllPrices.
                if (calculateCandleParameters)
                {
                    Bid += bid;
                    Ask += ask;
                    Betweens += between;
                    Ticks += pinf.Ticks;
                }
                var exprice = this[pinf.Price];
                if (exprice == null)
                {
                    // A new PriceInfo is stored, so later changes to pinf do not reach this
                    // candle.
                    AllPrices.Add(pinf.Price, new PriceInfo()
                    {
                        Price = pinf.Price,
                        Between = between,
                        Bid = bid,
                        Ask = ask,
                        Ticks = pinf.Ticks,
                        Time = pinf.Time
                    });
                    //Переопределяем максимумы
                    if (pinf.Vol >= MaxVolLevel.Vol)
                        MaxVolumeLevelPrice = pinf.Price;
                    if (pinf.Time >= MaxTimeLevel.Time)
                        MaxTimeLevelPrice = pinf.Price;
                    // A new level takes the tick maximum only when it is strictly greater, so on a
                    // tie the earlier level keeps the key; the existing-level branch below uses >=
                    // instead.
                    if (MaxTickLevel.Ticks == 0 || pinf.Ticks > MaxTickLevel.Ticks)
                        MaxTickLevelPrice = pinf.Price;
                    if (pinf.Bid >= MaxBidLevel.Bid || MaxBidLevel.Bid == 0)
                        MaxBidLevelPrice = pinf.Price;
                    if (pinf.Ask >= MaxAskLevel.Ask || MaxAskLevel.Ask == 0)
                        MaxAskLevelPrice = pinf.Price;
                    if (pinf.Delta >= MaxPositiveDeltaLevel.Delta || MaxPositiveDeltaLevel.Delta == 0)
                        MaxPositiveDeltaLevelPrice = pinf.Price;
                    if (pinf.Delta <= MaxNegativeDeltaLevel.Delta || MaxNegativeDeltaLevel.Delta == 0)
                        MaxNegativeDeltaLevelPrice = pinf.Price;
                }
                else
                {
                    exprice.Ticks += pinf.Ticks;
                    exprice.Ask += ask;
                    exprice.Bid += bid;
                    // Time is summed like the counts, so merging two candles adds the time spent
                    // at the same price.
                    exprice.Time += pinf.Time;
                    exprice.Between += between;
                    if (exprice.Time >= MaxTimeLevel.Time)
                        MaxTimeLevelPrice = pinf.Price;
                    if (exprice.Vol >= MaxVolLevel.Vol)
                        MaxVolumeLevelPrice = pinf.Price;
                    if (exprice.Ticks >= MaxTickLevel.Ticks || MaxTickLevel.Ticks == 0)
                        MaxTickLevelPrice = pinf.Price;
                    if (exprice.Bid >= MaxBidLevel.Bid || MaxBidLevel.Bid == 0)
                        MaxBidLevelPrice = exprice.Price;
                    if (exprice.Ask >= MaxAskLevel.Ask || MaxAskLevel.Ask == 0)
                        MaxAskLevelPrice = exprice.Price;
                    if (exprice.Delta >= MaxPositiveDeltaLevel.Delta || MaxPositiveDeltaLevel.Delta == 0)
                        MaxPositiveDeltaLevelPrice = exprice.Price;
                    if (exprice.Delta <= MaxNegativeDeltaLevel.Delta || MaxNegativeDeltaLevel.Delta == 0)
                        MaxNegativeDeltaLevelPrice = exprice.Price;
                }
            }
        }
        /// <summary>
        /// Вставка объекта "PriceInfo" в данную свечу.
        /// </summary>
        /// <param name="pinf">Объект на вставку в Dictionary.</param>
        private void InsertPriceInfo(PriceInfo pinf)
        {
            // Used only while deserializing: it skips the existing-level check, so a duplicate
            // price makes Add throw, and it leaves max-level keys to the constructor, which tracks
            // them itself.
            lock (syncRoot)
            {
                if (pinf.Price > High)
                    High = pinf.Price;
                if (pinf.Price < Low || Low == 0)
                    Low = pinf.Price;
                int bid = pinf.Bid;
                int ask = pinf.Ask;
                int between = pinf.Between;
                Bid += bid;
                Ask += ask;
                Betweens += between;
                Ticks += pinf.Ticks;
                AllPrices.Add(pinf.Price, new PriceInfo()
                {
                    Price = pinf.Price,
                    Between = between,
                    Bid = bid,
                    Ask = ask,
                    Ticks = pinf.Ticks,
                    Time = pinf.Time
                });
            }
        }
        /// <summary>
        /// Объединение свечей. (ref на добавляемую свечу)
        /// </summary>
        /// <param name="candle">Свеча на объединение.</param>
        public void AddCandle(Candle candle)
        {
            // Merges another candle's levels into this one, in which AllPrices already holds its
            // own levels; Open and BeginTime stay as they are, while Close, LastTime and OI follow
            // the other candle.
            lock (syncRoot) //Чтобы не "встрял" оффлайн тик
            {
                // Captured before merging because AddPriceInfo changes Delta through the Bid and
                // Ask setters. The other candle's delta extremes are shifted by this base; for
                // example, base 10 with the other candle's MaxDelta 7 and MinDelta -3 gives
                // candidates 17 and 7.
                int baseDelta = Delta;
                foreach (var i in candle.AllPrices.Values)
                    AddPriceInfo(i, true);
                if (candle.LastTime > LastTime)
                    LastTime = candle.LastTime;
                // A zero Close on the other candle means it had no prints, so this candle's close
                // is kept.
                if (candle.Close != 0)
                    Close = candle.Close;
                if (baseDelta + candle.MaxDelta > MaxDelta || MaxDelta == 0)
                    MaxDelta = baseDelta + candle.MaxDelta;
                if (baseDelta + candle.MinDelta < MinDelta || MinDelta == 0)
                    MinDelta = baseDelta + candle.MinDelta;
                OI = candle.OI;
                if (candle.MaxOI > MaxOI)
                    MaxOI = candle.MaxOI;
                // A MinOI of zero on the other candle is smaller than any positive value, so it
                // lowers this candle's MinOI to zero.
                if (candle.MinOI < MinOI)
                    MinOI = candle.MinOI;
            }
        }
        /// <summary>
        /// Вставка свечи на место старой без изменений.
        /// </summary>
        /// <param name="candle">Свеча на "постановку" на место текущей.</param>
        public void InsertCandle(Candle candle)
        {
            // Replaces every field with the other candle's values instead of merging them.
            lock (syncRoot) //Чтобы не "встрял" оффлайн тик
            {
                TimeIsInitialized = candle.TimeIsInitialized;
                BeginTime = candle.BeginTime;
                LastTime = candle.LastTime;
                Open = candle.Open;
                Close = candle.Close;
                MaxDelta = candle.MaxDelta;
                MinDelta = candle.MinDelta;
                OI = candle.OI;
                MaxOI = candle.MaxOI;
                MinOI = candle.MinOI;
                High = candle.High;
                Low = candle.Low;
                // Set through the setters, so Volume and Delta are recomputed from the copied
                // totals rather than copied.
                Bid = candle.Bid;
                Ask = candle.Ask;
                Ticks = candle.Ticks;
                Betweens = candle.Betweens;
                MaxVolumeLevelPrice = candle.MaxVolumeLevelPrice;
                MaxTickLevelPrice = candle.MaxTickLevelPrice;
                MaxBidLevelPrice = candle.MaxBidLevelPrice;
                MaxAskLevelPrice = candle.MaxAskLevelPrice;
                MaxPositiveDeltaLevelPrice = candle.MaxPositiveDeltaLevelPrice;
                MaxNegativeDeltaLevelPrice = candle.MaxNegativeDeltaLevelPrice;
                MaxTimeLevelPrice = candle.MaxTimeLevelPrice;
                // The dictionary is cleared and refilled in place, so references to AllPrices held
                // elsewhere see the new levels; each entry is taken through GetCopy rather than
                // stored as the source's instance.
                AllPrices.Clear();
                foreach (var pinf in candle.AllPrices)
                {
                    AllPrices.Add(pinf.Key, pinf.Value.GetCopy());
                }
            }
        }

        /// <summary>
        /// Получение объекта в зоне "value area" [value area | value area high | value area low].
        /// </summary>
        /// <returns>Границы value area [0 индекс - high, 1 - low]</returns>
        public int[] GetValueArea()
        {
            // Returns price keys as [high, low], and both are 0 when High or Low is unset.
            // Starting at the max-volume level, each pass looks at up to two levels above and two
            // below the current bounds, clipped to High and Low, and extends toward the side whose
            // combined volume is larger, with ties going up, until the accumulated volume exceeds
            // the configured share of Volume or the bounds reach High and Low.
            int high = 0;
            int low = 0;
            if(High != 0)
            {
                if(Low != 0)
                {
                    // A ValueAreaPercent setting of 70 gives 0.7.
                    double va = ((double)AppSession.mainSettings.ValueAreaPercent / 100);
                    int maxVolumePrice = MaxVolLevel.Price;
                    low = maxVolumePrice;
                    high = maxVolumePrice;
                    int topVal = MaxVolLevel.Vol;
                    PriceInfo temp_topp;
                    PriceInfo temp_botp;
                    // The second clause makes a candle whose range is a single level still run one
                    // pass, which then exits at the bound check at the bottom of the loop.
                    while (topVal < (Volume * va) || high == High && low == Low)
                    {
                        int k = 0;
                        int j = 0;
                        int last_optimal_high = high;
                        int last_optimal_low = low;
                        for (var i = 0; i <= 1; i++)
                        {
                            if (High >= last_optimal_high + 1)
                            {
                                last_optimal_high++;
                                temp_topp = this[last_optimal_high];
                                if (temp_topp != null)
                                    k += temp_topp.Vol;
                            }
                        }
                        for (var i = 0; i <= 1; i++)
                        {
                            if (Low <= last_optimal_low - 1)
                            {
                                last_optimal_low--;
                                temp_botp = this[last_optimal_low];
                                if (temp_botp != null)
                                    j += temp_botp.Vol;
                            }
                        }
                        // When neither side found any volume (a gap in levels), a side already at
                        // its bound lets the other bound jump to the probed level, so the search
                        // keeps moving across gaps.
                        if (k == j && k == 0)
                        {
                            if (High == last_optimal_high)
                                low = last_optimal_low;
                            if (Low == last_optimal_low)
                                high = last_optimal_high;
                        }
                        // Example: levels 98:30, 99:60, 100:50, 101:200, 102:80, 103:40 give
                        // Volume 460 and a target of 322 at 0.7. Pass 1 has above 120 and below
                        // 110, so high becomes 103 and the total 320. Pass 2 has above 0 and below
                        // 110, so low becomes 99 and the total 430, which ends the loop with [103,
                        // 99].
                        if (k >= j)
                        {
                            high = last_optimal_high;
                            topVal = topVal + k;
                        }
                        else
                        {
                            low = last_optimal_low;
                            topVal = topVal + j;
                        }
                        if (topVal > (Volume * va)) break;
                        if (high == High && low == Low) break;
                    }
                }
            }
            int[] num = new int[] { high, low };
            return num;
        }
        /// <summary>
        /// Конвертирует объект в "PriceVolumeInfo".
        /// </summary>
        ///<param name="priceInfo">Объект "PriceInfo" на возврат.</param>
        private PriceVolumeInfo ToPriceVolumeInfo(PriceInfo priceInfo)
        {
            // Time is truncated to int, and Price is the key times tickSize, which stays 1 until
            // IndicatorCandle has run.
            PriceVolumeInfo pVolInfo = new PriceVolumeInfo()
            {
                Ask = priceInfo.Ask,
                Bid = priceInfo.Bid,
                Between = priceInfo.Between,
                Time = (int)priceInfo.Time,
                Ticks = priceInfo.Ticks,
                Volume = priceInfo.Vol,
                Price = priceInfo.Price * tickSize
            };
            return pVolInfo;
        }
        /// <summary>
        /// Возвращает информацию о цене. Вспомогательный метод для индикаторов.
        /// </summary>
        /// <param name="price">Цена.</param>
        public PriceVolumeInfo GetPriceVolumeInfo(decimal price)
        {
            // Converts a display price back to a key by dividing by tickSize and truncating toward
            // zero; for example, 10312.5 with tick size 0.25 gives 41250. It returns null when no
            // level exists at that key.
            var priceInfo = this[(int)(price / tickSize)];
            if (priceInfo == null)
            {
                return null;
            }
            return ToPriceVolumeInfo(priceInfo);
        }

        public PriceVolumeInfo MaxVolumePriceInfo
        {
            get
            {
                // These properties convert the Max*Level lookups, so a missing level gives a
                // PriceVolumeInfo built from an empty PriceInfo, not null.
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxVolLevel);
                return pVolInfo;
            }
        }
        public PriceVolumeInfo MaxTickPriceInfo
        {
            get
            {
                
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxTickLevel);
                return pVolInfo;
            }
        }
        public PriceVolumeInfo MaxAskPriceInfo
        {
            get
            {
                
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxAskLevel);
                return pVolInfo;
            }
        }
        public PriceVolumeInfo MaxBidPriceInfo
        {
            get
            {
                
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxBidLevel);
                return pVolInfo;
            }
        }
        public PriceVolumeInfo MaxTimePriceInfo
        {
            get
            {
                
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxTimeLevel);
                return pVolInfo;
            }
        }
        public PriceVolumeInfo MaxPositiveDeltaPriceInfo
        {
            get
            {
                
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxPositiveDeltaLevel);
                return pVolInfo;
            }
        }
        public PriceVolumeInfo MaxNegativeDeltaPriceInfo
        {
            get
            {
                
                PriceVolumeInfo pVolInfo = ToPriceVolumeInfo(MaxNegativeDeltaLevel);
                return pVolInfo;
            }
        }
        /// <summary>
        /// Свечной поиск объекта "PriceInfo" по ценовому уровню.
        /// </summary>
        /// <param name="price">Ценовой уровень.</param>
        public PriceInfo this[int price]
        {
            get
            {
                // A plain key lookup without any default: Copy, ScaleIt, CalculateTick,
                // AddPriceInfo and GetValueArea check the result for null before using it.
                return AllPrices.TryGetValueSync(price);
            }
        }
    }
}
