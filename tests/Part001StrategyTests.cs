using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using OBVENO.Types;
using SyveFen.Spreads;
using Xunit;

namespace Tests.Part001
{
    // Strategies and spreads through the hub (ChartWindows.TradingCore) as the chart window joins them, with 013's
    // SmartCOM connector on its stand-in joined as HubTests.Joined does.
    public class Part001StrategyTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static bool WaitFor(Func<bool> done)
        {
            for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        // A strategy chosen on a chart (StrategyAddHandler: connector set, added; the StrategyBox selection binds it):
        // announced, bound, listed; its entry goes out through the hub; "no strategy" unbinds it. (Fills and positions
        // can't reach it here: the hub's HandleMyTrades and ForwardPositionOrder need types that don't load under Mono.)
        [Fact]
        public void StrategyBoundStartedRoutedAndStopped()
        {
            var (hub, c, pf, sec) = HubTests.Joined();
            var s = new StopProfit { Security = sec, Portfolio = pf };
            IStrategy added = null, bound = null;
            hub.AddStrategyHandler(x => added = x);
            hub.AddStrategyContextHandler((x, y, z) => bound = x == sec && y == pf ? z : null);
            s.SetConnector(hub);
            hub.AddStrategy(s);
            hub.BindStrategy(sec, pf, s);
            Assert.Equal(new IStrategy[] { s, s, s }, new[] { added, bound, hub.GetBoundStrategy(sec, pf) });
            Assert.Equal(new IStrategy[] { s }, hub.GetStrategiesForSecurity(sec, pf));
            Assert.Empty(hub.GetStrategiesForSecurity(new Security(), pf));

            var started = false;
            s.Activated += () => started = true;
            var entry = new Order { Portfolio = pf, Security = sec, Type = OrderTypes.Market, Direction = OrderDirections.Buy, QuantityToFill = 1 };
            s.CallOpenOrder(entry);
            Assert.True(started);
            Assert.True(WaitFor(() => entry.State == OrderStates.Active && c.Orders.Contains(entry)));
            Assert.Equal(new[] { entry }, s.Orders);

            s.Deactivate();
            hub.BindStrategy(sec, pf, null);
            Assert.Null(hub.GetBoundStrategy(sec, pf));
        }

        // A one-leg spread ("2*leg", the key as a resolved formula holds it) priced from its leg's book and trades,
        // registered with the hub (as a spread chart does): its prices reach the hub's best bid/ask and trades for the
        // spread's security, where a strategy bound to it reads them; a market order on it goes out as leg orders.
        // The formula's symbols resolve from AppSession.Instruments, and AppSession can't load under Mono (WPF fields),
        // so the resolved leg is set into the spread; everything after goes through its public calls.
        [Fact]
        public void SpreadPricedFromLegsRoutedAsLegOrders()
        {
            var (hub, c, pf, legSec) = HubTests.Joined();
            var leg = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false) { TickSize = 0.25, IsLoaded = true };
            leg.GetSecurities().Add(c, legSec);
            var spread = new SpreadCalculator(new SpreadSettings { Formula = "2*$", Type = (SpreadSettings.SpreadType)1 });
            typeof(SpreadCalculator).GetField("symbolsResolved", Any).SetValue(spread, true);
            ((Dictionary<string, Instrument2>)typeof(SpreadCalculator).GetField("instruments", Any).GetValue(spread)).Add("$", leg);
            var ok = new ManualResetEventSlim();
            spread.AddResultListener((r, c) => { if (r) ok.Set(); });
            spread.StartCalculation();
            Assert.True(ok.Wait(3000));
            Assert.True(hub.RegisterInstrument(spread));
            var net = hub.FindSecurityByInstrument(spread);
            var s = new StopProfit { Security = net, Portfolio = pf };
            s.SetConnector(hub);
            var trades = new List<Trade>();
            hub.NewTrades += t => trades.AddRange(t);
            // The chart's first bars coarsen the auto tick (1 -> 10) after the spread was registered.
            spread.ChangeTickSize(5000);

            leg.ProcessMarketDepth(new MarketDepth { Type = MarketDataType.Bid, Price = 100m, Volume = 1, Time = DateTime.Now });
            leg.ProcessMarketDepth(new MarketDepth { Type = MarketDataType.Ask, Price = 105m, Volume = 1, Time = DateTime.Now });
            Assert.Equal((200m, 210m), (s.BestBid.Price, s.BestAsk.Price));
            leg.ApplyTicks(new List<Tick> { new Tick(DateTime.Now, 402, 1) { Direction = TradeDirection.Buy, PrevBid = new MarketData { Price = 400 }, PrevAsk = new MarketData { Price = 402 }, NewBidOrAsk = new MarketData { Price = 403 } } });
            Assert.Contains(trades, t => t.Security == net && t.Price >= 200);

            hub.NewOrders += o => { };
            hub.RegisterOrder(new Order { Portfolio = pf, Security = net, Type = OrderTypes.Market, Direction = OrderDirections.Sell, QuantityToFill = 3 });
            Assert.True(WaitFor(() => c.Orders.Any()));
            var legOrder = Assert.Single(c.Orders);
            Assert.Equal((legSec, OrderDirections.Sell, 6), (legOrder.Security, legOrder.Direction, legOrder.QuantityToFill));
        }
    }
}
