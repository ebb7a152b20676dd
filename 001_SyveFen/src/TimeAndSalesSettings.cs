/*
 * Holds a chart window's settings, mostly as public fields: the period type and its lengths,
 * scale, colours, cluster display and layout. The setters of ChartScale, ScaleByLowerValue,
 * Settings and ClusterSettings raise PropertyChanged. Assigning Settings or ClusterSettings also
 * subscribes to that object's OnPropertyChanging, so edits inside it raise PropertyChanged too.
 * BuildInstrumentLabels and GetPeriodValue read the period fields that chartPeriod selects, while
 * SetTimeFrame and ApplyClusterType map display strings onto those fields. TryAutoTransform
 * switches barsType between candles and clusters by candleCount and notifies handlers registered
 * through AddBarsTypeHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed partial class TimeAndSalesSettings : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Subscribers to the bars-type switches made by TryAutoTransform.
    /// </summary>
    private Action<SyveFen.BarsType> barsTypeChanged;

    /// <summary>
    /// The custom accessors update the backing delegate with a compare-exchange retry loop, so
    /// concurrent subscribe and unsubscribe calls cannot drop each other's handlers, and no lock is
    /// taken.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChanged;
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler2;
            do
            {
                propertyChangedEventHandler2 = propertyChangedEventHandler;
                // Delegate.Combine builds a new delegate. If another thread replaced
                // propertyChanged between the read and CompareExchange, the exchange fails and the
                // loop retries with the fresh value.
                System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Combine(propertyChangedEventHandler2, value);
                propertyChangedEventHandler = global::System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this.propertyChanged, value2, propertyChangedEventHandler2);
            }
            while (propertyChangedEventHandler != propertyChangedEventHandler2);
        }
        remove
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChanged;
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler2;
            do
            {
                propertyChangedEventHandler2 = propertyChangedEventHandler;
                // Delegate.Remove drops the last occurrence of value and returns null once the
                // invocation list is empty, which leaves propertyChanged null.
                System.ComponentModel.PropertyChangedEventHandler value2 = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Remove(propertyChangedEventHandler2, value);
                propertyChangedEventHandler = global::System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this.propertyChanged, value2, propertyChangedEventHandler2);
            }
            while (propertyChangedEventHandler != propertyChangedEventHandler2);
        }
    }

    /// <summary>
    /// Uses the same lock-free combine-and-retry pattern as the event accessors, applied to
    /// barsTypeChanged.
    /// </summary>
    public void AddBarsTypeHandler(Action<SyveFen.BarsType> handler)
    {
        Action<SyveFen.BarsType> action = this.barsTypeChanged;
        Action<SyveFen.BarsType> action2;
        do
        {
            action2 = action;
            Action<SyveFen.BarsType> value = (Action<SyveFen.BarsType>)global::System.Delegate.Combine(action2, handler);
            action = global::System.Threading.Interlocked.CompareExchange<Action<SyveFen.BarsType>>(ref this.barsTypeChanged, value, action2);
        }
        while (action != action2);
    }

    /// <summary>
    /// Mirror of AddBarsTypeHandler, using Delegate.Remove.
    /// </summary>
    public void RemoveBarsTypeHandler(Action<SyveFen.BarsType> handler)
    {
        Action<SyveFen.BarsType> action = this.barsTypeChanged;
        Action<SyveFen.BarsType> action2;
        do
        {
            action2 = action;
            Action<SyveFen.BarsType> value = (Action<SyveFen.BarsType>)global::System.Delegate.Remove(action2, handler);
            action = global::System.Threading.Interlocked.CompareExchange<Action<SyveFen.BarsType>>(ref this.barsTypeChanged, value, action2);
        }
        while (action != action2);
    }

    /// <summary>
    /// A plain stored value; unlike ChartScale, setting it raises no notification.
    /// </summary>
    public int НомерПоследнейСвечки
    {
        get
        {
            return this.lastCandleNumber;
        }
        set
        {
            this.lastCandleNumber = value;
        }
    }

    /// <summary>
    /// The divisor used by ScaleValue, where 1 means no scaling. The setter raises PropertyChanged
    /// even when the value is unchanged.
    /// </summary>
    public int ChartScale
    {
        get
        {
            return this.chartScale;
        }
        set
        {
            this.chartScale = value;
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879445784));
        }
    }

    /// <summary>
    /// Chooses the rounding direction in ScaleValue.
    /// </summary>
    public bool ScaleByLowerValue
    {
        get
        {
            return this.scaleByLowerValue;
        }
        set
        {
            this.scaleByLowerValue = value;
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879445817));
        }
    }

    public double ВысотаСтрок
    {
        get
        {
            return this.rowHeight;
        }
        set
        {
            // Clamped to at least 0.01, so 0 or -5 become 0.01. No PropertyChanged is raised.
            this.rowHeight = System.Math.Max(0.01, value);
        }
    }

    public SyveFen.ChartColorSettings Settings
    {
        get
        {
            return this.colorSettings;
        }
        set
        {
            this.colorSettings = value;
            // The incoming value must not be null, because it is subscribed to before the
            // notification. Nested colour changes raise PropertyChanged with the name under one
            // lookup key, and replacing the whole object raises it under another.
            this.colorSettings.OnPropertyChanging += new SyveFen.Settings.SettingChangingHandler(() => { this.RaisePropertyChanged(ResourceStrings.LookupString(-1879445866)); });
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879445825));
        }
    }

    public SyveFen.ClusterSettings ClusterSettings
    {
        get
        {
            return this.clusterSettings;
        }
        set
        {
            this.clusterSettings = value;
            // Unlike Settings, nested cluster edits raise the same name as replacing the object,
            // through OnClusterSettingsChanging.
            this.clusterSettings.OnPropertyChanging += new SyveFen.Settings.SettingChangingHandler(this.OnClusterSettingsChanging);
            this.RaisePropertyChanged(ResourceStrings.LookupString(-1879445693));
        }
    }

    /// <summary>
    /// Read from the current colour settings' PriceOffset, not from defaultOffset.
    /// </summary>
    public int DefaultoffsetX
    {
        get
        {
            return this.Settings.PriceOffset;
        }
    }

    /// <summary>
    /// Builds the window title and sets the window's InstrumentLabel and TimeFrameLabel, plus its
    /// Caption when there is a live source. As a side effect it also rewrites periodLabel. The
    /// title is made of the name, a separator, the period text chosen by chartPeriod, and then the
    /// optional suffixes.
    /// </summary>
    public string BuildInstrumentLabels(ChartDataManager dataManager, IChartWindow chartWindow)
    {
        string periodText = string.Empty;
        string title;
        // A live source takes precedence over the instrument for the name, and only in that case
        // is Caption changed.
        if (dataManager.HasLiveSource())
        {
            title = dataManager.LiveSource.Name;
            chartWindow.Caption = dataManager.LiveSource.ToString();
        }
        else
        {
            title = dataManager.Instrument.Name;
        }
        chartWindow.InstrumentLabel = title;
        if (this.chartPeriod == SyveFen.ChartPeriod.TimeFrame)
        {
            // DayVolume shows timeFrameMinutes as its length. Other time frames print the enum
            // name and store its numeric value as the label.
            if (this.timeFrame == global::OBVENO.Types.TF.DayVolume)
            {
                periodText = this.timeFrameMinutes + ResourceStrings.LookupString(-1879445881);
                this.periodLabel = this.timeFrameMinutes.ToString();
            }
            else
            {
                periodText = this.timeFrame + ResourceStrings.LookupString(-1879445901);
                this.periodLabel = ((int)this.timeFrame).ToString();
            }
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Tick)
        {
            periodText = this.tickPeriod + ResourceStrings.LookupString(-1879445914);
            this.periodLabel = this.tickPeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.RangeX)
        {
            periodText = this.rangePeriod + ResourceStrings.LookupString(-1879445932);
            this.periodLabel = this.rangePeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.RangeXV)
        {
            periodText = this.rangePeriod + ResourceStrings.LookupString(-1879445952);
            this.periodLabel = this.rangePeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.RangeUS)
        {
            // RangeUS joins rangeUsBars, reversalBoxes and reversalStep with one separator string;
            // with the defaults the label reads 0, 2 and 6 around that separator.
            periodText = string.Concat(new object[]
            {
                ResourceStrings.LookupString(-1879445957),
                this.rangeUsBars,
                ResourceStrings.LookupString(-1879445994),
                this.reversalBoxes,
                ResourceStrings.LookupString(-1879445994),
                this.reversalStep
            });
            this.periodLabel = string.Concat(new object[]
            {
                this.rangeUsBars,
                ResourceStrings.LookupString(-1879445994),
                this.reversalBoxes,
                ResourceStrings.LookupString(-1879445994),
                this.reversalStep
            });
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Range)
        {
            periodText = this.rangePeriod + ResourceStrings.LookupString(-1879445986);
            this.periodLabel = this.rangePeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.RangeZ)
        {
            periodText = this.rangePeriod + ResourceStrings.LookupString(-1879446005);
            this.periodLabel = this.rangePeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Volume)
        {
            periodText = this.volumePeriod + ResourceStrings.LookupString(-1879445017);
            this.periodLabel = this.volumePeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Delta)
        {
            periodText = this.deltaPeriod + ResourceStrings.LookupString(-1879445037);
            this.periodLabel = this.deltaPeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.ReversalX)
        {
            // ReversalX shows size and count, which default to 7 and 4.
            periodText = this.reversalSize + ResourceStrings.LookupString(-1879445994) + this.reversalCount + ResourceStrings.LookupString(-1879445056);
            this.periodLabel = this.reversalSize + ResourceStrings.LookupString(-1879445994) + this.reversalCount;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Seconds)
        {
            periodText = this.secondsPeriod + ResourceStrings.LookupString(-1879445062);
            this.periodLabel = this.secondsPeriod.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.OrderFlow)
        {
            periodText = ResourceStrings.LookupString(-1879445099) + this.orderFlowBars + ResourceStrings.LookupString(-1879445121);
            this.periodLabel = this.orderFlowBars.ToString();
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.CumulativeTrades)
        {
            // CumulativeTrades wraps its two numbers in fixed text, while the label keeps only the
            // two numbers joined by the separator.
            periodText = string.Concat(new object[]
            {
                ResourceStrings.LookupString(-1879445145),
                this.cumulativeFirst,
                ResourceStrings.LookupString(-1879445196),
                this.cumulativeSecond,
                ResourceStrings.LookupString(-1879445191)
            });
            this.periodLabel = this.cumulativeFirst + ResourceStrings.LookupString(-1879445994) + this.cumulativeSecond;
        }
        // If chartPeriod matched no branch, periodText stays empty and periodLabel keeps its
        // previous value.
        title = title + ResourceStrings.LookupString(-1879445204) + periodText;
        chartWindow.TimeFrameLabel = periodText;
        // Both suffixes can be appended, the history-only one first.
        if (dataManager.IsHistoryOnly)
        {
            title += ResourceStrings.LookupString(-1879445228);
        }
        if (dataManager.IsInitialized)
        {
            title += ResourceStrings.LookupString(-1879445248);
        }
        return title;
    }

    /// <summary>
    /// Returns the single number that sizes the current period type. All four range variants share
    /// rangePeriod, and ReversalX reports only reversalCount. Any other type, including TimeFrame
    /// and CumulativeTrades, falls through to the time-frame branches.
    /// </summary>
    public int GetPeriodValue()
    {
        int value;
        if (this.chartPeriod == SyveFen.ChartPeriod.RangeX || this.chartPeriod == SyveFen.ChartPeriod.RangeZ || this.chartPeriod == SyveFen.ChartPeriod.Range || this.chartPeriod == SyveFen.ChartPeriod.RangeXV)
        {
            value = this.rangePeriod;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Tick)
        {
            value = this.tickPeriod;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Volume)
        {
            value = this.volumePeriod;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Delta)
        {
            value = this.deltaPeriod;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.Seconds)
        {
            value = this.secondsPeriod;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.ReversalX)
        {
            value = this.reversalCount;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.OrderFlow)
        {
            value = this.orderFlowBars;
        }
        else if (this.chartPeriod == SyveFen.ChartPeriod.RangeUS)
        {
            value = this.rangeUsBars;
        }
        else if (this.timeFrame == global::OBVENO.Types.TF.DayVolume)
        {
            value = this.timeFrameMinutes;
        }
        else
        {
            value = (int)this.timeFrame;
        }
        return value;
    }

    /// <summary>
    /// Maps a display string onto clusterType. Four strings pick a cluster type and turn
    /// showBigTrades on. A fifth only turns showBigTrades off and leaves clusterType unchanged, and
    /// any other string changes nothing.
    /// </summary>
    public void ApplyClusterType(string text)
    {
        if (text == ResourceStrings.LookupString(-1879445252))
        {
            this.showBigTrades = true;
            this.clusterType = global::OBVENO.Types.ClusterType.Text;
            return;
        }
        if (text == ResourceStrings.LookupString(-1879445265))
        {
            this.showBigTrades = true;
            this.clusterType = global::OBVENO.Types.ClusterType.Heatmap;
            return;
        }
        if (text == ResourceStrings.LookupString(-1879445294))
        {
            this.showBigTrades = true;
            this.clusterType = global::OBVENO.Types.ClusterType.TextHeatmap;
            return;
        }
        if (text == ResourceStrings.LookupString(-1879445307))
        {
            this.showBigTrades = true;
            this.clusterType = global::OBVENO.Types.ClusterType.BidAskLadder;
            return;
        }
        if (text == ResourceStrings.LookupString(-1879445303))
        {
            this.showBigTrades = false;
        }
    }

    /// <summary>
    /// Maps one of seven display strings to a TF value and a timeFrameUnit, forces chartPeriod to
    /// TimeFrame and resets lastUpdate from the data manager's start time. Null or unknown text
    /// falls back to Min1 with unit 1, the same as the first entry.
    /// </summary>
    public void SetTimeFrame(string text, ChartDataManager dataManager)
    {
        // The lookup dictionary is built on the first call and kept in a static member shared by
        // all instances.
        if (LookupTables.KeyOrdinals == null)
        {
            LookupTables.KeyOrdinals = new global::System.Collections.Generic.Dictionary<string, int>(7)
            {
                {
                    ResourceStrings.LookupString(-1879445314),
                    0
                },
                {
                    ResourceStrings.LookupString(-1879445339),
                    1
                },
                {
                    ResourceStrings.LookupString(-1879445332),
                    2
                },
                {
                    ResourceStrings.LookupString(-1879445358),
                    3
                },
                {
                    ResourceStrings.LookupString(-1879445352),
                    4
                },
                {
                    ResourceStrings.LookupString(-1879445362),
                    5
                },
                {
                    ResourceStrings.LookupString(-1879445388),
                    6
                }
            };
        }
        int ordinal;
        // Dictionary.TryGetValue throws on a null key, so null is checked first.
        if (text == null || !LookupTables.KeyOrdinals.TryGetValue(text, out ordinal))
        {
            ordinal = -1;
        }
        switch (ordinal)
        {
            case 0:
                this.timeFrame = global::OBVENO.Types.TF.Min1;
                this.timeFrameUnit = 1;
                break;

            case 1:
                this.timeFrame = global::OBVENO.Types.TF.Min5;
                this.timeFrameUnit = 4;
                break;

            case 2:
                this.timeFrame = global::OBVENO.Types.TF.Min10;
                this.timeFrameUnit = 7;
                break;

            case 3:
                this.timeFrame = global::OBVENO.Types.TF.Min15;
                this.timeFrameUnit = 10;
                break;

            case 4:
                this.timeFrame = global::OBVENO.Types.TF.Min30;
                this.timeFrameUnit = 10;
                break;

            case 5:
                this.timeFrame = global::OBVENO.Types.TF.Min60;
                this.timeFrameUnit = 10;
                break;

            case 6:
                this.timeFrame = global::OBVENO.Types.TF.Daily;
                this.timeFrameUnit = 70;
                break;

            default:
                this.timeFrame = global::OBVENO.Types.TF.Min1;
                this.timeFrameUnit = 1;
                break;
        }
        this.chartPeriod = SyveFen.ChartPeriod.TimeFrame;
        // lastUpdate is reset on every call, even when the time frame is unchanged.
        this.lastUpdate = dataManager.GetStartTime();
    }

    /// <summary>
    /// Divides value by ChartScale, adjusting by the remainder first: it is added by default and
    /// subtracted when ScaleByLowerValue is set. With ChartScale 4 and value 10 the remainder is 2,
    /// giving (10+2)/4 = 3 or (10-2)/4 = 2. The C# remainder keeps the sign of value, so -10 gives
    /// -3 or -2. A ChartScale of 0 throws DivideByZeroException.
    /// </summary>
    public int ScaleValue(int value)
    {
        if (this.ChartScale == 1)
        {
            return value;
        }
        int remainder = value % this.ChartScale;
        if (this.ScaleByLowerValue)
        {
            remainder *= -1;
        }
        return (value + remainder) / this.ChartScale;
    }

    [MethodId]
    protected void RaisePropertyChanged(string propertyName)
    {
        // The delegate is copied to a local first, so an unsubscribe on another thread cannot null
        // it between the check and the call.
        System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
        if (handler != null)
        {
            handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Derives clusterWidth from candleCount as a third of it, clamped to 1..5, plus one, or 0 when
    /// candleCount is 2 or less. For example, 5 candles give 5/3 = 1, then 2; 30 candles give 10,
    /// clamped to 5, then 6; 2 candles give 0.
    /// </summary>
    public void UpdateClusterWidth()
    {
        this.clusterWidth = this.candleCount / 3;
        if (this.clusterWidth < 1)
        {
            this.clusterWidth = 1;
        }
        if (this.clusterWidth > 5)
        {
            this.clusterWidth = 5;
        }
        this.clusterWidth++;
        if (this.candleCount <= 2)
        {
            this.clusterWidth = 0;
        }
    }

    /// <summary>
    /// Only when AutoTransFormCandles is on, switches to Clusters above 20 candles and back to
    /// Candles at 20 or fewer, notifying barsTypeChanged handlers. It returns true only for the
    /// switch to Clusters; both no switch and the switch back return false.
    /// </summary>
    public bool TryAutoTransform()
    {
        try
        {
            if (this.candleCount > 20 && this.barsType == SyveFen.BarsType.Candles && this.Settings.AutoTransFormCandles)
            {
                this.barsType = SyveFen.BarsType.Clusters;
                OBVENO.Common.Extensions.SafeInvoke<SyveFen.BarsType>(this.barsTypeChanged, this.barsType);
                return true;
            }
            if (this.candleCount <= 20 && this.barsType == SyveFen.BarsType.Clusters && this.Settings.AutoTransFormCandles)
            {
                this.barsType = SyveFen.BarsType.Candles;
                OBVENO.Common.Extensions.SafeInvoke<SyveFen.BarsType>(this.barsTypeChanged, this.barsType);
                return false;
            }
        }
        catch
        {
        }
        return false;
    }

    private void OnClusterSettingsChanging()
    {
        this.RaisePropertyChanged(ResourceStrings.LookupString(-1879445693));
    }

    public int minTradeSize;

    public double tickStep;

    public int maxTradeSize;

    private int lastCandleNumber;

    public int gridStep;

    public int labelStep;

    public int depthLevels;

    public double priceMultiplier;

    public int candleSpacing;

    public bool showGrid;

    public bool showVolume;

    public bool showDelta;

    public OBVENO.Types.LinkedWindowsMode linkedWindowsMode;

    public OBVENO.Types.PaintingMode paintingMode;

    public System.Drawing.Point origin;

    public int topMargin;

    public int bottomMargin;

    public bool showLabels;

    public int orderFlowBars;

    /// <summary>
    /// Defaults to 0, so a RangeUS label starts with 0 until set.
    /// </summary>
    public int rangeUsBars;

    public int cumulativeFirst;

    public int cumulativeSecond;

    /// <summary>
    /// Selects which period fields BuildInstrumentLabels and GetPeriodValue read; SetTimeFrame
    /// forces it to TimeFrame.
    /// </summary>
    public SyveFen.ChartPeriod chartPeriod;

    public bool autoScroll;

    /// <summary>
    /// Toggled between Candles and Clusters by TryAutoTransform.
    /// </summary>
    public SyveFen.BarsType barsType;

    public bool showTimeAxis;

    /// <summary>
    /// When set, ScaleValue subtracts the remainder instead of adding it.
    /// </summary>
    private bool scaleByLowerValue;

    /// <summary>
    /// Backing delegate for PropertyChanged, replaced only through compare-exchange in the
    /// accessors.
    /// </summary>
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;

    public string instrumentTitle = ResourceStrings.LookupString(-1879447386);

    /// <summary>
    /// Starts at 1, so ScaleValue returns its input unchanged until the scale is set.
    /// </summary>
    private int chartScale = 1;

    public int maxCandles = 100;

    public double minPriceStep = 0.0001;

    /// <summary>
    /// Recomputed from candleCount by UpdateClusterWidth.
    /// </summary>
    public int clusterWidth = 1;

    /// <summary>
    /// Defaults to 10; the setter keeps it at 0.01 or above.
    /// </summary>
    private double rowHeight = 10.0;

    public int defaultOffset = 55;

    public int defaultLength = 21;

    public readonly System.Drawing.Font titleFont = new System.Drawing.Font(ResourceStrings.LookupString(-1879445717), 8f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 204);

    public SyveFen.ClusterVisualizationType clusterVisualization = SyveFen.ClusterVisualizationType.BidAskLadder;

    public bool showCluster = true;

    private SyveFen.ChartColorSettings colorSettings = new SyveFen.ChartColorSettings();

    private SyveFen.ClusterSettings clusterSettings = new SyveFen.ClusterSettings();

    /// <summary>
    /// Drives UpdateClusterWidth and the 20-candle threshold in TryAutoTransform.
    /// </summary>
    public int candleCount = 5;

    public OBVENO.Types.AllPriceInterval priceInterval = OBVENO.Types.AllPriceInterval.All;

    /// <summary>
    /// ApplyClusterType sets or clears this flag along with clusterType.
    /// </summary>
    public bool showBigTrades = true;

    public bool showImbalance = true;

    public OBVENO.Types.ClusterType clusterType = OBVENO.Types.ClusterType.Text;

    public int dotSize = 13;

    /// <summary>
    /// Defaults to Min5 and is overwritten by SetTimeFrame.
    /// </summary>
    public OBVENO.Types.TF timeFrame = OBVENO.Types.TF.Min5;

    /// <summary>
    /// Used instead of the TF value as the period length when timeFrame is DayVolume.
    /// </summary>
    public int timeFrameMinutes = 3;

    public int reversalBoxes = 2;

    public int reversalStep = 6;

    public int tickPeriod = 144;

    public int volumePeriod = 500;

    public int deltaPeriod = 300;

    /// <summary>
    /// Shared by Range, RangeX, RangeXV and RangeZ.
    /// </summary>
    public int rangePeriod = 4;

    public int reversalSize = 7;

    public int reversalCount = 4;

    public int secondsPeriod = 10;

    public readonly System.Drawing.Font labelFont = new System.Drawing.Font(ResourceStrings.LookupString(-1879445717), 9f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 204);

    public string fontName = ResourceStrings.LookupString(-1879445729);

    public string fontFamily = ResourceStrings.LookupString(-1879445746);

    /// <summary>
    /// Replaced by the data manager's start time in SetTimeFrame.
    /// </summary>
    public System.DateTime lastUpdate = System.DateTime.Now;

    /// <summary>
    /// Set together with timeFrame by SetTimeFrame; the default of 4 matches what that method
    /// assigns for Min5, the default timeFrame.
    /// </summary>
    public int timeFrameUnit = 4;

    public int gridOffset = 55;

    public int gridLength = 21;

    /// <summary>
    /// Written by BuildInstrumentLabels as a side effect of building the title.
    /// </summary>
    public string periodLabel = string.Empty;

    public bool autoFit = true;
}
