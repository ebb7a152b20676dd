using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.SbeConnector;
using OBVENO.SmartCOMConnector;
using SbeServerStandIn;
using SmartCOM3Lib;
using Xunit;

namespace Tests.Part018
{
	/// <summary>
	/// BaseConnector and SocketSession through the connectors built on them: 013 on its SmartCOM stand-in, 012 (SbeSession)
	/// on the SBE server stand-in.
	/// </summary>
	public class BaseConnectorTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

		private static void Until(Func<bool> done, string what)
		{
			var end = DateTime.UtcNow + Wait;
			while (!done())
			{
				Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
				Thread.Sleep(10);
			}
		}

		private static SbeConnector SbeOn(SbeServer server)
		{
			server.AddUser("u", "p");
			server.AddSecurity(101, "ES", "CME");
			server.Start();
			var c = new SbeConnector { Address = "127.0.0.1", Port = server.Port, Login = "u", Password = "p" };
			c.Connect();
			Until(() => c.IsConnected && c.Portfolios.Any(), "logon");
			return c;
		}

		// Orders built as the program builds them (no ExtId) each get their own ExtId before they are filed and sent: an
		// OCO pair's take-profit fill lands on the take-profit, the stop is still cancellable and the position ends flat.
		[Fact]
		public void OrdersWithoutExtIdAreKeptApart()
		{
			StServer.AddPortfolio("oco", "pw", "BPO", "FORTS", 100000);
			StServer.AddSymbol(new StServer.Instrument { Symbol = "GZ-3.25_FT", Name = "Gazprom", ShortName = "GZH5", SecClass = "FUT", Market = "FORTS", PriceStep = 1, StepPrice = 1 });
			var c = new SmartCOMConnector { Address = "127.0.0.1", Login = "oco", Password = "pw" };
			var fills = new ConcurrentQueue<MyTrade>();
			c.NewMyTrades += t => { foreach (var x in t) fills.Enqueue(x); };
			c.Connect();
			Until(() => c.IsConnected && c.Securities.Any(s => s.Code == "GZH5") && c.Portfolios.Any(p => p.AccountID == "BPO"), "connect");
			var gz = c.Securities.Single(s => s.Code == "GZH5");
			var pf = c.Portfolios.Single(p => p.AccountID == "BPO");
			Order New(OrderDirections d, OrderTypes type, decimal price, decimal trigger) =>
				new Order { Portfolio = pf, Security = gz, Direction = d, Type = type, Price = price, TriggerPrice = trigger, QuantityToFill = 1, OCOGroup = string.Empty };

			StServer.SetBidAsk("GZ-3.25_FT", 149, 10, 150, 10);
			var entry = New(OrderDirections.Buy, OrderTypes.Market, 0, 0);
			c.RegisterOrder(entry);
			Until(() => entry.State == OrderStates.Done && fills.Count == 1, "entry fill");
			Order takeProfit = New(OrderDirections.Sell, OrderTypes.Limit, 160, 0), stop = New(OrderDirections.Sell, OrderTypes.Stop, 0, 140);
			c.RegisterOrder(takeProfit);
			c.RegisterOrder(stop);
			Until(() => takeProfit.State == OrderStates.Active && stop.State == OrderStates.Active, "pair working");
			Assert.Equal(3, new[] { entry.ExtId, takeProfit.ExtId, stop.ExtId }.Where(x => x != 0).Distinct().Count());

			StServer.SetBidAsk("GZ-3.25_FT", 160, 10, 161, 10);
			Until(() => takeProfit.State == OrderStates.Done && fills.Count == 2, "take-profit fill");
			Assert.Same(takeProfit, fills.Last().Order);
			Assert.Equal(OrderStates.Active, stop.State);
			var moved = stop.Clone(); // as the hub edits an order
			moved.Id = string.Empty;
			moved.TriggerPrice = 145;
			c.ModifyOrder(stop, moved);
			// moved is a clone of the working stop, so it reads Active at once: the cancel waits for the server's id.
			Until(() => stop.State == OrderStates.Done && moved.State == OrderStates.Active && !string.IsNullOrEmpty(moved.Id), "stop moved");
			Assert.NotEqual(stop.ExtId, moved.ExtId);
			c.CancelOrder(moved);
			Until(() => moved.State == OrderStates.Done, "stop cancelled");
			Until(() => c.Positions.Any(p => p.SecurityId == gz.SecurityId && p.Volume == 0), "flat position");
			c.Disconnect();
		}

		// A type the wire has no code for is refused by the server, which fails the order's registration.
		[Fact]
		public void OrderRefusedByTheServerFailsRegistration()
		{
			using (var server = new SbeServer())
			{
				var c = SbeOn(server);
				var failed = new BlockingCollection<string>();
				c.OrdersRegisterFailed += (m, o) => failed.Add(m);
				var order = new Order { Portfolio = c.Portfolios.Single(), Security = new Security { Id = 101 }, Direction = OrderDirections.Buy, Type = OrderTypes.GuaranteeStop, QuantityToFill = 1 };
				c.RegisterOrder(order);
				Assert.True(failed.TryTake(out var message, Wait));
				Assert.Equal("Invalid order type", message);
				Assert.Equal(OrderStates.Failed, order.State);
				c.Disconnect();
			}
		}

		// The session sees the server go and the connector is disconnected.
		[Fact]
		public void LostConnectionDisconnects()
		{
			var server = new SbeServer();
			var c = SbeOn(server);
			var down = new ManualResetEventSlim();
			c.Disconnected += down.Set;
			server.Dispose();
			Assert.True(down.Wait(Wait));
			Assert.False(c.IsConnected);
			c.Disconnect();
		}

		[Theory]
		[InlineData("01:00", "02:00", "03:00", false)]
		[InlineData("22:00", "06:00", "23:00", true)]
		public void ReconnectionWindow(string from, string to, string now, bool can)
		{
			var t = new ReconnectionTimer { From = TimeSpan.Parse(from), To = TimeSpan.Parse(to) };
			Assert.Equal(can, t.CanReconnect(TimeSpan.Parse(now)));
		}
	}
}
