/*
 * Receives callbacks from the com.omnesys.rapi library by overriding RCallbacks and turns them
 * into OBVENO data and events. Quote, book and trade callbacks become MarketDepth and Trade
 * objects, order reports and alerts go to subscriber delegates, and reference-data replies are
 * written onto the Security passed as the request's Context. Subscribers register through paired
 * Add/Remove methods that swap each delegate field with a compare-exchange loop, so every read of
 * a field sees a whole delegate. Login and disconnect alerts set or clear four flags on a
 * ReadinessGate, whose listener routes the resulting state to connected or disconnected
 * subscribers. Replay and route-list callbacks signal the wait handle or session handle carried in
 * Context once their data is stored or delivered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using com.omnesys.rapi;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using Trade = OBVENO.DataFeedsCore.Trade;

/// <summary>
/// Every override with a body catches and logs its own exceptions, except AccountList and
/// TradeRouteList. A malformed message is therefore logged rather than thrown back to the caller of
/// the override.
/// </summary>
internal sealed class RapiCallbackHandler : RCallbacks
{
    #region Fields

    /// <summary>
    /// Return code checked by PriceIncrUpdate; only this value sets tickSizeReady.
    /// </summary>
    private const int RpCodeOk = 0;

    /// <summary>
    /// Return code that PriceIncrUpdate and RefData handle the same way: they store -1 in TickSize
    /// or TickCost, log the Security and return without reading any rows.
    /// </summary>
    private const int RpCodeNoData = 7;

    /// <summary>
    /// Holds one flag per connection, which Alert sets on LoginComplete and clears on a break or
    /// failure alert: first is MarketData, second is History, third is TradingSystem and fourth is
    /// PnL. Its listener is FireConnectionStateChanged.
    /// </summary>
    private readonly ReadinessGate gate = new ReadinessGate();

    /// <summary>
    /// Replaced by each AccountList callback. Nothing is signalled when it changes.
    /// </summary>
    public AccountListInfo LastAccountList;

    /// <summary>
    /// Called only from FireConnectionStateChanged when the gate passes true.
    /// </summary>
    private Action connectedHandler;

    private Action<AlertInfo> alertHandler;

    /// <summary>
    /// Receives text only: formatted lines from FailureReport and RejectReport, and Dump output
    /// from NotCancelledReport, NotModifiedReport and OtherReport.
    /// </summary>
    private Action<string> messageHandler;

    private Action<ExecutionReplayInfo> executionReplayHandler;

    private Action<OrderCancelReport> cancelHandler;

    private Action<OrderFailureReport> failureHandler;

    private Action<OrderFillReport> fillHandler;

    /// <summary>
    /// Called when the gate passes false and also directly from Alert on LoginFailed, in addition
    /// to any call made through the gate.
    /// </summary>
    private Action disconnectedHandler;

    private Action<LineInfo> lineHandler;

    private Action<OrderModifyReport> modifyHandler;

    private Action<OrderNotCancelledReport> notCancelledHandler;

    /// <summary>
    /// Live PnL only; replayed entries go to pnlReplayHandler instead.
    /// </summary>
    private Action<PnlInfo> pnlUpdateHandler;

    /// <summary>
    /// Called once per PnlInfo in a PnlReplay, before that replay's wait handle is set.
    /// </summary>
    private Action<PnlInfo> pnlReplayHandler;

    private Action<Trade> tradeHandler;

    /// <summary>
    /// Receives one MarketDepth per BestAskQuote or BestBidQuote call.
    /// </summary>
    private Action<MarketDepth> marketDepthHandler;

    /// <summary>
    /// Receives a one-element list from AskQuote or BidQuote, or the full ask-then-bid list from
    /// LimitOrderBook. Both arrive as a List&lt;MarketDepth&gt; typed as IEnumerable.
    /// </summary>
    private Action<IEnumerable<MarketDepth>> depthBookHandler;

    private bool accountReady;

    /// <summary>
    /// Set true by PriceIncrUpdate on an RpCodeOk reply. No code here sets it back to false after
    /// construction.
    /// </summary>
    private bool tickSizeReady;

    /// <summary>
    /// Stored by TradeRouteList before it sets the wait handle in Context, so a thread that waited
    /// on that handle can read it afterwards.
    /// </summary>
    public TradeRouteListInfo LastTradeRouteList;

    #endregion

    #region Constructor

    public RapiCallbackHandler()
    {
        // Wired in the constructor so that the first flag change made by Alert already reaches
        // FireConnectionStateChanged.
        this.gate.AddListener(new Action<bool>(this.FireConnectionStateChanged));

        this.accountReady = false;
        this.tickSizeReady = false;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Lock-free add: reads the field, builds a combined delegate and publishes it with
    /// CompareExchange only if the field still holds what was read. If another thread changed it in
    /// between, the loop retries from the newer value. Example: A and B are added at once and both
    /// start from null; one swap wins, and the other sees A and retries, ending with A+B instead of
    /// losing one.
    /// </summary>
    public void AddExecutionReplayHandler(Action<ExecutionReplayInfo> value)
    {
        Action<ExecutionReplayInfo> action = this.executionReplayHandler;
        Action<ExecutionReplayInfo> action2;
        do
        {
            action2 = action;
            // Delegate.Combine with a null current value returns value itself, so the first
            // subscriber needs no special case.
            Action<ExecutionReplayInfo> value2 = (Action<ExecutionReplayInfo>) Delegate.Combine(action2, value);
            // CompareExchange returns the field's previous content. When that equals action2, the
            // swap took effect and the loop ends.
            action = Interlocked.CompareExchange(ref this.executionReplayHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Same retry loop as the add. Delegate.Remove drops the last matching occurrence, returns the
    /// list unchanged when value is absent, and yields null once the last subscriber is gone.
    /// </summary>
    public void RemoveExecutionReplayHandler(Action<ExecutionReplayInfo> value)
    {
        Action<ExecutionReplayInfo> action = this.executionReplayHandler;
        Action<ExecutionReplayInfo> action2;
        do
        {
            action2 = action;
            Action<ExecutionReplayInfo> value2 = (Action<ExecutionReplayInfo>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.executionReplayHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Alert subscribers receive every alert before the gate flags for that alert change.
    /// </summary>
    public void AddAlertHandler(Action<AlertInfo> value)
    {
        Action<AlertInfo> action = this.alertHandler;
        Action<AlertInfo> action2;
        do
        {
            action2 = action;
            Action<AlertInfo> value2 = (Action<AlertInfo>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.alertHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveAlertHandler(Action<AlertInfo> value)
    {
        Action<AlertInfo> action = this.alertHandler;
        Action<AlertInfo> action2;
        do
        {
            action2 = action;
            Action<AlertInfo> value2 = (Action<AlertInfo>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.alertHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Message subscribers get strings only, never the report objects.
    /// </summary>
    public void AddMessageHandler(Action<string> value)
    {
        Action<string> action = this.messageHandler;
        Action<string> action2;
        do
        {
            action2 = action;
            Action<string> value2 = (Action<string>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.messageHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveMessageHandler(Action<string> value)
    {
        Action<string> action = this.messageHandler;
        Action<string> action2;
        do
        {
            action2 = action;
            Action<string> value2 = (Action<string>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.messageHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Fed by ModifyReport with the report object as received.
    /// </summary>
    public void AddModifyHandler(Action<OrderModifyReport> value)
    {
        Action<OrderModifyReport> action = this.modifyHandler;
        Action<OrderModifyReport> action2;
        do
        {
            action2 = action;
            Action<OrderModifyReport> value2 = (Action<OrderModifyReport>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.modifyHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveModifyHandler(Action<OrderModifyReport> value)
    {
        Action<OrderModifyReport> action = this.modifyHandler;
        Action<OrderModifyReport> action2;
        do
        {
            action2 = action;
            Action<OrderModifyReport> value2 = (Action<OrderModifyReport>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.modifyHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Fed by PnlUpdate for live values only.
    /// </summary>
    public void AddPnlUpdateHandler(Action<PnlInfo> value)
    {
        Action<PnlInfo> action = this.pnlUpdateHandler;
        Action<PnlInfo> action2;
        do
        {
            action2 = action;
            Action<PnlInfo> value2 = (Action<PnlInfo>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.pnlUpdateHandler, value2, action2);
        } while (action != action2);
    }

    public void RemovePnlUpdateHandler(Action<PnlInfo> value)
    {
        Action<PnlInfo> action = this.pnlUpdateHandler;
        Action<PnlInfo> action2;
        do
        {
            action2 = action;
            Action<PnlInfo> value2 = (Action<PnlInfo>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.pnlUpdateHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Fed by PnlReplay once per entry, in list order.
    /// </summary>
    public void AddPnlReplayHandler(Action<PnlInfo> value)
    {
        Action<PnlInfo> action = this.pnlReplayHandler;
        Action<PnlInfo> action2;
        do
        {
            action2 = action;
            Action<PnlInfo> value2 = (Action<PnlInfo>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.pnlReplayHandler, value2, action2);
        } while (action != action2);
    }

    public void RemovePnlReplayHandler(Action<PnlInfo> value)
    {
        Action<PnlInfo> action = this.pnlReplayHandler;
        Action<PnlInfo> action2;
        do
        {
            action2 = action;
            Action<PnlInfo> value2 = (Action<PnlInfo>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.pnlReplayHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Connected subscribers run only when the gate listener receives true.
    /// </summary>
    public void AddConnectedHandler(Action value)
    {
        Action action = this.connectedHandler;
        Action action2;
        do
        {
            action2 = action;
            Action value2 = (Action) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.connectedHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveConnectedHandler(Action value)
    {
        Action action = this.connectedHandler;
        Action action2;
        do
        {
            action2 = action;
            Action value2 = (Action) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.connectedHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Disconnected subscribers run on a false gate state and directly on a LoginFailed alert.
    /// </summary>
    public void AddDisconnectedHandler(Action value)
    {
        Action action = this.disconnectedHandler;
        Action action2;
        do
        {
            action2 = action;
            Action value2 = (Action) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.disconnectedHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveDisconnectedHandler(Action value)
    {
        Action action = this.disconnectedHandler;
        Action action2;
        do
        {
            action2 = action;
            Action value2 = (Action) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.disconnectedHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Fed by CancelReport with the report object as received.
    /// </summary>
    public void AddCancelHandler(Action<OrderCancelReport> value)
    {
        Action<OrderCancelReport> action = this.cancelHandler;
        Action<OrderCancelReport> action2;
        do
        {
            action2 = action;
            Action<OrderCancelReport> value2 = (Action<OrderCancelReport>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.cancelHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveCancelHandler(Action<OrderCancelReport> value)
    {
        Action<OrderCancelReport> action = this.cancelHandler;
        Action<OrderCancelReport> action2;
        do
        {
            action2 = action;
            Action<OrderCancelReport> value2 = (Action<OrderCancelReport>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.cancelHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Fed by LineUpdate with each LineInfo as received.
    /// </summary>
    public void AddLineHandler(Action<LineInfo> value)
    {
        Action<LineInfo> action = this.lineHandler;
        Action<LineInfo> action2;
        do
        {
            action2 = action;
            Action<LineInfo> value2 = (Action<LineInfo>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.lineHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveLineHandler(Action<LineInfo> value)
    {
        Action<LineInfo> action = this.lineHandler;
        Action<LineInfo> action2;
        do
        {
            action2 = action;
            Action<LineInfo> value2 = (Action<LineInfo>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.lineHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Fed by FillReport with the report object as received.
    /// </summary>
    public void AddFillHandler(Action<OrderFillReport> value)
    {
        Action<OrderFillReport> action = this.fillHandler;
        Action<OrderFillReport> action2;
        do
        {
            action2 = action;
            Action<OrderFillReport> value2 = (Action<OrderFillReport>) Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.fillHandler, value2, action2);
        } while (action != action2);
    }

    public void RemoveFillHandler(Action<OrderFillReport> value)
    {
        Action<OrderFillReport> action = this.fillHandler;
        Action<OrderFillReport> action2;
        do
        {
            action2 = action;
            Action<OrderFillReport> value2 = (Action<OrderFillReport>) Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.fillHandler, value2, action2);
        } while (action != action2);
    }

    /// <summary>
    /// Failure subscribers run before the formatted failure text goes to message subscribers.
    /// </summary>
    public void AddFailureHandler(Action<OrderFailureReport> value)
    {
        Action<OrderFailureReport> action = this.failureHandler;
        Action<OrderFailureReport> action2;
        do
        {
            action2 = action;
            Action<OrderFailureReport> value2 = (Action<OrderFailureReport>)Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.failureHandler, value2, action2);
        }
        while (action != action2);
    }

    public void RemoveFailureHandler(Action<OrderFailureReport> value)
    {
        Action<OrderFailureReport> action = this.failureHandler;
        Action<OrderFailureReport> action2;
        do
        {
            action2 = action;
            Action<OrderFailureReport> value2 = (Action<OrderFailureReport>)Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.failureHandler, value2, action2);
        }
        while (action != action2);
    }

    /// <summary>
    /// Not-cancelled subscribers run after the report's dump text has gone to message subscribers.
    /// </summary>
    public void AddNotCancelledHandler(Action<OrderNotCancelledReport> value)
    {
        Action<OrderNotCancelledReport> action = this.notCancelledHandler;
        Action<OrderNotCancelledReport> action2;
        do
        {
            action2 = action;
            Action<OrderNotCancelledReport> value2 = (Action<OrderNotCancelledReport>)Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.notCancelledHandler, value2, action2);
        }
        while (action != action2);
    }

    public void RemoveNotCancelledHandler(Action<OrderNotCancelledReport> value)
    {
        Action<OrderNotCancelledReport> action = this.notCancelledHandler;
        Action<OrderNotCancelledReport> action2;
        do
        {
            action2 = action;
            Action<OrderNotCancelledReport> value2 = (Action<OrderNotCancelledReport>)Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.notCancelledHandler, value2, action2);
        }
        while (action != action2);
    }

    /// <summary>
    /// Trade subscribers get only prints with a finite price, a non-zero size and a callback type
    /// other than New.
    /// </summary>
    public void AddTradeHandler(Action<Trade> value)
    {
        Action<Trade> action = this.tradeHandler;
        Action<Trade> action2;
        do
        {
            action2 = action;
            Action<Trade> value2 = (Action<Trade>)Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.tradeHandler, value2, action2);
        }
        while (action != action2);
    }

    public void RemoveTradeHandler(Action<Trade> value)
    {
        Action<Trade> action = this.tradeHandler;
        Action<Trade> action2;
        do
        {
            action2 = action;
            Action<Trade> value2 = (Action<Trade>)Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.tradeHandler, value2, action2);
        }
        while (action != action2);
    }

    /// <summary>
    /// Best-quote subscribers get single levels from BestAskQuote and BestBidQuote.
    /// </summary>
    public void AddMarketDepthHandler(Action<MarketDepth> value)
    {
        Action<MarketDepth> action = this.marketDepthHandler;
        Action<MarketDepth> action2;
        do
        {
            action2 = action;
            Action<MarketDepth> value2 = (Action<MarketDepth>)Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.marketDepthHandler, value2, action2);
        }
        while (action != action2);
    }

    public void RemoveMarketDepthHandler(Action<MarketDepth> value)
    {
        Action<MarketDepth> action = this.marketDepthHandler;
        Action<MarketDepth> action2;
        do
        {
            action2 = action;
            Action<MarketDepth> value2 = (Action<MarketDepth>)Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.marketDepthHandler, value2, action2);
        }
        while (action != action2);
    }

    /// <summary>
    /// Book subscribers get lists from AskQuote, BidQuote and LimitOrderBook.
    /// </summary>
    public void AddDepthBookHandler(Action<IEnumerable<MarketDepth>> value)
    {
        Action<IEnumerable<MarketDepth>> action = this.depthBookHandler;
        Action<IEnumerable<MarketDepth>> action2;
        do
        {
            action2 = action;
            Action<IEnumerable<MarketDepth>> value2 = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(action2, value);
            action = Interlocked.CompareExchange(ref this.depthBookHandler, value2, action2);
        }
        while (action != action2);
    }

    public void RemoveDepthBookHandler(Action<IEnumerable<MarketDepth>> value)
    {
        Action<IEnumerable<MarketDepth>> action = this.depthBookHandler;
        Action<IEnumerable<MarketDepth>> action2;
        do
        {
            action2 = action;
            Action<IEnumerable<MarketDepth>> value2 = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(action2, value);
            action = Interlocked.CompareExchange(ref this.depthBookHandler, value2, action2);
        }
        while (action != action2);
    }

    public bool IsAccountReady()
    {
        return this.accountReady;
    }

    /// <summary>
    /// Stays true after the first successful tick-size reply, including across later disconnect
    /// alerts.
    /// </summary>
    public bool IsTickSizeReady()
    {
        return this.tickSizeReady;
    }

    #endregion

    #region Overrides of RCallbacks

    /// <summary>
    /// Passes the alert to subscribers, then maps its ConnectionId to one gate flag: LoginComplete
    /// sets the flag, and any of the five break or failure types clears it. Example:
    /// ConnectionBroken on History clears only the second flag, and the other three keep their
    /// values. Alert types outside both lists change no flag.
    /// </summary>
    public override void Alert(AlertInfo alert)
    {
        try
        {
            var sb = new StringBuilder();
            alert.Dump(sb);

            var handler = this.alertHandler;
            handler.SafeInvoke(alert);

            // LoginFailed notifies disconnected subscribers here and then, in the else branch
            // below, also clears that connection's flag.
            if (alert.AlertType == AlertType.LoginFailed)
                this.disconnectedHandler.SafeInvoke();

            if (alert.AlertType == AlertType.LoginComplete)
            {
                // The flag numbering does not follow the order of these checks: History is second
                // and TradingSystem is third.
                if (alert.ConnectionId == ConnectionId.MarketData)
                    this.gate.SetFirstFlag(true);

                if (alert.ConnectionId == ConnectionId.TradingSystem)
                    this.gate.SetThirdFlag(true);

                if (alert.ConnectionId == ConnectionId.History)
                    this.gate.SetSecondFlag(true);

                if (alert.ConnectionId == ConnectionId.PnL)
                    this.gate.SetFourthFlag(true);
            }
            else
            if (alert.AlertType == AlertType.ConnectionBroken ||
                alert.AlertType == AlertType.ForcedLogout ||
                alert.AlertType == AlertType.ShutdownSignal ||
                alert.AlertType == AlertType.ConnectionClosed ||
                alert.AlertType == AlertType.LoginFailed)
            {
                if (alert.ConnectionId == ConnectionId.MarketData)
                    this.gate.SetFirstFlag(false);

                if (alert.ConnectionId == ConnectionId.TradingSystem)
                    this.gate.SetThirdFlag(false);

                if (alert.ConnectionId == ConnectionId.History)
                    this.gate.SetSecondFlag(false);

                if (alert.ConnectionId == ConnectionId.PnL)
                    this.gate.SetFourthFlag(false);
            }

        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void AskQuote(AskInfo info)
    {
        try
        {
            // Non-finite prices are dropped first, because Convert.ToDecimal throws on NaN or
            // infinity.
            if(info.Price.IsNanOrInfinity()) return;

            // The timestamp is whole seconds since 1970-01-01 plus microseconds converted to
            // milliseconds. Example: Ssboe 10 and Usecs 250000 give 10 s + 250 ms after the epoch.
            // The DateTime has Kind Unspecified, not Utc.
            var time = new DateTime(1970, 1, 1)
               .AddSeconds(info.Ssboe)
               .AddMilliseconds(info.Usecs / 1000.0);

            // Context must be the Security supplied with the subscription. Any other type throws
            // InvalidCastException, which the catch logs.
            Security security = (Security)info.Context;

            var depth = new MarketDepth
            {
                OrdersCount = info.NumOrders,
                Price = Convert.ToDecimal(info.Price),
                Security = security,
                Time = time,
                Volume = info.Size,
                Type = MarketDataType.Ask
            };

            // The single level is wrapped in a one-element list so that it travels the same book
            // path as LimitOrderBook.
            this.depthBookHandler.SafeInvoke(new List<MarketDepth> { depth });
        }

        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void BidQuote(BidInfo info)
    {
        try
        {
            // Same conversion as AskQuote, with Type set to Bid.
            if (info.Price.IsNanOrInfinity())   return;

            var time = new DateTime(1970, 1, 1)
               .AddSeconds(info.Ssboe)
               .AddMilliseconds(info.Usecs / 1000.0);

            Security security = (Security)info.Context;

            var depth = new MarketDepth
            {
                OrdersCount = info.NumOrders,
                Price = Convert.ToDecimal(info.Price),
                Security = security,
                Time = time,
                Volume = info.Size,
                Type = MarketDataType.Bid
            };

            this.depthBookHandler.SafeInvoke(new List<MarketDepth> { depth });
        }

        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void BestAskQuote(AskInfo info)
    {
        try
        {
            if (info.Price.IsNanOrInfinity()) return;
            // Callbacks of type New are dropped, so only the other callback types reach the
            // best-quote subscribers.
            if (info.CallbackType == CallbackType.New) return;

            var time = new DateTime(1970, 1, 1)
               .AddSeconds(info.Ssboe)
               .AddMilliseconds(info.Usecs / 1000.0);

            Security security = (Security)info.Context;

            var depth = new MarketDepth
            {
                OrdersCount = info.NumOrders,
                Price = Convert.ToDecimal(info.Price),
                Security = security,
                Time = time,
                Volume = info.Size,
                Type = MarketDataType.Ask
            };
            // The null-conditional call means that with no subscribers the built depth is simply
            // discarded.
            this.marketDepthHandler?.Invoke(depth);
        }

        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// The combined best bid/ask callback is ignored. Best quotes reach subscribers only through
    /// BestAskQuote and BestBidQuote.
    /// </summary>
    public override void BestBidAskQuote(BidInfo bidInfo, AskInfo askInfo)
    {
    }

    public override void BestBidQuote(BidInfo info)
    {
        try
        {
            if (info.Price.IsNanOrInfinity()) return;
            // Same filter as BestAskQuote: non-finite prices and New callbacks are dropped.
            if (info.CallbackType == CallbackType.New) return;

            var time = new DateTime(1970, 1, 1)
               .AddSeconds(info.Ssboe)
               .AddMilliseconds(info.Usecs / 1000.0);

            Security security = (Security)info.Context;

            var depth = new MarketDepth
            {
                OrdersCount = info.NumOrders,
                Price = Convert.ToDecimal(info.Price),
                Security = security,
                Time = time,
                Volume = info.Size,
                Type = MarketDataType.Bid
            };
            this.marketDepthHandler?.Invoke(depth);
        }

        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void TradePrint(TradeInfo info)
    {
        try
        {
            if (info.Price.IsNanOrInfinity()) return;
            // Zero-size prints are dropped along with non-finite prices and New callbacks.
            if (info.Size==0) return;
            if (info.CallbackType == CallbackType.New) return;

            var dt = new DateTime(1970, 1, 1);
            var time = dt
                .AddSeconds(info.Ssboe)
              .AddMilliseconds(info.Usecs / 1000.0);

            Security security = (Security)info.Context;

            // The aggressor side is compared as an exact string. Anything other than "B" or "S",
            // including null or lower case, leaves the direction as Unknown.
            var direction = TradeDirection.Unknown;


            if (info.AggressorSide == "B")
                direction = TradeDirection.Buy;

            if (info.AggressorSide == "S")
                direction = TradeDirection.Sell;


            // Volume is taken straight from the print size, and Price is converted from the finite
            // double checked above.
            var trade = new Trade
            {
                OrderDirection = direction,
                Price = Convert.ToDecimal(info.Price),
                Security = security,
                Time = time,
                Volume = info.Size,
            };
           this.tradeHandler?.Invoke(trade);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void LimitOrderBook(OrderBookInfo info)
    {
        try
        {
            // Asks are collected first, then bids, and the whole list is delivered in one call.
            var list = new List<MarketDepth>();

            foreach (var ask in info.Asks)
            {
                // A non-finite price at any level returns from the whole callback. Levels already
                // collected are discarded and nothing from this book is delivered.
                if (ask.Price.IsNanOrInfinity()) return;


                var time = new DateTime(1970, 1, 1)
                    .AddSeconds(ask.Ssboe)
                    .AddMilliseconds(ask.Usecs / 1000.0);

                // Context is cast again for every level, but it is the same object for the whole
                // book.
                Security security = (Security)info.Context;

                var depth = new MarketDepth
                {
                    OrdersCount = ask.NumOrders,
                    Price = Convert.ToDecimal(ask.Price),
                    Security = security,
                    Time = time,
                    Volume = ask.Size,
                    Type = MarketDataType.Ask
                };
                list.Add(depth);
            }

            foreach (var bid in info.Bids)
            {
                // Same rule for bids: one non-finite bid price discards the asks already collected
                // as well.
                if (bid.Price.IsNanOrInfinity()) return;


                var time = new DateTime(1970, 1, 1)
                    .AddSeconds(bid.Ssboe)
                    .AddMilliseconds(bid.Usecs / 1000.0);

                Security security = (Security)info.Context;

                var depth = new MarketDepth
                {
                    OrdersCount = bid.NumOrders,
                    Price = Convert.ToDecimal(bid.Price),
                    Security = security,
                    Time = time,
                    Volume = bid.Size,
                    Type = MarketDataType.Bid
                };
                list.Add(depth);
            }

            // Sent even when both sides are empty, in which case subscribers receive an empty
            // list.
            this.depthBookHandler?.Invoke((IEnumerable<MarketDepth>)list);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Writes the tick size from the first row onto the Security in Context. RpCodeNoData stores -1
    /// and logs instead. Any other code stores the row value, but only RpCodeOk marks the tick size
    /// as ready.
    /// </summary>
    public override void PriceIncrUpdate(PriceIncrInfo info)
    {
        try
        {
            var security = (Security)info.Context;

            if (info.RpCode == RpCodeNoData)
            {
                security.TickSize = (-1);
                this.LogError("PriceIncrUpdate error", security);
                return;
            }

            // An empty Rows list throws here and is logged, leaving TickSize unchanged.
            security.TickSize = (decimal)info.Rows[0].PriceIncr;

            // A code other than RpCodeOk or RpCodeNoData still writes TickSize but leaves
            // tickSizeReady as it was.
            if (info.RpCode == RpCodeOk)
                this.tickSizeReady = true;

        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Sets expiration and tick cost on the Security in Context. The tick cost uses whatever
    /// TickSize the Security holds at this moment, normally the value from PriceIncrUpdate.
    /// </summary>
    public override void RefData(RefDataInfo info)
    {
        try
        {
            var security = (Security)info.Context;

            if (info.RpCode == RpCodeNoData)
            {
                security.TickCost = (-1);
                this.LogError("RefDataUpdate error", security);
                return;
            }

            try
            {
                // ExpirationTime is read as whole seconds since 1970-01-01. A value
                // Convert.ToInt32 cannot handle is logged, Expiration stays unchanged, and the
                // tick cost below is still computed.
                var date = (new DateTime(1970, 1, 1)).AddSeconds(Convert.ToInt32(info.ExpirationTime));
                security.Expiration = date;
            }
            catch (Exception ex)
            {
                this.LogError("Cant convert date from rithmic", ex);
            }

            // Tick cost is point value times tick size: SinglePointValue 50 and TickSize 0.25 give
            // 12.5. If TickSize still holds -1 from a no-data reply, the cost becomes minus the
            // point value.
            security.TickCost = (decimal)info.SinglePointValue * security.TickSize;

        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }

    }

    #endregion

    #region Implementation of RCallbacks

    public override void AccountList(AccountListInfo value)
    {
        // Stored without a try block. The latest list replaces the previous one.
        this.LastAccountList = value;
    }

    /// <summary>
    /// Delivers the replay to subscribers, then sets the EventWaitHandle passed as Context, so a
    /// thread waiting on the request resumes after delivery. If Context is not an EventWaitHandle,
    /// the cast throws into the catch and no handle is set.
    /// </summary>
    public override void ExecutionReplay(ExecutionReplayInfo value)
    {
        try
        {
            this.LogInfo(string.Empty);

            var handler = this.executionReplayHandler;
            handler.SafeInvoke(value);

            var waitHandle = (EventWaitHandle) value.Context;
            waitHandle.Set();
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void LineUpdate(LineInfo value)
    {
        try
        {
            var handler = this.lineHandler;
            handler.SafeInvoke(value);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Appends every replayed order to the session's Lines under a lock, then sets ReadyHandle, so
    /// a waiter resumes only after the whole replay is in the list.
    /// </summary>
    public override void OrderReplay(OrderReplayInfo value)
    {
        try
        {
            this.LogInfo(string.Empty);
            var session = (AccountSession) value.Context;
            var lines = session.Lines;
            // The lock object is the Lines list itself. Other code reading Lines must lock the
            // same list to avoid seeing a partly filled replay.
            lock (lines)
            {
                foreach (var info in value.Orders)
                    session.Lines.Add(info);
            }

            session.ReadyHandle.Set();
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Each entry in PnlInfoList is delivered separately and in order, and only then is the wait
    /// handle in Context set.
    /// </summary>
    public override void PnlReplay(PnlReplayInfo value)
    {
        try
        {
            this.LogInfo(string.Empty);

            foreach (var pnlInfo in value.PnlInfoList)
                this.pnlReplayHandler.SafeInvoke(pnlInfo);

            var waitHandle = (EventWaitHandle) value.Context;
            waitHandle.Set();
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Live PnL reaches only update subscribers; replay subscribers are not called.
    /// </summary>
    public override void PnlUpdate(PnlInfo value)
    {
        try
        {
            this.pnlUpdateHandler.SafeInvoke(value);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void CancelReport(OrderCancelReport value)
    {
        try
        {
            this.cancelHandler.SafeInvoke(value);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Builds a one-line text from account id, symbol and report text, calls failure subscribers
    /// with the report, then message subscribers with the text. A null Account throws while the
    /// text is built, so neither list is called.
    /// </summary>
    public override void FailureReport(OrderFailureReport value)
    {
        try
        {
            var stringBuilder = new StringBuilder();
            var content = string.Format("ORDER FAILED Account:{0} Symbol:{1} Contents:{2}", value.Account.AccountId, value.Symbol, value.Text);
            value.Dump(stringBuilder);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            var handler1 = this.failureHandler;
            handler1.SafeInvoke(value);
            var handler2 = this.messageHandler;
            handler2.SafeInvoke(content);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void FillReport(OrderFillReport value)
    {
        try
        {
            var handler = this.fillHandler;
            handler.SafeInvoke(value);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    public override void ModifyReport(OrderModifyReport value)
    {
        try
        {
            var handler = this.modifyHandler;
            handler.SafeInvoke(value);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Message subscribers get the report's Dump text plus a newline first, then not-cancelled
    /// subscribers get the report itself.
    /// </summary>
    public override void NotCancelledReport(OrderNotCancelledReport value)
    {
        try
        {
            var stringBuilder = new StringBuilder();

            value.Dump(stringBuilder);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            this.messageHandler?.Invoke(stringBuilder.ToString());

            var handler = this.notCancelledHandler;
            handler.SafeInvoke(value);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// There is no typed subscriber list for not-modified reports, so only the dumped text reaches
    /// message subscribers.
    /// </summary>
    public override void NotModifiedReport(OrderNotModifiedReport value)
    {
        try
        {
            var stringBuilder = new StringBuilder();
            value.Dump(stringBuilder);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            var handler = this.messageHandler;
            var content = stringBuilder.ToString();
            handler.SafeInvoke(content);
            return;
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Order reports with no dedicated override are dumped to text and sent to message subscribers
    /// only.
    /// </summary>
    public override void OtherReport(OrderReport value)
    {
        try
        {
            var stringBuilder = new StringBuilder();
            value.Dump(stringBuilder);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            var handler = this.messageHandler;
            var content = stringBuilder.ToString();
            handler.SafeInvoke(content);
            return;
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }

    /// <summary>
    /// Rejections reach subscribers only as the formatted ORDER REJECTED line, because there is no
    /// reject handler list. A null Account throws while the line is built, and nothing is sent.
    /// </summary>
    public override void RejectReport(OrderRejectReport value)
    {
        try
        {
            var stringBuilder = new StringBuilder();
            var content = string.Format("ORDER REJECTED Account:{0} Symbol:{1} Contents:{2}", value.Account.AccountId, value.Symbol, value.Text);
            value.Dump(stringBuilder);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            var handler = this.messageHandler;
            handler.SafeInvoke(content);
        }
        catch (Exception ex)
        {
            this.LogError(string.Empty, ex);
        }
    }
    #endregion

    #region Not realized Methods

    /// <summary>
    /// The overrides in this region have empty bodies, except TradeRouteList, so these callbacks
    /// are accepted and dropped.
    /// </summary>
    public override void OpenInterest(OpenInterestInfo value)
    {
    }

    public override void BinaryContractList(BinaryContractListInfo value)
    {
    }

    public override void ClosePrice(ClosePriceInfo value)
    {
    }

    public override void ClosingIndicator(ClosingIndicatorInfo value)
    {
    }

    public override void EndQuote(EndQuoteInfo value)
    {
    }

    public override void EquityOptionStrategyList(EquityOptionStrategyListInfo value)
    {
    }

    public override void ExchangeList(ExchangeListInfo value)
    {
    }

    public override void HighPrice(HighPriceInfo value)
    {
    }

    public override void InstrumentByUnderlying(InstrumentByUnderlyingInfo value)
    {
    }

    public override void LowPrice(LowPriceInfo value)
    {
    }

    public override void MarketMode(MarketModeInfo value)
    {
    }

    public override void OpenPrice(OpenPriceInfo value)
    {
    }

    public override void OptionList(OptionListInfo value)
    {
    }

    public override void OpeningIndicator(OpeningIndicatorInfo value)
    {
    }

    public override void SettlementPrice(SettlementPriceInfo value)
    {
    }

    public override void Strategy(StrategyInfo value)
    {
    }

    public override void StrategyList(StrategyListInfo value)
    {
    }

    /// <summary>
    /// Receives TradeInfo like TradePrint but ignores it, so only TradePrint produces Trade
    /// objects.
    /// </summary>
    public override void TradeCondition(TradeInfo value)
    {
    }

    public override void TradeVolume(TradeVolumeInfo value)
    {
    }

    public override void TimeBar(TimeBarInfo value)
    {
    }

    public override void TimeBarReplay(TimeBarReplayInfo value)
    {
    }

    public override void TradeReplay(TradeReplayInfo value)
    {
    }

    public override void PasswordChange(PasswordChangeInfo value)
    {
    }

    public override void ProductRmsList(ProductRmsListInfo value)
    {
    }

    public override void SingleOrderReplay(SingleOrderReplayInfo value)
    {
    }

    /// <summary>
    /// Open-order replays are ignored; only OrderReplay fills a session's Lines.
    /// </summary>
    public override void OpenOrderReplay(OrderReplayInfo value)
    {
    }

    public override void SodUpdate(SodReport value)
    {
    }

    public override void TradeRoute(TradeRouteInfo value)
    {
    }

    /// <summary>
    /// Stores the list before setting the EventWaitHandle in Context, so a waiter that reads
    /// LastTradeRouteList after the wait sees this value. There is no try block here, so a Context
    /// that is not an EventWaitHandle throws to the caller.
    /// </summary>
    public override void TradeRouteList(TradeRouteListInfo value)
    {
        this.LastTradeRouteList = value;
        ((EventWaitHandle)value.Context).Set();
    }

    public override void BustReport(OrderBustReport value)
    {
    }

    public override void StatusReport(OrderStatusReport value)
    {
    }

    public override void TradeCorrectReport(OrderTradeCorrectReport value)
    {
    }

    public override void TriggerPulledReport(OrderTriggerPulledReport value)
    {
    }

    public override void TriggerReport(OrderTriggerReport value)
    {
    }
    #endregion

    /// <summary>
    /// Gate listener: true calls connected subscribers and false calls disconnected subscribers.
    /// Which flag combination produces each value is decided inside ReadinessGate.
    /// </summary>
    private void FireConnectionStateChanged(bool state)
    {
        if (state)
            this.connectedHandler.SafeInvoke();
        else
            this.disconnectedHandler.SafeInvoke();
    }

}
