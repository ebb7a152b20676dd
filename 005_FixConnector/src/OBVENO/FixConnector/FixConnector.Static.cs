/*
 * Holds the connector's FIX helpers: startup defaults, outgoing requests for security definitions,
 * positions and order status, and handling of incoming position, collateral and execution reports.
 * An incoming report is wrapped in a small handler object that carries the report and the
 * connector. A security key is derived from the report, and RouteSecurityMessage receives a
 * callback that runs once a Security is available. Get-or-create lookups pass SafeGet a factory
 * method on a helper whose Created flag is cleared first, so the caller learns whether the entry
 * was new. Positions live in positionsByKey under a (portfolio or account, security key) tuple,
 * and each update ends in NotifyPosition.
 */
namespace OBVENO.FixConnector
{
    using global::OBVENO.Common;
    using global::OBVENO.Common.Logging;
    using global::OBVENO.DataFeedsCore;
    using global::QuickFix;
    using global::QuickFix.Fields;
    using global::QuickFix.FIX44;
    using System;
    using System.Collections.Generic;

    public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Derives the security key from the report and passes the key, the report and the
        /// handler's ApplyCollateral callback to RouteSecurityMessage. The Security the callback
        /// receives is chosen by RouteSecurityMessage, not here.
        /// </summary>
        private void ApplyCollateralPosition(QuickFix.FIX44.CollateralReport report)
        {
            // The handler must hold Report before the key is computed and Connector before the
            // callback runs, because ApplyCollateral reads both fields.
            CollateralReportHandler handler = new CollateralReportHandler();
            handler.Report = report;
            handler.Connector = this;
            handler.SecurityKey = FeedMappingExtensions.GetCollateralSecurityKey(handler.Report);
            this.RouteSecurityMessage(handler.SecurityKey, handler.Report, new Action<Security>(handler.ApplyCollateral));
        }

        /// <summary>
        /// Sets the connection defaults before any settings are applied. The market-data port is
        /// one above the executor port. Security filtering starts by exchange but not by
        /// instrument, and the connection starts marked as disconnected.
        /// </summary>
        private void Initialize()
        {
            // Seeds the id generator with the current clock ticks. Later request ids such as the
            // one in RequestTradingTechnologiesPositions come from this generator.
            this.idGenerator = new IdGenerator(DateTime.Now.Ticks);
            this.SetIsConnected(false);
            this.HeartbeatTimeout = TimeSpan.FromSeconds(30.0);
            this.TargetExecutor = "TARGET";
            this.TargetMarketData = "TARGET_MD";
            this.UseMarketDataConnection = true;
            this.Address = "fix.broker.example";
            this.ExecutorPort = 0x353e;
            this.MarketDataPort = 0x353f;
            this.Login = "username";
            this.Password = "password";
            this.PortfolioName = "default";
            this.SetFilterSecurityByInstrument(false);
            this.SetFilterSecurityByExchange(true);
        }

        /// <summary>
        /// Builds a futures SecurityDefinitionRequest whose symbol is the filter code minus its
        /// last two characters, so "ABCZ4" is sent as "ABC". The code must have at least two
        /// characters, or Substring throws. The request goes out on whichever session
        /// GetActiveSession returns.
        /// </summary>
        private void RequestSecurityDefinitions(SecurityFilter filter, string requestId)
        {
            QuickFix.FIX44.SecurityDefinitionRequest request = new QuickFix.FIX44.SecurityDefinitionRequest {
                SecurityReqID = new SecurityReqID(requestId),
                SecurityRequestType = new SecurityRequestType(3),
                SecurityType = new SecurityType("FUT"),
                Symbol = new Symbol(filter.Code.Substring(0, filter.Code.Length - 2))
            };
            // Adds a custom tag that is not part of the typed FIX44 message, with the value "N".
            request.SetField(new StringField(0x4268, "N"));
            this.GetActiveSession().Send(request);
        }

        /// <summary>
        /// Resolves the security for one definition reply. When the request's filter names an
        /// exchange, that exchange is compared case-insensitively with the definition's
        /// SecurityExchange. On a mismatch the method returns null and sets isNew to false. When
        /// the filter has no exchange, every definition is accepted.
        /// </summary>
        private Security ResolveTradingTechnologiesSecurity(SecurityRequestState state, QuickFix.FIX44.SecurityDefinition securityDef, out bool isNew)
        {
            SecurityDefinitionBuilder builder = new SecurityDefinitionBuilder();
            builder.Request = state;
            builder.Definition = securityDef;
            builder.Connector = this;
            string lowerInvariant = null;
            if (!string.IsNullOrEmpty(builder.Request.GetFilter().Exchange))
            {
                lowerInvariant = builder.Request.GetFilter().Exchange.ToLowerInvariant();
            }
            // The short-circuit matters: SecurityExchange is read only when the filter names an
            // exchange, so a definition without that field is not touched here in the no-filter
            // case.
            if (!(string.IsNullOrEmpty(lowerInvariant) || (lowerInvariant == builder.Definition.SecurityExchange.Obj.ToLowerInvariant())))
            {
                isNew = false;
                return null;
            }
            string securityId = FeedMappingExtensions.GetDefinitionSecurityKey(builder.Definition);
            // Created is cleared just before SafeGet, so isNew is true only when BuildSecurity ran
            // during this lookup, not when the security was already in the securities map.
            builder.Created = false;
            Security security = this.securities.SafeGet<string, Security>(securityId, new Func<string, Security>(builder.BuildSecurity));
            isNew = builder.Created;
            return security;
        }

        /// <summary>
        /// Sends a RequestForPositions carrying a fresh request id in a custom tag and the custom
        /// tag 0x4154 set to 0. OnTradingTechnologiesPositionReport accepts only reports where that
        /// tag is 0. The subscription type '1' asks for a snapshot plus updates.
        /// </summary>
        private void RequestTradingTechnologiesPositions()
        {
            // Called only for its effect before the request goes out. The returned portfolio is
            // not used.
            this.GetPortfolio(this.PortfolioName);
            string requestID = this.idGenerator.GetString();
            QuickFix.FIX44.RequestForPositions request = new QuickFix.FIX44.RequestForPositions();
            request.SubscriptionRequestType = new SubscriptionRequestType('1');
            request.Header.SetField(new MsgType("AN"));
            request.SetField(new StringField(0x4146, requestID));
            request.SetField(new IntField(0x4154, 0));
            LoggerHelper.LogInfo(this, "The request portfolios is sent. Request id = {0}", new object[] { requestID });
            // This request uses the Session property, while RequestSecurityDefinitions uses
            // GetActiveSession.
            this.Session.Send(request);
        }

        private void RequestOrderStatus()
        {
            LoggerHelper.LogInfo(this, "Request all active orders", new object[0]);
            // Sends an OrderStatusRequest with no fields set, which the log line describes as a
            // request for all active orders.
            this.Session.Send(new QuickFix.FIX44.OrderStatusRequest());
        }

        /// <summary>
        /// Filters position reports and then routes them by position security key to
        /// PositionReportHandler.ApplyPositionReport. The handler's Report must be set before the
        /// tag checks below read it.
        /// </summary>
        private void OnTradingTechnologiesPositionReport(QuickFix.FIX44.PositionReport report)
        {
            PositionReportHandler handler = new PositionReportHandler();
            handler.Report = report;
            handler.Connector = this;
            // Reports whose tag 0x4157 is zero are dropped. So are reports whose tag 0x4154 is
            // non-zero, the same tag RequestTradingTechnologiesPositions sends as 0. GetInt throws if either tag is
            // absent.
            if (handler.Report.GetInt(0x4157) == 0)
            {
                return;
            }
            if (handler.Report.GetInt(0x4154) != 0)
            {
                return;
            }
            // The key is taken only after both filters pass, so a dropped report never reaches
            // RouteSecurityMessage.
            handler.SecurityKey = FeedMappingExtensions.GetPositionSecurityKey(handler.Report);
            this.RouteSecurityMessage(handler.SecurityKey, handler.Report, new Action<Security>(handler.ApplyPositionReport));
        }

        /// <summary>
        /// Projection helpers that take a dictionary entry and return its value, or in the case of
        /// PositionFromInfo the Position inside the PositionInfo.
        /// </summary>
        private static Security SecurityValue(KeyValuePair<string, Security> x) => 
            x.Value;

        private static Portfolio PortfolioValue(KeyValuePair<string, Portfolio> x) => 
            x.Value;

        private static Order OrderValue(KeyValuePair<long, Order> x) => 
            x.Value;

        private static MyTrade MyTradeValue(KeyValuePair<string, MyTrade> x) => 
            x.Value;

        private static Position PositionFromInfo(KeyValuePair<Tuple<string, string>, PositionInfo> x) => 
            x.Value.Position;

        /// <summary>
        /// Factory-shaped helpers for string-keyed and long-keyed message maps. The key is ignored,
        /// and each call returns a new empty list.
        /// </summary>
        private static List<QuickFix.Message> EmptyMessageList(string x) => 
            new List<QuickFix.Message>();

        private static List<QuickFix.Message> EmptyMessageListById(long x) => 
            new List<QuickFix.Message>();

        /// <summary>
        /// Wraps PositionInfo.Process as a predicate, so its bool result can be used in a filter or
        /// an All/Any call.
        /// </summary>
        private static bool ProcessPositionInfo(PositionInfo x) => 
            x.Process();

        /// <summary>
        /// Captures one order so FindOrder can serve as a lookup callback. The id argument is
        /// ignored, and the stored Order is always returned.
        /// </summary>
        private sealed class OrderContext
        {
            public Order Order;

            public Order FindOrder(long id) => 
                this.Order;
        }

        /// <summary>
        /// Portfolio factory for SafeGet-style lookups. PortfolioCreated turns true once the
        /// factory runs, and the new portfolio has only the account id and an undefined currency.
        /// </summary>
        private sealed class CollateralContext
        {
            public bool PortfolioCreated;

            public Portfolio CreatePortfolio(string accountId)
            {
                this.PortfolioCreated = true;
                return new Portfolio {
                    AccountID = accountId,
                    Currency = Currencies.Undefined
                };
            }
        }

        /// <summary>
        /// Factory that builds a Security from a definition reply. TickSize is the definition's
        /// fraction value scaled by the price multiplier, and TickCost is its price factor
        /// unscaled. Request, Definition and Connector must be set before CreateSecurity runs.
        /// </summary>
        private sealed class SecurityCreator
        {
            public bool SecurityCreated;
            public FixConnector Connector;
            public SecurityRequestState Request;
            public QuickFix.FIX44.SecurityDefinition Definition;

            public Security CreateSecurity(string id)
            {
                this.SecurityCreated = true;
                decimal prec = FeedMappingExtensions.GetDecimals(this.Request.GetFilter());
                // Turns the filter's decimal count into a multiplier. For example, 2 decimals give
                // 1 / 10^2 = 0.01, and 0 decimals give 1.
                decimal priceMultiplier = new decimal(1.0) / ((decimal) Math.Pow(10.0, (double) prec));
                Security security = new Security {
                    SecurityId = id,
                    Code = FeedMappingExtensions.GetContractCode(this.Definition),
                    Exchange = this.Definition.SecurityExchange.Obj,
                    Instrument = this.Definition.SecurityDesc.Obj,
                    Type = FeedMappingExtensions.GetDefinitionSecurityType(this.Definition),
                    TickSize = FeedMappingExtensions.GetFractionValue(this.Definition) * priceMultiplier,
                    TickCost = FeedMappingExtensions.GetPriceFactor(this.Definition),
                    PriceMultiplier = priceMultiplier
                };
                // Clears the id from the pending requested-symbols set once the security exists.
                this.Connector.requestedSymbols.Remove(id);
                LoggerHelper.LogDebug(this.Connector, "The security {0} is updated", new object[] { security });
                return security;
            }
        }

        /// <summary>
        /// Applies a multi-entry position report, whose Owner holds the report and the connector,
        /// to the position stored under (report account, SecurityKey).
        /// </summary>
        private sealed class PositionUpdater
        {
            public PositionReportContext Owner;
            public string SecurityKey;

            /// <summary>
            /// Reads the NoPositions group entries by PosType. "EP" gives the current volume, "SOD"
            /// gives the start volume used only when a new PositionInfo is created, and "RPnL",
            /// "UPnL" and "AvgP" give the P&amp;L and average price, all taken from LongQty.
            /// Entries with other types, or no type, are skipped. For example, EP 5, SOD 3 and AvgP
            /// 101.5 give volume 5, a start volume of 3, an average of 101.5 and zero P&amp;L
            /// values outside the Quik path.
            /// </summary>
            public void ProcessPositionReports(Security security)
            {
                NewPositionFactory factory = new NewPositionFactory();
                factory.Parent = this;
                factory.Host = this.Owner;
                factory.Security = security;
                factory.AccountId = this.Owner.Report.Account.Obj;
                factory.Volume = null;
                int? volume = null;
                decimal? realizedPnL = null;
                decimal? unrealizedPnL = null;
                decimal? averagePrice = null;
                // Group entries are numbered from 1, so the loop runs from 1 to positionsCount
                // inclusive. A report without NoPositions makes no passes.
                int positionsCount = this.Owner.Report.IsSetNoPositions() ? this.Owner.Report.NoPositions.Obj : 0;
                for (int i = 1; i <= positionsCount; i++)
                {
                    QuickFix.FIX44.PositionReport.NoPositionsGroup noPositionsEntry = (QuickFix.FIX44.PositionReport.NoPositionsGroup) this.Owner.Report.GetGroup(i, 702);
                    string obj = noPositionsEntry.PosType.Obj;
                    if (obj == null)
                    {
                        continue;
                    }
                    if (obj == "EP")
                    {
                        // LongQty is a decimal and the cast truncates it, so 5.9 becomes 5.
                        volume = (int) noPositionsEntry.LongQty.Obj;
                    }
                    else if (obj == "SOD")
                    {
                        // The start volume goes onto the factory, not a local, because
                        // CreatePositionInfo reads it if SafeGet needs a new entry. This is why
                        // the loop must finish before the lookup.
                        factory.Volume = (int) noPositionsEntry.LongQty.Obj;
                    }
                    else if (obj == "RPnL")
                    {
                        realizedPnL = noPositionsEntry.LongQty.Obj;
                    }
                    else if (obj == "UPnL")
                    {
                        unrealizedPnL = noPositionsEntry.LongQty.Obj;
                    }
                    else if (obj == "AvgP")
                    {
                        averagePrice = noPositionsEntry.LongQty.Obj;
                    }
                }
                factory.Created = false;
                PositionInfo pos = this.Owner.Connector.positionsByKey.SafeGet<Tuple<string, string>, PositionInfo>(new Tuple<string, string>(factory.AccountId, this.SecurityKey), new Func<Tuple<string, string>, PositionInfo>(factory.CreatePositionInfo));
                // Outside Quik, every field is overwritten, and values missing from the report
                // become 0. On Quik, only the average price is set, and only for non-FORTS
                // securities. The volume is passed to Process(int) instead of being assigned.
                if (this.Owner.Connector.ConnecionType != FixConnecionType.Quik)
                {
                    pos.Position.Volume = volume.HasValue ? volume.GetValueOrDefault() : 0;
                    pos.Position.RealizedPnL = realizedPnL.HasValue ? realizedPnL.GetValueOrDefault() : new decimal(0);
                    pos.Position.UnrealizedPnL = unrealizedPnL.HasValue ? unrealizedPnL.GetValueOrDefault() : new decimal(0);
                    pos.Position.AveragePrice = averagePrice.HasValue ? averagePrice.GetValueOrDefault() : new decimal(0);
                    pos.Process();
                }
                else
                {
                    if (!factory.Security.IsForts)
                    {
                        pos.Position.AveragePrice = averagePrice.HasValue ? averagePrice.GetValueOrDefault() : new decimal(0);
                    }
                    pos.Process(volume.HasValue ? volume.GetValueOrDefault() : 0);
                }
                // A market-depth subscription starts only for a position that this report created
                // and whose volume is not zero. An existing position or a flat new one does not
                // subscribe.
                if (factory.Created && (pos.Position.Volume != 0))
                {
                    this.Owner.Connector.SubscribeToMarketData(pos.Position.Security, SubscriptionType.MarketDepth);
                }
                this.Owner.Connector.NotifyPosition(pos.Position, factory.Created);
            }

            /// <summary>
            /// Factory for a new PositionInfo. It marks Created and attaches the account's
            /// portfolio and the security. The FORTS flag is set only on Quik connections, and the
            /// start volume comes from the "SOD" entry, or 0 when there is none.
            /// </summary>
            internal sealed class NewPositionFactory
            {
                public PositionUpdater Parent;
                public PositionReportContext Host;
                public string AccountId;
                public int? Volume;
                public bool Created;
                public Security Security;

                public PositionInfo CreatePositionInfo(Tuple<string, string> key)
                {
                    this.Created = true;
                    bool isForts = (this.Host.Connector.ConnecionType == FixConnecionType.Quik) && this.Security.IsForts;
                    Position position = new Position {
                        Portfolio = this.Host.Connector.GetPortfolio(this.AccountId),
                        Security = this.Security
                    };
                    return new PositionInfo(position, this.Volume.HasValue ? this.Volume.GetValueOrDefault() : 0, isForts, true);
                }
            }
        }

        /// <summary>
        /// Same pattern as OrderContext: it holds one order, and FindOrder returns it whatever id
        /// is passed.
        /// </summary>
        private sealed class OrderContext2
        {
            public Order Order;

            public Order FindOrder(long id) => 
                this.Order;
        }

        /// <summary>
        /// Factory that builds a Security from a definition reply, used by
        /// ResolveTradingTechnologiesSecurity through SafeGet. Created tells that method whether
        /// the security was new.
        /// </summary>
        private sealed class SecurityDefinitionBuilder
        {
            public bool Created;
            public FixConnector Connector;
            public SecurityRequestState Request;
            public QuickFix.FIX44.SecurityDefinition Definition;

            public Security BuildSecurity(string id)
            {
                this.Created = true;
                decimal prec = FeedMappingExtensions.GetDecimals(this.Request.GetFilter());
                // Certain filter-code prefixes override the filter's decimal count, forcing 4 or 0
                // decimals. The two-character test runs first, and the filter code must have at
                // least three characters or the second Substring throws.
                if (this.Request.GetFilter().Code.Substring(0, 2) == TextResolver.DecodeText(-1887945225))
                {
                    prec = new decimal(4);
                }
                if (this.Request.GetFilter().Code.Substring(0, 3) == TextResolver.DecodeText(-1887945218))
                {
                    prec = new decimal(0);
                }
                // For example, with 2 decimals the multiplier is 0.01. On exchange "F0" it is
                // forced to 1, so prices from that exchange are not scaled.
                decimal priceMultiplier = new decimal(1.0) / ((decimal) Math.Pow(10.0, (double) prec));
                if (this.Definition.SecurityExchange.Obj == "F0")
                {
                    priceMultiplier = new decimal(1);
                }
                // Tick size and tick cost come from custom tags that GetDecimal requires to be
                // present. The Security's TickCost is the raw tick size times this tick cost,
                // while TickSize is scaled by the multiplier. For example, a raw tick of 25, a
                // cost of 12.5 and a multiplier of 0.01 give TickSize 0.25 and TickCost 312.5.
                decimal tickSize = this.Definition.GetDecimal(16552);
                decimal tickCost = this.Definition.GetDecimal(16554);
                Security security = new Security {
                    SecurityId = id,
                    Code = FeedMappingExtensions.GetContractCode(this.Definition),
                    Exchange = this.Definition.SecurityExchange.Obj,
                    Instrument = this.Definition.IsSetSecurityDesc() ? this.Definition.SecurityDesc.Obj : this.Definition.GetString(10455),
                    Type = FeedMappingExtensions.GetDefinitionSecurityType(this.Definition),
                    TickSize = tickSize * priceMultiplier,
                    TickCost = tickSize * tickCost,
                    PriceMultiplier = priceMultiplier
                };
                this.Connector.requestedSymbols.Remove(id);
                LoggerHelper.LogDebug(this.Connector, "The security {0} is updated", new object[] { security });
                return security;
            }
        }

        /// <summary>
        /// Tests whether a portfolio's DepoName contains the security's exchange as a
        /// case-sensitive substring. A portfolio with no DepoName never matches.
        /// </summary>
        private sealed class PortfolioExchangeFilter
        {
            public Security Security;

            public bool IsExchangePortfolio(Portfolio p)
            {
                if (p.DepoName != null)
                {
                    return p.DepoName.Contains(this.Security.Exchange);
                }
                return false;
            }
        }

        /// <summary>
        /// Applies a single-position report to the position stored under (the connector's
        /// PortfolioName, SecurityKey), so all reports handled here go to one configured portfolio.
        /// </summary>
        private sealed class PositionReportHandler
        {
            public string SecurityKey;
            public FixConnector Connector;
            public QuickFix.FIX44.PositionReport Report;

            public void ApplyPositionReport(Security security)
            {
                PositionInfoFactory factory = new PositionInfoFactory();
                factory.Parent = this;
                factory.Security = security;
                factory.PortfolioName = this.Connector.PortfolioName;
                factory.Created = false;
                PositionInfo pos = this.Connector.positionsByKey.SafeGet<Tuple<string, string>, PositionInfo>(new Tuple<string, string>(factory.PortfolioName, this.SecurityKey), new Func<Tuple<string, string>, PositionInfo>(factory.CreatePositionInfo));
                // Volume, average price and realized P&L are read from the report's tags when
                // present and become 0 when absent. Every field is overwritten on each report, not
                // merged with earlier values.
                pos.Position.Volume = this.Report.IsSetField(0x20) ? this.Report.GetInt(0x20) : 0;
                pos.Position.AveragePrice = !this.Report.IsSetField(0x1f) ? new decimal(0) : this.Report.GetDecimal(0x1f);
                pos.Position.RealizedPnL = !this.Report.IsSetField(0x3f52) ? new decimal(0) : this.Report.GetDecimal(0x3f52);
                pos.Process();
                this.Connector.NotifyPosition(pos.Position, factory.Created);
            }

            internal sealed class PositionInfoFactory
            {
                public PositionReportHandler Parent;
                public string PortfolioName;
                public bool Created;
                public Security Security;

                /// <summary>
                /// Creates the PositionInfo for a key missing from positionsByKey, with a start
                /// volume of 0. The key itself is not read; the portfolio comes from PortfolioName
                /// and the security from the callback.
                /// </summary>
                public PositionInfo CreatePositionInfo(Tuple<string, string> key)
                {
                    this.Created = true;
                    Position position = new Position {
                        Portfolio = this.Parent.Connector.GetPortfolio(this.PortfolioName),
                        Security = this.Security
                    };
                    return new PositionInfo(position, 0, true, true);
                }
            }
        }

        /// <summary>
        /// Predicate over PositionInfo that matches by reference identity of the Security, so an
        /// equal but separate Security object does not match.
        /// </summary>
        private sealed class SecurityContext
        {
            public Security Security;

            public bool MatchesSecurity(PositionInfo p) => 
                ReferenceEquals(p.Position.Security, this.Security);
        }

        /// <summary>
        /// Carries an order id taken from the execution report so the routed callback can update
        /// that order once the security is known.
        /// </summary>
        private sealed class ExecutionReportHandler
        {
            public FixConnector Connector;
            public QuickFix.FIX44.ExecutionReport Report;
            public long OrderId;

            public void HandleExecution(Security security)
            {
                this.Connector.UpdateOrderFromExecution(security, this.OrderId, this.Report);
            }
        }

        /// <summary>
        /// Handles an execution report that refers to a previous order. The order found by
        /// OrigClOrdID is marked Done and passed to RejectOrder, and the report is then applied to
        /// the order under ClOrdID. Both ids must be present, because reading the Obj of an unset
        /// QuickFix field throws.
        /// </summary>
        private sealed class OrderExecutionHandler
        {
            public FixConnector Connector;
            public QuickFix.FIX44.ExecutionReport Report;

            public void HandleOrderExecution(Security security)
            {
                long origId = this.Report.OrigClOrdID.Obj.ToLong();
                Order order = this.Connector.ordersByExtId.TryGetValue<long, Order>(origId);
                // When the original order is not in ordersByExtId, this step is skipped and only
                // the new id is updated.
                if (order != null)
                {
                    order.State = OrderStates.Done;
                    this.Connector.RejectOrder(order, null, false);
                }
                long id = this.Report.ClOrdID.Obj.ToLong();
                this.Connector.UpdateOrderFromExecution(security, id, this.Report);
            }
        }

        /// <summary>
        /// Factory that builds a Security from one SecurityList entry. TickSize falls back to 1
        /// without RoundLot, and TickCost falls back to 1 without MarginRatio. Unlike the
        /// definition builders, no price multiplier is set here.
        /// </summary>
        private sealed class SecurityListContext
        {
            public bool Created;
            public FixConnector Connector;
            public QuickFix.FIX44.SecurityList.NoRelatedSymGroup RelatedSymbol;

            public Security BuildSecurityFromList(string id)
            {
                this.Created = true;
                Security security = new Security {
                    SecurityId = id,
                    Code = FeedMappingExtensions.GetSymbol(this.RelatedSymbol),
                    Exchange = FeedMappingExtensions.GetSecurityExchange(this.RelatedSymbol),
                    Instrument = FeedMappingExtensions.GetSecurityDescription(this.RelatedSymbol),
                    Type = FeedMappingExtensions.GetListSecurityType(this.RelatedSymbol),
                    TickSize = this.RelatedSymbol.IsSetRoundLot() ? this.RelatedSymbol.RoundLot.Obj : new decimal(1),
                    TickCost = this.RelatedSymbol.IsSetMarginRatio() ? this.RelatedSymbol.MarginRatio.Obj : new decimal(1)
                };
                this.Connector.requestedSymbols.Remove(id);
                LoggerHelper.LogDebug(this.Connector, "The security {0} is updated", new object[] { security });
                return security;
            }
        }

        /// <summary>
        /// Factory that rebuilds an Order from an execution report for an id not yet known. The
        /// portfolio comes from the report's Account, and Security must be set before BuildOrder
        /// because its PriceMultiplier scales both the limit price and the trigger price.
        /// </summary>
        private sealed class OrderBuilder
        {
            public bool Created;
            public FixConnector Connector;
            public Security Security;
            public long ExternalId;
            public QuickFix.FIX44.ExecutionReport Report;

            public Order BuildOrder(long id)
            {
                this.Created = true;
                Portfolio portfolio = this.Connector.GetPortfolio(this.Report.Account.Obj);
                Order order = new Order {
                    ExtId = this.ExternalId,
                    Portfolio = portfolio,
                    Security = this.Security,
                    Type = FeedMappingExtensions.GetOrderType(this.Report),
                    Direction = FeedMappingExtensions.GetOrderDirection(this.Report),
                    Price = FeedMappingExtensions.GetOrderPrice(this.Report) * this.Security.PriceMultiplier,
                    QuantityToFill = FeedMappingExtensions.GetOrderQuantity(this.Report),
                    TriggerPrice = FeedMappingExtensions.GetStopPrice(this.Report) * this.Security.PriceMultiplier,
                    ExpiryDate = FeedMappingExtensions.GetExpireTime(this.Report),
                    Comment = FeedMappingExtensions.GetText(this.Report)
                };
                // The OCO group is copied from ComplianceID only when ConnecionType is the enum's
                // default value and the report carries that field. Otherwise it stays unset.
                if (this.Connector.ConnecionType == default(FixConnecionType))
                {
                    if (this.Report.IsSetComplianceID())
                    {
                        order.OCOGroup = this.Report.ComplianceID.Obj;
                    }
                }
                return order;
            }
        }

        /// <summary>
        /// Portfolio factory like PlainPortfolioCreator, except the new portfolio's DepoName is set
        /// to an empty string instead of left null, which changes how PortfolioExchangeFilter
        /// treats it.
        /// </summary>
        private sealed class DepoPortfolioCreator
        {
            public PositionReportContext Host;
            public bool Created;

            public Portfolio CreateDepoPortfolio(string accountId)
            {
                this.Created = true;
                return new Portfolio {
                    AccountID = accountId,
                    DepoName = string.Empty,
                    Currency = Currencies.Undefined
                };
            }
        }

        /// <summary>
        /// Portfolio factory whose new portfolio has only the account id and an undefined currency.
        /// Created records whether it ran.
        /// </summary>
        private sealed class PlainPortfolioCreator
        {
            public bool Created;

            public Portfolio CreatePlainPortfolio(string accountId)
            {
                this.Created = true;
                return new Portfolio {
                    AccountID = accountId,
                    Currency = Currencies.Undefined
                };
            }
        }

        /// <summary>
        /// Tracks one security-definition request: its code, the filter it was made with, the
        /// securities collected for it, and a requested count that starts at 0 until
        /// SetRequestedCount is called.
        /// </summary>
        private sealed class SecurityRequestState
        {
            private string Code;
            private SecurityFilter Filter;
            private List<Security> Securities;
            private int RequestedCount;

            /// <summary>
            /// Both arguments are required. A null code or filter throws ArgumentNullException
            /// before any field is set, and the securities list always starts empty.
            /// </summary>
            public SecurityRequestState(string code, SecurityFilter filter)
            {
                if (code == null)
                {
                    throw new ArgumentNullException(TextResolver.DecodeText(-1887945464));
                }
                if (filter == null)
                {
                    throw new ArgumentNullException(TextResolver.DecodeText(-1887945443));
                }
                this.SetCode(code);
                this.SetFilter(filter);
                this.SetSecurities(new List<Security>());
            }

            public string GetCode() => 
                this.Code;

            private void SetCode(string code)
            {
                this.Code = code;
            }

            public SecurityFilter GetFilter() => 
                this.Filter;

            private void SetFilter(SecurityFilter filter)
            {
                this.Filter = filter;
            }

            public List<Security> GetSecurities() => 
                this.Securities;

            private void SetSecurities(List<Security> securities)
            {
                this.Securities = securities;
            }

            public int GetRequestedCount() => 
                this.RequestedCount;

            public void SetRequestedCount(int count)
            {
                this.RequestedCount = count;
            }

            /// <summary>
            /// Applies the request's own filter to the collected securities, passing the fixed
            /// flags true and false to Filter.
            /// </summary>
            public IEnumerable<Security> FilterSecurities() => 
                this.GetSecurities().Filter(this.GetFilter(), true, false);
        }

        /// <summary>
        /// Routed callback that updates the order whose number is read from the execution report by
        /// GetOrderNumber.
        /// </summary>
        private sealed class ExecutionContext
        {
            public FixConnector Connector;
            public QuickFix.FIX44.ExecutionReport Report;

            public void HandleTrade(Security security)
            {
                this.Connector.UpdateOrderFromExecution(security, FeedMappingExtensions.GetOrderNumber(this.Report), this.Report);
            }
        }

        private sealed class CollateralReportHandler
        {
            public string SecurityKey;
            public FixConnector Connector;
            public QuickFix.FIX44.CollateralReport Report;

            /// <summary>
            /// Finds or creates the position under (report account, SecurityKey) and then derives
            /// it from the collateral report. When the Quantity field is absent the method returns
            /// after the lookup, so a new position can be created without any notification.
            /// </summary>
            public void ApplyCollateral(Security security)
            {
                CollateralPositionFactory factory = new CollateralPositionFactory();
                factory.Parent = this;
                factory.Security = security;
                factory.AccountId = this.Report.Account.Obj;
                factory.Created = false;
                PositionInfo pos = this.Connector.positionsByKey.SafeGet<Tuple<string, string>, PositionInfo>(new Tuple<string, string>(factory.AccountId, this.SecurityKey), new Func<Tuple<string, string>, PositionInfo>(factory.CreateCollateralPosition));
                if (!this.Report.IsSetQuantity())
                {
                    return;
                }
                // The string read here is split on spaces, and its second and third parts are
                // parsed as integers. It must have at least three parts holding integers, or
                // indexing or int.Parse throws.
                string marginReserve = this.Report.GetString(0x35);
                string[] parts = marginReserve.Split(new char[] { ' ' });
                int signOfQtyMin = int.Parse(parts[1]);
                int signOfQtyMax = int.Parse(parts[2]);
                int qtyMin = this.Report.GetInt(0xbba);
                int qtyMax = this.Report.GetInt(0xbbb);
                // If the second part minus the first int tag is positive, that value is the
                // volume; otherwise the volume is the third part plus the second int tag. For
                // example, parts "x 5 0" with tags 2 and 3 give 5 - 2 = 3, so the volume is 3.
                // With "x 1 4" and the same tags, 1 - 2 = -1, so the volume is 4 + 3 = 7.
                int qtyMinSign = signOfQtyMin - qtyMin;
                int qtyMaxSign = signOfQtyMax + qtyMax;
                int currentVolume = qtyMinSign > 0 ? qtyMinSign : qtyMaxSign;
                pos.Position.Volume = currentVolume;
                // Only the average price is scaled by the security's multiplier. The realized P&L
                // is stored as read.
                pos.Position.AveragePrice = this.Report.GetDecimal(0xbbd) * factory.Security.PriceMultiplier;
                pos.Position.RealizedPnL = this.Report.GetDecimal(900);
                this.Connector.NotifyPosition(pos.Position, factory.Created);
            }

            /// <summary>
            /// Creates the PositionInfo for a missing (account, security key) entry, with a start
            /// volume of 0 and the report account's portfolio.
            /// </summary>
            internal sealed class CollateralPositionFactory
            {
                public CollateralReportHandler Parent;
                public string AccountId;
                public bool Created;
                public Security Security;

                public PositionInfo CreateCollateralPosition(Tuple<string, string> key)
                {
                    this.Created = true;
                    Position position = new Position {
                        Portfolio = this.Parent.Connector.GetPortfolio(this.AccountId),
                        Security = this.Security
                    };
                    return new PositionInfo(position, 0, true, true);
                }
            }
        }

        private sealed partial class CollateralState
        {
            /// <summary>
            /// Groups an execution-report context with a completion flag that starts false.
            /// </summary>
            public ExecutionReportContext Context;
            public bool Completed;
        }
    }
}
