/*
 * Connects to a feed client over TCP and turns its line-based text messages into the connector's
 * market-data events; the trading members do nothing. Connect optionally launches the client,
 * waits on a first socket for a "CURRENT PROTOCOL" banner, then opens a second socket whose lines
 * fill MarketsbyID until a closing marker arrives. That marker opens the quote and depth sockets,
 * closes the list socket and replays every remembered security through RegisterSecurity. Each
 * socket has its own buffer, remainder string and ready flag, so only one asynchronous receive is
 * pending per socket. Quote lines starting with 'Q' and depth lines starting with '2' are routed
 * to the IqFeedDataFeed registered under the line's second field, and that object's callbacks
 * raise the events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using Microsoft.Win32;

namespace IQFeedConnector
{
	public partial class IQFeedConnector : BaseLoggerSource, OBVENO.DataFeedsCore.IDataFeedConnector
	{
		/// <summary>
		/// Static, so all connector instances share it. ProcessMarketLine adds one entry per list
		/// line, keyed by the first comma field and holding the next two fields, and OnMarketsList
		/// receives the whole dictionary once the list is complete.
		/// </summary>
		public static SyncDictionary<string, Tuple<string, string>> MarketsbyID = new SyncDictionary<string, Tuple<string, string>>();

		public IEntityFactory Factory { get; set; }

		public string IQClientIP = "127.0.0.1";
		public string Login = string.Empty;
		public string Password = string.Empty;
		/// <summary>
		/// Passed as both the -product and the -version argument when the client is launched.
		/// </summary>
		public string Version = "OBVENO";

		/// <summary>
		/// Keyed by the symbol from GetFeedSymbol. RegisterSecurity adds to it while receive
		/// callbacks read it, so every access goes through Monitor on this dictionary.
		/// </summary>
		private readonly Dictionary<string, IqFeedDataFeed> subscriptions = new Dictionary<string, IqFeedDataFeed>();
		/// <summary>
		/// Each socket has its own buffer, and its ready flag keeps a single BeginReceive pending
		/// so the buffer isn't overwritten mid-read.
		/// </summary>
		private readonly byte[] quoteBuffer = new byte[8096];
		private readonly byte[] lookupBuffer = new byte[8096];
		private readonly byte[] depthBuffer = new byte[8096];
		private AsyncCallback quoteCallback;
		private AsyncCallback lookupCallback;
		private AsyncCallback depthCallback;
		private Socket mainSocket;
		private Socket quoteSocket;
		private Socket depthSocket;
		/// <summary>
		/// Every security passed to RegisterSecurity, one per Instrument, kept so
		/// ResubscribeSecurities can replay them after a connect. Guarded by lock on the list
		/// itself.
		/// </summary>
		private readonly List<OBVENO.DataFeedsCore.Security> securities = new List<OBVENO.DataFeedsCore.Security>();

		public event Action Connected;
		public event Action Disconnected;
		public event Action<SecurityFilter, Exception, IEnumerable<OBVENO.DataFeedsCore.Security>> SearchSecuritiesResult;
		public event Action<OBVENO.DataFeedsCore.Security, Exception> RegisterSecurityResult;
		public event Action<News> NewNews;
		public event Action<MarketDepth> BestBidAskUpdates;
		public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;
		public event Action<IEnumerable<Trade>> NewTrades;
		public event Action<Exception> Error;
		public event Action<IEnumerable<MyTrade>> NewMyTrades;
		public event Action<IEnumerable<Order>> NewOrders;
		public event Action<IEnumerable<Position>> NewPositions;
		public event Action<IEnumerable<Portfolio>> NewPortfolios;
		public event Action<IEnumerable<OBVENO.DataFeedsCore.Security>> NewSecurities;
		public event Action<string, Order> OrdersRegisterFailed;
		public event Action<string, Order> OrdersCancelFailed;
		public event Action<Order> OrderChanged;
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged;
		public event Action<IEnumerable<Position>> PositionsChanged;
		public event Action<SyncDictionary<string, Tuple<string, string>>> OnMarketsList;

		private Socket lookupSocket;
		private bool isConnected;
		private bool marketDataStreamEnabled;
		/// <summary>
		/// True when no receive is pending: StartReceive clears it before BeginReceive and
		/// OnReceive sets it again after EndReceive.
		/// </summary>
		private bool quoteReceiveReady = true;
		/// <summary>
		/// Unterminated tail of the previous chunk, prepended to the next chunk so a line split
		/// across two receives is parsed whole.
		/// </summary>
		private string quoteRemainder = string.Empty;
		private bool lookupReceiveReady = true;
		private string lookupRemainder = string.Empty;
		private string depthText = string.Empty;
		private string depthRemainder = string.Empty;
		private bool depthReceiveReady = true;

		public void ModifyOrder(Order order, Order neworder) { }

		public bool IsSupportedServerOCO => false;

		public bool IsSupportedStopOrders => false;

		public bool IsSupportedTradingFunctions => false;

		public IEnumerable<string> GetRoutes(OBVENO.DataFeedsCore.Security security)
		{
			return Enumerable.Empty<string>();
		}

		public IEnumerable<Portfolio> GetPortfolios(OBVENO.DataFeedsCore.Security security)
		{
			return Enumerable.Empty<Portfolio>();
		}

		/// <summary>
		/// Returns a new empty list on each call, not the registered securities.
		/// </summary>
		public IEnumerable<OBVENO.DataFeedsCore.Security> Securities { get { return new List<OBVENO.DataFeedsCore.Security>(); } }

		public IEnumerable<Portfolio> Portfolios => new List<Portfolio>();

		public bool IsConnected
		{
			get { return this.isConnected; }
		}

		private void SetConnected(bool value) { this.isConnected = value; }

		public bool IsSupportedRussianMarket => false;

		public bool IsSupportedAmericanFutures => true;

		public bool MarketDataStreamEnabled
		{
			get { return this.marketDataStreamEnabled; }
			set { this.marketDataStreamEnabled = value; }
		}

		public IEnumerable<MyTrade> MyTrades => new List<MyTrade>();
		public IEnumerable<Order> Orders => new List<Order>();
		public IEnumerable<Position> Positions => new List<Position>();
		public bool ServerMode { get; set; }

		/// <summary>
		/// Makes no request to the server: it echoes the filter back as one security and raises
		/// SearchSecuritiesResult synchronously. Forex gets the same tick size and cost that
		/// GetFeedSymbol sets.
		/// </summary>
		public void SearchSecurities(SecurityFilter filter)
		{
			var list = new List<OBVENO.DataFeedsCore.Security>();
			var security = new OBVENO.DataFeedsCore.Security
			{
				Instrument = filter.Code,
				Code = filter.Code,
				Exchange = filter.Exchange,
				Type = filter.Type
			};
			if (filter.Type == SecType.Forex)
			{
				security.TickSize = 0.01M;
				security.TickCost = 1M;
			}
			list.Add(security);
			SearchSecuritiesResult?.SafeInvoke(filter, null, list);
		}

		/// <summary>
		/// Blocks the caller: it sleeps one second after launching the client and reads the first
		/// socket synchronously. Every failure path closes the sockets and raises Disconnected.
		/// Success doesn't raise Connected here; that happens in ResubscribeSecurities once the
		/// market list has been received.
		/// </summary>
		public void Connect()
		{
			try
			{
				SetConnected(false);

				var param = $"-product {Version} -version {Version} -login {Login} -password {Password}";

				if (IQClientIP == "127.0.0.1")
				{
					this.LogInfo("Starting IQFeed remotely.");
					Process.Start(@"IQFeed\IQConnect_Free.exe", param);
					Thread.Sleep(1000);
				}

				mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				var ip = IPAddress.Parse(IQClientIP);
				var port = GetPort("Port.Lookup");
				var service = new IPEndPoint(ip, port);
				this.LogInfo("Trying to connect to IQConnect (1)...");
				try
				{
					mainSocket.Connect(service);
					this.LogInfo("IQConnect connected.");
				}
				catch (Exception ex)
				{
					this.LogError("Connecting error to IQFeed Connect.", ex);
					CloseSockets();
					Disconnected?.SafeInvoke();
					return;
				}
				// The 60-second deadline is checked only after a Receive returns data, inside the
				// loop.
				var now = DateTime.Now;
				var buffer = new byte[32767];
				var established = false;
				int count;
				// The loop ends when the banner is seen or when Receive returns 0 because the
				// server closed the connection. Either way control reaches ConnectLookupSocket.
				while (!established && (count = mainSocket.Receive(buffer)) > 0)
				{
					if (DateTime.Now > now.AddSeconds(60))
					{
						this.LogInfo("Connection timeout.");
						CloseSockets();
						Disconnected?.SafeInvoke();
						return;
					}
					var text = Encoding.ASCII.GetString(buffer, 0, count);
					this.LogInfo(text);
					// This socket serves only to wait for the banner, so it is shut down as soon
					// as the banner appears.
					if (text.Contains("CURRENT PROTOCOL"))
					{
						this.LogInfo("");
						this.LogInfo("-> Main connection ESTABLISHED");
						mainSocket.Shutdown(SocketShutdown.Both);
						mainSocket.Close();
						established = true;
					}
				}
				ConnectLookupSocket();
			}
			catch (Exception ex)
			{
				this.LogError("Connecting error to IQFeed Connect.", ex);
				CloseSockets();
				Disconnected?.SafeInvoke();
			}
		}

		/// <summary>
		/// Uses Invoke instead of SafeInvoke, and the empty catch swallows exceptions from
		/// CloseSockets and from Disconnected handlers alike.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				CloseSockets();
				Disconnected?.Invoke();
			}
			catch
			{
			}
		}

		public void CancelOrder(Order order) { }

		public void RegisterOrder(Order order) { }

		public void RegisterOrders(IEnumerable<Order> orders) { }

		public void SubscribeToMarketData(OBVENO.DataFeedsCore.Security security, SubscriptionType subscriptionTypes)
		{
			RegisterSecurity(security);
		}

		public void ModifyOrder(Order order, decimal? price, int? volume) { }

		public void ModifyOrder(Order order, decimal price) { }

		/// <summary>
		/// Sets the connected flag first because RegisterSecurity returns early while disconnected.
		/// Iterates a GetRange copy, and since lock is reentrant on the same thread,
		/// RegisterSecurity can take the securities lock again inside this loop. Connected is
		/// raised only after all watches are sent.
		/// </summary>
		private void ResubscribeSecurities()
		{
			SetConnected(true);
			lock (securities)
			{
				var list = securities.GetRange(0, securities.Count);
				foreach (var security in list)
				{
					SubscribeToMarketData(security, SubscriptionType.All);
				}
			}
			Connected?.SafeInvoke();
		}

		/// <summary>
		/// Sends S,CONNECT and starts a receive tagged "L2". Every line on this socket goes to
		/// ProcessMarketLine until the end-of-list marker.
		/// </summary>
		private void ConnectLookupSocket()
		{
			lookupSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			var ip = IPAddress.Parse(IQClientIP);
			var port = GetPort("Port.Level2");
			var ep = new IPEndPoint(ip, port);
			try
			{
				lookupSocket.Connect(ep);
				Send("S,CONNECT\r\n", SocketTarget.LOOK);
				StartReceive("L2");
			}
			catch (SocketException ex)
			{
				this.LogError("Connecting error to IQFeed Connect.", ex);
				CloseSockets();
				Disconnected?.SafeInvoke();
			}
		}

		/// <summary>
		/// Sets protocol 6.1 and starts the "L1" receive, whose lines go to ProcessQuoteLine. A
		/// SocketException on connect is swallowed, and the market list request is sent afterwards
		/// in both cases.
		/// </summary>
		private void ConnectQuoteSocket()
		{
			quoteSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			var ip = IPAddress.Parse(IQClientIP);
			var port = GetPort("Port.Level1");
			var ep = new IPEndPoint(ip, port);
			try
			{
				quoteSocket.Connect(ep);
				Send("S,SET PROTOCOL,6.1\r\n", SocketTarget.L1);
				StartReceive("L1");
			}
			catch (SocketException) { }
			Send("S,MARKET LIST REQUEST\r\n", SocketTarget.L1);
		}

		/// <summary>
		/// The tag picks the socket, buffer and callback. It is also passed as AsyncState so
		/// OnReceive knows which socket completed. Each callback delegate is created once and
		/// reused.
		/// </summary>
		private void StartReceive(string str)
		{
			try
			{
				if (str.Equals("L1"))
				{
					if (quoteCallback == null)
					{
						quoteCallback = new AsyncCallback(OnReceive);
					}
					if (quoteReceiveReady)
					{
						quoteReceiveReady = false;
						quoteSocket.BeginReceive(quoteBuffer, 0, quoteBuffer.Length, SocketFlags.None, quoteCallback, str);
					}
				}
				if (str.Equals("L2"))
				{
					if (lookupCallback == null)
					{
						lookupCallback = new AsyncCallback(OnReceive);
					}
					if (lookupReceiveReady)
					{
						lookupReceiveReady = false;
						lookupSocket.BeginReceive(lookupBuffer, 0, lookupBuffer.Length, SocketFlags.None, lookupCallback, str);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// A 0-byte EndReceive means the server closed the stream, and any exception also
		/// disconnects. The receive is re-armed only after the whole chunk has been parsed.
		/// </summary>
		private void OnReceive(IAsyncResult ar)
		{
			var text = string.Empty;
			try
			{
				if (ar.AsyncState.ToString().Equals("L1"))
				{
					var count = quoteSocket.EndReceive(ar);
					quoteReceiveReady = true;
					if (count == 0)
					{
						CloseSockets();
						Disconnected?.SafeInvoke();
						return;
					}
					text = Encoding.ASCII.GetString(quoteBuffer, 0, count);
					text = quoteRemainder + text;
					quoteRemainder = string.Empty;
					var line = string.Empty;
					var index = -1;
					// Splits on '\n' and carries any unterminated tail into the next receive. A
					// '\n' at index 0 yields an empty line.
					while (text.Length > 0)
					{
						index = text.IndexOf('\n');
						if (index >= 0)
						{
							line = text.Substring(0, index);
							ProcessQuoteLine(line);
							text = text.Substring(line.Length + 1);
						}
						else
						{
							quoteRemainder = text;
							text = string.Empty;
						}
					}
					StartReceive("L1");
				}
				if (ar.AsyncState.ToString().Equals("L2"))
				{
					var count = lookupSocket.EndReceive(ar);
					lookupReceiveReady = true;
					if (count == 0)
					{
						CloseSockets();
						Disconnected?.SafeInvoke();
						return;
					}
					text = Encoding.ASCII.GetString(lookupBuffer, 0, count);
					text = lookupRemainder + text;
					lookupRemainder = string.Empty;
					var line = string.Empty;
					var index = -1;
					// Example: with remainder "A,B" and chunk "C,1\nD,2", the loop hands "A,BC,1"
					// to ProcessMarketLine and keeps "D,2" as the new remainder.
					while (text.Length > 0)
					{
						index = text.IndexOf('\n');
						if (index > 0)
						{
							line = text.Substring(0, index);
							ProcessMarketLine(line);
							text = text.Substring(line.Length + 1);
						}
						else
						{
							lookupRemainder = text;
							text = string.Empty;
						}
					}
					StartReceive("L2");
				}
			}
			catch
			{
				CloseSockets();
				Disconnected?.SafeInvoke();
			}
		}

		/// <summary>
		/// Ordinary lines must hold at least three comma fields. Fewer fields throw on parts[1] or
		/// parts[2], and OnReceive's catch then disconnects.
		/// </summary>
		private void ProcessMarketLine(string str)
		{
			// A line containing the resource text ends the list. It publishes MarketsbyID, opens
			// the quote and depth sockets, closes this socket and replays subscriptions, in that
			// order, so the watches go out on sockets that are already open.
			if (str.Contains(TextResources.GetText(592396967)))
			{
				OnMarketsList?.SafeInvoke(MarketsbyID);
				ConnectQuoteSocket();
				ConnectDepthSocket();
				lookupSocket.Shutdown(SocketShutdown.Both);
				lookupSocket.Close();
				ResubscribeSecurities();
				return;
			}
			var parts = str.Split(new[] { ',' });
			MarketsbyID.Add(parts[0], new Tuple<string, string>(parts[1], parts[2]));
		}

		/// <summary>
		/// Uses the "Port" value under the current user's startup key when the key exists,
		/// otherwise the per-name default. A name not listed leaves text empty, and Convert.ToInt32
		/// then throws FormatException.
		/// </summary>
		private int GetPort(string portName)
		{
			var startupKey = Registry.CurrentUser.OpenSubKey("Software\\DTN\\IQFeed\\AppData\\Startup\\");
			var text = string.Empty;
			switch (portName)
			{
				case "Port.Level1":
					text = startupKey != null ? startupKey.GetValue("Port", "5009").ToString() : "5009";
					break;
				case "Port.Level2":
					text = startupKey != null ? startupKey.GetValue("Port", "9200").ToString() : "9200";
					break;
				case "Port.Admin":
					text = startupKey != null ? startupKey.GetValue("Port", "9300").ToString() : "9300";
					break;
				case "Port.Lookup":
					text = startupKey != null ? startupKey.GetValue("Port", "9100").ToString() : "9100";
					break;
				case "Port.Listened":
					text = startupKey != null ? startupKey.GetValue("Port", "5008").ToString() : "5008";
					break;
			}

			return Convert.ToInt32(text);
		}

		/// <summary>
		/// Each socket is closed in its own try, so a null or already closed socket doesn't stop
		/// the others. The one-second sleep runs on whatever thread calls this, including receive
		/// callbacks.
		/// </summary>
		private void CloseSockets()
		{
			try
			{
				mainSocket.Shutdown(SocketShutdown.Both);
				mainSocket.Close();
			}
			catch { }
			try
			{
				quoteSocket.Shutdown(SocketShutdown.Both);
				quoteSocket.Close();
			}
			catch { }
			try
			{
				depthSocket.Shutdown(SocketShutdown.Both);
				depthSocket.Close();
			}
			catch { }
			Thread.Sleep(1000);
			SetConnected(false);
		}

		/// <summary>
		/// Returns the same constant regardless of state.
		/// </summary>
		public string ConnectionState()
		{
			return "START";
		}

		/// <summary>
		/// Always remembers the security first, so a call made while disconnected is replayed by
		/// ResubscribeSecurities. Empty symbols, for unknown roots, send nothing. Locks are taken
		/// in the order securities then subscriptions, and the receive callbacks take only
		/// subscriptions.
		/// </summary>
		public void RegisterSecurity(OBVENO.DataFeedsCore.Security security)
		{
			lock (securities)
			{
				if (securities.FirstOrDefault((item) => item.Instrument == security.Instrument) == null)
				{
					securities.Add(security);
				}
				if (!IsConnected)
				{
					return;
				}
				var numL = GetFeedSymbol(security);
				if (numL == string.Empty)
				{
					return;
				}
				// The watch is sent to both the quote and depth sockets on every call, even when
				// the symbol already has a subscription.
				AddWatch(numL);
				bool lockTaken = false;
				try
				{
					Monitor.Enter(subscriptions, ref lockTaken);
					// Only the first registration of a symbol creates an IqFeedDataFeed and wires
					// its quote, depth-batch and trade output to this connector's events.
					if (!subscriptions.ContainsKey(numL))
					{
						var numT = new IqFeedDataFeed(security);
						subscriptions.Add(numL, numT);
						numT.SubscribeDepth(NewLv1Quote);
						numT.SubscribeDepthBatch(list =>
						{
							MarketDepthsUpdate?.SafeInvoke(list);
						});
						numT.SubscribeTrades(NewLv1Trade);
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(subscriptions);
					}
				}
			}
		}

		/// <summary>
		/// Each trade is raised alone as a one-item list.
		/// </summary>
		private void NewLv1Trade(Trade trade)
		{
			NewTrades?.SafeInvoke(new List<Trade> { trade });
		}

		private void NewLv1Quote(MarketDepth depth)
		{
			BestBidAskUpdates?.SafeInvoke(depth);
		}

		/// <summary>
		/// Builds the watch symbol from the table prefix, the month letter and the year, where the
		/// year is the current decade plus the last digit of Code. For example, in the 2020s Code
		/// "AUDH5" gives "6A0" + 'H' + 25 = "6A0H25". Code must hold at least two characters and
		/// end in a digit, or Substring or
		/// Convert throws.
		/// </summary>
		private string GetFeedSymbol(OBVENO.DataFeedsCore.Security security)
		{
			// Forex symbols pass through unchanged, and this also overwrites the security's tick
			// size and cost.
			if (security.Type == SecType.Forex)
			{
				security.TickSize = 0.01M;
				security.TickCost = 1;

				return security.Instrument;
			}
			var dictionary = new Dictionary<string, string>()
	{
		{ "AFZ", "AD0" },
		{ "ANG", "NK0" },
		{ "ANU", "8PU" },
		{ "ANZ", "8PZ" },
		{ "AUD", "6A0" },
		{ "BBG", "BT0" },
		{ "BGG", "BP0" },
		{ "BLL", "B80" },
		{ "BSG", "YR0" },
		{ "BTC", "BTC" },
		{ "BZG", "BZ0" },
		{ "CAG", "CB0" },
		{ "CCG", "CC0" },
		{ "CGG", "CD0" },
		{ "CHZ", "CHF" },
		{ "CNG", "CNH" },
		{ "CUG", "CU0" },
		{ "CZZ", "6C0" },
		{ "DAT", "6SU" },
		{ "DAZ", "6SZ" },
		{ "DCG", "DC0" },
		{ "DTH", "6S0" },
		{ "DXZ", "DX0" },
		{ "ECZ", "6E0" },
		{ "EET", "DY0" },
		{ "EGG", "YM0" },
		{ "EHG", "EH0" },
		{ "ELT", "DH0" },
		{ "ELZ", "DL0" },
		{ "ETH", "ETH" },
		{ "EUZ", "RX0" },
		{ "EWT", "DZ0" },
		{ "FAT", "FDU" },
		{ "FAZ", "FDZ" },
		{ "FCG", "FT0" },
		{ "FEG", "FC0" },
		{ "FFG", "GF0" },
		{ "FLG", "MX0" },
		{ "FNG", "GI0" },
		{ "FPG", "FP0" },
		{ "FZZ", "FVS" },
		{ "GCG", "GC0" },
		{ "GDK", "XAB" },
		{ "GDZ", "F50" },
		{ "GHG", "XGB" },
		{ "GIG", "GX0" },
		{ "GLT", "O10" },
		{ "GLZ", "O30" },
		{ "GNK", "3CK" }
	};
			var text = security.Code.Substring(0, security.Code.Length - 2);
			var monthCode = security.Code[security.Code.Length - 2];
			var year = 0;
			var yearDigit = security.Code[security.Code.Length - 1];
			year = DateTime.Now.Year / 10 % 10 * 10 + Convert.ToInt32(yearDigit.ToString());
			// "GE" is remapped to the "CGG" root, so it resolves to prefix "CD0".
			if (text == "GE")
			{
				text = "CGG";
			}
			// An unmapped root yields string.Empty, which RegisterSecurity treats as a signal to
			// skip the watch.
			if (!dictionary.ContainsKey(text))
			{
				return string.Empty;
			}
			var result = dictionary[text] + monthCode + year;

			return result;
		}

		/// <summary>
		/// L0 makes Send write the same command to both the quote and depth sockets.
		/// </summary>
		private void AddWatch(string str)
		{
			Send(string.Format("S,WATCH,{0}\r\n", str), SocketTarget.L0);
		}

		/// <summary>
		/// Only the first character and the fields of the line are inspected. Lines starting
		/// with 'T' or with anything other than '2' are dropped. The second field must exactly
		/// match a key in subscriptions, which are the symbols built by GetFeedSymbol.
		/// </summary>
		private void ProcessDepthLine(string str)
		{
			if (string.IsNullOrEmpty(str)) { return; }
			if (str[0] == 'T') { return; }
			if (str[0] != '2') { return; }
			var text = str;
			var separator = new[] { ',' };
			var parts = text.Split(separator);
			// A line starting with '2' but holding no comma throws here, and the exception
			// propagates to OnDepthReceive's catch.
			var value = parts[1];
			var lockTaken = false;
			try
			{
				Monitor.Enter(subscriptions, ref lockTaken);
				if (subscriptions.ContainsKey(value))
				{
					// The whole split line, including its first field, is handed to the feed
					// object while the lock is held.
					subscriptions[value].PublishDepthPair(parts);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(subscriptions);
				}
			}
		}

		private void ProcessQuoteLine(string str)
		{
			try
			{
				this.LogDebug(str);
				// An empty line throws on str[0], and the outer catch drops it along with any
				// other parse error.
				if (str[0] == 'T')
				{
					return;
				}
				if (str[0] != 'Q')
				{
					return;
				}
				var text = str;
				var separator = new[] { ',' };
				var parts = text.Split(separator);
				// If the server ends lines with "\r\n", the '\r' stays attached to the last field
				// in parts.
				var symbol = parts[1];
				var lockTaken = false;
				try
				{
					Monitor.Enter(subscriptions, ref lockTaken);
					if (subscriptions.ContainsKey(symbol))
					{
						subscriptions[symbol].ProcessMarketData(parts);
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(subscriptions);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Routing: L0 goes to the quote and depth sockets, L1 to quote only, L2 to depth only,
		/// LOOK to the list socket. Only SocketException is caught and logged.
		/// </summary>
		private void Send(string str, SocketTarget gt)
		{
			var bytes = new byte[str.Length];
			// ASCII encoding, so any non-ASCII character in the command is sent as '?'.
			bytes = Encoding.ASCII.GetBytes(str);
			var count = bytes.Length;
			try
			{
				if (gt == SocketTarget.L0 || gt == SocketTarget.L1)
				{
					quoteSocket.Send(bytes, count, SocketFlags.None);
				}
				if (gt == SocketTarget.L0 || gt == SocketTarget.L2)
				{
					depthSocket.Send(bytes, count, SocketFlags.None);
				}
				if (gt == SocketTarget.LOOK)
				{
					lookupSocket.Send(bytes, count, SocketFlags.None);
				}
				this.LogDebug(str);
			}
			catch (SocketException ex)
			{
				this.LogError("IQFeed sending error.", ex);
			}
		}

		/// <summary>
		/// Connects on the Level2 port and writes the field-selection command directly rather than
		/// through Send. A failed connect is swallowed and no depth receive is started.
		/// </summary>
		private void ConnectDepthSocket()
		{
			depthSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			var address = IPAddress.Parse(IQClientIP);
			var port = GetPort("Port.Level2");
			var endpoint = new IPEndPoint(address, port);
			try
			{
				depthSocket.Connect(endpoint);
				var text = "S,SELECT UPDATE FIELDS,Symbol,Change,Close,High,Low,Open,Most Recent Trade,Most Recent Trade Date,Most Recent Trade Size,Total Volume,Last,Last Date/Time,Bid,Bid Date/Time,Ask,Ask Date/Time,Close Range 2,Open Interest,Most Recent Trade Market Center\r\n";
				var bytes = new byte[text.Length];
				bytes = Encoding.ASCII.GetBytes(text);
				var count = bytes.Length;
				depthSocket.Send(bytes, count, SocketFlags.None);
				StartDepthReceive("L1U");
			}
			catch (SocketException) { }
		}

		/// <summary>
		/// Only the "L1U" tag starts a receive; any other tag does nothing.
		/// </summary>
		private void StartDepthReceive(string str)
		{
			try
			{
				if (str.Equals("L1U"))
				{
					if (depthCallback == null)
					{
						depthCallback = new AsyncCallback(OnDepthReceive);
					}
					if (depthReceiveReady)
					{
						depthReceiveReady = false;
						depthSocket.BeginReceive(depthBuffer, 0, depthBuffer.Length, SocketFlags.None, depthCallback, str);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Passes each complete line of the chunk to ProcessDepthLine, and keeps only the text
		/// after the last '\n' as a remainder. Exceptions are swallowed without disconnecting.
		/// </summary>
		private void OnDepthReceive(IAsyncResult ar)
		{
			try
			{
				if (ar.AsyncState.ToString().Equals("L1U"))
				{
					var count = 0;
					count = depthSocket.EndReceive(ar);
					depthReceiveReady = true;
					// Unlike OnReceive, a 0-byte read returns without disconnecting and without
					// re-arming the receive.
					if (count == 0)
					{
						return;
					}
					depthText = depthRemainder + Encoding.ASCII.GetString(depthBuffer, 0, count);
					depthRemainder = string.Empty;
					var index = depthText.IndexOf('\n');
					var end = 0;
					// Finds the position just past the last '\n'. For "2,A\n2,B\n2,C": index 3
					// gives end 4, index 7 gives end 8, then -1, so "2,C" becomes the remainder
					// and "2,A\n2,B\n" is parsed.
					while (index >= 0)
					{
						end = index + 1;
						index = depthText.IndexOf('\n', end);
					}
					if (depthText.Length > end)
					{
						depthRemainder = depthText.Substring(end);
						depthText = depthText.Remove(end);
					}
					// Splitting text that ends in '\n' yields a trailing empty string, which
					// ProcessDepthLine ignores.
					foreach (var line in depthText.Split('\n'))
					{
						ProcessDepthLine(line);
					}
					depthText = string.Empty;
					StartDepthReceive("L1U");
				}
			}
			catch { }
		}

		/// <summary>
		/// Shows only the login, never the password.
		/// </summary>
		public override string ToString()
		{
			var result = "Login: " + Login;
			return result;
		}
	}
}
