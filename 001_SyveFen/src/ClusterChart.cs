/*
 * Draws a WinForms chart of large trades that passed a volume filter, one column per trade, on a
 * grid of integer price levels, with a volume histogram, a profile of the instrument's current
 * candle, order-book depth bars, cursors and user-placed marker lines. Instrument callbacks
 * (OnTradesUpdated, OnTradeReceived, OnDepthChanged, and FilterTrades through the MarketEventHub)
 * filter trades into Trades, adjust the view state and ask for a repaint through RequestRedraw.
 * RequestRedraw throttles Invalidate. OnPaint recomputes the grid geometry, and the mouse handlers
 * then turn pixels back into trade indexes and price levels using that geometry. The view is held
 * in NTWindowCurrentCandle (the trade in the rightmost column), settingLowPrice (the bottom row)
 * and DrawWindow_DrawingOffset_X (the right margin). OnPaint draws nothing until Initialize or
 * InitializeFromInstrument has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen;
using SyveFen.DrawingObjects;
using ChartWindows;

/// <summary>
/// Основной контрол для графического отображения
/// </summary>
public sealed class ClusterChart : PictureBox
{
    /// <summary>
    /// Объект, который отрабатывает при нажатии по кластерам
    /// </summary>
    public delegate void ClickItemsHandler(List<ListViewItem> items);

    /// <summary>
    /// Multicast click delegate, changed only through AddClickHandler and RemoveClickHandler and
    /// invoked by OnMouseClick with one list row per print of the clicked trade while ShowTable is
    /// on.
    /// </summary>
    private ClickItemsHandler clickItemsHandler;

    /// <summary>
    /// Высота нижней временной шкалы
    /// </summary>
    private const int LowerDateBlockSize = 21;

    /// <summary>
    /// Read by OnPaint for every brush and colour; assigned by either Initialize method, which also
    /// hooks its change event to OnSettingsChanging.
    /// </summary>
    public TickClusterColorSettings ColorSettings;

    /// <summary>
    /// Recreated for every instrument; its TrackedIndex is passed to each RequestBigTrades call,
    /// and its big-trades subscription delivers whole batches to FilterTrades.
    /// </summary>
    public MarketEventHub Viewport;

    /// <summary>
    /// Inclusive lower bound of the volume filter used by every trade path: a trade is kept when
    /// CumulativeVol &gt;= MinVolume.
    /// </summary>
    public int MinVolume;

    /// <summary>
    /// Exclusive upper bound, where 0 means no upper bound. With Min 100 and Max 500, volumes 100
    /// and 499 are kept and 500 is dropped; with Max 0, any volume from 100 up is kept.
    /// </summary>
    public int MaxVolume;

    /// <summary>
    /// Anchor for vertical dragging, reset to the cursor each time a drag step of at least one row
    /// is applied.
    /// </summary>
    private Point _mouseDownPosition;

    /// <summary>
    /// Anchor for horizontal dragging, reset separately from the vertical one once the cursor moves
    /// more than one bar width.
    /// </summary>
    private Point _mouseMoveStartingPosition;

    private bool _mouseisDown;

    /// <summary>
    /// Price level under the cursor, computed in OnMouseMove; the double-click and right-click
    /// handlers on the price scale act on this level and do not recompute it.
    /// </summary>
    private int mouseClickLevel;

    /// <summary>
    /// Column under the cursor counted leftward from the newest column position; the trade under
    /// the cursor is NTWindowCurrentCandle - selectedItemNum.
    /// </summary>
    private int selectedItemNum;

    /// <summary>
    /// Price level, in ticks, of the newest trade; FormatPrice multiplies it by TickSize, and
    /// OnPaint highlights its row on the price scale.
    /// </summary>
    public int lastPrice;

    private int firstVisibleCandle;

    /// <summary>
    /// Index into Trades of the trade drawn in the rightmost column; the view follows live data
    /// only while it equals Trades.Count - 1.
    /// </summary>
    private int NTWindowCurrentCandle;

    /// <summary>
    /// Price level of the bottom grid row; dragging, FollowLastPrice and CenterOnVisibleTrades move
    /// it, and every row's price is this plus the row number.
    /// </summary>
    private int settingLowPrice;

    /// <summary>
    /// Top visible level, recomputed by OnPaint as settingLowPrice + settingCellsAmount - 1;
    /// FollowLastPrice reads the value from the last paint.
    /// </summary>
    private int settingHighPrice;

    /// <summary>
    /// Number of whole rows that fit in the plot height, set by OnPaint.
    /// </summary>
    private int settingCellsAmount;

    /// <summary>
    /// Plot area without the price scale on the right and the time scale below; mouse handlers use
    /// the size from the most recent paint or CenterOnVisibleTrades call.
    /// </summary>
    private Rectangle displayRectangle;

    /// <summary>
    /// Top of the border between the plot and the price scale; column x positions are measured
    /// leftward from its X.
    /// </summary>
    private Point LeftSizeXPoint;

    /// <summary>
    /// Number of bar columns that fit in the plot width; integer division happens before the
    /// conversion, so the value is a whole count.
    /// </summary>
    private double colHorizontalAmount;

    private Instrument2 instrument;

    /// <summary>
    /// Row under the cursor counted upward from the bottom of the plot, used for the horizontal
    /// cursor band.
    /// </summary>
    private int selectedRow;

    private bool isInitialized;

    /// <summary>
    /// When true, a left click on a trade sends its prints to the click handlers.
    /// </summary>
    public bool ShowTable;

    /// <summary>
    /// Replaces the proportional profile bars with fixed 50-pixel cells whose text is always drawn.
    /// </summary>
    public bool GradientMode;

    public bool UseOpacity;

    /// <summary>
    /// Set while FilterTrades rebuilds Trades; OnTradeReceived and OnTradesUpdated return early
    /// while it is set.
    /// </summary>
    private bool isLoading;

    /// <summary>
    /// Time of the last Invalidate issued by RequestRedraw, used for the 30 ms throttle.
    /// </summary>
    private DateTime _lastDrawTime;

    /// <summary>
    /// True for the duration of OnPaint so RequestRedraw does not invalidate during a paint.
    /// </summary>
    private bool IsRedrawingNow;

    /// <summary>
    /// Если пришли данные по стакану, сохраняем в эту коллекцию
    /// </summary>
    private List<OBVENOMarketDepthEventArgs> asks = new List<OBVENOMarketDepthEventArgs>();

    /// <summary>
    /// Если пришли данные по стакану, сохраняем в эту коллекцию
    /// </summary>
    private List<OBVENOMarketDepthEventArgs> bids = new List<OBVENOMarketDepthEventArgs>();

    /// <summary>
    /// Turns the order-book depth bars on the right side of the plot on or off.
    /// </summary>
    public bool ShowDepth = true;

    /// <summary>
    /// Colour for new marker lines, yellow at alpha 100; a colour chosen through a right click
    /// replaces it, so later lines start with the last chosen colour.
    /// </summary>
    private Color HLColor = Color.FromArgb(100, Color.Yellow.R, Color.Yellow.G, Color.Yellow.B);

    /// <summary>
    /// Set from the visible-range callback; while false, the live trade handlers ignore updates.
    /// </summary>
    private bool IsNotEmptyData = true;

    /// <summary>
    /// Vertical marker columns; each entry's Opacity field holds the Trades index it marks, and the
    /// double-click and paint code look entries up by that value.
    /// </summary>
    private readonly List<BigTradeStyle> VerticalLinesList = new List<BigTradeStyle>();

    public bool ShowTimeCursor = true;

    /// <summary>
    /// Filtered trades, oldest first; index 0 is the leftmost trade that can be shown.
    /// </summary>
    public List<BigTrade> Trades = new List<BigTrade>();

    /// <summary>
    /// Cleared whenever the chart's visible range changes.
    /// </summary>
    public List<BigTrade> PendingTrades = new List<BigTrade>();

    /// <summary>
    /// Width of one column in pixels; dragging on the time scale changes it by one pixel per step,
    /// with 1 as the minimum.
    /// </summary>
    public int BarWidth = 25;

    /// <summary>
    /// Width of the price scale. OnPaint widens it to fit the last-price label, and the shown code
    /// never narrows it again.
    /// </summary>
    private int RightDepthAreaSize = 55;

    /// <summary>
    /// Height of one price row in pixels; dragging on the price scale changes it, and shrinking
    /// stops at 13.
    /// </summary>
    public int RowHeight = 13;

    /// <summary>
    /// Price levels highlighted across the whole width, toggled by a double click on the price
    /// scale.
    /// </summary>
    private readonly List<HLine> HLinesArray = new List<HLine>();

    /// <summary>
    /// Font family name comes from a resource lookup; the font is used for scale labels, profile
    /// text and depth volumes.
    /// </summary>
    private readonly Font boldFont = new Font(ResourceStrings.LookupString(-1879445717), 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)204);

    public bool ShowProfile = true;

    public bool InvertDepth = true;

    /// <summary>
    /// Chooses which per-level value of the current candle the left profile shows: volume, ticks,
    /// delta or separate bid and ask.
    /// </summary>
    public ClusterType ClusterKind = ClusterType.Volume;

    /// <summary>
    /// Serialises the two live trade handlers so they do not change Trades and
    /// NTWindowCurrentCandle concurrently.
    /// </summary>
    private readonly object locker = new object();

    /// <summary>
    /// Time of the last disposal check in OnTradesUpdated; the check runs at most once every 10
    /// seconds.
    /// </summary>
    private DateTime _lastCheckTime = new DateTime();

    /// <summary>
    /// Records whether the newest trade was in the rightmost column before AddTrades appended new
    /// ones.
    /// </summary>
    private bool previousCandleWasShown = true;

    /// <summary>
    /// Taken only with Monitor.TryEnter in RequestRedraw, so a caller never waits for it.
    /// </summary>
    private readonly object lockerDrawing = new Object();

    /// <summary>
    /// Gap in pixels between the rightmost column and the price scale; the wheel and drags keep it
    /// between 20 and 500.
    /// </summary>
    private int DrawWindow_DrawingOffset_X = 70;

    /// <summary>
    /// Held for the whole of OnPaint.
    /// </summary>
    private object _lockernew = new object();

    /// <summary>
    /// Title text looked up from resources.
    /// </summary>
    public static string DefaultTitle = ResourceStrings.LookupString(-1879496122);

    /// <summary>
    /// Adds a handler without a lock. The loop combines the handler with a snapshot and stores the
    /// result only if the field still holds that snapshot; otherwise CompareExchange returns the
    /// newer value and the loop retries with it.
    /// </summary>
    public void AddClickHandler(ClickItemsHandler handler)
    {
        ClickItemsHandler current = clickItemsHandler;
        ClickItemsHandler previous;
        do
        {
            previous = current;
            var combined = (ClickItemsHandler)Delegate.Combine(previous, handler);
            // Delegate.Combine with a null previous value returns the handler itself, so the first
            // registration needs no special case.
            current = Interlocked.CompareExchange(ref clickItemsHandler, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Lock-free removal using the same compare-and-retry loop as AddClickHandler.
    /// </summary>
    public void RemoveClickHandler(ClickItemsHandler handler)
    {
        ClickItemsHandler current = clickItemsHandler;
        ClickItemsHandler previous;
        do
        {
            previous = current;
            // Delegate.Remove leaves the list unchanged when the handler is not in it and returns
            // null when the last handler is removed.
            var reduced = (ClickItemsHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref clickItemsHandler, reduced, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Flips table mode, repaints without throttling and returns the new state.
    /// </summary>
    public bool ToggleTableMode()
    {
        if (ShowTable)
        {
            ShowTable = false;
            RequestRedraw(false);
        }
        else
        {
            ShowTable = true;
            RequestRedraw(false);
        }

        return ShowTable;
    }

    /// <summary>
    /// Переподключает контрол к другому источнику данных
    /// </summary>
    public void AttachDataSource(Instrument2 source)
    {
        // Each unsubscription has its own try, so a failure in one, including the
        // NullReferenceException thrown when no instrument is attached yet, does not stop the
        // others; a new delegate over the same method and target compares equal, so it matches the
        // one added earlier.
        try
        {
            instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(OnTradesUpdated));
        }
        catch { }
        try
        {
            // The listener count is lowered only if the depth handler removal did not throw,
            // matching the increment made when the depth handler was added.
            instrument.RemoveDepthHandler(new DepthEventsHandler(OnDepthChanged));
            var previosInstrument = instrument;
            previosInstrument.SetListenerCount(previosInstrument.GetListenerCount() - 1);
        }
        catch { }
        try
        {
            instrument.RemoveTradeHandler(new Instrument2.TradeCallback(OnTradeReceived));
        }
        catch { }

        // From here the control is switched to the new source: a new hub is created and all four
        // subscriptions plus the listener count are set up in the same order as in Initialize.
        instrument = source;
        Viewport = new MarketEventHub(instrument);
        Viewport.SubscribeBigTradesUpdated(new BigTradeListHandler(FilterTrades));
        // Asks the instrument for an initial batch of 50 big trades with the current volume
        // bounds; results come back through the handlers registered in this method.
        instrument.RequestBigTrades(50, Viewport.TrackedIndex, MinVolume, MaxVolume);
        instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(OnTradesUpdated));
        instrument.AddDepthHandler(new DepthEventsHandler(OnDepthChanged));
        var currentInstrument = instrument;
        currentInstrument.SetListenerCount(currentInstrument.GetListenerCount() + 1);
        instrument.AddTradeHandler(new Instrument2.TradeCallback(OnTradeReceived));
    }

    /// <summary>
    /// One of the two setup paths; it must run before painting because it sets isInitialized.
    /// </summary>
    public void Initialize(Instrument2 source, TickClusterWindow window)
    {
        instrument = source;
        isInitialized = true;
        // Reuses the colour settings saved in the window state when there are any; otherwise
        // creates defaults from a resource key.
        ColorSettings = window.SavedState == null ? new TickClusterColorSettings(ResourceStrings.LookupString(-1879496157)) : window.SavedState.settings;
        // Any later settings change repaints the control and updates its background colour.
        ColorSettings.OnPropertyChanging += new SyveFen.Settings.SettingChangingHandler(OnSettingsChanging);
        Viewport = new MarketEventHub(instrument);
        Viewport.SubscribeBigTradesUpdated(new BigTradeListHandler(FilterTrades));
        instrument.RequestBigTrades(50, Viewport.TrackedIndex, MinVolume, MaxVolume);
        instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(OnTradesUpdated));
        instrument.AddDepthHandler(new DepthEventsHandler(OnDepthChanged));
        var currentInstrument = instrument;
        currentInstrument.SetListenerCount(currentInstrument.GetListenerCount() + 1);
        instrument.AddTradeHandler(new Instrument2.TradeCallback(OnTradeReceived));
    }

    /// <summary>
    /// Turns a price level in ticks into text. For example, level 3248 with tick size 0.03125 gives
    /// 101.5; a fractional instrument then shows 101, a separator and the fraction in 32nds times
    /// ten, here 0.5 × 32 × 10 = 160, formatted with a looked-up format.
    /// </summary>
    public string FormatPrice(double Level)
    {
        var value = Level * instrument.TickSize;

        if (instrument.IsFractional)
        {
            var integertrunc = Math.Truncate(value);
            // Truncation keeps only whole tenths of a 32nd, so a fraction of 0.51 gives 163 rather
            // than 163.2.
            double l1 = Math.Truncate((value - integertrunc) * 32 * 10);
            string str = Math.Truncate(value).ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879445699) + l1.ToString(ResourceStrings.LookupString(-1879445723), CultureInfo.InvariantCulture);
            return str;
        }

        // Other instruments use the instrument's composite format string with the scaled value as
        // argument 0.
        return String.Format(instrument.PriceFormat, value);
    }

    /// <summary>
    /// Ignores its argument and takes fresh snapshots from instrument.Depth. A null snapshot keeps
    /// the previous list, and any exception is logged without stopping the throttled repaint at the
    /// end.
    /// </summary>
    private void OnDepthChanged(List<OBVENOMarketDepthEventArgs> depth)
    {
        try
        {
            // Each list is replaced, not edited, under a lock, and OnPaint takes the same locks
            // while it reads the lists.
            lock (bids)
            {
                var tmpBids = instrument.Depth.GetAsksSnapshot();
                if (tmpBids != null)
                {
                    bids = tmpBids;
                }
            }

            lock (asks)
            {
                var tmpAsks = instrument.Depth.GetBidsSnapshot();
                if (tmpAsks != null)
                {
                    asks = tmpAsks;
                }
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
        // Throttled, so a burst of depth updates repaints at most about once every 30 ms.
        RequestRedraw(true);
    }

    /// <summary>
    /// Runs when a colour setting changes; the control's background follows the settings background
    /// and the repaint is not throttled.
    /// </summary>
    private void OnSettingsChanging()
    {
        BackColor = ColorHelper.To(ColorSettings.BackGround);
        RequestRedraw(false);
    }

    /// <summary>
    /// Setup path for a chart window: the instrument comes from the chart's data, and colour
    /// settings always start from defaults.
    /// </summary>
    public void InitializeFromInstrument(ChartWindow window)
    {
        instrument = window.Chart.Data.Instrument;
        isInitialized = true;
        ColorSettings = new TickClusterColorSettings(ResourceStrings.LookupString(-1879496157));
        ColorSettings.OnPropertyChanging += new SyveFen.Settings.SettingChangingHandler(OnSettingsChanging);
        Viewport = new MarketEventHub(instrument);
        Viewport.SubscribeBigTradesUpdated(new BigTradeListHandler(FilterTrades));

        // При смене видимого диапазона запрашиваем сделки заново
        window.Chart.Data.AddVisibleRangeHandler(new Action<DateTime, DateTime, bool>((from, to, isLastRange) =>
        {
            // A new visible range drops pending trades and requests the trades between the range
            // bounds; the reply arrives through the registered handlers.
            PendingTrades.Clear();
            instrument.RequestBigTrades(from, to, Viewport.TrackedIndex, MinVolume, MaxVolume);
            // Live updates are processed only when the new range is the latest one (isLastRange
            // true); for a historical range, OnTradeReceived and OnTradesUpdated return early.
            IsNotEmptyData = isLastRange;
        }));

        instrument.RequestBigTrades(50, Viewport.TrackedIndex, MinVolume, MaxVolume);
        instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(OnTradesUpdated));
        instrument.AddTradeHandler(new Instrument2.TradeCallback(OnTradeReceived));
        instrument.AddDepthHandler(new DepthEventsHandler(OnDepthChanged));
        var currentInstrument = instrument;
        currentInstrument.SetListenerCount(currentInstrument.GetListenerCount() + 1);
    }

    /// <summary>
    /// Handles one trade that is either an update to the newest trade or a new trade. With Trades
    /// empty it does nothing, so live ticks are ignored until a batch has loaded.
    /// </summary>
    private void OnTradeReceived(BigTrade tradeFromChart)
    {
        lock (locker)
        {
            // Skipped during a FilterTrades rebuild and while a historical range is shown.
            if (isLoading || !IsNotEmptyData)
            { return; }
            if (Trades.Count == 0)
            { return; }

            // The same ID and Time as the last trade mean the trade has grown, so it replaces the
            // stored one instead of being added.
            if (Trades[Trades.Count - 1].ID == tradeFromChart.ID && Trades[Trades.Count - 1].Time == tradeFromChart.Time)
            {
                Trades[Trades.Count - 1] = tradeFromChart;

                // The updated volume is checked again. For example, with Min 100 and Max 500, a
                // trade that grows from 480 to 520 is replaced and then removed.
                if (Trades[(Trades.Count - 1)].CumulativeVol >= MinVolume &&
                    (Trades[(Trades.Count - 1)].CumulativeVol < MaxVolume || MaxVolume == 0))
                { }
                else
                {
                    // Removing the newest trade moves the rightmost index back by one, so a view
                    // on the newest trade stays on the new last element.
                    Trades.Remove(Trades[(Trades.Count - 1)]);
                    NTWindowCurrentCandle--;
                }
            }
            else
            {
                // A new trade is added only if it passes both volume bounds, in the same way as
                // the batch filters.
                if (tradeFromChart.CumulativeVol >= MinVolume)
                {
                    if (tradeFromChart.CumulativeVol < MaxVolume || MaxVolume == 0)
                    {
                        Trades.Add(tradeFromChart);
                        // The rightmost index moves by one whatever is being shown, so a view on
                        // the newest trade stays on it.
                        NTWindowCurrentCandle++;
                    }
                }
            }

            // Throttled repaint; this runs inside the locker.
            RequestRedraw(true);
        }
    }

    /// <summary>
    /// Rebuilds Trades from a complete batch, discarding what was there; it does not take the
    /// locker but sets isLoading, which the live handlers check.
    /// </summary>
    public void FilterTrades(List<BigTrade> bTradesFromChart, int receivedCandlesLenght)
    {
        // Keeps the live handlers from appending while Trades is cleared and refilled.
        isLoading = true;

        Trades.Clear();

        // Отрисовываем только те блоки, которые лежат в нужных обьемах
        var tmp = bTradesFromChart.Where(o => o.CumulativeVol >= MinVolume && (o.CumulativeVol < MaxVolume || MaxVolume == 0)).ToList();

        // AppendTrades also moves the view to the newest trade and recentres the price grid,
        // unless the filtered list is empty.
        AppendTrades(tmp);

        // Only now may the live handlers change Trades again.
        isLoading = false;
        RequestRedraw(true);
    }

    /// <summary>
    /// Incremental update for a batch of new big trades. Every 10 seconds it first checks whether
    /// the control has been disposed and, if so, unsubscribes and returns.
    /// </summary>
    public void OnTradesUpdated(List<BigTrade> bTradesFromChart)
    {
        lock (locker)
        {
            // Раз в 10 секунд проверяем, не закрыт ли контрол
            if (DateTime.Now > _lastCheckTime.AddSeconds(10))
            {
                // The timestamp is updated before the check, so the next check waits another 10
                // seconds whatever the result.
                _lastCheckTime = DateTime.Now;
                if (IsDisposed)
                {
                    try
                    {
                        instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(OnTradesUpdated));
                        instrument.RemoveTradeHandler(new Instrument2.TradeCallback(OnTradeReceived));
                        // The return is inside the try: if a removal throws, the exception is
                        // logged and the batch is processed anyway.
                        return;
                    }
                    catch (Exception exception)
                    {
                        LoggerHelper.LogDebug(this, exception.Message);
                    }
                }
            }

            // The same gate as OnTradeReceived: nothing is applied during a rebuild or while a
            // historical range is shown.
            if (isLoading || !IsNotEmptyData)
            { return; }

            if (bTradesFromChart.Count != 0)
            {
                // lastPrice comes from the last trade of the unfiltered batch, so the highlighted
                // price follows the market even when that trade fails the volume filter.
                lastPrice = bTradesFromChart[bTradesFromChart.Count - 1].LastPrice;
            }

            // Uses the same filter as FilterTrades: at least MinVolume and below MaxVolume, with 0
            // meaning no upper bound.
            var filteredCandles = bTradesFromChart.Where(o => o.CumulativeVol >= MinVolume && (o.CumulativeVol < MaxVolume || MaxVolume == 0)).ToList();
            AddTrades(filteredCandles);
        }
    }

    /// <summary>
    /// Appends a batch and jumps to its end; with an empty batch it returns at once, leaving the
    /// view and lastPrice unchanged.
    /// </summary>
    public void AppendTrades(List<BigTrade> bTradesFromChart)
    {
        // Если сообщение пуст
        if (bTradesFromChart.Count == 0)
        { return; }

        // After this the newest trade is the last element, so the rightmost index is set to it and
        // lastPrice is taken from it.
        Trades.AddRange(bTradesFromChart);

        // Подсчет последнего эл-та
        NTWindowCurrentCandle = Trades.Count - 1;

        // Задаем последний цена
        lastPrice = Trades[Trades.Count - 1].LastPrice;

        // Recentres the price grid on the trades that now fit in the visible columns.
        CenterOnVisibleTrades();
    }

    /// <summary>
    /// Appends live trades and moves the view with them only if it was already on the newest trade.
    /// For example, with 10 trades and the view on index 9, three new trades move it to 12; with
    /// the view on index 5 it stays there.
    /// </summary>
    public void AddTrades(List<BigTrade> filteredCandles)
    {
        // Если выводимый диапазон пуст
        if (filteredCandles.Count == 0)
        { return; }

        // An empty Trades means this is the first data, which is recentred below.
        bool drawWindow_HistoricalMode = Trades.Count == 0;

        // Отслеживаем, что последние эл-ты отображаются
        previousCandleWasShown = NTWindowCurrentCandle == Trades.Count - 1;

        // Добавляем
        Trades.AddRange(filteredCandles);

        // Если это были последние эл-ты
        if (previousCandleWasShown)
        {
            // Подсчет последнего эл-та
            NTWindowCurrentCandle += filteredCandles.Count;
        }

        // Если это изначальная загрузка данных
        if (drawWindow_HistoricalMode)
        {
            // Only the first batch recentres; later batches only move the grid through
            // FollowLastPrice.
            CenterOnVisibleTrades();
        }

        // Must run after the index update, because FollowLastPrice acts only when the view is on
        // the newest trade.
        FollowLastPrice();
        RequestRedraw(true);
    }

    /// <summary>
    /// Запрашивает перерисовку, не чаще раза в 30 мс при throttled = true
    /// </summary>
    private void RequestRedraw(bool throttled)
    {
        // TryEnter lets data threads drop a request instead of blocking when another caller is
        // inside.
        if (!Monitor.TryEnter(lockerDrawing))
        {
            return;
        }
        // A request that arrives during a paint is dropped, not queued.
        if (IsRedrawingNow)
        {
            Monitor.Exit(lockerDrawing);
            return;
        }
        // Throttled requests within 30 ms of the last invalidation are discarded. For example,
        // requests at 0, 10, 20 and 40 ms invalidate at 0 and 40, since 40 - 0 > 30; unthrottled
        // requests always invalidate.
        if ((DateTime.Now - _lastDrawTime).TotalMilliseconds > 30 || !throttled)
        {
            _lastDrawTime = DateTime.Now;
            try
            {
                Invalidate();
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }
        Monitor.Exit(lockerDrawing);
    }

    /// <summary>
    /// Если отображается последняя сделка, сдвигаем сетку вслед за ценой
    /// </summary>
    private void FollowLastPrice()
    {
        // Acts only while the newest trade is in the rightmost column, so a user who has scrolled
        // back keeps the grid where it is.
        if (NTWindowCurrentCandle == Trades.Count - 1)
        {
            // A last price below the bottom row makes that price the new bottom row.
            if (lastPrice < settingLowPrice)
            {
                settingLowPrice = lastPrice;
            }
            // A last price above the top row becomes the new top row: with 40 rows and a bottom of
            // 100 (top 139), a price of 145 sets the bottom to 145 - 39 = 106.
            if (lastPrice > settingHighPrice)
            {
                settingLowPrice = lastPrice - (settingCellsAmount - 1);
            }
        }
    }

    #region Колесико для настройки интервала
    /// <summary>
    /// Scrolls by one trade per wheel notch. Scrolling up moves toward newer trades and, past the
    /// newest one, widens the right gap by BarWidth per extra step up to 500 pixels; scrolling down
    /// first narrows the gap to 20 and only then moves toward older trades.
    /// </summary>
    public void HandleWheel(MouseEventArgs e)
    {
        // Any positive Delta counts as one step, however large the wheel movement.
        if (e.Delta > 0)
        {
            NTWindowCurrentCandle++;

            if (NTWindowCurrentCandle > Trades.Count - 1)
            {
                //если дошли до максимума показа, увеличиваем отступ справа
                int difference = NTWindowCurrentCandle - Trades.Count + 1;

                // Past the newest trade, each extra step adds one bar width of empty space: from
                // 70 with BarWidth 25, one step gives 95.
                DrawWindow_DrawingOffset_X += difference * BarWidth;
                if (DrawWindow_DrawingOffset_X > 500)
                {
                    DrawWindow_DrawingOffset_X = 500;
                }
                NTWindowCurrentCandle = Trades.Count - 1;
            }
        }
        else
        {
            // Down steps first narrow the gap, for example 70 → 45 → 20 with BarWidth 25, before
            // the index moves back.
            if (DrawWindow_DrawingOffset_X > 20)
            {
                DrawWindow_DrawingOffset_X -= BarWidth;
                if (DrawWindow_DrawingOffset_X < 20)
                {
                    DrawWindow_DrawingOffset_X = 20;
                }
            }
            else
            {
                // The gap is already at its minimum, so the view moves one trade toward older
                // data.
                NTWindowCurrentCandle--;
            }
        }

        // Если мы вышли за рамки, берем значение по умолчанию
        if (NTWindowCurrentCandle < 0)
        {
            // The two clamps run in this order, so with Trades empty the index ends at -1.
            NTWindowCurrentCandle = 0;
        }
        // Если мы вышли за рамки, берем значение по умолчанию
        if (NTWindowCurrentCandle > Trades.Count - 1)
        {
            NTWindowCurrentCandle = Trades.Count - 1;
        }

        //если покрутили колесико - изменится количество видимых свечей-объемов, перерисуем изображение
        RequestRedraw(false);
    }
    #endregion
    #region Обработка событий
    /// <summary>
    /// Uses the level and column computed by the last mouse move. A double click in the
    /// bottom-right corner matches both areas and toggles both kinds of marker.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        //если кликнули на правую шкалу берем значение по клику и выводим линию
        if (e.X > displayRectangle.Width)
        {
            // Levels are integers, so the 0.1 tolerance amounts to an exact match; a second double
            // click on a level removes its line.
            var existantLine = HLinesArray.FirstOrDefault(o => Math.Abs(o.Price - mouseClickLevel) < 0.1);
            //Если линии нет - рисуем
            if (existantLine == null)
            {
                // New lines take the current HLColor, the last colour chosen through a right
                // click.
                HLinesArray.Add(new HLine(null) { Price = mouseClickLevel, Color = ColorHelper.To(HLColor) });
            }
            else
            {
                HLinesArray.Remove(HLinesArray.First(o => Math.Abs(o.Price - mouseClickLevel) < 0.1));
            }
            RequestRedraw(false);
        }

        //если кликнули на временную шкалу, отмечаем сделку вертикальной линией
        if (e.Y > displayRectangle.Height)
        {
            // Converts the hovered column into a trade index, and a marker is toggled only for an
            // index inside Trades.
            int itemNumber = NTWindowCurrentCandle - selectedItemNum;

            if (itemNumber >= 0 && itemNumber < Trades.Count)
            {
                // Marker entries are matched by the index stored in Opacity.
                if (VerticalLinesList.FirstOrDefault(o => o.Opacity == itemNumber) == null)
                {
                    VerticalLinesList.Add(new BigTradeStyle()
                    {
                        Opacity = itemNumber,
                        Color = HLColor
                    });
                }
                else
                {
                    VerticalLinesList.Remove(VerticalLinesList.First(o => o.Opacity == itemNumber));
                }
                RequestRedraw(false);
            }
        }

        base.OnMouseDoubleClick(e);
    }

    /// <summary>
    /// Handles three separate cases: a right click that recolours a marker, a click on the return
    /// button, and delivery of the clicked trade's prints while table mode is on. Exceptions are
    /// logged.
    /// </summary>
    protected override void OnMouseClick(MouseEventArgs e)
    {
        try
        {
            // Computed once from the last mouse-move column and shared by the recolouring and
            // table code below.
            int selectedIndex = NTWindowCurrentCandle - selectedItemNum;

            //если кликнули на правую шкалу берем значение по клику и меняем цвет линии
            if (e.Button == MouseButtons.Right)
            {
                if (e.X > displayRectangle.Width)
                {
                    // Only an existing line on the hovered level can be recoloured; the chosen
                    // colour is stored with alpha 100 and also becomes HLColor for new lines.
                    if (HLinesArray.FirstOrDefault(o => Math.Abs(o.Price - mouseClickLevel) < 0.1) != null)
                    {
                        var existantLine = HLinesArray.First(o => Math.Abs(o.Price - mouseClickLevel) < 0.1);

                        var cd = new ColorDialog();
                        cd.Color = ColorHelper.To(existantLine.Color);
                        DialogResult dr = cd.ShowDialog();
                        if (dr == DialogResult.OK)
                        {
                            var newColor = cd.Color;
                            // The chosen alpha is replaced with 100, so markers keep a fixed
                            // translucency.
                            HLColor = Color.FromArgb(100, newColor.R, newColor.G, newColor.B);
                            existantLine.Color = ColorHelper.To(HLColor);
                            RequestRedraw(false);
                        }
                    }
                }
                //если кликнули на временную шкалу, меняем цвет вертикальной линии
                if (e.Y > displayRectangle.Height)
                {
                    if (VerticalLinesList.FirstOrDefault(o => o.Opacity == selectedIndex) != null)
                    {
                        var existantLine = VerticalLinesList.First(o => o.Opacity == selectedIndex);

                        var cd = new ColorDialog();
                        cd.Color = existantLine.Color;
                        DialogResult dr = cd.ShowDialog();
                        if (dr == DialogResult.OK)
                        {
                            var newColor = cd.Color;
                            HLColor = Color.FromArgb(100, newColor.R, newColor.G, newColor.B);
                            existantLine.Color = HLColor;
                            RequestRedraw(false);
                        }
                    }
                }
            }
            // !!! Кнопка сбросить вернуться к последнему кластеру !!!
            if (e.X >= displayRectangle.Width - 30 && e.X <= displayRectangle.Width - 15 && e.Y >= 0 && e.Y <= 25)
            {
                // This hit area covers the triangle and bar that OnPaint draws while the view is
                // away from the newest trade; a click of any button there returns to the newest
                // trade.
                NTWindowCurrentCandle = Trades.Count - 1;
                RequestRedraw(false);
            }
            // In table mode, every click on a valid trade builds one row per print and sends the
            // rows to the click handlers.
            if (ShowTable)
            {
                int clusterNumber = 0;
                List<ListViewItem> list9 = new List<ListViewItem>();
                // This return is inside the try, so it also skips base.OnMouseClick.
                if ((selectedIndex >= Trades.Count()) || (selectedIndex < 0))
                {
                    return;
                }
                // Row text colour follows the trade direction, with BetweenColor for any direction
                // other than Buy or Sell.
                Color col = ColorHelper.To(ColorSettings.BetweenColor);
                if (Trades[selectedIndex].Direction == TradeDirection.Sell)
                {
                    col = ColorHelper.To(ColorSettings.SellColor);
                }
                if (Trades[selectedIndex].Direction == TradeDirection.Buy)
                {
                    col = ColorHelper.To(ColorSettings.BuyColor);
                }

                // Rows are numbered from 1 without restarting across Prints and then ZenPrints,
                // and each row holds the number, local time, formatted price and volume.
                foreach (Tick tick in Trades[selectedIndex].Prints)
                {
                    clusterNumber += 1;
                    ListViewItem item = new ListViewItem
                    {
                        Text = clusterNumber.ToString(CultureInfo.InvariantCulture)
                    };
                    ListViewItem item2 = item;
                    // Times are shifted by the instrument's TimeZoneOffset in hours and formatted
                    // with a looked-up format string.
                    item2.SubItems.Add(tick.Time.AddHours((double)instrument.TimeZoneOffset).ToString(ResourceStrings.LookupString(-1879447212)));
                    item2.SubItems.Add(this.FormatPrice(tick.Print.Price));
                    item2.SubItems.Add(tick.Print.Volume.ToString(CultureInfo.InvariantCulture));
                    item2.ForeColor = col;
                    list9.Add(item2);
                }
                // These prints follow the first list in the same row layout.
                foreach (ZenFireTick tick2 in Trades[selectedIndex].ZenPrints)
                {
                    clusterNumber += 1;
                    ListViewItem item = new ListViewItem
                    {
                        Text = clusterNumber.ToString(CultureInfo.InvariantCulture)
                    };
                    ListViewItem item3 = item;
                    item3.SubItems.Add(tick2.Time.AddHours((double)instrument.TimeZoneOffset).ToString(ResourceStrings.LookupString(-1879447212)));
                    item3.SubItems.Add(this.FormatPrice(tick2.Price));
                    item3.SubItems.Add(tick2.Volume.ToString(CultureInfo.InvariantCulture));
                    item3.ForeColor = col;
                    list9.Add(item3);
                }
                // Without subscribers the rows are built and then discarded.
                if (this.clickItemsHandler != null)
                {
                    this.clickItemsHandler(list9);
                }
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }

        base.OnMouseClick(e);
    }

    /// <summary>
    /// Both drag anchors start at the press point; OnMouseMove moves them separately as steps are
    /// applied.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        _mouseMoveStartingPosition = e.Location;
        _mouseDownPosition = e.Location;
        _mouseisDown = true;
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        // Only the drag flag is cleared; the anchors are set again on the next press.
        _mouseisDown = false;
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Updates the hovered row and column, and while the button is down applies drags: inside the
    /// plot they pan the view, and on the scales they resize bars or rows. It repaints only when
    /// something changed.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        try
        {
            #region Расчет Уровня
            // Rows are counted up from the bottom of the plot: with height 400, RowHeight 13 and Y
            // 100, (400 - 100) / 13 = 23, so the level is settingLowPrice + 23.
            int d_VerticalCell = (displayRectangle.Height - e.Y) / RowHeight;

            // A cursor over the time scale gives a negative row, which is clamped to the bottom
            // row.
            if (d_VerticalCell < 0)
            {
                d_VerticalCell = 0;
            }

            mouseClickLevel = settingLowPrice + d_VerticalCell;
            #endregion

            #region Расчет выбранной сделки
            // Columns are counted leftward from the newest column position: with border X 745, gap
            // 70, BarWidth 25 and cursor X 600, (745 - 600 - 70) / 25 = 3, so the trade is
            // NTWindowCurrentCandle - 3.
            int d_gorL = (LeftSizeXPoint.X - e.X - DrawWindow_DrawingOffset_X) / BarWidth;

            bool isNeedRedraw = false;

            // A repaint is needed only when the hovered column or row changed, which keeps plain
            // cursor movement cheap.
            if (selectedItemNum != d_gorL)
            {
                selectedItemNum = d_gorL;
                isNeedRedraw = true;
            }

            if (selectedRow != d_VerticalCell)
            {
                selectedRow = d_VerticalCell;
                isNeedRedraw = true;
            }
            #endregion

            #region  Перетаскивание и масштабирование области
            if (_mouseisDown)
            {
                // The division is done on integers before conversion, so yd is a whole number of
                // columns moved: 60 pixels at BarWidth 25 gives 2.
                int yd = Convert.ToInt32(Math.Ceiling(Math.Abs(Convert.ToDouble((e.X - _mouseMoveStartingPosition.X) / BarWidth))));
                // Vertical counterpart in whole rows: 30 pixels at RowHeight 13 gives 2.
                int yh = Convert.ToInt32(Math.Ceiling(Math.Abs(Convert.ToDouble((e.Y - _mouseDownPosition.Y) / RowHeight))));

                #region По X
                //если двигаем влево
                if (e.X < _mouseMoveStartingPosition.X - BarWidth)
                {
                    // Reset here so the next step is measured from this point; this branch is
                    // reached only after moving more than one bar width, so yd is at least 1.
                    _mouseMoveStartingPosition = e.Location;
                    if (e.Y < displayRectangle.Height)
                    {
                        // Dragging left over the plot shows newer trades; steps past the newest
                        // one widen the right gap exactly as the mouse wheel does.
                        NTWindowCurrentCandle += yd;

                        if (NTWindowCurrentCandle > Trades.Count - 1)
                        {
                            //если дошли до максимума показа, увеличиваем отступ справа
                            int difference = NTWindowCurrentCandle - Trades.Count + 1;

                            DrawWindow_DrawingOffset_X += difference * BarWidth;
                            if (DrawWindow_DrawingOffset_X > 500)
                            {
                                DrawWindow_DrawingOffset_X = 500;
                            }
                            NTWindowCurrentCandle = Trades.Count - 1;
                        }
                        // A second clamp after the gap adjustment; it also covers an index that is
                        // already past the end.
                        if (NTWindowCurrentCandle >= Trades.Count)
                        {
                            NTWindowCurrentCandle = Trades.Count - 1;
                        }
                        isNeedRedraw = true;
                    }
                    //если двигаем по нижней шкале, то бары становятся шире
                    else
                    {
                        // Dragging left over the time scale widens every column by one pixel per
                        // step, with no upper limit in this code.
                        BarWidth += 1;

                        isNeedRedraw = true;
                    }
                }
                //если двигаем вправо
                if (e.X > _mouseMoveStartingPosition.X + BarWidth)
                {
                    // Dragging right over the plot first narrows the right gap to 20 and then
                    // moves toward older trades, stopping at index 0.
                    _mouseMoveStartingPosition = e.Location;
                    if (e.Y < displayRectangle.Height)
                    {
                        // The gap shrinks by whole columns: from 95 with yd 2 and BarWidth 25 it
                        // would become 45.
                        if (DrawWindow_DrawingOffset_X > 20)
                        {
                            DrawWindow_DrawingOffset_X -= yd * BarWidth;
                            if (DrawWindow_DrawingOffset_X < 20)
                            {
                                DrawWindow_DrawingOffset_X = 20;
                            }
                        }
                        else
                        {
                            NTWindowCurrentCandle -= yd;
                        }
                        if (NTWindowCurrentCandle < 0)
                        {
                            NTWindowCurrentCandle = 0;
                        }
                        isNeedRedraw = true;
                    }
                    //если двигаем по нижней шкале, то бары становятся уже
                    else
                    {
                        // Dragging right over the time scale narrows columns by one pixel, down to
                        // a minimum of 1.
                        BarWidth -= 1;
                        if (BarWidth < 1)
                        {
                            BarWidth = 1;
                        }
                        isNeedRedraw = true;
                    }
                }
                #endregion

                #region По Y
                //если двигаем вверх
                if (e.Y < _mouseDownPosition.Y - RowHeight)
                {
                    // Dragging up over the plot lowers settingLowPrice, which moves the content
                    // up; this happens only while the bottom level is positive.
                    _mouseDownPosition = e.Location;
                    if (e.X < displayRectangle.Width)
                    {
                        if (settingLowPrice > 0)
                        {
                            _mouseDownPosition = e.Location;
                            settingLowPrice -= yh;
                            isNeedRedraw = true;
                        }
                    }
                    //на правой шкале ячейки становятся выше
                    else
                    {
                        _mouseDownPosition = e.Location;
                        // Dragging up over the price scale makes rows taller by one pixel per
                        // step.
                        RowHeight += 1;
                        isNeedRedraw = true;
                    }
                }
                //если двигаем вниз
                if (e.Y > _mouseDownPosition.Y + RowHeight)
                {
                    // Dragging down over the plot raises the bottom level by whole rows, with no
                    // upper limit.
                    _mouseDownPosition = e.Location;
                    if (e.X < displayRectangle.Width)
                    {
                        _mouseDownPosition = e.Location;
                        settingLowPrice += yh;
                        isNeedRedraw = true;
                    }
                    //на правой шкале ячейки становятся ниже
                    else
                    {
                        _mouseDownPosition = e.Location;
                        // Dragging down over the price scale makes rows shorter, down to a minimum
                        // height of 13.
                        RowHeight -= 1;
                        if (RowHeight < 13)
                        {
                            RowHeight = 13;
                        }
                        isNeedRedraw = true;
                    }
                }
                #endregion
            }
            #endregion
            // One repaint for all changes made by this event.
            if (isNeedRedraw)
            {
                RequestRedraw(false);
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }

        base.OnMouseMove(e);
    }
    #endregion Обработка событий

    #region Отрисовка
    /// <summary>
    /// Paints everything in layers, each drawn over the one before: scales and row highlights,
    /// trade bars, volume histogram and markers, profile, depth, cursor and return button. Any
    /// exception is logged and the rest of the frame is skipped.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        // Nothing is drawn until an Initialize method has set the instrument and colour settings.
        if (!isInitialized)
        {
            return;
        }

        // The whole paint runs under this lock with IsRedrawingNow set, which RequestRedraw
        // checks.
        lock (_lockernew)
        {
            IsRedrawingNow = true;
            try
            {
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                #region Расчет ширины последней цены
                // The price scale widens to fit the last-price label plus 5 pixels: a 62-pixel
                // label with a 55-pixel scale gives 55 + (62 - 55 + 5) = 67.
                var fontSize = e.Graphics.MeasureString(FormatPrice(lastPrice), boldFont);
                if (fontSize.Width + 5 > RightDepthAreaSize)
                {
                    RightDepthAreaSize = RightDepthAreaSize + ((int)fontSize.Width - RightDepthAreaSize + 5);
                }
                #endregion
                #region Кисти и форматы

                // Pens, brushes and formats are created anew on every paint from the current
                // colour settings.
                Pen lightpen = new Pen(Color.Gray, 1);
                Color textColor = ColorHelper.To(ColorSettings.AxisTextColor);
                Color axisColor = ColorHelper.To(ColorSettings.AxisColor);
                Color axisCurrentBackColor = ColorHelper.To(ColorSettings.AxisCurrentBackColor);
                Color cellBorderColor = ColorHelper.To(ColorSettings.CellBorderColor);

                //Все необходимые кисти
                Brush whitebrush = ColorHelper.Brush(textColor);
                // The background brush is also used for the volume text inside bars, so the text
                // appears in the background colour on the filled bar.
                Brush backgroundBrush = ColorHelper.Brush(ColorSettings.BackGround);
                Brush topbottomAreaBrush = ColorHelper.Brush(axisColor);
                Brush greenBrush = ColorHelper.Brush(ColorSettings.BuyColor);
                Brush redBrush = ColorHelper.Brush(ColorSettings.SellColor);
                Brush greenredBrush = ColorHelper.Brush(ColorSettings.BetweenColor);
                Brush lineColor = ColorHelper.Brush(axisCurrentBackColor);
                Pen cellLinesPen = new Pen(ColorHelper.Brush(cellBorderColor));
                StringFormat stringFormatCenter = new StringFormat();
                stringFormatCenter.Alignment = StringAlignment.Center;
                stringFormatCenter.LineAlignment = StringAlignment.Center;
                StringFormat stringFormatLeftCenter = new StringFormat();
                stringFormatLeftCenter.Alignment = StringAlignment.Near;
                stringFormatLeftCenter.LineAlignment = StringAlignment.Center;
                StringFormat stringFormatLeftCenter90degreeRotate = new StringFormat();
                stringFormatLeftCenter90degreeRotate.Alignment = StringAlignment.Near;
                stringFormatLeftCenter90degreeRotate.LineAlignment = StringAlignment.Center;
                stringFormatLeftCenter90degreeRotate.FormatFlags = StringFormatFlags.DirectionVertical;
                StringFormat stringFormatLeftCenterGrade = new StringFormat();
                stringFormatLeftCenterGrade.Alignment = StringAlignment.Near;
                stringFormatLeftCenterGrade.LineAlignment = StringAlignment.Center;

                // Область построения без шкал
                displayRectangle = new Rectangle(new Point(0, 0), new Size(this.Width - RightDepthAreaSize, this.Height - LowerDateBlockSize));

                // Количество рисуемых ячеек по горизонтали (1 ячейка = 1 бар)
                colHorizontalAmount = Math.Ceiling(Convert.ToDouble(displayRectangle.Width / BarWidth));

                // Количество ячеек в окне по вертикали
                settingCellsAmount = displayRectangle.Height / RowHeight;

                // Верхняя отображаемая ячейка
                settingHighPrice = settingLowPrice + settingCellsAmount - 1;

                // Граница по X картинки. После него идет ценовая шкала
                LeftSizeXPoint = new Point(displayRectangle.Width, displayRectangle.Y);

                // Нижняя граница. После него временная шкала
                Point antherSizeForFinPic = new Point(displayRectangle.Width, displayRectangle.Height);

                // Линии границы рисуем
                e.Graphics.DrawLine(Pens.Black, LeftSizeXPoint, new Point(displayRectangle.Width, displayRectangle.Height));
                e.Graphics.DrawLine(Pens.Black, new Point(0, displayRectangle.Height), antherSizeForFinPic);

                // Верхняя точка для отрисовки ценовой шкалы
                Point currentTopLeftPoint = antherSizeForFinPic;
                // Geometry from the statements above, for example: an 800×421 control with a
                // 55-pixel scale gives a 745×400 plot, 745 / 25 = 29 columns, 400 / 13 = 30 rows,
                // and with a bottom level of 100 a top of 129.
                var priceCellSize = new Size(RightDepthAreaSize, RowHeight);

                // Фон ценовой шкалы
                e.Graphics.FillRectangle(topbottomAreaBrush, new Rectangle(LeftSizeXPoint, new Size(RightDepthAreaSize, this.Height)));

                // Фон временной шкалы
                e.Graphics.FillRectangle(topbottomAreaBrush, new Rectangle(new Point(0, displayRectangle.Height), new Size(this.Width, LowerDateBlockSize)));

                #endregion
                #region Ценовая шкала и горизонтальные линии

                // The loop runs settingCellsAmount + 1 times, so one extra row is drawn at the
                // top, partly above the plot when the height is not a multiple of RowHeight.
                for (int cell = 0; cell <= settingCellsAmount; cell++)
                {
                    string currentYLinePrice = FormatPrice(settingLowPrice + cell);

                    // The top of row n is plotHeight - RowHeight × (n + 1): with height 400 and
                    // RowHeight 13, row 0 starts at 387 and row 5 at 322.
                    currentTopLeftPoint.Y = displayRectangle.Height - RowHeight * (cell + 1);

                    var newRect = new Rectangle(currentTopLeftPoint, priceCellSize);

                    // Подсвечиваем цену последней сделки
                    if (lastPrice == settingLowPrice + cell)
                    {
                        // The last-price row is filled before its label is drawn, so the text
                        // stays visible on top.
                        e.Graphics.FillRectangle(lineColor, newRect);
                    }

                    // Пишем цены справа
                    e.Graphics.DrawString(currentYLinePrice, boldFont, whitebrush, newRect, stringFormatLeftCenter);

                    // Находим HLines
                    var hLine = HLinesArray.FirstOrDefault(o => Math.Abs(o.Price - (settingLowPrice + cell)) < 0.00001);

                    // A highlighted level is filled across the whole control width, including the
                    // price scale.
                    if (hLine != null)
                    {
                        var HlineRect = new Rectangle(new Point(0, currentTopLeftPoint.Y), new Size(Width, RowHeight));
                        var HLineColor = ColorHelper.Brush(hLine.Color);
                        e.Graphics.FillRectangle(HLineColor, HlineRect);
                    }

                    e.Graphics.DrawLine(lightpen, LeftSizeXPoint, antherSizeForFinPic);
                    e.Graphics.DrawLine(lightpen, antherSizeForFinPic, new Point(0, antherSizeForFinPic.Y));
                }
                // A bitmap is drawn in the time-scale strip while the feed is connected and the
                // instrument has not finished loading.
                if (AppSession.GetFeedClient().IsConnected && !instrument.IsLoaded)
                {
                    var image = Resources2.GetBitmap66();
                    e.Graphics.DrawImage(image, 0, antherSizeForFinPic.Y + 6, 230, 12);
                }
                #endregion

                #region Бары сделок
                // Index of the trade just left of the leftmost column, used as the lower bound of
                // a loop in CenterOnVisibleTrades.
                firstVisibleCandle = Convert.ToInt32(NTWindowCurrentCandle - colHorizontalAmount);

                // Starts one past the rightmost trade because each pass decrements before use.
                var candleIndex = NTWindowCurrentCandle + 1;

                // Структуры для вычисления максимального обьема среди видимых свечек
                int maxVol = 0;
                int maxvolnum = 0;

                // Walks columns from right to left and trades from newest to oldest, so column k
                // shows trade NTWindowCurrentCandle - k.
                for (int cell = 0; cell < colHorizontalAmount; cell++)
                {
                    // Рисуем справа налево
                    candleIndex -= 1;

                    // Columns left of the oldest trade stay empty.
                    if (candleIndex < 0)
                    { break; }

                    // An index past the newest trade leaves this column empty, and the walk
                    // resumes from the newest trade in the next column.
                    if (candleIndex > Trades.Count - 1)
                    {
                        candleIndex = Trades.Count;
                        continue;
                    }

                    // The largest volume among the visible columns is found in this pass, before
                    // the price-range test, and the histogram pass below scales to it.
                    if (Trades[candleIndex].CumulativeVol > maxVol)
                    {
                        maxVol = Trades[candleIndex].CumulativeVol;
                        maxvolnum = candleIndex;
                    }

                    // Column cell covers x from border - (cell + 1) × BarWidth - gap for BarWidth
                    // pixels: with border 745, gap 70 and BarWidth 25, column 0 starts at 650.
                    var x = LeftSizeXPoint.X - (cell + 1) * BarWidth - DrawWindow_DrawingOffset_X;
                    // Bars wholly above or below the grid are skipped; the +1 accounts for the
                    // extra top row drawn by the price scale loop.
                    if (Trades[candleIndex].Minprice <= settingHighPrice + 1 && Trades[candleIndex].Maxprice >= settingLowPrice)
                    {
                        // The bar is PriceCount rows tall, drawn downward from the top of the
                        // Maxprice row.
                        double priceCount = Trades[candleIndex].PriceCount;

                        Brush brush = greenredBrush;
                        if (Trades[candleIndex].Direction == TradeDirection.Buy)
                        {
                            brush = greenBrush;
                        }
                        if (Trades[candleIndex].Direction == TradeDirection.Sell)
                        {
                            brush = redBrush;
                        }

                        // Полная свечка от максимальной цены
                        int price = Trades[candleIndex].Maxprice;
                        // The Maxprice row's top is found in the same way as PriceToY: Maxprice
                        // 110 with bottom 100, height 400 and RowHeight 13 gives 400 - 11 × 13 =
                        // 257.
                        double levels = price - settingLowPrice + 1;
                        int top = displayRectangle.Height - Convert.ToInt32(levels * RowHeight);
                        // The height comes from PriceCount, not from Maxprice - Minprice, so the
                        // bar follows the trade's own level count.
                        var barRect = new Rectangle(new Point(x, top), new Size(BarWidth, Convert.ToInt32(RowHeight * priceCount)));
                        e.Graphics.FillRectangle(brush, barRect);
                        // Outlines and volume text appear only when columns are wider than 10
                        // pixels; narrower bars are plain fills.
                        if (BarWidth > 10)
                        {
                            e.Graphics.DrawRectangle(cellLinesPen, barRect);
                        }

                        // Ячейка первой цены сделки, в ней пишем объем
                        price = Trades[candleIndex].FirstPrice;
                        // The volume label goes in the row of the trade's first price, not at the
                        // top of the bar.
                        levels = price - settingLowPrice + 1;
                        top = displayRectangle.Height - Convert.ToInt32(levels * RowHeight);
                        var textRect = new Rectangle(new Point(x, top), new Size(BarWidth, RowHeight));
                        string clusterText = Trades[candleIndex].CumulativeVol.ToString(CultureInfo.InvariantCulture);
                        if (BarWidth > 10)
                        {
                            // The font size follows the cell's height and width, and the text is
                            // abbreviated only if the full number does not fit.
                            var font = GetFittingFont(textRect, clusterText.Length);
                            // Width is measured with the fitted font, so a wider column can show
                            // more digits.
                            if (e.Graphics.MeasureString(clusterText, font).Width < textRect.Width)
                            {
                                e.Graphics.DrawString(clusterText, font, backgroundBrush, textRect, stringFormatCenter);
                            }
                            else
                            {
                                // Сокращаем объем, если он не помещается
                                string shortText;
                                // Chooses a shorter form with suffixes taken from resources.
                                int volume = Trades[candleIndex].CumulativeVol;
                                // Bands: above 9,999,999 whole millions (12,345,678 → 12);
                                // 1,000,000 to 9,999,999 fractional millions (2,500,000 → 2.5 with
                                // a looked-up format); 10,000 to 999,999 whole thousands (45,678 →
                                // 45); 1,000 to 9,999 fractional thousands; anything smaller as
                                // is.
                                if (volume > 9999999)
                                {
                                    volume /= 1000000;
                                    shortText = volume.ToString() + ResourceStrings.LookupString(-1879461842);
                                }
                                else if (volume > 999999)
                                {
                                    double shortVolume = volume / 1e+06;
                                    shortText = shortVolume.ToString(ResourceStrings.LookupString(-1879496185)) + ResourceStrings.LookupString(-1879461842);
                                }
                                else if (volume > 9999)
                                {
                                    volume /= 1000;
                                    shortText = volume.ToString() + ResourceStrings.LookupString(-1879461840);
                                }
                                else if (volume > 999)
                                {
                                    double shortVolume = volume / 1000d;
                                    shortText = shortVolume.ToString(ResourceStrings.LookupString(-1879496185)) + ResourceStrings.LookupString(-1879461840);
                                }
                                else
                                {
                                    shortText = volume.ToString();
                                }
                                font = GetFittingFont(textRect, shortText.Length);
                                e.Graphics.DrawString(shortText, font, backgroundBrush, textRect, stringFormatCenter);
                            }
                        }
                    }
                }

                // The second pass walks the same columns again and relies on maxVol from the first
                // pass.
                candleIndex = NTWindowCurrentCandle + 1;

                // Гистограмма объемов снизу
                for (int cell = 0; cell < colHorizontalAmount; cell++)
                {
                    // Рисуем справа налево
                    candleIndex -= 1;

                    if (candleIndex < 0)
                    { break; }

                    if (candleIndex > Trades.Count - 1)
                    {
                        candleIndex = Trades.Count;
                        continue;
                    }

                    // Histogram columns use the direction colour at alpha 100 so the bars behind
                    // them stay visible.
                    int transparency = 100;
                    // Подбираем свечке цвет
                    var betweenColor = ColorSettings.BetweenColor;
                    Color barcolor = Color.FromArgb(transparency, betweenColor.R, betweenColor.G, betweenColor.B);
                    if (Trades[candleIndex].Direction == TradeDirection.Buy)
                    {
                        var buyColor = ColorSettings.BuyColor;
                        barcolor = Color.FromArgb(transparency, buyColor.R, buyColor.G, buyColor.B);
                    }

                    if (Trades[candleIndex].Direction == TradeDirection.Sell)
                    {
                        var sellColor = ColorSettings.SellColor;
                        barcolor = Color.FromArgb(transparency, sellColor.R, sellColor.G, sellColor.B);
                    }

                    var brushSellNew = new SolidBrush(barcolor);
                    var x = LeftSizeXPoint.X - (cell + 1) * BarWidth - DrawWindow_DrawingOffset_X;

                    // The tallest histogram column is 20% of the control height: 421 × 0.2 = 84.2,
                    // which becomes 84.
                    int maxsize = Convert.ToInt32(this.Height * 0.2);
                    // Heights scale in integer arithmetic against the largest visible volume: with
                    // volume 200, maximum 800 and maxsize 84, 200 × 84 / 800 = 21 pixels.
                    int height = (Trades[candleIndex].CumulativeVol * maxsize) / maxVol;

                    Size d_calculatedsize = new Size(BarWidth, height);
                    Point pointNew = new Point(x, displayRectangle.Height - height);
                    Rectangle ds = new Rectangle(pointNew, d_calculatedsize);
                    e.Graphics.FillRectangle(brushSellNew, ds);

                    // On narrow columns, where bars have no text, only the largest-volume trade
                    // gets a label and a leader line above its histogram column.
                    if (BarWidth <= 10)
                    {
                        if (candleIndex == maxvolnum)
                        {
                            string clusterText = Trades[candleIndex].CumulativeVol.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879444614);
                            var clusterTextWidth = e.Graphics.MeasureString(clusterText, boldFont);
                            e.Graphics.DrawLine(new Pen(brushSellNew), x, displayRectangle.Height - height - 1, x + clusterTextWidth.Width + 5 + BarWidth, displayRectangle.Height - height - 1);
                            e.Graphics.DrawString(clusterText, boldFont, brushSellNew, x + BarWidth, displayRectangle.Height - height - 15);
                        }
                    }

                    // A marked trade gets a full-height translucent column over the plot and time
                    // scale, with its local time written vertically.
                    var VerticalLine = VerticalLinesList.FirstOrDefault(o => o.Opacity == candleIndex);

                    if (VerticalLine != null)
                    {
                        // The marker covers the time scale too, because its height includes
                        // LowerDateBlockSize.
                        var rect = new Rectangle(new Point(x, 0), new Size(BarWidth, displayRectangle.Height + LowerDateBlockSize));
                        var VerticalLineColor = new SolidBrush(VerticalLine.Color);
                        e.Graphics.FillRectangle(VerticalLineColor, rect);
                        e.Graphics.DrawString(Trades[candleIndex].Time.AddHours((double)instrument.TimeZoneOffset).ToString(CultureInfo.InvariantCulture), boldFont, whitebrush, rect, stringFormatLeftCenter90degreeRotate);
                    }
                }
                #endregion

                #region Отрисовка профиля слева

                // The profile shows the instrument's current candle level by level, for the same
                // rows as the price scale, in the leftmost 20% of the plot.
                if (ShowProfile)
                {
                    SyveFen.Candle profile = instrument.CurrentCandle;
                    var backgroundColor = ColorHelper.To(ColorSettings.BackGround);
                    var topAskColor = ColorHelper.To(ColorSettings.BuyColor);
                    var topBidColor = ColorHelper.To(ColorSettings.SellColor);
                    // 20% of the plot width: 745 × 0.2 = 149 pixels.
                    int profileWidth = (int)(displayRectangle.Width * 0.2);

                    // Максимальные значения профиля
                    int maxVolume = profile.MaxVolLevel.Vol;
                    int maxBid = profile.MaxBidLevel.Bid;
                    int maxAsk = profile.MaxAskLevel.Ask;
                    int maxNegativeDelta = profile.MaxNegativeDeltaLevel.Delta;
                    int maxPositiveDelta = profile.MaxPositiveDeltaLevel.Delta;
                    int maxTicks = profile.MaxTickLevel.Ticks;
                    var histoLineColor = ColorHelper.To(ColorSettings.HistogramColor);
                    Brush histoLineColorBrush = ColorHelper.Brush(ColorSettings.HistogramColor);
                    var histoLineTextBrush = ColorHelper.Brush(ColorSettings.TextHistogramColor);

                    var mVolRecolor = ColorHelper.Brush(ColorSettings.MaxVolLevelcolor);
                    for (int cell = 0; cell <= settingCellsAmount; cell++)
                    {
                        var rowTop = displayRectangle.Height - RowHeight * (cell + 1);
                        int priceLevel = settingLowPrice + cell;

                        // A level missing from the candle is drawn as an empty PriceInfo, so it
                        // takes the zero-value paths below.
                        PriceInfo trade = profile[priceLevel] ?? new PriceInfo();

                        #region Режим объемов
                        if (ClusterKind == ClusterType.Volume)
                        {
                            // The level that holds the candle's maximum volume selects the solid
                            // histogram-colour brush; other levels keep whatever brush was last
                            // chosen.
                            if (maxVolume == trade.Vol)
                            {
                                histoLineColorBrush = new SolidBrush(histoLineColor);
                            }

                            if (GradientMode)
                            {
                                histoLineColorBrush = ColorHelper.GetGradientBrushOpacility(ColorHelper.To(ColorSettings.BuyColor), ColorHelper.To(ColorSettings.BackGround), 30d, 100);
                            }

                            // Bar length is proportional in integer arithmetic: with width 149,
                            // volume 300 and maximum 600, 300 × 148 / 600 = 74 pixels.
                            int maxevolintDeal = Convert.ToInt32(trade.Vol * (profileWidth - 1) / maxVolume);

                            var rect = new Rectangle(new Point(0, rowTop), new Size(maxevolintDeal, RowHeight));
                            // Gradient mode draws a fixed 50-pixel cell and switches the text
                            // format to centred for the rest of this paint.
                            if (GradientMode)
                            {
                                rect = new Rectangle(new Point(0, rowTop), new Size(50, RowHeight));
                                stringFormatLeftCenterGrade = stringFormatCenter;
                            }

                            e.Graphics.FillRectangle(histoLineColorBrush, rect);

                            // Text is drawn for non-zero values, or for every level in gradient
                            // mode, including zeros.
                            if ((trade.Vol != 0 && !GradientMode) || GradientMode)
                            {
                                e.Graphics.DrawString(trade.Vol.ToString(CultureInfo.InvariantCulture), boldFont, trade.Vol != maxVolume ? histoLineTextBrush : mVolRecolor, new Rectangle(new Point(0, rowTop), new Size(50, RowHeight - 1)), stringFormatLeftCenterGrade);
                            }
                        }
                        #endregion

                        #region Режим тиков
                        // The same layout as the volume mode, with tick counts scaled to the
                        // largest tick count.
                        if (ClusterKind == ClusterType.Ticks)
                        {
                            if (maxTicks == trade.Ticks)
                            {
                                histoLineColorBrush = new SolidBrush(histoLineColor);
                            }

                            if (GradientMode)
                            {
                                histoLineColorBrush = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, 30d, 100, UseOpacity);
                            }

                            // With maxTicks 40 and 10 ticks at width 149, 10 × 148 / 40 = 37
                            // pixels.
                            int maxevolintDeal = Convert.ToInt32(trade.Ticks * (profileWidth - 1) / maxTicks);

                            var rect = new Rectangle(new Point(0, rowTop), new Size(maxevolintDeal, RowHeight));
                            if (GradientMode)
                            {
                                rect = new Rectangle(new Point(0, rowTop), new Size(50, RowHeight));
                                stringFormatLeftCenterGrade = stringFormatCenter;
                            }

                            e.Graphics.FillRectangle(histoLineColorBrush, rect);

                            if ((trade.Ticks != 0 && !GradientMode) || GradientMode)
                            {
                                e.Graphics.DrawString(trade.Ticks.ToString(CultureInfo.InvariantCulture), boldFont, trade.Ticks != maxTicks ? histoLineTextBrush : mVolRecolor, new Rectangle(new Point(0, rowTop), new Size(50, RowHeight - 1)), stringFormatLeftCenterGrade);
                            }
                        }
                        #endregion
                        #region Режим дельты
                        // Delta bars from both sides share one length scale based on the larger
                        // extreme, while colour strength is the percentage of the extreme on the
                        // bar's own side.
                        if (ClusterKind == ClusterType.Delta)
                        {
                            int d_Delta = trade.Delta;
                            int deltasize = 0;

                            // The negative extreme is negated so both extremes compare as
                            // magnitudes: extremes -40 and 25 give 40.
                            int maxDelta = Math.Max(-maxNegativeDelta, maxPositiveDelta);

                            if (d_Delta < 0 && maxNegativeDelta != 0)
                            {
                                // For example, delta -20 against extreme -40 gives 50% strength,
                                // and a length of 20 × 148 / 40 = 74 pixels.
                                double percent = trade.Delta * 100d / maxNegativeDelta;
                                histoLineColorBrush = ColorHelper.GetGradientBrushOpacility(topBidColor, backgroundColor, percent, 100, UseOpacity);
                                if (GradientMode)
                                {
                                    histoLineColorBrush = ColorHelper.GetGradientBrushOpacility(topBidColor, backgroundColor, 30d, 100, UseOpacity);
                                }
                                // The minus sign makes negative deltas give a positive length;
                                // positive delta 25 would give 25 × 148 / 40 = 92 pixels, while
                                // its strength against its own extreme of 25 is 100%.
                                deltasize = Convert.ToInt32(-trade.Delta * (profileWidth - 1) / maxDelta);
                            }

                            if (d_Delta > 0 && maxPositiveDelta != 0)
                            {
                                double percent = trade.Delta * 100d / maxPositiveDelta;
                                histoLineColorBrush = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, percent, 100);
                                if (GradientMode)
                                {
                                    histoLineColorBrush = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, 30d, 100);
                                }
                                deltasize = Convert.ToInt32(trade.Delta * (profileWidth - 1) / maxDelta);
                            }

                            var rect = new Rectangle(new Point(0, rowTop), new Size(deltasize, RowHeight));
                            if (GradientMode)
                            {
                                rect = new Rectangle(new Point(0, rowTop), new Size(50, RowHeight));
                                stringFormatLeftCenterGrade = stringFormatCenter;
                            }

                            if (d_Delta != 0)
                            {
                                e.Graphics.FillRectangle(histoLineColorBrush, rect);
                            }

                            if ((trade.Delta != 0 && !GradientMode) || GradientMode)
                            {
                                // Labels of the levels holding either extreme use the highlight
                                // brush.
                                if (trade.Delta == maxPositiveDelta || trade.Delta == maxNegativeDelta)
                                {
                                    e.Graphics.DrawString(trade.Delta.ToString(CultureInfo.InvariantCulture), boldFont, mVolRecolor, new Rectangle(new Point(0, rowTop), new Size(50, RowHeight)), stringFormatLeftCenterGrade);
                                }
                                else
                                {
                                    e.Graphics.DrawString(trade.Delta.ToString(CultureInfo.InvariantCulture), boldFont, histoLineTextBrush, new Rectangle(new Point(0, rowTop), new Size(50, RowHeight)), stringFormatLeftCenterGrade);
                                }
                            }
                        }
                        #endregion

                        #region Режим отдельных кластеров
                        if (ClusterKind == ClusterType.SeparateClusters)
                        {
                            // The profile is split between bid and ask in the ratio of their
                            // maxima: width 149 with maxBid 300 and maxAsk 100 gives a split at 1
                            // + 300 × 148 / 400 = 112, so the bid area is 112 pixels and the ask
                            // area 37.
                            int maxevolintask = 1 + Convert.ToInt32(maxBid * (profileWidth - 1) / (maxAsk + maxBid));
                            int bidAreaWidth = maxevolintask;
                            int askAreaWidth = profileWidth - maxevolintask;

                            // Colour strength is each value's percentage of its own side's
                            // maximum.
                            double percentBid = trade.Bid * 100d / maxBid;
                            double percentAsk = trade.Ask * 100d / maxAsk;

                            int maxevolintBiD = Convert.ToInt32(trade.Bid * (bidAreaWidth - 1) / maxBid);
                            int maxevolintAsk = Convert.ToInt32(trade.Ask * (askAreaWidth - 1) / maxAsk);

                            Brush bidSell = ColorHelper.GetGradientBrushOpacility(topBidColor, backgroundColor, percentBid, 100, UseOpacity);
                            Brush askSell = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, percentAsk, 100, UseOpacity);

                            // When InvertDepth is false, the buy and sell colours are swapped
                            // between the bid and ask sides.
                            if (!InvertDepth)
                            {
                                bidSell = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, percentBid, 100, UseOpacity);
                                askSell = ColorHelper.GetGradientBrushOpacility(topBidColor, backgroundColor, percentAsk, 100, UseOpacity);
                            }

                            // Bid bars end at the split and grow leftward; ask bars start at the
                            // split and grow rightward.
                            var tradeBidRect = new Rectangle(new Point(maxevolintask - maxevolintBiD, rowTop), new Size(maxevolintBiD, RowHeight - 1));
                            var brushforBidRect = new Rectangle(new Point(0, rowTop), new Size(bidAreaWidth, RowHeight - 1));
                            var tradeAskRect = new Rectangle(new Point(maxevolintask, rowTop), new Size(maxevolintAsk, RowHeight - 1));
                            var AskRightRect = new Rectangle(new Point(maxevolintask, rowTop), new Size(70, RowHeight - 1));

                            // Gradient mode replaces the proportional bars with two fixed cells,
                            // 50 pixels each, for bid and ask.
                            if (GradientMode)
                            {
                                brushforBidRect = new Rectangle(new Point(0, rowTop), new Size(50, RowHeight));
                                tradeBidRect = brushforBidRect;
                                AskRightRect = new Rectangle(new Point(50, rowTop), new Size(50, RowHeight));
                                tradeAskRect = AskRightRect;
                            }

                            if (GradientMode)
                            {
                                if (InvertDepth)
                                {
                                    askSell = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, 30d, 100);
                                    bidSell = ColorHelper.GetGradientBrushOpacility(topBidColor, backgroundColor, 30d, 100);
                                }
                                else
                                {
                                    askSell = ColorHelper.GetGradientBrushOpacility(topBidColor, backgroundColor, 30d, 100);
                                    bidSell = ColorHelper.GetGradientBrushOpacility(topAskColor, backgroundColor, 30d, 100);
                                }
                            }

                            if (trade.Bid != 0)
                            {
                                e.Graphics.FillRectangle(bidSell, tradeBidRect);
                            }
                            if (trade.Ask != 0)
                            {
                                e.Graphics.FillRectangle(askSell, tradeAskRect);
                            }

                            // Labels use the axis-colour brush unless the value is its side's
                            // maximum, and they are drawn only for that maximum or in gradient
                            // mode.
                            var brushBiD_x = topbottomAreaBrush;
                            var AskSomeBrush = topbottomAreaBrush;

                            if (trade.Bid == maxBid)
                            {
                                brushBiD_x = mVolRecolor;
                            }

                            if (trade.Ask == maxAsk)
                            {
                                AskSomeBrush = mVolRecolor;
                            }

                            if (trade.Bid != 0)
                            {
                                // Outside gradient mode, only the level with the largest bid gets
                                // a number.
                                if (trade.Bid == maxBid || GradientMode)
                                {
                                    e.Graphics.DrawString(trade.Bid.ToString(CultureInfo.InvariantCulture), boldFont, brushBiD_x, brushforBidRect, stringFormatCenter);
                                }
                            }
                            if (trade.Ask != 0)
                            {
                                if (trade.Ask == maxAsk || GradientMode)
                                {
                                    e.Graphics.DrawString(trade.Ask.ToString(CultureInfo.InvariantCulture), boldFont, AskSomeBrush, AskRightRect, stringFormatCenter);
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion

                #region Отрисовка стакана Рисуем лимитные заявки
                // Order-book volumes are drawn as bars growing leftward from the price scale edge,
                // scaled to the largest volume on either side.
                if (ShowDepth)
                {
                    var ss = new StringFormat();
                    ss.Alignment = StringAlignment.Far;
                    ss.LineAlignment = StringAlignment.Center;

                    // Locks are taken in the order bids then asks, and OnDepthChanged takes each
                    // one separately.
                    lock (bids)
                    {
                        lock (asks)
                        {
                            // One maximum across both sides, so bid and ask bars share a scale.
                            int max_tradeamount = 0;

                            foreach (var e2 in bids)
                            {
                                if (e2.Volume > max_tradeamount)
                                {
                                    max_tradeamount = e2.Volume;
                                }
                            }

                            foreach (var e1 in asks)
                            {
                                if (e1.Volume > max_tradeamount)
                                {
                                    max_tradeamount = e1.Volume;
                                }
                            }

                            // A floor of 1 pixel; text is drawn only when rows are taller than 8
                            // pixels.
                            var rowHeight = Convert.ToInt32(RowHeight);
                            if (rowHeight < 1)
                            {
                                rowHeight = 1;
                            }
                            // The longest depth bar is 15% of the plot width: 745 × 0.15 = 111.75
                            // pixels.
                            var clusterLength = displayRectangle.Width * 0.15;

                            foreach (var bar in bids)
                            {
                                // The bar starts one pixel below its row's top, leaving a gap
                                // between adjacent levels.
                                var barTop = PriceToY(bar.price) + 1;
                                // The distance between adjacent row tops is RowHeight, so the bar
                                // height is RowHeight - 1, with a minimum of 1.
                                var step = Math.Abs(PriceToY(bar.price) - PriceToY(bar.price - 1)) - 1;
                                if (step < 1)
                                {
                                    step = 1;
                                }
                                // For example, volume 50 against a maximum of 200 gives 50 ×
                                // 111.75 / 200 = 27.9, truncated to 27 pixels.
                                var clusterColumnLength = (int)(bar.Volume * clusterLength / max_tradeamount);

                                // The rectangle's right edge sits on the price scale border, and
                                // the volume text is right-aligned inside it.
                                var point = new Rectangle(new Point(LeftSizeXPoint.X - clusterColumnLength, barTop), new Size(clusterColumnLength, step));
                                e.Graphics.FillRectangle((Brush)ColorHelper.GetGradientBrushOpacility(this.BackColor, ColorHelper.To(ColorSettings.AskDepthColor), 0.7, 100), point);

                                // The number is drawn only when the bar is longer than 20 pixels
                                // and rows are taller than 8 pixels.
                                if (rowHeight > 8 && clusterColumnLength > 20)
                                {
                                    e.Graphics.DrawString(bar.Volume.ToString(CultureInfo.InvariantCulture), boldFont, whitebrush, point, ss);
                                }
                            }
                            // The second side is drawn with the same geometry in the other depth
                            // colour.
                            foreach (var bid in asks)
                            {
                                var bidTop = PriceToY(bid.price) + 1;
                                var step = Math.Abs(PriceToY(bid.price) - PriceToY(bid.price - 1)) - 1;
                                if (step < 1)
                                {
                                    step = 1;
                                }
                                var clusterColumnLength = (int)(bid.Volume * clusterLength / max_tradeamount);

                                var point = new Rectangle(new Point(LeftSizeXPoint.X - clusterColumnLength, bidTop), new Size(clusterColumnLength, step));
                                e.Graphics.FillRectangle((Brush)ColorHelper.GetGradientBrushOpacility(this.BackColor, ColorHelper.To(ColorSettings.BidDepthColor), 0.7, 100), point);

                                if (rowHeight > 8 && clusterColumnLength > 20)
                                {
                                    e.Graphics.DrawString(bid.Volume.ToString(CultureInfo.InvariantCulture), boldFont, whitebrush, point, ss);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Курсор времени и цены
                // Highlights the hovered column and row with translucent white and shows the
                // hovered trade's local time in the time scale.
                if (ShowTimeCursor)
                {
                    // The column x position uses the same formula as the bar passes, so the
                    // highlight lines up with the hovered bar.
                    int cursorX = LeftSizeXPoint.X - (selectedItemNum + 1) * BarWidth - DrawWindow_DrawingOffset_X;
                    int cursorY = GetCursorRowY();
                    // The time label is drawn only when the hovered column holds a real trade.
                    int hoveredIndex = NTWindowCurrentCandle - selectedItemNum;
                    var rect = new Rectangle(new Point(cursorX, 0), new Size(BarWidth, antherSizeForFinPic.Y));
                    var rowRect = new Rectangle(new Point(0, cursorY), new Size(Width, RowHeight));
                    // The time box is 140 + BarWidth wide and starts 70 pixels left of the column,
                    // which centres it on the column.
                    var rect1 = new Rectangle(new Point(cursorX - 70, antherSizeForFinPic.Y), new Size(140 + BarWidth, LowerDateBlockSize));

                    Color col = Color.White;
                    var cursorColor = Color.FromArgb(30, col.R, col.G, col.B);
                    Brush lightBrush = new SolidBrush(cursorColor);
                    // The column highlight is skipped when the hovered column starts within 10
                    // pixels of the price scale.
                    if (cursorX < LeftSizeXPoint.X - 10)
                    {
                        e.Graphics.FillRectangle(lightBrush, rect);
                    }

                    e.Graphics.FillRectangle(lightBrush, rowRect);
                    if (hoveredIndex >= 0 && hoveredIndex < Trades.Count())
                        e.Graphics.DrawString(Trades[hoveredIndex].Time.AddHours((double)instrument.TimeZoneOffset).ToString(CultureInfo.InvariantCulture), boldFont, whitebrush, rect1, stringFormatCenter);
                }
                #endregion
                // The return button appears only when the rightmost column is not the newest
                // trade; its hit area is handled in OnMouseClick.
                if (NTWindowCurrentCandle != Trades.Count - 1)
                {
                    #region Кнопка сброса - вернуться к последнему кластеру на графике

                    // Отрисовка треугольника
                    var points = new Point[3];
                    // A right-pointing triangle 10 pixels wide at x = plotWidth - 30, followed by
                    // a thin bar at plotWidth - 17, both between y 5 and 25.
                    points[0] = new Point(displayRectangle.Width - 30, 5);
                    points[1] = new Point((displayRectangle.Width - 30) + 10, 15);
                    points[2] = new Point(displayRectangle.Width - 30, 25);

                    var personalColor = new Pen(ColorHelper.InvertAColour(ColorSettings.BackGround));
                    e.Graphics.DrawPolygon(personalColor, points);

                    // Отрисовка прямоугольника
                    e.Graphics.DrawRectangle(personalColor, new Rectangle(new Point(displayRectangle.Width - 17, 5), new Size(2, 20)));

                    #endregion
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }

            // Reached after normal completion and after a logged exception, so RequestRedraw
            // accepts requests again.
            IsRedrawingNow = false;
        }
    }

    /// <summary>
    /// Верхняя координата ячейки цены
    /// </summary>
    private int PriceToY(int price)
    {
        // Top y of a price level's row: bottom 100, price 105, height 400 and RowHeight 13 give
        // row 5 and y = 400 - 78 = 322.
        int row = price - settingLowPrice;
        int y = displayRectangle.Height - RowHeight * (row + 1);
        return y;
    }

    /// <summary>
    /// Верхняя координата строки под курсором
    /// </summary>
    private int GetCursorRowY()
    {
        // Top y of the hovered row, by the same formula as PriceToY.
        var bottomRight = new Point(displayRectangle.Width, displayRectangle.Height);
        return bottomRight.Y - RowHeight * (selectedRow + 1);
    }

    /// <summary>
    /// Подбирает размер шрифта под ячейку
    /// </summary>
    private Font GetFittingFont(Rectangle rect, int textLength)
    {
        // Pixel size starts at the row height minus one and is capped by the width: for a 25×13
        // cell, a 5-character text gives 25 / 2.8 ≈ 8.93, which rounds to 9, and 3 characters give
        // 25 / 2.3 ≈ 10.87, which rounds to 11.
        int size = rect.Height - 1;
        if (textLength > 3)
        {
            // Texts longer than 3 characters use the tighter width ratio.
            if (size > rect.Width / 2.8)
            {
                size = Convert.ToInt32(rect.Width / 2.8);
            }
        }
        else if (size > rect.Width / 2.3)
        {
            size = Convert.ToInt32(rect.Width / 2.3);
        }
        // The size never goes below 2 pixels.
        if (size < 2)
        {
            size = 2;
        }
        // A new Font is created on every call.
        return new Font(boldFont.FontFamily, size, FontStyle.Regular, GraphicsUnit.Pixel, (byte)204);
    }
    #endregion Отрисовка

    /// <summary>
    /// Resizing repaints without throttling; OnPaint recomputes the geometry from the new size.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        RequestRedraw(false);
        base.OnResize(e);
    }

    /// <summary>
    /// Центрирует сетку цен по видимым сделкам
    /// </summary>
    private void CenterOnVisibleTrades()
    {
        // Sets settingLowPrice so that the price range of the trades in the visible columns sits
        // vertically centred. It recomputes the plot geometry itself because it can run before any
        // paint.
        try
        {
            // The same plot and column calculation as in OnPaint, using the current control size.
            displayRectangle = new Rectangle(new Point(0, 0), new Size(this.Width - RightDepthAreaSize, this.Height - LowerDateBlockSize));
            colHorizontalAmount = Math.Ceiling(Convert.ToDouble(displayRectangle.Width / BarWidth));
            firstVisibleCandle = Convert.ToInt32(NTWindowCurrentCandle - colHorizontalAmount);

            // Zero counts as "not yet set" for both the low and the high.
            int low = 0;
            int high = 0;
            // Scans from the rightmost trade down to firstVisibleCandle inclusive, which is one
            // more index than there are columns, and skips indexes outside Trades.
            for (int i = NTWindowCurrentCandle; i >= firstVisibleCandle; i--)
            {
                if (i >= 0 && i <= Trades.Count - 1)
                {
                    // With no trades in range, low and high stay 0 and the grid centres on level
                    // 0.
                    if (Trades[i].Minprice < low || low == 0)
                    {
                        low = Trades[i].Minprice;
                    }
                    if (Trades[i].Maxprice > high || high == 0)
                    {
                        high = Trades[i].Maxprice;
                    }
                }
            }

            // With height 400, RowHeight 13, low 100 and high 110: the range is 130 pixels, top =
            // 200 + 65 = 265, offset = (400 - 265) / 13 = 10.38, which rounds to 10, so
            // settingLowPrice becomes 90.
            double rangeHeight = RowHeight * (high - low);
            double top = displayRectangle.Height / 2d + rangeHeight / 2d;
            int offset = Convert.ToInt32((displayRectangle.Height - top) / RowHeight);
            // The lowest traded price then sits offset rows above the bottom, which places the
            // range in the middle of the plot.
            settingLowPrice = low - offset;
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }
}
