using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part025
{
	public class TransaqConnectorTests
	{
		private static TransaqConnector.TransaqConnector Create(string login, string password = "pw", string dataPath = null)
		{
			var dir = dataPath ?? Path.Combine(Path.GetTempPath(), "p025_" + Guid.NewGuid().ToString("N"));
			if (dataPath == null)
				Directory.CreateDirectory(dir);
			return new TransaqConnector.TransaqConnector { Address = "127.0.0.1", Port = 3900, Login = login, Password = password, DataPath = dir };
		}

		private static T Take<T>(BlockingCollection<T> items)
		{
			Assert.True(items.TryTake(out var item, 5000), "timed out");
			return item;
		}

		private static Security[] ConnectAndLoad(TransaqConnector.TransaqConnector c)
		{
			var securities = new BlockingCollection<Security>();
			var connected = new BlockingCollection<bool>();
			c.NewSecurities += s => { foreach (var x in s) securities.Add(x); };
			c.Connected += () => connected.Add(true);
			c.Connect();
			Take(connected);
			return new[] { Take(securities), Take(securities) };
		}

		// The library holds one session: the next test starts once this one is closed.
		private static void Close(TransaqConnector.TransaqConnector c)
		{
			var disconnected = new BlockingCollection<bool>();
			c.Disconnected += () => disconnected.Add(true);
			c.Disconnect();
			Take(disconnected);
		}

		[Fact]
		public void ConnectsLoadsSecuritiesAndPortfolioAndDisconnects()
		{
			var c = Create("conn1");
			var portfolios = new BlockingCollection<Portfolio>();
			c.NewPortfolios += p => { foreach (var x in p) portfolios.Add(x); };

			var secs = ConnectAndLoad(c);
			Assert.True(c.IsConnected);
			Assert.Equal("conn1", Take(portfolios).AccountID);
			var sber = secs.Single(s => s.Code == "SBER");
			Assert.Equal("SBER@TQBR", sber.SecurityId);
			Assert.Equal(SecType.Stock, sber.Type);
			Assert.Equal(10, sber.LotSize);
			// Point cost 1, step 0.01, 2 decimals: 1 * 0.01 * 100 / 100.
			Assert.Equal(0.01m, sber.TickCost);
			var si = secs.Single(s => s.Code == "SiZ5");
			Assert.Equal("FORTS", si.Exchange);
			Assert.Equal(SecType.Future, si.Type);
			Assert.Single(c.Securities.Filter(new SecurityFilter { Code = "SBER" }, true, true));

			Close(c);
			Assert.False(c.IsConnected);
		}

		[Fact]
		public void QuotationAndOrderBookFollowTheRestingOrders()
		{
			var c = Create("md1");
			var si = ConnectAndLoad(c).Single(s => s.Code == "SiZ5");
			var best = new BlockingCollection<MarketDepth>();
			var books = new BlockingCollection<MarketDepth[]>();
			c.BestBidAskUpdates += d => best.Add(d);
			c.MarketDepthsUpdate += d => books.Add(d.ToArray());
			var errors = new List<Exception>();
			c.Error += errors.Add;
			c.SubscribeToMarketData(si, SubscriptionType.MarketDepth);

			Order Place(long extId, OrderDirections dir, decimal price, int qty)
			{
				var o = new Order { ExtId = extId, Security = si, AccountID = "md1", Direction = dir, Price = price, QuantityToFill = qty, Type = OrderTypes.Limit };
				c.RegisterOrder(o);
				return o;
			}

			string Levels() => string.Join(" ", Take(books).OrderBy(d => d.Price).Select(d => $"{d.Type}{d.Price}:{d.Volume}"));

			var a = Place(71, OrderDirections.Buy, 100, 1);
			Assert.Equal("Bid100:1", Levels());
			var q = Take(best);
			Assert.Equal((MarketDataType.Bid, 100m, 1), (q.Type, q.Price, q.Volume));
			Assert.Equal(100m, si.BestBidPrice);

			Place(72, OrderDirections.Buy, 100, 2);
			Assert.Equal("Bid100:3", Levels());
			Place(73, OrderDirections.Sell, 105, 4);
			Assert.Equal("Ask105:4", Levels());
			// A FORTS limit order moves in place: one level shrinks and a new one appears.
			c.ModifyOrder(a, new Order { ExtId = 74, Security = si, AccountID = "md1", Direction = OrderDirections.Buy, Price = 99, QuantityToFill = 1, Type = OrderTypes.Limit });
			Assert.Equal("Bid99:1 Bid100:2", Levels());

			c.UnsubscribeFromMarketData(si, SubscriptionType.MarketDepth);
			Assert.Empty(errors);
			Close(c);
		}

		[Fact]
		public void OrdersAndStopOrdersArePlacedMovedAndCancelled()
		{
			var c = Create("ord1");
			var secs = ConnectAndLoad(c);
			var si = secs.Single(s => s.Code == "SiZ5");
			var sber = secs.Single(s => s.Code == "SBER");
			var changed = new BlockingCollection<string>();
			var failed = new List<string>();
			c.OrderChanged += o => changed.Add($"{o.ExtId}:{o.State}");
			c.OrdersRegisterFailed += (m, o) => failed.Add(m);
			c.OrdersCancelFailed += (m, o) => failed.Add(m);

			var limit = new Order { ExtId = 81, Security = si, AccountID = "ord1", Direction = OrderDirections.Sell, Price = 90000, QuantityToFill = 2, Type = OrderTypes.Limit };
			c.RegisterOrder(limit);
			Assert.Equal("81:Active", Take(changed));
			Assert.NotNull(limit.Id);

			var moved = new Order { ExtId = 82, Security = si, AccountID = "ord1", Direction = OrderDirections.Sell, Price = 90100, QuantityToFill = 2, Type = OrderTypes.Limit };
			c.ModifyOrder(limit, moved);
			Assert.Equal(new[] { "81:Done", "82:Active" }, new[] { Take(changed), Take(changed) });
			c.CancelOrder(moved);
			Assert.Equal("82:Done", Take(changed));

			// A watching stop order is not raised; moving it cancels it and sends a new one.
			var stop = new Order { ExtId = 83, Security = sber, AccountID = "ord1", Direction = OrderDirections.Buy, TriggerPrice = 300, Price = 301, QuantityToFill = 1, Type = OrderTypes.StopLimit };
			c.RegisterOrder(stop);
			var stop2 = new Order { ExtId = 84, Security = sber, AccountID = "ord1", Direction = OrderDirections.Buy, TriggerPrice = 310, QuantityToFill = 1, Type = OrderTypes.Stop };
			c.ModifyOrder(stop, stop2);
			Assert.Equal("83:Done", Take(changed));
			c.CancelOrder(stop2);
			Assert.Equal("84:Done", Take(changed));
			Assert.Empty(failed);

			// Cancelling again, or an order this session never placed, fails; a market order cannot be cancelled.
			c.CancelOrder(stop2);
			c.CancelOrder(new Order { ExtId = 85, Security = si, Type = OrderTypes.Limit });
			c.CancelOrder(new Order { ExtId = 81, Security = si, Type = OrderTypes.Market });
			Assert.Equal(3, failed.Count);
			Assert.StartsWith("Order not found", failed[0]);
			Close(c);
		}

		[Fact]
		public void FailedConnectsRaiseErrors()
		{
			// The server refuses an empty password: error, no Connected.
			var c = Create("fail1", "");
			var errors = new BlockingCollection<Exception>();
			var connected = false;
			c.Error += errors.Add;
			c.Connected += () => connected = true;
			c.Connect();
			Assert.Contains("Wrong login", Take(errors).Message);
			Assert.False(connected);
			c.Disconnect();

			// No data folder to write the library into: the load fails before anything is sent.
			var d = Create("fail2", dataPath: Path.Combine(Path.GetTempPath(), "p025_missing_" + Guid.NewGuid().ToString("N")));
			var loadErrors = new BlockingCollection<Exception>();
			d.Error += loadErrors.Add;
			d.Connect();
			Assert.StartsWith("Error loading library", Take(loadErrors).Message);
		}

		[Fact]
		public void ChangePasswordChecksConfirmationAndOldPassword()
		{
			var c = Create("pass1", "old");
			ConnectAndLoad(c);
			var errors = new List<Exception>();
			c.Error += errors.Add;
			c.ChangePassword("old", "new", "other");
			c.ChangePassword("wrong", "new", "new");
			Assert.Equal(2, errors.Count);
			c.ChangePassword("old", "new", "new");
			Assert.Equal(2, errors.Count);
			Close(c);

			// The old password no longer signs in.
			var again = Create("pass1", "old");
			var refused = new BlockingCollection<Exception>();
			again.Error += refused.Add;
			again.Connect();
			Assert.Contains("Wrong login", Take(refused).Message);
			again.Disconnect();
		}
	}
}
