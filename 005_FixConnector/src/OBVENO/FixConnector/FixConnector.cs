/*
 * Implements the data-feed connector as a partial class: the public events store subscribers in
 * private delegate fields, which the feed callbacks then invoke. Connect validates the settings,
 * clears caches, does per-connection-type setup, and opens the executor connection; only if that
 * succeeds does it start a background logon thread. ConfigureSessions applies the connection type
 * to both sessions, picks that type's initializer, and then builds a depth feed. That feed's
 * callbacks turn raw depth and bid/ask data into security updates and event raises, filtered by
 * the subscribed securities and the stream flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace OBVENO.FixConnector
{
    public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Each event uses explicit add/remove accessors that combine handlers into a private
        /// delegate field. Events are raised by invoking that field, for example through SafeInvoke
        /// in the depth-feed callbacks below.
        /// </summary>
        public event Action<IEnumerable<Order>> NewOrders
        {
            add { newOrdersHandler += value; }
            remove { newOrdersHandler -= value; }
        }

        public event Action<IEnumerable<Position>> NewPositions
        {
            add { newPositionsHandler += value; }
            remove { newPositionsHandler -= value; }
        }

        public event Action<IEnumerable<Portfolio>> NewPortfolios
        {
            add { newPortfoliosHandler += value; }
            remove { newPortfoliosHandler -= value; }
        }

        public event Action<IEnumerable<Security>> NewSecurities
        {
            add { newSecuritiesHandler += value; }
            remove { newSecuritiesHandler -= value; }
        }

        public event Action<Order> OrderChanged
        {
            add { orderChangedHandler += value; }
            remove { orderChangedHandler -= value; }
        }

        public event Action<string, Order> OrdersRegisterFailed
        {
            add { orderAcceptedHandler += value; }
            remove { orderAcceptedHandler -= value; }
        }

        public event Action<string, Order> OrdersCancelFailed
        {
            add { orderRejectedHandler += value; }
            remove { orderRejectedHandler -= value; }
        }

        public event Action<IEnumerable<Portfolio>> PortfoliosChanged
        {
            add { portfoliosChangedHandler += value; }
            remove { portfoliosChangedHandler -= value; }
        }

        public event Action<IEnumerable<Position>> PositionsChanged
        {
            add { positionsChangedHandler += value; }
            remove { positionsChangedHandler -= value; }
        }

        public event Action<MarketDepth> BestBidAskUpdates
        {
            add { bestBidAskUpdatesHandler += value; }
            remove { bestBidAskUpdatesHandler -= value; }
        }

        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate
        {
            add { marketDepthsUpdateHandler += value; }
            remove { marketDepthsUpdateHandler -= value; }
        }

        public event Action<IEnumerable<Trade>> NewTrades
        {
            add { newTradesHandler += value; }
            remove { newTradesHandler -= value; }
        }

        public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult
        {
            add { onSecuritiesResolved += value; }
            remove { onSecuritiesResolved -= value; }
        }

        public event Action<Security, Exception> RegisterSecurityResult
        {
            add { registerSecurityResultHandler += value; }
            remove { registerSecurityResultHandler -= value; }
        }

        public event Action<News> NewNews
        {
            add { newNewsHandler += value; }
            remove { newNewsHandler -= value; }
        }

        public void Connect()
        {
            this.LogInfo("Connect()");

            // Validation runs first, so a bad setting or an already running logon thread throws
            // before any cache, process or connection state is touched.
            ValidateSettings();
            ClearCaches();

            // Obveno, Quik and TradingTechnologies use Login as SenderId, while Cts leaves
            // SenderId as it is. Quik and Cts also start an external helper (the terminal or
            // stunnel) before the executor connects.
            switch (ConnecionType)
            {
                case FixConnecionType.Obveno:
                    SenderId = Login;
                    break;
                case FixConnecionType.Quik:
                    SenderId = Login;
                    StartQuikTerminal();
                    break;
                case FixConnecionType.Cts:
                    StartStunnel();
                    break;
                case FixConnecionType.TradingTechnologies:
                    SenderId = Login;
                    break;
            }

            // If the executor connection fails, Connect returns quietly and messageThread stays
            // null, so a later Connect call still passes the running-thread check.
            if (!ConnectExecutor())
                return;

            messageThread = new Thread(RunMessageLoop)
            {
                IsBackground = true,
                Name = Login + " Logon thread"
            };

            // The cancellation source is assigned before Start, so it already exists when
            // RunMessageLoop begins on the new thread.
            cancellationSource = new CancellationTokenSource();
            messageThread.Start();

            this.LogInfo("The logon thread is started");
        }

        private void ValidateSettings()
        {
            if (string.IsNullOrWhiteSpace(Address))
                throw new InvalidOperationException("Invalid address");

            // Only zero and negative ports are rejected here; there is no upper bound check.
            if (Port <= 0)
                throw new InvalidOperationException("Invalid port");

            if (string.IsNullOrWhiteSpace(Login))
                throw new InvalidOperationException("Invalid Login");

            if (string.IsNullOrWhiteSpace(Password))
                throw new InvalidOperationException("Invalid Password");

            // The two FIX targets are required only when a separate market-data connection is
            // used, and they must then differ. For example, setting both to the same name throws.
            if (UseMarketDataConnection && string.IsNullOrWhiteSpace(TargetExecutor))
                throw new InvalidOperationException("Invalid TargetExecutor");

            if (UseMarketDataConnection && string.IsNullOrWhiteSpace(TargetMarketData))
                throw new InvalidOperationException("Invalid TargetMarketData");

            if (UseMarketDataConnection && TargetMarketData == TargetExecutor)
                throw new InvalidOperationException("The value of the feature TargetMarketData cannot be equal to TargetExecutor");

            if (ConnecionType == FixConnecionType.Cts)
            {
                // LicenseCode and StunnelPath use IsNullOrEmpty, so a whitespace-only value
                // passes, unlike StunnelAddress, which uses IsNullOrWhiteSpace.
                if (string.IsNullOrEmpty(LicenseCode))
                    throw new InvalidOperationException("Invalid LicenseCode");

                if (string.IsNullOrEmpty(StunnelPath))
                    throw new InvalidOperationException("Invalid cert path");

                if (string.IsNullOrWhiteSpace(StunnelAddress))
                    throw new InvalidOperationException("Invalid STunnelAddress");

                if (StunnelPort <= 0)
                    throw new InvalidOperationException("Invalid StunnelPort");
            }

            // A non-null messageThread means a previous Connect got as far as starting the logon
            // thread, so a second connect is refused.
            if (messageThread != null)
                throw new InvalidOperationException("Cant start connect while connection is going");
        }

        private void ConfigureSessions()
        {
            // Both the main session and the market-data session get the same connection type
            // before type-specific initialization runs.
            Session.ConnecionType = ConnecionType;
            marketDataSession.ConnecionType = ConnecionType;

            switch (ConnecionType)
            {
                case FixConnecionType.Obveno:
                    InitializeFromDateTime();
                    break;
                case FixConnecionType.Quik:
                    InitializeFromTimeOfDay();
                    break;
                case FixConnecionType.Cts:
                    InitializeWithCredentials();
                    break;
                case FixConnecionType.TradingTechnologies:
                    Initialize();
                    break;
                default:
                    // A connection type outside the four handled values throws here, before any
                    // depth feed is created.
                    throw new ArgumentOutOfRangeException();
            }

            CreateDepthFeed();
        }

        private void CreateDepthFeed()
        {
            // Each connection type gets its own depth-feed implementation, and the same four cases
            // as ConfigureSessions are accepted.
            switch (ConnecionType)
            {
                case FixConnecionType.Obveno:
                    depthFeed = new MarketDepthFeed();
                    break;
                case FixConnecionType.Quik:
                    depthFeed = new MarketDepthFeed2();
                    break;
                case FixConnecionType.Cts:
                    depthFeed = new MarketDepthBuilder();
                    break;
                case FixConnecionType.TradingTechnologies:
                    depthFeed = new MarketDepthFeed3();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            depthFeed.SubscribeMarketDepth(new Action<IEnumerable<MarketDepth>>(marketDepths =>
            {
                // Depth snapshots are dropped, not queued, while MarketDataStreamEnabled is false.
                if (!MarketDataStreamEnabled)
                    return;

                marketDepthsUpdateHandler.SafeInvoke(marketDepths);
            }));

            depthFeed.SubscribeMarketData(new Action<Security, MarketDataType, DateTime, decimal, int>((security, type, time, price, volume) =>
            {
                // Quotes for securities that are not in subscribedSecurities are ignored entirely
                // and change no prices.
                if (!subscribedSecurities.Contains(security))
                    return;

                // Only Bid and Ask are expected here; any other MarketDataType throws inside the
                // feed callback.
                switch (type)
                {
                    case MarketDataType.Bid:
                        security.BestBidPrice = price;
                        break;
                    case MarketDataType.Ask:
                        security.BestAskPrice = price;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("unknown type");
                }

                // Positions are refreshed with the new price even when the stream is disabled, so
                // position values stay current without publishing quotes. For example, an Ask of
                // 101.5 with volume 10 sets BestAskPrice to 101.5 and refreshes positions. If
                // streaming is on, it then raises BestBidAskUpdates with Type Ask, Price 101.5 and
                // Volume 10.
                RefreshSecurityPositions(security);

                if (!MarketDataStreamEnabled)
                    return;

                bestBidAskUpdatesHandler.SafeInvoke(new MarketDepth() { Security = security, Time = time, Type = type, Price = price, Volume = volume });
            }));
        }
    }
}
