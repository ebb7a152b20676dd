// Stand-in for TWS itself: accounts, a product list, an order book per contract with price-time matching, stops, OCA groups, fills and positions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IBApi
{
	public sealed class Tws
	{
		private static readonly Dictionary<int, Tws> Venues = new Dictionary<int, Tws>();

		/// <summary>The TWS on this port; it lives as long as the process.</summary>
		public static Tws At(int port)
		{
			lock (Venues)
			{
				if (!Venues.TryGetValue(port, out var tws))
					Venues[port] = tws = new Tws();
				return tws;
			}
		}

		/// <summary>Managed accounts and their cash.</summary>
		public readonly Dictionary<string, double> Accounts = new Dictionary<string, double>();

		/// <summary>Allocation profiles XML for an adviser login; null for a plain account.</summary>
		public string FaXml;

		/// <summary>Root symbol: exchange, minimum tick, multiplier.</summary>
		public readonly Dictionary<string, Tuple<string, double, string>> Products = new Dictionary<string, Tuple<string, double, string>>();

		internal sealed class Sub
		{
			public string Key;
			public bool Depth;
			public int Rows;
			public List<(double, int)> Bids = new List<(double, int)>(), Asks = new List<(double, int)>();
		}

		private sealed class Working
		{
			public Order O;
			public Contract C;
			public EClientSocket Owner;
			public string Kind, Status;
			public int Filled;
			public double Value;
			public bool Buy => O.Action == "BUY";
			public int Left => O.TotalQuantity - Filled;
			public string Account => string.IsNullOrEmpty(O.Account) ? O.FaProfile : O.Account;
		}

		private readonly List<EClientSocket> _clients = new List<EClientSocket>();
		/// <summary>Clients that asked for positions: each later change is sent to them as TWS does.</summary>
		private readonly List<EClientSocket> _positionClients = new List<EClientSocket>();
		private readonly List<Working> _orders = new List<Working>();
		private readonly List<Tuple<Contract, Execution>> _fills = new List<Tuple<Contract, Execution>>();
		private readonly Dictionary<string, Tuple<Contract, int, double>> _positions = new Dictionary<string, Tuple<Contract, int, double>>();
		private int _nextId = 1, _execSeq;

		internal void Attach(EClientSocket c)
		{
			_clients.Add(c);
			var accounts = string.Join(",", Accounts.Keys);
			var id = _nextId;
			c.Post(w => w.managedAccounts(accounts));
			c.Post(w => w.nextValidId(id));
		}

		internal void Detach(EClientSocket c)
		{
			_clients.Remove(c);
			_positionClients.Remove(c);
			c.Subs.Clear();
		}

		/// <summary>A local symbol is found by itself or by its root (the symbol less month and year).</summary>
		private ContractDetails Find(Contract c)
		{
			var key = c.Key ?? string.Empty;
			var root = Products.ContainsKey(key) ? key : key.Length > 2 && Products.ContainsKey(key.Substring(0, key.Length - 2)) ? key.Substring(0, key.Length - 2) : null;
			if (root == null)
				return null;
			var p = Products[root];
			var summary = new Contract { Symbol = root, SecType = c.SecType ?? "FUT", LocalSymbol = key, Exchange = p.Item1, Currency = c.Currency ?? "USD", Multiplier = p.Item3 };
			return new ContractDetails { Summary = summary, MinTick = p.Item2, MarketName = root };
		}

		internal void ContractDetails(EClientSocket c, int reqId, Contract contract)
		{
			var details = Find(contract);
			if (details == null)
			{
				c.Post(w => w.error(reqId, 200, "No security definition has been found for the request"));
				return;
			}
			c.Post(w => w.contractDetails(reqId, details));
			c.Post(w => w.contractDetailsEnd(reqId));
		}

		/// <summary>A new subscription gets the current book or top of book at once.</summary>
		internal void Subscribe(EClientSocket c, int tickerId, Contract contract, bool depth, int rows)
		{
			var details = Find(contract);
			if (details == null)
			{
				c.Post(w => w.error(tickerId, 200, "No security definition has been found for the request"));
				return;
			}
			var sub = new Sub { Key = details.Summary.LocalSymbol, Depth = depth, Rows = rows };
			c.Subs[tickerId] = sub;
			Publish(c, tickerId, sub);
		}

		private static string KindOf(string type)
		{
			switch (type)
			{
				case "LMT": return "L";
				case "MKT": return "M";
				case "STP": return "S";
				case "STP LMT": return "SL";
				default: return null;
			}
		}

		internal void Place(EClientSocket c, int id, Contract contract, Order order)
		{
			var details = Find(contract);
			var kind = KindOf(order.OrderType);
			var account = string.IsNullOrEmpty(order.Account) ? order.FaProfile : order.Account;
			string reject = details == null ? "No security definition has been found for the request"
				: kind == null ? "Unsupported order type " + order.OrderType
				: !Accounts.ContainsKey(account ?? string.Empty) && (FaXml == null || !FaXml.Contains("<ProfName>" + account + "</ProfName>")) ? "Invalid account " + account
				: order.TotalQuantity <= 0 ? "Order quantity must be positive"
				: _orders.Any(o => o.O.OrderId == id) ? "Duplicate order id " + id : null;
			if (reject != null)
			{
				c.Post(w => w.error(id, 201, "Order rejected - reason:" + reject));
				return;
			}
			_nextId = Math.Max(_nextId, id + 1);
			var o = order.Copy();
			o.OrderId = id;
			o.ClientId = c.ClientId;
			var wo = new Working { O = o, C = details.Summary, Owner = c, Kind = kind, Status = kind[0] == 'S' ? "PreSubmitted" : "Submitted" };
			_orders.Add(wo);
			Report(wo, true);
			Match(wo);
			PublishAll(wo.C.LocalSymbol);
		}

		internal void Cancel(EClientSocket c, int id)
		{
			var wo = _orders.FirstOrDefault(o => o.O.OrderId == id && IsWorking(o));
			if (wo == null)
			{
				c.Post(w => w.error(id, 135, "Can't find order with id =" + id));
				return;
			}
			wo.Status = "Cancelled";
			Report(wo, false);
			PublishAll(wo.C.LocalSymbol);
		}

		private static bool IsWorking(Working o) => o.Status == "Submitted" || o.Status == "PreSubmitted";

		private void Report(Working o, bool open)
		{
			var state = new OrderState { Status = o.Status };
			var order = o.O.Copy();
			if (open)
				o.Owner.Post(w => w.openOrder(order.OrderId, o.C, order, state));
			int filled = o.Filled, left = o.Left;
			double avg = filled == 0 ? 0 : o.Value / filled;
			o.Owner.Post(w => w.orderStatus(order.OrderId, state.Status, filled, left, avg, order.OrderId, 0, avg, order.ClientId, string.Empty));
		}

		/// <summary>Resting orders: working limits and triggered stop limits with quantity left.</summary>
		private IEnumerable<Working> Resting(string key) =>
			_orders.Where(o => o.Status == "Submitted" && o.C.LocalSymbol == key && (o.Kind == "L" || o.Kind == "SL") && o.Left > 0);

		/// <summary>
		/// Price-time matching against the other side at the resting price. A market order's unfilled
		/// rest is cancelled; a stop waits (PreSubmitted) until a trade reaches its trigger price.
		/// </summary>
		private void Match(Working wo)
		{
			if (wo.Status != "Submitted")
				return;
			var market = wo.Kind == "M" || wo.Kind == "S";
			while (wo.Left > 0 && wo.Status == "Submitted")
			{
				var other = Resting(wo.C.LocalSymbol).Where(o => o.Buy != wo.Buy && o != wo)
					.OrderBy(o => wo.Buy ? o.O.LmtPrice : -o.O.LmtPrice).FirstOrDefault();
				if (other == null || !market && (wo.Buy ? other.O.LmtPrice > wo.O.LmtPrice : other.O.LmtPrice < wo.O.LmtPrice))
					break;
				var qty = Math.Min(wo.Left, other.Left);
				var price = other.O.LmtPrice;
				Fill(other, qty, price);
				Fill(wo, qty, price);
				Print(wo.C.LocalSymbol, price, qty);
			}
			if (market && wo.Left > 0 && wo.Status == "Submitted")
			{
				wo.Status = "Cancelled";
				Report(wo, false);
			}
		}

		private void Fill(Working o, int qty, double price)
		{
			o.Filled += qty;
			o.Value += qty * price;
			var exec = new Execution
			{
				OrderId = o.O.OrderId, ExecId = (++_execSeq).ToString("D8", CultureInfo.InvariantCulture) + ".01",
				Time = DateTime.Now.ToString("yyyyMMdd  HH:mm:ss", CultureInfo.InvariantCulture), AcctNumber = o.Account,
				Side = o.Buy ? "BOT" : "SLD", Shares = qty, Price = price
			};
			_fills.Add(Tuple.Create(o.C, exec));
			var key = o.Account + "|" + o.C.LocalSymbol;
			_positions.TryGetValue(key, out var p);
			int was = p?.Item2 ?? 0, now = was + (o.Buy ? qty : -qty);
			// Adding to a position averages the cost; reducing keeps it; flipping starts from this price.
			var avg = now == 0 ? 0 : Math.Sign(now) != Math.Sign(was) ? price : Math.Abs(now) > Math.Abs(was) ? (p.Item3 * was + price * (now - was)) / now : p.Item3;
			_positions[key] = Tuple.Create(o.C, now, avg);
			if (o.Left == 0)
				o.Status = "Filled";
			o.Owner.Post(w => w.execDetails(-1, o.C, exec));
			foreach (var c in _positionClients)
				c.Post(w => w.position(o.Account, o.C, now, avg));
			Report(o, false);
			// One order of an OCA group filling cancels the others of its group.
			if (!string.IsNullOrEmpty(o.O.OcaGroup))
				foreach (var oca in _orders.Where(x => x != o && x.O.OcaGroup == o.O.OcaGroup && x.Account == o.Account && IsWorking(x)).ToList())
				{
					oca.Status = "Cancelled";
					Report(oca, false);
				}
		}

		/// <summary>Sends the trade to market data subscribers, then triggers stops it reaches.</summary>
		private void Print(string key, double price, int qty)
		{
			var time = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
			foreach (var c in _clients)
				foreach (var s in c.Subs.Where(s => !s.Value.Depth && s.Value.Key == key))
				{
					var id = s.Key;
					c.Post(w => w.tickPrice(id, 4, price, 0));
					c.Post(w => w.tickSize(id, 5, qty));
					c.Post(w => w.tickString(id, 45, time));
				}
			foreach (var stop in _orders.Where(o => o.Status == "PreSubmitted" && o.C.LocalSymbol == key && (o.Buy ? price >= o.O.AuxPrice : price <= o.O.AuxPrice)).ToList())
			{
				stop.Status = "Submitted";
				Report(stop, false);
				Match(stop);
			}
		}

		private void PublishAll(string key)
		{
			foreach (var c in _clients)
				foreach (var s in c.Subs.Where(s => s.Value.Key == key))
					Publish(c, s.Key, s.Value);
		}

		/// <summary>
		/// Book rows are sent as changes against what this subscription last got: update (1) or insert
		/// (0) per changed row, delete (2) for rows gone. Side 1 is bid, 0 ask. Top of book goes as
		/// price and size ticks (bid 1/0, ask 2/3); an emptied side gets size 0.
		/// </summary>
		private void Publish(EClientSocket c, int id, Sub s)
		{
			var rest = Resting(s.Key).ToList();
			var bids = rest.Where(o => o.Buy).GroupBy(o => o.O.LmtPrice).OrderByDescending(g => g.Key).Select(g => (g.Key, g.Sum(o => o.Left))).Take(s.Rows).ToList();
			var asks = rest.Where(o => !o.Buy).GroupBy(o => o.O.LmtPrice).OrderBy(g => g.Key).Select(g => (g.Key, g.Sum(o => o.Left))).Take(s.Rows).ToList();
			if (s.Depth)
			{
				Rows(c, id, 1, s.Bids, bids);
				Rows(c, id, 0, s.Asks, asks);
			}
			else
			{
				Top(c, id, 1, 0, s.Bids, bids);
				Top(c, id, 2, 3, s.Asks, asks);
			}
			s.Bids = bids;
			s.Asks = asks;
		}

		private static void Rows(EClientSocket c, int id, int side, List<(double, int)> old, List<(double, int)> now)
		{
			for (var i = 0; i < now.Count; i++)
				if (i >= old.Count || old[i] != now[i])
				{
					int pos = i, op = i < old.Count ? 1 : 0;
					var row = now[i];
					c.Post(w => w.updateMktDepth(id, pos, op, side, row.Item1, row.Item2));
				}
			for (var i = old.Count - 1; i >= now.Count; i--)
			{
				var pos = i;
				var row = old[i];
				c.Post(w => w.updateMktDepth(id, pos, 2, side, row.Item1, 0));
			}
		}

		private static void Top(EClientSocket c, int id, int priceField, int sizeField, List<(double, int)> old, List<(double, int)> now)
		{
			if (now.Count > 0 && (old.Count == 0 || old[0] != now[0]))
			{
				var top = now[0];
				c.Post(w => w.tickPrice(id, priceField, top.Item1, 1));
				c.Post(w => w.tickSize(id, sizeField, top.Item2));
			}
			else if (now.Count == 0 && old.Count > 0)
				c.Post(w => w.tickSize(id, sizeField, 0));
		}

		internal void FA(EClientSocket c, int faDataType)
		{
			var xml = FaXml;
			if (xml == null)
				c.Post(w => w.error(-1, 321, "FA data operations ignored for non FA customers"));
			else
				c.Post(w => w.receiveFA(faDataType, xml));
		}

		internal void Positions(EClientSocket c)
		{
			if (!_positionClients.Contains(c))
				_positionClients.Add(c);
			foreach (var p in _positions)
			{
				var account = p.Key.Substring(0, p.Key.IndexOf('|'));
				var pos = p.Value;
				c.Post(w => w.position(account, pos.Item1, pos.Item2, pos.Item3));
			}
			c.Post(w => w.positionEnd());
		}

		internal void OpenOrders(EClientSocket c)
		{
			foreach (var o in _orders.Where(IsWorking))
			{
				var order = o.O.Copy();
				var state = new OrderState { Status = o.Status };
				int filled = o.Filled, left = o.Left;
				c.Post(w => w.openOrder(order.OrderId, o.C, order, state));
				c.Post(w => w.orderStatus(order.OrderId, state.Status, filled, left, 0, order.OrderId, 0, 0, order.ClientId, string.Empty));
			}
			c.Post(w => w.openOrderEnd());
		}

		internal void Executions(EClientSocket c, int reqId)
		{
			foreach (var f in _fills)
				c.Post(w => w.execDetails(reqId, f.Item1, f.Item2));
			c.Post(w => w.execDetailsEnd(reqId));
		}

		internal void AccountSummary(EClientSocket c, int reqId, string tags)
		{
			foreach (var a in Accounts)
				if (tags.Split(',').Contains("TotalCashValue"))
					c.Post(w => w.accountSummary(reqId, a.Key, "TotalCashValue", a.Value.ToString(CultureInfo.InvariantCulture), "USD"));
			c.Post(w => w.accountSummaryEnd(reqId));
		}
	}
}
