using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using OBVENO.SmartCOMConnector;
using SmartCOM3Lib;
using SyveFen;
using Xunit;

namespace Tests.Part001
{
    // Trading side of 001 as far as it loads without WPF. The hub (ChartWindows.TradingCore) loads, but
    // TradingCore.AddConnection takes an IConnectionParams, whose ShowConnectionWindow(Window, bool) makes every
    // connection params class fail to load under Mono, and TradeCopier holds a WPF Window field. So 013's SmartCOM
    // connector on its stand-in is joined with the hub's own ConnectState forwarders and handlers, subscribed as
    // AddConnection subscribes them (the class is private to the hub, hence reflection); left out are the connect and
    // disconnect handlers, which work on the IConnectionParams, and AddConnection's own lambdas.
    public class HubTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static int logins;

        internal static (TradingCore, SmartCOMConnector, Portfolio, Security) Joined(TradingCore joinTo = null)
        {
            // Under Mono the first call into the order sounds fails on AppSession's WPF field; later calls end in
            // PlaySound's own catch.
            try { SyveFen.other.SoundsSettings.OrderPlaced(); } catch (TypeLoadException) { }
            var login = "hub" + Interlocked.Increment(ref logins);
            StServer.AddPortfolio(login, "pw", "BP" + login, "FORTS", 100000);
            StServer.AddSymbol(new StServer.Instrument { Symbol = "RTS_" + login, ShortName = "RI" + login, SecClass = "FUT", Market = "FORTS", PriceStep = 1, StepPrice = 1 });
            var hub = joinTo ?? new TradingCore();
            var c = new SmartCOMConnector { Address = "127.0.0.1", Login = login, Password = "pw" };
            var st = Activator.CreateInstance(typeof(TradingCore).GetNestedType("ConnectState", BindingFlags.NonPublic));
            st.GetType().GetField("owner").SetValue(st, hub);
            st.GetType().GetField("connector").SetValue(st, c);
            void On(string ev, object target, string method)
            {
                var e = typeof(IDataFeedConnector).GetEvent(ev);
                e.AddEventHandler(c, Delegate.CreateDelegate(e.EventHandlerType, target, target.GetType().GetMethod(method, Any)));
            }
            On("OrdersRegisterFailed", hub, "RemoveRejectedOrder");
            On("OrdersCancelFailed", hub, "RemoveCanceledOrder");
            On("NewMyTrades", st, "ForwardMyTrades");
            On("NewOrders", hub, "HandleOrders");
            On("OrderChanged", hub, "HandleOrder");
            On("NewPortfolios", st, "ForwardPortfoliosLoaded");
            On("PortfoliosChanged", st, "ForwardPortfoliosChanged");
            On("NewPositions", st, "ForwardPositionsLoaded");
            On("PositionsChanged", st, "ForwardPositionsChanged");
            On("NewSecurities", st, "ForwardSecurities");
            On("BestBidAskUpdates", hub, "HandleMarketDepth");
            On("MarketDepthsUpdate", hub, "HandleMarketDepths");
            On("Error", st, "OnError");
            c.Connect();
            Assert.True(WaitFor(() => c.Portfolios.Any() && c.Securities.Any(x => x.Code == "RI" + login)));
            return (hub, c, c.Portfolios.Single(), c.Securities.Single(x => x.Code == "RI" + login));
        }

        private static bool WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        // Built as the order ticket builds them, without an ExtId: the connector gives each its own.
        private static Order O(Portfolio pf, Security s, OrderTypes type, OrderDirections d, decimal price, string oco) =>
            new Order { Portfolio = pf, Security = s, Type = type, Direction = d, Price = price, TriggerPrice = price, QuantityToFill = 1, OCOGroup = oco ?? string.Empty };

        // Hub OCO (SmartCOM has none): one leg filled, the other legs of its group are cancelled, other groups stay.
        [Fact]
        public void OcoLegFilledCancelsTheOtherLeg()
        {
            var (hub, c, pf, s) = Joined();
            StServer.SetBidAsk(s.SecurityId, 100, 5, 101, 5);
            Order tp = O(pf, s, OrderTypes.Limit, OrderDirections.Sell, 105, "G"), sl = O(pf, s, OrderTypes.Stop, OrderDirections.Sell, 95, "G"),
                other = O(pf, s, OrderTypes.Limit, OrderDirections.Sell, 106, "H");
            foreach (var o in new[] { tp, sl, other }) hub.RegisterOrder(o);
            Assert.True(WaitFor(() => new[] { tp, sl, other }.All(o => o.State == OrderStates.Active)));

            StServer.SetBidAsk(s.SecurityId, 105, 5, 106, 5);
            Assert.True(WaitFor(() => tp.State == OrderStates.Done && sl.State == OrderStates.Done));
            Thread.Sleep(100);
            Assert.Equal((0, 1), (tp.Unfilled, sl.Unfilled));
            Assert.Equal(OrderStates.Active, other.State);
        }

        // An order on a grouped portfolio goes out as one child per account (quantity x ratio), each through the
        // connector holding that account; the parent is done only when every child is filled. A group with an
        // unknown account sends nothing, and an order on an account no connection holds is refused.
        [Fact]
        public void GroupOrderSplitPerAccountAndDoneWhenAllFilled()
        {
            var (hub, c1, a1, s1) = Joined();
            var (_, c2, a2, s2) = Joined(hub);
            var ins = new Instrument2("RI", "RIZ4", 0, 1, 2, "RI", DateTime.MinValue, false);
            ins.GetSecurities()[c1] = s1;
            ins.GetSecurities()[c2] = s2;
            hub.SecurityStates[s1] = ins;
            var grp = new Portfolio { AccountID = "G" };
            grp.Accounts.AddRange(new[] { new PortfolioGroup { AccountId = a1.AccountID, Ratio = 1 }, new PortfolioGroup { AccountId = a2.AccountID, Ratio = 3 } });
            var parent = O(grp, s1, OrderTypes.Limit, OrderDirections.Buy, 100, null);
            parent.QuantityToFill = 2;
            hub.RegisterOrder(parent);
            Assert.True(WaitFor(() => c1.Orders.Any() && c2.Orders.Any()));
            var sent = c1.Orders.Concat(c2.Orders).ToList();
            Assert.Equal(new[] { (a1, s1, 2), (a2, s2, 6) }, sent.Select(o => (o.Portfolio, o.Security, o.QuantityToFill)));
            Assert.Equal(OrderStates.Active, parent.State);

            StServer.SetBidAsk(s1.SecurityId, 99, 10, 100, 10);
            Assert.True(WaitFor(() => sent[0].State == OrderStates.Done));
            Assert.Equal(OrderStates.Active, parent.State);
            StServer.SetBidAsk(s2.SecurityId, 99, 10, 100, 10);
            Assert.True(WaitFor(() => parent.State == OrderStates.Done));

            grp.Accounts.Add(new PortfolioGroup { AccountId = "A3" });
            hub.RegisterOrder(O(grp, s1, OrderTypes.Limit, OrderDirections.Buy, 100, null));
            Thread.Sleep(200);
            Assert.Equal(2, c1.Orders.Concat(c2.Orders).Count());

            var refused = new List<Order>();
            hub.OrdersRegisterFailed += (m, o) => refused.Add(o);
            var stray = O(new Portfolio { AccountID = "A4" }, s1, OrderTypes.Limit, OrderDirections.Buy, 100, null);
            hub.RegisterOrder(stray);
            Assert.Equal(new[] { stray }, refused);
        }

        // A cancel the connector throws on (019's IB reads the order id as a number; an order it never sent has none) is
        // reported as failed, and a second cancel of it reaches the connector again. The hub learns IB's account as Joined does.
        [Fact]
        public void CancelThrownByConnectorReportedAndRetried()
        {
            IBApi.Tws.At(17111).Accounts["DU100001"] = 100000;
            var ib = new IBConnector.IBConnector { Port = 17111, ClientId = 1 };
            var hub = new TradingCore();
            var st = Activator.CreateInstance(typeof(TradingCore).GetNestedType("ConnectState", BindingFlags.NonPublic));
            st.GetType().GetField("owner").SetValue(st, hub);
            st.GetType().GetField("connector").SetValue(st, ib);
            var e = typeof(IDataFeedConnector).GetEvent("NewPortfolios");
            e.AddEventHandler(ib, Delegate.CreateDelegate(e.EventHandlerType, st, st.GetType().GetMethod("ForwardPortfoliosLoaded", Any)));
            ib.Connect();
            Assert.True(WaitFor(() => ib.IsConnected && ib.Portfolios.Any(p => hub.FindConnector(p) == ib)));
            var failed = new List<Order>();
            hub.OrdersCancelFailed += (m, o) => failed.Add(o);
            var order = new Order { Portfolio = ib.Portfolios.First(p => hub.FindConnector(p) == ib), State = OrderStates.Active };
            hub.CancelOrder(order);
            hub.CancelOrder(order);
            Assert.Equal(new[] { order, order }, failed);
        }

        // Positions gathered per account: the first one for a security is raised as new, a later one as changed.
        [Fact]
        public void PositionsGatheredPerAccount()
        {
            var (hub, c, pf, s) = Joined();
            var added = new List<Position>();
            var changed = new List<Position>();
            hub.NewPositions += p => { lock (added) added.AddRange(p); };
            hub.PositionsChanged += p => { lock (changed) changed.AddRange(p); };
            StServer.SetBidAsk(s.SecurityId, 99, 10, 100, 10);
            hub.RegisterOrder(O(pf, s, OrderTypes.Market, OrderDirections.Buy, 0, null));
            Assert.True(WaitFor(() => { lock (added) return added.Any(p => p.Volume == 1); }));
            hub.RegisterOrder(O(pf, s, OrderTypes.Market, OrderDirections.Buy, 0, null));
            Assert.True(WaitFor(() => { lock (changed) return changed.Any(p => p.Volume == 2); }));
            lock (added) lock (changed)
                Assert.Equal(new[] { (pf, s) }, added.Concat(changed).Select(p => (p.Portfolio, p.Security)).Distinct());
            Assert.Single(hub.Positions, p => p.Security == s);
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
            // A second security's position starts the next day anew too, though that day's first trade is not its own.
            var posB = new Position { Portfolio = pf, Security = new Security { Code = "NQ" } };
            ct.UpsertPosition(posB);
            ct.RegisterTrade(new MyTrade { Id = "4", Security = posB.Security, Volume = 1, Commission = -2, Time = d }, 2m);

            ct.RegisterTrade(T("3", 1, -4, d.AddDays(1)), 2m);
            Assert.Equal((-4m, -4m, 0m), (pf.Commission, pos.Commission, posB.Commission));
            var pos2 = new Position { Portfolio = pf, Security = s };
            Assert.Equal(CommissionTracker.OperationResult.Modified, ct.UpsertPosition(pos2));
            Assert.Equal(new[] { posB, pos2 }, ct.Positions);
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

            // The Sell trade that broke the run opens the next one as a Sell, so a Buy after it closes it.
            M(MarketDataType.Trade, 102, 1, TradeDirection.Buy);
            Assert.Equal("PrevAsk:102x0 PrevBid:100x190 PrintSell:100x4 NewBid:100x90 NewAsk:102x0", B(2));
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

            // A bid above the best ask drops the crossed ask and stays; a side emptied shows no best or worst price.
            dom.CalculateDepth(new[] { L(MarketDataType.Bid, 103, 4) });
            Assert.Equal(new[] { 103, 101, 99 }, dom.GetBidRow.Select(x => x.price).OrderByDescending(x => x));
            Assert.Empty(dom.GetAskRow);
            dom.CalculateDepth(new[] { L(MarketDataType.Bid, 103, 0), L(MarketDataType.Bid, 101, 0), L(MarketDataType.Bid, 99, 0) });
            Assert.Equal((0, 0, 0, 0), (dom.BestBidPrice, dom.MinBidPrice, dom.BestAskPrice, dom.MaxAskPrice));
        }
        // A trade ahead of its position (as HandleMyTrades and UpdatePositions call the tracker; HandleMyTrades itself
        // needs WPF): counted on the portfolio at once and on the position when it arrives.
        [Fact]
        public void CommissionOfTradeBeforeItsPosition()
        {
            var pf = new Portfolio { AccountID = "A1" };
            var s = new Security();
            var ct = new CommissionTracker(pf);
            ct.RegisterTrade(new MyTrade { Id = "1", Security = s, Volume = 1, Commission = -3, Time = new DateTime(2024, 1, 2) }, 1m);
            var pos = new Position { Portfolio = pf, Security = s };
            ct.UpsertPosition(pos);
            Assert.Equal((-3m, -3m), (pf.Commission, pos.Commission));
        }
    }
}
