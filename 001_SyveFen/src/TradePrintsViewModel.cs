/*
 * Keeps a table of per-price rows for one instrument, built from the AllPrices map of a candle
 * picked by the selected date period and sorted by volume, largest first. UpdateSelectedPeriod
 * picks and scales the candle and rebuilds every row. While isRealTime is set, incoming ticks feed
 * the same candle and re-sort only the rows they touch. ReloadPrints requests history, and the
 * resulting candle returns through the MarketEventHub callback, which stores it as the
 * custom-period candle and re-enables the controls. After each rebuild or tick batch, the rows
 * with the most trades, the most volume, the highest delta and the lowest delta get highlight
 * brushes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.View.Themes;
using ChartWindows;
using MoreLinq;
using Candle = SyveFen.Candle;

internal sealed class TradePrintsViewModel : INotifyPropertyChanged
{
    #region Inner classes

    /// <summary>
    /// Swapping the arguments makes AddSorted put larger volumes first: volumes 10 and 30 compare
    /// as 30 against 10, so the 30 row goes above.
    /// </summary>
    private sealed class VolumeDescendingComparer : IComparer<DomRow>
    {
        public int Compare(DomRow x, DomRow y)
        {
            return y.Volume.CompareTo(x.Volume);
        }
    }

    #endregion
    //==============================================================================
    #region Fields

    private ThreadSafeObservableCollection<DomRow> printsCollection = new ThreadSafeObservableCollection<DomRow>();
    private readonly VolumeDescendingComparer comparer = new VolumeDescendingComparer();
    /// <summary>
    /// Guards only reads and writes of the printsCollection reference inside the PrintsCollection
    /// property; calls made on the returned collection run outside this lock.
    /// </summary>
    private readonly object syncRoot = new object();
    /// <summary>
    /// Order matters. UpdateSelectedPeriod maps entry 0 to the current candle, 1 to the previous
    /// day, 2 and 3 to the current and previous week, 4 and 5 to the current and previous month, 6
    /// to the current year, and 7 to customPeriodCandle.
    /// </summary>
    private readonly string[] datePeriods =
    {
        ResourceStrings.LookupString(-1879447352),
        ResourceStrings.LookupString(-1879464300),
        ResourceStrings.LookupString(-1879464281),
        ResourceStrings.LookupString(-1879464332),
        ResourceStrings.LookupString(-1879464245),
        ResourceStrings.LookupString(-1879464315),
        ResourceStrings.LookupString(-1879464230),
        ResourceStrings.LookupString(-1879506823)
    };

    private MarketEventHub eventHub;
    /// <summary>
    /// Holds the unscaled candle from the last history result, or the instrument's current candle
    /// until one arrives. It is scaled each time entry 7 is selected.
    /// </summary>
    private Candle customPeriodCandle;
    private Instrument2 instrument;
    /// <summary>
    /// The candle whose AllPrices feed the table, scaled by priceScale. Ticks update it in place
    /// while isRealTime is set.
    /// </summary>
    private Candle candle;
    private int priceScale = 1;
    private DateTime startDate;
    private DateTime endDate;
    private bool isCustomPeriod;
    private bool isEnabledApply;
    private bool isEnabledWaitingLabel;
    private bool isRealTime = true;
    private bool isEnabledPeriodSelector = true;
    private DomRow selectedAllPrices;
    private string selectedDatePeriod;
    private string title;
    private string waitingMessage;

    #endregion
    //==============================================================================
    #region Constructor

    public TradePrintsViewModel(Instrument2 dataSource)
    {
        if (dataSource == null)
            throw new ArgumentNullException(ResourceStrings.LookupString(-1879506859));

        // instrument must be set before the SelectedDatePeriod setter below, because that setter
        // runs UpdateSelectedPeriod, which reads instrument to pick the current candle.
        instrument = dataSource;
        IsRealTime = false;
        StartDate = instrument.LastTickTime.Date;
        EndDate = instrument.LastTickTime;
        SelectedDatePeriod = datePeriods[0];
        Title = ResourceStrings.LookupString(-1879506854);
        // A theme change recolors the existing rows through BarColorizer.
        ThemeSelector.ThemeChanged += (sender, args) => BarColorizer.ApplyHighlights(PrintsCollection);

        // While the instrument is still loading, its GetDataFinished event rebuilds the table once
        // the data is there.
        if (!instrument.IsLoaded)
        {
            instrument.GetDataFinished += DataSourceOnUpdatePrints;
            AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
        }

        SetDataSource(dataSource);
        DataSourceOnClearPrints();
    }

    #endregion
    //==============================================================================
    #region Properties

    public event PropertyChangedEventHandler PropertyChanged;

    public string[] DatePeriods
    {
        get { return datePeriods; }
    }

    public string Title
    {
        get { return title; }
        set
        {
            title = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879488759));
        }
    }

    public int PriceScale
    {
        get { return priceScale; }
        set
        {
            priceScale = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879506870));
            // A new scale rebuilds the candle and all rows at that scale.
            UpdateSelectedPeriod();
        }
    }

    public string WaitingMessage
    {
        get { return waitingMessage; }
        set { waitingMessage = value; }
    }

    public bool IsEnabledWaitingLabel
    {
        get { return isEnabledWaitingLabel; }
        set
        {
            isEnabledWaitingLabel = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879506887));
        }
    }

    public bool IsEnabledPeriodSelector
    {
        get { return isEnabledPeriodSelector; }
        set
        {
            isEnabledPeriodSelector = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879506915));
        }
    }

    public bool IsEnabledApply
    {
        get { return isEnabledApply; }
        set
        {
            isEnabledApply = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879505921));
        }
    }

    public DateTime? StartDate
    {
        get { return startDate; }
        // Convert.ToDateTime on a boxed null returns DateTime.MinValue, which ReloadPrints checks
        // for.
        set { startDate = Convert.ToDateTime((object)value); }
    }

    public DateTime? EndDate
    {
        get { return endDate; }
        set { endDate = Convert.ToDateTime((object)value); }
    }

    public bool IsCustomPeriod
    {
        get { return isCustomPeriod; }
        set
        {
            isCustomPeriod = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879505942));
        }
    }

    public bool IsRealTime
    {
        get { return isRealTime; }
        set
        {
            isRealTime = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879505979));
        }
    }

    public string SelectedDatePeriod
    {
        get { return selectedDatePeriod; }
        set
        {
            selectedDatePeriod = value;
            OnPropertyChanged(nameof(PrintsCollection));
            UpdateSelectedPeriod();
        }
    }

    public DomRow SelectedAllPrices
    {
        get { return selectedAllPrices; }
        set
        {
            // Null and repeated values are ignored, so this setter never clears the selection.
            if (value == null || value == selectedAllPrices)
                return;

            selectedAllPrices = value;
            OnPropertyChanged(ResourceStrings.LookupString(-1879506005));
        }
    }

    public ThreadSafeObservableCollection<DomRow> PrintsCollection
    {
        get
        {
            lock (syncRoot)
                return printsCollection;
        }
        set
        {
            lock (syncRoot)
            {
                printsCollection = value;
                OnPropertyChanged(ResourceStrings.LookupString(-1879506045));
            }
        }
    }

    #endregion
    //==============================================================================
    #region Public methods

    public void SetDataSource(Instrument2 dataSource)
    {
        // Handlers are removed from the previous instrument so its ticks and resets stop reaching
        // this object. From the constructor, instrument already equals dataSource, so the handlers
        // are removed and re-added on the same instrument.
        if (instrument != null)
        {
            instrument.RemoveTicksHandler(new Instrument2.HandlerWrapper(DataSourceOnNewTicks));
            instrument.RemoveResetHandler(DataSourceOnReset);
        }

        instrument = dataSource;
        instrument.AddTicksHandler(new Instrument2.HandlerWrapper(DataSourceOnNewTicks));
        instrument.AddResetHandler(DataSourceOnReset);

        // A new hub is made per data source. Its TrackedIndex goes with each history request, and
        // its candle-updated callback delivers the result.
        eventHub = new MarketEventHub(instrument);
        eventHub.SubscribeCandleUpdated(new CandleIndexHandler(DataSourceOnCandleUpdate));

        customPeriodCandle = instrument.CurrentCandle;
        candle = instrument.CurrentCandle;
        candle = candle.ScaleIt(priceScale, false);
        UpdateSelectedPeriod();
    }

    public void ReloadPrints()
    {
        // The table is emptied and Apply and the period selector are disabled until
        // DataSourceOnCandleUpdate re-enables them.
        PrintsCollection.Clear();
        IsEnabledApply = false;
        IsEnabledPeriodSelector = false;
        IsEnabledWaitingLabel = true;
        // Both dates are moved back by TimeZoneOffset hours. A MinValue startDate is passed
        // unchanged because moving it back could leave the DateTime range and throw
        // ArgumentOutOfRangeException.
        instrument.RequestHistory(startDate == DateTime.MinValue ? startDate : startDate.AddHours(-instrument.TimeZoneOffset), endDate.AddHours(-instrument.TimeZoneOffset), eventHub.TrackedIndex);
    }

    #endregion
    //==============================================================================
    #region Protected methods

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void DataSourceOnReset()
    {
        UpdateSelectedPeriod();
    }

    private void UpdateSelectedPeriod()
    {
        try
        {
            // Only entry 7 marks the period as custom and enables Apply.
            IsCustomPeriod = datePeriods[7] == selectedDatePeriod;
            IsEnabledApply = IsCustomPeriod;

            // Each branch compares against one fixed entry; a value that matches none keeps the
            // previous candle.
            if (datePeriods[0] == selectedDatePeriod)
            {
                candle = instrument.CurrentCandle;
                IsRealTime = true;
            }

            if (datePeriods[1] == selectedDatePeriod)
            {
                candle = instrument.GetPreviousDayCandle();
                IsRealTime = false;
            }

            if (datePeriods[2] == selectedDatePeriod)
            {
                candle = instrument.GetCurrentWeekCandle();
                IsRealTime = true;
            }

            if (datePeriods[3] == selectedDatePeriod)
            {
                candle = instrument.GetPreviousWeekCandle();
                IsRealTime = false;
            }

            if (datePeriods[4] == selectedDatePeriod)
            {
                candle = instrument.GetCurrentMonthCandle();
                IsRealTime = true;
            }

            if (datePeriods[5] == selectedDatePeriod)
            {
                candle = instrument.GetPreviousMonthCandle();
                isRealTime = false;
            }

            if (datePeriods[6] == selectedDatePeriod)
            {
                candle = instrument.GetCurrentYearCandle();
                IsRealTime = true;
            }

            if (datePeriods[7] == selectedDatePeriod)
            {
                candle = customPeriodCandle;
                IsRealTime = false;
            }

            // The chosen candle is scaled by priceScale before the rows are rebuilt from it.
            candle = candle.ScaleIt(priceScale, false);
            DataSourceOnClearPrints();
        }
        catch (Exception exception)
        {
            // Any exception is logged at debug level, and the table keeps whatever state it had
            // reached.
            this.LogDebug(exception.Message);
        }
    }

    private void DataSourceOnNewTicks(List<Tick> ticks)
    {
        // Ticks are dropped unless isRealTime is set, so past periods stay fixed.
        if (!isRealTime)
            return;

        bool changed = false;
        foreach (var tick in ticks)
        {
            // Each tick is scaled like the candle so that its price lines up with the AllPrices
            // keys.
            var scaledTick = tick.ScaleIt(priceScale, false);
            candle.CalculateTick(scaledTick);
            // A false result means the price level has a null entry, so the candle changes but the
            // rows do not.
            if (!UpdatePriceLevel(scaledTick.Print.Price))
                continue;

            changed = true;
        }

        // Highlighting and the change notification are skipped when no row changed in the batch.
        if (!changed)
            return;

        HighlightExtremes();
        OnPropertyChanged(nameof(PrintsCollection));
    }

    private void DataSourceOnUpdatePrints()
    {
        DataSourceOnClearPrints();
    }

    /// <summary>
    /// Очистка коллекции выводимых таблицей принтов
    /// </summary>
    private void DataSourceOnClearPrints()
    {
        Title = "N Period All Prices " + instrument.Name;
        PrintsCollection.Clear();
        // Locking AllPrices keeps the enumeration consistent only against code that locks the same
        // object.
        lock (candle.AllPrices)
        {
            foreach (var kp in candle.AllPrices)
            {
                var key = kp.Key;
                var val = kp.Value;

                if (val == null)
                    continue;

                var row = new DomRow(val, instrument, priceScale, key);
                PrintsCollection.AddSorted(BarColorizer.ColorRow(row), comparer);
            }
        }

        HighlightExtremes();
        OnPropertyChanged(nameof(PrintsCollection));
    }

    private bool UpdatePriceLevel(int price)
    {
        // The tick price is the key; a null entry leaves the rows untouched.
        PriceInfo info = candle.AllPrices[price];
        if (info == null)
            return false;

        var row = new DomRow(info, instrument, priceScale, price);
        // The existing row at the same Level is removed and re-inserted so its position follows
        // the new volume. A level that grows from 10 to 40 moves above a row of 30.
        int index = PrintsCollection.IndexOf(x => x.Level == row.Level);
        if (index != -1)
            PrintsCollection.RemoveAt(index);

        PrintsCollection.AddSorted(BarColorizer.ColorRow(row), comparer);
        return true;
    }

    private void HighlightExtremes()
    {
        if (PrintsCollection.Count < 2)
            return;

        // Old highlights are cleared first so that only the current extremes carry them. Each
        // search in ResetHighlights resets only the first matching row.
        ResetHighlights();

        // MoreLinq MaxBy and MinBy return every tied element, and First picks one of them for each
        // highlight.
        DomRow maxTrades = PrintsCollection.MaxBy(x => x.trades).First();
        DomRow maxVolume = PrintsCollection.MaxBy(x => x.Volume).First();
        DomRow maxDelta = PrintsCollection.MaxBy(x => x.delta).First();
        DomRow minDelta = PrintsCollection.MinBy(x => x.delta).First();

        maxTrades.TradesBrush = BarColorizer.GetHighBrush();
        maxVolume.VolumeBrush = BarColorizer.GetHighBrush();
        maxDelta.DeltaBrush = BarColorizer.GetPositiveBrush();
        minDelta.DeltaBrush = BarColorizer.GetNegativeBrush();
    }

    private void ResetHighlights()
    {
        // Brushes are matched with Equals against the colorizer's brushes, so a row counts as
        // highlighted only while it holds one of those.
        int negativeDeltaIndex = PrintsCollection.IndexOf(x => Equals(x.DeltaBrush, BarColorizer.GetNegativeBrush()));
        if (negativeDeltaIndex >= 0)
            PrintsCollection[negativeDeltaIndex].DeltaBrush = BarColorizer.GetNeutralBrush();

        int positiveDeltaIndex = PrintsCollection.IndexOf(x => Equals(x.DeltaBrush, BarColorizer.GetPositiveBrush()));
        if (positiveDeltaIndex >= 0)
            PrintsCollection[positiveDeltaIndex].DeltaBrush = BarColorizer.GetNeutralBrush();

        int tradesIndex = PrintsCollection.IndexOf(x => Equals(x.TradesBrush, BarColorizer.GetHighBrush()));
        if (tradesIndex >= 0)
            PrintsCollection[tradesIndex].TradesBrush = BarColorizer.GetNeutralBrush();

        int volumeIndex = PrintsCollection.IndexOf(x => Equals(x.VolumeBrush, BarColorizer.GetHighBrush()));
        if (volumeIndex >= 0)
            PrintsCollection[volumeIndex].VolumeBrush = BarColorizer.GetNeutralBrush();
    }

    /// <summary>
    /// Обработчик <see cref="CandleIndexHandler"/> события
    /// </summary>
    // ReSharper disable once UnusedParameter.Local
    private void DataSourceOnCandleUpdate(Candle candleUpdate, int arg2)
    {
        // The history result replaces the custom candle unscaled and is displayed at the current
        // scale.
        var scaledCandle = candleUpdate.ScaleIt(priceScale, false);
        customPeriodCandle = candleUpdate;
        candle = scaledCandle;
        // A result whose last time lies within 60 s of the instrument's last tick is treated as
        // live, so later ticks update it. A gap of 30 s turns it on; a gap of 90 s does not.
        if (Math.Abs((candle.LastTime - instrument.LastTickTime).TotalSeconds) < 60)
            isRealTime = true;
        DataSourceOnClearPrints();
        // Re-enables the controls that ReloadPrints disabled and hides the waiting label.
        IsEnabledApply = true;
        IsEnabledPeriodSelector = true;
        IsEnabledWaitingLabel = false;
    }

    #endregion
}
