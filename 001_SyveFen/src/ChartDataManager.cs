/*
 * Keeps the state behind one chart: a candle list built by a pluggable candle creator, indicator
 * panels, user drawing objects, selection markers and running maxima used to scale cluster
 * histograms. Data arrives from an instrument's tick, big-trade and histogram events or from a
 * live spread source. Ticks are passed to the candle creator and folded into the histogram and
 * selection candles, and each batch ends with a change notification. Listeners register through
 * Add/Remove handler methods that swap multicast delegates with compare-and-swap. Instrument or
 * LiveSource and a candle creator must be set before loading or streaming, because the tick paths
 * and price accessors dereference them.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using MoreLinq;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using OBVENO.Strategies;
using OBVENO.Types;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using ChartWindows;

// ReSharper disable once CheckNamespace
public sealed partial class ChartDataManager
{
    /// <summary>
    /// Formatted price of the most recent tick. It is rewritten after every non-empty tick batch
    /// and stays empty until the first one arrives.
    /// </summary>
    public string LastPriceText = string.Empty;

    /// <summary>
    /// Sum of the candles between the start and end markers. UpdateSelection rebuilds it, and new
    /// ticks extend it while IsTrackingLast holds and the price interval is Visible.
    /// </summary>
    public Candle SelectionCandle = new Candle(DateTime.Now);

    /// <summary>
    /// True when only the start marker is visible. The selection then runs to the newest candle, so
    /// incoming ticks must also be added to SelectionCandle.
    /// </summary>
    public bool IsTrackingLast;

    /// <summary>
    /// Receives the newest candle index and whether the view's last-candle setting lies within five
    /// candles of the end; changed only through the compare-and-swap Add/Remove methods.
    /// </summary>
    private Action<int, bool> lastCandleChanged;
    /// <summary>
    /// Left edge of the selection; its Pos is a candle index. ClearPanels and CleanupDrawingObjects
    /// dereference both markers, so the markers must be assigned before either is called.
    /// </summary>
    public ToggleVerticalLine StartMarker;

    public ToggleVerticalLine EndMarker;

    /// <summary>
    /// Close of the newest candle in integer tick units. CheckVisibleBounds compares it against the
    /// gridStep/labelStep price window.
    /// </summary>
    public int LastClose;

    /// <summary>
    /// Candle index pair Firspos/Secondpos, with -1 meaning unset, plus their begin times.
    /// UpdateVisibleRange publishes the times to linked windows.
    /// </summary>
    public HistoryDiapason VisibleRange = new HistoryDiapason();

    /// <summary>
    /// Indicator panels, guarded by lock(Panels) in most methods. List order matters:
    /// AssignObjectPanels stores each owner's index as a drawing's PanelID, and InsertPanel puts a
    /// panel first.
    /// </summary>
    public List<IPanel> Panels = new List<IPanel>();

    /// <summary>
    /// User drawings. Objects with a null Owner belong to the price area; the others are deleted
    /// together with their owning panel. Methods here touch this list without a lock.
    /// </summary>
    public List<DrawingObject> DrawingObjects = new List<DrawingObject>();

    /// <summary>
    /// Receives the first and last visible times and whether the range touches the newest candle.
    /// </summary>
    private Action<DateTime, DateTime, bool> visibleRangeChanged;

    /// <summary>
    /// Redraw notifications, tagged with which aspect of the chart changed.
    /// </summary>
    private Action<ChartControl.ChartChangedArgs> chartChanged;

    /// <summary>
    /// Shared chart settings. The constructor subscribes to their PropertyChanged, and several
    /// methods write back into them (gridStep and the last-candle index).
    /// </summary>
    private readonly TimeAndSalesSettings settings;

    /// <summary>
    /// Turns ticks into candles; CreateCandleCreator picks its concrete type from the chart period.
    /// LoadCandles points Candles at its RawCandles, so the visible list grows as ticks are added.
    /// </summary>
    public CandleCreator CandleCreator;

    /// <summary>
    /// Spread source. When non-null, it takes precedence over Instrument for prices, tick size,
    /// digits, start time and time zone.
    /// </summary>
    public SpreadCalculator LiveSource;

    /// <summary>
    /// When set, LoadCandles skips the tick replay after the last loaded candle. FindCandleIndex
    /// then also rejects times more than a minute past the last candle.
    /// </summary>
    public bool IsHistoryOnly;

    /// <summary>
    /// Time of the last processed tick. A default value (year 1) means no tick yet, and OnNewTicks
    /// uses this to skip the session check on the very first tick.
    /// </summary>
    public DateTime LastTickTime;

    public bool IsInitialized;

    /// <summary>
    /// Instrument candle for the chosen price interval, scaled when ChartScale is not 1. For day,
    /// week, month and quarter intervals it is extended tick by tick.
    /// </summary>
    public Candle HistogramCandle = new Candle();

    private AllPriceInterval priceInterval = AllPriceInterval.CurrentDay;

    /// <summary>
    /// Backing list for Candles. After LoadCandles it is the candle creator's own RawCandles list.
    /// </summary>
    private List<Candle> candles = new List<Candle>();

    public PressedCrossHair CrossHair;

    /// <summary>
    /// Static, so it is shared by every instance; acts as a drawing clipboard. Together with
    /// savedInstrument it limits restores to a chart showing the same instrument.
    /// </summary>
    private static List<DrawingObject> savedObjects = new List<DrawingObject>();

    private static Instrument2 savedInstrument;

    /// <summary>
    /// Clone snapshot taken before each destructive drawing edit. Every backup overwrites the
    /// previous one, and RestoreBackupObjects brings it back as a single-level undo.
    /// </summary>
    private readonly List<DrawingObject> backupObjects = new List<DrawingObject>();

    /// <summary>
    /// Running per-level maxima across candles. ResetMaxLevels sets them to 1, and UpdateMaxLevels
    /// only raises them. The two delta maxima hold absolute values.
    /// </summary>
    private int maxVolume, maxBid, maxAsk, maxNegativeDelta, maxPositiveDelta, maxTickCount;

    private uint maxTime;

    private Instrument2 instrument;

    /// <summary>
    /// Stores the settings and reacts to their changes. One property name reloads the histogram
    /// candle for the current interval. Another rebuilds all cluster maxima when the histogram is
    /// proportional over all bars. Every change raises a VisualParameters redraw. Names are matched
    /// with Contains, so any property whose name includes the looked-up text triggers the branch.
    /// </summary>
    public ChartDataManager(TimeAndSalesSettings chartSettings)
    {
        settings = chartSettings;
        settings.PropertyChanged += (sender, args) =>
        {
            if (args.PropertyName.Contains(ResourceStrings.LookupString(-1879445665)))
            {
                UpdatePriceInterval(GetPriceInterval());
            }

            if (args.PropertyName.Contains(ResourceStrings.LookupString(-1879445693)) && settings.ClusterSettings.ProportionalHistogram &&
                settings.ClusterSettings.ProportionByAllBars)
            {
                RecalculateAllClusters();
            }

            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.VisualParameters);
        };
    }

    /// <summary>
    /// Reads the current delegate, builds the combined one, and installs it only if the field still
    /// holds what was read; otherwise it retries with the newer value. Concurrent adds are
    /// therefore not lost, and no lock is needed.
    /// </summary>
    public void AddLastCandleHandler(Action<int, bool> handler)
    {
        Action<int, bool> action = lastCandleChanged;
        Action<int, bool> action2;
        do
        {
            action2 = action;
            Action<int, bool> value = (Action<int, bool>) Delegate.Combine(action2, handler);
            action = Interlocked.CompareExchange(ref lastCandleChanged, value, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Delegate.Remove drops the last matching entry. If the handler was never added, the delegate
    /// is unchanged, the exchange succeeds and the loop ends after one pass.
    /// </summary>
    public void RemoveLastCandleHandler(Action<int, bool> handler)
    {
        Action<int, bool> action = lastCandleChanged;
        Action<int, bool> action2;
        do
        {
            action2 = action;
            Action<int, bool> value = (Action<int, bool>) Delegate.Remove(action2, handler);
            action = Interlocked.CompareExchange(ref lastCandleChanged, value, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Same compare-and-swap pattern as AddLastCandleHandler, applied to visible-range listeners.
    /// </summary>
    public void AddVisibleRangeHandler(Action<DateTime, DateTime, bool> handler)
    {
        Action<DateTime, DateTime, bool> action = visibleRangeChanged;
        Action<DateTime, DateTime, bool> action2;
        do
        {
            action2 = action;
            Action<DateTime, DateTime, bool> value =
                (Action<DateTime, DateTime, bool>) Delegate.Combine(action2, handler);
            action = Interlocked.CompareExchange(ref visibleRangeChanged, value, action2);
        } while (action != action2);
    }

    public void RemoveVisibleRangeHandler(Action<DateTime, DateTime, bool> handler)
    {
        Action<DateTime, DateTime, bool> action = visibleRangeChanged;
        Action<DateTime, DateTime, bool> action2;
        do
        {
            action2 = action;
            Action<DateTime, DateTime, bool> value =
                (Action<DateTime, DateTime, bool>) Delegate.Remove(action2, handler);
            action = Interlocked.CompareExchange(ref visibleRangeChanged, value, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Same compare-and-swap pattern, for redraw listeners. RemoveChartChangedHandler below mirrors
    /// it with Delegate.Remove.
    /// </summary>
    public void AddChartChangedHandler(Action<ChartControl.ChartChangedArgs> handler)
    {
        Action<ChartControl.ChartChangedArgs> action = chartChanged;
        Action<ChartControl.ChartChangedArgs> action2;
        do
        {
            action2 = action;
            Action<ChartControl.ChartChangedArgs> value =
                (Action<ChartControl.ChartChangedArgs>) Delegate.Combine(action2, handler);
            action = Interlocked.CompareExchange(ref chartChanged, value, action2);
        } while (action != action2);
    }

    public void RemoveChartChangedHandler(Action<ChartControl.ChartChangedArgs> handler)
    {
        Action<ChartControl.ChartChangedArgs> action = chartChanged;
        Action<ChartControl.ChartChangedArgs> action2;
        do
        {
            action2 = action;
            Action<ChartControl.ChartChangedArgs> value =
                (Action<ChartControl.ChartChangedArgs>) Delegate.Remove(action2, handler);
            action = Interlocked.CompareExchange(ref chartChanged, value, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Largest per-level volume seen since the last ResetMaxLevels; at least 1 once a reset has
    /// run.
    /// </summary>
    public int GetMaxVolume()
    {
        return maxVolume;
    }

    /// <summary>
    /// The private setters are called only from ResetMaxLevels and UpdateMaxLevels.
    /// </summary>
    private void SetMaxVolume(int value)
    {
        maxVolume = value;
    }

    public int GetMaxBid()
    {
        return maxBid;
    }

    private void SetMaxBid(int value)
    {
        maxBid = value;
    }

    public int GetMaxAsk()
    {
        return maxAsk;
    }

    private void SetMaxAsk(int value)
    {
        maxAsk = value;
    }

    /// <summary>
    /// Stored as an absolute value, so it compares directly with the positive maximum.
    /// </summary>
    public int GetMaxNegativeDelta()
    {
        return maxNegativeDelta;
    }

    private void SetMaxNegativeDelta(int value)
    {
        maxNegativeDelta = value;
    }

    public int GetMaxPositiveDelta()
    {
        return maxPositiveDelta;
    }

    private void SetMaxPositiveDelta(int value)
    {
        maxPositiveDelta = value;
    }

    public int GetMaxTickCount()
    {
        return maxTickCount;
    }

    private void SetMaxTickCount(int value)
    {
        maxTickCount = value;
    }

    /// <summary>
    /// Largest per-level time value; it is unsigned, matching the Time field of candle levels.
    /// </summary>
    public uint GetMaxTime()
    {
        return maxTime;
    }

    private void SetMaxTime(uint value)
    {
        maxTime = value;
    }

    /// <summary>
    /// Uses the live source's last long price first, converting ticks to a price with its tick
    /// size. Otherwise it uses the instrument depth's best ask. An empty ask side, or any exception
    /// such as a null Instrument, yields 0.
    /// </summary>
    public decimal Ask
    {
        get
        {
            try
            {
                if (HasLiveSource())
                {
                    return LiveSource.LastLongPrice * (decimal) LiveSource.TickSize;
                }

                if (Instrument.Depth.BestAsk() != null)
                {
                    return (decimal) Instrument.Depth.BestAsk().price * (decimal) Instrument.TickSize;
                }
            }
            catch
            {
            }

            return new decimal(0);
        }
    }

    /// <summary>
    /// Mirror of Ask: the live source's last short price, otherwise the best bid from depth, and 0
    /// on an empty side or any exception.
    /// </summary>
    public decimal Bid
    {
        get
        {
            try
            {
                if (HasLiveSource())
                {
                    return LiveSource.LastShortPrice * (decimal) LiveSource.TickSize;
                }

                if (Instrument.Depth.BestBid() != null)
                {
                    return (decimal) Instrument.Depth.BestBid().price * (decimal) Instrument.TickSize;
                }
            }
            catch
            {
            }

            return new decimal(0);
        }
    }

    /// <summary>
    /// Last trade time of the live source if present, otherwise the instrument's last tick time.
    /// Instrument must be set when there is no live source.
    /// </summary>
    public DateTime GetStartTime()
    {
        if (!HasLiveSource())
        {
            return Instrument.LastTickTime;
        }

        return LiveSource.LastTradeTime;
    }

    /// <summary>
    /// Number of price decimals from whichever source is active: the live source's PriceScale or
    /// the instrument's decimals.
    /// </summary>
    public int GetPriceDigits()
    {
        if (!HasLiveSource())
        {
            return Instrument.GetDecimals();
        }

        return LiveSource.PriceScale;
    }

    /// <summary>
    /// Live-source data is treated as offset 0; only instrument data carries a time zone offset.
    /// </summary>
    public int TimeZone
    {
        get
        {
            if (!HasLiveSource())
            {
                return Instrument.TimeZoneOffset;
            }

            return 0;
        }
    }

    public Instrument2 Instrument
    {
        get { return instrument; }
        set { instrument = value; }
    }

    public bool HasLiveSource()
    {
        return LiveSource != null;
    }

    public AllPriceInterval GetPriceInterval()
    {
        return priceInterval;
    }

    /// <summary>
    /// Stores the interval first, even with no instrument. It then replaces HistogramCandle with a
    /// copy of the instrument's aggregate candle for that interval. Intervals with no branch, such
    /// as Visible, keep the current HistogramCandle. When ChartScale is not 1, the result is passed
    /// through ScaleIt with ScaleByLowerValue.
    /// </summary>
    public void UpdatePriceInterval(AllPriceInterval value)
    {
        priceInterval = value;
        if (Instrument == null)
        {
            return;
        }

        if (priceInterval == AllPriceInterval.CurrentDay)
        {
            HistogramCandle = CopyCandle(Instrument.CurrentCandle);
        }

        if (priceInterval == AllPriceInterval.CurrentWeek)
        {
            HistogramCandle = CopyCandle(Instrument.GetCurrentWeekCandle());
        }

        if (priceInterval == AllPriceInterval.CurrentMonth)
        {
            HistogramCandle = CopyCandle(Instrument.GetCurrentMonthCandle());
        }

        if (priceInterval == AllPriceInterval.Quarter)
        {
            HistogramCandle = CopyCandle(Instrument.GetCurrentQuarterCandle());
        }

        if (priceInterval == AllPriceInterval.Year)
        {
            HistogramCandle = CopyCandle(Instrument.GetCurrentYearCandle());
        }

        if (priceInterval == AllPriceInterval.Contract)
        {
            HistogramCandle = CopyCandle(Instrument.GetContractCandle());
        }

        if (priceInterval == AllPriceInterval.Custom)
        {
            HistogramCandle = CopyCandle(Instrument.GetCustomCandle());
        }

        if (settings.ChartScale != 1)
        {
            HistogramCandle = HistogramCandle.ScaleIt(settings.ChartScale, settings.ScaleByLowerValue);
        }
    }

    public List<Candle> Candles
    {
        get { return candles; }
        set { candles = value; }
    }

    /// <summary>
    /// Hooks OnPanelChanging before adding the panel, so indicator moves on any added panel
    /// reorganise the list.
    /// </summary>
    public void AddPanel(IPanel value)
    {
        lock (Panels)
        {
            value.OnChangingPanel += OnPanelChanging;
            Panels.Add(value);
        }
    }

    /// <summary>
    /// First drops every empty panel, and removes its id from the indicator's data-provider list
    /// unless the id is the first reserved one. It then places the indicator. A non-reserved panel
    /// name joins an existing panel with that id, and nothing happens if no such panel exists. A
    /// reserved name creates a new panel: either one with that reserved id, or a numbered one. A
    /// Panels redraw follows in every case.
    /// </summary>
    private void OnPanelChanging(Indicator indicator)
    {
        lock (Panels)
        {
            // ToList copies the matches, so RemovePanel can change Panels during the loop.
            // RemovePanel locks Panels again, which works because Monitor locks are reentrant on
            // the same thread.
            foreach (IPanel item in Panels.Where(e => e.IsEmpty).ToList())
            {
                RemovePanel(item);
                lock (indicator.DataProvider.Panels)
                {
                    if (item.Id != ResourceStrings.LookupString(-1879445608) && indicator.DataProvider.Panels.Contains(item.Id))
                    {
                        indicator.DataProvider.Panels.Remove(item.Id);
                    }
                }
            }
        }

        if (indicator.Panel != ResourceStrings.LookupString(-1879445608) && indicator.Panel != ResourceStrings.LookupString(-1879445620))
        {
            IPanel panel = Panels.FirstOrDefault(e => e.Id == indicator.Panel);
            if (panel != null && !panel.ContainsIndicator(indicator))
            {
                panel.AddIndicator(indicator);
            }
        }
        else
        {
            IndicatorPanel panel;
            if (indicator.Panel == ResourceStrings.LookupString(-1879445608))
            {
                panel = new IndicatorPanel(ResourceStrings.LookupString(-1879445608));
            }
            else
            {
                // The new numeric id is one above the largest numeric id present. For example, ids
                // "1", "3" and "main" give num 3 and a new panel "4". Non-numeric ids throw in
                // Convert.ToInt32 and are skipped.
                int num = 0;
                lock (Panels)
                {
                    foreach (IPanel item in Panels)
                    {
                        try
                        {
                            int num2 = Convert.ToInt32(item.Id);
                            if (num2 > num)
                            {
                                num = num2;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                num++;
                panel = new IndicatorPanel
                {
                    Id = num.ToString()
                };
            }

            // Registers the panel id with the indicator's data provider, once only.
            if (!indicator.DataProvider.Panels.Contains(panel.Id))
            {
                indicator.DataProvider.Panels.Add(panel.Id);
            }

            indicator.Panel = panel.Id;
            panel.AddIndicator(indicator);
            // AddPanel also subscribes the new panel to OnPanelChanging.
            AddPanel(panel);
        }

        chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.Panels);
    }

    /// <summary>
    /// Renumbers panels 1, 2, 3… in the order of a default string sort of their ids. Empty and
    /// first-reserved ids are skipped. Because the sort is textual, ids "1", "10" and "2" sort as
    /// "1", "10", "2" and become "1", "2", "3".
    /// </summary>
    public void RenumberPanels()
    {
        lock (Panels)
        {
            List<IPanel> list = Panels
                .Where(e => e.Id != string.Empty && e.Id != ResourceStrings.LookupString(-1879445608))
                .OrderBy(e => e.Id).ToList();
            int num = 0;
            foreach (IPanel item in list)
            {
                num++;
                if (item.Id != num.ToString())
                {
                    item.Id = num.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Puts the panel first without subscribing OnPanelChanging, unlike AddPanel.
    /// </summary>
    public void InsertPanel(IPanel value)
    {
        lock (Panels)
        {
            Panels.Insert(0, value);
        }
    }

    /// <summary>
    /// Delete runs even when the panel was not in the list. Remaining panels are told to drop
    /// references to its id, then every drawing owned by it is deleted and removed.
    /// </summary>
    public void RemovePanel(IPanel value)
    {
        lock (Panels)
        {
            if (Panels.Contains(value))
            {
                Panels.Remove(value);
            }

            value.Delete();
            foreach (IPanel current in Panels)
            {
                current.RemovePanelId(value.Id);
            }

            // Delete is called on each owned drawing before RemoveAll takes it out of the list, so
            // no owned object leaves without its Delete call.
            this.DrawingObjects.Where(e => e.Owner == value).ForEach(delegate(DrawingObject e) { e.Delete(); });
            this.DrawingObjects.RemoveAll(e => e.Owner == value);
        }
    }

    /// <summary>
    /// Hides both markers outside the try, so null markers fail here. An exception inside the loop
    /// is swallowed before Panels.Clear, which leaves the remaining panels in place.
    /// </summary>
    public void ClearPanels()
    {
        EndMarker.IsVisible = (StartMarker.IsVisible = false);
        try
        {
            lock (Panels)
            {
                foreach (IPanel current in this.Panels)
                {
                    current.Delete();
                    this.DrawingObjects.Where(e => e.Owner == current).ForEach(delegate(DrawingObject e) { e.Delete(); });
                    this.DrawingObjects.RemoveAll(e => e.Owner == current);
                }

                Panels.Clear();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sums the heights of panels drawn below the price area: not overlaid and visible at the
    /// bottom. For non-cluster bar types, only panels with ShowDigits count. With heights 80 and 60
    /// where the second lacks ShowDigits, a non-cluster chart gets 80.
    /// </summary>
    public int GetPanelsHeight(BarsType barsType)
    {
        int num = 0;
        lock (Panels)
        {
            foreach (IPanel current in Panels)
            {
                if (!current.OverlayOnPrice && current.IsVisibleAtBottomPanels)
                {
                    if (barsType == BarsType.Clusters || current.ShowDigits)
                    {
                        num += current.Height;
                    }
                }
            }
        }

        return num;
    }

    /// <summary>
    /// For each owned drawing whose owner is still in Panels, it records the owner's list index.
    /// Drawings with a missing owner keep their old PanelID. Panels is read here without its lock,
    /// and errors are logged.
    /// </summary>
    public void AssignObjectPanels()
    {
        try
        {
            foreach (DrawingObject current in DrawingObjects)
            {
                if (current.Owner != null)
                {
                    IPanel panel = Panels.FirstOrDefault(e => e == current.Owner);
                    if (panel == null)
                    {
                        continue;
                    }

                    int num = Panels.IndexOf(panel);
                    current.IsObjectInPanel = true;
                    current.PanelID = num;
                }
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445635), ex);
        }
    }

    /// <summary>
    /// Returns the first non-overlay panel whose vertical span from Point.Y to Point.Y + Height
    /// contains y, both ends inclusive, or null. A panel at Y 400 with height 100 matches 400
    /// through 500. At 500, an adjacent panel starting there only wins if it comes earlier in the
    /// list.
    /// </summary>
    public IPanel FindPanelAt(int y, BarsType barsType)
    {
        IPanel result;
        lock (Panels)
        {
            result = Panels.FirstOrDefault(delegate(IPanel e)
            {
                if (barsType == BarsType.Clusters || e.ShowDigits)
                {
                    if (!e.OverlayOnPrice)
                    {
                        if (y >= e.Point.Y)
                        {
                            if (y <= e.Point.Y + e.Height)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            });
        }

        return result;
    }

    /// <summary>
    /// Requires a non-empty candle list. Inside the range, it finds the candle whose begin time is
    /// at or before dt with the next one after. Outside, it extrapolates with the average candle
    /// duration in whole seconds. For 100 candles summing 6000 s, num is 60. A dt 300 s past the
    /// last begin gives 99 + 5 = 104. A dt 90 s before the first gives Convert.ToInt32(1.5) = 2, so
    /// the result is -2.
    /// </summary>
    public int GetCandleIndexByTime(DateTime dt)
    {
        if (dt > Candles[Candles.Count - 1].BeginTime || dt < Candles[0].BeginTime)
        {
            // Durations are summed as LastTime minus BeginTime. They can total zero when every
            // candle starts and ends at the same instant.
            TimeSpan timeSpan = default(TimeSpan);
            TimeSpan timeSpan2 =
                Candles.Aggregate(timeSpan, (current, e) => current + (e.LastTime - e.BeginTime));
            try
            {
                // The fallback span runs from the first candle's begin to the last candle's
                // LastTime.
                if (Math.Abs(timeSpan2.TotalSeconds - 0.0) < 1E-09)
                {
                    timeSpan2 = Candles[Candles.Count - 1].LastTime - Candles[0].BeginTime;
                }
            }
            catch
            {
            }

            // Integer division; if the summed span is still under Count seconds, num is raised to 1
            // so the following division stays finite.
            int num = Math.Max(1, (int) timeSpan2.TotalSeconds / Candles.Count);
            if (dt > Candles[Candles.Count - 1].BeginTime)
            {
                double totalSeconds = (dt - Candles[Candles.Count - 1].BeginTime).TotalSeconds;
                int num2 = Convert.ToInt32(totalSeconds / num);
                return Candles.Count - 1 + num2;
            }

            double totalSeconds2 = (Candles[0].BeginTime - dt).TotalSeconds;
            int num3 = Convert.ToInt32(totalSeconds2 / num);
            return -num3;
        }

        // An exact hit on the newest candle's begin time is handled first, because the backward
        // scan below only tests pairs.
        if (Candles[Candles.Count - 1].BeginTime == dt)
        {
            return Candles.Count - 1;
        }

        // Scans pairs from the end. The final return of 0 is reached only when no pair brackets
        // dt, for example when begin times are out of order.
        for (int i = Candles.Count - 2; i >= 0; i--)
        {
            if (Candles[i].BeginTime <= dt && Candles[i + 1].BeginTime > dt)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the last candle whose begin time is at or before dt, or -1 if dt precedes every
    /// candle. In history-only mode it also returns -1 for times more than one minute past the last
    /// candle's LastTime. On an empty list, the history-only check throws and the catch returns -1.
    /// Unlike GetCandleIndexByTime, it never extrapolates.
    /// </summary>
    public int FindCandleIndex(DateTime dt)
    {
        try
        {
            if (IsHistoryOnly)
            {
                if (dt > Candles[Candles.Count - 1].LastTime.AddMinutes(1.0))
                {
                    return -1;
                }
            }

            for (int num = Candles.Count - 1; num >= 0; num--)
            {
                Candle candle = Candles[num];
                if (dt >= candle.BeginTime)
                {
                    return num;
                }
            }
        }
        catch (Exception)
        {
        }

        return -1;
    }

    /// <summary>
    /// Builds a fresh Candle and fills it through InsertCandle, so HistogramCandle is a separate
    /// object from the instrument's candle.
    /// </summary>
    private Candle CopyCandle(Candle candle)
    {
        Candle candle2 = new Candle();
        candle2.InsertCandle(candle);
        return candle2;
    }

    /// <summary>
    /// The price step is tick size times ChartScale, taken from the live source or the instrument;
    /// tick 0.25 with scale 4 gives 1.00. The builder is chosen by chart period. A timeFrame of -1
    /// selects the minute builder with timeFrameMinutes. The OrderFlow and CumulativeTrades
    /// builders receive no instrument. A period with no branch keeps whatever CandleCreator held
    /// before.
    /// </summary>
    public void CreateCandleCreator()
    {
        decimal num;
        if (HasLiveSource())
        {
            num = (decimal) LiveSource.TickSize * (decimal) settings.ChartScale;
        }
        else
        {
            num = (decimal) Instrument.TickSize * (decimal) settings.ChartScale;
        }

        if (settings.chartPeriod == ChartPeriod.TimeFrame)
        {
            if ((int) settings.timeFrame != -1)
            {
                CandleCreator = new TimeFrameCandleCreator(settings.timeFrame, num, Instrument);
            }
            else
            {
                CandleCreator = new MinuteCandleBuilder(settings.timeFrameMinutes, num, Instrument);
            }
        }
        else if (settings.chartPeriod == ChartPeriod.Tick)
        {
            CandleCreator = new TickCountCandleBuilder(settings.tickPeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.RangeX)
        {
            CandleCreator = new TickCandleBuilder(settings.rangePeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.RangeXV)
        {
            CandleCreator = new PriceStepCandleBuilder(settings.rangePeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.RangeUS)
        {
            CandleCreator = new CandleAggregator(settings.rangeUsBars, settings.reversalBoxes, settings.reversalStep, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.Range)
        {
            CandleCreator = new RangeBarBuilder(settings.rangePeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.RangeZ)
        {
            CandleCreator = new PointAndFigureCandleBuilder(settings.rangePeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.Volume)
        {
            CandleCreator = new VolumeCandleBuilder(settings.volumePeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.Delta)
        {
            CandleCreator = new TickRangeCandleBuilder(settings.deltaPeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.Seconds)
        {
            CandleCreator = new SecondsCandleCreator(settings.secondsPeriod, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.ReversalX)
        {
            CandleCreator = new RenkoCandleBuilder(settings.reversalCount, settings.reversalSize, num, Instrument);
        }
        else if (settings.chartPeriod == ChartPeriod.OrderFlow)
        {
            CandleCreator = new TickCandleBuilder2(settings.orderFlowBars, num);
        }
        else if (settings.chartPeriod == ChartPeriod.CumulativeTrades)
        {
            CandleCreator = new BigTradeCandleBuilder(settings.cumulativeFirst, settings.cumulativeSecond, num);
        }

        // The creator is named after the live source when one exists, otherwise after the
        // instrument.
        CandleCreator.Name = !HasLiveSource() ? Instrument.Name : LiveSource.Name;
    }

    /// <summary>
    /// Copies references to the selected price-area drawings into the static clipboard, together
    /// with the current instrument. Clones are made only at restore time. Any exception leaves the
    /// previous clipboard in place.
    /// </summary>
    public void SaveSelectedObjects()
    {
        try
        {
            savedInstrument = Instrument;
            List<DrawingObject> list = DrawingObjects.Where(e => e.Selected && e.Owner == null).ToList();
            savedObjects = list.GetRange(0, list.Count);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Same as SaveSelectedObjects, but it takes every unowned drawing regardless of selection.
    /// </summary>
    public void SaveUnownedObjects()
    {
        try
        {
            savedInstrument = Instrument;
            List<DrawingObject> list = DrawingObjects.Where(e => e.Owner == null).ToList();
            savedObjects = list.GetRange(0, list.Count);
        }
        catch
        {
        }
    }

    /// <summary>
    /// If any drawing is selected, all are deselected; otherwise all are selected. With one of five
    /// selected, all five end up deselected.
    /// </summary>
    public void ToggleSelection()
    {
        try
        {
            if (DrawingObjects.Any(e => e.Selected))
            {
                DrawingObjects.ForEach(delegate(DrawingObject e) { e.Selected = false; });
            }
            else
            {
                DrawingObjects.ForEach(delegate(DrawingObject e) { e.Selected = true; });
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Takes a backup first, so the restore can be undone, even when nothing ends up restored.
    /// Clones are appended only when the clipboard came from the same instrument by !=. Each clone
    /// is recalculated against the given chart. No redraw is raised here.
    /// </summary>
    public void RestoreDrawingObjects(ChartCore chart)
    {
        try
        {
            BackupDrawingObjects();
            if (savedInstrument != Instrument)
            {
                return;
            }

            foreach (DrawingObject saved in savedObjects)
            {
                DrawingObjects.Add(saved.Clone());
                DrawingObjects[DrawingObjects.Count - 1].Recalculate(chart);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Backs up, calls Delete on every drawing, empties the list and requests a drawing redraw.
    /// </summary>
    public void ClearDrawingObjects()
    {
        try
        {
            BackupDrawingObjects();
            DrawingObjects.ForEach(delegate(DrawingObject e) { e.Delete(); });
            DrawingObjects.Clear();
            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Backs up, then removes selected drawings with RemoveAll. Unlike ClearDrawingObjects, it does
    /// not call Delete on them.
    /// </summary>
    public void RemoveSelectedObjects()
    {
        try
        {
            BackupDrawingObjects();
            DrawingObjects.RemoveAll(delegate(DrawingObject e) { return e.Selected; });
            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Stores a Clone of each drawing, replacing the previous backup. If a Clone call throws, the
    /// backup holds only the objects cloned before it.
    /// </summary>
    public void BackupDrawingObjects()
    {
        try
        {
            backupObjects.Clear();
            foreach (DrawingObject drawing in DrawingObjects)
            {
                backupObjects.Add(drawing.Clone());
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// A CustomHistogramm is refused while a live source is active. The check uses the exact type,
    /// so subclasses pass. Drawings under the cursor are deleted and removed before the backup is
    /// taken. An undo therefore restores the list without both the new object and those cursor
    /// objects. LoadDefault runs after the object is in the list.
    /// </summary>
    public void AddDrawingObject(DrawingObject value)
    {
        try
        {
            if (HasLiveSource() && value.GetType() == typeof(CustomHistogramm))
            {
                return;
            }

            DrawingObjects.Where(e => e.IsUnderCursor).ForEach(delegate(DrawingObject e) { e.Delete(); });
            DrawingObjects.RemoveAll(e => e.IsUnderCursor);
            BackupDrawingObjects();
            DrawingObjects.Add(value);
            value.LoadDefault();
            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Adds clones of the backup rather than the backup objects themselves, so the same backup can
    /// be restored repeatedly.
    /// </summary>
    public void RestoreBackupObjects()
    {
        try
        {
            DrawingObjects.ForEach(delegate(DrawingObject e) { e.Delete(); });
            DrawingObjects.Clear();
            foreach (DrawingObject backup in backupObjects)
            {
                DrawingObjects.Add(backup.Clone());
            }

            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Removes selected drawings, and hides any visible marker that is selected. Hiding a marker
    /// re-runs UpdateSelection, once per marker, so the histogram interval follows the remaining
    /// markers.
    /// </summary>
    public void CleanupDrawingObjects()
    {
        try
        {
            BackupDrawingObjects();
            DrawingObjects.RemoveAll(delegate(DrawingObject e) { return e.Selected; });

            if (StartMarker.IsVisible && StartMarker.Selected)
            {
                StartMarker.Selected = false;
                StartMarker.IsVisible = false;
                UpdateSelection();
            }

            if (EndMarker.IsVisible && EndMarker.Selected)
            {
                EndMarker.IsVisible = false;
                EndMarker.Selected = false;
                UpdateSelection();
            }

            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
        }
        catch
        {
        }
    }

    /// <summary>
    /// AssignObjectPanels runs first so drawing PanelIDs match the current panel order. A Visible
    /// interval is saved as CurrentDay. On any exception the error is logged and an empty template
    /// is returned.
    /// </summary>
    public ChartTemplate CreateTemplate(bool alwaysOnTop, ChartTradingSettings chartTradingSettings)
    {
        AssignObjectPanels();
        try
        {
            ChartTemplate chartTemplate = new ChartTemplate();
            chartTemplate.ScaleByLowerValue = settings.ScaleByLowerValue;
            chartTemplate.ChartScale = settings.ChartScale;
            chartTemplate.ClusterVisualizationType = settings.clusterVisualization;
            chartTemplate.colorsettings = settings.Settings;
            chartTemplate.clusterSettings = settings.ClusterSettings;
            chartTemplate.histogramInterval = (GetPriceInterval() != AllPriceInterval.Visible) ? GetPriceInterval() : AllPriceInterval.CurrentDay;
            chartTemplate.ShowValueArea = settings.showCluster;
            chartTemplate.ShowPoc = settings.showGrid;
            chartTemplate.AlwaysOnTop = alwaysOnTop;
            chartTemplate.PaintingMode = settings.paintingMode;
            chartTemplate.ClusterWidth = settings.candleCount;
            chartTemplate.BarsType = settings.barsType;
            chartTemplate.RowHeight = settings.ВысотаСтрок;
            chartTemplate.ChangeHeightmanualy = settings.showLabels;
            chartTemplate.TradingSettings = chartTradingSettings;
            chartTemplate.typeHistogram = settings.clusterType;
            chartTemplate.ShowHistogram = settings.showBigTrades;
            chartTemplate.ShowingDigital = settings.showVolume;
            chartTemplate.UseOpacility = settings.showDelta;
            chartTemplate.ShowTxtMouse = settings.showImbalance;
            chartTemplate.VisibleCrossHair = settings.autoFit;
            ChartTemplate result;
            // Panel settings are collected under the panel lock, in list order.
            lock (Panels)
            {
                foreach (IPanel current in Panels)
                {
                    chartTemplate.Panels.Add(current.GetSettings());
                }

                result = chartTemplate;
            }

            return result;
        }
        catch (Exception ex)
        {
            LoggerHelper.LogError(this, ex.Message, new object[0]);
        }

        return new ChartTemplate();
    }

    /// <summary>
    /// With a live source, a session changes whenever the day of month differs; for example, 23:59
    /// on the 5th followed by 00:01 on the 6th is a new session. checkHistory only matters for the
    /// instrument path.
    /// </summary>
    public bool IsNewSession(DateTime firsTime, DateTime secondTime, bool checkHistory)
    {
        if (HasLiveSource())
        {
            return firsTime.Day != secondTime.Day;
        }

        return Instrument.IsNewSession(firsTime, secondTime, checkHistory);
    }

    /// <summary>
    /// An external creator overrides the manager's own. The display name comes from the instrument,
    /// then the live source, else stays empty. Each local variable is named after the constructor
    /// parameter that receives its value.
    /// </summary>
    public IndicatorDataProvider CreateDataProvider(CandleCreator externalCreator)
    {
        CandleCreator candleCreator = externalCreator ?? CandleCreator;
        string text = string.Empty;
        if (Instrument != null)
        {
            text = Instrument.Name;
        }
        else if (LiveSource != null)
        {
            text = LiveSource.Name;
        }

        var codes = AppSession.GetFeedClient().Indicators;
        decimal historyBarsCount = (decimal) settings.minPriceStep;
        MarketDataProvider onlineDataProvider = new MarketDataProvider(Instrument);
        string chartPeriod = settings.chartPeriod.ToString();
        string instrumentName = text;
        string customHistogramInterval = settings.periodLabel;
        string format = settings.fontName;
        return new IndicatorDataProvider(candleCreator, codes, historyBarsCount, onlineDataProvider, chartPeriod,
            instrumentName, customHistogramInterval, format);
    }

    /// <summary>
    /// Uses the settings' minPriceStep as the multiplier from ticks to price.
    /// </summary>
    public string FormatPrice(double arg)
    {
        return FormatPrice(arg, settings.minPriceStep);
    }

    /// <summary>
    /// The value is a price in ticks multiplied by the tick size. For instruments whose IsFractional flag is
    /// set, the fractional part is shown in 1/320 units; 101.5 prints its whole part, a separator
    /// and 160. Otherwise the settings' format string is used.
    /// </summary>
    public string FormatPrice(double vol, double tick)
    {
        double num = vol * tick;
        if (!HasLiveSource())
        {
            if (Instrument.IsFractional)
            {
                double num2 = Math.Truncate(num);
                // Truncation rounds toward zero, so a fraction of 0.999 gives 319.68 and prints
                // 319.
                double num3 = Math.Truncate((num - num2) * 320.0);
                string result = Math.Truncate(num).ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879445699) +
                                num3.ToString(ResourceStrings.LookupString(-1879445723), CultureInfo.InvariantCulture);
                return result;
            }
        }

        return string.Format(settings.fontName, num);
    }

    /// <summary>
    /// In linked mode, the index pair becomes times. Equal times are widened by one candle forward,
    /// or backward at the end, and reversed times are swapped. The flag is true when either edge is
    /// the newest candle. Out-of-range indexes throw and nothing is published. With linking off,
    /// the last hour before the newest candle's begin is sent as at-end.
    /// </summary>
    public void UpdateVisibleRange()
    {
        try
        {
            if (settings.linkedWindowsMode != LinkedWindowsMode.Off)
            {
                if (VisibleRange.Firspos != -1 && VisibleRange.Secondpos != -1)
                {
                    VisibleRange.FistTime = Candles[VisibleRange.Firspos].BeginTime;
                    VisibleRange.SecondTime = Candles[VisibleRange.Secondpos].BeginTime;
                    if (VisibleRange.FistTime == VisibleRange.SecondTime)
                    {
                        // With both positions at the last candle, the second cannot move forward,
                        // so the first moves back one candle.
                        if (VisibleRange.Secondpos < Candles.Count - 1)
                        {
                            VisibleRange.SecondTime = Candles[VisibleRange.Secondpos + 1].BeginTime;
                        }
                        else if (VisibleRange.Firspos > 0)
                        {
                            VisibleRange.FistTime = Candles[VisibleRange.Firspos - 1].BeginTime;
                        }
                    }

                    if (VisibleRange.SecondTime < VisibleRange.FistTime)
                    {
                        DateTime fistTime = VisibleRange.FistTime;
                        VisibleRange.FistTime = VisibleRange.SecondTime;
                        VisibleRange.SecondTime = fistTime;
                    }

                    visibleRangeChanged.SafeInvoke(VisibleRange.FistTime, VisibleRange.SecondTime,
                        VisibleRange.Firspos == Candles.Count - 1 || VisibleRange.Secondpos == Candles.Count - 1);
                }
            }
            else
            {
                DateTime dt1 = Candles[Candles.Count - 1].BeginTime.AddHours(-1.0);
                visibleRangeChanged.SafeInvoke(dt1, Candles[Candles.Count - 1].BeginTime, true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// With no marker visible, it returns to the interval configured in settings. Otherwise the
    /// histogram switches to Visible and SelectionCandle is rebuilt from the markers. With only a
    /// start marker, the range runs to the newest candle and tracking is enabled. With only an end
    /// marker, it runs from candle 0. Start 10 with end 4 is swapped, and candles 4 through 10 are
    /// summed.
    /// </summary>
    public void UpdateSelection()
    {
        try
        {
            if (!StartMarker.IsVisible && !EndMarker.IsVisible)
            {
                UpdatePriceInterval(settings.priceInterval);
                return;
            }

            UpdatePriceInterval(AllPriceInterval.Visible);
            SelectionCandle = new Candle();

            if (StartMarker.IsVisible)
            {
                int num;
                if (EndMarker.IsVisible && StartMarker.Pos > EndMarker.Pos)
                {
                    num = EndMarker.Pos;
                    EndMarker.Pos = StartMarker.Pos;
                    StartMarker.Pos = num;
                }
            }

            int num2 = 0;
            int num3 = Candles.Count - 1;
            try
            {
                if (StartMarker.IsVisible)
                {
                    num2 = StartMarker.Pos;
                }

                if (EndMarker.IsVisible)
                {
                    num3 = EndMarker.Pos;
                }

                IsTrackingLast = false;
                if (StartMarker.IsVisible && !EndMarker.IsVisible)
                {
                    num3 = Candles.Count - 1;
                    IsTrackingLast = true;
                }

                for (int i = num2; i <= num3; i++)
                {
                    SelectionCandle.AddCandle(Candles[i]);
                }
            }
            catch (Exception ex)
            {
                // An out-of-range marker position is logged, and the candles summed before it stay
                // in SelectionCandle.
                LoggerHelper.LogDebug(this, ex.Message, new object[0]);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Handlers are passed as method groups. Delegates with the same target and method compare
    /// equal, so UnsubscribeInstrumentEvents removes them.
    /// </summary>
    public void SubscribeInstrumentEvents()
    {
        if (Instrument != null)
        {
            Instrument.AddTicksHandler(OnNewTicks);
            Instrument.AddBigTradesHandler(OnBigTrades);
            Instrument.AddTradeHandler(OnBigTradeUpdate);
            Instrument.AddHistogramHandler(OnHistogramUpdated);
        }
    }

    public void UnsubscribeInstrumentEvents()
    {
        if (Instrument != null)
        {
            Instrument.RemoveTicksHandler(OnNewTicks);
            Instrument.RemoveBigTradesHandler(OnBigTrades);
            Instrument.RemoveTradeHandler(OnBigTradeUpdate);
            Instrument.RemoveHistogramHandler(OnHistogramUpdated);
        }
    }

    /// <summary>
    /// Resets the manager before new data is loaded. It clears panels, detaches OnCandleAdded from
    /// the current creator, detaches instrument events and resets the maxima. The new CandleHandler
    /// wrapper equals the registered one by target and method, so the removal matches. Nothing is
    /// subscribed here.
    /// </summary>
    public void Start()
    {
        try
        {
            ClearPanels();
            try
            {
                if (CandleCreator != null)
                {
                    CandleCreator.RemoveCandleUpdatingHandler(new CandleHandler(OnCandleAdded));
                }

                UnsubscribeInstrumentEvents();
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message, new object[0]);
            }

            ResetMaxLevels();
        }
        catch
        {
        }
    }

    /// <summary>
    /// If the view's last-candle index is within five of the end, it advances so the view follows
    /// the new candle. With Count 100 and index 98, 98 &gt; 95 raises it to 99, and listeners get
    /// (99, true). The increment happens before the flag is recomputed.
    /// </summary>
    public void OnCandleAdded(Candle candle)
    {
        try
        {
            if (settings.НомерПоследнейСвечки > Candles.Count - 5)
            {
                settings.НомерПоследнейСвечки++;
            }

            lastCandleChanged.SafeInvoke(Candles.Count - 1, settings.НомерПоследнейСвечки > Candles.Count - 5);
            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.CandlesCountChanged);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Mirror of OnCandleAdded: a view index near the end steps back one. Unlike OnCandleAdded, the
    /// index update and the redraw run outside the try.
    /// </summary>
    public void OnCandleRemoved(Candle candle)
    {
        if (settings.НомерПоследнейСвечки > Candles.Count() - 5)
        {
            settings.НомерПоследнейСвечки--;
        }

        try
        {
            lastCandleChanged.SafeInvoke(Candles.Count() - 1, settings.НомерПоследнейСвечки > Candles.Count() - 5);
        }
        catch
        {
        }

        chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.CandlesCountChanged);
    }

    /// <summary>
    /// Reloads the histogram candle for the current interval, then redraws the histogram.
    /// </summary>
    private void OnHistogramUpdated()
    {
        UpdatePriceInterval(GetPriceInterval());
        chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.Histogram);
    }

    /// <summary>
    /// Each tick is scaled and fed to the creator. It also extends the selection while tracking,
    /// reloads the histogram candle on a session change, and extends it for day, week, month and
    /// quarter intervals. Year, Contract and Custom are not extended tick by tick. The very first
    /// tick only sets LastTickTime. After the batch come the last price, bounds check, drawings and
    /// maxima. Requires a non-empty candle list; errors are logged.
    /// </summary>
    public void OnNewTicks(List<Tick> data)
    {
        try
        {
            Tick lastTick = null;
            foreach (Tick tick in data)
            {
                lastTick = tick;
                Tick scaledItem = settings.ChartScale != 1
                    ? tick.ScaleIt(settings.ChartScale, settings.ScaleByLowerValue)
                    : tick;
                if (CandleCreator != null)
                {
                    CandleCreator.AddTick(scaledItem);
                }

                if (GetPriceInterval() == AllPriceInterval.Visible && IsTrackingLast)
                {
                    SelectionCandle.CalculateTick(scaledItem);
                }

                if (LastTickTime.Year != 1)
                {
                    // The reload comes before CalculateTick, so the first tick of a new session
                    // lands in the freshly loaded candle.
                    if (IsNewSession(LastTickTime, scaledItem.Time, true))
                    {
                        UpdatePriceInterval(GetPriceInterval());
                    }

                    if (GetPriceInterval() == AllPriceInterval.CurrentDay || GetPriceInterval() == AllPriceInterval.CurrentWeek ||
                        GetPriceInterval() == AllPriceInterval.CurrentMonth || GetPriceInterval() == AllPriceInterval.Quarter)
                    {
                        HistogramCandle.CalculateTick(scaledItem);
                    }
                }

                LastTickTime = scaledItem.Time;
            }

            if (lastTick != null)
            {
                LastClose = Candles[Candles.Count - 1].Close;
                if (Instrument != null)
                {
                    // The displayed price uses the last tick's unscaled print price with the
                    // instrument tick size. Without an instrument it falls back to LastClose and
                    // minPriceStep.
                    LastPriceText = FormatPrice((double) lastTick.Print.Price, Instrument.TickSize);
                }
                else
                {
                    LastPriceText = FormatPrice(LastClose, settings.minPriceStep);
                }
            }

            CheckVisibleBounds();
            DrawingObjects.ForEach(delegate(DrawingObject e) { e.OnNewTicks(data); });

            // Only the newest candle is compared. If it raised any maximum, NewHighLow is reported
            // instead of NewTick.
            bool newHighLow = UpdateMaxLevels(Candles[Candles.Count - 1]);
            chartChanged.SafeInvoke(newHighLow
                ? ChartControl.ChartChangedArgs.NewHighLow
                : ChartControl.ChartChangedArgs.NewTick);
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    /// <summary>
    /// Runs only when the view's last-candle index is the newest candle. With showLabels, and with
    /// LastClose inside the window from gridStep to gridStep + labelStep, gridStep shifts to keep a
    /// margin of ChartOffset / ВысотаСтрок + 1 rows. For gridStep 1000, labelStep 200, offset 30
    /// and row 10, num is 4: close 1002 gives 998, and close 1197 gives 1001. In OnLiveTicks it
    /// runs before LastClose is refreshed.
    /// </summary>
    private void CheckVisibleBounds()
    {
        if (settings.НомерПоследнейСвечки == Candles.Count<Candle>() - 1)
        {
            if (settings.showLabels)
            {
                if (LastClose >= settings.gridStep && LastClose <= settings.gridStep + settings.labelStep)
                {
                    int num = (int) (settings.Settings.ChartOffset / settings.ВысотаСтрок) + 1;
                    if (Candles[Candles.Count - 1].Close < settings.gridStep + num)
                    {
                        settings.gridStep = Candles[Candles.Count - 1].Close - num;
                        chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.NewHighLow);
                    }

                    if (Candles[Candles.Count - 1].Close > settings.gridStep + settings.labelStep - num)
                    {
                        chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.NewHighLow);
                        settings.gridStep = Candles[Candles.Count - 1].Close - settings.labelStep + num;
                        return;
                    }
                }
            }
            else
            {
                // Without showLabels the window is not shifted; a close outside it only triggers a
                // NewHighLow redraw.
                int close = Candles[Candles.Count - 1].Close;
                if (close < settings.gridStep || close > settings.gridStep + settings.labelStep)
                {
                    chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.NewHighLow);
                }
            }
        }
    }

    /// <summary>
    /// Forwards each big trade to the candle creator. An exception stops the remaining trades in
    /// the batch without being logged.
    /// </summary>
    private void OnBigTrades(List<BigTrade> data)
    {
        try
        {
            foreach (BigTrade trade in data)
            {
                CandleCreator.OnBigTrade(trade);
            }
        }
        catch
        {
        }
    }

    private void OnBigTradeUpdate(BigTrade bigTrade)
    {
        try
        {
            CandleCreator.OnBigTradeUpdate(bigTrade);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unsubscribes everything on the live source and detaches OnLiveTicks; errors are swallowed.
    /// </summary>
    public void StopLiveData()
    {
        try
        {
            if (LiveSource != null)
            {
                LiveSource.UnsubscribeAll();
                LiveSource.RemoveTickListener(OnLiveTicks);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// LiveSource must be non-null. Calling this after LoadCandles attaches OnLiveTicks a second
    /// time.
    /// </summary>
    public void StartLiveData()
    {
        LiveSource.AddTickListener(OnLiveTicks);
    }

    /// <summary>
    /// Loads history into the creator and adopts its RawCandles as Candles. Unless history-only,
    /// ticks that ProcessHistory emits after the last candle's LastTime are collected, then fed in
    /// one batch. OnLiveTicks is then attached unconditionally, so LiveSource must be non-null even
    /// in history-only mode.
    /// </summary>
    public void LoadCandles(List<Candle> data)
    {
        CandleCreator.AddCandles(data);
        Candles = CandleCreator.RawCandles;
        if (!IsHistoryOnly && data.Count != 0)
        {
            List<Tick> list = new List<Tick>();
            // Kept in a local so the same delegate instance is added and then removed around
            // ProcessHistory.
            Action<List<Tick>> action = list.AddRange;
            LiveSource.AddTickListener(action);
            LiveSource.ProcessHistory(data[data.Count - 1].LastTime);
            LiveSource.RemoveTickListener(action);
            OnLiveTicks(list);
        }

        LiveSource.AddTickListener(OnLiveTicks);
    }

    /// <summary>
    /// Live ticks go unscaled to the creator. Unlike OnNewTicks, there is no selection, histogram
    /// or maxima update, and the redraw is always NewTick. An empty candle list throws and is
    /// silently swallowed.
    /// </summary>
    private void OnLiveTicks(List<Tick> data)
    {
        try
        {
            foreach (Tick tick in data)
            {
                if (CandleCreator != null)
                {
                    CandleCreator.AddTick(tick);
                }

                LastTickTime = tick.Time;
            }

            CheckVisibleBounds();
            LastClose = Candles[Candles.Count - 1].Close;
            if (data.Count != 0)
            {
                LastPriceText = FormatPrice((double) data[data.Count - 1].Print.Price, LiveSource.TickSize);
            }

            DrawingObjects.ForEach(delegate(DrawingObject e) { e.OnNewTicks(data); });

            chartChanged.SafeInvoke(ChartControl.ChartChangedArgs.NewTick);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Resets the maxima to 1, then folds in every candle. An empty list leaves all maxima at 1.
    /// </summary>
    public void RecalculateAllClusters()
    {
        ResetMaxLevels();
        for (int i = 0; i < Candles.Count; i++)
        {
            UpdateMaxLevels(Candles[i]);
        }
    }

    /// <summary>
    /// With a proportional histogram that is not proportioned by all bars, maxima are rebuilt from
    /// a window of candles walking backwards from index minTradeSize. For minTradeSize 10 and
    /// tickStep 3 the candles read are 10, 9, 8, 7 and 6, the columns the drawer draws. The walk
    /// stops early once the index drops below zero or lies past the last candle.
    /// </summary>
    public void RecalculateProportional()
    {
        if (settings.ClusterSettings.ProportionalHistogram)
        {
            if (!settings.ClusterSettings.ProportionByAllBars)
            {
                // Starts one above minTradeSize because the decrement precedes each read. When the
                // settings do not select this mode, the maxima are left untouched.
                int num = settings.minTradeSize + 1;
                ResetMaxLevels();
                for (int i = 0; i <= settings.tickStep + 1; i++)
                {
                    num--;
                    if (num < 0)
                    {
                        return;
                    }

                    if (num > Candles.Count - 1)
                    {
                        return;
                    }

                    Candle candle = Candles[num];
                    UpdateMaxLevels(candle);
                }
            }
        }
    }

    /// <summary>
    /// Raises each maximum that the candle's corresponding level exceeds, and returns true if any
    /// was raised. Deltas are compared as absolute values, so a negative level of -7 lifts
    /// maxNegativeDelta from 5 to 7. An exception is logged; maxima raised before it stay raised,
    /// and the result reflects them.
    /// </summary>
    public bool UpdateMaxLevels(Candle candle)
    {
        bool result = false;
        try
        {
            if (candle.MaxTimeLevel.Time > GetMaxTime())
            {
                SetMaxTime(candle.MaxTimeLevel.Time);
                result = true;
            }

            if (candle.MaxVolLevel.Vol > GetMaxVolume())
            {
                SetMaxVolume(candle.MaxVolLevel.Vol);
                result = true;
            }

            if (candle.MaxBidLevel.Bid > GetMaxBid())
            {
                SetMaxBid(candle.MaxBidLevel.Bid);
                result = true;
            }

            if (candle.MaxAskLevel.Ask > GetMaxAsk())
            {
                SetMaxAsk(candle.MaxAskLevel.Ask);
                result = true;
            }

            if (Math.Abs(candle.MaxNegativeDeltaLevel.Delta) > GetMaxNegativeDelta())
            {
                result = true;
                SetMaxNegativeDelta(Math.Abs(candle.MaxNegativeDeltaLevel.Delta));
            }

            if (Math.Abs(candle.MaxPositiveDeltaLevel.Delta) > GetMaxPositiveDelta())
            {
                SetMaxPositiveDelta(Math.Abs(candle.MaxPositiveDeltaLevel.Delta));
                result = true;
            }

            if (candle.MaxTickLevel.Ticks > GetMaxTickCount())
            {
                SetMaxTickCount(candle.MaxTickLevel.Ticks);
                result = true;
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }

        return result;
    }

    /// <summary>
    /// Maxima restart at 1, not 0, so later candles only need to exceed 1 to register.
    /// </summary>
    public void ResetMaxLevels()
    {
        SetMaxTickCount(1);
        SetMaxPositiveDelta(1);
        SetMaxNegativeDelta(1);
        SetMaxAsk(1);
        SetMaxBid(1);
        SetMaxVolume(1);
        SetMaxTime(1u);
    }
}
