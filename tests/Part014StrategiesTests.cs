using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using IBApi;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using Tests.Part019;
using Xunit;
using Order = OBVENO.DataFeedsCore.Order;

namespace Tests.Part014
{
	/// <summary>
	/// A strategy joined to 019's IB connector on its stand-in TWS (its own port), trading ES for
	/// DU100001; DU100002 gives the other side of its trades and moves the quotes.
	/// </summary>
	internal sealed class IBDesk
	{
		public readonly IBConnector.IBConnector Connector;
		private readonly CustomStrategies.BaseATMStrategy _strategy;
		private readonly ConcurrentQueue<Order> _orders = new ConcurrentQueue<Order>();

		public IBDesk(CustomStrategies.BaseATMStrategy strategy, int port)
		{
			Tws.At(port).Accounts["DU100002"] = 100000;
			_strategy = strategy;
			Connector = IBConnectorTests.Connect(port);
			Connector.NewOrders += o => { foreach (var x in o) _orders.Enqueue(x); };
			strategy.Security = IBConnectorTests.Find(Connector, "ESZ6");
			strategy.Portfolio = Connector.Portfolios.First(p => p.AccountID == "DU100001");
			Connector.SubscribeToMarketData(strategy.Security, SubscriptionType.All);
			strategy.SetConnector(Connector);
		}

		/// <summary>DU100002's limit order: it trades with what rests at its price or better, the rest rests.</summary>
		public void Other(OrderDirections side, decimal price, int qty = 1)
		{
			var o = IBConnectorTests.Limit(Connector, _strategy.Security, side, price, qty);
			o.Portfolio = Connector.Portfolios.First(p => p.AccountID == "DU100002");
			Connector.RegisterOrder(o);
		}

		/// <summary>The strategy's 1-lot market entry, filled against DU100002's order resting at this price.</summary>
		public void Enter(OrderDirections side, decimal price)
		{
			Other(side == OrderDirections.Buy ? OrderDirections.Sell : OrderDirections.Buy, price);
			_strategy.CallOpenOrder(new Order { Security = _strategy.Security, Portfolio = _strategy.Portfolio, Type = OrderTypes.Market, Direction = side, QuantityToFill = 1, Unfilled = 1 });
		}

		public Order[] Working => _orders.Where(o => o.Portfolio == _strategy.Portfolio && o.State == OrderStates.Active).ToArray();

		/// <summary>Waits until exactly one of the strategy's working orders matches.</summary>
		public Order Wait(Func<Order, bool> match)
		{
			Order[] found = null;
			Assert.True(SpinWait.SpinUntil(() => (found = Working.Where(match).ToArray()).Length == 1, 5000), "the expected working order did not come");
			return found[0];
		}

		public void WaitNone(OrderTypes type) => Assert.True(SpinWait.SpinUntil(() => Working.All(o => o.Type != type), 5000), "a " + type + " order is still working");
	}

	public class StrategiesTests
	{
		[Fact]
		public void BreakevenMovesTheBracketStopAndTheFilledTargetTakesItAway()
		{
			var s = new StopProfitBreakeven { Breakeven = 5, BreakevenOffset = 1 };
			var d = new IBDesk(s, 17141);
			d.Enter(OrderDirections.Buy, 4000m);
			var stop = d.Wait(o => o.Type == OrderTypes.Stop && o.Direction == OrderDirections.Sell && o.TriggerPrice == 3997.5m);
			d.Wait(o => o.Type == OrderTypes.Limit && o.Direction == OrderDirections.Sell && o.Price == 4002.5m);

			d.Other(OrderDirections.Buy, 4001.25m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 4000.25m);
			Assert.True(stop.Canceled);

			d.Other(OrderDirections.Buy, 4002.5m);
			d.WaitNone(OrderTypes.Stop);
			Assert.Equal(0, s.CurrentPosition);
			d.Connector.Disconnect();
		}

		[Fact]
		public void AShortWithABreakevenStopThatTurnsLongGetsItsStopBelowTheMarket()
		{
			var s = new StopProfitBreakeven { Breakeven = 5, BreakevenOffset = 1 };
			var d = new IBDesk(s, 17144);
			d.Enter(OrderDirections.Sell, 4000m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.Direction == OrderDirections.Buy && o.TriggerPrice == 4002.5m);
			d.Other(OrderDirections.Sell, 3998.75m, 2);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 3999.75m);

			// A 2-lot market buy on the 3998.75 offer turns the short into a long.
			s.CallOpenOrder(new Order { Security = s.Security, Portfolio = s.Portfolio, Type = OrderTypes.Market, Direction = OrderDirections.Buy, QuantityToFill = 2, Unfilled = 2 });
			d.Wait(o => o.Type == OrderTypes.Stop && o.Direction == OrderDirections.Sell && o.TriggerPrice < 3998.75m);
			Assert.Equal(1, s.CurrentPosition);
			d.Connector.Disconnect();
		}

		[Fact]
		public void TrailingStopFollowsTheBidAndDeactivatingCancelsTheBracket()
		{
			var s = new StopProfitTrailing { TrailingStop = 10, TrailingStep = 5, ProfitTarget = 40 };
			var d = new IBDesk(s, 17142);
			d.Enter(OrderDirections.Buy, 4000m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 3997.5m);
			d.Wait(o => o.Type == OrderTypes.Limit && o.Price == 4010m);

			d.Other(OrderDirections.Buy, 4002.5m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 4000m);
			d.Other(OrderDirections.Buy, 4004m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 4001.5m);

			s.Deactivate();
			d.WaitNone(OrderTypes.Stop);
			d.WaitNone(OrderTypes.Limit);
			d.Connector.Disconnect();
		}

		[Fact]
		public void NewsStrategyBracketsTheMarketAtItsTimeAndProtectsTheSideThatFills()
		{
			var s = new NewsStrategy { Offset = 10, Slippage = 5, Volume = 1 };
			var d = new IBDesk(s, 17143);
			// The strategy starts its clock loop at its first depth update: the start second is set once one has come.
			var depth = new ManualResetEventSlim();
			d.Connector.MarketDepthsUpdate += m => { if (m.Any(x => x.Security == s.Security)) depth.Set(); };
			d.Other(OrderDirections.Buy, 4000m);
			d.Other(OrderDirections.Sell, 4000.5m);
			d.Other(OrderDirections.Sell, 4003m, 2);
			Assert.True(depth.Wait(5000), "no depth update came");
			s.StartTime = DateTime.Now.AddSeconds(2).TimeOfDay;
			s.IsEnabled = true;

			var buy = d.Wait(o => o.Type == OrderTypes.StopLimit && o.Direction == OrderDirections.Buy);
			var sell = d.Wait(o => o.Type == OrderTypes.StopLimit && o.Direction == OrderDirections.Sell);
			Assert.Equal((4002.75m, 4004m, 3997.75m, 3996.5m), (buy.TriggerPrice, buy.Price, sell.TriggerPrice, sell.Price));
			Assert.Equal(buy.OCOGroup, sell.OCOGroup);

			// A trade at 4003 sets off the buy side; it fills on the 4003 offer and its group cancels the sell side.
			d.Other(OrderDirections.Buy, 4003m, 2);
			d.Wait(o => o.Type == OrderTypes.Stop && o.Direction == OrderDirections.Sell && o.TriggerPrice == 4000.5m);
			d.Wait(o => o.Type == OrderTypes.Limit && o.Direction == OrderDirections.Sell && o.Price == 4005.5m);
			Assert.True(sell.Canceled);
			d.Connector.Disconnect();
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
	}
}
