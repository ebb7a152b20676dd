/*
 * Turns feed callbacks for orders, portfolios and positions into the core's shared lists and
 * events. ProcessOrders plays order sounds, prunes the OCO and modification-pair bookkeeping, and
 * queues cancellation for finished OCO groups before it raises the order updates. Portfolios
 * register a connector and a CommissionTracker per account ID. Positions go into the positions
 * list and their account's tracker, and ReconcilePositions then derives net positions that are
 * kept in knownPositions and updated in place. Each shared collection is guarded by locking on it,
 * and UpdatePositions holds accountStates.SyncRoot across the tracker updates and the
 * reconciliation.
 */
using SyveFen.ConnectionWindows;
using SyveFen.other;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;

namespace ChartWindows
{
    /// <summary>
    /// Enumerates data feed accounts and orders. An application can use this class to get the results of the enumeration.
    /// </summary>
    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Handles a batch in three passes over e: sounds with rejectedOrders and activeOrders2
        /// bookkeeping, then OCO and modification-pair pruning, then one RaiseOrderUpdated per
        /// order. Listeners therefore see an order only after the bookkeeping for the whole batch
        /// is done. FlushPendingOrders runs before any order of the batch is looked at.
        /// </summary>
        private void ProcessOrders(IEnumerable<Order> e)
        {
            FlushPendingOrders();
            foreach (Order order in e)
            {
                lock (rejectedOrders)
                {
                    if (order.Status() == OrderStatus.Placed)
                    {
                        // A placed market order plays no placed or modified sound.
                        if (order.Type == OrderTypes.Market)
                            continue;
                        // An order that is the Second of a modification pair plays the modify
                        // sound when placed, whether or not it is in rejectedOrders.
                        lock (modificationPairs)
                        {
                            if (modificationPairs.FirstOrDefault((Pair<Order, Order> o) => o.Second == order) != null)
                                SoundsSettings.OrderModifyed();
                        }
                    }
                    // Only orders already in rejectedOrders get the cancel, fill and placed
                    // sounds. Canceled and filled orders leave the set, so each of those sounds
                    // plays at most once per order.
                    if (rejectedOrders.Contains(order))
                    {
                        switch (order.Status())
                        {
                            case OrderStatus.Canceled:
                                rejectedOrders.Remove(order);
                                lock(modificationPairs)
                                {
                                    // A canceled order that is the First of a modification pair
                                    // plays no cancel sound.
                                    if (modificationPairs.FirstOrDefault((Pair<Order, Order> o) => o.First == order) == null)
                                        SoundsSettings.OrderCanceled();
                                }
                                break;
                            case OrderStatus.Filled:
                                rejectedOrders.Remove(order);
                                // Market and Limit fills share one sound; every other order type
                                // plays the stop fill sound.
                                if (order.Type == OrderTypes.Market || order.Type == OrderTypes.Limit)
                                    SoundsSettings.OrderFill();
                                else
                                    SoundsSettings.StopOrderFill();
                                break;
                            case OrderStatus.Placed:
                                lock (activeOrders2)
                                {
                                    // activeOrders2 limits the placed sound to one play per order
                                    // even if the same Placed update arrives again; the order
                                    // itself stays in rejectedOrders.
                                    if(activeOrders2.Contains(order) == false)
                                    {
                                        activeOrders2.Add(order);
                                        SoundsSettings.OrderPlaced();
                                    }   
                                }
                                break;
                        }
                    }
                }
            }
            // wasActiveOCO gathers the names of OCO groups whose done order had been active, and
            // list gathers the orders to drop from ocoOrders and is handed to the cancel scope.
            List<string> wasActiveOCO = new List<string>();
            List<Order> list = new List<Order>();
            foreach (Order order1 in e)
            {
                // An empty OCOGroup means no OCO group, so only grouped orders take part in this
                // pass.
                if (order1.State == OrderStates.Done && order1.OCOGroup != string.Empty)
                {
                    lock(modificationPairs)
                    {
                        // When the done order is in a modification pair whose two orders are both
                        // still Active, the pair's First is queued for removal, but the pair
                        // itself stays in modificationPairs.
                        Pair<Order, Order> pair = modificationPairs.FirstOrDefault((pairOrders) => 
                        pairOrders.First == order1);
                        if (pair != null && pair.First.State == OrderStates.Active && pair.Second.State == OrderStates.Active)
                            list.Add(pair.First);
                        Pair<Order, Order> pair2 = modificationPairs.FirstOrDefault((pairOrders) => 
                        pairOrders.Second == order1);
                        if (pair2 != null && pair2.First.State == OrderStates.Active && pair2.Second.State == OrderStates.Active)
                            list.Add(pair2.First);
                    }
                    lock (ocoOrders)
                    {
                        // order2 is order1 itself when ocoOrders holds it, and null otherwise.
                        Order order2 = ocoOrders.FirstOrDefault((Order i) => i == order1);
                        if (order2 != null)
                        {
                            lock (modificationPairs)
                            {
                                var pair = modificationPairs.FirstOrDefault((Pair<Order, Order> pairOrders) => pairOrders.First == order1);
                                if (pair != null)
                                {
                                    // A done order that is the First of a pair ends that pair:
                                    // both leave their lists, and continue skips the wasActiveOCO
                                    // step, so its group gets no cancellation from this order.
                                    modificationPairs.Remove(pair);
                                    ocoOrders.Remove(order2);
                                    continue;
                                }
                            }
                        }
                        // Each group name is added once, even if several of its orders finish in
                        // the same batch.
                        if (order2 != null && order2.WasActive && !wasActiveOCO.Contains(order1.OCOGroup))
                            wasActiveOCO.Add(order1.OCOGroup);
                    }
                }
                if (order1.State == OrderStates.Active && !(order1.OCOGroup == string.Empty))
                {
                    // Once the Second of a pair is Active, the pair is closed and its First leaves
                    // ocoOrders. ocoOrders is locked before modificationPairs, the same order as
                    // in the Done branch.
                    lock (ocoOrders)
                    {
                        lock (modificationPairs)
                        {
                            Pair<Order, Order> pair;
                            if ((pair = modificationPairs.FirstOrDefault((Pair<Order, Order> pairOO) => pairOO.Second == order1)) != null)
                            {
                                modificationPairs.Remove(pair);
                                ocoOrders.RemoveAll((Order or) => or == pair.First);
                            }
                        }
                    }
                }
            }
            // Groups in wasActiveOCO had an order done after being active: their other orders leave
            // ocoOrders and the active ones are cancelled (the hub's own OCO).
            var scope = new GroupMatchScope { Owner = this, Symbols = wasActiveOCO, Orders2 = list };
            lock (ocoOrders)
            {
                // Failed orders outside the wasActiveOCO groups are dropped too. An order listed
                // twice is harmless, because the second Remove finds nothing and returns false.
                list.AddRange(ocoOrders.Where((Order o) => o.State == OrderStates.Failed && !wasActiveOCO.Contains(o.OCOGroup)));
                list.AddRange(ocoOrders.Where(scope.HasMatchingSymbol));
                foreach (Order order2 in list)
                    ocoOrders.Remove(order2);
            }
            // Cancellation runs on a thread-pool thread outside the ocoOrders lock, so it may
            // overlap the order events raised below.
            ThreadPool.QueueUserWorkItem(scope.CancelActiveOrders);

            foreach (Order order2 in e)
                RaiseOrderUpdated(order2);
        }

        private void RaisePortfoliosChanged(IEnumerable<Portfolio> e, IDataFeedConnector g)
        {
            // Forwards the portfolio batch to the portfoliosChanged subscribers.
            portfoliosChanged.SafeInvoke(e);
        }

        /// <summary>
        /// Appends each portfolio to portfolios, records g as its account's connector, and either
        /// creates a CommissionTracker or points the existing one at the new portfolio. If two
        /// portfolios in one batch share an AccountID, the later one wins both entries.
        /// </summary>
        private void AddPortfolios(IEnumerable<Portfolio> e, IDataFeedConnector g)
        {
            try
            {
                lock (portfolios)
                    portfolios.AddRange(e);
                foreach (Portfolio portfolio in e)
                {
                    connectorsByAccount[portfolio.AccountID] = g;
                    if (accountStates.ContainsKey(portfolio.AccountID))
                        accountStates[portfolio.AccountID].Portfolio = portfolio;
                    else
                        accountStates.Add(portfolio.AccountID, new CommissionTracker(portfolio));
                }
                newPortfoliosHandlers.SafeInvoke(e);
            }
            catch (Exception ex)
            {
                // An exception skips the remaining portfolios and the newPortfoliosHandlers call;
                // only its message is logged, at debug level.
                this.LogDebug(ex.Message);
            }
        }

        private void AddPositions(IEnumerable<Position> e, IDataFeedConnector g)
        {
            // The positions are appended before UpdatePositions runs, so its Contains check finds
            // them and does not add them twice; they still go through HandlePositionUpdate and the
            // trackers.
            lock (positions)
                positions.AddRange(e);
            UpdatePositions(e, g);
        }

        private void UpdatePositions(IEnumerable<Position> e, IDataFeedConnector g)
        {
            try
            {
                lock (positions)
                {
                    foreach (Position position in e)
                    {
                        // HandlePositionUpdate runs for every position in the batch, new or
                        // already known.
                        HandlePositionUpdate(position);
                        if (!positions.Contains(position))
                            positions.Add(position);
                    }
                }
                // Holding accountStates.SyncRoot here also keeps ReconcilePositions' walk over
                // accountStates stable. A position with a null Portfolio gets no tracker and lands
                // in neither list.
                lock (accountStates.SyncRoot)
                {
                    List<Position> added = new List<Position>();
                    List<Position> changed = new List<Position>();
                    foreach (Position position in e)
                    {
                        var portofolio = GetOrCreateAccountState(position.Portfolio);
                        if (portofolio != null)
                        {
                            // Only the Added and Modified results are collected; any other result
                            // raises nothing for that position.
                            var isAdded = portofolio.UpsertPosition(position);
                            if (isAdded == CommissionTracker.OperationResult.Added)
                                added.Add(position);
                            else if (isAdded == CommissionTracker.OperationResult.Modified)
                                changed.Add(position);
                        }
                    }
                    // ReconcilePositions raises its events for net positions before these two for
                    // the raw batch, so one call can fire up to four events.
                    ReconcilePositions();
                    if (added.Count != 0)
                        newPositionsHandlers.SafeInvoke(added);
                    if (changed.Count != 0)
                        positionsChanged.SafeInvoke(changed);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the batch with an error log, and events not yet raised are
                // skipped.
                this.LogError(string.Empty, ex);
            }
        }

        /// <summary>
        /// Builds one net position per account and NetPositionSecurity, so 2 accounts and 3
        /// securities give 6 each call. A net position seen for the first time is stored and
        /// reported as added. Later ones only copy three fields into the stored object, so
        /// subscribers keep one Position instance per security and account.
        /// </summary>
        private void ReconcilePositions()
        {
            List<Position> added = new List<Position>();
            List<Position> changed = new List<Position>();
            List<Position> addedSource = new List<Position>();
            foreach (var portfolio in accountStates)
            {
                lock (connectorSecurities)
                {
                    foreach (NetPositionSecurity product in connectorSecurities)
                    {
                        // ToList passes CalculateNetPosition a new list of the account's current
                        // positions.
                        var positoin = product.CalculateNetPosition(portfolio.Value.Positions.ToList());
                        // The portfolio tag is what the lookup below matches by AccountID.
                        positoin.Portfolio = portfolio.Value.Portfolio;
                        addedSource.Add(positoin);
                    }
                }
            }
            foreach (Position position in addedSource)
            {
                Position previous_position;
                lock (knownPositions)
                {
                    // A net position is known by its spread security and account.
                    previous_position = knownPositions.FirstOrDefault(i => i.Security == position.Security && i.Portfolio.AccountID == position.Portfolio.AccountID);
                    if(previous_position == null)//没有之前的头寸
                    {
                        // The new object becomes the stored one for later comparisons, and it also
                        // joins positions, so net positions appear alongside raw ones.
                        knownPositions.Add(position);
                        lock(positions)
                        {
                            positions.Add(position);
                        }
                        added.Add(position);
                        continue;
                    }
                    // Only Volume, UnrealizedPnL and AveragePrice count as a change; a difference
                    // in any other field raises nothing.
                    if (position.Volume != previous_position.Volume || position.UnrealizedPnL != previous_position.UnrealizedPnL ||
                        position.AveragePrice != previous_position.AveragePrice)
                    {
                        previous_position.Volume = position.Volume;
                        previous_position.AveragePrice = position.AveragePrice;
                        previous_position.UnrealizedPnL = position.UnrealizedPnL;
                        changed.Add(previous_position);
                    }
                }
            }
            if (added.Count != 0)
                newPositionsHandlers.SafeInvoke(added);
            if (changed.Count != 0)
                positionsChanged.SafeInvoke(changed);
        }

        /// <summary>
        /// Returns at once; the connection work runs later on a thread-pool thread, with this core
        /// as Owner.
        /// </summary>
        private void StartConnection(IConnectionParams e)
        {
            // Runs on the connector's Connected event: marks the connection connected and attaches it to the instruments.
            ThreadPool.QueueUserWorkItem(new ConnectionHandler { Owner = this, ConnectionParams = e }.OnConnected);
        }

        /// <summary>
        /// Returns the account's tracker and creates it on first use. It returns null for a null
        /// portfolio or on any exception, which is logged at debug level. It takes no lock itself;
        /// UpdatePositions calls it while holding accountStates.SyncRoot.
        /// </summary>
        private CommissionTracker GetOrCreateAccountState(Portfolio portfolio)
        {
            try
            {
                if (portfolio == null)
                    return null;

                if (!accountStates.ContainsKey(portfolio.AccountID))
                    accountStates.Add(portfolio.AccountID, new CommissionTracker(portfolio));

                return accountStates[portfolio.AccountID];
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
            return null;
        }
    }
}
