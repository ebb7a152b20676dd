using System;
using System.IO;
using System.Linq;
using CustomStrategies;
using OBVENO.DataFeedsCore;
using Tests.Part014;
using Xunit;

namespace Tests.Part017
{
	public class CustomStrategiesTests
	{
		[Fact]
		public void StopProfitBracketsEntryAndCancelsOtherLegOnFill()
		{
			var s = new StopProfit();
			var b = TestBroker.Attach(s);
			TestBroker.Enter(b, s, OrderDirections.Buy, 100m);
			var stop = b.Working(OrderTypes.Stop).Single();
			var target = b.Working(OrderTypes.Limit).Single();
			Assert.Equal((OrderDirections.Sell, 97.5m, 102.5m), (stop.Direction, stop.TriggerPrice, target.Price));

			b.Fill(stop, 97.5m);
			Assert.Equal(0, s.CurrentPosition);
			Assert.True(target.Canceled);
		}

		[Fact]
		public void BreakevenAndTrailingMoveShortStopDown()
		{
			var be = new StopProfitBreakeven { Breakeven = 4, BreakevenOffset = 2 };
			var b = TestBroker.Attach(be);
			TestBroker.Enter(b, be, OrderDirections.Sell, 100m);
			b.Quote(be.Security, 98.75m, 99m);
			var stop = b.Working(OrderTypes.Stop).Single();
			Assert.Equal((OrderDirections.Buy, 99.5m), (stop.Direction, stop.TriggerPrice));

			var tr = new StopProfitTrailing { TrailingStop = 10, TrailingStep = 5, ProfitTarget = 40 };
			b = TestBroker.Attach(tr);
			TestBroker.Enter(b, tr, OrderDirections.Sell, 100m);
			b.Quote(tr.Security, 98.75m, 99m);
			Assert.Equal(102.5m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
			b.Quote(tr.Security, 97.75m, 98m);
			Assert.Equal(100.5m, b.Working(OrderTypes.Stop).Single().TriggerPrice);
		}

		[Fact]
		public void NewsStrategyPlacesOcoPairAtItsTime()
		{
			var now = DateTime.Now.AddSeconds(1);
			var s = new NewsStrategy { IsEnabled = true, StartTime = new TimeSpan(now.Hour, now.Minute, now.Second), Offset = 10, Slippage = 5, Volume = 1 };
			var b = TestBroker.Attach(s);
			b.Quote(s.Security, 100m, 100.5m);
			b.Depth("ES");

			Assert.True(TestBroker.WaitFor(() => b.Sent.Count == 2));
			var buy = b.Sent.Single(o => o.Direction == OrderDirections.Buy);
			var sell = b.Sent.Single(o => o.Direction == OrderDirections.Sell);
			Assert.Equal((102.75m, 104m, 97.75m, 96.5m), (buy.TriggerPrice, buy.Price, sell.TriggerPrice, sell.Price));
			Assert.Equal(buy.OCOGroup, sell.OCOGroup);
		}

		[Fact]
		public void ManagerLoadsOnlyCustomStrategiesDll()
		{
			var dir = Path.Combine(Path.GetTempPath(), "p017_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				File.Copy(typeof(StopProfit).Assembly.Location, Path.Combine(dir, "CustomStrategies.dll"));
				File.Copy(typeof(OBVENO.Strategies.StopProfit).Assembly.Location, Path.Combine(dir, "OBVENO.Strategies.dll"));
				var m = new StrategyManager(dir);
				Assert.Equal(4, m.StrategyTypes.Count);
				Assert.All(m.StrategyTypes, t => Assert.Same(typeof(StopProfit).Assembly, t.Type.Assembly));

				var s = new StopProfitBreakeven { Breakeven = 8, ProfitTarget = 20 };
				var back = Assert.IsType<StopProfitBreakeven>(m.LoadStrategy(m.SaveStrategy(s)));
				Assert.Equal((8, 20), (back.Breakeven, back.ProfitTarget));
			}
			finally { try { Directory.Delete(dir, true); } catch { } }
		}
	}
}
