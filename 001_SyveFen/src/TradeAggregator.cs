/*
 * Groups trades into runs and emits each run with its surrounding quotes. A run ends on a change
 * in raw direction, on a price moving against the run, or on a quote update on the side the run is
 * not selling into. Each flush passes one list to the listeners. The list holds the previous ask
 * and bid, the trades tagged buy, sell or between, and then the new ask and bid, all with one
 * batch id and the time of the first trade. A quote update that does not end a run only replaces
 * the stored ask or bid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

public sealed class TradeAggregator
{
    private Action<List<Tick>> _onAggregatedBatch;
    /// <summary>
    /// The batch id wraps from 255 to 0 under C#'s default unchecked arithmetic, so ids repeat
    /// after 256 flushes.
    /// </summary>
    private byte _bigTradeId;

    /// <summary>
    /// _bestPrice is the current ask and _bestAskClone the current bid; _bestPriceClone and
    /// _bestBidClone hold the ask and bid that replace them at the next flush.
    /// </summary>
    private UniversalMarketData _bestPrice;
    private UniversalMarketData _bestPriceClone;
    private UniversalMarketData _bestAskClone;
    private UniversalMarketData _bestBidClone;
    /// <summary>
    /// _directionForCache is the run's direction after Between is classed, while _directionOfNew
    /// keeps the first trade's raw direction for comparison with later trades.
    /// </summary>
    private TradeDirection _directionForCache;
    private DateTime _topMarketDepthTime;
    private TradeDirection _directionOfNew;
    private readonly int _ecnId;


    public bool IsIdle = true;
    private readonly List<UniversalMarketData> _ticks = new List<UniversalMarketData>();
    /// <summary>
    /// This flag is true before the first trade and after each flush, and it means the next trade
    /// starts a new batch.
    /// </summary>
    private bool _isBestPriceMove = true;
    private decimal _previousTradePrice;
    private readonly decimal _step = 1;

    private object _lockObject = new object();
    
    public TradeAggregator(double point, string feedName)
    {
        _ecnId = feedName.GetMarketID();
        _step = Convert.ToDecimal(point);
    }

    public void AddTickListener(Action<List<Tick>> value)
    {
        _onAggregatedBatch += value;
    }
    
    public void RemoveTickListener(Action<List<Tick>> value)
    {
        _onAggregatedBatch -= value;
    }
    
    private byte GetBigTradeId()
    {
        _bigTradeId++;
        return _bigTradeId;
    }

    public void OnMarketData(UniversalMarketData data)
    {
        lock (_lockObject)
        {
            if (data.Type == MarketDataType.Trade)
            {
                // Before any quote arrives, the ask is set one step above the trade price and the
                // bid one step below, each with volume 1, so that classification and flushing have
                // both sides.
                if (_bestPrice == null)
                {
                    _bestPrice = new UniversalMarketData()
                    {
                        Direction = TradeDirection.Sell,
                        Price = data.Price + _step,
                        Time = data.Time,
                        Type = MarketDataType.Ask,
                        Volume = 1
                    };
                }

                if (_bestAskClone == null)
                {

                    _bestAskClone = new UniversalMarketData()
                    {
                        Direction = TradeDirection.Buy,
                        Price = data.Price - _step,
                        Time = data.Time,
                        Type = MarketDataType.Bid,
                        Volume = 1
                    };
                }

                if (_bestPrice == null || _bestAskClone == null)
                {
                    return;
                }

                // The first trade after a flush starts the batch.
                if (_isBestPriceMove)
                {
                    StartBatch(data);
                }
                else if (_directionOfNew != data.Direction ||
                    _directionForCache == TradeDirection.Buy && data.Price < _previousTradePrice ||
                    _directionForCache == TradeDirection.Sell && data.Price > _previousTradePrice)
                {
                    // For example, a buy run at 100.25 followed by a buy at 100.00 ends here. No
                    // quote update closed the run, so the new ask and bid come from Copy of the
                    // current quotes.
                    _bestPriceClone = _bestPrice.Copy();
                    _bestBidClone = _bestAskClone.Copy();

                    if (_directionForCache == TradeDirection.Buy)

                    {
                        // The side a run traded into loses 100 volume, floored at 0, so an ask of
                        // 300 becomes 200 and one of 50 becomes 0. A Between run changes neither
                        // side.
                        _bestPriceClone.Volume = Math.Max(_bestPrice.Volume - 100, 0);
                    }

                    if (_directionForCache == TradeDirection.Sell)
                    {
                        _bestBidClone.Volume = Math.Max(_bestAskClone.Volume - 100, 0);
                    }

                    // The previous run is flushed without the triggering trade, which starts the
                    // new run and is added below as its first trade.
                    FlushTrades();

                    StartBatch(data);
                }

                // Each trade is queued for the next flush, including one that has just started a
                // new batch.
                _ticks.Add(data);

                _previousTradePrice = data.Price;
                IsIdle = false;
            }
            else if (data.Type == MarketDataType.Ask)
            {
                AddBestPrice(data);
            }
            else if (data.Type == MarketDataType.Bid)
            {
                AddBestBid(data);
            }
        }
    }


    /// <summary>
    /// The first trade of a batch fixes its direction. A Between trade is classed by price against
    /// the current ask and bid, and it stays Between if the price falls strictly inside the spread.
    /// </summary>
    private void StartBatch(UniversalMarketData data)
    {
        // With an ask of 100.25 and a bid of 100.00, a Between trade at 100.25 becomes Buy, one at
        // 100.00 becomes Sell, and one at 100.10 stays Between.
        _directionOfNew = data.Direction;
        _directionForCache = data.Direction;

        if (_directionForCache == TradeDirection.Between)
        {
            if (data.Price >= _bestPrice.Price)
            {
                _directionForCache = TradeDirection.Buy;
            }
            else if (data.Price <= _bestAskClone.Price)
            {
                _directionForCache = TradeDirection.Sell;
            }
        }

        _isBestPriceMove = false;
        _topMarketDepthTime = data.Time;
    }

    private void AddBestPrice(UniversalMarketData data)
    {
        // Taking the lock again inside OnMarketData is allowed because C# locks are reentrant on
        // the same thread.
        lock (_lockObject)
        {
            // An ask update closes a pending Buy or Between run, becoming the new ask while the
            // current bid carries over. During a Sell run, or with no trades queued, it only
            // replaces the stored ask.
            if (_ticks.Count > 0 && _directionForCache != TradeDirection.Sell)
            {
                _bestPriceClone = data;
                _bestBidClone = _bestAskClone;

                FlushTrades();
                return;
            }

            _bestPrice = data;
        }
    }

    private void AddBestBid(UniversalMarketData data)
    {
        lock (_lockObject)
        {
            // A bid update closes a pending Sell or Between run and keeps the current ask as the
            // new ask.
            if (_ticks.Count > 0 && _directionForCache != TradeDirection.Buy)
            {
                _bestBidClone = data;
                _bestPriceClone = _bestPrice;

                FlushTrades();
                return;
            }

            _bestAskClone = data;
        }
    }

    public void FlushTrades()
    {
        var aggregatedBatch = new List<Tick>();

        var bigTradeId = GetBigTradeId();

        aggregatedBatch.Add(CreateTradeFromMarketData(_bestPrice, ObvenoMarketData.DataType.PrevAsk, bigTradeId));
        aggregatedBatch.Add(CreateTradeFromMarketData(_bestAskClone, ObvenoMarketData.DataType.PrevBid, bigTradeId));
        
        ObvenoMarketData.DataType dataType = ObvenoMarketData.DataType.PrintBetween;
        if (_directionForCache == TradeDirection.Buy)
        {
            dataType = ObvenoMarketData.DataType.PrintBuy;
        }
        else if (_directionForCache == TradeDirection.Sell)
        {
            dataType = ObvenoMarketData.DataType.PrintSell;
        }
        else
        {
            // A run still Between is classed by its first trade against the quotes before the run,
            // and a trade inside the spread keeps PrintBetween.
            var firstTradePrice = _ticks.First().Price;

            if (firstTradePrice >= _bestPrice.Price)
            {
                _directionForCache = TradeDirection.Buy;
                dataType = ObvenoMarketData.DataType.PrintBuy;
            }
            else if (firstTradePrice <= _bestAskClone.Price)
            {
                _directionForCache = TradeDirection.Sell;
                dataType = ObvenoMarketData.DataType.PrintSell;
            }
        }

        aggregatedBatch.AddRange(_ticks.Select(x => CreateTradeFromMarketData(x, dataType, bigTradeId)));

        // A Buy run emits the new ask before the new bid, while Sell and Between runs emit the bid
        // first.
        if (_directionForCache == TradeDirection.Buy)
        {
            aggregatedBatch.Add(CreateTradeFromMarketData(_bestPriceClone, ObvenoMarketData.DataType.NewAsk, bigTradeId));
            aggregatedBatch.Add(CreateTradeFromMarketData(_bestBidClone, ObvenoMarketData.DataType.NewBid, bigTradeId));
        }
        else
        {
            aggregatedBatch.Add(CreateTradeFromMarketData(_bestBidClone, ObvenoMarketData.DataType.NewBid, bigTradeId));
            aggregatedBatch.Add(CreateTradeFromMarketData(_bestPriceClone, ObvenoMarketData.DataType.NewAsk, bigTradeId));
        }

        // The new quotes become current and the run state resets, so the next trade starts a fresh
        // batch.
        _bestPrice = _bestPriceClone;
        _bestAskClone = _bestBidClone;
        _bestPriceClone = _bestBidClone = null;

        _ticks.Clear();

        IsIdle = true;
        _isBestPriceMove = true;
        _directionForCache = TradeDirection.Between;

        // When the flush comes from OnMarketData, listeners run while _lockObject is still held.
        _onAggregatedBatch.SafeInvoke(aggregatedBatch);
    }

    private Tick CreateTradeFromMarketData(UniversalMarketData tick, ObvenoMarketData.DataType tradeDataType, byte bigTradeId)
    {
        ObvenoMarketData obvenoTick;

        // A null quote, such as a clone left unset when FlushTrades is called directly, yields a
        // record with only the ECN id, batch id, time and type.
        if (tick == null)
        {
            obvenoTick = new ObvenoMarketData()
            {
                EcnId = _ecnId,
                BigTradeId = bigTradeId,
                Time = _topMarketDepthTime,
                Type = tradeDataType
            };
        }
        else
        {
            // The price is converted to steps by Convert.ToInt32, which rounds ties to even, so
            // 101.25 with a step of 0.25 gives 405.
            obvenoTick = new ObvenoMarketData()
            {
                EcnId = _ecnId,
                BigTradeId = bigTradeId,
                Price = Convert.ToInt32(tick.Price / _step),
                Volume = tick.Volume,
                Orders = tick.OrdersCount,
                Time = _topMarketDepthTime,
                Type = tradeDataType
            };
        }

        var trade = new Tick();

        trade.FromObvenoMarketData(obvenoTick);

        return trade;
    }
}
