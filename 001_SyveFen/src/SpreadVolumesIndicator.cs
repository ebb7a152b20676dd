/*
 * A chart indicator that groups big trades into boxes keyed by the bid and ask quote just before
 * each trade, then paints buy and sell volume per box. OnBigTrades opens a new box in the shared
 * levels list when the quote changes; otherwise it adds volume to the current box. Draw walks that
 * list from newest to oldest, stepping left. The constructor subscribes both trade handlers, and
 * Delete, or a periodic disposed-chart check, unsubscribes them.
 */
using ChartWindows;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using System;
using System.Collections.Generic;
using System.Drawing;

public sealed class SpreadVolumesIndicator : Indicator
{
    private readonly StringFormat stringFormat;
    /// <summary>
    /// The bid and ask of the box being filled. A change in either price starts a new box.
    /// </summary>
    private OBVENO.Types.MarketData lastAsk;
    private OBVENO.Types.MarketData lastBid;
    private readonly SyveFen.Chartingg.ChartCore chart;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first batch runs the disposed-chart check.
    /// </summary>
    private DateTime lastCheck;
    /// <summary>
    /// PositionBounds fields are reused here: Width holds the ask price, X the bid price, Height
    /// the buy volume and Y the sell volume.
    /// </summary>
    private PositionBounds currentLevel;
    private readonly List<PositionBounds> levels;

    public SpreadVolumesIndicator(CandleCreator candleCreator, string name, SpreadVolumesIndicatorSettings settings, SyveFen.Chartingg.ChartCore chart)
        : base(candleCreator, name, chart)
    {
        this.chart = chart;
        this.stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        this.lastAsk = new OBVENO.Types.MarketData();
        this.lastBid = new OBVENO.Types.MarketData();
        this.levels = new List<PositionBounds>();
        // The indicator keeps the result of settings.Clone() and refreshes whenever that object
        // raises OnChange.
        base.Settings = settings.Clone();
        base.Settings.OnChange += this.OnRefreshRequested;
        chart.Data.Instrument.AddBigTradesHandler(this.OnBigTrades);
        chart.Data.Instrument.AddTradeHandler(this.OnTrade);
    }

    private void OnTrade(OBVENO.Types.BigTrade e)
    {
    }

    private void OnBigTrades(List<OBVENO.Types.BigTrade> trades)
    {
        try
        {
            try
            {
                // The disposed check runs at most once per 30 seconds. When the chart is gone,
                // both handlers are removed and the batch is dropped.
                if (DateTime.Now > this.lastCheck.AddSeconds(30.0))
                {
                    this.lastCheck = DateTime.Now;
                    if (this.chart.IsDisposed)
                    {
                        this.chart.Data.Instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(this.OnBigTrades));
                        this.chart.Data.Instrument.RemoveTradeHandler(new Instrument2.TradeCallback(this.OnTrade));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
            }
            // An empty batch returns before levels is touched.
            if (trades.Count == 0)
            {
                return;
            }
            using (List<OBVENO.Types.BigTrade>.Enumerator enumerator = trades.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    OBVENO.Types.BigTrade current = enumerator.Current;
                    // Trades marked Between have no side and are skipped entirely.
                    if (current.Direction != OBVENO.DataFeedsCore.TradeDirection.Between)
                    {
                        // Example: trades at quotes 100/101, 100/101, then 100/102 yield two
                        // boxes, and the second trade adds its volume to the first box.
                        if (current.PrevAsk.Price != this.lastAsk.Price || current.PrevBid.Price != this.lastBid.Price || this.currentLevel == null)
                        {
                            this.lastAsk = current.PrevAsk;
                            this.lastBid = current.PrevBid;
                            this.currentLevel = new PositionBounds
                            {
                                Width = this.lastAsk.Price,
                                X = this.lastBid.Price
                            };
                            if (current.Direction == OBVENO.DataFeedsCore.TradeDirection.Buy)
                            {
                                this.currentLevel.Height = current.CumulativeVol;
                            }
                            else if (current.Direction == OBVENO.DataFeedsCore.TradeDirection.Sell)
                            {
                                this.currentLevel.Y = current.CumulativeVol;
                            }
                            lock (this.levels)
                            {
                                this.levels.Add(this.currentLevel);
                            }
                            continue;
                        }
                        if (current.Direction == OBVENO.DataFeedsCore.TradeDirection.Buy)
                        {
                            this.currentLevel.Height += current.CumulativeVol;
                        }
                        else if (current.Direction == OBVENO.DataFeedsCore.TradeDirection.Sell)
                        {
                            this.currentLevel.Y += current.CumulativeVol;
                        }
                    }
                }
            }
            lock (this.levels)
            {
                // Once more than 400 boxes exist, the oldest 200 are removed, which keeps the list
                // bounded.
                if (this.levels.Count > 400)
                {
                    this.levels.RemoveRange(0, 200);
                }
            }
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    public override void Draw(Graphics graphics, IPanel panel, ChartLayout layout, TimeAndSalesSettings settings)
    {
        try
        {
            // Nothing is drawn for history-only data or when GetCurrentRow is negative.
            if (!this.chart.Data.IsHistoryOnly)
            {
                if (layout.GetCurrentRow() >= 0)
                {
                    SpreadVolumesIndicatorSettings spreadVolumesIndicatorSettings = (SpreadVolumesIndicatorSettings)base.Settings;
                    List<PositionBounds> list = this.levels;
                    SolidBrush solidBrush = new SolidBrush(spreadVolumesIndicatorSettings.SellColor);
                    SolidBrush solidBrush2 = new SolidBrush(spreadVolumesIndicatorSettings.BuyColor);
                    int num = -1;
                    for (int j = list.Count - 1; j >= 0; j--)
                    {
                        num++;
                        PositionBounds level = list[j];
                        // The x position of the n-th newest box. For example, current row 500,
                        // Spacing 2, Width 40 and Offset 10 give 490, 448, 406 and so on; drawing
                        // stops at the first negative x.
                        int num2 = layout.GetCurrentRow() - num * (spreadVolumesIndicatorSettings.Spacing + spreadVolumesIndicatorSettings.Width) - spreadVolumesIndicatorSettings.Offset;
                        if (num2 < 0)
                        {
                            return;
                        }
                        int num3 = layout.GetRowY(level.Width, true);
                        // The box height is the distance between the row at the ask price and the
                        // row at the ask price plus one. The same height is used for both boxes.
                        int num4 = num3 - layout.GetRowY(level.Width + 1, true);
                        int num5 = layout.GetRowY(level.X, true);
                        Rectangle rectangle = new Rectangle(num2, num3, spreadVolumesIndicatorSettings.Width, num4);
                        Rectangle rectangle2 = new Rectangle(num2, num5, spreadVolumesIndicatorSettings.Width, num4);
                        // Buy volume is drawn at the ask row and sell volume at the bid row. A
                        // side with zero volume draws nothing.
                        if (level.Height != 0m)
                        {
                            graphics.FillRectangle(solidBrush2, rectangle);
                            graphics.DrawString(level.Height.ToString(), settings.labelFont, Brushes.Black, rectangle, this.stringFormat);
                        }
                        if (level.Y != 0m)
                        {
                            graphics.FillRectangle(solidBrush, rectangle2);
                            graphics.DrawString(level.Y.ToString(), settings.labelFont, Brushes.Black, rectangle2, this.stringFormat);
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

    public override void Delete()
    {
        try
        {
            // The handlers are removed before base.Delete so no later batch reaches this instance.
            // A failure here is logged and deletion continues.
            this.chart.Data.Instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(this.OnBigTrades));
            this.chart.Data.Instrument.RemoveTradeHandler(new Instrument2.TradeCallback(this.OnTrade));
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
        base.Delete();
    }

    private void OnRefreshRequested(object sender, EventArgs args)
    {
        base.Refresh();
    }
}
