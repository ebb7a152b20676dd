// Stand-in for Transaq's TXML connector library (native txmlconnector.dll): its six calls, answering the XML commands and pushing callback XML from what was sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TXmlConnector
{
	/// <summary>
	/// LoadLibrary/GetProcAddress take the OS loader's place: any existing file loads, and the exports are
	/// the public calls below. Strings cross as zero-terminated UTF-8 in HGlobal memory; answers are freed
	/// by FreeMemory. Callbacks come in order from one thread, a little after the command that caused them.
	/// The market: two securities (secid 1 SBER on TQBR, 2 SiZ5 on FUT); orders rest until moved or
	/// cancelled, and the order book and quotation are built from the resting limit orders.
	/// </summary>
	public static class TxmlLibrary
	{
		private sealed class Sec { public int Id, Market, Lot, Decimals; public string Code, Board; public decimal Step, PointCost; }
		private sealed class Ord { public long Tid, No; public Sec Sec; public string Client, BuySell, Status; public decimal Price, Trigger; public int Qty; public bool Stop; }

		private static readonly string[] Exports = { "Initialize", "UnInitialize", "SetLogLevel", "SetCallback", "SendCommand", "FreeMemory" };
		private static readonly Sec[] Secs =
		{
			new Sec { Id = 1, Market = 2, Lot = 10, Decimals = 2, Code = "SBER", Board = "TQBR", Step = 0.01m, PointCost = 1 },
			new Sec { Id = 2, Market = 4, Lot = 1, Decimals = 0, Code = "SiZ5", Board = "FUT", Step = 1, PointCost = 100 },
		};
		private static readonly object Sync = new object();
		private static readonly Dictionary<long, Ord> Orders = new Dictionary<long, Ord>();
		private static readonly HashSet<string> Subscriptions = new HashSet<string>();
		private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
		private static readonly BlockingCollection<Tuple<DateTime, string>> Outgoing = new BlockingCollection<Tuple<DateTime, string>>();
		private static Delegate _callback;
		private static Thread _pusher;
		private static int _handles;
		private static long _lastId = 1000;
		private static string _login;

		public static IntPtr LoadLibrary(string fileName) => File.Exists(fileName) ? new IntPtr(Interlocked.Increment(ref _handles)) : IntPtr.Zero;

		public static MethodInfo GetProcAddress(IntPtr module, string name) =>
			module != IntPtr.Zero && Exports.Contains(name) ? typeof(TxmlLibrary).GetMethod(name) : null;

		public static IntPtr Initialize(IntPtr logPath, int logLevel) => IntPtr.Zero;

		public static IntPtr UnInitialize() => IntPtr.Zero;

		public static IntPtr SetLogLevel(int logLevel) => IntPtr.Zero;

		public static bool SetCallback(Delegate callback)
		{
			lock (Sync)
			{
				_callback = callback;
				if (_pusher == null)
					(_pusher = new Thread(Push) { IsBackground = true, Name = "TXML stand-in" }).Start();
			}
			return true;
		}

		public static bool FreeMemory(IntPtr data)
		{
			Marshal.FreeHGlobal(data);
			return true;
		}

		public static IntPtr SendCommand(IntPtr data)
		{
			var len = 0;
			while (Marshal.ReadByte(data, len) != 0) len++;
			var bytes = new byte[len];
			Marshal.Copy(data, bytes, 0, len);
			string answer;
			try
			{
				lock (Sync)
					answer = Execute(XElement.Parse(Encoding.UTF8.GetString(bytes)));
			}
			catch (Exception ex)
			{
				answer = Fail(ex.Message);
			}
			return ToHGlobal(answer);
		}

		private static string Execute(XElement cmd)
		{
			var id = (string)cmd.Attribute("id");
			if (id == "connect")
				return Connect(cmd);
			if (_login == null)
				return Fail("Not connected");

			switch (id)
			{
				case "disconnect":
					_login = null;
					Subscriptions.Clear();
					Callback("<server_status connected=\"false\"/>");
					return Ok();
				case "subscribe":
				case "unsubscribe":
					foreach (var kind in cmd.Elements())
						foreach (var s in kind.Elements("security"))
						{
							var sec = Secs.FirstOrDefault(x => x.Code == (string)s.Element("seccode") && x.Board == (string)s.Element("board"));
							if (sec == null)
								return Fail("Unknown security " + s.Element("seccode")?.Value);
							var key = kind.Name + "/" + sec.Id;
							if (id == "unsubscribe")
								Subscriptions.Remove(key);
							else if (Subscriptions.Add(key))
								PublishBook(sec, new Dictionary<decimal, int[]>(), kind.Name.LocalName);
						}
					return Ok();
				case "neworder":
				case "newstoporder":
					return NewOrder(cmd, id == "newstoporder");
				case "moveorder":
				case "cancel":
				case "cancel_orders":
					var old = Orders.TryGetValue((long)cmd.Element("transactionid"), out var o) ? o : null;
					if (old == null || old.Stop != (id == "cancel_orders") || (old.Status != "active" && old.Status != "watching"))
						return Fail("Order not found " + cmd.Element("transactionid").Value);
					var book = Book(old.Sec);
					old.Status = "cancelled";
					Ord moved = null;
					if (id == "moveorder")
						moved = Add(new Ord { Sec = old.Sec, Client = old.Client, BuySell = old.BuySell, Status = "active",
							Price = (decimal)cmd.Element("price"), Qty = (int)cmd.Element("quantity") });
					Callback("<orders>" + OrderXml(old) + (moved == null ? "" : OrderXml(moved)) + "</orders>");
					PublishBook(old.Sec, book);
					return Ok(moved?.Tid);
				case "change_pass":
					if ((string)cmd.Attribute("oldpass") != Passwords[_login])
						return Fail("Wrong password");
					Passwords[_login] = (string)cmd.Attribute("newpass");
					return Ok();
				default:
					return Fail("Unknown command " + id);
			}
		}

		/// <summary>
		/// Login, password, host and port must all be given; a login keeps the password it first came
		/// with (or changed to). A refusal comes as server_status error, as a lost connection does.
		/// </summary>
		private static string Connect(XElement cmd)
		{
			var login = (string)cmd.Element("login");
			var password = (string)cmd.Element("password");
			if (new[] { login, password, (string)cmd.Element("host"), (string)cmd.Element("port") }.Any(string.IsNullOrEmpty)
				|| (Passwords.TryGetValue(login, out var known) && known != password))
			{
				Callback("<server_status connected=\"error\">Wrong login, password or address</server_status>");
				return Ok();
			}

			Passwords[login] = password;
			_login = login;
			Callback("<server_status connected=\"true\"/>");
			Callback($"<client id=\"{Esc(login)}\"><currency>SUR</currency></client>");
			Callback("<securities>" + string.Concat(Secs.Select(s =>
				$"<security secid=\"{s.Id}\" active=\"true\"><seccode>{s.Code}</seccode><board>{s.Board}</board><market>{s.Market}</market>" +
				$"<shortname>{s.Code}</shortname><decimals>{s.Decimals}</decimals><minstep>{Inv(s.Step)}</minstep><lotsize>{s.Lot}</lotsize>" +
				$"<point_cost>{Inv(s.PointCost)}</point_cost></security>")) + "</securities>");
			return Ok();
		}

		/// <summary>
		/// The security is named as "board_code_..."; a stop order waits for its trigger, a limit order rests.
		/// </summary>
		private static string NewOrder(XElement cmd, bool stop)
		{
			var code = ((string)cmd.Element("active_security_id") ?? "").Split('_').ElementAtOrDefault(1);
			var sec = Secs.FirstOrDefault(s => s.Code == code);
			if (sec == null)
				return Fail("Unknown security " + code);

			var sl = stop ? cmd.Element("stoploss") : cmd;
			var book = Book(sec);
			var order = Add(new Ord
			{
				Sec = sec, Client = (string)cmd.Element("account_id"), BuySell = (string)cmd.Element("buysell"), Stop = stop,
				Status = stop ? "watching" : "active", Price = (decimal?)sl.Element(stop ? "orderprice" : "price") ?? 0,
				Trigger = stop ? (decimal)sl.Element("stop_loss_activationprice") : 0, Qty = (int)sl.Element("quantity"),
			});
			Callback("<orders>" + OrderXml(order) + "</orders>");
			PublishBook(sec, book);
			return Ok(order.Tid);
		}

		private static Ord Add(Ord order)
		{
			order.Tid = ++_lastId;
			order.No = order.Tid + 500000;
			return Orders[order.Tid] = order;
		}

		private static string OrderXml(Ord o)
		{
			var body = $"<secid>{o.Sec.Id}</secid><board>{o.Sec.Board}</board><client>{Esc(o.Client)}</client><status>{o.Status}</status>";
			var time = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
			return o.Stop
				? $"<stoporder transactionid=\"{o.Tid}\">{body}<buysell>{o.BuySell}</buysell><accepttime>{time}</accepttime><stoploss>" +
				  $"<buysell>{o.BuySell}</buysell><trigger>{Inv(o.Trigger)}</trigger>{(o.Price == 0 ? "" : "<price>" + Inv(o.Price) + "</price>")}" +
				  $"<quantity>{o.Qty}</quantity><board>{o.Sec.Board}</board></stoploss></stoporder>"
				: $"<order transactionid=\"{o.Tid}\"><orderno>{o.No}</orderno>{body}<buysell>{o.BuySell}</buysell><time>{time}</time>" +
				  $"<price>{Inv(o.Price)}</price><quantity>{o.Qty}</quantity><balance>{o.Qty}</balance></order>";
		}

		/// <summary>Volume per price of the resting limit orders: [bid, offer].</summary>
		private static Dictionary<decimal, int[]> Book(Sec sec)
		{
			var book = new Dictionary<decimal, int[]>();
			foreach (var o in Orders.Values.Where(o => o.Sec == sec && !o.Stop && o.Status == "active" && o.Price != 0))
			{
				if (!book.TryGetValue(o.Price, out var level))
					book[o.Price] = level = new int[2];
				level[o.BuySell == "B" ? 0 : 1] += o.Qty;
			}
			return book;
		}

		/// <summary>
		/// To subscribers: quotes as the changes against the book before (-1 removes a level), quotations
		/// as the best bid and offer. kind limits it to one feed (a new subscription's first snapshot).
		/// </summary>
		private static void PublishBook(Sec sec, Dictionary<decimal, int[]> before, string kind = null)
		{
			var now = Book(sec);
			if ((kind ?? "quotes") == "quotes" && Subscriptions.Contains("quotes/" + sec.Id))
			{
				var changes = before.Keys.Union(now.Keys).Select(p => !now.TryGetValue(p, out var l)
						? $"<quote secid=\"{sec.Id}\"><price>{Inv(p)}</price><buy>-1</buy></quote>"
						: before.TryGetValue(p, out var b) && b.SequenceEqual(l) ? ""
						: $"<quote secid=\"{sec.Id}\"><price>{Inv(p)}</price>{(l[0] > 0 ? "<buy>" + l[0] + "</buy>" : "")}{(l[1] > 0 ? "<sell>" + l[1] + "</sell>" : "")}</quote>");
				var quotes = string.Concat(changes);
				if (quotes.Length > 0)
					Callback("<quotes>" + quotes + "</quotes>");
			}

			if ((kind ?? "quotations") == "quotations" && Subscriptions.Contains("quotations/" + sec.Id))
			{
				var bid = now.Where(p => p.Value[0] > 0).OrderByDescending(p => p.Key).FirstOrDefault();
				var offer = now.Where(p => p.Value[1] > 0).OrderBy(p => p.Key).FirstOrDefault();
				Callback($"<quotations><quotation secid=\"{sec.Id}\"><board>{sec.Board}</board><seccode>{sec.Code}</seccode>" +
				         (bid.Value == null ? "" : $"<bid>{Inv(bid.Key)}</bid><biddepth>{bid.Value[0]}</biddepth>") +
				         (offer.Value == null ? "" : $"<offer>{Inv(offer.Key)}</offer><offerdepth>{offer.Value[1]}</offerdepth>") +
				         "</quotation></quotations>");
			}
		}

		// The connection's latency: what a command causes reaches the caller well after its answer.
		private static void Callback(string xml) => Outgoing.Add(Tuple.Create(DateTime.UtcNow.AddMilliseconds(100), xml));

		private static void Push()
		{
			foreach (var item in Outgoing.GetConsumingEnumerable())
			{
				var wait = item.Item1 - DateTime.UtcNow;
				if (wait > TimeSpan.Zero)
					Thread.Sleep(wait);
				try { _callback?.DynamicInvoke(ToHGlobal(item.Item2)); }
				catch (Exception) { }
			}
		}

		private static IntPtr ToHGlobal(string s)
		{
			var bytes = Encoding.UTF8.GetBytes(s + "\0");
			var ptr = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, ptr, bytes.Length);
			return ptr;
		}

		private static string Ok(long? tid = null) => tid == null ? "<result success=\"true\"/>" : $"<result success=\"true\" transactionid=\"{tid}\"/>";
		private static string Fail(string message) => $"<result success=\"false\"><message>{Esc(message)}</message></result>";
		private static string Esc(string s) => SecurityElement.Escape(s ?? "");
		private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);
	}
}
