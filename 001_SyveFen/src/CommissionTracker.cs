/*
 * Keeps a running commission total for a portfolio and for each of its positions, and zeroes those
 * totals at the first trade of each new calendar day. RegisterTrade records a trade only once per
 * Id, fills in a commission when none is given, and adds it to the portfolio total and to the
 * matching position. A trade whose security has no position yet is parked in _pendingTrades with
 * its sign. UpsertPosition later gives those parked commissions to the new position. Trades is
 * locked before Positions, and Positions before the pending dictionary.
 */
using OBVENO.Common.Collections;
using OBVENO.DataFeedsCore;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class CommissionTracker
{
    private DateTime _tradeDay;
    private Portfolio _portfolio;
    public List<Position> Positions = new List<Position>();
    public List<MyTrade> Trades = new List<MyTrade>();
    /// <summary>
    /// Trades registered before any position for their security existed, each mapped to the sign it
    /// was registered with.
    /// </summary>
    private readonly SyncDictionary<MyTrade, decimal> _pendingTrades = new SyncDictionary<MyTrade, decimal>();

    public CommissionTracker(Portfolio portfolio)
    {
        Portfolio = portfolio;
    }

    public Portfolio Portfolio
    {
        get => _portfolio;
        set => _portfolio = value;
    }

    /// <summary>
    /// Returns Added for a trade whose Id is new and None for a repeated Id, which leaves every
    /// total unchanged.
    /// </summary>
    public OperationResult RegisterTrade(MyTrade myTrade, decimal sign)
    {
        var result = OperationResult.None;

        lock (Trades)
        {
            Position position;
            lock (Positions)
            {
                position = Positions.FirstOrDefault(p => p.Security == myTrade.Security);
            }

            if (Trades.FirstOrDefault(t => t.Id == myTrade.Id) is null)
            {
                Trades.Add(myTrade);

                // Without a position the trade is parked, but the portfolio total below still
                // counts it at once.
                if (position is null)
                    lock (_pendingTrades)
                    {
                        _pendingTrades.Add(myTrade, sign);
                    }

                // The first trade of a new calendar day zeroes the portfolio total and every
                // position's total.
                if (_tradeDay != myTrade.Time.Date)
                {
                    _tradeDay = myTrade.Time.Date;
                    Portfolio.Commission = 0;
                    lock (Positions)
                    {
                        foreach (var p in Positions)
                            p.Commission = 0;
                    }
                }

                // A missing or zero commission is derived from volume and sign. Sign 1 with volume
                // 10 gives -10, and sign -1 with volume 10 gives 10.
                if (myTrade.Commission == null || myTrade.Commission == 0)
                {
                    myTrade.Commission = -sign * myTrade.Volume;
                }

                Portfolio.Commission += myTrade.Commission;

                if (position != null)
                {
                    position.Commission += myTrade.Commission;
                }

                result = OperationResult.Added;
            }
            else
            {
                result = OperationResult.None;
            }
        }

        return result;
    }

    /// <summary>
    /// Adds pos when no position shares its security. Otherwise pos replaces the old position and
    /// moves to the end of the list, and the old object's commission is not carried over.
    /// </summary>
    public OperationResult UpsertPosition(Position pos)
    {
        OperationResult result;

        lock (Positions)
        {
            var position = Positions.FirstOrDefault(p => p.Security == pos.Security);

            if (position is null)
            {
                Positions.Add(pos);

                lock (_pendingTrades.SyncRoot)
                {
                    // Matching entries are gathered first so that removal does not run while
                    // _pendingTrades is being enumerated.
                    var _trades = new SyncDictionary<MyTrade, decimal>();

                    foreach (var trade in _pendingTrades.Where(t => t.Key.Security == pos.Security))
                    {
                        _trades.Add(trade);
                    }

                    foreach (var trade in _trades)
                    {
                        // The portfolio already counted it: only the new position takes its commission.
                        _pendingTrades.Remove(trade);
                        pos.Commission += trade.Key.Commission;
                    }
                }

                result = OperationResult.Added;
            }
            else
            {
                Positions.Remove(position);
                Positions.Add(pos);
                result = OperationResult.Modified;
            }
        }
        return result;
    }

    public enum OperationResult
    {
        None,
        Added,
        Modified
    }
}
