/*
 * Builds a per-price table of big-trade statistics for the current session and draws it as a strip
 * of columns beside the chart's price rows. The first CalculateBar subscribes to the event hub and
 * requests the session's big trades. The first matching batch is dropped and the request is sent
 * again from the thread pool. The next matching batch is processed, after which live updates are
 * attached. ProcessBigTrade is the only writer of PriceLevels, MaxPrice, MinPrice and the stored
 * trade list, and it writes under syncRoot. Recalculate replays the stored list when settings
 * change, and Draw reads each level under the same lock.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;

public sealed class MarketDivergenceIndicator : Indicator
{
    /// <summary>
    /// Statistics keyed by scaled price. ProcessBigTrade writes them under syncRoot, Recalculate
    /// clears them, and Draw looks up one price at a time under the same lock.
    /// </summary>
    public Dictionary<int, PriceLevel3> PriceLevels = new Dictionary<int, PriceLevel3>();
    private readonly Instrument2 instrument;
    /// <summary>
    /// Carries history responses back to OnBigTradesLoaded; its TrackedIndex tags each request so
    /// that replies to other requests can be told apart.
    /// </summary>
    private MarketEventHub eventHub;
    private readonly ChartCore chart;
    /// <summary>
    /// Unscaled trades of the current session. They are kept raw so that Recalculate can rescale
    /// them with the chart's current scale when it replays them.
    /// </summary>
    private readonly List<BigTrade> bigTrades = new List<BigTrade>();
    public int Threshold;
    public bool IsLoaded;
    /// <summary>
    /// Guards PriceLevels, bigTrades, MaxPrice, MinPrice and sessionStart. ProcessBigTrade and
    /// Recalculate hold it while writing, and Draw holds it for each row lookup.
    /// </summary>
    private readonly object syncRoot = new object();
    /// <summary>
    /// A year of 1 is the default DateTime value and means no trade has been seen yet;
    /// ProcessBigTrade treats it like a new session.
    /// </summary>
    private DateTime sessionStart;
    /// <summary>
    /// Highest scaled last price in the session. It is 0 after a reset, and any positive price
    /// replaces it.
    /// </summary>
    public int MaxPrice;
    /// <summary>
    /// Lowest scaled last price. 0 means unset, so the next trade's last price is taken whatever
    /// its value.
    /// </summary>
    public int MinPrice;
    private bool isFirstCalculation = true;
    /// <summary>
    /// 0 until the first matching history batch arrives, then 1; it never goes back to 0.
    /// </summary>
    private int loadState;
    /// <summary>
    /// Starts at the default DateTime, so the first live update always runs the disposal check.
    /// </summary>
    private DateTime lastRefreshTime;
    public bool IsEnabled;

    /// <summary>
    /// Any change to the stored settings rebuilds the table from the stored trades through
    /// Recalculate, without asking the feed again.
    /// </summary>
    public MarketDivergenceIndicator(Instrument2 exchange, ChartCore chart, MarketDivergenceSettings settings)
        : base(chart.Data.CandleCreator, settings.ToString())
    {
        this.instrument = exchange;
        this.chart = chart;
        this.eventHub = new MarketEventHub(this.instrument);
        this.Settings = settings.Clone();
        this.Settings.OnChange += delegate (object sender, EventArgs e)
        {
            this.Recalculate();
        };
    }

    /// <summary>
    /// Asks for big trades from the session start up to the newest candle. Requires at least one
    /// raw candle, because the newest candle is read at index Count - 1.
    /// </summary>
    private void RequestHistory()
    {
        DateTime time = this.chart.Data.CandleCreator.RawCandles[this.chart.Data.CandleCreator.RawCandles.Count - 1].BeginTime;
        // Shifts the candle's begin time into the instrument's local time so that the calendar day
        // is taken in that zone.
        DateTime localTime = time.AddHours((double)this.instrument.TimeZoneOffset);
        // `time` is reused here: from this point it holds the newest candle's last time, which is
        // both the default end and the time passed to the exchange.
        time = this.chart.Data.CandleCreator.RawCandles[this.chart.Data.CandleCreator.RawCandles.Count - 1].LastTime;
        // Default start is local midnight shifted back by the same offset. Example: begin time
        // 02:00 on day D with offset +3 gives 05:00, then midnight of day D, then 21:00 on day
        // D-1.
        DateTime startTime = localTime.Date.AddHours((double)-this.instrument.TimeZoneOffset);
        DateTime lastTime = time;
        if (this.instrument.Exchange != null)
        {
            // When the exchange reports working hours around the newest candle, those converted
            // bounds replace the midnight-based range.
            Tuple<DateTime, DateTime> workingDateTime = this.instrument.Exchange.GetWorkingDateTime(time, true);
            if (workingDateTime != null)
            {
                startTime = this.instrument.Exchange.ToUtcTime(workingDateTime.Item1);
                lastTime = this.instrument.Exchange.ToUtcTime(workingDateTime.Item2);
            }
        }
        // The tracked index travels with the request so that OnBigTradesLoaded can match the
        // reply.
        this.instrument.RequestBigTrades(startTime, lastTime, this.eventHub.TrackedIndex, 0, 0, this.chart.Data.IsHistoryOnly, this.eventHub);
    }

    /// <summary>
    /// Only the first call does any work; the bar index is not used, and later bars add nothing,
    /// because data arrives through the trade handlers.
    /// </summary>
    public override void CalculateBar(int i)
    {
        if (this.isFirstCalculation)
        {
            this.isFirstCalculation = false;
            if (this.instrument != null)
            {
                // The handler is subscribed before the request is sent, so it is in place for the
                // reply.
                this.eventHub.SubscribeBigTradesUpdated(new BigTradeListHandler(this.OnBigTradesLoaded));
                this.RequestHistory();
            }
        }
    }

    /// <summary>
    /// Handles history replies. Batches whose number differs from the hub's current tracked index
    /// are ignored.
    /// </summary>
    private void OnBigTradesLoaded(List<BigTrade> bigTrades, int historyNumber)
    {
        if (historyNumber != this.eventHub.TrackedIndex)
        {
            return;
        }

        try
        {
            // The first matching batch is discarded. The index is reset and RequestHistory runs
            // again on a thread-pool thread, so only the reply to that second request is processed
            // below.
            if (this.loadState == 0)
            {
                this.loadState = 1;
                this.eventHub.ResetTrackedIndex();
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.RequestHistoryCallback));
            }
            else
            {
                // addInList is true, so each history trade is also stored for later replays.
                foreach (BigTrade bigTrade in bigTrades)
                {
                    this.ProcessBigTrade(bigTrade, true);
                }

                this.IsLoaded = true;
                // Live updates are attached only after history is in, and OnBigTradesUpdated also
                // waits for IsLoaded.
                this.instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(this.OnBigTradesUpdated));
                this.chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }

    /// <summary>
    /// Rebuilds all levels and price bounds from the stored trades using the current settings.
    /// ProcessBigTrade takes syncRoot again inside, which works because Monitor locks are
    /// re-entrant for the same thread.
    /// </summary>
    private void Recalculate()
    {
        object lockObject = null;
        bool gotLock = false;
        try
        {
            // With the ref-flag form of Monitor.Enter, the finally block releases the lock only if
            // it was actually taken.
            Monitor.Enter(lockObject = this.syncRoot, ref gotLock);
            this.MaxPrice = this.MinPrice = 0;
            this.PriceLevels.Clear();
            // While this is false, live batches are skipped by OnBigTradesUpdated, so they are not
            // mixed into a half-built table.
            this.IsLoaded = false;
            try
            {
                foreach (BigTrade bigTrade in this.bigTrades)
                {
                    // addInList is false, so replayed trades are not appended to the list being
                    // iterated.
                    this.ProcessBigTrade(bigTrade, false);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }

            // Set again even when the replay threw, so live updates resume on a partial table.
            this.IsLoaded = true;
        }
        finally
        {
            if (gotLock)
            {
                Monitor.Exit(lockObject);
            }
        }
    }

    /// <summary>
    /// Live big-trade feed, attached after history loads. Charts showing history only ignore it.
    /// </summary>
    private void OnBigTradesUpdated(List<BigTrade> bigTrades)
    {
        try
        {
            if (this.chart.Data.IsHistoryOnly)
            {
                return;
            }

            try
            {
                // At most once every 10 seconds the handler checks whether the chart was disposed;
                // if it was, the handler detaches itself and drops the batch.
                double timeout = 10d;

                // Periodically check whether the chart is gone and stop listening if so
                if (DateTime.Now > this.lastRefreshTime.AddSeconds(timeout))
                {
                    this.lastRefreshTime = DateTime.Now;

                    if (this.chart.IsDisposed)
                    {
                        // A new delegate over the same target and method compares equal, so this
                        // removes the handler that was added earlier.
                        this.chart.Data.Instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(this.OnBigTradesUpdated));
                        return;
                    }
                }
            }
            catch
            {
            }

            // Batches that arrive before history finishes, or during a Recalculate, are dropped
            // rather than queued.
            if (!this.IsLoaded)
            {
                return;
            }

            foreach (BigTrade bigTrade in bigTrades)
            {
                this.ProcessBigTrade(bigTrade, true);
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }

    /// <summary>
    /// Folds one trade into the session table. It resets on a new session, tracks price bounds,
    /// makes sure levels exist, adds cumulative volume, then applies volume filters before counting
    /// prints and trade totals.
    /// </summary>
    private void ProcessBigTrade(BigTrade bigTrade, bool addInList)
    {
        if (this.instrument == null)
        {
            return;
        }

        MarketDivergenceSettings settings = (MarketDivergenceSettings)this.Settings;
        BigTrade scaledTrade;
        // Scaling happens before taking the lock; the scaled copy supplies every price and volume
        // used below.
        if (this.chart.Parameters.ChartScale != 1)
        {
            scaledTrade = bigTrade.ScaleIt(this.chart.Parameters.ChartScale, this.chart.Parameters.ScaleByLowerValue);
        }
        else
        {
            scaledTrade = bigTrade;
        }

        object lockObject = null;
        bool gotLock = false;
        try
        {
            Monitor.Enter(lockObject = this.syncRoot, ref gotLock);
            try
            {
                // The first trade, or the first trade of a new chart session, clears all state and
                // starts the session at this trade's time.
                if (this.sessionStart.Year == 1 || this.chart.Data.IsNewSession(this.sessionStart, scaledTrade.Time, true))
                {
                    this.MaxPrice = this.MinPrice = 0;
                    this.bigTrades.Clear();
                    this.PriceLevels.Clear();
                    this.sessionStart = scaledTrade.Time;
                }

                if (addInList)
                {
                    // The raw trade is stored, not the scaled one, so that a replay applies
                    // whatever scale is current then.
                    this.bigTrades.Add(bigTrade);
                }

                // Bounds come only from last prices. Example: MinPrice 0 and MaxPrice 0, last
                // price 100: both become 100.
                int lastPrice = scaledTrade.LastPrice;
                if (lastPrice > this.MaxPrice)
                {
                    this.MaxPrice = lastPrice;
                }

                if (lastPrice < this.MinPrice || this.MinPrice == 0)
                {
                    this.MinPrice = lastPrice;
                }

                // Levels are created for every print price and for the first price, so the indexer
                // lookups below find them.
                foreach (Tick tick in scaledTrade.Prints)
                {
                    if (!this.PriceLevels.ContainsKey(tick.Print.Price))
                    {
                        this.PriceLevels.Add(tick.Print.Price, new PriceLevel3
                        {
                            Price = tick.Print.Price
                        });
                    }
                }

                foreach (ZenFireTick zenFireTick in scaledTrade.ZenPrints)
                {
                    if (!this.PriceLevels.ContainsKey(zenFireTick.Price))
                    {
                        this.PriceLevels.Add(zenFireTick.Price, new PriceLevel3
                        {
                            Price = zenFireTick.Price
                        });
                    }
                }

                if (!this.PriceLevels.ContainsKey(scaledTrade.FirstPrice))
                {
                    this.PriceLevels.Add(scaledTrade.FirstPrice, new PriceLevel3
                    {
                        Price = scaledTrade.FirstPrice
                    });
                }

                // VolTo of 0 means no upper bound. These cumulative totals go to the first-price
                // level before the later filters run, so a trade rejected below still counts here.
                // Example: VolFrom 50, CumulativeVol 80, buy: CumulativeBuyVolume grows by 80 and
                // LastDirection becomes 1.
                if (scaledTrade.CumulativeVol >= settings.VolFrom
                    && (scaledTrade.CumulativeVol <= settings.VolTo || settings.VolTo == 0))
                {
                    PriceLevel3 cumulativeLine = this.PriceLevels[scaledTrade.FirstPrice];
                    if (scaledTrade.Direction == TradeDirection.Buy)
                    {
                        cumulativeLine.CumulativeBuyVolume += scaledTrade.CumulativeVol;
                        cumulativeLine.LastDirection = 1;
                    }

                    if (scaledTrade.Direction == TradeDirection.Sell)
                    {
                        cumulativeLine.CumulativeSellVolume += scaledTrade.CumulativeVol;
                        cumulativeLine.LastDirection = -1;
                    }
                }

                // Buys are bounded by the ask-volume range and sells by the bid-volume range; an
                // upper bound of 0 or less disables that limit. Returning here still leaves the
                // levels and cumulative totals created above.
                if (scaledTrade.Direction == TradeDirection.Buy)
                {
                    if (scaledTrade.CumulativeVol < settings.AskFromVolume)
                    {
                        return;
                    }

                    if (scaledTrade.CumulativeVol > settings.AskToVolume && settings.AskToVolume > 0)
                    {
                        return;
                    }
                }

                if (scaledTrade.Direction == TradeDirection.Sell)
                {
                    if (scaledTrade.CumulativeVol < settings.BidFromVolume)
                    {
                        return;
                    }

                    if (scaledTrade.CumulativeVol > settings.BidToVolume && settings.BidToVolume > 0)
                    {
                        return;
                    }
                }

                // The new ask and bid volumes are checked whatever the direction; an upper bound
                // of 0 is ignored.
                if (scaledTrade.NewAsk.Volume < settings.AskFrom)
                {
                    return;
                }

                if (scaledTrade.NewAsk.Volume > settings.AskTo && settings.AskTo != 0)
                {
                    return;
                }

                if (scaledTrade.NewBid.Volume < settings.BidFrom)
                {
                    return;
                }

                if (scaledTrade.NewBid.Volume > settings.BidTo && settings.BidTo != 0)
                {
                    return;
                }

                // Prints are counted only inside the print-size range, where MaxPrintFilter 0
                // means unbounded. Example: Min 10, Max 0, prints of 5 and 20: only the 20 is
                // counted, and it marks the trade as matched.
                bool hasMatchingPrint = false;
                foreach (Tick print in scaledTrade.Prints)
                {
                    if (print.Print.Volume >= settings.MinPrintFilter)
                    {
                        if (print.Print.Volume <= settings.MaxPrintFilter || settings.MaxPrintFilter == 0)
                        {
                            hasMatchingPrint = true;
                            if (scaledTrade.Direction == TradeDirection.Buy)
                            {
                                this.PriceLevels[print.Print.Price].BuyPrintCount++;
                                this.PriceLevels[print.Print.Price].BuyPrintVolume += print.Print.Volume;
                            }

                            if (scaledTrade.Direction == TradeDirection.Sell)
                            {
                                this.PriceLevels[print.Print.Price].SellPrintCount++;
                                this.PriceLevels[print.Print.Price].SellPrintVolume += print.Print.Volume;
                            }
                        }
                    }
                }

                foreach (ZenFireTick zenPrint in scaledTrade.ZenPrints)
                {
                    if (zenPrint.Volume >= settings.MinPrintFilter)
                    {
                        if (zenPrint.Volume <= settings.MaxPrintFilter || settings.MaxPrintFilter == 0)
                        {
                            hasMatchingPrint = true;
                            if (scaledTrade.Direction == TradeDirection.Buy)
                            {
                                this.PriceLevels[zenPrint.Price].BuyPrintCount++;
                                this.PriceLevels[zenPrint.Price].BuyPrintVolume += zenPrint.Volume;
                            }

                            if (scaledTrade.Direction == TradeDirection.Sell)
                            {
                                this.PriceLevels[zenPrint.Price].SellPrintCount++;
                                this.PriceLevels[zenPrint.Price].SellPrintVolume += zenPrint.Volume;
                            }
                        }
                    }
                }

                // Trade-level totals go to the last-price level only when at least one print
                // passed the filter.
                if (hasMatchingPrint)
                {
                    this.PriceLevels[lastPrice].AskVolume += scaledTrade.NewAsk.Volume;
                    this.PriceLevels[lastPrice].BidVolume += scaledTrade.NewBid.Volume;
                    this.PriceLevels[lastPrice].TradeCount++;
                    this.PriceLevels[lastPrice].TradeVolume += scaledTrade.CumulativeVol;
                }
            }
            catch (Exception ex)
            {
                // A failure partway leaves the updates made so far in place; the lock is still
                // released by the outer finally.
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }
        finally
        {
            if (gotLock)
            {
                Monitor.Exit(lockObject);
            }
        }
    }

    /// <summary>
    /// Draws a strip from the MaxPrice row down to the MinPrice row, one column per enabled
    /// setting. It then moves rowSlack right by the strip's width so that later drawing starts
    /// beside it.
    /// </summary>
    public override void Draw(Graphics g, IPanel p, ChartLayout ds, TimeAndSalesSettings v)
    {
        try
        {
            MarketDivergenceSettings settings = (MarketDivergenceSettings)this.Settings;
            // The bounds are read once so that the strip height and the row filter below agree
            // even if trades arrive during drawing.
            int maxPrice = this.MaxPrice;
            int minPrice = this.MinPrice;
            int top = ds.GetRowY(maxPrice, true) + 1;
            // Using minPrice - 1 takes the bottom edge of the lowest price row; the result is
            // clipped to the plot area's bottom.
            int bottom = ds.GetRowY(minPrice - 1, true) + 1;
            if (bottom > ds.plotArea.Y + ds.plotArea.Height)
            {
                bottom = ds.plotArea.Y + ds.plotArea.Height;
            }

            int height = bottom - top;
            // Each enabled value column adds settings.Width, and the direction column adds a fixed
            // 15 pixels.
            int totalWidth = 0;
            if (settings.ShowAsksColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowBidsColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowTradesAtAsksColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowTradesAtBidsColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowDeltaColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowCumulativeSellsColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowCumulativeBuysColumn)
            {
                totalWidth += settings.Width;
            }

            if (settings.ShowLastOperationDirectionColumn)
            {
                totalWidth += 15;
            }

            int offset = 0;
            int asksX = 0;
            int tradesAtBidsX = 0;
            int deltaX = 0;
            int tradesAtAsksX = 0;
            int sellsX = 0;
            int buysX = 0;
            int directionX = 0;
            Brush buysBrush = ColorHelper.Brush(settings.BuylsColor);
            Brush bidsBrush = ColorHelper.Brush(settings.BidsColor);
            Brush deltaBrush = ColorHelper.Brush(settings.DeltaColor);
            Brush asksBrush = ColorHelper.Brush(settings.AsksColor);
            Brush tradesBidsBrush = ColorHelper.Brush(settings.TradesBidsColor);
            Brush tradesAsksBrush = ColorHelper.Brush(settings.TradesAsksColor);
            Brush sellsBrush = ColorHelper.Brush(settings.SellsColor);
            Brush directionBrush = ColorHelper.Brush(settings.DirectionColor);
            Rectangle rect = new Rectangle(ds.rowSlack, top, totalWidth, height);
            // The whole strip is painted with the chart background first, then each enabled column
            // is filled in a fixed left-to-right order.
            g.FillRectangle(ColorHelper.Brush(this.chart.Parameters.Settings.BackGround), rect);
            if (settings.ShowBidsColumn)
            {
                offset += settings.Width;
                // Bids is always the leftmost column, so its text is drawn at rowSlack without a
                // stored x position.
                rect = new Rectangle(ds.rowSlack, top, settings.Width, height);
                g.FillRectangle(bidsBrush, rect);
            }

            if (settings.ShowTradesAtBidsColumn)
            {
                tradesAtBidsX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, settings.Width, height);
                g.FillRectangle(tradesBidsBrush, rect);
                offset += settings.Width;
            }

            if (settings.ShowDeltaColumn)
            {
                deltaX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, settings.Width, height);
                g.FillRectangle(deltaBrush, rect);
                offset += settings.Width;
            }

            if (settings.ShowTradesAtAsksColumn)
            {
                tradesAtAsksX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, settings.Width, height);
                g.FillRectangle(tradesAsksBrush, rect);
                offset += settings.Width;
            }

            if (settings.ShowAsksColumn)
            {
                asksX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, settings.Width, height);
                g.FillRectangle(asksBrush, rect);
                offset += settings.Width;
            }

            if (settings.ShowCumulativeSellsColumn)
            {
                sellsX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, settings.Width, height);
                g.FillRectangle(sellsBrush, rect);
                offset += settings.Width;
            }

            if (settings.ShowCumulativeBuysColumn)
            {
                buysX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, settings.Width, height);
                g.FillRectangle(buysBrush, rect);
                offset += settings.Width;
            }

            if (settings.ShowLastOperationDirectionColumn)
            {
                directionX = ds.rowSlack + offset;
                rect = new Rectangle(ds.rowSlack + offset, top, 15, height);
                g.FillRectangle(directionBrush, rect);
                offset += 15;
            }

            // Row height is the pixel distance between two adjacent price rows minus 1, with a
            // minimum of 1. Example: rows 12 pixels apart give 11.
            int rowHeight = Math.Abs(ds.GetRowY(v.gridStep + 1, true) - ds.GetRowY(v.gridStep, true)) - 1;
            if (rowHeight < 1)
            {
                rowHeight = 1;
            }

            bool showStrings = true;
            // Below 5 pixels no text is drawn, though the column fills remain.
            if (rowHeight < 5)
            {
                showStrings = false;
            }

            Font f = SettingsStorage.FitFont(this.chart.Parameters.labelFont, rowHeight, g);
            Brush fontBrush = ColorHelper.Brush(settings.FontColor);
            // Runs through labelStep + 1 rows starting at the first visible price; prices outside
            // the session bounds are skipped without taking the lock.
            for (int row = 0; row <= v.labelStep; row++)
            {
                int price = ds.GetFirstVisibleRow() + row;
                PriceLevel3 cumulativeLine = null;
                if (price <= maxPrice && price >= minPrice)
                {
                    lock (this.syncRoot)
                    {
                        this.PriceLevels.TryGetValue(price, out cumulativeLine);
                    }
                }

                if (cumulativeLine != null)
                {
                    int rowTop = ds.GetRowY(price, true) + 1;
                    int textY = rowTop - 1;
                    if (settings.ShowBidsColumn)
                    {
                        if (showStrings)
                        {
                            g.DrawString(cumulativeLine.BidVolume.ToString(CultureInfo.InvariantCulture), f, fontBrush, (float)ds.rowSlack, (float)textY);
                        }
                    }

                    if (settings.ShowTradesAtBidsColumn)
                    {
                        if (showStrings)
                        {
                            // The trades-at-bids column shows SellPrintCount, and the
                            // trades-at-asks column below shows BuyPrintCount.
                            g.DrawString(cumulativeLine.SellPrintCount.ToString(CultureInfo.InvariantCulture), f, fontBrush, (float)tradesAtBidsX, (float)textY);
                        }
                    }

                    if (settings.ShowDeltaColumn)
                    {
                        if (showStrings)
                        {
                            g.DrawString(cumulativeLine.Delta.ToString(CultureInfo.InvariantCulture), f, fontBrush, (float)deltaX, (float)textY);
                        }
                    }

                    if (settings.ShowTradesAtAsksColumn)
                    {
                        if (showStrings)
                        {
                            g.DrawString(cumulativeLine.BuyPrintCount.ToString(CultureInfo.InvariantCulture), f, fontBrush, (float)tradesAtAsksX, (float)textY);
                        }
                    }

                    if (settings.ShowAsksColumn)
                    {
                        if (showStrings)
                        {
                            g.DrawString(cumulativeLine.AskVolume.ToString(CultureInfo.InvariantCulture), f, fontBrush, (float)asksX, (float)textY);
                        }
                    }

                    if (settings.ShowCumulativeSellsColumn)
                    {
                        if (showStrings)
                        {
                            string s = cumulativeLine.CumulativeSellVolume.ToString(CultureInfo.InvariantCulture);
                            g.DrawString(s, f, fontBrush, (float)sellsX, (float)textY);
                        }
                    }

                    if (settings.ShowCumulativeBuysColumn)
                    {
                        if (showStrings)
                        {
                            g.DrawString(cumulativeLine.CumulativeBuyVolume.ToString(CultureInfo.InvariantCulture), f, fontBrush, (float)buysX, (float)textY);
                        }
                    }

                    if (settings.ShowLastOperationDirectionColumn)
                    {
                        if (showStrings)
                        {
                            // A LastDirection of 0 (no direction yet) draws an empty string.
                            string value = string.Empty;
                            // Each direction shows its own text from the resource table.
                            if (cumulativeLine.LastDirection == 1)
                            {
                                value = ResourceStrings.LookupString(-1879451287);
                            }

                            if (cumulativeLine.LastDirection == -1)
                            {
                                value = ResourceStrings.LookupString(-1879451605);
                            }

                            g.DrawString(value, f, fontBrush, (float)directionX, (float)textY);
                        }
                    }
                }
            }

            // The next element drawn on this layout starts right after this strip.
            ds.rowSlack = ds.rowSlack + offset;
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }

    /// <summary>
    /// Detaches the live handler; any failure is ignored so that base.Delete always runs.
    /// </summary>
    public override void Delete()
    {
        try
        {
            this.instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(this.OnBigTradesUpdated));
        }
        catch { }
        base.Delete();
    }

    /// <summary>
    /// Adapts RequestHistory to the WaitCallback signature; the state argument is not used.
    /// </summary>
    private void RequestHistoryCallback(object o)
    {
        this.RequestHistory();
    }
}

/// <summary>What the market divergence study counts at one price.</summary>
public sealed class PriceLevel3
{
    public int Price;
    public int CumulativeBuyVolume;
    public int CumulativeSellVolume;
    /// <summary>1 after a buy, -1 after a sell.</summary>
    public int LastDirection;
    /// <summary>
    /// Sum of CumulativeVol over trades that passed every filter and whose last price is this
    /// level.
    /// </summary>
    public int TradeVolume;
    public int TradeCount;
    /// <summary>
    /// BidVolume and AskVolume add up the NewBid and NewAsk volumes of those same trades.
    /// </summary>
    public int BidVolume;
    public int AskVolume;
    /// <summary>
    /// Print totals come only from prints within the print-size range, split by the trade's
    /// direction.
    /// </summary>
    public int SellPrintVolume;
    public int BuyPrintVolume;
    public int SellPrintCount;
    public int BuyPrintCount;
    /// <summary>Bought minus sold volume at the price.</summary>
    public int Delta => CumulativeBuyVolume - CumulativeSellVolume;
}
