/*
 * Manages handler lists for connector, connection-state, strategy and market-data notifications,
 * exposes the core's status flags, and hands out copies of its shared collections. Every subscribe
 * and unsubscribe call swaps a multicast delegate field with a compare-and-swap loop, so it takes
 * no lock. Every collection read takes a Monitor lock on the list object itself and returns a new
 * list. GetPortfoliosBySecurity is the only member here that holds two locks, taking connectors
 * first and then portfolios. Any other code that holds both should take them in the same order, or
 * the two paths can deadlock.
 */
namespace ChartWindows
{
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using OBVENO.Strategies;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Lock-free unsubscribe. It snapshots the current delegate, builds a new invocation list
        /// without the handler, and stores it only if the field still holds the snapshot. If
        /// another thread changed the field in between, it retries from that thread's value. The
        /// add and remove methods below all follow this pattern.
        /// </summary>
        public void RemoveConnectorMessageHandler(Action<IDataFeedConnector, string> handler)
        {
            Action<IDataFeedConnector, string> connectorMessageChanged = this.connectorErrorHandlers;
            Action<IDataFeedConnector, string> action2;
            do
            {
                action2 = connectorMessageChanged;
                // Delegate.Remove returns the source unchanged when the handler is absent, removes
                // only the last occurrence when the handler was added more than once, and returns
                // null when the list becomes empty.
                Action<IDataFeedConnector, string> solution = (Action<IDataFeedConnector, string>) Delegate.Remove(action2, handler);
                // CompareExchange returns the value the field held before the call. When that
                // equals action2, the swap succeeded and the loop ends; otherwise the returned
                // value becomes the next snapshot.
                connectorMessageChanged = Interlocked.CompareExchange<Action<IDataFeedConnector, string>>(ref this.connectorErrorHandlers, solution, action2);
            }
            while (connectorMessageChanged != action2);
        }

        /// <summary>
        /// Combine allows duplicates. Adding the same handler twice makes it run twice per
        /// notification, and it then takes two Remove calls to detach it fully.
        /// </summary>
        public void AddConnectionStateHandler(Action<TradingCoreConnectionState, string> handler)
        {
            Action<TradingCoreConnectionState, string> tradingCoreConnectionStateChanged = this.connectionStateChanged;
            Action<TradingCoreConnectionState, string> action2;
            do
            {
                action2 = tradingCoreConnectionStateChanged;
                // Combining with a null field yields the handler alone, so the first subscriber
                // needs no special case.
                Action<TradingCoreConnectionState, string> solution = (Action<TradingCoreConnectionState, string>) Delegate.Combine(action2, handler);
                tradingCoreConnectionStateChanged = Interlocked.CompareExchange<Action<TradingCoreConnectionState, string>>(ref this.connectionStateChanged, solution, action2);
            }
            while (tradingCoreConnectionStateChanged != action2);
        }

        /// <summary>
        /// Mirror of AddConnectionStateHandler. If the handler is not subscribed, the field is
        /// rewritten with the same value and nothing changes.
        /// </summary>
        public void RemoveConnectionStateHandler(Action<TradingCoreConnectionState, string> handler)
        {
            Action<TradingCoreConnectionState, string> tradingCoreConnectionStateChanged = this.connectionStateChanged;
            Action<TradingCoreConnectionState, string> action2;
            do
            {
                action2 = tradingCoreConnectionStateChanged;
                Action<TradingCoreConnectionState, string> solution = (Action<TradingCoreConnectionState, string>) Delegate.Remove(action2, handler);
                tradingCoreConnectionStateChanged = Interlocked.CompareExchange<Action<TradingCoreConnectionState, string>>(ref this.connectionStateChanged, solution, action2);
            }
            while (tradingCoreConnectionStateChanged != action2);
        }

        /// <summary>
        /// Subscribes to the strategyAdded delegate with the same retry loop used for the other
        /// handler fields.
        /// </summary>
        public void AddStrategyHandler(Action<IStrategy> handler)
        {
            Action<IStrategy> strategyEventHandler = this.strategyAdded;
            Action<IStrategy> action2;
            do
            {
                action2 = strategyEventHandler;
                Action<IStrategy> solution = (Action<IStrategy>) Delegate.Combine(action2, handler);
                strategyEventHandler = Interlocked.CompareExchange<Action<IStrategy>>(ref this.strategyAdded, solution, action2);
            }
            while (strategyEventHandler != action2);
        }

        /// <summary>
        /// Detaches a strategyAdded handler. Removing a handler that was never added leaves the
        /// list as it was.
        /// </summary>
        public void RemoveStrategyHandler(Action<IStrategy> handler)
        {
            Action<IStrategy> strategyEventHandler = this.strategyAdded;
            Action<IStrategy> action2;
            do
            {
                action2 = strategyEventHandler;
                Action<IStrategy> solution = (Action<IStrategy>) Delegate.Remove(action2, handler);
                strategyEventHandler = Interlocked.CompareExchange<Action<IStrategy>>(ref this.strategyAdded, solution, action2);
            }
            while (strategyEventHandler != action2);
        }

        /// <summary>
        /// Subscribes to strategyBound, whose handlers receive a security, a portfolio and a
        /// strategy together.
        /// </summary>
        public void AddStrategyContextHandler(Action<Security, Portfolio, IStrategy> handler)
        {
            Action<Security, Portfolio, IStrategy> strategyStateChanged = this.strategyBound;
            Action<Security, Portfolio, IStrategy> action2;
            do
            {
                action2 = strategyStateChanged;
                Action<Security, Portfolio, IStrategy> solution = (Action<Security, Portfolio, IStrategy>) Delegate.Combine(action2, handler);
                strategyStateChanged = Interlocked.CompareExchange<Action<Security, Portfolio, IStrategy>>(ref this.strategyBound, solution, action2);
            }
            while (strategyStateChanged != action2);
        }

        /// <summary>
        /// Removes one occurrence of the handler from strategyBound, retrying if a concurrent
        /// change wins the swap.
        /// </summary>
        public void RemoveStrategyContextHandler(Action<Security, Portfolio, IStrategy> handler)
        {
            Action<Security, Portfolio, IStrategy> strategyStateChanged = this.strategyBound;
            Action<Security, Portfolio, IStrategy> action2;
            do
            {
                action2 = strategyStateChanged;
                Action<Security, Portfolio, IStrategy> solution = (Action<Security, Portfolio, IStrategy>) Delegate.Remove(action2, handler);
                strategyStateChanged = Interlocked.CompareExchange<Action<Security, Portfolio, IStrategy>>(ref this.strategyBound, solution, action2);
            }
            while (strategyStateChanged != action2);
        }

        /// <summary>
        /// An explicit event accessor pair over securityFilterHandlers. The compiler passes the
        /// subscriber in as value, and both accessors use the same swap loop as the methods above.
        /// </summary>
        public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult
        {
            add
            {
                Action<SecurityFilter, Exception, IEnumerable<Security>> searchSecuritiesResult = this.securityFilterHandlers;
                Action<SecurityFilter, Exception, IEnumerable<Security>> action2;
                do
                {
                    action2 = searchSecuritiesResult;
                    Action<SecurityFilter, Exception, IEnumerable<Security>> solution = (Action<SecurityFilter, Exception, IEnumerable<Security>>) Delegate.Combine(action2, value);
                    searchSecuritiesResult = Interlocked.CompareExchange<Action<SecurityFilter, Exception, IEnumerable<Security>>>(ref this.securityFilterHandlers, solution, action2);
                }
                while (searchSecuritiesResult != action2);
            }
            remove
            {
                Action<SecurityFilter, Exception, IEnumerable<Security>> searchSecuritiesResult = this.securityFilterHandlers;
                Action<SecurityFilter, Exception, IEnumerable<Security>> action2;
                do
                {
                    action2 = searchSecuritiesResult;
                    Action<SecurityFilter, Exception, IEnumerable<Security>> solution = (Action<SecurityFilter, Exception, IEnumerable<Security>>) Delegate.Remove(action2, value);
                    searchSecuritiesResult = Interlocked.CompareExchange<Action<SecurityFilter, Exception, IEnumerable<Security>>>(ref this.securityFilterHandlers, solution, action2);
                }
                while (searchSecuritiesResult != action2);
            }
        }

        /// <summary>
        /// An event over securityErrorHandlers. Subscribers receive a security together with an
        /// exception argument.
        /// </summary>
        public event Action<Security, Exception> RegisterSecurityResult
        {
            add
            {
                Action<Security, Exception> registerSecurityResult = this.securityErrorHandlers;
                Action<Security, Exception> action2;
                do
                {
                    action2 = registerSecurityResult;
                    Action<Security, Exception> solution = (Action<Security, Exception>) Delegate.Combine(action2, value);
                    registerSecurityResult = Interlocked.CompareExchange<Action<Security, Exception>>(ref this.securityErrorHandlers, solution, action2);
                }
                while (registerSecurityResult != action2);
            }
            remove
            {
                Action<Security, Exception> registerSecurityResult = this.securityErrorHandlers;
                Action<Security, Exception> action2;
                do
                {
                    action2 = registerSecurityResult;
                    Action<Security, Exception> solution = (Action<Security, Exception>) Delegate.Remove(action2, value);
                    registerSecurityResult = Interlocked.CompareExchange<Action<Security, Exception>>(ref this.securityErrorHandlers, solution, action2);
                }
                while (registerSecurityResult != action2);
            }
        }

        /// <summary>
        /// An event backed by newsHandlers. Adding and removing go through the same
        /// compare-and-swap retry.
        /// </summary>
        public event Action<News> NewNews
        {
            add
            {
                Action<News> newNews = this.newsHandlers;
                Action<News> action2;
                do
                {
                    action2 = newNews;
                    Action<News> solution = (Action<News>) Delegate.Combine(action2, value);
                    newNews = Interlocked.CompareExchange<Action<News>>(ref this.newsHandlers, solution, action2);
                }
                while (newNews != action2);
            }
            remove
            {
                Action<News> newNews = this.newsHandlers;
                Action<News> action2;
                do
                {
                    action2 = newNews;
                    Action<News> solution = (Action<News>) Delegate.Remove(action2, value);
                    newNews = Interlocked.CompareExchange<Action<News>>(ref this.newsHandlers, solution, action2);
                }
                while (newNews != action2);
            }
        }

        /// <summary>
        /// An event backed by marketDepthHandlers, whose handlers take a single MarketDepth per
        /// call.
        /// </summary>
        public event Action<MarketDepth> BestBidAskUpdates
        {
            add
            {
                Action<MarketDepth> bestBidAskUpdates = this.marketDepthHandlers;
                Action<MarketDepth> action2;
                do
                {
                    action2 = bestBidAskUpdates;
                    Action<MarketDepth> solution = (Action<MarketDepth>) Delegate.Combine(action2, value);
                    bestBidAskUpdates = Interlocked.CompareExchange<Action<MarketDepth>>(ref this.marketDepthHandlers, solution, action2);
                }
                while (bestBidAskUpdates != action2);
            }
            remove
            {
                Action<MarketDepth> bestBidAskUpdates = this.marketDepthHandlers;
                Action<MarketDepth> action2;
                do
                {
                    action2 = bestBidAskUpdates;
                    Action<MarketDepth> solution = (Action<MarketDepth>) Delegate.Remove(action2, value);
                    bestBidAskUpdates = Interlocked.CompareExchange<Action<MarketDepth>>(ref this.marketDepthHandlers, solution, action2);
                }
                while (bestBidAskUpdates != action2);
            }
        }

        /// <summary>
        /// An event backed by marketDepthsHandlers. Its handlers take a sequence of depths per
        /// call, unlike BestBidAskUpdates.
        /// </summary>
        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate
        {
            add
            {
                Action<IEnumerable<MarketDepth>> depthsUpdate = this.marketDepthsHandlers;
                Action<IEnumerable<MarketDepth>> action2;
                do
                {
                    action2 = depthsUpdate;
                    Action<IEnumerable<MarketDepth>> solution = (Action<IEnumerable<MarketDepth>>) Delegate.Combine(action2, value);
                    depthsUpdate = Interlocked.CompareExchange<Action<IEnumerable<MarketDepth>>>(ref this.marketDepthsHandlers, solution, action2);
                }
                while (depthsUpdate != action2);
            }
            remove
            {
                Action<IEnumerable<MarketDepth>> depthsUpdate = this.marketDepthsHandlers;
                Action<IEnumerable<MarketDepth>> action2;
                do
                {
                    action2 = depthsUpdate;
                    Action<IEnumerable<MarketDepth>> solution = (Action<IEnumerable<MarketDepth>>) Delegate.Remove(action2, value);
                    depthsUpdate = Interlocked.CompareExchange<Action<IEnumerable<MarketDepth>>>(ref this.marketDepthsHandlers, solution, action2);
                }
                while (depthsUpdate != action2);
            }
        }

        /// <summary>
        /// An event backed by tradesHandlers, whose handlers receive trades as a sequence.
        /// </summary>
        public event Action<IEnumerable<Trade>> NewTrades
        {
            add
            {
                Action<IEnumerable<Trade>> newTrades = this.tradesHandlers;
                Action<IEnumerable<Trade>> action2;
                do
                {
                    action2 = newTrades;
                    Action<IEnumerable<Trade>> solution = (Action<IEnumerable<Trade>>) Delegate.Combine(action2, value);
                    newTrades = Interlocked.CompareExchange<Action<IEnumerable<Trade>>>(ref this.tradesHandlers, solution, action2);
                }
                while (newTrades != action2);
            }
            remove
            {
                Action<IEnumerable<Trade>> newTrades = this.tradesHandlers;
                Action<IEnumerable<Trade>> action2;
                do
                {
                    action2 = newTrades;
                    Action<IEnumerable<Trade>> solution = (Action<IEnumerable<Trade>>) Delegate.Remove(action2, value);
                    newTrades = Interlocked.CompareExchange<Action<IEnumerable<Trade>>>(ref this.tradesHandlers, solution, action2);
                }
                while (newTrades != action2);
            }
        }

        /// <summary>
        /// Reports isStarted, the flag SetIsConnected maintains.
        /// </summary>
        public bool GetIsConnected()
        {
            return this.isStarted;
        }

        public void SetIsConnected(bool value)
        {
            // The comparison runs before the assignment so it sees the old value. For example,
            // going from false to true notifies with true, while setting true when already true
            // stores it again and notifies nobody.
            bool changed = value != this.isStarted;
            this.isStarted = value;
            if (changed)
            {
                // Handlers run after the field is written, so a handler that calls GetIsConnected
                // on this thread sees the new value.
                this.connectedHandlers.SafeInvoke<bool>(value);
            }
        }

        public bool GetReadyFlag()
        {
            return this.isStarting;
        }

        /// <summary>
        /// Unlike SetIsConnected, this setter writes isStarting without notifying anyone.
        /// </summary>
        public void SetReadyFlag(bool value)
        {
            this.isStarting = value;
        }

        /// <summary>
        /// Returns isInitialized. No setter for it appears here.
        /// </summary>
        public bool GetPendingFlag()
        {
            return this.isInitialized;
        }

        public bool GetClosingFlag()
        {
            return this.isStopping;
        }

        /// <summary>
        /// Writes isStopping directly, with no change check and no notification.
        /// </summary>
        public void SetClosingFlag(bool value)
        {
            this.isStopping = value;
        }

        /// <summary>
        /// Returns true if at least one connector in the list passes SupportsTrading. An empty list
        /// gives false. The predicate delegate is created on the first call, cached in
        /// isConnectorConnected, and reused afterwards.
        /// </summary>
        public bool HasActiveConnector()
        {
            // Monitor.Enter with a ref flag sets lockTaken only once the lock is actually held, so
            // the finally block releases it only in that case.
            bool lockTaken = false;
            bool flag2;
            // The list is copied into a local before locking, so Exit always targets the same
            // object that Enter locked.
            List<IDataFeedConnector> connectorsLock = this.connectors;
            try
            {
                Monitor.Enter(connectorsLock, ref lockTaken);
                flag2 = this.connectors.Any<IDataFeedConnector>(this.isConnectorConnected ?? (this.isConnectorConnected = new Func<IDataFeedConnector, bool>(SupportsTrading)));
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(connectorsLock);
                }
            }
            return flag2;
        }

        /// <summary>
        /// Read without a lock; this returns whatever connectionState holds at the moment of the
        /// call.
        /// </summary>
        public TradingCoreConnectionState ConnectionState
        {
            get
            {
                return this.connectionState;
            }
        }

        /// <summary>
        /// Builds a new list in two passes. First, for each connector that passes GetConnectedState
        /// and maps the instrument to a non-null security, it adds that connector's portfolios for
        /// the security. Then it adds every portfolio held here that has at least one account,
        /// whatever the instrument. No duplicates are removed. For example, if one ready connector
        /// yields 3 portfolios and the local list holds 4 portfolios, one of them without accounts,
        /// the result has 3 + 3 = 6 entries.
        /// </summary>
        public IEnumerable<Portfolio> GetPortfoliosBySecurity(Instrument2 instrument)
        {
            List<Portfolio> portfolios = new List<Portfolio>();
            bool lockTaken = false;
            List<IDataFeedConnector> connectorsLock = this.connectors;
            try
            {
                Monitor.Enter(connectorsLock, ref lockTaken);
                // Only connectors that pass GetConnectedState are queried. The predicate is cached
                // in isConnectorReady after first use.
                foreach (IDataFeedConnector connector in this.connectors.Where<IDataFeedConnector>(this.isConnectorReady ?? (this.isConnectorReady = new Func<IDataFeedConnector, bool>(GetConnectedState))))
                {
                    // Checking the key before indexing means a connector with no mapping for this
                    // instrument is skipped instead of the indexer failing. A mapping to null is
                    // skipped by the next check.
                    if (instrument.GetSecurities().ContainsKey(connector))
                    {
                        Security security = instrument.GetSecurities()[connector];
                        if (security != null)
                        {
                            portfolios.AddRange(connector.GetPortfolios(security));
                        }
                    }
                }
                // The portfolios lock is taken while the connectors lock is still held. This
                // nesting order is what the file-level deadlock rule refers to.
                bool portfoliosLockTaken = false;
                List<Portfolio> portfoliosLock = this.portfolios;
                try
                {
                    Monitor.Enter(portfoliosLock, ref portfoliosLockTaken);
                    // Filtering on Accounts.Count > 0 drops local portfolios that have no
                    // accounts.
                    portfolios.AddRange(from dx in this.portfolios
                        where dx.Accounts.Count > 0
                        select dx);
                }
                finally
                {
                    if (portfoliosLockTaken)
                    {
                        Monitor.Exit(portfoliosLock);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(connectorsLock);
                }
            }
            // The caller gets a fresh list, so changing it does not affect this object's
            // collections.
            return portfolios;
        }

        /// <summary>
        /// Copies securities under its own lock, so the caller can enumerate the result while other
        /// threads modify the list. Items added later do not appear in the returned copy.
        /// </summary>
        public IEnumerable<Security> Securities
        {
            get
            {
                bool lockTaken = false;
                IEnumerable<Security> result;
                List<Security> securitiesLock = this.securities;
                try
                {
                    Monitor.Enter(securitiesLock, ref lockTaken);
                    result = this.securities.ToList<Security>();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(securitiesLock);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A snapshot of the portfolios list, taken under the same lock that
        /// GetPortfoliosBySecurity uses.
        /// </summary>
        public IEnumerable<Portfolio> Portfolios
        {
            get
            {
                bool lockTaken = false;
                IEnumerable<Portfolio> result;
                List<Portfolio> portfoliosLock = this.portfolios;
                try
                {
                    Monitor.Enter(portfoliosLock, ref lockTaken);
                    result = this.portfolios.ToList<Portfolio>();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(portfoliosLock);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A snapshot of myTrades, taken under a lock on that list.
        /// </summary>
        public IEnumerable<MyTrade> MyTrades
        {
            get
            {
                bool lockTaken = false;
                IEnumerable<MyTrade> result;
                List<MyTrade> myTradesLock = this.myTrades;
                try
                {
                    Monitor.Enter(myTradesLock, ref lockTaken);
                    result = this.myTrades.ToList<MyTrade>();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(myTradesLock);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns a locked copy of the filledOrders list, so the caller sees exactly the orders
        /// stored in that field at the time of the call.
        /// </summary>
        public IEnumerable<Order> Orders
        {
            get
            {
                bool lockTaken = false;
                IEnumerable<Order> result;
                List<Order> ordersLock = this.filledOrders;
                try
                {
                    Monitor.Enter(ordersLock, ref lockTaken);
                    result = this.filledOrders.ToList<Order>();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(ordersLock);
                    }
                }
                return result;
            }
        }
    }
}
