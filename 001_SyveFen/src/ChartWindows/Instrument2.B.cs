using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace ChartWindows
{
    // Instrument members the connector hub, the main window and the tape use.
    public partial class Instrument2
    {
        private readonly SyncDictionary<IDataFeedConnector, Security> _securities = new SyncDictionary<IDataFeedConnector, Security>();
        private readonly Dictionary<SecurityFilter, IDataFeedConnector> _searches = new Dictionary<SecurityFilter, IDataFeedConnector>();

        /// <summary>The name the data server listed; a continuous copy keeps it.</summary>
        public string OriginalName;
        /// <summary>History has been received (set by <see cref="CompleteHistory"/>).</summary>
        public bool IsLoaded;
        /// <summary>Raised once history has been received.</summary>
        public event Action GetDataFinished;

        /// <summary>Each connector's security for this instrument (null while its search runs).</summary>
        public SyncDictionary<IDataFeedConnector, Security> GetSecurities() => _securities;

        /// <summary>Not expired yet (no expiration counts as current).</summary>
        public bool IsCurrent => GetExpiration() == default(DateTime) || GetExpiration() >= DateTime.Today;

        /// <summary>A Russian instrument takes no best bid/ask from the connectors (its trades go in as ticks).</summary>
        public bool IsDepthPaused() => IsRussianMarket();

        /// <summary>Date of the trading day the instrument's current time falls in.</summary>
        public DateTime LastTradingDayStart => SessionDay(CurrentTime);

        public static Instrument2 CreateInstance(Instrument2 source) =>
            new Instrument2(source.Code, source.Name, source.GetDecimals(), source.PriceMultiplier, source.InstrumentId, source.Class, source.GetExpiration(), source.Continuous);

        /// <summary>Copies what the data server listed (not the handlers).</summary>
        public void CopyFrom(Instrument2 source)
        {
            OriginalName = source.OriginalName; ExchangeName = source.ExchangeName; Description = source.Description;
            TickSize = source.TickSize; Type = source.Type; Exchange = source.Exchange; ExchangeInfo = source.ExchangeInfo;
            SetExchangeCode(source.GetExchangeCode());
        }

        /// <summary>Marks history received and tells the waiting windows.</summary>
        public void CompleteHistory()
        {
            IsLoaded = true;
            GetDataFinished?.Invoke();
        }

        private TradeAggregator _aggregator;

        /// <summary>Groups the connectors' trades with the best bid/ask into big-trade batches, which come back to ApplyTicks.</summary>
        private TradeAggregator Aggregator
        {
            get
            {
                lock (_handlersLock)
                {
                    if (_aggregator == null)
                    {
                        _aggregator = new TradeAggregator(TickSize, Name);
                        _aggregator.AddTickListener(ApplyTicks);
                    }
                    return _aggregator;
                }
            }
        }

        /// <summary>A connector's best bid or ask: to the trade aggregator, then to the depth handlers.</summary>
        public void ProcessMarketDepth(MarketDepth depth)
        {
            Aggregator.OnMarketData(new UniversalMarketData { Type = depth.Type, OrdersCount = depth.OrdersCount, Price = depth.Price, Time = depth.Time, Volume = depth.Volume });
            ApplyMarketDepth(depth);
        }

        /// <summary>A connector's depth update, in ticks of this instrument, to the depth handlers.</summary>
        public void ApplyMarketDepth(MarketDepth depth) => ApplyMarketDepth(new List<OBVENOMarketDepthEventArgs>
        {
            new OBVENOMarketDepthEventArgs
            {
                time = depth.Time, OrdersCount = depth.OrdersCount, Volume = depth.Volume,
                price = Convert.ToInt32(Convert.ToDouble(depth.Price) / TickSize),
                type = depth.Type
            }
        });

        /// <summary>A connector trade to the trade aggregator.</summary>
        public void ApplyTrade(Trade trade) =>
            Aggregator.OnMarketData(new UniversalMarketData { Type = MarketDataType.Trade, Price = trade.Price, Time = trade.Time, Volume = trade.Volume, Direction = trade.OrderDirection });

        /// <summary>
        /// Finds this instrument's security on a connected connector (once) and registers it there and
        /// with the hub; a search that returns several securities registers none.
        /// </summary>
        public void AttachConnector(IDataFeedConnector connector)
        {
            if (!connector.IsConnected) return;
            lock (_securities)
            {
                if (_securities.ContainsKey(connector))
                {
                    Security known = _securities[connector];
                    if (known != null) ThreadPool.QueueUserWorkItem(o => connector.RegisterSecurity(known));
                    return;
                }
                _securities.Add(connector, null);
            }
            SecurityFilter filter = this.ToSecurityFilter();
            lock (_searches) _searches[filter] = connector;
            connector.SearchSecuritiesResult += OnSearchResult;
            connector.SearchSecurities(filter);
        }

        private void OnSearchResult(SecurityFilter filter, Exception ex, IEnumerable<Security> securities)
        {
            IDataFeedConnector connector;
            lock (_searches)
            {
                if (!_searches.TryGetValue(filter, out connector)) return;
                _searches.Remove(filter);
            }
            connector.SearchSecuritiesResult -= OnSearchResult;
            if (ex != null) { LoggerHelper.LogError(this, ex.Message, ex); return; }
            List<Security> found = securities?.ToList() ?? new List<Security>();
            if (found.Count != 1) return;
            _securities[connector] = found[0];
            AppSession.GetFeedClient().SecurityStates[found[0]] = this; // the hub's depth and trades for it come here
            ThreadPool.QueueUserWorkItem(o => connector.RegisterSecurity(found[0]));
            _security?.Invoke(this, found[0], connector);
        }
    }
}
