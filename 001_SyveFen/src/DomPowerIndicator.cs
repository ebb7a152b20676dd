/*
 * Turns market-depth updates into a five-series chart indicator: series 0 shows negative ask
 * volume, series 1 bid volume, series 2 and 3 the highest and lowest bid-minus-ask delta seen in
 * each candle, and series 4 a gray zero line. The constructor wires three inputs. Depth batches
 * from the hub replay into whichever candle brackets their timestamp. Bar-time events update the
 * status text and redraw. Realtime depth from the instrument writes only into the last candle. The
 * indicator registers as a listener on creation, and Delete removes the realtime handler and
 * lowers the listener count.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;
using Color = System.Drawing.Color;
using DateTime = System.DateTime;
using Exception = System.Exception;
using EventArgs = System.EventArgs;
using List = System.Collections.Generic.List<OBVENO.Types.OBVENOMarketDepthEventArgs>;
using Predicate = System.Predicate<OBVENO.Types.OBVENOMarketDepthEventArgs>;

public sealed class DomPowerIndicator : Indicator
{
    // Fields
    private MarketEventHub _marketEventHub;
    private Instrument2 _createdOnTimeframe;
    private DateTime _time = default;

    // Methods
    public DomPowerIndicator(ChartCore chart, Instrument2 instrument, CandleCreator candleCreator, DOMPowerSetting settings) : base(candleCreator, ResourceStrings.LookupString(-1879465795))
    {
        // Settings are cloned so edits to the caller's object do not reach this indicator; changes
        // made through Settings fire OnChange, which calls Refresh.
        Settings = settings.Clone();
        Chart = chart;
        var inst = Chart.Data.Instrument;
        inst.SetListenerCount(inst.GetListenerCount() + 1);
        _createdOnTimeframe = instrument;
        _marketEventHub = new MarketEventHub(instrument);
        // Series order matters: every other method addresses them by index 0 to 4.
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses[0].VisualType = VisualMode.Line;
        DataSerieses[1].VisualType = VisualMode.Line;
        DataSerieses[2].VisualType = VisualMode.Upper;
        DataSerieses[3].VisualType = VisualMode.Lower;
        DataSerieses[4].VisualType = VisualMode.Line;
        // A single zero value at bar 0 draws the baseline that ask (negative) and bid (positive)
        // volumes extend from.
        DataSerieses[4].SetValue(new Value
        {
            value = 0.0,
            Color = Color.Gray
        }, 0);
        _marketEventHub.SubscribeDepthUpdated(new DepthEventsHandler(MarketDepthDelta));
        _marketEventHub.SubscribeBarTimeChanged(new TimeIndexHandler(MarketDepth));
        IndicatorSettings indicatorSettings = Settings;
        indicatorSettings.OnChange += delegate (object sender, EventArgs e)
        {
            Refresh();
        };
        State = string.Empty;
        _createdOnTimeframe.AddDepthHandler(new DepthEventsHandler(MarketDepthDeltaRealtime));
    }

    /// <summary>
    /// Exceptions are swallowed here, so a failed bar just keeps its previous colors.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        try
        {
            // Bar 0 starts a full recalculation, so every series is emptied first, including the
            // zero baseline set in the constructor.
            if (bar == 0)
            {
                foreach (var series in DataSerieses)
                {
                    series.Values.Clear();
                }
            }

            // Colors are reapplied from the current settings on each bar, so a settings change
            // recolors values that depth handlers already stored.
            var setting = (DOMPowerSetting) Settings;
            var askValue = DataSerieses[0].GetValue(bar);
            askValue.Color = setting.Asks;
            var bidValue = DataSerieses[1].GetValue(bar);
            bidValue.Color = setting.Bids;
            var upperValue = DataSerieses[2].GetValue(bar);
            upperValue.Color = setting.Delta;
            var lowerValue = DataSerieses[3].GetValue(bar);
            lowerValue.Color = setting.Delta;
        }
        catch
        {
        }
    }

    /// <summary>
    /// The handler is removed before base.Delete so realtime depth stops writing into series that
    /// are being torn down.
    /// </summary>
    public override void Delete()
    {
        try
        {
            _createdOnTimeframe.RemoveDepthHandler(new DepthEventsHandler(MarketDepthDeltaRealtime));
            _createdOnTimeframe.SetListenerCount(_createdOnTimeframe.GetListenerCount() - 1);
            base.Delete();
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    /// <summary>
    /// Runs on bar-time changes. It shows the time in State and redraws at most once per second;
    /// _time starts at DateTime.MinValue, so the first call always redraws.
    /// </summary>
    private void MarketDepth(DateTime time, int index)
    {
        try
        {
            State = string.Format(ResourceStrings.LookupString(-1879465811), time);
            if (DateTime.Now > _time.AddSeconds(1.0))
            {
                Chart.DrawNow(ChartControl.ChartChangedArgs.MousePositionChanged);
                _time = DateTime.Now;
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    /// <summary>
    /// Rebuilds the two books from a depth batch in arrival order and writes totals into the candle
    /// containing each update's time. startIndex only moves forward, so later updates search from
    /// the last matched candle, which relies on the batch being time-ordered.
    /// </summary>
    private void MarketDepthDelta(List depth)
    {
        try
        {
            State = ResourceStrings.LookupString(-1879465832);
            var bids = new List();
            var asks = new List();
            var setting = (DOMPowerSetting) Settings;
            var startIndex = 0;
            foreach (var item in depth)
            {
                var level = item;
                var target = bids;
                if (level.type == OBVENO.DataFeedsCore.MarketDataType.Ask)
                {
                    target = asks;
                }

                // Any existing entry at this price is removed from both sides before adding, so a
                // level that moves from bid to ask is counted once.
                asks.RemoveAll(new Predicate(delegate (OBVENOMarketDepthEventArgs e)
                {
                    return e.price == level.price;
                }));

                bids.RemoveAll(new Predicate(delegate (OBVENOMarketDepthEventArgs e)
                {
                    return e.price == level.price;
                }));

                target.Add(level);

                // Only levels with nonzero volume are counted, so a zero-volume update removes its
                // price from the totals.
                var askCount = 0;
                var bidCount = 0;
                var askVolume = 0;
                var bidVolume = 0;
                foreach (var ask in asks)
                    if (ask.Volume != 0)
                    {
                        askCount++;
                        askVolume = askVolume + ask.Volume;
                    }

                foreach (var bid in bids)
                    if (bid.Volume != 0)
                    {
                        bidCount++;
                        bidVolume = bidVolume + bid.Volume;
                    }

                // Values are written only when both books are non-empty and hold equally many
                // levels. This skips intermediate states while a batch is being applied.
                if ((askCount != 0) && (bidCount != 0) && (askCount == bidCount))
                {
                    var found = false;
                    // The loop stops at Count - 2 because each candle's range ends at the next
                    // candle's BeginTime; the last candle is handled below.
                    for (var index = startIndex; index < Candles.Count - 1; index++)
                    {
                        if ((askVolume == 0) || (bidVolume == 0))
                        {
                            found = true;
                            continue;
                        }

                        if ((Candles[index].BeginTime <= level.time) && (Candles[index + 1].BeginTime > level.time))
                        {
                            found = true;
                            startIndex = index;
                            var askSeries = DataSerieses[0];
                            askSeries.SetValue(new Value
                            {
                                value = -askVolume,
                                Color = setting.Asks,
                            }, startIndex);
                            var bidSeries = DataSerieses[1];
                            bidSeries.SetValue(new Value
                            {
                                value = bidVolume,
                                Color = setting.Bids,
                            }, startIndex);
                            double delta = bidVolume - askVolume;
                            var upper = DataSerieses[2].GetValue(startIndex);
                            var lower = DataSerieses[3].GetValue(startIndex);
                            // Zero counts as unset, so the first delta always replaces it. For
                            // deltas 5, -3, 8 in one candle: upper goes 0→5→8. Lower goes 0→5→-3,
                            // because the first 5 fills the unset lower.
                            if ((delta > upper.value) || (upper.value == 0.0))
                            {
                                upper.value = delta;
                            }

                            if ((delta < lower.value) || (lower.value == 0.0))
                            {
                                lower.value = delta;
                            }

                            lower.Color = upper.Color = setting.Delta;
                            break;
                        }
                    }

                    // Reached when no bracketing candle was found and the update is at or after
                    // the last candle's start, so it belongs to the open candle.
                    if (!found && (level.time >= Candles[Candles.Count - 1].BeginTime))
                    {
                        startIndex = Candles.Count - 1;
                        var askSeries = DataSerieses[0];
                        askSeries.SetValue(new Value
                        {
                            value = -askVolume,
                            Color = setting.Asks,
                        }, startIndex);
                        var bidSeries = DataSerieses[1];
                        bidSeries.SetValue(new Value
                        {
                            value = bidVolume,
                            Color = setting.Bids,
                        }, startIndex);
                        double delta = bidVolume - askVolume;
                        var upper = DataSerieses[2].GetValue(startIndex);
                        var lower = DataSerieses[3].GetValue(startIndex);
                        if ((delta > upper.value) || (upper.value == 0.0))
                        {
                            upper.value = delta;
                        }

                        if ((delta < lower.value) || (lower.value == 0.0))
                        {
                            lower.value = delta;
                        }

                        lower.Color = upper.Color = setting.Delta;
                    }
                }
            }

            // Max/min are recomputed for all closed candles after the batch; the open candle is
            // handled by the realtime path.
            for (var i = 0; i < Candles.Count - 1; i++)
            {
                CalculateMaxMin(i);
            }

            State = string.Empty;
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    /// <summary>
    /// Writes the instrument's aggregated ask and bid volume into the last candle, using the same
    /// delta envelope rule as MarketDepthDelta, then refreshes max/min for that candle only.
    /// </summary>
    private void MarketDepthDeltaRealtime(List arg)
    {
        try
        {
            DOMPowerSetting dom = (DOMPowerSetting) Settings;
            int index = Candles.Count - 1;
            DataSerieses[0].SetValue(new Value
            {
                value = -_createdOnTimeframe.Depth.askVolume,
                Color = dom.Asks,
            }, index);
            DataSerieses[1].SetValue(new Value
            {
                value = _createdOnTimeframe.Depth.bidVolume,
                Color = dom.Bids,
            }, index);
            double num2 = _createdOnTimeframe.Depth.bidVolume - _createdOnTimeframe.Depth.askVolume;
            Value value3 = DataSerieses[2].GetValue(index);
            Value value4 = DataSerieses[3].GetValue(index);
            if ((num2 > value3.value) || (value3.value == 0.0))
            {
                value3.value = num2;
            }

            if ((num2 < value4.value) || (value4.value == 0.0))
            {
                value4.value = num2;
            }

            value3.Color = value4.Color = dom.Delta;
            CalculateMaxMin(index);
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message, new object[0]);
        }
    }
}
