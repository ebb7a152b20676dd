/*
 * Finds sideways ranges on a candle chart and draws them as horizontal blocks. On each completed
 * bar the indicator opens a range after a pullback against the trend, widens the open range, or
 * ends it once two closes in a row fall outside it. Series 0 and 1 carry the range's high and low,
 * and series 2 carries the busiest price of the range's merged candle. An open range is drawn in
 * the neutral colour and redrawn in the swing-up or swing-down colour when it breaks. All state
 * sits behind _syncRoot and is cleared on a new session or by ResetHandler when the settings
 * change.
 */
using IndicatorsParameters = SyveFen.Indicators.IndicatorsParameters;
using System;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;

public sealed class SwingVolumeIndicator : Indicator
{
    private bool _inRange;
    /// <summary>
    /// 1 after an up move, -1 after a down move, and 0 when DetectTrend found neither.
    /// </summary>
    private int _trend;
    /// <summary>
    /// Zero means no bound is set; the painting block near the end of CalculateBar runs only while
    /// both bounds are nonzero.
    /// </summary>
    private int _rangeHigh;
    private int _rangeLow;
    /// <summary>
    /// Index of the first bar covered by the open range.
    /// </summary>
    private int _rangeStart;
    /// <summary>
    /// Positive values count ranges opened in an up trend and negative values count ranges opened
    /// in a down trend. A range opened against the current sign restarts the count at 1 or -1.
    /// </summary>
    private int _swingCount;
    private int _currentBar;
    private readonly object _syncRoot;
    private ChartCore _chart;
    /// <summary>
    /// The last _currentBar handled, so that repeated calls for the same index do nothing.
    /// </summary>
    private int _lastBar;

    public SwingVolumeIndicator(string name, IndicatorsParameters.HRangesSettings settings, ChartCore chart)
        : base(chart.Data.CandleCreator, name, chart)
    {
        _syncRoot = new object();
        _chart = chart;
        // The indicator works on its own copy of the settings. The same handler runs once here to
        // build the three series, and again on every OnChange.
        Settings = settings.Clone();
        var reset = new ResetHandler { Owner = this, RangeSettings = (IndicatorsParameters.HRangesSettings)Settings };
        Settings.OnChange += reset.HandleReset;
        reset.HandleReset(this, EventArgs.Empty);
    }

    /// <summary>
    /// Works on bar index - 1 and reads only the two bars before it: index 10 gives _currentBar 9
    /// and compares candles 8 and 7. Nothing is done while _currentBar is below 5. Any exception is
    /// logged at debug level with only its message and ends the work for that bar.
    /// </summary>
    public override void CalculateBar(int index)
    {
        IndicatorsParameters.HRangesSettings hRangesSettings = null;
        try
        {
            lock (_syncRoot)
            {
                hRangesSettings = (IndicatorsParameters.HRangesSettings)Settings;
                _currentBar = index - 1;
                if (_lastBar != _currentBar)
                {
                    _lastBar = _currentBar;
                    if (_currentBar < 5)
                    {
                        return;
                    }

                    // A session boundary between the last two bars drops the open range and the
                    // trend before this bar is examined.
                    if (_chart.Data.IsNewSession(Candles[_currentBar - 1].BeginTime, Candles[_currentBar].BeginTime, true))
                    {
                        _inRange = false;
                        _trend = 0;
                        _rangeHigh = 0;
                        _rangeLow = 0;
                        _rangeStart = 0;
                        _swingCount = 0;
                    }

                    if (!_inRange)
                    {
                        // In an up trend, candle _currentBar - 1 closing below the high of the
                        // candle before it opens a range at _currentBar. The range runs from the
                        // higher of those two highs down to that candle's own low. The down branch
                        // mirrors this.
                        if (_trend == 1 && Candles[_currentBar - 1].Close < Candles[_currentBar - 2].High)
                        {
                            _inRange = true;
                            _rangeHigh = Math.Max(Candles[_currentBar - 1].High, Candles[_currentBar - 2].High);
                            _rangeLow = Candles[_currentBar - 1].Low;
                            _rangeStart = _currentBar;
                            // For example, a count of 2 becomes -1, and -1 becomes -2.
                            _swingCount = _swingCount > 0 ? -1 : _swingCount - 1;
                        }
                        else if (_trend == -1 && Candles[_currentBar - 1].Close > Candles[_currentBar - 2].Low)
                        {
                            _inRange = true;
                            _rangeHigh = Candles[_currentBar - 1].High;
                            _rangeLow = Math.Min(Candles[_currentBar - 1].Low, Candles[_currentBar - 2].Low);
                            _rangeStart = _currentBar;
                            _swingCount = _swingCount < 0 ? 1 : _swingCount + 1;
                        }
                        else
                        {
                            // When no range opens, the trend is refreshed for later bars, so a
                            // range cannot open on the same bar where the trend is first found.
                            _trend = DetectTrend();
                        }
                    }

                    // A range must be at least two bars old before it can break or be widened
                    // here.
                    if (_inRange && _currentBar - _rangeStart >= 2)
                    {
                        // Two closes in a row below the low end the range as a down swing. Every
                        // bar from _rangeStart to _currentBar - 1 is recoloured SwingDn and given
                        // the final bounds.
                        if (Candles[_currentBar - 1].Close < _rangeLow && Candles[_currentBar - 2].Close < _rangeLow)
                        {
                            _inRange = false;
                            var rangeCandle = new Candle();

                            // Bar _currentBar itself is not painted; the range ends at the bar
                            // before it.
                            for (var i = _rangeStart; i < _currentBar; i++)
                            {
                                rangeCandle.AddCandle(Candles[i]);
                                DataSerieses[0].SetValue(new Value
                                {
                                    value = _rangeHigh,
                                    Color = hRangesSettings.SwingDn
                                }, i);

                                DataSerieses[1].SetValue(new Value
                                {
                                    value = _rangeLow,
                                    Color = hRangesSettings.SwingDn
                                }, i);
                            }

                            // Zero marks "no volume level" when the merged candle's busiest level
                            // has no more volume than VolumeFilter.
                            var volumePrice = 0;
                            if (rangeCandle.MaxVolLevel.Vol > hRangesSettings.VolumeFilter)
                            {
                                volumePrice = rangeCandle.MaxVolLevel.Price;
                            }

                            for (var i = _rangeStart; i < _currentBar; i++)
                            {
                                DataSerieses[2].SetValue(new Value
                                {
                                    value = volumePrice,
                                    Color = hRangesSettings.VolColor
                                }, i);
                            }

                            _rangeHigh = 0;
                            _rangeLow = 0;
                            _trend = DetectTrend();
                            // This recursive call runs inside the same lock, which is allowed
                            // because lock is reentrant. It lowers _currentBar by one, and with
                            // _inRange now false and a fresh trend, the pair one bar further back
                            // can open a new range at once. For example, 9 reruns as 8 and
                            // compares candles 7 and 6.
                            CalculateBar(_currentBar);
                            return;
                        }

                        // Two closes in a row above the high end the range as an up swing. This
                        // mirrors the downside branch, using SwingUp.
                        if (Candles[_currentBar - 1].Close > _rangeHigh && Candles[_currentBar - 2].Close > _rangeHigh)
                        {
                            _inRange = false;
                            var rangeCandle = new Candle();
                            for (var i = _rangeStart; i < _currentBar; i++)
                            {
                                rangeCandle.AddCandle(Candles[i]);
                                DataSerieses[0].SetValue(new Value
                                {
                                    value = _rangeHigh,
                                    Color = hRangesSettings.SwingUp
                                }, i);

                                DataSerieses[1].SetValue(new Value
                                {
                                    value = _rangeLow,
                                    Color = hRangesSettings.SwingUp
                                }, i);
                            }

                            var volumePrice = 0;
                            if (rangeCandle.MaxVolLevel.Vol > hRangesSettings.VolumeFilter)
                            {
                                volumePrice = rangeCandle.MaxVolLevel.Price;
                            }

                            for (var i = _rangeStart; i < _currentBar; i++)
                            {
                                DataSerieses[2].SetValue(new Value
                                {
                                    value = volumePrice,
                                    Color = hRangesSettings.VolColor
                                }, i);
                            }

                            _rangeHigh = 0;
                            _rangeLow = 0;
                            _trend = DetectTrend();
                            CalculateBar(_currentBar);
                            return;
                        }

                        // A close below the low followed by a close back at or above it counts as
                        // a false break. The low moves down to the lowest of the two lows and the
                        // old low, and the range stays open: a low of 100 with lows of 97 and 99
                        // becomes 97.
                        if (Candles[_currentBar - 2].Close < _rangeLow && Candles[_currentBar - 1].Close >= _rangeLow)
                        {
                            _rangeLow = Math.Min(Math.Min(Candles[_currentBar - 2].Low, Candles[_currentBar - 1].Low), _rangeLow);
                        }

                        // The same false-break rule widens the high.
                        if (Candles[_currentBar - 2].Close > _rangeHigh && Candles[_currentBar - 1].Close <= _rangeHigh)
                        {
                            _rangeHigh = Math.Max(Math.Max(Candles[_currentBar - 2].High, Candles[_currentBar - 1].High), _rangeHigh);
                        }
                    }

                    // While a range is open, a bar that closes at or below the high can raise the
                    // high to its own high. A bar that closes at or above the low can lower the
                    // low to its own low. The whole range so far is then repainted in NeutColor.
                    if (_rangeHigh != 0 && _rangeLow != 0)
                    {
                        if (Candles[_currentBar - 1].Close <= _rangeHigh)
                        {
                            _rangeHigh = Math.Max(_rangeHigh, Candles[_currentBar - 1].High);
                        }

                        if (Candles[_currentBar - 1].Close >= _rangeLow)
                        {
                            _rangeLow = Math.Min(_rangeLow, Candles[_currentBar - 1].Low);
                        }

                        // Merging the range's candles into one gives the volume profile from which
                        // MaxVolLevel is read.
                        var rangeCandle = new Candle();
                        for (var i = _rangeStart; i < _currentBar; i++)
                        {
                            rangeCandle.AddCandle(Candles[i]);
                            DataSerieses[0].SetValue(new Value
                            {
                                value = _rangeHigh,
                                Color = hRangesSettings.NeutColor
                            }, i);

                            DataSerieses[1].SetValue(new Value
                            {
                                value = _rangeLow,
                                Color = hRangesSettings.NeutColor
                            }, i);
                        }

                        var volumePrice = 0;
                        if (rangeCandle.MaxVolLevel.Vol > hRangesSettings.VolumeFilter)
                        {
                            volumePrice = rangeCandle.MaxVolLevel.Price;
                        }

                        // Series 2 gets the same price on every bar of the range, which draws one
                        // horizontal line.
                        for (var i = _rangeStart; i < _currentBar; i++)
                        {
                            DataSerieses[2].SetValue(new Value
                            {
                                value = volumePrice,
                                Color = hRangesSettings.VolColor
                            }, i);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    /// <summary>
    /// Walks back from _currentBar - 1 to bar 1 and returns the direction of the nearest bar whose
    /// close broke out of the previous bar's range. It returns 1 for a close above that bar's high,
    /// -1 for a close below its low, and 0 if no bar did or an exception was logged.
    /// </summary>
    private int DetectTrend()
    {
        var trend = 0;
        try
        {
            var bar = _currentBar - 1;
            while (bar > 0)
            {
                if (Candles[bar].Close > Candles[bar - 1].High)
                {
                    trend = 1;
                    break;
                }

                if (Candles[bar].Close < Candles[bar - 1].Low)
                {
                    trend = -1;
                    break;
                }

                bar--;
            }
        }
        catch (Exception e)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, e.Message, new object[0]);
        }

        return trend;
    }

    /// <summary>
    /// Event target that clears its owner's range state under the owner's lock and rebuilds the
    /// series that CalculateBar writes to.
    /// </summary>
    private sealed class ResetHandler
    {
        public SwingVolumeIndicator Owner;
        public IndicatorsParameters.HRangesSettings RangeSettings;

        public void HandleReset(object sender, EventArgs e)
        {
            lock (Owner._syncRoot)
            {
                Owner._inRange = false;
                Owner._trend = 0;
                Owner._rangeHigh = 0;
                Owner._rangeLow = 0;
                Owner._rangeStart = 0;
                Owner._swingCount = 0;
                Owner._currentBar = 0;
                // Series order matters: CalculateBar writes highs to index 0, lows to index 1 and
                // volume prices to index 2. Only the two bound series take Width from the
                // settings.
                Owner.DataSerieses.Clear();

                Owner.DataSerieses.Add(new DataSeries
                {
                    OverlayOnPrice = true,
                    VisualType = VisualMode.HBlocks,
                    Width = RangeSettings.Width
                });

                Owner.DataSerieses.Add(new DataSeries
                {
                    OverlayOnPrice = true,
                    VisualType = VisualMode.HBlocks,
                    Width = RangeSettings.Width
                });

                Owner.DataSerieses.Add(new DataSeries
                {
                    OverlayOnPrice = true,
                    VisualType = VisualMode.HBlocks
                });

                Owner.Refresh();
            }
        }
    }
}
