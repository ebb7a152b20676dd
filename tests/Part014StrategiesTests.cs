using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using Xunit;

namespace Tests.Part014
{
	/// <summary>Stand-in broker on the connector core: orders go active at once, cancel to Done, fills on demand.</summary>
	public sealed class TestBroker : BaseConnector<object, string, string>, IDataFeedConnector
	{
		public readonly List<Order> Sent = new List<Order>();
		public override bool IsSupportedServerOCO => true;
		public override bool IsSupportedStopOrders => true;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => false;
		public override bool IsSupportedAmericanFutures => true;

		public Security AddSecurity(string code, decimal tick)
		{
			Security result = null;
			ProcessSecurity<object>(code, code, null, (d, n, s) => { s.Code = code; s.TickSize = tick; result = s; });
			return result;
		}

		// As the program's hub does, ids are given before the order reaches the core.
		public new void RegisterOrder(Order o) { o.ExtId = IdGenerator.GetLong(); base.RegisterOrder(o); }
		public new void ModifyOrder(Order o, Order n) { n.ExtId = IdGenerator.GetLong(); base.ModifyOrder(o, n); }

		protected override void OnRegisterOrder(Order o) { lock (Sent) Sent.Add(o); ProcessOrder<object>(o.ExtId, null, (d, x) => x.State = OrderStates.Active); }
		protected override void OnModifyOrder(Order o, Order n) { OnCancelOrder(o, 0); OnRegisterOrder(n); }
		protected override void OnCancelOrder(Order o, long id) => ProcessOrder<object>(o.ExtId, null, (d, x) => x.State = OrderStates.Done);

		public void Fill(Order o, decimal price)
		{
			ProcessOrder<object>(o.ExtId, null, (d, x) => { x.Unfilled = 0; x.State = OrderStates.Done; });
			ProcessMyTrade<object>(o.ExtId, "T" + o.ExtId, null, (d, t) => { t.Price = price; t.Volume = o.QuantityToFill; });
		}

		public void Quote(Security s, decimal bid, decimal ask)
		{
			ProcessBestBidAsk(s, DateTime.Now, MarketDataType.Ask, ask, 1, null);
			ProcessBestBidAsk(s, DateTime.Now, MarketDataType.Bid, bid, 1, null);
		}

		public void Depth(string code) => ProcessMarketDepths(code, s => new[] { new MarketDepth { Security = s, Type = MarketDataType.Bid } });

		public Order[] Working(OrderTypes type) { lock (Sent) return Sent.Where(o => o.State == OrderStates.Active && o.Type == type).ToArray(); }

		public static Order Enter(TestBroker b, CustomStrategies.BaseATMStrategy s, OrderDirections side, decimal price)
		{
			var o = new Order { Security = s.Security, Portfolio = s.Portfolio, Type = OrderTypes.Market, Direction = side, QuantityToFill = 1, Unfilled = 1 };
			s.CallOpenOrder(o);
			b.Fill(o, price);
			return o;
		}

		public static TestBroker Attach(CustomStrategies.BaseATMStrategy s)
		{
			var b = new TestBroker();
			s.Security = b.AddSecurity("ES", 0.25m);
			s.Portfolio = new Portfolio { AccountID = "A1" };
			s.SetConnector(b);
			return b;
		}

		public static bool WaitFor(Func<bool> done)
		{
			for (var i = 0; i < 50 && !done(); i++) Thread.Sleep(100);
			return done();
		}

		protected override void OnProcess(object message) { }
		protected override void OnDisconnect() { }
		protected override void OnSearchSecurities(SecurityFilter filter) { }
		protected override void OnSearchSecurities(string securityId) { }
		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes) { }
		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes) { }
	}

	public class StrategiesTests
	{
		[Fact]
		public void StopProfitBracketsEntryAndCancelsOtherLegOnFill()
		{
			var s = new StopProfit();
			var b = TestBroker.Attach(s);
			TestBroker.Enter(b, s, OrderDirections.Buy, 100m);

			var stop = b.Working(OrderTypes.Stop).Single();
			var target = b.Working(OrderTypes.Limit).Single();
			Assert.Equal((OrderDirections.Sell, 97.5m, 1), (stop.Direction, stop.TriggerPrice, stop.QuantityToFill));
			Assert.Equal((OrderDirections.Sell, 102.5m), (target.Direction, target.Price));

			b.Fill(target, 102.5m);
			Assert.Equal(0, s.CurrentPosition);
			Assert.True(stop.Canceled);
			Assert.Empty(b.Working(OrderTypes.Stop));
		}

		[Fact]
		public void StopProfitShortSideUserMoveAndStopFill()
		{
			var s = new StopProfit();
			var b = TestBroker.Attach(s);
			TestBroker.Enter(b, s, OrderDirections.Sell, 100m);
			var stop = b.Working(OrderTypes.Stop).Single();
			var target = b.Working(OrderTypes.Limit).Single();
			Assert.Equal((OrderDirections.Buy, 102.5m), (stop.Direction, stop.TriggerPrice));
			Assert.Equal(97.5m, target.Price);

			// A user edit of the stop replaces it: the old one is canceled before the new goes out.
			s.CallModifyOrder(stop, new Order { TriggerPrice = 101m });
			Assert.True(stop.Canceled);
			var moved = b.Working(OrderTypes.Stop).Single();
			Assert.Equal(101m, moved.TriggerPrice);
			Assert.Same(target, b.Working(OrderTypes.Limit).Single());

			b.Fill(moved, 101m);
			Assert.True(target.Canceled);
		}

		[Fact]
		public void BreakevenMovesStopOnceProfitReached()
		{
			var s = new StopProfitBreakeven { Breakeven = 5, BreakevenOffset = 1 };
			var b = TestBroker.Attach(s);
			TestBroker.Enter(b, s, OrderDirections.Buy, 100m);
			b.Quote(s.Security, 101m, 101.25m);
			Assert.Equal(97.5m, b.Working(OrderTypes.Stop).Single().TriggerPrice);

			b.Quote(s.Security, 101.25m, 101.5m);
			Assert.Equal(100.25m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
			var sent = b.Sent.Count;
			b.Quote(s.Security, 101.5m, 101.75m);
			Assert.Equal(sent, b.Sent.Count);
		}

		[Fact]
		public void TrailingMovesStopByWholeSteps()
		{
			var s = new StopProfitTrailing { TrailingStop = 10, TrailingStep = 5, ProfitTarget = 40 };
			var b = TestBroker.Attach(s);
			TestBroker.Enter(b, s, OrderDirections.Buy, 100m);
			b.Quote(s.Security, 102.5m, 102.75m);
			Assert.Equal(100m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
			b.Quote(s.Security, 103m, 103.25m);
			Assert.Equal(100m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
			b.Quote(s.Security, 104m, 104.25m);
			Assert.Equal(101.5m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
			b.Quote(s.Security, 101m, 101.25m);
			Assert.Equal(101.5m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
			Assert.Single(b.Working(OrderTypes.Limit));
		}

		[Fact]
		public void DeactivateCancelsBracketOnlyWhenSet()
		{
			var s = new StopProfit();
			var b = TestBroker.Attach(s);
			TestBroker.Enter(b, s, OrderDirections.Buy, 100m);
			s.CancelOrdersAtDeactivating = false;
			s.Deactivate();
			Assert.Equal(2, b.Working(OrderTypes.Stop).Length + b.Working(OrderTypes.Limit).Length);
			s.CancelOrdersAtDeactivating = true;
			s.Deactivate();
			Assert.Empty(b.Working(OrderTypes.Stop).Concat(b.Working(OrderTypes.Limit)));
		}

		[Fact]
		public void NewsStrategyPlacesOcoPairAtItsTime()
		{
			var now = DateTime.Now.AddSeconds(1);
			var s = new NewsStrategy { IsEnabled = true, StartTime = new TimeSpan(now.Hour, now.Minute, now.Second), Offset = 10, Slippage = 5, Volume = 2 };
			var b = TestBroker.Attach(s);
			b.Quote(s.Security, 100m, 100.5m);
			b.Depth("ES");
			Assert.Empty(b.Sent);

			Assert.True(TestBroker.WaitFor(() => b.Sent.Count == 2));
			var buy = b.Sent.Single(o => o.Direction == OrderDirections.Buy);
			var sell = b.Sent.Single(o => o.Direction == OrderDirections.Sell);
			Assert.Equal((OrderTypes.StopLimit, 102.75m, 104m, 2), (buy.Type, buy.TriggerPrice, buy.Price, buy.QuantityToFill));
			Assert.Equal((OrderTypes.StopLimit, 97.75m, 96.5m), (sell.Type, sell.TriggerPrice, sell.Price));
			Assert.False(string.IsNullOrEmpty(buy.OCOGroup));
			Assert.Equal(buy.OCOGroup, sell.OCOGroup);
		}

		[Fact]
		public void ManagerLoadsPluginsAndRoundTripsJson()
		{
			var dir = Path.Combine(Path.GetTempPath(), "p014_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				File.Copy(typeof(StopProfit).Assembly.Location, Path.Combine(dir, "OBVENO.Strategies.dll"));
				File.WriteAllText(Path.Combine(dir, "broken.dll"), "not an assembly");
				var m = new StrategyManager(dir);
				Assert.Equal(new[] { "NewsStrategy", "StopProfit", "StopProfitBreakeven", "StopProfitTrailing" }, m.StrategyTypes.Select(t => t.Name).OrderBy(n => n));

				var s = (StopProfitTrailing)m.StrategyTypes.Single(t => t.Type == typeof(StopProfitTrailing)).CreateStrategy();
				s.StopLoss = 7; s.TrailingStep = 3; s.CancelOrdersAtDeactivating = false;
				var back = Assert.IsType<StopProfitTrailing>(m.LoadStrategy(m.SaveStrategy(s)));
				Assert.Equal((7, 3, false), (back.StopLoss, back.TrailingStep, back.CancelOrdersAtDeactivating));

				var unknown = m.SaveStrategy(s).Replace("StopProfitTrailing, OBVENO", "Missing, OBVENO");
				Assert.Throws<InvalidOperationException>(() => m.LoadStrategy(unknown));
			}
			finally { try { Directory.Delete(dir, true); } catch { } }
		}

		[Fact]
		public void SettingsGridNamesComeFromResources()
		{
			var props = System.ComponentModel.TypeDescriptor.GetProperties(typeof(StopProfit));
			Assert.Equal("StopLoss", props["StopLoss"].DisplayName);
			Assert.Equal("StopProfitSettings", props["StopLoss"].Category);
		}
	}
}
