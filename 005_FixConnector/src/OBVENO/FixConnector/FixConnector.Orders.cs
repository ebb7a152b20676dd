/*
 * Places, cancels and tracks orders over a QuickFix FIX 4.4 session, with the message fields set
 * per connection type, and turns execution reports into trade, position and portfolio events.
 * RegisterOrder and RegisterOrders validate first; SendNewOrder then assigns the ExtId, records
 * the order in activeOrders and ordersByExtId, and sends a NewOrderSingle. HandleTradeExecution
 * finds orders through ordersByExtId. It buffers reports in pendingMessagesByExtId until the order
 * has an exchange Id. RejectOrder with a null message and isError true announces the order and
 * replays that buffer. Failures inside the public send methods reach callers as RejectOrder events
 * rather than exceptions; only null arguments throw directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using QuickFix;
using QuickFix.FIX44;
using QuickFix.Fields;

namespace OBVENO.FixConnector
{
	public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
	{
		#region Public

		/// <summary>
		/// No routes are offered for any security.
		/// </summary>
		public IEnumerable<string> GetRoutes(Security security)
		{
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Obveno, Cts and TradingTechnologies get the whole Portfolios collection. Quik gets an
		/// array snapshot holding only portfolios that PortfolioExchangeFilter accepts for this
		/// security. Any other connection type throws.
		/// </summary>
		public IEnumerable<Portfolio> GetPortfolios(Security security)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			var filter = new PortfolioExchangeFilter { Security = security };

			switch (ConnecionType)
			{
				case FixConnecionType.Obveno:
				case FixConnecionType.Cts:
				case FixConnecionType.TradingTechnologies:
					return Portfolios;

				case FixConnecionType.Quik:
					return Portfolios.Where(filter.IsExchangePortfolio).ToArray();

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void CancelOrder(Order order)
		{
			if (order == null)
				throw new ArgumentNullException("order");

			// Every check below throws inside this try, so a bad cancel becomes a RejectOrder call
			// with the exception text instead of an exception for the caller.
			try
			{
				this.LogInfo("Order [{0}] cancel pending has beed called", order);

				ValidateOrderForSend(order);

				// The exchange Id arrives with an execution report after registration. Until then,
				// or while it reads "Unknown", the cancel has no OrderID to send.
				if (string.IsNullOrEmpty(order.Id) || order.Id == "Unknown")
					throw new InvalidOperationException(string.Format("Order [{0}] exchange id is not assigned yet. Please wait for a while when its execution report would come to process", order.ExtId));

				if (order.State != OrderStates.Active)
					throw new InvalidOperationException(string.Format(
								"Attempt to remove order [{0}] with state [{1}]",
								order.ExtId, order.State));

				// OrigClOrdID points at the ExtId assigned in SendNewOrder, while ClOrdID takes a
				// fresh id from idGenerator. OrderQty is the unfilled remainder, not the original
				// size.
				var cancelRequest = new OrderCancelRequest();
				{
					cancelRequest.OrigClOrdID = new OrigClOrdID(order.ExtId.ToInvString());
					cancelRequest.OrderID = new QuickFix.Fields.OrderID(order.Id);
					cancelRequest.ClOrdID = new ClOrdID(idGenerator.GetString());
					cancelRequest.Symbol = new Symbol(order.Security.Code);
					cancelRequest.SecurityExchange = new SecurityExchange(order.Security.Exchange);
					cancelRequest.SecurityID = new SecurityID(order.Security.SecurityId);
					cancelRequest.SecurityType = new SecurityType("FUT");
					cancelRequest.Account = new Account(order.Portfolio.AccountID);
					cancelRequest.Side = new Side(order.ToFixSide());
					cancelRequest.TransactTime = new TransactTime(DateTime.UtcNow);
					cancelRequest.OrderQty = new OrderQty(order.Unfilled);
				}

				switch (ConnecionType)
				{
					case FixConnecionType.Obveno:
						// Obveno and Quik add OrdType before falling through to the shared send.
						// Obveno also adds the OCO group.
						cancelRequest.SetField(new OrdType(order.ToFixOrderType()));
						if (!string.IsNullOrWhiteSpace(order.OCOGroup))
							cancelRequest.ComplianceID = new ComplianceID(order.OCOGroup);
						goto case FixConnecionType.Cts;

					case FixConnecionType.Quik:
						cancelRequest.SetField(new OrdType(order.ToFixOrderType()));
						goto case FixConnecionType.Cts;

					case FixConnecionType.Cts:
					case FixConnecionType.TradingTechnologies:
						Session.Send(cancelRequest);
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception e)
			{
				RejectOrder(order, e.Message, true);
			}
		}

		public void RegisterOrder(Order order)
		{
			if (order == null)
				throw new ArgumentNullException("order");

			// A zero QuantityToFill defaults to Unfilled; for example, Unfilled 5 gives
			// QuantityToFill 5 before validation.
			if (order.QuantityToFill == 0)
				order.QuantityToFill = order.Unfilled;

			try
			{
				this.LogInfo("New register order: {0}", order);

				ValidateOrderForSend(order);
				ValidateNewOrder(order);
				SendNewOrder(order);
			}
			catch (Exception e)
			{
				RejectOrder(order, e.Message, true);
			}
		}

		private void SendNewOrder(Order order)
		{
			try
			{
				// The ExtId has to be set before the two registrations below and before ClOrdID is
				// built, because execution reports are matched back to the order by this value.
				order.ExtId = idGenerator.GetLong();

				if (ConnecionType == FixConnecionType.Quik)
					order.CheckPriceLimits(20);

				activeOrders.Add(order);

				// The factory returns this same order, so ordersByExtId can resolve later reports
				// carrying the new ExtId.
				ordersByExtId.SafeGet(order.ExtId, key => order);

				var newOrderSingle = new NewOrderSingle();
				{
					newOrderSingle.ClOrdID = new ClOrdID(order.ExtId.ToInvString());
					newOrderSingle.Symbol = new Symbol(order.Security.Code);
					newOrderSingle.SecurityExchange = new SecurityExchange(order.Security.Exchange);
					newOrderSingle.SecurityID = new SecurityID(order.Security.SecurityId);
					newOrderSingle.SecurityType = new SecurityType("FUT");
					newOrderSingle.Account = new Account(order.Portfolio.AccountID);
					newOrderSingle.Side = new Side(order.ToFixSide());
					newOrderSingle.TransactTime = new TransactTime(DateTime.UtcNow);
					newOrderSingle.OrdType = new OrdType(order.ToFixOrderType());
					newOrderSingle.OrderQty = new OrderQty(order.QuantityToFill);
					newOrderSingle.TimeInForce = order.ToFixTimeInForce();
				}

				// Limit always carries Price and StopLimit carries both StopPx and Price. Market
				// adds Price, and Stop adds it beside StopPx, only for Quik. Any other order type
				// throws and ends in RejectOrder.
				switch (order.Type)
				{
					case OrderTypes.Limit:
						newOrderSingle.Price = new Price(order.GetNormalizedPrice());
						break;

					case OrderTypes.Market:
						if (ConnecionType == FixConnecionType.Quik)
							newOrderSingle.Price = new Price(order.GetNormalizedPrice());
						break;

					case OrderTypes.Stop:
						newOrderSingle.StopPx = new StopPx(order.GetNormalizedTriggerPrice());
						if (ConnecionType == FixConnecionType.Quik)
							newOrderSingle.Price = new Price(order.GetNormalizedPrice());
						break;

					case OrderTypes.StopLimit:
						newOrderSingle.StopPx = new StopPx(order.GetNormalizedTriggerPrice());
						newOrderSingle.Price = new Price(order.GetNormalizedPrice());
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}

				if (order.HasExpiry())
					newOrderSingle.ExpireDate = order.ToFixExpireDate();

				// Obveno adds the OCO group as ComplianceID and the route as AgreementID, and Cts
				// adds HandlInst '1'. All four known types then share one send; other types throw.
				switch (ConnecionType)
				{
					case FixConnecionType.Obveno:
						if (!string.IsNullOrWhiteSpace(order.OCOGroup))
							newOrderSingle.ComplianceID = new ComplianceID(order.OCOGroup);
						if (!string.IsNullOrWhiteSpace(order.Route))
							newOrderSingle.AgreementID = new AgreementID(order.Route);
						goto case FixConnecionType.TradingTechnologies;

					case FixConnecionType.Cts:
						newOrderSingle.HandlInst = new HandlInst('1');
						goto case FixConnecionType.TradingTechnologies;

					case FixConnecionType.TradingTechnologies:
					case FixConnecionType.Quik:
						Session.Send(newOrderSingle);
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception e)
			{
				RejectOrder(order, e.Message, true);
			}
		}

		public void RegisterOrders(IEnumerable<Order> orders)
		{
			if (orders == null)
				throw new ArgumentNullException("orders");

			// If any order fails validation, nothing in the batch is sent. For example, with three
			// orders where the second fails, only the second is rejected, and the first and third
			// are neither sent nor rejected.
			Order order;
			var orderArray = orders.ToArray();
			var hasErrorTakePlace = false;

			this.LogInfo("New register order collection: [{0}]", orderArray.Length);

			//step 1 - validation of all orders
			foreach (var t in orderArray)
			{
				order = t;
				try
				{
					if (order.QuantityToFill == 0)
						order.QuantityToFill = order.Unfilled;

					this.LogInfo("Order [{0}] validation in progress", order);

					ValidateOrderForSend(order);
					ValidateNewOrder(order);
				}
				catch (Exception e)
				{
					RejectOrder(order, e.Message, true);

					hasErrorTakePlace = true;
				}
			}

			if (hasErrorTakePlace)
				return;

			//step 2 - sending
			try
			{
				// Only Obveno, Quik and Cts can send batches. Any other type throws, and the
				// exception is logged and rethrown.
				switch (ConnecionType)
				{
					case FixConnecionType.Obveno:
					case FixConnecionType.Quik:
						// Each order goes through SendNewOrder separately, so a failure in one
						// rejects only that order and the loop continues.
						foreach (var item in orderArray)
						{
							SendNewOrder(item);
						}
						return;

					case FixConnecionType.Cts:
						// Cts sends the whole array through SendNewOrderList instead of per-order
						// messages.
						SendNewOrderList(orderArray);
						return;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception e)
			{
				this.LogError("Error has insent orders collection", e);
				throw;
			}
		}

		#endregion

		#region FixReply message handling

		private void HandleTradeExecution(ExecutionReport msg)
		{
			var context = new ExecutionReportContext { Connector = this };
			var extId = msg.GetOrderNumber();
			// A report is processed only once its order is known and has an exchange Id. Otherwise
			// it falls through to the pending buffer at the end.
			context.Order = ordersByExtId.TryGetValue(extId);

			if (context.Order != null && !string.IsNullOrEmpty(context.Order.Id))
			{
				var state = new CollateralState { Context = context };
				var order = context.Order;

				var tradeId = msg.GetExecId();
				// A repeated ExecID is dropped, so the same fill is never reported twice.
				if (tradesById.ContainsKey(tradeId))
					return;

				var trade = new MyTrade();

				trade.Order = order;
				trade.Security = order.Security;
				trade.Portfolio = order.Portfolio;
				trade.OrderDirection = order.Direction;
				trade.Id = tradeId;
				trade.Time = msg.GetTransactTime();
				// The FIX last price is scaled by the security's PriceMultiplier; for example,
				// last price 100 with multiplier 10 gives a trade price of 1000.
				trade.Price = msg.GetLastPrice() * order.Security.PriceMultiplier;
				trade.Volume = msg.GetLastQuantity();

				if (msg.IsSetCommission())
					trade.Commission = msg.Commission.Obj;

				tradesById.Add(tradeId, trade);
				this.LogInfo("MyTrade arrived {0}", trade);
				myTradesHandler.SafeInvoke(new[] { trade });

				if (ConnecionType != FixConnecionType.Quik)
					return;

				#region Process PI
				// Completed is reset before SafeGet, so only the factory call for a new
				// (AccountID, SecurityId) key can change it. NotifyPosition then sends the value
				// as its newItem flag.
				state.Completed = false;

				var posInfo = positionsByKey.SafeGet(new Tuple<string, string>(order.Portfolio.AccountID, order.Security.SecurityId), state.BuildPositionInfo);

				var readyToProcess = posInfo.Process(trade);

				if (readyToProcess)
					NotifyPosition(posInfo.Position, state.Completed);
				#endregion

				return;
			}

			// Buffered here, the report is replayed by RejectOrder when the order is announced.
			pendingMessagesByExtId.SafeGet(extId, EmptyMessageListById).Add(msg);
		}

		private void OnOrderCancelReject(OrderCancelReject msg)
		{
			var id = msg.GetCancelOrigOrderNumber();
			var order = ordersByExtId.TryGetValue(id);
			// A cancel reject for an ExtId with no stored order throws rather than being ignored.
			if (order == null)
				throw new InvalidOperationException(String.Format("Order [{0}] is not found in order storage", id));

			// The order leaves activeOrders before RejectOrder is called with isError false, which
			// raises the rejected event, or the changed event if the reject text is null.
			activeOrders.Remove(order);

			var message = msg.GetCancelText();

			RejectOrder(order, message, false);
		}

		private Portfolio GetPortfolio(string account)
		{
			// Created shows whether the factory ran, so only newly built portfolios are announced,
			// always as new items.
			var creator = new PlainPortfolioCreator { Created = false };

			var portfilio = portfoliosByAccount.SafeGet(account, creator.CreatePlainPortfolio);

			if (creator.Created)
				NotifyPortfolio(portfilio, creator.Created);

			return portfilio;
		}

		private void OnError(Exception ex)
		{
			errorHandler.SafeInvoke(ex);
		}

		#endregion

		#region Processing received data

		/// <summary>
		/// newItem chooses between the new and changed portfolio events; either way the single
		/// portfolio is wrapped in an array.
		/// </summary>
		private void NotifyPortfolio(Portfolio portfolio, bool newItem)
		{
			if (newItem)
			{
				this.LogInfo("New portfolio has been created. Account {0}", portfolio);
				newPortfoliosHandler.SafeInvoke(new[] { portfolio });
			}
			else
			{
				this.LogDebug("Portfolio has updated. Account {0}", portfolio);
				portfoliosChangedHandler.SafeInvoke(new[] { portfolio });
			}
		}

		/// <summary>
		/// Same split as NotifyPortfolio, for positions.
		/// </summary>
		private void NotifyPosition(Position position, bool newItem)
		{
			if (newItem)
			{
				this.LogInfo("New position has been created. Account {0}", position);
				newPositionsHandler.SafeInvoke(new[] { position });
			}
			else
			{
				this.LogDebug("Position has updated. Account {0}", position);
				positionsChangedHandler.SafeInvoke(new[] { position });
			}
		}

		private void RejectOrder(Order order, string errorMsg, bool isError)
		{
			// A null message is the success path. With isError true the order is announced as new
			// and its buffered execution reports are replayed; with false only orderChangedHandler
			// fires.
			if (errorMsg == null)
			{
				if (isError)
				{
					this.LogInfo("ProcessOrderRequest {0}", order);

					newOrdersHandler.SafeInvoke(new[] { order });

					// TryGetAndRemove empties the buffer before the replay. A replayed report
					// whose order still lacks an Id is therefore buffered again rather than lost.
					var messages = pendingMessagesByExtId.TryGetAndRemove(order.ExtId);
					if (messages != null)
					{
						this.LogInfo("PreOrderExecutionReports is not empty {0} {1} {2}", messages.Count, order.Id, order.ExtId);
						messages.ForEach(m => HandleTradeExecution((ExecutionReport)m));
					}
				}
				else
				{
					this.LogInfo("ProcessOrderRequest {0}", order);
					orderChangedHandler.SafeInvoke(order);
				}
			}
			else
			{
				// With a message, isError picks orderAcceptedHandler, otherwise
				// orderRejectedHandler.
				this.LogInfo("ProcessOrderRequest {0} with error {1}{2}", order, errorMsg, isError ? ", error" : string.Empty);

				if (isError)
					orderAcceptedHandler.SafeInvoke(errorMsg, order);
				else
					orderRejectedHandler.SafeInvoke(errorMsg, order);
			}
		}

		private void RefreshSecurityPositions(Security security)
		{
			var context = new SecurityContext { Security = security };

			if (!subscribedSecurities.Contains(context.Security))
				return;

			// The query is lazy. The security match and ProcessPositionInfo run while the foreach
			// walks the results, and only positions passing both are reported as changed.
			var positions = positionsByKey.Values
				.Where(context.MatchesSecurity)
				.Where(ProcessPositionInfo);

			foreach (var positionInfo in positions)
				NotifyPosition(positionInfo.Position, false);
		}

		private void ProcessPendingMessages(Security security)
		{
			newSecuritiesHandler.SafeInvoke(new[] { security });

			// Messages that arrived before this security was known were buffered by SecurityId.
			// TryGetAndRemove ensures they are replayed through ProcessMessage only once.
			var list = pendingMessagesBySecurityId.TryGetAndRemove(security.SecurityId);

			if (list == null)
				return;

			this.LogInfo("{0} quotes for {1} instrument will be processed", list.Count, security.Code);

			foreach (var m in list)
				ProcessMessage(m);
		}

		private void NotifyTrade(Security security, long id, DateTime time, TradeDirection direction, decimal price, int qty, string exchange)
		{
			// Trades are dropped unless the security is subscribed and the market data stream is
			// enabled.
			if (!subscribedSecurities.Contains(security))
				return;

			if (!MarketDataStreamEnabled)
				return;

			newTradesHandler.SafeInvoke(new[]
			{
				new Trade
				{
					// OpenInterest is the security's current value at notification time, not a
					// value taken from the trade message.
					Security = security,
					Id = id,
					Time = time,
					OrderDirection = direction,
					Price = price,
					Volume = qty,
					OpenInterest = security.OpenInterest,
					ECN = exchange
				}
			});
		}

		#endregion
	}
}
