using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.SessionServer;
using Xunit;

namespace Tests.Part018
{
	/// <summary>
	/// Minimal connector: each queued message is "kind|arg|..." handed to a Process* method.
	/// </summary>
	internal sealed class TestConnector : BaseConnector<string, string, string>
	{
		public readonly List<string> Processed = new List<string>();
		public readonly List<int> Threads = new List<int>();
		public readonly List<string> Searched = new List<string>();
		public bool FailRegister;

		public override bool IsSupportedServerOCO => false;
		public override bool IsSupportedStopOrders => false;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => false;
		public override bool IsSupportedAmericanFutures => true;

		public void Post(string message) => Enqueue(message);
		public void Up() => OnConnected();
		public void Down() => OnDisconnected();

		protected override void OnProcess(string message)
		{
			var a = message.Split('|');
			try
			{
				Handle(message, a);
			}
			finally
			{
				lock (Processed)
				{
					Processed.Add(message);
					Threads.Add(Thread.CurrentThread.ManagedThreadId);
				}
			}
		}

		private void Handle(string message, string[] a)
		{
			switch (a[0])
			{
				case "S": ProcessSecurity(a[1], a[2], message, (m, isNew, s) => s.Code = a[1]); break;
				case "T": ProcessTick(a[1], 1, DateTime.Now, TradeDirection.Auto, decimal.Parse(a[2]), 1, "x"); break;
				case "B": ProcessBestBidAsk(a[1], a[2] == "bid" ? MarketDataType.Bid : MarketDataType.Ask, decimal.Parse(a[3]), 5, "x"); break;
				case "O": ProcessOrder(a[1], a[2], long.Parse(a[3]), message, (m, isNew, o) => { if (isNew) o.Direction = OrderDirections.Sell; o.State = OrderStates.Active; }); break;
				case "E": ProcessOrderError(long.Parse(a[1]), a[2]); break;
				case "F": ProcessMyTrade(long.Parse(a[1]), a[2], message, (m, t) => t.Volume = 1); break;
				case "P": ProcessPosition(a[1], a[2], message, (m, isNew, p) => { var changed = p.Volume != int.Parse(a[3]); p.Volume = int.Parse(a[3]); return changed ? true : (bool?)null; }); break;
				case "X": throw new InvalidOperationException(a[1]);
			}
		}

		protected override void OnSearchSecurities(string securityId) => Searched.Add(securityId);
		protected override void OnSearchSecurities(SecurityFilter filter) => throw new NotSupportedException();
		protected override void OnRegisterOrder(Order order) { if (FailRegister) throw new InvalidOperationException("rejected"); }
		protected override void OnDisconnect() { }
		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes) { }
		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes) { }
		protected override void OnModifyOrder(Order order, Order neworder) { }
		protected override void OnCancelOrder(Order order, long extId) { }

		/// <summary>
		/// Waits until the queue has handled count messages.
		/// </summary>
		public void WaitFor(int count)
		{
			var end = DateTime.Now.AddSeconds(5);
			while (true)
			{
				lock (Processed)
					if (Processed.Count >= count)
						return;
				Assert.True(DateTime.Now < end, "queue stalled");
				Thread.Sleep(5);
			}
		}
	}

	public class BaseConnectorTests
	{
		[Fact]
		public void QueueDeliversInOrderOnOneThread()
		{
			var c = new TestConnector();
			for (var i = 0; i < 200; i++)
				c.Post("N|" + i);
			c.WaitFor(200);

			Assert.Equal(Enumerable.Range(0, 200).Select(i => "N|" + i), c.Processed);
			Assert.Single(c.Threads.Distinct());
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, c.Threads[0]);
		}

		[Fact]
		public void ProcessingRaisesModelEvents()
		{
			var c = new TestConnector();
			var events = new ConcurrentQueue<string>();
			c.NewSecurities += s => events.Enqueue("sec " + s.Single().SecurityId);
			c.NewPortfolios += p => events.Enqueue("pf " + p.Single().AccountID);
			c.NewTrades += t => events.Enqueue("tick " + t.Single().Security.Code + " " + t.Single().OrderDirection);
			c.BestBidAskUpdates += d => events.Enqueue("best " + d.Type + " " + d.Security.BestAskPrice);
			c.NewOrders += o => events.Enqueue("new order " + o.Single().ExtId + " " + o.Single().Portfolio.AccountID + " " + o.Single().Security.Code);
			c.OrderChanged += o => events.Enqueue("order " + o.ExtId);
			c.NewMyTrades += t => events.Enqueue("fill " + t.Single().Id + " " + t.Single().OrderDirection + " " + t.Single().Order.ExtId);
			c.NewPositions += p => events.Enqueue("new pos " + p.Single().Volume);
			c.PositionsChanged += p => events.Enqueue("pos " + p.Single().Volume);

			foreach (var m in new[] { "T|ES|10", "T|ES|10", "S|ES|ES@CME", "S|ES|ES@CME", "B|ES|ask|101", "T|ES|101", "O|acc|ES|7", "O|acc|ES|7", "F|7|t1", "F|7|t1", "F|8|t2", "P|acc|ES|2", "P|acc|ES|2", "P|acc|ES|-1" })
				c.Post(m);
			c.WaitFor(14);

			// Ticks of an unknown security are dropped and it is asked for once; the security is new once.
			Assert.Equal(new[] { "ES" }, c.Searched);
			Assert.Equal(new[]
			{
				"sec ES@CME", "best Ask 101", "tick ES Buy", "pf acc", "new order 7 acc ES", "order 7",
				"fill t1 Sell 7", "new pos 2", "pos -1"
			}, events);
			Assert.Single(c.Securities);
			Assert.Single(c.Orders);
			Assert.Single(c.MyTrades);
			Assert.Equal(-1, c.Positions.Single().Volume);
		}

		[Fact]
		public void ErrorsAreRaisedAndProcessingGoesOn()
		{
			var c = new TestConnector();
			var errors = new List<string>();
			c.Error += e => errors.Add(e.Message);
			c.Post("X|boom");
			c.Post("N|after");
			c.WaitFor(2);
			Assert.Equal(new[] { "boom" }, errors);
		}

		[Fact]
		public void OrderFailuresAreReported()
		{
			var c = new TestConnector { FailRegister = true };
			var registerFailed = new List<string>();
			var cancelFailed = new List<string>();
			c.OrdersRegisterFailed += (m, o) => registerFailed.Add(m + " " + o.ExtId);
			c.OrdersCancelFailed += (m, o) => cancelFailed.Add(m + " " + o.ExtId);

			var order = new Order { ExtId = 5 };
			c.RegisterOrder(order);
			Assert.Equal(OrderStates.Failed, order.State);
			Assert.Same(order, c.TryGetOrder(5));

			// An error for a working order is a failed cancel; for another a failed registration.
			c.Post("S|ES|ES"); c.Post("O|acc|ES|6"); c.Post("E|6|cannot cancel"); c.Post("E|5|late reject"); c.Post("E|99|unknown");
			c.WaitFor(5);
			Assert.Equal(new[] { "rejected 5", "late reject 5" }, registerFailed);
			Assert.Equal(new[] { "cannot cancel 6" }, cancelFailed);
			Assert.Equal(OrderStates.Active, c.TryGetOrder(6).State);
		}

		[Fact]
		public void ConnectionEventsFollowTheState()
		{
			var c = new TestConnector();
			var log = new List<string>();
			c.Connected += () => log.Add("up");
			c.Disconnected += () => log.Add("down");
			c.Down();
			c.Up();
			Assert.True(c.IsConnected);
			c.Down();
			c.Down();
			Assert.Equal(new[] { "up", "down" }, log);
			Assert.False(c.IsConnected);
		}

		[Theory]
		[InlineData("01:00", "02:00", "01:30", true)]
		[InlineData("01:00", "02:00", "03:00", false)]
		[InlineData("22:00", "06:00", "23:00", true)]
		[InlineData("22:00", "06:00", "12:00", false)]
		public void ReconnectionWindow(string from, string to, string now, bool can)
		{
			var t = new ReconnectionTimer { From = TimeSpan.Parse(from), To = TimeSpan.Parse(to) };
			Assert.Equal(can, t.CanReconnect(TimeSpan.Parse(now)));
		}
	}

	/// <summary>
	/// Newline-framed text session.
	/// </summary>
	internal sealed class LineSession : SocketSession<string>
	{
		private readonly byte[] _buffer = new byte[7];
		private readonly StringBuilder _pending = new StringBuilder();
		public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
		public readonly BlockingCollection<string> Logouts = new BlockingCollection<string>();

		public LineSession(SessionInfoType type, Socket socket) : base(type, socket) { }

		protected override void SetSendBuffer(ConcurrentQueue<string> items, SocketAsyncEventArgs e)
		{
			var sb = new StringBuilder();
			while (sb.Length < 100 && items.TryDequeue(out var s))
				sb.Append(s).Append('\n');
			var data = Encoding.UTF8.GetBytes(sb.ToString());
			e.SetBuffer(data, 0, data.Length);
		}

		protected override void SetReceiveBuffer(SocketAsyncEventArgs e) => e.SetBuffer(_buffer, 0, _buffer.Length);

		protected override void SendLogout(string reason = null) => Logouts.Add(reason ?? "lost");

		protected override void Process(SocketAsyncEventArgs e)
		{
			_pending.Append(Encoding.ASCII.GetString(e.Buffer, e.Offset, e.BytesTransferred));
			var text = _pending.ToString();
			var end = text.LastIndexOf('\n');
			if (end < 0)
				return;
			foreach (var line in text.Substring(0, end).Split('\n'))
			{
				if (line == "bad")
					CloseClientSocket("bad frame");
				Received.Add(line);
			}
			_pending.Remove(0, end + 1);
		}
	}

	public class SocketSessionTests
	{
		private static Tuple<LineSession, LineSession> Connect()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
				var server = new LineSession(SessionInfoType.Normal, listener.AcceptSocket());
				var session = new LineSession(SessionInfoType.Server, client);
				server.Start();
				session.Start();
				return Tuple.Create(server, session);
			}
			finally
			{
				listener.Stop();
			}
		}

		private static string Take(BlockingCollection<string> c)
		{
			Assert.True(c.TryTake(out var s, 5000), "nothing received");
			return s;
		}

		[Fact]
		public void FramedMessagesGoBothWaysInOrder()
		{
			var pair = Connect();
			var expected = Enumerable.Range(0, 300).Select(i => "message " + i).ToArray();
			foreach (var m in expected)
				pair.Item2.Send(m);
			Assert.Equal(expected, expected.Select(_ => Take(pair.Item1.Received)));

			pair.Item1.Send("reply");
			Assert.Equal("reply", Take(pair.Item2.Received));

			// Stop closes quietly; the other side sees the connection lost.
			pair.Item2.Stop();
			Assert.Equal("lost", Take(pair.Item1.Logouts));
			Assert.True(pair.Item1.IsClosed);
			Assert.Empty(pair.Item2.Logouts);
			pair.Item1.Send("dropped");
		}

		[Fact]
		public void SubclassClosingGivesItsReason()
		{
			var pair = Connect();
			pair.Item2.Send("bad");
			Assert.Equal("bad frame", Take(pair.Item1.Logouts));
			Assert.Equal("lost", Take(pair.Item2.Logouts));
		}
	}
}
