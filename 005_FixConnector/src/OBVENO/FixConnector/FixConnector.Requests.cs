/*
 * Builds outgoing FIX 4.4 requests: order lists, cancel/replace, security list and definition
 * queries, and position and order-status requests. It also handles incoming security list,
 * position and collateral reports by updating the shared securities and portfoliosByAccount
 * dictionaries. Outgoing orders take an ExtId from idGenerator and are placed in activeOrders and
 * ordersByExtId before the message goes out, so replies can be matched by ClOrdID. The Initialize
 * methods seed idGenerator and set the session identity flags. The start and stop methods manage
 * the external helper process held in stunnelProcess.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Compression;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using QuickFix.Fields;
using QuickFix.FIX44;

namespace OBVENO.FixConnector
{
	public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
	{
		#region Methods		

		/// <summary>
		/// Sends every order in one NewOrderList, one NoOrders group per order, with the order's
		/// fresh ExtId as ClOrdID. An empty array still sends a list with TotNoOrders 0 and no
		/// groups. If an order has an unsupported type, the method throws partway through: earlier
		/// orders stay registered and nothing is sent.
		/// </summary>
		private void SendNewOrderList(Order[] orders)
		{
			var newOrder = new NewOrderList();
			newOrder.ListID = new ListID(idGenerator.GetString());
			newOrder.ListExecInstType = new ListExecInstType('1');
			newOrder.TotNoOrders = new TotNoOrders(orders.Length);
			newOrder.SetField(new IntField(1385, 1));

			foreach (var order in orders)
			{
				// The local copy is what the factory lambda below captures and stores.
				var o = order;

				// The ExtId is assigned before registration, because ordersByExtId is keyed by it
				// and ClOrdID is built from it.
				order.ExtId = idGenerator.GetLong();

				activeOrders.Add(order);
				// SafeGet is called only to store the order under its new ExtId; its return value
				// is unused.
				ordersByExtId.SafeGet(o.ExtId, v => o);

				var noOrdersGroup = new NewOrderList.NoOrdersGroup();
				noOrdersGroup.ClOrdID = new ClOrdID(o.ExtId.ToInvString());
				noOrdersGroup.Symbol = new Symbol(o.Security.Code);
				noOrdersGroup.SecurityExchange = new SecurityExchange(o.Security.Exchange);
				noOrdersGroup.SecurityID = new SecurityID(o.Security.SecurityId);
				noOrdersGroup.SecurityType = new SecurityType(TextResolver.DecodeText(-1887946097));
				noOrdersGroup.Account = new Account(o.Portfolio.AccountID);
				noOrdersGroup.Side = new Side(o.ToFixSide());
				noOrdersGroup.TransactTime = new TransactTime(DateTime.UtcNow);
				noOrdersGroup.OrdType = new OrdType(o.ToFixOrderType());
				noOrdersGroup.OrderQty = new OrderQty(o.QuantityToFill);
				noOrdersGroup.TimeInForce = o.ToFixTimeInForce();
				noOrdersGroup.HandlInst = new HandlInst('2');

				// Price fields follow the order type: Limit sends Price, Market sends neither,
				// Stop sends only StopPx, and StopLimit sends both.
				switch (o.Type)
				{
					case OrderTypes.Limit:
						noOrdersGroup.Price = new Price(o.GetNormalizedPrice());
						break;
					case OrderTypes.Market:
						break;
					case OrderTypes.Stop:
						noOrdersGroup.StopPx = new StopPx(o.GetNormalizedTriggerPrice());
						break;
					case OrderTypes.StopLimit:
						noOrdersGroup.StopPx = new StopPx(o.GetNormalizedTriggerPrice());
						noOrdersGroup.Price = new Price(o.GetNormalizedPrice());
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				newOrder.AddGroup(noOrdersGroup);
			}

			Session.Send(newOrder);
		}

		/// <summary>
		/// Null arguments throw straight to the caller. Every later failure, whether from
		/// validation, an unknown type or a send, is caught and reported as a rejection of neworder
		/// instead. The change is made either by cancelling and re-registering, or by one
		/// OrderCancelReplaceRequest that links the old ExtId (OrigClOrdID) to the new one
		/// (ClOrdID).
		/// </summary>
		public void ModifyOrder(Order order, Order neworder)
		{
			if (ReferenceEquals(order, null))
				throw new ArgumentNullException(nameof(order));
			if (ReferenceEquals(neworder, null))
				throw new ArgumentNullException(nameof(neworder));

			try
			{
				this.LogInfo("Modify Order {0}", order);

				// Only Active orders can be changed, and Market orders are refused outright.
				if (order.State != OrderStates.Active)
					throw new InvalidOperationException($"Заявку {order.ExtId} нельзя изменить в состоянии {order.State}");

				if (order.Type == OrderTypes.Market)
					throw new InvalidOperationException(string.Format(TextResolver.DecodeText(-1887947996), order.ExtId));

				// allowChanges is read only in the fallback decision just below.
				bool allowChanges = order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit;

				// ResetOrder runs before either path, so neworder goes out as a fresh order in
				// both.
				neworder.ResetOrder();

				// Example: on FixConnecionType.Quik, a Limit order on a FORTS security goes
				// through the replace request below. A Limit order on a non-FORTS security, or any
				// Stop or StopLimit order, is cancelled and registered again. Every other
				// connection type always uses the replace request.
				if (ConnecionType == FixConnecionType.Quik && (allowChanges || !order.Security.IsForts))
				{
					CancelOrder(order);
					RegisterOrder(neworder);
					return;
				}

				// ValidateNewOrder requires ExtId to be 0, so it must run before the new ExtId is
				// assigned on the next step.
				ValidateOrderForSend(neworder);
				ValidateNewOrder(neworder);

				neworder.ExtId = idGenerator.GetLong();

				if (ConnecionType == FixConnecionType.Quik)
				{
					neworder.CheckPriceLimits(20);
				}

				// neworder is registered before sending so the reply can be found by its ClOrdID.
				activeOrders.Add(neworder);
				ordersByExtId.SafeGet(neworder.ExtId, v => neworder);

				var replaceOrder = new OrderCancelReplaceRequest();
				replaceOrder.OrigClOrdID = new OrigClOrdID(order.ExtId.ToInvString());
				replaceOrder.OrderID = new QuickFix.Fields.OrderID(order.Id);
				replaceOrder.ClOrdID = new ClOrdID(neworder.ExtId.ToInvString());
				replaceOrder.Symbol = new Symbol(order.Security.Code);
				replaceOrder.SecurityExchange = new SecurityExchange(order.Security.Exchange);
				replaceOrder.SecurityID = new SecurityID(order.Security.SecurityId);
				replaceOrder.SecurityType = new SecurityType(TextResolver.DecodeText(-1887946097));
				replaceOrder.Account = new Account(order.Portfolio.AccountID);
				replaceOrder.Side = new Side(neworder.ToFixSide());
				replaceOrder.TransactTime = new TransactTime(DateTime.UtcNow);
				replaceOrder.OrdType = new OrdType(neworder.ToFixOrderType());
				replaceOrder.OrderQty = new OrderQty(neworder.QuantityToFill);
				replaceOrder.TimeInForce = neworder.ToFixTimeInForce();

				// The switch is on the original order's type, but the prices are taken from
				// neworder.
				switch (order.Type)
				{
					case OrderTypes.Limit:
						replaceOrder.Price = new Price(neworder.GetNormalizedPrice());
						break;
					case OrderTypes.Market:
						if (ConnecionType == FixConnecionType.Quik)
						{
							replaceOrder.Price = new Price(neworder.GetNormalizedPrice());
						}
						break;
					case OrderTypes.Stop:
						replaceOrder.StopPx = new StopPx(neworder.GetNormalizedTriggerPrice());
						if (ConnecionType == FixConnecionType.Quik)
						{
							replaceOrder.Price = new Price(neworder.GetNormalizedPrice());
						}
						break;
					case OrderTypes.StopLimit:
						replaceOrder.StopPx = new StopPx(neworder.GetNormalizedTriggerPrice());
						replaceOrder.Price = new Price(neworder.GetNormalizedPrice());
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				if (neworder.HasExpiry())
				{
					replaceOrder.ExpireDate = neworder.ToFixExpireDate();
				}

				// Obveno adds the OCO group and route, and Cts sets HandlInst. Both jump to the
				// shared send. Any other connection type throws, which the catch below turns into
				// a rejection of neworder, already in activeOrders by then.
				switch (ConnecionType)
				{
					case FixConnecionType.Obveno:
						{
							if (!string.IsNullOrWhiteSpace(neworder.OCOGroup))
							{
								replaceOrder.ComplianceID = new ComplianceID(neworder.OCOGroup);
							}

							if (!string.IsNullOrWhiteSpace(order.Route))
							{
								replaceOrder.AgreementID = new AgreementID(order.Route);
							}

							goto case FixConnecionType.TradingTechnologies;
						}
					case FixConnecionType.Cts:
						{
							replaceOrder.HandlInst = new HandlInst('1');

							goto case FixConnecionType.TradingTechnologies;
						}
					case FixConnecionType.TradingTechnologies:
					case FixConnecionType.Quik:
						{
							Session.Send(replaceOrder);
							break;
						}
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				// Failures in this method do not propagate; the caller learns about them only
				// through the rejection of neworder.
				RejectOrder(neworder, ex.Message, true);
			}
		}

		/// <summary>
		/// Checks that the session is connected and that the order has a Security and a Portfolio.
		/// The first missing item throws InvalidOperationException, and the message includes the
		/// order's ExtId.
		/// </summary>
		private void ValidateOrderForSend(Order order)
		{
			if (!Session.IsConnected)
				throw new InvalidOperationException("При размещении/снятии заявки не было подключения к серверу");

			if (order.Security == null)
				throw new InvalidOperationException(string.Format("При размещении/снятии заявки {0} инструмент, по которому была сформированна заявка, был не определен.", order.ExtId));

			if (order.Portfolio == null)
				throw new InvalidOperationException(string.Format("При размещении/снятии заявки {0} был не определен портфель", order.ExtId));
		}

		/// <summary>
		/// An order counts as new only when ExtId is 0 and Id is null, empty or "0". For example,
		/// Id "12345" throws, while Id "0" passes.
		/// </summary>
		private static void ValidateNewOrder(Order order)
		{
			if (order.ExtId != 0)
				throw new InvalidOperationException(string.Format("При регистрации заявки было обнаружено что у заявки уже есть внутренний интернетификатор [{0}].", order.ExtId));

			if (!string.IsNullOrEmpty(order.Id))
			{
				if (order.Id != "0")
					throw new InvalidOperationException(string.Format("При регистрации заявки заявка {0} уже имела биржевой обозначиетли.", order.ExtId));
			}
		}

		public override string ToString()
		{
			return ConnecionType.ToString();
		}

		/// <summary>
		/// Seeds idGenerator with the current tick count and disables the market data connection.
		/// Of the comp and heartbeat settings, sender comp and heartbeat are enabled and target
		/// comp is not.
		/// </summary>
		private void InitializeFromDateTime()
		{
			idGenerator = new IdGenerator(DateTime.Now.Ticks);
			TargetExecutor = "ObvenoClientId";

			UseMarketDataConnection = false;

			ConfigureSenderComp(true);
			ConfigureTargetComp(false);
			ConfigureHeartBeat(true);
		}

		/// <summary>
		/// Seeds idGenerator with the milliseconds since local midnight: at 09:30:00 the seed is
		/// 34,200,000, and it falls back to near zero after midnight. Target comp is enabled here,
		/// while sender comp and heartbeat are not.
		/// </summary>
		private void InitializeFromTimeOfDay()
		{
			idGenerator = new IdGenerator((long)(DateTime.Now - DateTime.Today).TotalMilliseconds);
			TargetExecutor = "QUIKALL";

			UseMarketDataConnection = false;

			ConfigureSenderComp(false);
			ConfigureTargetComp(true);
			ConfigureHeartBeat(false);
		}

		/// <summary>
		/// Returns silently when QuikPath is unset or missing, and logs a warning when
		/// ILoadQuik.exe is absent from the application directory. Otherwise it passes the quoted
		/// path, login and password as arguments. The process is stored in stunnelProcess, the same
		/// field StopStunnel ends.
		/// </summary>
		private void StartQuikTerminal()
		{
			if (string.IsNullOrEmpty(QuikPath) || !File.Exists(QuikPath))
				return;

			this.LogInfo("Starting Quik...");

			var loader = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ILoadQuik.exe");

			if (!File.Exists(loader))
			{
				this.LogWarn("ILoadQuik not found");

				return;
			}

			stunnelProcess = new Process
			{
				StartInfo = new ProcessStartInfo(loader, $"\"{QuikPath}\" {QuikLogin} {QuikPassword}"),
			};

			stunnelProcess.Start();

			stunnelProcess.WaitForInputIdle(60000); // ждем появления окна
		}

		/// <summary>
		/// Filter fields that are blank are left out of the request, so an empty filter sends no
		/// Symbol and no SecurityExchange. The request goes through GetActiveSession rather than
		/// Session.
		/// </summary>
		private void RequestSecurityList(SecurityFilter filter, string reqId)
		{
			var message = new SecurityListRequest
			{
				SecurityReqID = new SecurityReqID(reqId),
				SecurityListRequestType = new SecurityListRequestType()
			};

			if (!string.IsNullOrWhiteSpace(filter.Code))
			{
				message.Symbol = new Symbol(filter.Code);
			}

			if (!string.IsNullOrWhiteSpace(filter.Exchange))
			{
				message.SecurityExchange = new SecurityExchange(filter.Exchange);
			}

			GetActiveSession().Send(message);
		}

		/// <summary>
		/// FIX repeating groups are read with 1-based indexes from 1 to NoRelatedSym; an absent
		/// count gives zero iterations. Each group's exception is logged and passed to
		/// errorHandler, so one bad entry does not stop the rest.
		/// </summary>
		private void OnSecurityList(SecurityList message)
		{
			var count = message.IsSetNoRelatedSym() ? message.NoRelatedSym.Obj : 0;
			var reqId = message.IsSetSecurityReqID() ? message.SecurityReqID.Obj : string.Empty;

			this.LogInfo("SecurityList({0};{1})", count, reqId);

			for (var i = 1; i <= count; i++)
			{
				var noRelatedSymGroup = (SecurityList.NoRelatedSymGroup)message.GetGroup(i, Tags.NoRelatedSym);

				try
				{
					ProcessSecurityGroup(noRelatedSymGroup);
				}
				catch (Exception ex)
				{
					this.LogError("SecurityList error [{0}]:\n{1}", noRelatedSymGroup, ex);
					errorHandler.SafeInvoke(ex);
				}
			}

			// If a pending search matches, it is removed and resolved with every known security
			// that matches its filter, not only those in this message.
			var info = pendingSearches.TryGetValue(reqId);

			if (info == null)
				return;

			pendingSearches.Remove(message.SecurityReqID.Obj);

			onSecuritiesResolved.SafeInvoke(info.GetFilter(), null, securities.Values.Filter(info.GetFilter(), true, false));
		}

		/// <summary>
		/// The Created flag is reset before the lookup and read after it. Pending messages for the
		/// security are replayed only when the flag ends up true.
		/// </summary>
		private void ProcessSecurityGroup(SecurityList.NoRelatedSymGroup noRelatedSymGroup)
		{
			var context = new SecurityListContext
			{
				RelatedSymbol = noRelatedSymGroup,
				Connector = this
			};

			var secCode = context.RelatedSymbol.GetSecurityListKey();
			context.Created = false;

			var security = securities.SafeGet(secCode, context.BuildSecurityFromList);

			if (context.Created)
				ProcessPendingMessages(security);
		}

		/// <summary>
		/// Asks for positions with an empty Account field and a fresh PosReqID taken from
		/// idGenerator.
		/// </summary>
		private void RequestPositions()
		{
			var message = new RequestForPositions
			{
				PosReqID = new PosReqID(idGenerator.GetString()),
				Account = new Account()
			};

			this.LogInfo("Request RFP[{0}]", message.PosReqID.Obj);

			Session.Send(message);
		}

		/// <summary>
		/// MassStatusReqType 7 is the FIX 4.4 request for the status of all orders.
		/// </summary>
		private void RequestOrderMassStatus()
		{
			var message = new OrderMassStatusRequest
			{
				MassStatusReqID = new MassStatusReqID(idGenerator.GetString()),
				MassStatusReqType = new MassStatusReqType(7)
			};

			this.LogInfo("Request MassOrders[{0}]", message.MassStatusReqID.Obj);

			Session.Send(message);
		}

		/// <summary>
		/// A report with no symbol, a blank symbol or a symbol containing "*" is treated as account
		/// money and updates a portfolio keyed by Account. Any other report is routed by its
		/// security key to PositionUpdater.
		/// </summary>
		private void OnPositionReport(PositionReport message)
		{
			const string posTypeMoney = "*";

			if (!message.IsSetSymbol() || string.IsNullOrWhiteSpace(message.Symbol.Obj)
                || message.Symbol.Obj.Contains(posTypeMoney))
			{
				var accountId = message.Account.Obj;
				var isNew = false;

				// isNew becomes true only if the factory runs, meaning this account had no
				// portfolio yet.
				var portfolio = portfoliosByAccount.SafeGet(accountId, code =>
				{
					var portfolio1 = new Portfolio
					{
						AccountID = accountId,
						DepoName = accountId
					};

					isNew = true;
					return portfolio1;
				});

				if (message.IsSetSecurityExchange())
				{
					portfolio.DepoName += message.SecurityExchange.Obj;
				}

				var noPosAmt = message.IsSetNoPosAmt() ? message.NoPosAmt.Obj : 0;
				for (var i = 1; i <= noPosAmt; i++)
				{
					var noPosAmtGroup = (PositionReport.NoPosAmtGroup)message.GetGroup(i, Tags.NoPosAmt);

					// Unrecognised PosAmtType codes are ignored. If two groups carry the same
					// code, the later one overwrites the earlier.
					switch (noPosAmtGroup.PosAmtType.Obj)
					{
						case "SMTM":
							portfolio.Balance = noPosAmtGroup.PosAmt.Obj;
							break;
						case "IMTM":
							portfolio.ClosedPnL = noPosAmtGroup.PosAmt.Obj;
							break;
						case "TVAR":
							portfolio.OpenPnL = noPosAmtGroup.PosAmt.Obj;
							break;
						case "CPN":
							portfolio.Commission = noPosAmtGroup.PosAmt.Obj;
							break;
						case "BMAR":
							portfolio.BlockedMargin = noPosAmtGroup.PosAmt.Obj;
							break;
						case "BPWR":
							portfolio.BalancePower = noPosAmtGroup.PosAmt.Obj;
							break;
						case "LEVE":
							portfolio.Leverage = noPosAmtGroup.PosAmt.Obj;
							break;
					}
				}

				NotifyPortfolio(portfolio, isNew);

				return;
			}

			var reportContext = new PositionReportContext
			{
				Report = message,
				Connector = this
			};

			var updater = new PositionUpdater
			{
				Owner = reportContext,
				SecurityKey = reportContext.Report.GetPositionSecurityKey()
			};

			RouteSecurityMessage(updater.SecurityKey, reportContext.Report, updater.ProcessPositionReports);
		}

		/// <summary>
		/// Sets the identity values, then disables both sender and target comp settings and enables
		/// heartbeat.
		/// </summary>
		private void InitializeWithCredentials()
		{
			idGenerator = new IdGenerator(DateTime.Now.Ticks);
			SenderId = TextResolver.DecodeText(-1887948913);
			TargetExecutor = TextResolver.DecodeText(-1887948897);
			LicenseCode = TextResolver.DecodeText(-1887948891);

			UseMarketDataConnection = false;

			ConfigureSenderComp(false);
			ConfigureTargetComp(false);
			ConfigureHeartBeat(true);
		}

		/// <summary>
		/// Does nothing if a process is already tracked, and reports an error if StunnelPath is
		/// empty. It then creates the directory and unpacks the bundled files when the executable
		/// is missing. If a running process matches the expected path, that one is adopted.
		/// Otherwise it writes a config file with the two host:port endpoints and starts the
		/// process hidden, waiting up to 2 s for it to go idle.
		/// </summary>
		private void StartStunnel()
		{
			var matcher = new ProcessMatcher();

			if (stunnelProcess != null)
				return;

			this.LogInfo(TextResolver.DecodeText(-1887948854));

			if (string.IsNullOrEmpty(StunnelPath))
			{
				this.LogError(TextResolver.DecodeText(-1887948823));
				errorHandler.SafeInvoke(new Exception(TextResolver.DecodeText(-1887948823)));
				return;
			}

			var directory = Path.GetFullPath(StunnelPath);

			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			matcher.ExpectedPath = Path.Combine(directory, TextResolver.DecodeText(-1887949036));

			if (!File.Exists(matcher.ExpectedPath))
				CompressionHelper.DecompressToDirectory(ResourceStrings.GetBinaryData(), directory);

			stunnelProcess = Process.GetProcessesByName(TextResolver.DecodeText(-1887949036)).FirstOrDefault(matcher.IsMatchingProcess);

			// An adopted process is kept in the field, so StopStunnel will also kill it even
			// though it was not started here.
			if (stunnelProcess != null)
			{
				this.LogWarn(TextResolver.DecodeText(-1887949022), matcher.ExpectedPath);
				return;
			}

			File.WriteAllText(Path.Combine(directory, TextResolver.DecodeText(-1887948977)),
				string.Format(ResourceStrings.GetFallbackText(),
					string.Concat(Address, TextResolver.DecodeText(-1887948964), Port),
					string.Concat(StunnelAddress, TextResolver.DecodeText(-1887948964), StunnelPort)));

			stunnelProcess = new Process
			{
				StartInfo = new ProcessStartInfo(matcher.ExpectedPath, TextResolver.DecodeText(-1887948977))
				{
					CreateNoWindow = true,
					UseShellExecute = true,
					WindowStyle = ProcessWindowStyle.Hidden
				}
			};

			stunnelProcess.Start();
			stunnelProcess.WaitForInputIdle(2000);
		}

		/// <summary>
		/// Kills the tracked process if it is still running, then clears the field so a later
		/// StartStunnel can start a new one.
		/// </summary>
		private void StopStunnel()
		{
			if (stunnelProcess == null)
				return;

			this.LogInfo(TextResolver.DecodeText(-1887948956));

			if (!stunnelProcess.HasExited)
				stunnelProcess.Kill();

			stunnelProcess = null;
		}

		/// <summary>
		/// SecurityRequestType 3 asks for a list of securities. When Code is present, the
		/// normalised symbol and the exchange name are both sent; Id is sent on its own if present.
		/// </summary>
		private void RequestSecurityDefinition(SecurityFilter filter, string reqId)
		{
			var message = new SecurityDefinitionRequest
			{
				SecurityReqID = new SecurityReqID(reqId),
				SecurityRequestType = new SecurityRequestType(3),
				SecurityType = new SecurityType(TextResolver.DecodeText(-1887946097))
			};

			if (!string.IsNullOrWhiteSpace(filter.Code))
			{
				message.Symbol = new Symbol(filter.NormalizeCode());
				message.SecurityExchange = new SecurityExchange(filter.GetExchangeName());
			}

			if (!string.IsNullOrWhiteSpace(filter.Id))
			{
				message.SecurityID = new SecurityID(filter.Id);
			}

			// Exchange is cleared on the caller's filter only after GetExchangeName has been read
			// above, so the filter is changed in place by this call.
			filter.Exchange = null;

			GetActiveSession().Send(message);
		}

		/// <summary>
		/// A definition whose SecuritySubType is set to anything but "0" yields null, with isNew
		/// false. Otherwise the security is looked up or created by key, and isNew reports whether
		/// the creator built it.
		/// </summary>
		private Security ResolveSecurity(SecurityRequestState request, SecurityDefinition definition, out bool isNew)
		{
			var creator = new SecurityCreator
			{
				Request = request,
				Definition = definition,
				Connector = this
			};

			isNew = false;

			if (creator.Definition.IsSetSecuritySubType())
			{
				if (creator.Definition.SecuritySubType.Obj != "0")
					return null;
			}

			var secCode = creator.Definition.GetDefinitionSecurityKey();
			creator.SecurityCreated = false;

			var security = securities.SafeGet(secCode, creator.CreateSecurity);

			isNew = creator.SecurityCreated;
			return security;
		}

		/// <summary>
		/// QtyType 3 updates portfolio totals and 4 updates a position. Types 1, 2, 5, 6 and 7 are
		/// ignored, and any other value throws ArgumentOutOfRangeException.
		/// </summary>
		private void OnCollateralReport(CollateralReport message)
		{
			var qtyType = message.QtyType.Obj;

			switch (qtyType)
			{
				case 3:
					ApplyCollateralTotals(message);
					return;
				case 4:
					ApplyCollateralPosition(message);
					return;
				case 1:
				case 2:
				case 5:
				case 6:
				case 7:
					return;
				default:
					throw new ArgumentOutOfRangeException(TextResolver.DecodeText(-1887948934), qtyType, TextResolver.DecodeText(-1887949169));
			}
		}

		/// <summary>
		/// Only StartCash and TotalNetValue fields present in the report overwrite Balance and
		/// ClosedPnL. NotifyPortfolio is told whether the portfolio was just created.
		/// </summary>
		private void ApplyCollateralTotals(CollateralReport message)
		{
			var context = new CollateralContext();

			var accountId = message.Account.Obj;
			context.PortfolioCreated = false;

			var portfolio = portfoliosByAccount.SafeGet(accountId, context.CreatePortfolio);

			if (message.IsSetStartCash())
				portfolio.Balance = message.StartCash.Obj;

			if (message.IsSetTotalNetValue())
				portfolio.ClosedPnL = message.TotalNetValue.Obj;

			NotifyPortfolio(portfolio, context.PortfolioCreated);
		}
		#endregion
	}
}
