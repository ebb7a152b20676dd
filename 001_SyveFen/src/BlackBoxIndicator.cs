/*
 * Shows signals from the instrument's BlackBox request as marks on the price chart, with dots in
 * the first series and arrows in the second. A full request with every raw candle goes out once at
 * least 201 candles exist. After the first reply, each new candle sends a smaller request with up
 * to the last 249 candles. Replies come back through the MarketEventHub callback. It filters items
 * by level, puts each one on the candle whose time span holds it, and may raise an alert for the
 * bar before the newest. canUpdate is cleared when an incremental request goes out and set again
 * when a reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SyveFen.Chartingg;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Indicators.other;
using SyveFen.Alerts;
using Color = System.Drawing.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using static OBVENO.DataFeedsCore.MarketDepth;
using OBVENO.DataFeedsCore;
using OBVENO.Common.Logging;
using System.Drawing;
using ChartWindows;

public sealed class BlackBoxIndicator : SyveFen.Indicators.Indicator
{
    private readonly ChartCore chartCore;
    private readonly MarketEventHub eventHub;

    /// <summary>
    /// Set by the first reply and never cleared; until then OnNewObvenoCandle sends no request.
    /// </summary>
    private bool isReady;
    private Instrument2 instrument;
    /// <summary>
    /// Midpoint of the absolute levels in the first reply when AutoFilter is on; AddItem uses it in
    /// place of the settings filter while AutoFilter stays on.
    /// </summary>
    private double autoFilterLevel;

    /// <summary>
    /// Holds items from replies whose index is not -1; drawing works from each reply's own list,
    /// not from this one.
    /// </summary>
    private readonly List<BlackBoxItem> items = new List<BlackBoxItem>();

    private bool needsFullLoad = true;
    /// <summary>
    /// Never set back to true, so a reload after a settings change keeps the auto level taken from
    /// the first reply.
    /// </summary>
    private bool isFirstUpdate = true;
    private bool canUpdate = true;

    /// <summary>
    /// Bar index of the last alert; a second signal landing on that same bar gives no second alert.
    /// </summary>
    private int lastAlertBar = -1;

    /// <summary>
    /// Falls back to the first session instrument when the chart has none. The settings are cloned,
    /// and any change on the clone raises OnChange, which rebuilds everything through Load.
    /// </summary>
    public BlackBoxIndicator(ChartCore core, BlackBoxSettings settings) : base(core.Data.CandleCreator, "BlackBox")
    {
        chartCore = core;
        instrument = core.Data.Instrument;
        if (instrument == null)
            instrument = AppSession.Instruments[0];

        eventHub = new MarketEventHub(instrument);

        Settings = settings.Clone();

        // Series 0 holds dots and series 1 holds arrows; AddItem writes to these two indexes.
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());

        DataSerieses[0].OverlayOnPrice = true;
        DataSerieses[0].VisualType = SyveFen.Indicators.other.VisualMode.Dots;

        DataSerieses[1].OverlayOnPrice = true;
        DataSerieses[1].VisualType = SyveFen.Indicators.other.VisualMode.Arrows;

        Settings.OnChange += (p, t) => Load();
    }

    private void Load()
    {
        try
        {
            // Fresh series drop every mark drawn with the old settings, so marks come back with
            // the new filter and colors once the next reply arrives.
            DataSerieses[0] = new DataSeries();
            DataSerieses[1] = new DataSeries();

            DataSerieses[0].OverlayOnPrice = true;
            DataSerieses[0].VisualType = SyveFen.Indicators.other.VisualMode.Dots;
            DataSerieses[1].OverlayOnPrice = true;
            DataSerieses[1].VisualType = SyveFen.Indicators.other.VisualMode.Arrows;
            // canUpdate stays false during the reload so that OnNewObvenoCandle does not start an
            // incremental request in the middle of it.
            canUpdate = false;
            items.Clear();
            needsFullLoad = true;
            CalculateBar(0);
            canUpdate = true;
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }

    /// <summary>
    /// Only the full load does work here; the bar argument is ignored and later bars arrive through
    /// OnNewObvenoCandle.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        try
        {
            if (needsFullLoad)
            {
                // The flag is cleared only after the candle check, so with fewer than 201 candles
                // the full load is tried again on later bars until enough candles have arrived.
                var candles = new List<TimeStamped>();
                for (var i = 0; i < chartCore.Data.CandleCreator.RawCandles.Count; i++)
                {
                    var candle = chartCore.Data.CandleCreator.RawCandles[i];
                    candles.Add(new TimeStamped { Close = candle.Close, Time = candle.BeginTime });
                }

                if (candles.Count < 201)
                {
                    State = "Wait data";
                    return;
                }

                needsFullLoad = false;
                // The callback is subscribed only on the path that sends the full request, just
                // before that request goes out.
                eventHub.SubscribeBlackBoxUpdated(OnBlackBoxUpdated);

                // The final argument is 0 here and 3 for incremental requests in OnNewObvenoCandle.
                instrument.RequestBlackBoxSignals(candles, eventHub.TrackedIndex, 0);
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }

    public override void OnNewObvenoCandle(SyveFen.Candle newCandle)
    {
        try
        {
            if (!isReady)
                return;

            if (!canUpdate)
                return;

            // Cleared before the request; OnBlackBoxUpdated sets it back when the reply arrives.
            canUpdate = false;

            var candles = new List<TimeStamped>();
            // Takes at most the last 250 candles but leaves out the newest. With 1000 raw candles,
            // i runs from 750 to 998, giving 249 candles. Under 200 collected, no request is sent.
            for (var i = Math.Max(0, chartCore.Data.CandleCreator.RawCandles.Count - 250); i < chartCore.Data.CandleCreator.RawCandles.Count - 1; i++)
            {
                var candle = chartCore.Data.CandleCreator.RawCandles[i];
                candles.Add(new TimeStamped { Close = candle.Close, Time = candle.BeginTime });
            }

            if (candles.Count < 200)
                return;

            instrument.RequestBlackBoxSignals(candles, eventHub.TrackedIndex, 3);
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }

    /// <summary>
    /// Handles every reply: items with index -1 are drawn but not stored in items.
    /// </summary>
    private void OnBlackBoxUpdated(List<BlackBoxItem> newItems, int index)
    {
        try
        {
            if (index != -1)
                items.AddRange(newItems);

            canUpdate = true;

            if (isFirstUpdate)
            {
                isFirstUpdate = false;
                if (((BlackBoxSettings) Settings).AutoFilter)
                {
                    // A value of 0 marks min and max as unset, so the first nonzero absolute level
                    // fills both. With levels 2, -8 and 5, min is 2, max is 8 and the filter is 5.
                    // An empty reply gives 0, which lets every item pass.
                    double min = 0, max = 0;
                    foreach (var value in newItems)
                    {
                        if (Math.Abs(value.Level) > max || max == 0)
                            max = Math.Abs(value.Level);
                        if (Math.Abs(value.Level) < min || min == 0)
                            min = Math.Abs(value.Level);
                    }

                    ((BlackBoxSettings) Settings).filter = autoFilterLevel = min + (max - min)*0.5;
                }
            }

            // Runs for every reply, index -1 included, after the auto level is set, so the first
            // reply is filtered by its own midpoint.
            foreach (var value in newItems)
                AddItem(value);

            isReady = true;
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }

    /// <summary>
    /// Items whose absolute level is below the active filter are dropped. The loop walks candles
    /// from newest to oldest and matches i where candle i-1 begins at or before the item time and
    /// candle i begins after it, so the mark lands on bar i-1. An item at or after the newest
    /// candle's start finds no bar.
    /// </summary>
    private void AddItem(BlackBoxItem item)
    {
        try
        {
            var s = (BlackBoxSettings) Settings;
            var filter = autoFilterLevel;

            if (!s.AutoFilter)
                filter = s.filter;

            if (Math.Abs(item.Level) < filter)
                return;

            for (var i = chartCore.Data.CandleCreator.RawCandles.Count - 1; i >= 1; i--)
            {
                if (chartCore.Data.CandleCreator.RawCandles[i].BeginTime <= item.Time || chartCore.Data.CandleCreator.RawCandles[i - 1].BeginTime > item.Time)
                    continue;

                int position;
                // Buy and SideEnergy items sit 3 below the candle low in the buy color; all others
                // sit 3 above the high in the sell color. A low of 1500 gives 1497.
                if (item.Type == BlackBoxItemType.Buy || item.Type == BlackBoxItemType.SideEnergy)
                    position = chartCore.Data.CandleCreator.RawCandles[i - 1].Low - 3;
                else
                    position = chartCore.Data.CandleCreator.RawCandles[i - 1].High + 3;

                var value = new SyveFen.Indicators.other.Value
                {
                    AdditionalObj = item,
                    value = position,
                    Color = item.Type == BlackBoxItemType.Buy || item.Type == BlackBoxItemType.SideEnergy
                    ? ((BlackBoxSettings)Settings).BuyColor : ((BlackBoxSettings)Settings).SellColor
                };

                var last = DataSerieses[0].GetValue(i - 1);
                var last1 = DataSerieses[1].GetValue(i - 1);
                // A mark is written only while both series are still 0 at that bar, so the first
                // item to reach a bar keeps it. The series choice tests Energy, not SideEnergy, so
                // a SideEnergy item gets buy placement and color but goes to the arrow series.
                if (last.value == 0 && last1.value == 0)
                {
                    if (item.Type == BlackBoxItemType.Buy || item.Type == BlackBoxItemType.Energy)
                        DataSerieses[0].SetValue(value, i - 1);
                    else
                        DataSerieses[1].SetValue(value, i - 1);

                    // Alerts fire only when the matched bar is the one just before the newest
                    // candle; lastAlertBar is updated even when UseAlerts is off.
                    if (lastAlertBar != i && i == chartCore.Data.CandleCreator.RawCandles.Count - 1)
                    {
                        lastAlertBar = i;
                        if (s.UseAlerts)
                        {
                            // A failure here is logged as an error and does not stop the mark
                            // already written.
                            try
                            {
                                var alert = new Alert(chartCore.Parameters.Layout)
                                {
                                    Instrument = chartCore.Data.Instrument.Name,
                                    Time = DateTime.Now,
                                    Message = "Signal"
                                };

                                alert.ForeGround = value.Color.To();
                                alert.BackGround = s.AlertBGColor;
                                alert.SoundPath = s.AlertFile;

                                AppSession.Alerts.ShowAlert(alert);
                            }
                            catch (Exception exception)
                            {
                                LoggerHelper.LogError(this, exception.Message);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }
}
