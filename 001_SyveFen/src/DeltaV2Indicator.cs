/*
 * Plots two per-bar series from candle data: a delta equal to Ask minus Bid, and a range candle
 * spanning the bar's MinDelta to MaxDelta with the delta as its close. The constructor clones the
 * settings and adds the range series before the delta series. It picks the range series' visual
 * type from the mode and subscribes to the clone's change event, which reapplies that choice and
 * calls Refresh. CalculateBar fills both series for one bar and then calls CalculateMaxMin. In
 * minimized mode every plotted value is an absolute size.
 */
using System;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;

public sealed class DeltaV2Indicator : Indicator
{
    private DataSeries _deltaSeries;
    private readonly DataSeries _rangeSeries;

    public DeltaV2Indicator(CandleCreator candleCreator, string name, DeltaV2Settings settings)
        : base(candleCreator, name)
    {
        Settings = settings.Clone();

        var rangeSeries = new DataSeries();
        rangeSeries.VisualType = VisualMode.Candle;
        rangeSeries.ShowCurrentValue = false;
        _rangeSeries = rangeSeries;
        _rangeSeries.GetValue(0).Color = settings.DiapazonColor;
        DataSerieses.Add(_rangeSeries);

        _deltaSeries = new DataSeries();
        DataSerieses.Add(_deltaSeries);

        if (settings.Mode == DeltaV2Settings.DeltaVisualMode.Bars)
            _rangeSeries.VisualType = VisualMode.Hide;
        if (settings.Mode == DeltaV2Settings.DeltaVisualMode.Candles)
            _rangeSeries.VisualType = VisualMode.Candle;
        if (settings.Mode == DeltaV2Settings.DeltaVisualMode.HighLow)
            _rangeSeries.VisualType = VisualMode.HighLow;

        Settings.OnChange += OnSettingsChanged;
    }

    public override void CalculateBar(int bar)
    {
        try
        {
            var settings = (DeltaV2Settings)Settings;

            if (bar >= Candles.Count)
                return;

            // Example: Ask 120 and Bid 150 give -30, which minimized mode plots as 30. Only a
            // positive delta gets BuyColor, so both -30 and 0 are drawn in SellColor.
            int delta = Candles[bar].Ask - Candles[bar].Bid;
            bool minimized = settings.MinimizedMode;
            int absDelta = Math.Abs(delta);

            var deltaValue = new Value();
            deltaValue.value = minimized ? absDelta : delta;
            deltaValue.Color = delta > 0 ? settings.BuyColor : settings.SellColor;
            _deltaSeries.SetValue(deltaValue, bar);

            var rangeValue = new Value();
            rangeValue.value = minimized ? Math.Abs(Candles[bar].MinDelta) : Candles[bar].MinDelta;
            rangeValue.Color = settings.DiapazonColor;

            // With MaxDelta 40, MinDelta -70 and delta -30, the minimized candle is Open 0, High
            // 70, Low 30, Close 30. The low also takes the delta into account, so the close never
            // falls below it.
            if (minimized)
            {
                int maxAbs = Math.Abs(Candles[bar].MaxDelta);
                int minAbs = Math.Abs(Candles[bar].MinDelta);
                rangeValue.AdditionalObj = new PriceBar
                {
                    Open = 0d,
                    High = Math.Max(maxAbs, minAbs),
                    Low = Math.Min(Math.Min(maxAbs, minAbs), absDelta),
                    Close = deltaValue.value
                };
            }
            else
            {
                // Unminimized, the same bar is Open 0, High 40, Low -70, Close -30.
                rangeValue.AdditionalObj = new PriceBar
                {
                    Open = 0d,
                    High = Candles[bar].MaxDelta,
                    Low = Candles[bar].MinDelta,
                    Close = deltaValue.value
                };
            }

            _rangeSeries.SetValue(rangeValue, bar);
            CalculateMaxMin(bar);
        }
        catch (Exception ex)
        {
            // Errors are only logged, so a failure partway through can leave the delta value
            // stored without its range value.
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }

    private void OnSettingsChanged(object sender, EventArgs args)
    {
        var settings = (DeltaV2Settings)Settings;

        if (settings.Mode == DeltaV2Settings.DeltaVisualMode.Bars)
            _rangeSeries.VisualType = VisualMode.Hide;
        if (settings.Mode == DeltaV2Settings.DeltaVisualMode.Candles)
            _rangeSeries.VisualType = VisualMode.Candle;
        if (settings.Mode == DeltaV2Settings.DeltaVisualMode.HighLow)
            _rangeSeries.VisualType = VisualMode.HighLow;

        Refresh();
    }
}
