using System.Linq;
using System.Threading.Tasks;
using LinqToDB.DataProvider.SQLite;
using OBVENO.DataFeedsCore.Database;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part018
{
	public class ModelTests
	{
		private static MyTrade Fill(OrderDirections side, decimal price, int volume, Security sec = null, Portfolio pf = null) =>
			new MyTrade { OrderDirection = side, Price = price, Volume = volume, Security = sec, Portfolio = pf };

		[Fact]
		public void TradesQueueClosesLotsFifo()
		{
			var q = new MyTradesQueue();
			Assert.Equal(0m, q.Process(Fill(OrderDirections.Buy, 100, 2)));
			Assert.Equal(0m, q.Process(Fill(OrderDirections.Buy, 103, 1)));
			Assert.Equal(10m, q.Process(Fill(OrderDirections.Sell, 105, 2)));
			Assert.Equal(1m, q.Volume);
			Assert.Equal(103m, q.AveragePrice);
			Assert.Equal(4m, q.Process(107m));
			// Flips short: closes the buy lot at a loss, the rest stays as a sell lot.
			Assert.Equal(-2m, q.Process(Fill(OrderDirections.Sell, 101, 3)));
			Assert.Equal(-2m, q.Volume);
			Assert.Equal(2m, q.Process(100m));
			Assert.Equal(0m, q.Process(0m));
		}

		[Fact]
		public void TradesQueueCountsInitialPositionFirst()
		{
			var q = new MyTradesQueue(5);
			Assert.Equal(0m, q.Process(Fill(OrderDirections.Sell, 10, 2)));
			Assert.Equal(0m, q.Volume);
			// 3 left of the initial 5; selling 8 leaves a sell lot of 5 at this price.
			Assert.Equal(0m, q.Process(Fill(OrderDirections.Sell, 12, 8)));
			Assert.Equal(-5m, q.Volume);
			Assert.Equal(12m, q.AveragePrice);
		}

		[Fact]
		public void PositionInfoRealizedAndUnrealizedPnL()
		{
			var sec = new Security { TickSize = 0.5m, TickCost = 5m };
			var pf = new Portfolio();
			var pos = new Position { Security = sec, Portfolio = pf };
			var pi = new PositionInfo(pos, 0);

			Assert.True(pi.Process(Fill(OrderDirections.Buy, 100, 2, sec, pf)));
			Assert.False(pi.Process(Fill(OrderDirections.Buy, 100, 2, new Security(), pf)));
			Assert.True(pi.Process(2));
			Assert.False(pi.Process(2));
			sec.BestBidPrice = 104; sec.BestAskPrice = 105;
			Assert.True(pi.Process());
			Assert.Equal(80m, pos.UnrealizedPnL);

			Assert.True(pi.Process(Fill(OrderDirections.Sell, 106, 1, sec, pf)));
			Assert.Equal(60m, pos.RealizedPnL);
			Assert.True(pi.Process(1));
			Assert.Equal(100m, pos.AveragePrice);
			Assert.Equal(40m, pos.UnrealizedPnL);
		}

		[Fact]
		public void WidePositionInfoAveragesNewestFillsOfTheVolume()
		{
			var sec = new Security { TickSize = 0.5m, TickCost = 5m, BestBidPrice = 104, BestAskPrice = 105 };
			var pf = new Portfolio();
			var pos = new Position { Security = sec, Portfolio = pf };
			var wpi = new WidePositionInfo(pos);

			Assert.True(wpi.Process(Fill(OrderDirections.Buy, 100, 2, sec, pf)));
			Assert.True(wpi.Process(Fill(OrderDirections.Buy, 103, 1, sec, pf)));
			Assert.False(wpi.Process(Fill(OrderDirections.Buy, 1, 1, sec, new Portfolio())));
			wpi.Volume = 3;
			Assert.Equal(101m, pos.AveragePrice);
			Assert.Equal(90m, pos.UnrealizedPnL);

			wpi.Volume = -1;
			Assert.True(wpi.Process(Fill(OrderDirections.Sell, 110, 1, sec, pf)));
			Assert.Equal(110m, pos.AveragePrice);
			Assert.Equal(50m, pos.UnrealizedPnL);

			wpi.Volume = 0;
			Assert.Equal(0m, pos.UnrealizedPnL);
		}

		[Theory]
		[InlineData(OrderStates.Active, 10, OrderStatus.Placed, 0)]
		[InlineData(OrderStates.Active, 4, OrderStatus.PartlyFilled, 6)]
		[InlineData(OrderStates.Active, 0, OrderStatus.None, 10)]
		[InlineData(OrderStates.Done, 0, OrderStatus.Filled, 10)]
		[InlineData(OrderStates.Done, 10, OrderStatus.Canceled, 0)]
		[InlineData(OrderStates.Done, 3, OrderStatus.PartlyFilled, 7)]
		[InlineData(OrderStates.Failed, 10, OrderStatus.None, 0)]
		public void OrderFilledAndStatus(OrderStates state, int unfilled, OrderStatus status, int filled)
		{
			var order = new Order { QuantityToFill = 10, Unfilled = unfilled, State = state };
			Assert.Equal(filled, order.Filled());
			Assert.Equal(status, order.Status());
		}

		[Fact]
		public void SecurityFilterMatchesCodeAndExchangeIgnoringCase()
		{
			var all = new[]
			{
				new Security { SecurityId = "1", Code = "ESM5", Exchange = "CME" },
				new Security { SecurityId = "2", Code = "ESM5", Exchange = "CBOT" },
				new Security { SecurityId = "3", Code = "NQM5", Exchange = "CME" },
				new Security { SecurityId = "4", Code = "", Exchange = "GLOBEX-CME" },
				new Security { SecurityId = "5", Code = "es", Exchange = null },
			};

			Assert.Equal(new[] { "1", "4", "5" }, all.Filter(new SecurityFilter { Code = "Es", Exchange = "cme" }).Select(s => s.SecurityId));
			Assert.Equal(5, all.Filter(new SecurityFilter { Code = "", Exchange = null }).Count());
		}

		[Theory]
		[InlineData(Currencies.USD, "$")]
		[InlineData(Currencies.Undefined, "")]
		public void CurrencyStrings(Currencies currency, string symbol)
		{
			Assert.Equal(symbol, new Position { Portfolio = new Portfolio { Currency = currency } }.GetCurrencyString());
		}

		[Fact]
		public void CurrencyStringWithoutPortfolioIsEmpty()
		{
			Assert.Equal(string.Empty, new Position().GetCurrencyString());
		}

		// The main window waits for the cache's set-up at start; a set-up that fails ends the wait too, and the window
		// goes on with its statistics tab disabled.
		[Fact]
		public void CacheWaitEndsWhenSetUpFails()
		{
			var cache = new Cache(SQLiteTools.GetDataProvider(SQLiteProvider.Microsoft, null, null, null), "no such option=1");
			cache.Init(false);
			Assert.True(Task.Run(cache.WaitInitialized).Wait(5000));
			Assert.False(cache.IsInitialized);
		}
	}
}
