/*
 * Draws large trades as cluster marks over the price chart, filed per candle into three series:
 * ask-side levels, bid-side levels, and levels where both sides qualified. On the first
 * CalculateBar the indicator registers HandleTrades with a MarketEventHub and requests trades for
 * a time window taken from the last raw candle. HandleTrades sorts each batch by time and passes
 * every trade to CreateObject for the candle whose time span contains it. On first load it stores
 * the batch and, unless the chart is history-only, attaches a live handler that puts new trades on
 * the last candle. The series and stored list are shared across hub callbacks, live callbacks and
 * settings changes under one lock, and a settings change clears the series and replays the stored
 * trades.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Linq;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;

public sealed class BigTradeIndicator : Indicator
{
    /// <summary>
    /// Holds the first loaded batch plus every live trade, so a settings change can rebuild all
    /// marks from it.
    /// </summary>
    private readonly List<BigTrade> _listBigTrades = new List<BigTrade>();
    /// <summary>
    /// Zero means no batch has been accepted yet, so HandleTrades treats its first callback as a
    /// signal to re-request.
    /// </summary>
    private int _bars;
    private bool isFirstLoad = true;
    private MarketEventHub _eventHub;
    private Instrument2 _instrument;

    private bool firstStart = true;
    private ChartCore chartCore;

    /// <summary>
    /// Guards the series values and the stored list against the hub callback, the live handler and
    /// the settings handler running together.
    /// </summary>
    private object lockObj = new object();

    public BigTradeIndicator(Instrument2 info, ChartCore chart, MarketStopSettings marketStopSettings)
        : base(chart.Data.CandleCreator, "SyveFen")
    {
        chartCore = chart;
        _instrument = info;
        _eventHub = new MarketEventHub(_instrument);
        // Series order is fixed: 0 is ask levels, 1 is bid levels, 2 is levels where both sides
        // qualified. CreateObject indexes them by these positions.
        this.DataSerieses.Add(new DataSeries{VisualType = VisualMode.BigTrades});
        this.DataSerieses[0].OverlayOnPrice = true;
        this.DataSerieses.Add(new DataSeries{VisualType = VisualMode.BigTrades});
        this.DataSerieses[1].OverlayOnPrice = true;
        this.DataSerieses.Add(new DataSeries{VisualType = VisualMode.BigTrades});
        this.DataSerieses[2].OverlayOnPrice = true;
        Settings = marketStopSettings.Clone();
        // The lock is re-entrant on the same thread, so the nested lock inside HandleTrades does
        // not block here.
        Settings.OnChange += (_, __) =>
        {
            Refresh();
            lock (lockObj)
            {
                DataSerieses[0].Values.Clear();
                DataSerieses[1].Values.Clear();
                DataSerieses[2].Values.Clear();
                HandleTrades(_listBigTrades, 1);
            }
        };
    }


    /// <summary>
    /// Registration comes before the request so the reply can reach HandleTrades.
    /// </summary>
    private void GetMarketDepth()
    {
        _eventHub.SubscribeBigTradesUpdated(new BigTradeListHandler(HandleTrades));
        ShowMarketDepth();
    }

    /// <summary>
    /// Assumes at least one raw candle exists, since it reads the last one. With offset 3 and a
    /// last candle starting 22:30 UTC, local time is 01:30 next day, which truncates to midnight,
    /// and subtracting 3 gives 21:00 UTC. That is the start of the local day.
    /// </summary>
    private void ShowMarketDepth()
    {
        DateTime dateTo;
        DateTime dateFrom;

        dateTo = chartCore.Data.CandleCreator.RawCandles[chartCore.Data.CandleCreator.RawCandles.Count - 1].BeginTime;
        dateFrom = dateTo.AddHours(_instrument.TimeZoneOffset);
        dateFrom = dateFrom.Date.AddHours(-_instrument.TimeZoneOffset);

        dateTo = chartCore.Data.CandleCreator.RawCandles[chartCore.Data.CandleCreator.RawCandles.Count - 1].LastTime;

        // When the exchange reports a working session for the end time, its bounds replace the
        // computed window.
        if (_instrument.Exchange != null)
        {
            var working = _instrument.Exchange.GetWorkingDateTime(dateTo, true);
            if (working != null)
            {
                dateFrom = _instrument.Exchange.ToUtcTime(working.Item1);
                dateTo = _instrument.Exchange.ToUtcTime(working.Item2);
            }
        }

        _instrument.RequestBigTrades(dateFrom, dateTo, _eventHub.TrackedIndex, 0, 0,
            chartCore.Data.IsHistoryOnly,
            _eventHub);
    }

    private void HandleTrades (List<BigTrade> e, int index)
    {
        lock (lockObj)
        {
            // The first callback's trades are dropped. The tracked index is reset and the same
            // window is requested again, and only the reply to that request gets drawn.
            if (_bars == 0)
            {
                _bars = 1;
                _eventHub.ResetTrackedIndex ();
                ShowMarketDepth ();
                return;
            }

            // Sorting lets barIndex only move forward, so each search resumes at the last matched
            // candle. Trades at candles 3, 3 and 5 scan 0–3, then start at 3, then 3–5. Trades
            // outside every candle span are skipped.
            e = e.OrderBy (t => t.Time).ToList ();

            var barIndex = 0;
            foreach (var trade in e)
            {
                var time = trade.Time;
                for (var i = barIndex; i < Candles.Count; i++)
                {
                    if (Candles[i].BeginTime <= time && Candles[i].LastTime >= time)
                    {
                        barIndex = i;
                        CreateObject(trade, i);
                        break;
                    }
                }
            }
            Refresh();

            // Only the first accepted batch is stored, and the live handler is attached just once.
            if (isFirstLoad)
            {
                _listBigTrades.AddRange (e);
                if (!chartCore.Data.IsHistoryOnly)
                    _instrument.AddBigTradesHandler (new Instrument2.BigTradeHandler (ecs =>
                    {
                        lock (lockObj)
                        {
                            _listBigTrades.AddRange (ecs);
                            foreach (var big in ecs)
                            {
                                // Live trades are not time-matched and are always placed on the
                                // newest candle.
                                CreateObject (big, Candles.Count - 1);
                            }
                        }
                    }));
                isFirstLoad = false;
            }

            chartCore.DrawNow (SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
        }
    }
    /// <summary>
    /// A volume below its filter prints as "X". Ask 50 with AskFilter 100 and bid 200 gives "200
    /// X". Buy and Sell both give bid then ask, and any other direction gives an empty string.
    /// </summary>
    private string getConsolidationText(BigTrade trade)
    {
        var settings = (MarketStopSettings) Settings;
        var ask = trade.NewAsk.Volume.ToString();
        var bid = trade.NewBid.Volume.ToString();

        if (trade.NewAsk.Volume < settings.AskFilter)
        {
            ask = "X";
        }
        if (trade.NewBid.Volume < settings.BidFilter)
        {
            bid = "X";
        }


        if (trade.Direction == TradeDirection.Buy)
        {
            return bid + " " + ask;
        }

        if (trade.Direction == TradeDirection.Sell)
        {
            return bid + " " + ask;
        }

        return string.Empty;
    }

    private void CreateObject(BigTrade trade, int index)
    {
        BigTrade bigTrade;

        // When the chart is scaled, volumes and FirstPrice come from the scaled copy, while the
        // Prev/New price checks below still read the unscaled trade.
        if (chartCore.Parameters.ChartScale != 1)
        {
            var scale = chartCore
                .Parameters.ChartScale;
            bigTrade = trade.ScaleIt(
                scale
                , chartCore
                    .Parameters.ScaleByLowerValue);
        }
        else
        {
            bigTrade = trade;
        }

        var settings = (MarketStopSettings) Settings;



        var ask = DataSerieses[0].GetValue(index);

        // Cluster data is built the first time a candle gets a mark, using the settings current at
        // that moment.
        if (ask.AdditionalObj == null)
        {
            ask.AdditionalObj = new ClusterData2
            {
                MinBigTrade = settings.AskFilter,
                Values = new List<PriceLevel>(),
                VisualType = settings.VisualType,
                Size = settings.Size,
                FixedSizes = settings.FixedSizes
            };
            ask.CLusterGradientRate = settings.ClusterOpacility;
            ask.Color = settings.AskColorr.To();
        }

        var askAdd = (ClusterData2) ask.AdditionalObj;
        // Each candle keeps at most one level per FirstPrice in each series.
        var currentBaseAsk =
            askAdd.Values.FirstOrDefault(e => e.Price == bigTrade.FirstPrice);


        var bid = DataSerieses[1].GetValue(index);
        if (bid.AdditionalObj == null)
        {
            bid.AdditionalObj = new ClusterData2
            {
                MinBigTrade = settings.BidFilter,
                Values = new List<PriceLevel>(),
                VisualType = settings.VisualType,
                Size = settings.Size,
                FixedSizes = settings.FixedSizes
            };
            bid.CLusterGradientRate = settings.ClusterOpacility;
            bid.Color = settings.BidColorr.To();
        }
        var bidAdd = (ClusterData2) bid.AdditionalObj;

        var currentBaseSell =
            bidAdd.Values.FirstOrDefault(e => e.Price == bigTrade.FirstPrice);


        // An ask level is added or updated only when the new ask volume meets the filter and the
        // ask price equals the previous ask price. An existing level keeps the larger volume and
        // gains another text line.
        if (bigTrade.NewAsk.Volume >= settings.AskFilter && trade.PrevAsk.Price == trade.NewAsk.Price)
        {
            if (currentBaseAsk == null)
            {
                currentBaseAsk = new PriceLevel()
                {
                    Price = bigTrade.FirstPrice,
                    OpenPrice = bigTrade.FirstPrice,
                    MaxVolume = bigTrade.NewAsk.Volume,
                    Text = getConsolidationText(bigTrade) + Environment.NewLine
                };
                askAdd.Values.Add(currentBaseAsk);
            }
            else
            {
                if (currentBaseAsk.MaxVolume < bigTrade.NewAsk.Volume)
                    currentBaseAsk.MaxVolume = bigTrade.NewAsk.Volume;
                currentBaseAsk.Text += getConsolidationText(bigTrade) +
                                       Environment.NewLine;
            }
        }

        if (bigTrade.NewBid.Volume >= settings.BidFilter && trade.PrevBid.Price == trade.NewBid.Price)
        {
            if (currentBaseSell == null)
            {
                currentBaseSell = new PriceLevel()
                {
                    Price = bigTrade.FirstPrice,
                    OpenPrice = bigTrade.FirstPrice,
                    MaxVolume = bigTrade.NewBid.Volume,
                    Text = getConsolidationText(bigTrade) + Environment.NewLine
                };
                bidAdd.Values.Add(currentBaseSell);
            }
            else
            {
                if (currentBaseSell.MaxVolume < bigTrade.NewBid.Volume)
                    currentBaseSell.MaxVolume = bigTrade.NewBid.Volume;
                currentBaseSell.Text += getConsolidationText(bigTrade) +
                                        Environment.NewLine;
            }
        }


        // A "both" level appears once the candle has ask and bid levels at this price. Either
        // could come from an earlier trade. It is created once, with the larger filter as its
        // volume and no text.
        if (currentBaseSell != null && currentBaseAsk != null )
        {
            var both = DataSerieses[2].GetValue(index);
            if (both.AdditionalObj == null)
            {
                both.AdditionalObj = new ClusterData2
                {
                    MinBigTrade = settings.BidFilter,
                    Values = new List<PriceLevel>(),
                    VisualType = settings.VisualType,
                    Size = settings.Size,
                    FixedSizes = settings.FixedSizes
                };

                both.CLusterGradientRate = settings.ClusterOpacility;
                both.Color = settings.BothColorr.To();
            }

            var bothObj = (ClusterData2) both.AdditionalObj;
            var currnetBoth = bothObj.Values.FirstOrDefault(e => e.Price == bigTrade.FirstPrice);
            if (currnetBoth == null)
            {
                var c = new PriceLevel()
                {
                    Price = bigTrade.FirstPrice,
                    OpenPrice = bigTrade.FirstPrice,
                    MaxVolume = Math.Max(settings.AskFilter, settings.BidFilter)
                };

                bothObj.Values.Add(c);
            }
        }
    }




    /// <summary>
    /// Only the first call starts loading. Later bars get their marks from trade callbacks, not
    /// from this method.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        if (firstStart)
        {
            firstStart = false;
            GetMarketDepth();
        }
    }


}

/// <summary>
/// One price row inside a candle's cluster. It records the level's price, its largest qualifying
/// volume and the accumulated text lines.
/// </summary>
public sealed class PriceLevel
{
    public int Price;
    public int OpenPrice;
    public int MaxVolume;
    public DateTime Time;
    public string Text = string.Empty;
    public int Index;

    public PriceLevel()
    {

    }

    /// <summary>
    /// Copies all six fields into a new instance. The text string is shared, which is harmless
    /// because strings are immutable.
    /// </summary>
    public PriceLevel Clone()
    {
        var copy = new PriceLevel();
        copy.Price = Price;
        copy.Index = Index;
        copy.OpenPrice = OpenPrice;
        copy.Time = Time;
        copy.Text = Text;
        copy.MaxVolume = MaxVolume;
        return copy;
    }
}
