using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen;
using Xunit;

namespace Tests.Part001
{
    // Trading side of 001 (issue 20) as far as it loads without WPF. The hub (ChartWindows.TradingCore) loads, but
    // connectors join it only through IConnectionParams, whose ShowConnectionWindow(Window, bool) makes every
    // connection params class fail to load under Mono; TradeCopier holds a WPF Window field. So a broker is joined
    // here with the hub's own ConnectState forwarders, wired as TradingCore.AddConnection wires them.
    public class HubTests
    {
        internal sealed class Broker : IDataFeedConnector
        {
            private int id;
            public readonly List<Order> Cancels = new List<Order>(), Sent = new List<Order>();
            public bool IsSupportedServerOCO => false;
            public bool IsSupportedStopOrders => true;
            public bool IsSupportedTradingFunctions => true;
            public bool IsConnected => true;
            public bool IsSupportedRussianMarket => false;
            public bool IsSupportedAmericanFutures => true;
            public event Action Connected, Disconnected;
            public event Action<IEnumerable<MyTrade>> NewMyTrades;
            public event Action<IEnumerable<Order>> NewOrders;
            public event Action<IEnumerable<Position>> NewPositions, PositionsChanged;
            public event Action<IEnumerable<Portfolio>> NewPortfolios, PortfoliosChanged;
            public event Action<IEnumerable<Security>> NewSecurities;
            public event Action<Order> OrderChanged;
            public event Action<string, Order> OrdersRegisterFailed, OrdersCancelFailed;
            public event Action<MarketDepth> BestBidAskUpdates;
            public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;
            public event Action<IEnumerable<Trade>> NewTrades;
            public event Action<Exception> Error;
            public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;
            public event Action<Security, Exception> RegisterSecurityResult;
            public event Action<News> NewNews;
            public void Connect() { }
            public void Disconnect() { }
            public void CancelOrder(Order o) { lock (Cancels) Cancels.Add(o); o.State = OrderStates.Done; OrderChanged(o); }
            public void RegisterOrder(Order o) { o.Id = "B" + ++id; o.Unfilled = o.QuantityToFill; o.State = OrderStates.Active; lock (Sent) Sent.Add(o); NewOrders(new[] { o }); }
            public void RegisterOrders(IEnumerable<Order> orders) { }
            public void ModifyOrder(Order order, Order neworder) { }
            public void RegisterSecurity(Security security) { }
            public void SearchSecurities(SecurityFilter filter) { }
            public bool MarketDataStreamEnabled { get; set; }
            public IEnumerable<Security> Securities => new Security[0];
            public IEnumerable<Portfolio> Portfolios => new Portfolio[0];
            public IEnumerable<MyTrade> MyTrades => new MyTrade[0];
            public IEnumerable<Order> Orders => new Order[0];
            public IEnumerable<Position> Positions => new Position[0];
            public bool ServerMode { get; set; }
            public IEntityFactory Factory { get; set; }
            public IEnumerable<string> GetRoutes(Security security) => null;
            public IEnumerable<Portfolio> GetPortfolios(Security security) => null;
            public readonly List<Security> Subs = new List<Security>();
            public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes) => Subs.Add(security);
            public void Found(SecurityFilter f, params Security[] s) => SearchSecuritiesResult(f, null, s);
            public void Fill(Order o) { o.Unfilled = 0; o.State = OrderStates.Done; OrderChanged(o); }
            public void Orders2(params Order[] o) => NewOrders(o);
            public void Positions2(bool added, params Position[] p) { if (added) NewPositions(p); else PositionsChanged(p); }
            public void Portfolio2(Portfolio p) => NewPortfolios(new[] { p });
        }

        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static (TradingCore, Broker) Joined(TradingCore joinTo = null)
        {
            // Under Mono the first call into the order sounds fails on AppSession's WPF field; later calls end in
            // PlaySound's own catch.
            try { SyveFen.other.SoundsSettings.OrderPlaced(); } catch (TypeLoadException) { }
            var hub = joinTo ?? new TradingCore();
            var b = new Broker();
            var st = Activator.CreateInstance(typeof(TradingCore).GetNestedType("ConnectState", BindingFlags.NonPublic));
            st.GetType().GetField("owner").SetValue(st, hub);
            st.GetType().GetField("connector").SetValue(st, b);
            void On(string ev, object target, string method)
            {
                var e = typeof(IDataFeedConnector).GetEvent(ev);
                e.AddEventHandler(b, Delegate.CreateDelegate(e.EventHandlerType, target, target.GetType().GetMethod(method, Any)));
            }
            On("NewOrders", hub, "HandleOrders");
            On("OrderChanged", hub, "HandleOrder");
            On("NewPortfolios", st, "ForwardPortfoliosLoaded");
            On("NewPositions", st, "ForwardPositionsLoaded");
            On("PositionsChanged", st, "ForwardPositionsChanged");
            return (hub, b);
        }

        private static bool WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 50 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        private static Order O(Portfolio pf, Security s, OrderTypes type, string oco) =>
            new Order { Portfolio = pf, Security = s, Type = type, Direction = OrderDirections.Buy, QuantityToFill = 1, OCOGroup = oco ?? string.Empty };

        // Hub OCO (the broker has none): one leg filled, the other legs of its group are cancelled, other groups stay.
        [Fact]
        public void OcoLegFilledCancelsTheOtherLeg()
        {
            var (hub, b) = Joined();
            var pf = new Portfolio { AccountID = "A1" };
            b.Portfolio2(pf);
            var s = new Security { Code = "ES" };
            Order tp = O(pf, s, OrderTypes.Limit, "G"), sl = O(pf, s, OrderTypes.Stop, "G"), other = O(pf, s, OrderTypes.Limit, "H");
            foreach (var o in new[] { tp, sl, other }) hub.RegisterOrder(o);
            Assert.All(new[] { tp, sl, other }, o => Assert.Equal(OrderStates.Active, o.State));

            b.Fill(tp);
            Assert.True(WaitFor(() => sl.State == OrderStates.Done));
            Thread.Sleep(100);
            Assert.Equal(new[] { sl }, b.Cancels);
            Assert.Equal(OrderStates.Active, other.State);
        }

        // An order on a grouped portfolio goes out as one child per account (quantity x ratio), each through the
        // connector holding that account; the parent is done only when every child is filled. A group with an
        // unknown account sends nothing.
        [Fact]
        public void GroupOrderSplitPerAccountAndDoneWhenAllFilled()
        {
            var (hub, b) = Joined();
            var (_, b2) = Joined(hub);
            Portfolio a1 = new Portfolio { AccountID = "A1" }, a2 = new Portfolio { AccountID = "A2" };
            b.Portfolio2(a1);
            b2.Portfolio2(a2);
            var s = new Security { Code = "ES", SecurityId = "ES" };
            var ins = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false);
            ins.GetSecurities()[b] = s;
            ins.GetSecurities()[b2] = s;
            hub.SecurityStates[s] = ins;
            var grp = new Portfolio { AccountID = "G" };
            grp.Accounts.AddRange(new[] { new PortfolioGroup { AccountId = "A1", Ratio = 1 }, new PortfolioGroup { AccountId = "A2", Ratio = 3 } });
            var parent = new Order { Portfolio = grp, Security = s, Type = OrderTypes.Limit, QuantityToFill = 2 };
            var sent = new List<Order>();
            b.NewOrders += o => sent.AddRange(o);
            b2.NewOrders += o => sent.AddRange(o);
            hub.RegisterOrder(parent);
            Assert.Equal(new[] { ("A1", 2), ("A2", 6) }, sent.Select(o => (o.Portfolio.AccountID, o.QuantityToFill)));
            Assert.Equal(("A1", "A2"), (b.Sent.Single().Portfolio.AccountID, b2.Sent.Single().Portfolio.AccountID));
            Assert.Equal(OrderStates.Active, parent.State);

            b.Fill(sent[0]);
            Assert.Equal(OrderStates.Active, parent.State);
            var updated = new List<Order>();
            hub.OrderChanged += o => updated.Add(o);
            b2.Fill(sent[1]);
            Assert.Equal(OrderStates.Done, parent.State);
            Assert.Contains(parent, updated);

            grp.Accounts.Add(new PortfolioGroup { AccountId = "A3" });
            sent.Clear();
            hub.RegisterOrder(new Order { Portfolio = grp, Security = s, Type = OrderTypes.Limit, QuantityToFill = 1 });
            Assert.Empty(sent);
        }

        // A placed market order in the same update batch leaves the OCO handling and the order updates in force.
        [Fact]
        public void PlacedMarketOrderInBatchKeepsOcoAndUpdates()
        {
            var (hub, b) = Joined();
            var pf = new Portfolio { AccountID = "A1" };
            b.Portfolio2(pf);
            var s = new Security { Code = "ES" };
            Order tp = O(pf, s, OrderTypes.Limit, "G"), sl = O(pf, s, OrderTypes.Stop, "G"), mkt = O(pf, s, OrderTypes.Market, null);
            hub.RegisterOrder(tp);
            hub.RegisterOrder(sl);
            hub.RegisterOrder(mkt);
            var updated = new List<Order>();
            hub.OrderChanged += o => { lock (updated) updated.Add(o); };
            tp.Unfilled = 0; tp.State = OrderStates.Done;
            b.Orders2(mkt, tp);
            Assert.True(WaitFor(() => sl.State == OrderStates.Done));
            Assert.Contains(mkt, updated);
            Assert.Contains(tp, updated);
        }

        // Positions gathered per account: a new one is raised as new, a later one for the same security as changed,
        // one with no portfolio is dropped from both.
        [Fact]
        public void PositionsGatheredPerAccount()
        {
            var (hub, b) = Joined();
            var pf = new Portfolio { AccountID = "A1" };
            b.Portfolio2(pf);
            var s = new Security { Code = "ES" };
            var added = new List<Position>();
            var changed = new List<Position>();
            hub.NewPositions += p => added.AddRange(p);
            hub.PositionsChanged += p => changed.AddRange(p);
            Position p1 = new Position { Portfolio = pf, Security = s, Volume = 1 }, p2 = new Position { Portfolio = pf, Security = s, Volume = 3 }, orphan = new Position { Security = s };

            b.Positions2(true, p1, orphan);
            b.Positions2(false, p2);
            Assert.Equal(new[] { p1 }, added);
            Assert.Equal(new[] { p2 }, changed);
            Assert.Contains(orphan, hub.Positions);
        }

        // Commission per trade as the hub registers it (CompositeDataFeedConnector.HandleMyTrades): a trade id counts
        // once, a missing commission is the volume times the multiplier, the total starts anew each trading day.
        [Fact]
        public void CommissionPerTradeAndPosition()
        {
            var pf = new Portfolio { AccountID = "A1" };
            var s = new Security { Code = "ES" };
            var ct = new CommissionTracker(pf);
            var pos = new Position { Portfolio = pf, Security = s };
            Assert.Equal(CommissionTracker.OperationResult.Added, ct.UpsertPosition(pos));
            var d = new DateTime(2024, 1, 2, 10, 0, 0);
            MyTrade T(string id, int vol, decimal comm, DateTime t) => new MyTrade { Id = id, Security = s, Volume = vol, Commission = comm, Time = t };

            Assert.Equal(CommissionTracker.OperationResult.Added, ct.RegisterTrade(T("1", 5, 0, d), 2m));
            Assert.Equal(CommissionTracker.OperationResult.None, ct.RegisterTrade(T("1", 5, 0, d), 2m));
            Assert.Equal(CommissionTracker.OperationResult.Added, ct.RegisterTrade(T("2", 1, -3, d), 2m));
            Assert.Equal((-13m, -13m), (pf.Commission, pos.Commission));

            ct.RegisterTrade(T("3", 1, -4, d.AddDays(1)), 2m);
            Assert.Equal((-4m, -4m), (pf.Commission, pos.Commission));
            var pos2 = new Position { Portfolio = pf, Security = s };
            Assert.Equal(CommissionTracker.OperationResult.Modified, ct.UpsertPosition(pos2));
            Assert.Equal(new[] { pos2 }, ct.Positions);
        }

        // Conditional order legs (CompositeConnector.SubmitOrder): fills count across batches, nothing is built
        // until every leg is filled, fills of other orders are ignored. (Legs' prices need AppSession: no spread legs.)
        [Fact]
        public void ConditionalOrderWaitsForEveryLeg()
        {
            var spread = new SpreadCalculator(new SyveFen.Spreads.SpreadSettings { Formula = "" });
            typeof(SpreadCalculator).GetField("bundle", Any).SetValue(spread, new ConfigBundle { Display = new OrderCollection() });
            var agg = new OrderTradeAggregator { targetOrder = new Order { Id = "P", QuantityToFill = 3 }, tradeProvider = spread };
            Order a = new Order { QuantityToFill = 2 }, c = new Order { QuantityToFill = 4 };
            agg.RegisterOrder(a);
            agg.RegisterOrder(c);
            agg.RegisterOrder(a);
            MyTrade F(Order o, int v, decimal p) => new MyTrade { Order = o, Volume = v, Price = p };
            Assert.Null(agg.BuildAggregateTrade(new List<MyTrade> { F(a, 2, 10), F(c, 1, 5), F(new Order(), 3, 1) }));
            Assert.Null(agg.BuildAggregateTrade(new List<MyTrade> { F(c, 2, 5) }));
            var t = agg.BuildAggregateTrade(new List<MyTrade> { new MyTrade { Order = c, Volume = 1, Price = 5, Time = new DateTime(2024, 1, 2) } });
            Assert.Equal(("P", 3, new DateTime(2024, 1, 2)), (t.Id, t.Volume, t.Time));
        }

        // Trades grouped into one batch (as SyveFen.Instrument feeds them): a run closes when the quote it hit moves or
        // the trade direction turns; the batch is previous quotes, prints, new quotes under one BigTradeId.
        [Fact]
        public void TradesAggregatedIntoBatches()
        {
            var agg = new TradeAggregator(1, "HubTestsFeed");
            var batches = new List<List<Tick>>();
            agg.AddTickListener(batches.Add);
            void M(MarketDataType type, decimal price, int vol, TradeDirection dir = TradeDirection.Between) =>
                agg.OnMarketData(new UniversalMarketData { Type = type, Price = price, Volume = vol, Direction = dir });
            string B(int i) => string.Join(" ", batches[i].Select(t => $"{t.ObvenoMarketData.Type}:{t.ObvenoMarketData.Price}x{t.ObvenoMarketData.Volume}"));

            M(MarketDataType.Ask, 101, 150);
            M(MarketDataType.Bid, 100, 200);
            M(MarketDataType.Trade, 101, 2, TradeDirection.Buy);
            M(MarketDataType.Trade, 101, 3, TradeDirection.Buy);
            M(MarketDataType.Bid, 100, 190);
            Assert.Empty(batches);
            M(MarketDataType.Ask, 102, 40);
            Assert.Equal("PrevAsk:101x150 PrevBid:100x190 PrintBuy:101x2 PrintBuy:101x3 NewAsk:102x40 NewBid:100x190", B(0));

            M(MarketDataType.Trade, 102, 1, TradeDirection.Buy);
            M(MarketDataType.Trade, 100, 4, TradeDirection.Sell);
            Assert.Equal("PrevAsk:102x40 PrevBid:100x190 PrintBuy:102x1 NewAsk:102x0 NewBid:100x190", B(1));
            Assert.All(batches[1], t => Assert.NotEqual(batches[0][0].ObvenoMarketData.BigTradeId, t.ObvenoMarketData.BigTradeId));
            Assert.Single(batches[0].Select(t => t.ObvenoMarketData.BigTradeId).Distinct());
        }

        private static OBVENOMarketDepthEventArgs L(MarketDataType side, int price, int volume) =>
            new OBVENOMarketDepthEventArgs { type = side, price = price, Volume = volume };

        [Fact]
        public void DomBookFromDepthUpdates()
        {
            var dom = new DomManager();
            dom.CalculateDepth(new[] { L(MarketDataType.Bid, 100, 5), L(MarketDataType.Bid, 99, 3), L(MarketDataType.Ask, 101, 2), L(MarketDataType.Ask, 102, 4) });
            Assert.Equal((100, 101, 99, 102), (dom.BestBidPrice, dom.BestAskPrice, dom.MinBidPrice, dom.MaxAskPrice));
            Assert.Equal((8, 6, 2, 2, 5), (dom.CumBidsVolume, dom.CumAsksVolume, dom.BidsLevelsCount, dom.AsksLevelsCount, dom.MaxDepthVolume));

            // Zero volume deletes a level; a price quoted on the other side leaves its old side.
            dom.CalculateDepth(new[] { L(MarketDataType.Bid, 100, 0), L(MarketDataType.Bid, 101, 7) });
            Assert.Equal(new[] { 101, 99 }, dom.GetBidRow.Select(x => x.price).OrderByDescending(x => x));
            Assert.Equal(new[] { 102 }, dom.GetAskRow.Select(x => x.price));
            Assert.Equal((101, 102, 7, 10), (dom.BestBidPrice, dom.BestAskPrice, dom.MaxDepthVolume, dom.CumBidsVolume));
        }
            // A trade ahead of its position (as HandleMyTrades and UpdatePositions call the tracker; HandleMyTrades itself
        // needs WPF): counted on the portfolio at once and on the position when it arrives; a repeat of its id is not.
        [Fact]
        public void CommissionOfTradeBeforeItsPosition()
        {
            var pf = new Portfolio { AccountID = "A1" };
            var s = new Security();
            var ct = new CommissionTracker(pf);
            MyTrade T() => new MyTrade { Id = "1", Security = s, Volume = 1, Commission = -3, Time = new DateTime(2024, 1, 2) };
            Assert.Equal(CommissionTracker.OperationResult.Added, ct.RegisterTrade(T(), 1m));
            Assert.Equal(CommissionTracker.OperationResult.None, ct.RegisterTrade(T(), 1m));
            var pos = new Position { Portfolio = pf, Security = s };
            ct.UpsertPosition(pos);
            Assert.Equal((-3m, -3m), (pf.Commission, pos.Commission));
        }

        private static SpreadCalculator Spread()
        {
            var spread = new SpreadCalculator(new SyveFen.Spreads.SpreadSettings { Formula = "" }) { TickSize = 1 };
            typeof(SpreadCalculator).GetField("bundle", Any).SetValue(spread, new ConfigBundle { Display = new OrderCollection() });
            return spread;
        }

        // A spread's net position per account is raised and kept once, however often it is rebuilt.
        [Fact]
        public void SpreadNetPositionKeptOncePerAccount()
        {
            var (hub, b) = Joined();
            var pf = new Portfolio { AccountID = "A1" };
            b.Portfolio2(pf);
            var added = new List<Position>();
            hub.NewPositions += p => added.AddRange(p);
            var spread = Spread();
            hub.RegisterInstrument(spread);
            hub.RegisterInstrument(spread);
            b.Positions2(true, new Position { Portfolio = pf, Security = new Security(), Volume = 2 });
            var net = hub.FindSecurityByInstrument(spread);
            Assert.Single(added, p => p.Security == net);
            Assert.Single(hub.Positions, p => p.Security == net);
        }

        // A joined broker with portfolio A1 and a spread registered with the hub, with its net security.
        private static (TradingCore, Broker, Portfolio, SpreadCalculator, Security) SpreadJoined()
        {
            var (hub, b) = Joined();
            var pf = new Portfolio { AccountID = "A1" };
            b.Portfolio2(pf);
            var spread = Spread();
            hub.RegisterInstrument(spread);
            return (hub, b, pf, spread, hub.FindSecurityByInstrument(spread));
        }

        // Orders on a spread are held by the hub and go out as market orders once the spread's price reaches them
        // (buy stop on the short price, sell stop on the long price); a sent one is not sent again.
        [Fact]
        public void SpreadStopOrdersSentWhenPriceReached()
        {
            var (hub, b, pf, spread, net) = SpreadJoined();
            Order buy = new Order { Portfolio = pf, Security = net, Type = OrderTypes.Stop, Direction = OrderDirections.Buy, QuantityToFill = 1, TriggerPrice = 10 },
                sell = new Order { Portfolio = pf, Security = net, Type = OrderTypes.Stop, Direction = OrderDirections.Sell, QuantityToFill = 1, TriggerPrice = 5 };
            hub.NewOrders += o => { };
            hub.RegisterOrder(buy);
            hub.RegisterOrder(sell);
            var prices = (Action<int, int>)typeof(SpreadCalculator).GetField("priceListeners", Any).GetValue(spread);
            void Price(int shortP, int longP) { spread.LastShortPrice = shortP; spread.LastLongPrice = longP; prices(shortP, longP); }

            Price(9, 11);
            Assert.Equal((OrderTypes.Stop, OrderTypes.Stop), (buy.Type, sell.Type));
            Price(10, 11);
            Assert.Equal((OrderTypes.Market, OrderTypes.Stop, OrderStates.Active), (buy.Type, sell.Type, sell.State));
            var updated = new List<Order>();
            hub.OrderChanged += o => updated.Add(o);
            Price(12, 12);
            Assert.DoesNotContain(buy, updated);
        }

        // A hub search on a portfolio's connector: another search's result on that connector passes by; its own result
        // is raised and its one security subscribed.
        [Fact]
        public void SearchThroughPortfolioConnector()
        {
            var (hub, b) = Joined();
            var pf = new Portfolio { AccountID = "A1" };
            b.Portfolio2(pf);
            var got = new List<SecurityFilter>();
            hub.SearchSecuritiesResult += (f, e, s) => got.Add(f);
            SecurityFilter mine = new SecurityFilter { Code = "ES" }, other = new SecurityFilter { Code = "NQ" };
            hub.SearchSecurities(mine, pf);
            b.Found(other, new Security { Code = "NQ" });
            var es = new Security { Code = "ES" };
            b.Found(mine, es);
            Assert.Equal(new[] { mine }, got);
            Assert.Equal(new[] { es }, b.Subs);
        }

        // An OCO leg held by the hub and moved locally (ChangeOrderPrice) still cancels its other leg when it is done.
        [Fact]
        public void LocallyModifiedOcoLegStillCancelsTheOther()
        {
            var (hub, b, pf, spread, net) = SpreadJoined();
            Order stop = O(pf, net, OrderTypes.Stop, "G"), limit = O(pf, net, OrderTypes.Limit, "G");
            stop.TriggerPrice = 10;
            hub.NewOrders += o => { };
            hub.RegisterOrder(stop);
            hub.RegisterOrder(limit);
            hub.ChangeOrderPrice(stop, 12);
            Assert.Equal(12m, stop.TriggerPrice);
            stop.State = OrderStates.Done;
            b.Orders2(stop);
            Assert.True(WaitFor(() => limit.State == OrderStates.Done));
        }
    }
}
