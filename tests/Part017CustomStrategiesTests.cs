using System;
using System.IO;
using CustomStrategies;
using OBVENO.DataFeedsCore;
using Tests.Part014;
using Xunit;

namespace Tests.Part017
{
	public class CustomStrategiesTests
	{
		[Fact]
		public void ManagerLoadsOnlyCustomStrategiesDllAndItsStrategyTradesOnIB()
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

				var saved = m.SaveStrategy(new StopProfitBreakeven { Breakeven = 4, BreakevenOffset = 2 });
				var s = Assert.IsType<StopProfitBreakeven>(m.LoadStrategy(saved));
				var d = new IBDesk(s, 17171);
				d.Enter(OrderDirections.Sell, 4000m);
				d.Wait(o => o.Type == OrderTypes.Stop && o.Direction == OrderDirections.Buy && o.TriggerPrice == 4002.5m);
				d.Wait(o => o.Type == OrderTypes.Limit && o.Direction == OrderDirections.Buy && o.Price == 3997.5m);
				d.Other(OrderDirections.Sell, 3999m);
				d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 3999.5m);
				d.Connector.Disconnect();
			}
			finally { try { Directory.Delete(dir, true); } catch { } }
		}

		private sealed class OcoProbe : BaseATMStrategy
		{
			public string Group() => GetOCOGroup();
		}

		[Fact]
		public void OcoGroupsDifferAndAStoppedStrategyProtectsItsNextEntry()
		{
			var p = new OcoProbe();
			Assert.NotEqual(p.Group(), p.Group());
			// a clone keeps its own orders and fills
			var clone = (BaseATMStrategy)p.Clone();
			p.SetActiveOrders(new System.Collections.Generic.List<Order> { new Order() });
			p.SetTrades(new System.Collections.Generic.List<MyTrade> { new MyTrade { Id = "1" } });
			Assert.Empty(clone.Orders);
			Assert.Empty(clone.MyTrades);

			var s = new StopProfit();
			var d = new IBDesk(s, 17172);
			d.Enter(OrderDirections.Buy, 4000m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 3997.5m);
			d.Other(OrderDirections.Buy, 4002.5m);
			d.WaitNone(OrderTypes.Stop);

			s.Stop();
			d.Enter(OrderDirections.Buy, 4000m);
			d.Wait(o => o.Type == OrderTypes.Stop && o.TriggerPrice == 3997.5m);
			d.Connector.Disconnect();
		}
	}
}
