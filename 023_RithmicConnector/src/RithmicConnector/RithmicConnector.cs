/*
 * Adapts an REngine session to the IDataFeedConnector interface by turning engine callbacks into
 * connector events and caller requests into engine calls. Connect queues InitEngine, which wires
 * the callback handlers, picks a parameter set and logs in. The connected callback starts a replay
 * that loads accounts, orders, PnL, fills and trade routes, fetches reference data for the
 * securities they mention and only then raises Connected. Live line, fill and PnL callbacks then
 * share the same lists of orders, trades, positions and portfolios with that replay, mostly under
 * locks on the lists. Order changes are cancel-then-register: ModifyOrder records a replacement
 * that is sent once the old order reports as canceled.
 */
namespace RithmicConnector
{
  using com.omnesys.rapi;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using OBVENO.Common;
  using OBVENO.Common.Collections;
  using OBVENO.Common.Logging;
  using OBVENO.DataFeedsCore;

  public class RithmicConnector : BaseLoggerSource, IDataFeedConnector
  {
    #region Fields

    /// <summary>
    /// Subscription types requested per security; RunReplayDelegate reapplies every entry after
    /// each connect, so requests made while offline still take effect.
    /// </summary>
    private readonly SyncDictionary<Security, SubscriptionType> _subscribedSecurities = new SyncDictionary<Security, SubscriptionType>();

    /// <summary>
    /// Orders with a cancel request in flight; CancelOrder ignores repeats, and in this class only
    /// a not-cancelled report removes an entry.
    /// </summary>
    private readonly List<Order> _ordersBeingCancelled = new List<Order>();

    /// <summary>
    /// Codes of securities whose reference data has been loaded and that have live flags; Subscribe
    /// uses membership to choose between a first-time setup and an unsubscribe-then-resubscribe.
    /// </summary>
    private readonly List<string> _subscribedMarketDepth = new List<string>();

    /// <summary>
    /// Securities keyed by their short code (such as "ESH5"), which GetSecurity rebuilds from
    /// engine symbols so that callbacks reuse one Security object per contract.
    /// </summary>
    private readonly SyncDictionary<string, Security> _securitiesDictionary = new SyncDictionary<string, Security>();

    /// <summary>
    /// Created anew by InitEngine on every Connect; calls made before that run hit a null engine.
    /// </summary>
    private REngine _engine = null;

    /// <summary>
    /// Replaced by InitEngine on each connect; GetRoutes and InternRouteGetter read its last trade
    /// route list.
    /// </summary>
    private RapiCallbackHandler _callbacks = new RapiCallbackHandler();

    private bool _isConnected;

    /// <summary>
    /// Set after the first full replay so that later replays (after a reconnect) do not subscribe
    /// to PnL and order updates a second time.
    /// </summary>
    private bool _startReady;

    /// <summary>
    /// Maps an order being modified to the order that replaces it; CreateOrder sends the
    /// replacement when the old one arrives canceled.
    /// </summary>
    private SyncDictionary<Order, Order> _replaceOrders = new SyncDictionary<Order, Order>();

    #endregion

    #region Properties

    public string Login { get; set; }

    public string Password { get; set; }

    public RithmicServerType Server { get; set; }

    /// <summary>
    /// When set, used instead of the fixed parameter set picked by Server.
    /// </summary>
    public RithmicConnectionParams2 ConnectionParams { get; set; }

    public bool IsSupportedServerOCO => false;

    public bool IsSupportedStopOrders => true;

    public bool IsSupportedTradingFunctions => true;

    public bool IsConnected => _isConnected;

    public bool IsSupportedRussianMarket => false;

    public bool IsSupportedAmericanFutures => true;

    public bool MarketDataStreamEnabled { get; set; }

    public IEntityFactory Factory
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }

    /// <summary>
    /// Lists the routes whose status is up and whose exchange equals the security's exchange, from
    /// the most recent route list the callbacks received.
    /// </summary>
    public IEnumerable<string> GetRoutes(Security security)
    {
      return _callbacks.LastTradeRouteList.TradeRoutes.Where(x => x.Status == Constants.TRADE_ROUTE_STATUS_UP && x.Exchange == security.Exchange).Select(route => route.TradeRoute).ToList();
    }

    public IEnumerable<Portfolio> GetPortfolios(Security security) => Portfolios;

    private readonly List<Security> _securities = new List<Security>();
    public IEnumerable<Security> Securities => _securities.SafeCopy();

    private readonly List<Portfolio> _portfolios = new List<Portfolio>();
    public IEnumerable<Portfolio> Portfolios => _portfolios.SafeCopy();

    private readonly List<MyTrade> _myTrades = new List<MyTrade>();
    public IEnumerable<MyTrade> MyTrades => _myTrades.SafeCopy();

    private readonly List<Order> _orders = new List<Order>();
    public IEnumerable<Order> Orders => _orders.SafeCopy();

    private readonly List<Position> _positions = new List<Position>();
    public IEnumerable<Position> Positions => _positions.SafeCopy();

    /// <summary>
    /// Fallback parameter set: InitEngine picks _cpe3 when Server has its default value, _cpe2 when
    /// it is Rithmic01 (checked second, so it wins if the two coincide), and this one otherwise; a
    /// non-null ConnectionParams overrides all three.
    /// </summary>
    private readonly RithmicConnectionParams2 _cpe = new RithmicConnectionParams2()
    {
      ConnectionParams = new REngineParams()
      {
        AdmCnnctPt = "dd_admcnnctpt",
        DmnSrvrAddr = "rprotocol://rituz00100.00.rithmic.com:65000",
        DomainName = "Rithmic Colo75 POC Testing",
        LicSrvrAddr = "rprotocols://chicago0n.rithmic.com:56000;rprotocol://chicago1n.rithmic.com:65000;rprotocol://chicago1k.rithmic.com:65000;rprotocol://chicago0k.rithmic.com:65000;rprotocol://aws.test.rithmic.com:65000",
        LocBrokAddr = "rituz00100.00.rithmic.com",
        LoggerAddr = "rituz00100.00.rithmic.com:65000",
        CertFile = "rithmic_uat_dmz_cert_2016.pem",
        AppName = "rapitest",
        AppVersion = "0.65.122.12315i",
        AdmCallbacks = new AlertCallbacks(),
        LogFilePath = string.Empty
      },
      TickerConnectionPoint = "ordplant",
      MarketDataConnectionPoint = "tickerplant",
      OrderHistoryConnectionPoint = "histplant",
      PnLConnectionPoint = "pnlplant"
    };

    private RithmicConnectionParams2 _cpe2 = new RithmicConnectionParams2()
    {
      ConnectionParams = new REngineParams()
      {
        AdmCnnctPt = "dd_admcnnctpt",
        DmnSrvrAddr = "rprotocols://ritpa11120.11.rithmic.com:443",
        DomainName = "ert_testing2",
        LicSrvrAddr = "rprotocols://ritpa11120.11.rithmic.com:443;rprotocol://rituz00100.00.rithmic.com:65000",
        LocBrokAddr = "ritpa11120.11.rithmic.com",
        LoggerAddr = "ritpa11120.11.rithmic.com:443",
        CertFile = "rithmic_uat_dmz_cert_2016.pem",
        AppName = "rapitest",
        AppVersion = "0.65.122.12315i",
        AdmCallbacks = new AlertCallbacks(),
        LogFilePath = string.Empty
      },
      TickerConnectionPoint = "ordplant",
      MarketDataConnectionPoint = "tickerplant",
      OrderHistoryConnectionPoint = "histplant",
      PnLConnectionPoint = "pnlplant"
    };

    private RithmicConnectionParams2 _cpe3 = new RithmicConnectionParams2()
    {
      ConnectionParams = new REngineParams()
      {
        AdmCnnctPt = "dd_admcnnctpt",
        DmnSrvrAddr = "rprotocols://ritpa11120.11.rithmic.com:443",
        DomainName = "Rithmic Test",
        LicSrvrAddr = "rprotocols://ritpa11120.11.rithmic.com:443;rprotocol://rituz00100.00.rithmic.com:65000",
        LocBrokAddr = "ritpa11120.11.rithmic.com",
        LoggerAddr = "ritpa11120.11.rithmic.com:443",
        CertFile = "rithmic_uat_dmz_cert_2016.pem",
        AppName = "rapitest",
        AppVersion = "0.65.122.12315i",
        AdmCallbacks = new AlertCallbacks(),
        LogFilePath = string.Empty
      },
      TickerConnectionPoint = "ordplant",
      MarketDataConnectionPoint = "tickerplant",
      OrderHistoryConnectionPoint = "histplant",
      PnLConnectionPoint = "pnlplant"
    };

    /// <summary>
    /// Buffers filled by replay callbacks and drained by RunReplayDelegate; they are cleared at the
    /// start of each replay.
    /// </summary>
    private List<PnlInfo> _pnlInfos = new List<PnlInfo>();

    private List<LineInfo> _lineInfos = new List<LineInfo>();

    private List<ExecutionReplayInfo> _executionReplayInfos = new List<ExecutionReplayInfo>();

    #endregion Properties

    #region Methods

    public RithmicConnector() { }

    public bool ServerMode
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }

    /// <summary>
    /// Resolves a user code such as "ESH5" into a Security with the exchange's instrument spelling,
    /// registers it if new and reports it through SearchSecuritiesResult.
    /// </summary>
    public void SearchSecurities(SecurityFilter filter)
    {
      // Custom instruments skip code parsing: the code itself is the instrument, and the lookup
      // matches both code and exchange.
      if (filter.IsCustomInstrument)
      {
        var customSecurity = _securities.FirstOrDefault(x => x.Code == filter.Code && x.Exchange == filter.Exchange) ?? new Security
        {
          Code = filter.Code,
          Exchange = filter.Exchange,
          Instrument = filter.Code,
          SecurityId = $"{filter.Code}|{filter.Exchange}"
        };

        // Called before the security is added to the list; with no subscription types it only
        // fetches reference data when connected.
        Subscribe(customSecurity, default(SubscriptionType));
        _securities.SafeAdd(customSecurity);

        NewSecurities?.SafeInvoke(new List<Security>()
        {
          customSecurity
        });

        SearchSecuritiesResult?.SafeInvoke(filter, null, new List<Security>() { customSecurity });

        return;
      }

      var exchange = filter.Exchange;
      string instrument;

      try
      {
        // Futures month letters, January = F through December = Z; Interval uses the same table to
        // convert back.
        var monthDictionary = new Dictionary<int, string>
        {
          { 1, "F" },
          { 2, "G" },
          { 3, "H" },
          { 4, "J" },
          { 5, "K" },
          { 6, "M" },
          { 7, "N" },
          { 8, "Q" },
          { 9, "U" },
          { 10, "V" },
          { 11, "X" },
          { 12, "Z" }
        };

        // The code must end in a month letter and one year digit. For "ESH5": name "ES", year 2010
        // + 5 = 2015, monthChar "H", month 3. A code shorter than two characters, a non-digit last
        // character or an unknown letter throws and is reported below.
        var name = filter.Code.Substring(0, filter.Code.Length - 2);
        var year = 2010 + Convert.ToInt32(filter.Code[filter.Code.Length - 1].ToString());

        var monthChar = filter.Code[filter.Code.Length - 2].ToString();
        var month = monthDictionary.First(x => x.Value == monthChar).Key;

        if (filter.Exchange == "OSE" || filter.Exchange == "ICEUS" || filter.Exchange == "ICECOMEU" || filter.Exchange == "EUREX" ||
            filter.Exchange == "TICKWUFXCE" || filter.Exchange == "TICKWCOM" || filter.Exchange == "TICKWEUREXEU" || filter.Exchange == "TICKWSPTORATI")
        {
          // Letter form with one year digit, so "ESH5" stays "ESH5".
          instrument = name + monthDictionary[month] + (year - 2010);
        }
        else if (filter.Exchange == "ICE" || filter.Exchange == "ICECRYPTOF" || filter.Exchange == "FBICRYPTOF" || filter.Exchange == "QUADWCRYPTOF")
        {
          // Two-digit month and two-digit year: "ESH5" becomes "ES" + "03" + "15" = "ES0315".
          instrument = name + month.ToString("00") + (year - 2000);
        }
        else
        {
          // Other exchanges use the dashed form: a two-letter root is padded with an extra dash,
          // so "ESH5" becomes "ES-" + "-" + "H" + "00" + "15" + "-CME" = "ES--H0015-CME".
          var nameWithPrefix = name;
          if (nameWithPrefix.Length == 2)
          {
            nameWithPrefix += "-";
          }

          instrument = nameWithPrefix + "-" + monthDictionary[month] + "00" + (year - 2000) + "-CME";
        }

        // These four exchange names are only used to choose the spelling above; the Security is
        // stored under the mapped exchange used for engine calls.
        if (filter.Exchange == "TICKWCOM")
        {
          exchange = "ICECOMEU";
        }

        if (filter.Exchange == "TICKWUFXCE")
        {
          exchange = "ICEUS";
        }

        if (filter.Exchange == "TICKWEUREXEU")
        {
          exchange = "EUREX";
        }

        if (filter.Exchange == "TICKWSPTORATI")
        {
          exchange = "OSE";
        }
      }
      catch (Exception err)
      {
        // Parsing failures come back to the caller as an error result with an empty list rather
        // than as an exception.
        SearchSecuritiesResult?.SafeInvoke(filter, err, new List<Security>());
        return;
      }

      // Existing securities are matched on code only, so the same code searched on a second
      // exchange returns the first one found.
      var security = _securities.SafeFirstOrDefault(x => x.Code == filter.Code);

      if (security == null)
      {
        security = new Security
        {
          Code = filter.Code,
          Exchange = exchange,
          Instrument = instrument,
          SecurityId = $"{filter.Code}|{exchange}"
        };

        _securities.SafeAdd(security);
        // Keyed by the user code, which is the same short code Interval produces from engine
        // symbols, so later callbacks find this object.
        _securitiesDictionary.Add(filter.Code, security);
        NewSecurities?.SafeInvoke(new List<Security>() { security });
      }

      // Passing no subscription types loads reference data without subscribing: with zero flags
      // the code is added to _subscribedMarketDepth and removed again at the end of Subscribe.
      Subscribe(security, default(SubscriptionType));

      SearchSecuritiesResult?.SafeInvoke(filter, null, new List<Security>() { security });
    }

    /// <summary>
    /// Converts an engine symbol back to the short user code that SearchSecurities parses, the
    /// inverse of its three spellings.
    /// </summary>
    private string Interval(string code, string exchange)
    {
      var monthDictionary = new Dictionary<int, string>
      {
        { 1, "F" },
        { 2, "G" },
        { 3, "H" },
        { 4, "J" },
        { 5, "K" },
        { 6, "M" },
        { 7, "N" },
        { 8, "Q" },
        { 9, "U" },
        { 10, "V" },
        { 11, "X" },
        { 12, "Z" }
      };

      if (exchange == "OSE" || exchange == "ICEUS" || exchange == "ICECOMEU" || exchange == "EUREX" ||
          exchange == "TICKWUFXCE" || exchange == "TICKWCOM" || exchange == "TICKWEUREXEU" || exchange == "TICKWSPTORATI")
      {
        // These exchanges already use the short form.
        return code;
      }

      if (exchange == "ICE" || exchange == "ICECRYPTOF" || exchange == "FBICRYPTOF" || exchange == "QUADWCRYPTOF")
      {
        // Reads the two-digit month four characters from the end: "ES0315" gives month 3, then
        // "ES" + "H" + "5" = "ESH5".
        var monthNumber = Convert.ToInt32(code.Substring(code.Length - 4, 2));

        var shortcode = code.Substring(0, code.Length - 4) + monthDictionary[monthNumber] + code[code.Length - 1];

        return shortcode;
      }

      // Dashed symbols keep everything before the first dash as the root.
      var name = code.Substring(0, code.IndexOf("-"));

      // Picks the month letter nine from the end and the last year digit five from the end, e.g.
      // "ES--H0015-CME" gives "ESH5".
      var instrument = name + code[code.Length - 9] + code[code.Length - 5];

      return instrument;
    }

    public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;

    public event Action<Security, Exception> RegisterSecurityResult;

    public event Action<News> NewNews;

    public event Action Connected;

    public event Action Disconnected;

    public event Action<IEnumerable<MyTrade>> NewMyTrades;

    public event Action<IEnumerable<Order>> NewOrders;

    public event Action<IEnumerable<Position>> NewPositions;

    public event Action<IEnumerable<Portfolio>> NewPortfolios;

    public event Action<IEnumerable<Security>> NewSecurities;

    public event Action<Order> OrderChanged;

    public event Action<string, Order> OrdersRegisterFailed;

    public event Action<string, Order> OrdersCancelFailed;

    public event Action<IEnumerable<Portfolio>> PortfoliosChanged;

    public event Action<IEnumerable<Position>> PositionsChanged;

    public event Action<MarketDepth> BestBidAskUpdates;

    public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;

    public event Action<IEnumerable<Trade>> NewTrades;

    public event Action<Exception> Error;

    /// <summary>
    /// Returns at once; login and the rest of the startup run on a thread-pool thread, and
    /// completion is signalled by the Connected or Error event.
    /// </summary>
    public void Connect()
    {
      ThreadPool.QueueUserWorkItem(InitEngine);
    }

    /// <summary>
    /// Called during PnL replay; the collected entries are applied only after securities are loaded
    /// in RunReplayDelegate.
    /// </summary>
    private void AppendPnl(PnlInfo pnl)
    {
      _pnlInfos.Add(pnl);
    }

    /// <summary>
    /// Each step swallows its own exception so shutdown still runs when logout fails; the connected
    /// flag is cleared by the disconnected callback, not here.
    /// </summary>
    public void Disconnect()
    {
      LoggerHelper.LogInfo(this, "Disconnect");

      try
      {
        LoggerHelper.LogInfo(this, "RAPIAPI logout");
        _engine.logout();
      }
      catch { }

      try
      {
        LoggerHelper.LogInfo(this, "RAPIAPI shoutdown");
        _engine.shutdown();
      }
      catch { }
    }

    /// <summary>
    /// The order's Parent must be the LineInfo attached by OnOrderCreate or
    /// CreateOrderFromLineInfo; an order never reported by the engine fails the cast and is
    /// reported through Error.
    /// </summary>
    public void CancelOrder(Order order)
    {
      try
      {
        // Duplicate cancels of the same order object return here without another engine call.
        lock (_ordersBeingCancelled)
        {
          if (_ordersBeingCancelled.Contains(order))
          {
            return;
          }

          _ordersBeingCancelled.Add(order);
        }

        var parent = (LineInfo)order.Parent;
        // The order is passed as context so a not-cancelled report can be mapped back to it in
        // OnOrderNotCanceled.
        _engine.cancelOrder(parent.Account, parent.OrderNum, parent.EntryType, "", "", parent.Context);
      }
      catch (Exception exp)
      {
        InvokeErrorEvent(exp.Message);
      }
    }

    /// <summary>
    /// Builds the engine parameter object matching the order type and sends it; types other than
    /// Limit, StopLimit, Stop and Market send nothing. Failures are raised through Error, not
    /// thrown.
    /// </summary>
    public void RegisterOrder(Order order)
    {
      try
      {
        var instrumentName = order.Security.Instrument;
        var exchange = order.Security.Exchange;
        var tradeRoute = order.Route;

        // Without an explicit route the first up route for the exchange is used, or an empty
        // string if none is known.
        if (string.IsNullOrEmpty(tradeRoute))
        {
          tradeRoute = InternRouteGetter(exchange);
        }

        // Any expiry date means a day order; only a null expiry gives good-till-cancel.
        var durationType = Constants.ORDER_DURATION_DAY;
        if (order.ExpiryDate == null)
        {
          durationType = Constants.ORDER_DURATION_GTC;
        }

        // An order without a portfolio is dropped silently.
        if (order.Portfolio == null)
        {
          return;
        }

        // Portfolio.Data holds the AccountInfo stored by RunReplayDelegate; portfolios created
        // elsewhere fail this cast.
        var acc = (AccountInfo)order.Portfolio.Data;

        if (order.Type == OrderTypes.Limit)
        {
          var newo = new LimitOrderParams();
          newo.Symbol = instrumentName;
          newo.Exchange = exchange;
          newo.Qty = order.QuantityToFill;
          newo.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
          newo.Price = (double)order.Price;
          newo.Tag = null;
          newo.UserMsg = order.Comment;
          newo.BuySellType = order.Direction == OrderDirections.Buy ? "B" : "S";
          newo.Duration = durationType;
          newo.Account = acc;
          // The Order itself is the context, so failure reports and line updates cast it back, and
          // CreateOrderFromLineInfo fills in this same object.
          newo.Context = order;
          newo.TradeRoute = tradeRoute;

          _engine.sendOrder(newo);
        }

        if (order.Type == OrderTypes.StopLimit)
        {
          var newo = new StopLimitOrderParams();
          newo.Symbol = instrumentName;
          newo.Exchange = exchange;
          newo.Qty = order.QuantityToFill;
          newo.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
          newo.Tag = null;
          newo.UserMsg = order.Comment;
          newo.BuySellType = order.Direction == OrderDirections.Buy ? "B" : "S";
          newo.Duration = durationType;
          newo.Account = acc;
          newo.TriggerPrice = (double)order.TriggerPrice;
          newo.Price = (double)order.Price;
          newo.Context = order;
          newo.TradeRoute = tradeRoute;

          _engine.sendOrder(newo);
        }

        if (order.Type == OrderTypes.Stop)
        {
          var newo = new StopMarketOrderParams();
          newo.Symbol = instrumentName;
          newo.Exchange = exchange;
          newo.Qty = order.QuantityToFill;
          newo.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
          newo.Tag = null;
          newo.UserMsg = order.Comment;
          newo.BuySellType = order.Direction == OrderDirections.Buy ? "B" : "S";
          newo.Duration = durationType;
          newo.Account = acc;
          newo.TriggerPrice = (double)order.TriggerPrice;
          newo.Context = order;
          newo.TradeRoute = tradeRoute;

          _engine.sendOrder(newo);
        }

        if (order.Type == OrderTypes.Market)
        {
          var newo = new MarketOrderParams();
          newo.Symbol = instrumentName;
          newo.Exchange = exchange;
          newo.Qty = order.QuantityToFill;
          newo.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
          newo.Tag = null;
          newo.UserMsg = order.Comment;
          newo.BuySellType = order.Direction == OrderDirections.Buy ? "B" : "S";
          newo.Duration = durationType;
          newo.Account = acc;
          newo.Context = order;
          newo.TradeRoute = tradeRoute;

          _engine.sendOrder(newo);
        }
      }
      catch (Exception exp)
      {
        InvokeErrorEvent(exp.Message);
      }
    }

    public void RegisterOrders(IEnumerable<Order> orders)
    {
      foreach (var task in orders)
      {
        RegisterOrder(task);
      }
    }

    /// <summary>
    /// Works as cancel-then-register: the pair is stored first, then the old order is cancelled,
    /// and CreateOrder sends newOrder when a line update shows the old order canceled. A second
    /// modify of the same order replaces the pending replacement.
    /// </summary>
    public void ModifyOrder(Order order, Order newOrder)
    {
      try
      {
        if (_replaceOrders.ContainsKey(order))
        {
          _replaceOrders.Remove(order);
        }

        _replaceOrders.Add(order, newOrder);

        CancelOrder(order);
      }
      catch (Exception exp)
      {
        InvokeErrorEvent(exp.Message);
      }
    }

    public Order TryGetOrder(long extId)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Registering a security asks for every subscription type.
    /// </summary>
    public void RegisterSecurity(Security security) => SubscribeToMarketData(security, SubscriptionType.All);

    /// <summary>
    /// Merges the requested types into the stored set with a bitwise OR and reapplies the whole
    /// set; Subscribe runs even when nothing new was added.
    /// </summary>
    public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
    {
      SubscriptionType subs;

      if (_subscribedSecurities.TryGetValue(security, out var SubscribedTypes))
      {
        subs = SubscribedTypes | subscriptionTypes;

        if (subs != SubscribedTypes)
        {
          SubscribedTypes = subs;
          _subscribedSecurities[security] = SubscribedTypes;
        }
      }
      else
      {
        subs = subscriptionTypes;
        _subscribedSecurities.Add(security, subs);
      }

      Subscribe(security, subs);
    }

    public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
    {
      var needToUnsubscribe = false;

      if (_subscribedSecurities.TryGetValue(security, out var subs))
      {
        // The new set is the stored set XORed with the given types; the stored entry is updated
        // and Subscribe runs only when that result differs from the stored value.
        var s = subs ^ subscriptionTypes;

        if (subs != s)
        {
          subs = s;
          _subscribedSecurities[security] = subs;
          needToUnsubscribe = true;
        }
      }

      if (needToUnsubscribe)
      {
        Subscribe(security, subs);
      }
    }

    /// <summary>
    /// Applies a full subscription set to one security; does nothing while disconnected, since
    /// RunReplayDelegate reapplies every stored set on connect. Errors go to RegisterSecurityResult
    /// rather than to the caller.
    /// </summary>
    private void Subscribe(Security security, SubscriptionType subs)
    {
      var needToUnsubscribe = false;

      try
      {
        if (!IsConnected)
        {
          return;
        }

        needToUnsubscribe = _subscribedMarketDepth.SafeFirstOrDefault(x => x == security.Code) != null;

        LoggerHelper.LogInfo(this, "security - {0} new subs - {1}", new object[]
        {
          security.Code,
          subs
        });

        // First-time setup: requests price-increment and reference data, then blocks until
        // TickCost leaves zero.
        if (!needToUnsubscribe)
        {
          _engine.getPriceIncrInfo(security.Exchange, security.Instrument, security);

          _engine.getRefData(security.Exchange, security.Instrument, security);

          // Polls every 50 ms on the calling thread; a TickCost of -1 ends the wait with an
          // exception that the outer catch reports.
          do
          {
            Thread.Sleep(50);
            if (security.TickCost == -1)
            {
              LoggerHelper.LogError(this, $"Unabled to subscribe {security.Code}");
              throw new Exception("Get Refdata Error");
            }
          } while (security.TickCost == 0);
        }

        // An already-subscribed security is unsubscribed first, so the flags below replace the old
        // set rather than add to it.
        if (needToUnsubscribe)
        {
          _engine.unsubscribe(security.Exchange, security.Instrument);
        }

        // Maps connector types to engine flags: BestBidOffer to Bbo, MarketDepth to Quote and
        // Time_Sale to Trade.
        var sflags = default(SubscriptionFlags);

        if ((subs & SubscriptionType.BestBidOffer) == SubscriptionType.BestBidOffer)
        {
          sflags |= SubscriptionFlags.Bbo;
        }

        if ((subs & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth)
        {
          sflags |= SubscriptionFlags.Quote;
        }

        if ((subs & SubscriptionType.Time_Sale) == SubscriptionType.Time_Sale)
        {
          sflags |= SubscriptionFlags.Trade;
        }

        if (sflags != default(SubscriptionFlags))
        {
          try
          {
            _engine.subscribe(security.Exchange, security.Instrument, sflags, security);
          }
          catch (Exception exp)
          {
            // An exception with exactly this message is ignored; any other is rethrown to the
            // outer catch.
            if (exp.Message != "order conf")
            {
              throw;
            }
          }

          if ((subs & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth)
          {
            // A depth subscription also asks for a full book rebuild, delivered through the depth
            // book handler.
            _engine.rebuildBook(security.Exchange, security.Instrument, security);
          }
        }

        if (!needToUnsubscribe)
        {
          _subscribedMarketDepth.SafeAdd(security.Code);
        }

        // An empty set removes the code, so the next non-empty set goes through first-time setup
        // again, including the reference-data wait.
        if (sflags == default(SubscriptionFlags))
        {
          lock (_subscribedMarketDepth)
          {
            if (_subscribedMarketDepth.Contains(security.Code))
            {
              _subscribedMarketDepth.Remove(security.Code);
            }
          }
        }
      }
      catch (Exception exp)
      {
        LoggerHelper.LogError(this, "security - " + security.Code);
        RegisterSecurityResult?.SafeInvoke(security, exp);
      }
    }

    /// <summary>
    /// Finds or creates the Security for an engine symbol, keyed by its short code. With isNew
    /// false no event is raised, so the replay can announce its securities in one batch.
    /// </summary>
    private Security GetSecurity(string symbol, string exchange, bool isNew)
    {
      var codeConverted = Interval(symbol, exchange);

      if (_securitiesDictionary.ContainsKey(codeConverted))
      {
        return _securitiesDictionary[codeConverted];
      }

      var sec = new Security
      {
        Code = codeConverted,
        Exchange = exchange,
        Instrument = symbol,
        SecurityId = $"{codeConverted}|{exchange}",
      };

      _securities.SafeAdd(sec);
      if (isNew)
      {
        NewSecurities?.SafeInvoke(new List<Security> { sec });
      }

      _securitiesDictionary.Add(codeConverted, sec);

      return sec;
    }

    /// <summary>
    /// Returns the route of the first up entry for the exchange, or an empty string when there is
    /// none.
    /// </summary>
    private string InternRouteGetter(string exchange)
    {
      foreach (var route in _callbacks.LastTradeRouteList.TradeRoutes)
      {
        if (route.Status != Constants.TRADE_ROUTE_STATUS_UP)
          continue;

        if (route.Exchange == exchange)
        {
          return route.TradeRoute;
        }
      }
      return "";
    }

    /// <summary>
    /// Runs from the connected callback; the replay blocks on several waits, so it is moved to a
    /// thread-pool thread.
    /// </summary>
    private void RunReplay()
    {
      ThreadPool.QueueUserWorkItem(state => RunReplayDelegate());
    }

    private void RunReplayDelegate()
    {
      try
      {
        _pnlInfos.Clear();
        _lineInfos.Clear();
        _executionReplayInfos.Clear();

        // Set before the stored subscriptions are reapplied, since Subscribe returns early while
        // disconnected.
        _isConnected = true;

        var replayHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        // Cleared so every stored security goes through first-time setup, including reference
        // data, on the new session.
        lock (_subscribedMarketDepth)
        {
          _subscribedMarketDepth.Clear();
        }

        // Passing each stored value back in leaves the stored set unchanged, so the dictionary is
        // not modified while it is enumerated under its lock.
        lock (_subscribedSecurities.SyncRoot)
        {
          foreach (var task in _subscribedSecurities)
          {
            SubscribeToMarketData(task.Key, task.Value);
          }
        }

        LoggerHelper.LogInfo(this, "Loading register accounts");

        // Blocks until the callback handler has received the account list after login.
        while (_callbacks.LastAccountList == null)
        {
          Thread.Sleep(100);
        }

        LoggerHelper.LogInfo(this, "Loading positions and orders");
        foreach (var acc in _callbacks.LastAccountList.Accounts)
        {
          var port = _portfolios.SafeFirstOrDefault(x => x.AccountID == acc.AccountId);

          if (port == null)
          {
            // Data keeps the AccountInfo that RegisterOrder later casts back when sending orders.
            port = new Portfolio
            {
              AccountID = acc.AccountId,
              Data = acc,
              FcmId = acc.FcmId,
              IbId = acc.IbId
            };

            _portfolios.SafeAdd(port);
            NewPortfolios?.SafeInvoke(new List<Portfolio> { port });
          }

          LoggerHelper.LogInfo(this, "Account - {0} - Loading orders", new object[]
          {
            acc.AccountId
          });
          var ordersListener = new AccountSession
          {
            Account = acc
          };

          // The AccountSession collects the account's order lines and signals ReadyHandle when the
          // replay finishes; waiting here keeps accounts loading one at a time.
          _engine.replayAllOrders(acc, 0, 0, ordersListener);
          ordersListener.ReadyHandle.WaitOne();
          _lineInfos.AddRange(ordersListener.Lines);

          LoggerHelper.LogInfo(this, "Account - {0} - Loading finished", new object[]
          {
            acc.AccountId
          });

          LoggerHelper.LogInfo(this, "Account - {0} - Loading PnL", new object[]
          {
            acc.AccountId
          });
          // The handle is the request context and is waited on until signalled; the reset leaves
          // it unsignalled for the next request.
          _engine.replayPnl(acc, replayHandle);
          replayHandle.WaitOne();
          replayHandle.Reset();

          LoggerHelper.LogInfo(this, "Account - {0} - Loading PnL finished", new object[]
          {
            acc.AccountId
          });

          LoggerHelper.LogInfo(this, "Account - {0} - Loading Fills", new object[]
          {
            acc.AccountId
          });
          _engine.replayExecutions(acc, 0, 0, replayHandle);
          replayHandle.WaitOne();
          replayHandle.Reset();

          LoggerHelper.LogInfo(this, "Account - {0} - Loading Fills finished", new object[]
          {
            acc.AccountId
          });

          // Live PnL and order subscriptions are made only on the first replay.
          if (!_startReady)
          {
            LoggerHelper.LogInfo(this, "Account - {0} - subscribing on PNL and Orders", new object[]
            {
              acc.AccountId
            });

            _engine.subscribePnl(acc);
            _engine.subscribeOrder(acc);

            LoggerHelper.LogInfo(this, "Account - {0} - subscribing on PNL and Orders finished", new object[]
            {
              acc.AccountId
            });
          }

          Thread.Sleep(100);
        }

        LoggerHelper.LogInfo(this, "Loading Trade Routes");
        // Routes must be loaded before any fallback route lookup in RegisterOrder can find one.
        _engine.listTradeRoutes(replayHandle);
        replayHandle.WaitOne();

        LoggerHelper.LogInfo(this, "Loading Trade Routes finish");

        _startReady = true;

        #region Loading Securities

        // Holds securities first seen during the replay whose TickSize is still zero; each one
        // gets reference data before the buffered records are applied.
        var sectorityDictionary = new List<Security>();

        foreach (var record in _lineInfos)
        {
          var sec = GetSecurity(record.Symbol, record.Exchange, false);

          if (sec.TickSize == 0 && !sectorityDictionary.Contains(sec))
          {
            sectorityDictionary.Add(sec);
          }
        }

        foreach (var record in _pnlInfos)
        {
          if (record.Symbol == null || record.Exchange == null)
          {
            continue;
          }

          var sec = GetSecurity(record.Symbol, record.Exchange, false);

          if (sec.TickSize == 0 && !sectorityDictionary.Contains(sec))
          {
            sectorityDictionary.Add(sec);
          }
        }

        foreach (var record in _executionReplayInfos)
        {
          foreach (var rec in record.Executions)
          {
            var sec = GetSecurity(rec.Symbol, rec.Exchange, false);

            if (sec.TickSize == 0 && !sectorityDictionary.Contains(sec))
            {
              sectorityDictionary.Add(sec);
            }
          }
        }

        // Same blocking wait as in Subscribe; a -1 TickCost aborts the whole replay and Connected
        // is never raised.
        foreach (var sec in sectorityDictionary)
        {
          _engine.getPriceIncrInfo(sec.Exchange, sec.Instrument, sec);
          _engine.getRefData(sec.Exchange, sec.Instrument, sec);

          do
          {
            Thread.Sleep(50);
            if (sec.TickCost == -1)
            {
              LoggerHelper.LogError(this, $"Unabled to subscribe {sec.Code}");
              throw new Exception("Get Refdata Error");
            }
          } while (sec.TickCost == 0);
        }

        if (ListChecks.HasElements(sectorityDictionary))
        {
          NewSecurities?.SafeInvoke(sectorityDictionary);
        }

        // Buffered records are applied in this order: orders first, so fills replayed afterwards
        // can link to their orders in CreateMyTradeFromFill.
        foreach (var record in _lineInfos)
        {
          OnOrderCreate(record);
        }

        foreach (var record in _pnlInfos)
        {
          CreatePnl(record);
        }

        foreach (var record in _executionReplayInfos)
        {
          CreateMyTrade(record);
        }

        #endregion

        Connected?.SafeInvoke();
      }
      catch (Exception exp)
      {
        LoggerHelper.LogError(this, string.Empty, exp);
      }
    }

    private void InvokeErrorEvent(string message)
    {
      try
      {
        var exp = new Exception(message);
        Error?.SafeInvoke(exp);
      }
      catch { }
    }

    #region RapiCallBacks

    /// <summary>
    /// Handles a live fill: a fill whose order is not yet known is dropped, and a report id already
    /// stored is ignored, so each trade is published once.
    /// </summary>
    private void OnTradeFill(OrderFillReport fill)
    {
      try
      {
        var trade = CreateMyTradeFromFill(fill);

        if (trade.Order == null)
        {
          return;
        }

        #region Filters

        lock (_myTrades)
        {
          var speedMyTrade = _myTrades.FirstOrDefault(x => x.Id == trade.Id);

          if (speedMyTrade != null)
          {
            return;
          }

          _myTrades.SafeAdd(trade);
        }

        #endregion Filters

        NewMyTrades?.SafeInvoke(new List<MyTrade> { trade });
      }
      catch { }
    }

    /// <summary>
    /// Applies one execution replay batch: a nonzero RpCode skips it, zero-volume fills and fills
    /// without a known order are dropped, and only ids not already stored are added and published
    /// together.
    /// </summary>
    private void CreateMyTrade(ExecutionReplayInfo line)
    {
      List<MyTrade> trades, tradesTmp;

      try
      {
        if (line.RpCode != 0)
        {
          return;
        }

        trades = line.Executions.Select(CreateMyTradeFromFill).Where(x => x.Volume != 0 && x.Order != null).ToList();

        tradesTmp = new List<MyTrade>();

        lock (_myTrades)
        {
          foreach (var t in trades)
          {
            if (!_myTrades.Any(x => x.Id == t.Id))
            {
              tradesTmp.Add(t);
            }
          }

          _myTrades.AddRange(tradesTmp);
        }

        if (ListChecks.HasElements(tradesTmp))
        {
          NewMyTrades?.SafeInvoke(tradesTmp);
        }
      }
      catch (Exception exp)
      {
        LoggerHelper.LogError(this, string.Empty, exp);
      }
    }

    /// <summary>
    /// Best bid and offer updates are forwarded only while MarketDataStreamEnabled is set.
    /// </summary>
    private void OnMarketDepthUpdate(MarketDepth marketDepth)
    {
      try
      {
        if (MarketDataStreamEnabled)
        {
          BestBidAskUpdates?.SafeInvoke(marketDepth);
        }
      }
      catch { }
    }

    /// <summary>
    /// Applies a PnL record. One without symbol or exchange updates the account's portfolio; one
    /// with both creates or updates a position and then recomputes the portfolio's open PnL. Errors
    /// are raised through Error.
    /// </summary>
    private void CreatePnl(PnlInfo info)
    {
      try
      {
        var hasChanges = false;
        var positions = new List<Position>();
        var newPositions = new List<Position>();

        if (info.Symbol == null || info.Exchange == null)
        {
          #region Create Portfolio

          var portfolio = _portfolios.SafeFirstOrDefault(x => x.AccountID == info.Account.AccountId);

          if (portfolio != null)
          {
            // Changes are detected only for values the record marks as used, but an unused balance
            // or closed PnL still resets the stored value to zero below.
            hasChanges = info.AccountBalance.Use && portfolio.Balance != (decimal)info.AccountBalance.Value;

            if (info.ClosedPnl.Use)
            {
              if (portfolio.ClosedPnL != (decimal)info.ClosedPnl.Value)
              {
                hasChanges = true;
              }
            }

            portfolio.Balance = info.AccountBalance.Use ? (decimal)info.AccountBalance.Value : 0m;
            portfolio.ClosedPnL = info.ClosedPnl.Use ? (decimal)info.ClosedPnl.Value : 0m;

            if (hasChanges)
            {
              PortfoliosChanged?.SafeInvoke(new List<Portfolio> { portfolio });
            }
          }

          #endregion Create Portfolio
        }
        else
        {
          var sec = GetSecurity(info.Symbol, info.Exchange, true);
          var portfolio = _portfolios.SafeFirstOrDefault(x => x.AccountID == info.Account.AccountId);
          var avgOpenPosition = 0m;
          var openPnl = 0m;
          var closedPnl = 0m;

          if (info.OpenPnl.Use)
          {
            openPnl = (decimal)info.OpenPnl.Value;
          }

          if (info.ClosedPnl.Use)
          {
            closedPnl = (decimal)info.ClosedPnl.Value;
          }

          if (info.AvgOpenFillPrice.Use)
          {
            avgOpenPosition = (decimal)info.AvgOpenFillPrice.Value;
          }

          // Each PnL value marked unused is taken as zero.
          var pos = new Position()
          {
            AveragePrice = avgOpenPosition,
            Portfolio = portfolio,
            Security = sec,
            UnrealizedPnL = openPnl,
            Volume = info.Position.Value,
            RealizedPnL = closedPnl
          };

          lock (_positions)
          {
            // A position is identified by account id and the same Security object, which
            // GetSecurity keeps unique per short code.
            var position = _positions.FirstOrDefault(x => x.Portfolio.AccountID == pos.Portfolio.AccountID && x.Security == pos.Security);

            if (position != null)
            {
              if (position.Volume != pos.Volume)
              {
                LoggerHelper.LogInfo(this, "Security-{0}, Updated Volume from {1} to {2}", position.Security.Instrument, position.Volume, pos.Volume);
              }

              position.AveragePrice = pos.AveragePrice;
              position.UnrealizedPnL = pos.UnrealizedPnL;
              position.Volume = pos.Volume;
              position.RealizedPnL = pos.RealizedPnL;

              positions.Add(position);
            }
            else
            {
              newPositions.Add(pos);
              _positions.Add(pos);
            }

            // Open PnL of the portfolio is the sum over all its positions, e.g. positions at 100
            // and -30 give 70.
            var totalOpenPnl = 0m;

            foreach (var position2 in _positions.Where(x => x.Portfolio.AccountID == pos.Portfolio.AccountID))
            {
              totalOpenPnl += position2.UnrealizedPnL;
            }

            portfolio.OpenPnL = totalOpenPnl;
          }

          if (positions.Count != 0)
          {
            PositionsChanged?.SafeInvoke(positions);
          }

          if (newPositions.Count != 0)
          {
            NewPositions?.SafeInvoke(newPositions);
          }

          // The portfolio is published on every position update, whether or not its totals
          // changed.
          PortfoliosChanged?.SafeInvoke(new List<Portfolio> { portfolio });
        }
      }
      catch (Exception exp)
      {
        InvokeErrorEvent(exp.Message);
      }
    }

    /// <summary>
    /// Clears the order's in-flight cancel mark so it can be cancelled again, then reports the
    /// engine's text through OrdersCancelFailed.
    /// </summary>
    private void OnOrderNotCanceled(OrderNotCancelledReport notCanceledReport)
    {
      Order order;
      bool lockTaken;

      try
      {
        if (notCanceledReport.Context != null)
        {
          order = (Order)notCanceledReport.Context;

          lockTaken = false;

          try
          {
            Monitor.Enter(_ordersBeingCancelled, ref lockTaken);

            if (_ordersBeingCancelled.Contains(order))
            {
              _ordersBeingCancelled.Remove(order);
            }
          }
          finally
          {
            if (lockTaken)
            {
              Monitor.Exit(_ordersBeingCancelled);
            }
          }

          OrdersCancelFailed?.SafeInvoke(notCanceledReport.Text, order);
        }
      }
      catch { }
    }

    /// <summary>
    /// Maps a rejected order back through the context set in RegisterOrder; reports without context
    /// are ignored.
    /// </summary>
    private void OnOrderNotCreated(OrderFailureReport notCreatedReport)
    {
      Order order;

      try
      {
        if (notCreatedReport.Context != null)
        {
          order = (Order)notCreatedReport.Context;

          OrdersRegisterFailed?.SafeInvoke(notCreatedReport.Text, order);
        }
      }
      catch { }
    }

    /// <summary>
    /// Handles an order line update. An unknown order number creates the Order, links earlier fills
    /// waiting for it and raises NewOrders; a known one is updated in place and passed to
    /// CreateOrder, which raises OrderChanged.
    /// </summary>
    private void OnOrderCreate(LineInfo info)
    {
      try
      {
        var useOrder = true;
        Order order = null;

        lock (_orders)
        {
          order = _orders.SafeFirstOrDefault(x => x.Id == info.OrderNum);
        }

        if (order == null)
        {
          order = CreateOrderFromLineInfo(info);

          if (order != null)
          {
            // Fills that arrived before their order have a null Order and keep their fill report
            // as Parent; matching on OrderNum attaches them now.
            lock (_myTrades)
            {
              foreach (var myTrade in _myTrades.Where(x => x.Order == null && x.Parent != null))
              {
                var od = (OrderFillReport)myTrade.Parent;

                if (od.OrderNum == order.Id)
                {
                  myTrade.Order = order;
                }
              }
            }

            _orders.SafeAdd(order);
          }

          useOrder = false;
        }
        else
        {
          var direction = OrderDirections.Buy;
          if (info.BuySellType == "S")
          {
            direction = OrderDirections.Sell;
          }

          // Engine time is seconds plus microseconds since the Unix epoch: Ssboe 10 and Usecs
          // 250000 give 10.25 seconds after the epoch.
          var time = new DateTime(1970, 1, 1).AddSeconds(info.Ssboe).AddMilliseconds(info.Usecs / 1000.0);

          var price = 0m;
          var triggerPrice = 0m;

          try
          {
            if (!info.PriceToFill.IsNanOrInfinity())
            {
              price = (decimal)info.PriceToFill;
            }
          }
          catch { }

          try
          {
            if (!info.TriggerPrice.IsNanOrInfinity())
            {
              triggerPrice = (decimal)info.TriggerPrice;
            }
          }
          catch { }

          order.Type = ConvertOrderType(info.OrderType);
          order.Direction = direction;
          order.Price = price;
          order.TriggerPrice = triggerPrice;

          // A zero quantity leaves the stored quantity and unfilled count as they were.
          if (info.QuantityToFill != 0)
          {
            order.QuantityToFill = info.QuantityToFill;
            order.Unfilled = info.QuantityToFill - info.Filled;
          }

          order.State = ConvertOrderState(info.Status);
          order.Time = time;
          // Parent is refreshed so CancelOrder uses the latest line data.
          order.Parent = info;
        }

        if (useOrder)
        {
          CreateOrder(order);
        }
        else
        {
          if (order != null)
          {
            NewOrders?.SafeInvoke(new List<Order> { order });
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Publishes the update; when the order is canceled and has a pending replacement from
    /// ModifyOrder, the replacement is sent and the pair removed.
    /// </summary>
    private void CreateOrder(Order order)
    {
      OrderChanged?.SafeInvoke(order);

      if (order.Canceled)
      {
        if (_replaceOrders.ContainsKey(order))
        {
          RegisterOrder(_replaceOrders[order]);

          _replaceOrders.Remove(order);
        }
      }
    }

    /// <summary>
    /// Builds a MyTrade from a fill report; Order stays null when the order number is not yet in
    /// _orders, and Parent keeps the report so OnOrderCreate can link it later.
    /// </summary>
    private MyTrade CreateMyTradeFromFill(OrderFillReport fill)
    {
      var portfolio = _portfolios.SafeFirstOrDefault(x => x.AccountID == fill.Account.AccountId);

      var direction = OrderDirections.Buy;
      if (fill.BuySellType == "S")
      {
        direction = OrderDirections.Sell;
      }

      var sec = GetSecurity(fill.Symbol, fill.Exchange, true);

      var time = new DateTime(1970, 1, 1).AddSeconds(fill.Ssboe).AddMilliseconds(fill.Usecs / 1000.0);
      var price = 0m;

      if (!fill.FillPrice.IsNanOrInfinity())
      {
        price = (decimal)fill.FillPrice;
      }

      var trade = new MyTrade
      {
        Portfolio = portfolio,
        Id = fill.ReportId,
        Price = price,
        Volume = fill.FillSize,
        OrderDirection = direction,
        Security = sec,
        Time = time,
        Order = _orders.SafeFirstOrDefault(x => x.Id == fill.OrderNum),
        Parent = fill
      };

      return trade;
    }

    /// <summary>
    /// Returns null for lines without a symbol. When the line carries an Order as context, that
    /// same object is filled in, so the instance given to RegisterOrder becomes the tracked one.
    /// </summary>
    private Order CreateOrderFromLineInfo(LineInfo info)
    {
      if (info.Symbol == null)
      {
        return null;
      }

      var order = new Order();
      if (info.Context != null)
      {
        order = (Order)info.Context;
      }

      var direction = OrderDirections.Buy;
      if (info.BuySellType == "S")
      {
        direction = OrderDirections.Sell;
      }

      decimal price, triggerPrice;

      DateTime? expiryDate = null;
      // A day order gets today's date as expiry; good-till-cancel, and any other duration, leaves
      // it null.
      if (info.OrderDuration == Constants.ORDER_DURATION_DAY)
      {
        expiryDate = DateTime.Today;
      }

      if (info.OrderDuration == Constants.ORDER_DURATION_GTC)
      {
        expiryDate = null;
      }

      var security = GetSecurity(info.Symbol, info.Exchange, true);

      var portfolio = _portfolios.SafeFirstOrDefault(x => x.AccountID == info.Account.AccountId);

      var status = ConvertOrderState(info.Status);

      var time = new DateTime(1970, 1, 1).AddSeconds(info.Ssboe).AddMilliseconds(info.Usecs / 1000.0);

      price = 0m;
      triggerPrice = 0m;

      try
      {
        if (!info.PriceToFill.IsNanOrInfinity())
        {
          price = (decimal)info.PriceToFill;
        }
      }
      catch { }

      try
      {
        if (!info.TriggerPrice.IsNanOrInfinity())
        {
          triggerPrice = (decimal)info.TriggerPrice;
        }
      }
      catch { }
      // An exchange order id that does not parse as a number leaves ExtId at 0.
      long.TryParse(info.ExchOrdId, out long extId);

      order.ExtId = extId;
      order.Id = info.OrderNum;
      order.Parent = info;
      order.Comment = info.Text;
      order.Direction = direction;
      order.ExpiryDate = expiryDate;
      order.Price = price;
      order.TriggerPrice = triggerPrice;
      order.Security = security;
      order.Unfilled = info.QuantityToFill - info.Filled;
      order.QuantityToFill = info.QuantityToFill;
      order.Portfolio = portfolio;
      order.State = status;
      order.Time = time;
      order.Type = ConvertOrderType(info.OrderType);

      return order;
    }

    /// <summary>
    /// Anything unrecognised is treated as a limit order; market-if-touched is reported as a market
    /// order.
    /// </summary>
    private OrderTypes ConvertOrderType(string typeNative)
    {
      var type = OrderTypes.Limit;
      if (typeNative == Constants.ORDER_TYPE_MARKET || typeNative == Constants.ORDER_TYPE_MKT_IF_TOUCHED)
      {
        type = OrderTypes.Market;
      }

      if (typeNative == Constants.ORDER_TYPE_STOP_MARKET)
      {
        type = OrderTypes.Stop;
      }

      if (typeNative == Constants.ORDER_TYPE_STOP_LIMIT)
      {
        type = OrderTypes.StopLimit;
      }

      return type;
    }

    /// <summary>
    /// Status 210 maps to Done; the listed codes map to Active; every other status gives None.
    /// </summary>
    private OrderStates ConvertOrderState(string state)
    {
      var status = OrderStates.None;
      if (state == "210")
      {
        status = OrderStates.Done;
      }
      else if (state == "200" || state == "230" || state == "165" || state == "160" || state == Constants.LINE_STATUS_TRIGGER_PENDING ||
               state == Constants.LINE_STATUS_MOD_TRIGGER_PENDING || state == Constants.LINE_STATUS_ORDER_RCVD_BY_EXCH_GWAY)
      {
        status = OrderStates.Active;
      }

      return status;
    }

    #endregion RapiCallBacks

    public override string ToString()
    {
      return "Rithmic - " + Login;
    }

    /// <summary>
    /// Runs on a thread-pool thread from Connect: builds a fresh callback handler, wires every
    /// handler, chooses the parameter set and logs in. The replay and Connected follow from the
    /// connected callback, and failures here are logged and raised through Error.
    /// </summary>
    private void InitEngine(object stateInfo)
    {
      var feedConnectionParams = _cpe;

      try
      {
        LoggerHelper.LogInfo(this, "Производим инициализацию");

        #region Connect Engine

        // Cleared so the replay after this login subscribes to PnL and orders again on the new
        // engine.
        _startReady = false;

        _callbacks = new RapiCallbackHandler();

        _callbacks.AddFillHandler(OnTradeFill);
        _callbacks.AddLineHandler(OnOrderCreate);
        // RunReplay must be wired before login so the connected callback starts the replay.
        _callbacks.AddConnectedHandler(RunReplay);
        _callbacks.AddDisconnectedHandler(() =>
        {
          try
          {
            _isConnected = false;
            Disconnected?.SafeInvoke();
          }
          catch { }
        });
        // Replayed PnL is only buffered for RunReplayDelegate, while live PnL updates are applied
        // at once through CreatePnl.
        _callbacks.AddPnlReplayHandler(AppendPnl);
        _callbacks.AddPnlUpdateHandler(CreatePnl);
        _callbacks.AddAlertHandler(request => LoggerHelper.LogInfo(this, request.Message));
        _callbacks.AddMessageHandler(InvokeErrorEvent);
        // Execution replays are buffered and applied by CreateMyTrade after securities are loaded.
        _callbacks.AddExecutionReplayHandler(request => _executionReplayInfos.Add(request));
        _callbacks.AddFailureHandler(OnOrderNotCreated);
        _callbacks.AddNotCancelledHandler(OnOrderNotCanceled);
        _callbacks.AddMarketDepthHandler(OnMarketDepthUpdate);
        _callbacks.AddTradeHandler(trade =>
        {
          try
          {
            if (MarketDataStreamEnabled)
            {
              NewTrades?.SafeInvoke(new List<Trade> { trade });
            }
          }
          catch { }
        });

        _callbacks.AddDepthBookHandler(marketDepths =>
        {
          try
          {
            if (MarketDataStreamEnabled)
            {
              MarketDepthsUpdate?.SafeInvoke(marketDepths);
            }
          }
          catch { }
        });

        var cp = feedConnectionParams;

        if (Server == default(RithmicServerType))
        {
          cp = _cpe3;
        }

        if (Server == RithmicServerType.Rithmic01)
        {
          cp = _cpe2;
        }

        // A caller-supplied ConnectionParams takes precedence over the parameter set chosen from
        // Server.
        cp = ConnectionParams ?? cp;

        _engine = new REngine(cp.ConnectionParams);

        // Login and password are passed twice, once with the market data point and once with the
        // order, PnL and history points.
        _engine.login(_callbacks, Login, Password, cp.MarketDataConnectionPoint, Login, Password, cp.TickerConnectionPoint, cp.PnLConnectionPoint, cp.OrderHistoryConnectionPoint);

        #endregion
      }
      catch (Exception exp)
      {
        LoggerHelper.LogError(this, string.Empty, exp);
        Error?.SafeInvoke(exp);
      }
    }

    #endregion Methods
  }
}
