using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NinjaTraderConnector;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part022
{
	// One class: every test uses the add-on port 61883, so they run one after another.
	public class NinjaServerTests
	{
		private static void Str(BinaryWriter w, string s)
		{
			var b = Encoding.UTF8.GetBytes(s);
			w.Write(b.Length);
			w.Write(b);
		}

		private static TcpClient Handshake(long id, out BinaryReader r, out BinaryWriter w, string accounts = "U1;U2")
		{
			var c = new TcpClient("127.0.0.1", 61883) { ReceiveTimeout = 3000 };
			r = new BinaryReader(c.GetStream());
			w = new BinaryWriter(c.GetStream());
			w.Write(id);
			w.Write(12.5);
			w.Write(0.25);
			Str(w, accounts);
			Str(w, "ES;1");
			return c;
		}

		private static void Tick(BinaryWriter w, byte type, int time, double price, int volume, byte flag)
		{
			w.Write(type);
			w.Write(time);
			w.Write(price);
			w.Write(volume);
			w.Write(flag);
		}

		private static T Take<T>(BlockingCollection<T> q)
		{
			Assert.True(q.TryTake(out var item, 3000), "nothing arrived");
			return item;
		}

		[Fact]
		public void AcceptedLinkPassesDepthQuotesTradesOrdersAndFills()
		{
			var conn = new NinjaConnector { TimeDiff = 3600 };
			var sec = new Security { Id = 42, Code = "ES" };
			conn.SubscribeToMarketData(sec, SubscriptionType.All);
			var depth = new BlockingCollection<MarketDepth>();
			var best = new BlockingCollection<MarketDepth>();
			var trades = new BlockingCollection<Trade>();
			var lists = new BlockingCollection<List<string>>();
			var portfolios = new BlockingCollection<Portfolio>();
			conn.MarketDepthsUpdate += d => { foreach (var x in d) depth.Add(x); };
			conn.BestBidAskUpdates += best.Add;
			conn.NewTrades += t => { foreach (var x in t) trades.Add(x); };
			conn.NewPortfolios += p => { foreach (var x in p) portfolios.Add(x); };
			conn.Connect();
			conn.Server.OnNewOrders += lists.Add;
			conn.Server.OnNewTrades += lists.Add;
			try
			{
				using (Handshake(42, out var r, out var w))
				{
					Assert.Equal(0, r.ReadByte());
					Assert.Equal(0.25m, sec.TickSize);
					Assert.Equal(12.5m, sec.TickCost);
					Assert.Equal(new[] { "U1", "U2" }, new[] { Take(portfolios), Take(portfolios) }.Select(p => p.AccountID));
					Assert.Equal(new[] { "U1", "U2" }, conn.Portfolios.Select(p => p.AccountID));
					Assert.Contains(42L, conn.Connections);

					Tick(w, 0, 43200, 4000.25, 7, 1);
					var d = Take(depth);
					Assert.Equal(MarketDataType.Ask, d.Type);
					Assert.Equal(4000.25m, d.Price);
					Assert.Equal(7, d.Volume);
					Assert.Equal(new DateTime(1970, 1, 1, 11, 0, 0), d.Time);
					Assert.Same(sec, d.Security);

					Tick(w, 1, 43200, 3999.75, 3, 0);
					Assert.Equal(MarketDataType.Bid, Take(best).Type);
					Assert.Equal(3999.75m, sec.BestBidPrice);

					// A handler added to the server after the client connected still gets its trades.
					var late = new BlockingCollection<Trade>();
					conn.Server.NewTrades += x => { foreach (var y in x) late.Add(y); };
					Tick(w, 2, 43200, 4000, 2, 2);
					var t = Take(trades);
					Assert.Equal(TradeDirection.Sell, t.OrderDirection);
					Assert.Equal(4000m, t.Price);
					Assert.Same(t, Take(late));

					w.Write((byte)3);
					Str(w, "o1;o2");
					Assert.Equal(new[] { "o1", "o2" }, Take(lists));
					w.Write((byte)4);
					Str(w, "f1");
					Assert.Equal(new[] { "f1" }, Take(lists));
				}
			}
			finally
			{
				conn.Disconnect();
			}
		}

		[Fact]
		public void PortInUseIsReportedNotConnected()
		{
			var taken = new TcpListener(System.Net.IPAddress.Loopback, 61883);
			taken.Start();
			try
			{
				var conn = new NinjaConnector();
				Exception error = null;
				bool connected = false, down = false;
				conn.Error += e => error = e;
				conn.Connected += () => connected = true;
				conn.Disconnected += () => down = true;
				conn.Connect();
				Assert.IsType<SocketException>(error);
				Assert.True(down);
				Assert.False(connected);
				Assert.False(conn.IsConnected);
			}
			finally
			{
				taken.Stop();
			}
		}

		[Fact]
		public void UnregisteredInstrumentIsRejectedAndDropped()
		{
			var conn = new NinjaConnector();
			conn.Connect();
			try
			{
				using (Handshake(7, out var r, out _))
				{
					Assert.Equal(1, r.ReadByte());
					Assert.Equal(-1, r.BaseStream.ReadByte());
					Assert.DoesNotContain(7L, conn.Connections);
				}
			}
			finally
			{
				conn.Disconnect();
			}
		}

		[Fact]
		public void OnlySubscribedKindsAreRaised()
		{
			var conn = new NinjaConnector();
			var sec = new Security { Id = 43, TickSize = 1m };
			conn.SubscribeToMarketData(sec, SubscriptionType.Trades);
			var seen = new BlockingCollection<object>();
			conn.MarketDepthsUpdate += d => seen.Add(d);
			conn.BestBidAskUpdates += seen.Add;
			conn.NewTrades += t => seen.Add(t.Single());
			conn.Connect();
			try
			{
				using (Handshake(43, out var r, out var w))
				{
					Assert.Equal(0, r.ReadByte());
					Assert.Equal(1m, sec.TickSize);
					Tick(w, 0, 0, 10, 1, 0);
					Tick(w, 1, 0, 11, 1, 1);
					Tick(w, 2, 0, 12, 1, 1);
					var t = Assert.IsType<Trade>(Take(seen));
					Assert.Equal(TradeDirection.Buy, t.OrderDirection);
					Assert.Equal(11m, sec.BestAskPrice);
					Assert.False(seen.TryTake(out _, 200));
				}
			}
			finally
			{
				conn.Disconnect();
			}
		}
	}
}
