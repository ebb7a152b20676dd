/*
 * Builds, for each chart candle, an open/high/low/close bar of trade volume counted only when open
 * interest changed, and can print those four numbers as rows under a clusters chart. The first
 * CalculateBar call starts loading: it subscribes to big-trade replies and requests them for the
 * last candle's session. Once history arrives, it maps each trade to its candle and attaches live
 * ticks, which always go to the last candle. Every tick passed to ProcessTicks is buffered in
 * pendingTicks so a settings change can clear the series and replay them. lastOpenInterest is
 * shared across all bars and calls, so ticks must arrive in time order.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;

public sealed class OiClusterIndicator : SyveFen.Indicators.Indicator
{
    private readonly ChartCore chart;
    private readonly Instrument2 instrument;
    private readonly MarketEventHub eventHub;
    /// <summary>
    /// Stays 0 until the first big-trade reply arrives; that reply is dropped and the range
    /// requested again, and every later reply is processed.
    /// </summary>
    private int loadStage;
    private readonly DataSeries series;
    /// <summary>
    /// Set in the constructor and cleared by the first CalculateBar, so loading starts once per
    /// instance.
    /// </summary>
    private bool pendingLoad;
    private bool ticksSubscribed;
    /// <summary>
    /// Open interest of the previous tick; 0 means no baseline yet, so the next tick only seeds it.
    /// </summary>
    private int lastOpenInterest;
    /// <summary>
    /// Every processed tick, kept for RebuildFromTicks; all access goes through Monitor on the list
    /// itself.
    /// </summary>
    private readonly List<OBVENO.Types.Tick> pendingTicks;
    private DateTime lastTickTime;
    private int rowHeight = 15; // 60-pixel clusters panel / 4 rows, as MarketInterestSettings._height

    public OiClusterIndicator(CandleCreator candleCreator, string name, ChartCore chart, OIAnalyzerSettings settings)
        : base(candleCreator, name, chart)
    {
        this.chart = chart;
        this.instrument = chart.Data.Instrument;
        this.eventHub = new MarketEventHub(this.instrument);
        this.pendingTicks = new List<OBVENO.Types.Tick>();
        // In clusters mode the candle plot is hidden and Draw prints the bar values as text
        // instead.
        this.series = new DataSeries { VisualType = settings.ClustersMode ? VisualMode.Hide : VisualMode.Candle };
        this.DataSerieses.Add(this.series);
        this.Settings = settings.Clone();
        this.Settings.OnChange += OISettingsChanged;
        ((OIAnalyzerSettings)this.Settings).AddSettingsChanged(RebuildFromTicks);
        this.pendingLoad = true;
    }

    /* ======================================= Methods ======================================= */

    void OISettingsChanged(object sender, EventArgs args)
    {
        OIAnalyzerSettings settings = (OIAnalyzerSettings)this.Settings;
        foreach (var value in this.series.Values)
        {
            Value item = value;
            System.Drawing.Color color = settings.BuyColor;
            item.Color = color;
        }

        OIAnalyzerSettings current = (OIAnalyzerSettings)this.Settings;
        this.series.VisualType = current.ClustersMode ? VisualMode.Hide : VisualMode.Candle;
    }

    void RebuildFromTicks()
    {
        // Reset so the first replayed tick becomes the baseline again, as on first load.
        this.lastOpenInterest = 0;
        this.series.Values.Clear();
        List<OBVENO.Types.Tick> ticks;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(this.pendingTicks, ref lockTaken);
            // The buffer is copied and emptied under the lock; ProcessTicks adds each replayed
            // tick back, so afterwards it holds only ticks that matched a candle.
            ticks = this.pendingTicks.ToList<OBVENO.Types.Tick>();
            this.pendingTicks.Clear();
        }
        finally
        {
            if (lockTaken)
                {
                    Monitor.Exit(this.pendingTicks);
                }
        }

        // The candle search resumes from the last match, so a tick earlier than its predecessor
        // finds no candle and is skipped.
        int startIndex = 0;
        foreach (OBVENO.Types.Tick tick in ticks)
        {
            DateTime time = tick.Time;
            for (int index = startIndex; index < this.Candles.Count; index++)
            {
                if (this.Candles[index].BeginTime <= time && this.Candles[index].LastTime >= time)
                {
                    startIndex = index;
                    ProcessTicks(new List<OBVENO.Types.Tick> {tick}, index);
                    break;
                }
            }
        }
    }

    public override void CalculateBar(int bar)
    {
        // Later bars are filled only by the trade and tick callbacks.
        if (!this.pendingLoad) return;
        this.pendingLoad = false;
        this.StartLoading();
    }

    void StartLoading()
    {
        if (this.instrument == null) return;
        this.eventHub.SubscribeBigTradesUpdated(new BigTradeListHandler(this.OnBigTradesReceived));
        this.RequestBigTrades();
    }

    void RequestBigTrades()
    {
        var candles = this.chart.Data.Candles;
        // From defaults to local midnight of the last candle's day, shifted back by the offset:
        // with TimeZoneOffset 3 and a last candle at 22:30 on day D, local time is 01:30 on D+1,
        // its date is D+1, and from becomes 21:00 on D.
        DateTime dateTime = candles[candles.Count - 1].BeginTime;
        DateTime localTime = dateTime.AddHours((double) this.instrument.TimeZoneOffset);
        DateTime from = localTime.Date.AddHours((double) (-this.instrument.TimeZoneOffset));
        DateTime time = candles[candles.Count - 1].LastTime;
        if (this.instrument.Exchange != null)
        {
            // When the exchange returns the working session containing the last candle's end, its
            // bounds converted to UTC replace both ends of the range.
            Tuple<DateTime, DateTime> tuple = this.instrument.Exchange.GetWorkingDateTime(time, true);
            if (tuple != null)
            {
                from = this.instrument.Exchange.ToUtcTime(tuple.Item1);
                time = this.instrument.Exchange.ToUtcTime(tuple.Item2);
            }
        }

        // Replies arrive through eventHub in OnBigTradesReceived.
        this.instrument.RequestBigTrades(from, time, this.eventHub.TrackedIndex, 0, 0, this.chart.Data.IsHistoryOnly, this.eventHub);
    }

    private void OnBigTradesReceived(List<BigTrade> trades, int count)
    {
        // Only the first reply takes this branch, since loadStage is never set back to 0.
        if (this.loadStage == 0)
        {
            this.loadStage = 1;
            this.eventHub.ResetTrackedIndex();
            this.RequestBigTrades();
            return;
        }

        // Sorting by time lets the candle scan below resume from the previous match instead of
        // restarting at the first candle.
        trades = trades.OrderBy(GetTradeTime).ToList<BigTrade>();
        if (!this.ticksSubscribed)
        {
            // Live ticks are attached once, on the first processed reply, and then feed the last
            // candle through ApplyTicks.
            this.instrument.AddTicksHandler(new Instrument2.HandlerWrapper(this.ApplyTicks));
        }

        this.ticksSubscribed = true;
        try
        {
            int startIndex = 0;
            foreach (BigTrade trade in trades)
            {
                DateTime time = trade.Time;
                for (int index = startIndex; index < this.Candles.Count; index++)
                {
                    // A trade belongs to the candle whose BeginTime..LastTime range contains its
                    // time, inclusive at both ends; trades outside every candle are ignored.
                    if (this.Candles[index].BeginTime <= time && this.Candles[index].LastTime >= time)
                    {
                        startIndex = index;
                        ProcessTicks(trade.Prints, index);
                        break;
                    }
                }
            }

            this.Refresh();
        }
        catch (Exception ex)
        {
            // An error stops mapping the remaining trades and skips Refresh, but the chart is
            // still redrawn.
            LoggerHelper.LogDebug(this, ex.Message);
        }

        this.chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
    }

    public void ApplyTicks(List<OBVENO.Types.Tick> ticks)
    {
        // Live ticks count toward the newest candle whatever their timestamps.
        ProcessTicks(ticks, this.Candles.Count - 1);
    }

    public override void Delete()
    {
        try
        {
            // Removal errors are swallowed so settings unsubscription and base.Delete still run.
            if (this.ticksSubscribed)
            {
                this.instrument.RemoveTicksHandler(new Instrument2.HandlerWrapper(this.ApplyTicks));
            }
        }
        catch { }
        ((OIAnalyzerSettings)this.Settings).RemoveSettingsChanged(RebuildFromTicks);
        base.Delete();
    }

    void ProcessTicks(List<OBVENO.Types.Tick> ticks, int barIndex)
    {
        bool lockTaken = false;
        try
        {
            Monitor.Enter(this.pendingTicks, ref lockTaken);
            // Buffered before counting so RebuildFromTicks can replay these ticks later.
            this.pendingTicks.AddRange(ticks);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(this.pendingTicks);
            }
        }

        double startValue = 0;
        OIAnalyzerSettings settings = (OIAnalyzerSettings)this.Settings;
        // In cumulative mode a bar starts from the previous bar's Close, carrying the running
        // total forward; otherwise it starts at 0, as it does when the previous bar has no
        // PriceBar yet.
        if (settings.CumulativeMode)
        {
            if (barIndex > 0)
            {
                Value previous = this.series.GetValue(barIndex - 1);
                
                if (previous.AdditionalObj != null)
                {
                    startValue = ((PriceBar) previous.AdditionalObj).Close;
                }
            }
        }

        Value value = this.series.GetValue(barIndex);
        PriceBar t = null;
        if (value.AdditionalObj == null)
        {
            t = new PriceBar {Open = startValue, High = startValue, Low = startValue, Close = startValue};
            value.AdditionalObj = t;
        }
        else
        {
            t = (PriceBar) value.AdditionalObj;
            // A bar still at Open == Close == 0 is rebuilt so it takes the cumulative start value
            // once the previous bar has one.
            if (t.Open == t.Close && t.Open == 0)
            {
                t = new PriceBar {Open = startValue, High = startValue, Low = startValue, Close = startValue};
                value.AdditionalObj = t;
            }
        }

        value.Color = ((OIAnalyzerSettings) this.Settings).BuyColor;
        foreach (OBVENO.Types.Tick tick in ticks)
        {
            int oi = 0;
            if (this.lastOpenInterest != 0)
            {
                // The sign of the open-interest change sets the sign of the volume: with
                // lastOpenInterest 1000, mode Buys and a Buy tick of volume 3, OI 1005 adds 3 to
                // Close and OI 998 subtracts 3; ticks in the other direction or with unchanged OI
                // leave the bar alone.
                oi = tick.OI - this.lastOpenInterest;
                if (oi != 0)
                {
                    if ((((OIAnalyzerSettings) this.Settings).OIMode == OIAnalyzerSettings.Mode.Buys &&
                         tick.Direction == TradeDirection.Buy) ||
                        (((OIAnalyzerSettings) this.Settings).OIMode == OIAnalyzerSettings.Mode.Sells &&
                         tick.Direction == TradeDirection.Sell))
                    {
                        int k = oi > 0 ? tick.Print.Volume : -tick.Print.Volume;
                        t.Close += k;
                        if (t.Close > t.High)
                        {
                            t.High = t.Close;
                        }

                        if (t.Close < t.Low)
                        {
                            t.Low = t.Close;
                        }
                    }
                }
            }

            // The baseline advances on every tick, counted or not, so the next change is measured
            // from this tick.
            this.lastOpenInterest = tick.OI;
            this.lastTickTime = tick.Time;
        }

        this.CalculateMaxMin(barIndex);
    }

    public override void Draw(Graphics graphics, SyveFen.Indicators.other.IPanel panel, ChartLayout layout, TimeAndSalesSettings o)
    {
        OIAnalyzerSettings oIAnalyzerSettings = (OIAnalyzerSettings) this.Settings;
        oIAnalyzerSettings.SetPanel(panel);
        // The panel is handed to the settings first; the text rows appear only with ClustersMode
        // on and a clusters chart.
        if (!oIAnalyzerSettings.ClustersMode) return;
        if (o.barsType != SyveFen.BarsType.Clusters) return;
        // Rows start 3 pixels below the panel top and are rowHeight - 1 pixels tall: with panel Y
        // 100 and rowHeight 15 the four rows begin at 103, 117, 131 and 145.
        int num = panel.Rectangle.Y + 2;
        Rectangle rectangle2 = panel.Rectangle;
        int y = rectangle2.Y;
        Rectangle rectangle3 = panel.Rectangle;
        // Bottom end of the vertical column separators, 2 pixels above the panel's bottom edge.
        int height = y + rectangle3.Height - 2;
        // Column i2 shows candle o.minTradeSize - i2, so column 0 shows candle minTradeSize and
        // column 1 the one before it; the loop stops once the index leaves the candle range.
        int num2 = o.minTradeSize + 1;
        int num3 = this.rowHeight - 1;
        num++;
        int num4 = num;
        Color color = Color.FromArgb(120, o.Settings.BackGround.InvertAColour());
        Pen pen = new Pen(color);
        int num5 = 140;
        // Holds the largest column x drawn, so the horizontal lines below end at the last column's
        // right edge.
        int num6 = 0;
        for (int i2 = 0; i2 <= o.tickStep + 1d; i2++)
        {
            num2--;
            if (num2 < 0 || num2 > this.Candles.Count - 1)
            {
                break;
            }

            int num7 = layout.GetColumnX(i2);
            Value value = this.series.GetValue(num2);
            if (value != null && value.AdditionalObj != null)
            {
                PriceBar priceBar = value.AdditionalObj as PriceBar;
                int num8 = o.candleCount;
                // Columns wider than 2 pixels start 1 pixel further right.
                if (o.candleCount > 2)
                {
                    num8--;
                    num7++;
                }

                if (num7 > num6)
                {
                    num6 = num7;
                }

                int y2 = num;
                SolidBrush solidBrush = new SolidBrush(oIAnalyzerSettings.BuyColor);
                Rectangle layoutRectangle = new Rectangle(num7, y2, o.candleCount, num3);
                graphics.DrawString(priceBar.Open.ToString(CultureInfo.InvariantCulture), o.labelFont, solidBrush,
                    layoutRectangle, DrawingHelpers.NoWrapLeftStringFormat);
                y2 += num3;
                layoutRectangle = new Rectangle(num7, y2, o.candleCount, num3);
                graphics.DrawString(priceBar.High.ToString(CultureInfo.InvariantCulture), o.labelFont, solidBrush,
                    layoutRectangle, DrawingHelpers.NoWrapLeftStringFormat);
                y2 += num3;
                layoutRectangle = new Rectangle(num7, y2, o.candleCount, num3);
                graphics.DrawString(priceBar.Low.ToString(CultureInfo.InvariantCulture), o.labelFont, solidBrush,
                    layoutRectangle, DrawingHelpers.NoWrapLeftStringFormat);
                y2 += num3;
                layoutRectangle = new Rectangle(num7, y2, o.candleCount, num3);
                graphics.DrawString(priceBar.Close.ToString(CultureInfo.InvariantCulture), o.labelFont, solidBrush,
                    layoutRectangle, DrawingHelpers.NoWrapLeftStringFormat);
                y2 += num3;
                // Separator at the column's right edge, running from the top row to near the panel
                // bottom.
                graphics.DrawLine(pen, num7 + o.candleCount, num, num7 + o.candleCount, height);
            }
        }
        
        num6 += o.candleCount;
        Brush gradientBrush = o.Settings.BackGround.To().GetGradientBrush(o.Settings.BackGround.InvertAColour(), 70.0);
        Brush brush = new SolidBrush(o.ClusterSettings.Foreground.To());
        // Caption boxes 140 pixels wide are drawn at the left over the first columns, one resource
        // caption per row, each followed by a line across all columns.
        Rectangle rectangle4 = new Rectangle(0, num, num5, num3);
        graphics.FillRectangle(gradientBrush, rectangle4);
        graphics.DrawRectangle(pen, rectangle4);
        graphics.DrawString(ResourceStrings.LookupString(-1879464348), o.labelFont, brush, rectangle4, DrawingHelpers.NoWrapLeftStringFormat);
        num += num3;
        graphics.DrawLine(pen, 0, num, num6, num);
        rectangle4 = new Rectangle(0, num, num5, num3);
        graphics.FillRectangle(gradientBrush, rectangle4);
        graphics.DrawRectangle(pen, rectangle4);
        graphics.DrawString(ResourceStrings.LookupString(-1879464343), o.labelFont, brush, rectangle4, DrawingHelpers.NoWrapLeftStringFormat);
        num += num3;
        graphics.DrawLine(pen, 0, num, num6, num);
        rectangle4 = new Rectangle(0, num, num5, num3);
        graphics.FillRectangle(gradientBrush, rectangle4);
        graphics.DrawRectangle(pen, rectangle4);
        graphics.DrawString(ResourceStrings.LookupString(-1879464354), o.labelFont, brush, rectangle4, DrawingHelpers.NoWrapLeftStringFormat);
        num += num3;
        graphics.DrawLine(pen, 0, num, num6, num);
        rectangle4 = new Rectangle(0, num, num5, num3);
        graphics.FillRectangle(gradientBrush, rectangle4);
        graphics.DrawRectangle(pen, rectangle4);
        graphics.DrawString(ResourceStrings.LookupString(-1879464380), o.labelFont, brush, rectangle4, DrawingHelpers.NoWrapLeftStringFormat);
        num += num3;
        graphics.DrawLine(pen, 0, num, num6, num);
        // Closes the grid with a line along the top of the first row.
        graphics.DrawLine(pen, 0, num4, num6, num4);
    }

    private static DateTime GetTradeTime(BigTrade item)
    {
        BigTrade bigTrade = item;
        return bigTrade.Time;
    }
}
