/*
 * Handles incoming FIX 4.4 messages for the connector. Session-level messages become logs, replies
 * and disconnects, and application messages become depth updates, trades, news, security lookups
 * and order state changes. Session handlers pick a session by comparing header CompIDs with
 * TargetExecutor (Session) and TargetMarketData (marketDataSession). Market data entries reach
 * depthFeed between ClearCurrentSecurity and FlushDepthChanges calls. Execution reports are
 * filtered by ConnecionType, dispatched by ExecType and routed through RouteSecurityMessage, with
 * shared state kept in pendingSearches, securities, securitiesByRequestId, subscribedSecurities,
 * ordersByExtId and activeOrders.
 */
namespace OBVENO.FixConnector
{
  using OBVENO.Common;
  using OBVENO.Common.Collections;
  using OBVENO.Common.Logging;
  using OBVENO.DataFeedsCore;
  using QuickFix;
  using QuickFix.Fields;
  using QuickFix.FIX44;
  using QuickFix.Fields.Converters;
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Linq;

  public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
  {
    private void OnLogout(Logout mes)
    {
      // from is read from header tag 56 and to from tag 49, each falling back to an empty string
      // when the tag is absent.
      var from = mes.Header.IsSetField(56) ? mes.Header.GetField(56) : string.Empty;
      var to = mes.Header.IsSetField(49) ? mes.Header.GetField(49) : string.Empty;

      var text = mes.IsSetText() ? mes.Text.Obj : string.Empty;
      if (string.IsNullOrWhiteSpace(text))
      {
        this.LogInfo("{0} ==> {1} ", from, to);
      }
      else
      {
        this.LogWarn("{0} ==> {1} : {2}", from, text, to);

        // Clearing disconnectPending before invoking errorHandler means only the first logout with
        // text during a pending disconnect is reported as an error; later ones are only logged.
        if (this.disconnectPending)
        {
          this.disconnectPending = false;
          this.errorHandler?.SafeInvoke(new Exception(text));
        }
      }

      // The executor target is checked first, so if the CompIDs match both targets only Session is
      // disconnected. A logout from an unrecognised pair throws after it has been logged.
      if (from == this.TargetExecutor || to == this.TargetExecutor)
      {
        this.Session.Disconnect();
      }
      else if (from == this.TargetMarketData || to == this.TargetMarketData)
      {
        this.marketDataSession.Disconnect();
      }
      else
        throw new InvalidOperationException($"Неизвестный SenderCompID or TargetCompID: {from}, {to}");
    }

    private void OnHeartbeat(Heartbeat message)
    {
      // Unlike OnLogout, these header reads are not guarded by IsSetField, and QuickFix GetField
      // throws when the tag is missing.
      var from = message.Header.GetField(56);
      var to = message.Header.GetField(49);
      if (message.IsSetTestReqID())
        this.LogDebug("{0} ==> {1} Ответ TestReqID={2}", from, to, message.TestReqID.Obj);
      else
        this.LogDebug("{0} ==> {1} Хартбит от контрагента.", from, to);
    }

    private void OnTestRequest(TestRequest message)
    {
      var from = message.Header.GetField(56);
      var to = message.Header.GetField(49);

      this.LogDebug("{0} ==> {1} TestReqID={2}", from, message.TestReqID.Obj, to);

      // The reply echoes the counterparty's TestReqID, so the heartbeat is matched to its request.
      var heartbeat = new Heartbeat
      {
        TestReqID = new TestReqID(message.TestReqID.Obj)
      };

      // Session choice follows the same order as OnLogout: executor first, then market data,
      // otherwise an exception.
      if (from == TargetExecutor || to == TargetExecutor)
        this.Session.Send(heartbeat);
      else if (from == TargetMarketData || to == TargetMarketData)
        this.marketDataSession.Send(heartbeat);
      else
        throw new InvalidOperationException($"Неизвестный SenderCompID or TargetCompID: {from}, {to}");
    }

    private void OnResendRequest(ResendRequest message)
    {
      var from = message.Header.GetField(56);
      var to = message.Header.GetField(49);
      this.LogWarn("{0} ==> {1} Номера сообщений BeginSeqNo={2}, EndSeqNo={3}",
        from, to, message.BeginSeqNo.Obj, message.EndSeqNo.Obj);

      // Messages are never resent. A SequenceReset with GapFillFlag false moves the counterparty
      // to this session's next outgoing number. Example: BeginSeqNo=10 with NextMsgSeqNum=25
      // yields NewSeqNo=25. Only the to value is compared, and an unmatched request gets no reply
      // and no exception.
      if (to == TargetExecutor)
      {
        this.Session.Send(new SequenceReset(new NewSeqNo(this.Session.NextMsgSeqNum)) { GapFillFlag = new GapFillFlag(false) });
      }
      else if (to == TargetMarketData)
      {
        this.marketDataSession.Send(new SequenceReset(new NewSeqNo(this.marketDataSession.NextMsgSeqNum)) { GapFillFlag = new GapFillFlag(false) });
      }
    }

    private void OnSequenceReset(SequenceReset message)
    {
      var from = message.Header.GetField(56);
      var to = message.Header.GetField(49);
      // An incoming reset is only logged, not applied here; a missing GapFillFlag is shown as
      // false.
      this.LogError("Клиент: {0}, Сервер: {1}, Новое сообщение: {2}, Пропуск: {3}", from, to, message.NewSeqNo.Obj,
        message.IsSetGapFillFlag() ? message.GapFillFlag.Obj : false);
    }

    private void OnReject(Reject message)
    {
      var from = message.Header.GetField(56);
      var to = message.Header.GetField(49);
      // Each optional field that is present adds a "; "-prefixed part, so a Reject with none of
      // them logs an empty detail string.
      var sb = new StringBuilder();
      if (message.IsSetRefSeqNum())
        sb.AppendFormat("; Порядковый номер ошибочного сообщения={0}", message.RefSeqNum.Obj);
      if (message.IsSetRefTagID())
        sb.AppendFormat("; Неверный тег RefTagID={0}", message.RefTagID.Obj);
      if (message.IsSetRefMsgType())
        sb.AppendFormat("; Тип ошибочного сообщения RefMsgType={0}", message.RefMsgType.Obj);
      if (message.IsSetSessionRejectReason())
        sb.AppendFormat("; Причина ошибки SessionRejectReason={0}", message.SessionRejectReason.Obj);
      if (message.IsSetText())
        sb.AppendFormat("; Описание TEXT: {0}", message.Text.Obj);

      this.LogError("{0} ==> {1} Сообщение сессии {2}", from, to, sb);
    }

    private void OnMarketDataRequestReject(MarketDataRequestReject key)
    {
      // MDReqID is read unguarded, while a missing MDReqRejReason logs as a space character and a
      // missing Text as an empty string.
      this.LogWarn("MDReqID={0}, MDReqRejReason={1}, Text={2}", key.MDReqID.Obj,
        key.IsSetMDReqRejReason() ? key.MDReqRejReason.Obj : ' ',
        key.IsSetText() ? key.Text.Obj : string.Empty);
    }

    private void ConfigureLogon()
    {
      // Obveno and Quik share the generic position request, TradingTechnologies uses its own, Cts
      // sends nothing, and any other connection type throws.
      switch (this.ConnecionType)
      {
        case FixConnecionType.Obveno: this.RequestPositions(); break;
        case FixConnecionType.TradingTechnologies: this.RequestTradingTechnologiesPositions(); break;
        case FixConnecionType.Cts: break;
        case FixConnecionType.Quik: this.RequestPositions(); break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void ConfigureLogout()
    {
      // Mirrors ConfigureLogon: Obveno and Quik request mass order status, TradingTechnologies
      // requests order status, Cts does nothing, and other types throw.
      switch (this.ConnecionType)
      {
        case FixConnecionType.Obveno: this.RequestOrderMassStatus(); break;
        case FixConnecionType.TradingTechnologies: this.RequestOrderStatus(); break;
        case FixConnecionType.Cts: break;
        case FixConnecionType.Quik: this.RequestOrderMassStatus(); break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void OnNews(QuickFix.FIX44.News message)
    {
      // OrigTime and Headline are read without IsSet checks, so a news message lacking them fails
      // here.
      var n = new DataFeedsCore.News
      {
        Time = message.OrigTime.Obj,
        Title = message.Headline.Obj
      };

      if (message.IsSetURLLink())
        n.Source = message.URLLink.Obj;

      if (message.IsSetLinesOfText())
      {
        var sb = new StringBuilder();
        // LinesOfText holds the group count and QuickFix groups are numbered from 1, so a count of
        // 3 reads groups 1, 2 and 3, one text line each.
        for (var i = 1; i <= message.LinesOfText.Obj; i++)
        {
          var group = (QuickFix.FIX44.News.LinesOfTextGroup)message.GetGroup(i, Tags.LinesOfText);
          sb.AppendLine(group.Text.Obj);
        }
        n.Text = sb.ToString();
      }

      if (message.IsSetUrgency())
      {
        // Urgency 'A' maps to High and 'R' to Low; any other value leaves Type at its default.
        switch (message.Urgency.Obj)
        {
          case 'A': n.Type = NewsType.High; break;
          case 'R': n.Type = NewsType.Low; break;
        }
      }

      this.LogInfo("Новость: {0}", n);
      this.newNewsHandler?.SafeInvoke(n);
    }

    private void OnSecurityDefinition(SecurityDefinition message)
    {
      // Definitions are matched to an outstanding search by SecurityReqID; one with no pending
      // search is only logged.
      var securityRequest = this.pendingSearches.TryGetValue(message.SecurityReqID.Obj);
      if (securityRequest == null)
        this.LogError("SecurityDefinition заявки не существует {0}", message);
      else
      {
        var e = FeedMappingExtensions.GetSecurityCount(message);
        // A zero count reports the SecurityDesc text as an error with an empty list, and the
        // search is not removed from pendingSearches.
        if (e == 0)
          this.onSecuritiesResolved?.SafeInvoke(securityRequest.GetFilter(), new Exception(message.SecurityDesc.Obj), Enumerable.Empty<Security>());
        else
        {
          // Each definition bumps the received counter before resolving, so the counter counts
          // definitions even when the resolver returns no security.
          securityRequest.SetRequestedCount(securityRequest.GetRequestedCount() + 1);
          Security security;
          bool bSendSubscribe;
          // Only Cts and TradingTechnologies can resolve definitions; any other connection type
          // throws after the counter was already incremented.
          switch (ConnecionType)
          {
            case FixConnecionType.Cts:
              security = this.ResolveSecurity(securityRequest, message, out bSendSubscribe);
              break;
            case FixConnecionType.TradingTechnologies:
              security = this.ResolveTradingTechnologiesSecurity(securityRequest, message, out bSendSubscribe);
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }

          if (!(security is null))
          {
            if (bSendSubscribe)
            {
              // When the resolver asks for a subscription, messages queued for this security are
              // processed before it is added to the result list.
              this.ProcessPendingMessages(security);
            }
            securityRequest.GetSecurities().Add(security);
          }
          this.CompleteSecurityRequest(securityRequest, e);
        }
      }
    }

    private void CompleteSecurityRequest(SecurityRequestState securityRequest, int e)
    {
      // Completion waits until the received count equals the expected count e; for example, with
      // e=3 the first two definitions return here and the third removes the search and raises
      // onSecuritiesResolved with a null error.
      if (securityRequest.GetRequestedCount() != e)
        return;
      this.pendingSearches.Remove(securityRequest.GetCode());
      this.onSecuritiesResolved?.SafeInvoke(securityRequest.GetFilter(), null, securityRequest.FilterSecurities());
    }

    private void OnMarketDataSnapshot(MarketDataSnapshotFullRefresh message)
    {
      // The instrument key from the message is tried first; the MDReqID lookup is used only when
      // that fails and MDReqID is set.
      var security = this.securities.TryGetValue(FeedMappingExtensions.GetSnapshotSecurityKey(message)) ?? (message.IsSetMDReqID() ? this.securitiesByRequestId.TryGetValue(message.MDReqID.Obj) : null);
      if (security is null)
      {
        this.LogError("MarketDataSnapshotFullRefresh. Неизвестный инструмент {0}", message);
        return;
      }

      // Snapshots for known but unsubscribed securities are dropped without logging.
      if (!subscribedSecurities.Contains(security))
        return;

      // The whole message is raised between ClearCurrentSecurity and FlushDepthChanges.
      // FlushDepthChanges runs only after the last entry.
      this.depthFeed.ClearCurrentSecurity();
      {
        for (var i = 1; i <= message.NoMDEntries.Obj; i++)
        {
          var mDEntryGroup = (MarketDataSnapshotFullRefresh.NoMDEntriesGroup)message.GetGroup(i, Tags.NoMDEntries);

          var time = FeedMappingExtensions.GetIncrementalEntryDateTime(mDEntryGroup);
          // When the entry has no usable time (MinValue), the message SendingTime is used instead.
          if (time == DateTime.MinValue)
            time = message.Header.GetDateTime(Tags.SendingTime);

          var ddsource = mDEntryGroup.IsSetMDMkt() ? mDEntryGroup.MDMkt.Obj : null;

          var type = mDEntryGroup.MDEntryType.Obj;
          switch (type)
          {
            // Entries of type '3' are skipped without touching the book.
            case '3':
              continue;
            case MDEntryType.BID:
            case MDEntryType.OFFER:
              var t = FeedMappingExtensions.GetIncrementalEntryType(mDEntryGroup);
              var id = FeedMappingExtensions.GetIncrementalEntryPositionNo(mDEntryGroup);
              // Book prices are scaled by PriceMultiplier, for example 1.5 with a multiplier of
              // 100 becomes 150, while MinPrice, MaxPrice and OpenInterest below keep the raw
              // MDEntryPx.
              var mDEntryPx = FeedMappingExtensions.GetIncrementalEntryPrice(mDEntryGroup) * security.PriceMultiplier;
              var mdEntrySize = FeedMappingExtensions.GetIncrementalEntrySize(mDEntryGroup);
              // A snapshot passes true as the update action, where the incremental path passes the
              // action read from the entry.
              this.depthFeed.RaiseMarketData(security, time, id, mDEntryPx, mdEntrySize, t, true, ddsource);
              break;
            case MDEntryType.TRADE:
            case MDEntryType.OPENING_PRICE:
              // Trades take MDEntryPx directly rather than GetIncrementalEntryPrice, and the size
              // cast to int drops any fractional part.
              this.NotifyTrade(security, FeedMappingExtensions.GetIncrementalEntryId(mDEntryGroup), time,
                FeedMappingExtensions.GetIncrementalEntryDirection(mDEntryGroup), mDEntryGroup.MDEntryPx.Obj * security.PriceMultiplier,
                (int)mDEntryGroup.MDEntrySize.Obj, ddsource);
              break;
            case 'O':
              security.MinPrice = mDEntryGroup.MDEntryPx.Obj;
              break;
            case 'N':
              security.MaxPrice = mDEntryGroup.MDEntryPx.Obj;
              break;
            case MDEntryType.OPEN_INTEREST:
              // Open interest is taken from the price field and truncated to int.
              security.OpenInterest = (int)mDEntryGroup.MDEntryPx.Obj;
              break;
          }
        }
      }
      this.depthFeed.FlushDepthChanges();
    }

    private void OnMarketDataIncrementalRefresh(MarketDataIncrementalRefresh message)
    {
      // The starting security comes only from MDReqID; unlike snapshots, there is no
      // subscribedSecurities check in this path.
      var security = message.IsSetMDReqID() ? this.securitiesByRequestId.TryGetValue(message.MDReqID.Obj) : null;

      this.depthFeed.ClearCurrentSecurity();
      for (var i = 1; i <= message.NoMDEntries.Obj; i++)
      {
        var mDEntryGroup = (MarketDataIncrementalRefresh.NoMDEntriesGroup)message.GetGroup(i, Tags.NoMDEntries);
        // Without MDReqID an entry naming its own instrument is looked up by it, and one naming
        // none falls under the entry before it. The feed takes one security at a time, so the
        // changes gathered so far go out before the instrument switches.
        if (security is null || !message.IsSetMDReqID() && (mDEntryGroup.IsSetSecurityID() || mDEntryGroup.IsSetSymbol() && mDEntryGroup.IsSetSecurityExchange()))
        {
          var entrySecurity = this.securities.TryGetValue(FeedMappingExtensions.GetIncrementalSecurityKey(mDEntryGroup));
          if (entrySecurity != security)
          {
            this.depthFeed.FlushDepthChanges();
            this.depthFeed.ClearCurrentSecurity();
          }
          security = entrySecurity;
        }

        // An entry whose security cannot be found is logged with its group index and skipped,
        // while the remaining entries are still processed.
        if (security is null)
        {
          this.LogError("MarketDataIncrementalRefresh. Неизвестный инструмент {0} {1}", i, message);
          continue;
        }

        // Same time fallback as in snapshots: MinValue from the entry means the header SendingTime
        // is used.
        var time = FeedMappingExtensions.GetIncrementalEntryDateTime(mDEntryGroup);
        if (time == DateTime.MinValue)
          time = message.Header.GetDateTime(Tags.SendingTime);

        var ddsource = mDEntryGroup.IsSetMDMkt() ? mDEntryGroup.MDMkt.Obj : null;

        var type = mDEntryGroup.MDEntryType.Obj;
        switch (type)
        {
          case '3':
            continue;
          case MDEntryType.BID:
          case MDEntryType.OFFER:
            // Incremental book entries carry their own update action instead of the fixed true
            // used for snapshots.
            var action = FeedMappingExtensions.GetUpdateAction(mDEntryGroup);
            var t = FeedMappingExtensions.GetIncrementalEntryType(mDEntryGroup);
            var id = FeedMappingExtensions.GetIncrementalEntryPositionNo(mDEntryGroup);
            var mDEntryPx = FeedMappingExtensions.GetIncrementalEntryPrice(mDEntryGroup) * security.PriceMultiplier;
            var mdEntrySize = FeedMappingExtensions.GetIncrementalEntrySize(mDEntryGroup);
            this.depthFeed.RaiseMarketData(security, time, id, mDEntryPx, mdEntrySize, t, action, ddsource);
            break;
          case MDEntryType.TRADE:
          case MDEntryType.OPENING_PRICE:
            this.NotifyTrade(security, FeedMappingExtensions.GetIncrementalEntryId(mDEntryGroup), time,
              FeedMappingExtensions.GetIncrementalEntryDirection(mDEntryGroup), mDEntryGroup.MDEntryPx.Obj * security.PriceMultiplier,
              (int)mDEntryGroup.MDEntrySize.Obj, ddsource);
            break;
          case 'O':
            security.MinPrice = mDEntryGroup.MDEntryPx.Obj;
            break;
          case 'N':
            security.MaxPrice = mDEntryGroup.MDEntryPx.Obj;
            break;
          case MDEntryType.OPEN_INTEREST:
            security.OpenInterest = (int)mDEntryGroup.MDEntryPx.Obj;
            break;
        }
      }
      // This final flush sends the changes of the last security in the message; earlier securities
      // were flushed when the instrument switched.
      this.depthFeed.FlushDepthChanges();
    }

    private void OnExecutionReport(ExecutionReport message)
    {
      switch (ConnecionType)
      {
        case FixConnecionType.Cts:
          // Cts reports carrying ExecTransType are dropped entirely. A Cts TRADE is first handled
          // by order number, then returns if LastPx or LastQty is missing; otherwise it falls
          // through and the ExecType switch below handles it again as a trade.
          if (message.IsSetField(Tags.ExecTransType))
            return;

          if (message.ExecType.Obj == ExecType.TRADE)
          {
            this.HandleExecutionWithOrderId(message, FeedMappingExtensions.GetOrderNumber(message));
            if (!message.IsSetLastPx() || !message.IsSetLastQty())
              return;
          }
          break;

        case FixConnecionType.TradingTechnologies:
          // A TradingTechnologies rejection whose tag 16728 is present and equal to 0 is ignored,
          // and TRADE reports are handled here and never reach the switch below.
          if (message.ExecType.Obj == ExecType.REJECTED && message.IsSetField(16728) && message.GetInt(16728) == 0)
          {
            return;
          }

          if (message.ExecType.Obj == ExecType.TRADE)
          {
            this.HandleTradeExecution(message);
            return;
          }
          break;

        // Obveno and Quik reports go straight to the ExecType switch.
        case FixConnecionType.Obveno:
        case FixConnecionType.Quik:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      var execType = message.ExecType.Obj;
      // ExecTypes not listed here are ignored without logging.
      switch (execType)
      {
        case ExecType.NEW:
        case ExecType.FILL:
          this.HandleExecution(message);
          break;
        case ExecType.REPLACED:
          this.OnReplaced(message);
          break;
        case ExecType.CANCELED:
          this.HandleExecutionWithOrderId(message, FeedMappingExtensions.GetOrigOrderNumber(message));
          break;
        case ExecType.TRADE:
          this.HandleTradeExecution(message);
          break;
        case ExecType.PENDING_NEW:
        case ExecType.RESTATED:
        case ExecType.ORDER_STATUS:
          this.HandleExecution(message);
          break;
        case ExecType.REJECTED:
          this.OnRejected(message);
          break;
      }
    }

    private void HandleExecution(ExecutionReport message)
    {
      var context = new ExecutionContext { Report = message, Connector = this };
      // The context object carries the report and connector into the callback that
      // RouteSecurityMessage runs for the report's security key.
      this.RouteSecurityMessage(FeedMappingExtensions.GetExecutionSecurityKey(context.Report), context.Report, context.HandleTrade);
    }

    private void HandleExecutionWithOrderId(ExecutionReport message, long orderID)
    {
      // Cancellations and Cts trades pass an explicit order number, which the handler carries
      // along with the report.
      var handler = new ExecutionReportHandler { Report = message, OrderId = orderID, Connector = this };
      this.RouteSecurityMessage(FeedMappingExtensions.GetExecutionSecurityKey(handler.Report), handler.Report, handler.HandleExecution);
    }

    private void UpdateOrderFromExecution(Security security, long orderLocalID, ExecutionReport execRep)
    {
      var builder = new OrderBuilder
      {
        Security = security,
        ExternalId = orderLocalID,
        Report = execRep,
        Connector = this,
        Created = false
      };
      // The order is fetched by external id, and builder.BuildOrder is used to create it when
      // ordersByExtId has no entry; Created starts as false.
      var localTrade = this.ordersByExtId.SafeGet(builder.ExternalId, builder.BuildOrder);

      localTrade.Id = FeedMappingExtensions.GetOrderId(builder.Report);
      localTrade.Time = FeedMappingExtensions.GetTransactTime(builder.Report);

      // A stop or stop-limit order changes type only when the report gives a non-stop type. For
      // example, a Stop reported as Limit becomes Limit, while a Stop reported as StopLimit stays
      // Stop.
      if (localTrade.Type == OrderTypes.Stop || localTrade.Type == OrderTypes.StopLimit)
      {
        var tradeOrderType = FeedMappingExtensions.GetOrderType(builder.Report);
        if (tradeOrderType != OrderTypes.Stop && tradeOrderType != OrderTypes.StopLimit)
        {
          localTrade.Type = tradeOrderType;
        }
      }

      var leavesQty = FeedMappingExtensions.GetLeavesQuantity(builder.Report, false);

      switch (builder.Report.ExecType.Obj)
      {
        case ExecType.NEW:
        case ExecType.REPLACED:
        case ExecType.PENDING_NEW:
        case ExecType.RESTATED:
        {
          localTrade.State = OrderStates.Active;
          // Without LeavesQty in the report, an active order's Unfilled is reset to its full
          // QuantityToFill.
          localTrade.Unfilled = leavesQty ?? localTrade.QuantityToFill;
          break;
        }
        case ExecType.FILL:
        case ExecType.CANCELED:
        {
          // FILL and CANCELED close the order, keeping the previous Unfilled when the report has
          // no LeavesQty.
          localTrade.State = OrderStates.Done;
          if (leavesQty != null)
          {
            localTrade.Unfilled = leavesQty.Value;
          }
          break;
        }
        case ExecType.TRADE:
        case ExecType.ORDER_STATUS:
          {
            if (leavesQty != null)
            {
              localTrade.Unfilled = leavesQty.Value;
            }
            // State follows the remaining quantity: for example, LeavesQty 0 gives Done and
            // LeavesQty 5 gives Active. Other ExecTypes leave State and Unfilled unchanged.
            localTrade.State = (localTrade.Unfilled == 0 ? OrderStates.Done : OrderStates.Active);
            break;
          }
      }

      // Because of the short-circuit, activeOrders.Remove runs only when the builder did not
      // create the order; its result is passed to RejectOrder as the active flag, together with a
      // null reason.
      this.RejectOrder(localTrade, null, builder.Created || this.activeOrders.Remove(localTrade));
    }

    private void OnReplaced(ExecutionReport message)
    {
      var handler = new OrderExecutionHandler { Report = message, Connector = this };
      var key = FeedMappingExtensions.GetExecutionSecurityKey(handler.Report);
      this.RouteSecurityMessage(key, handler.Report, handler.HandleOrderExecution);
    }

    private void OnRejected(ExecutionReport message)
    {
      // Rejections are matched by the original order number, and an unknown order is only logged.
      var orderID = FeedMappingExtensions.GetOrigOrderNumber(message);
      var localTrade = this.ordersByExtId.TryGetValue(orderID);
      if (localTrade is null)
      {
        this.LogError("Id локальной заявки не определен localOrderID: {0} ", orderID, FeedMappingExtensions.GetText(message));
        return;
      }

      // Only an order that was still in activeOrders is marked Failed; RejectOrder gets the report
      // text and whether the removal happened.
      var active = this.activeOrders.Remove(localTrade);
      if (active)
        localTrade.State = OrderStates.Failed;
      this.RejectOrder(localTrade, FeedMappingExtensions.GetText(message), active);
    }
  }
}
