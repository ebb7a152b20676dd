// Stand-in for the Rithmic servers behind R|API: an in-process system at a loopback address with users, accounts, instruments, a book per instrument, orders, fills and PnL.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.omnesys.rapi
{
	public sealed class RithmicSystem
	{
		private static readonly Dictionary<string, RithmicSystem> Running = new Dictionary<string, RithmicSystem>();
		internal readonly object Sync = new object();
		private readonly string _address;
		private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
		private readonly Dictionary<string, List<AccountInfo>> _accounts = new Dictionary<string, List<AccountInfo>>();
		private readonly Dictionary<string, Instr> _instr = new Dictionary<string, Instr>();
		private readonly List<TradeRouteInfo> _routes = new List<TradeRouteInfo>();
		private readonly List<Ord> _orders = new List<Ord>();
		private readonly List<OrderFillReport> _fills = new List<OrderFillReport>();
		private readonly Dictionary<string, Pos> _pos = new Dictionary<string, Pos>();
		private readonly Dictionary<string, double> _closed = new Dictionary<string, double>();
		private readonly List<REngine> _engines = new List<REngine>();
		private int _ids;

		private class Instr { public string Exchange, Symbol; public double Incr, PointValue, Last = double.NaN; public DateTime Expiration; public SortedDictionary<double, int> Bids = new SortedDictionary<double, int>(), Asks = new SortedDictionary<double, int>(); }
		private class Ord { public BaseOrderParams P; public string Num, Type, Status; public int Filled; public Ord[] Oca; }
		private class Pos { public AccountInfo Account; public Instr I; public int Qty; public double Avg, Closed; }

		private RithmicSystem(string address) { _address = address; }

		/// <summary>Starts a system serving "127.0.0.1:port" (or "localhost:port").</summary>
		public static RithmicSystem Start(string address)
		{
			if (!address.StartsWith("127.0.0.1:") && !address.StartsWith("localhost:")) throw new ArgumentException("Only this machine is served", nameof(address));
			lock (Running) return Running[address] = new RithmicSystem(address);
		}

		public void Stop() { lock (Running) Running.Remove(_address); }

		/// <summary>The first running system among the listed domain server addresses ("scheme://host:port", comma or semicolon separated).</summary>
		internal static RithmicSystem Find(string addresses)
		{
			lock (Running)
				foreach (var a in (addresses ?? "").Split(',', ';'))
					if (Running.TryGetValue(a.Substring(a.IndexOf("//") + 1).Trim().TrimStart('/'), out var s)) return s;
			return null;
		}

		public void AddUser(string user, string password, params string[] accounts)
		{
			lock (Sync) { _passwords[user] = password; _accounts[user] = accounts.Select(a => new AccountInfo { AccountId = a, FcmId = "FCM", IbId = "IB" }).ToList(); }
		}

		public void AddInstrument(string exchange, string symbol, double priceIncr, double pointValue, DateTime expiration)
		{
			lock (Sync) _instr[exchange + "|" + symbol] = new Instr { Exchange = exchange, Symbol = symbol, Incr = priceIncr, PointValue = pointValue, Expiration = expiration };
		}

		public void AddTradeRoute(string exchange, string route, bool up = true)
		{
			lock (Sync) _routes.Add(new TradeRouteInfo { Exchange = exchange, TradeRoute = route, Status = up ? Constants.TRADE_ROUTE_STATUS_UP : Constants.TRADE_ROUTE_STATUS_DOWN });
		}

		internal bool Check(string user, string password) { lock (Sync) return user != null && _passwords.TryGetValue(user, out var p) && p == password; }
		internal List<AccountInfo> Accounts(string user) { lock (Sync) return _accounts[user].ToList(); }
		internal void Attach(REngine e) { lock (Sync) _engines.Add(e); }
		internal void Detach(REngine e) { lock (Sync) _engines.Remove(e); }

		private static void Stamp(RInfo i)
		{
			var t = DateTime.UtcNow - new DateTime(1970, 1, 1);
			i.Ssboe = (int)t.TotalSeconds; i.Usecs = (int)(t.Ticks % TimeSpan.TicksPerSecond / 10);
		}

		private Instr Get(string exchange, string symbol) => _instr.TryGetValue(exchange + "|" + symbol, out var i) ? i : null;

		// Return code 7: no data for the instrument.
		internal void PriceIncr(REngine e, string exchange, string symbol, object ctx)
		{
			lock (Sync)
			{
				var i = Get(exchange, symbol);
				var info = new PriceIncrInfo { Context = ctx, RpCode = i == null ? 7 : 0 };
				if (i != null) info.Rows.Add(new PriceIncrRow { PriceIncr = i.Incr });
				e.Post(c => c.PriceIncrUpdate(info));
			}
		}

		internal void RefData(REngine e, string exchange, string symbol, object ctx)
		{
			lock (Sync)
			{
				var i = Get(exchange, symbol);
				var info = new RefDataInfo { Context = ctx, RpCode = i == null ? 7 : 0 };
				if (i != null) { info.SinglePointValue = i.PointValue; info.ExpirationTime = ((long)(i.Expiration - new DateTime(1970, 1, 1)).TotalSeconds).ToString(); }
				e.Post(c => c.RefData(info));
			}
		}

		/// <summary>No flags ends the streams. Best quotes start with an image of the current best (type New).</summary>
		internal void Subscribe(REngine e, string exchange, string symbol, SubscriptionFlags flags, object ctx)
		{
			lock (Sync)
			{
				var key = exchange + "|" + symbol;
				if (flags == 0) { e.Subs.Remove(key); return; }
				e.Subs[key] = new KeyValuePair<SubscriptionFlags, object>(flags, ctx);
				var i = Get(exchange, symbol);
				if (i != null && (flags & SubscriptionFlags.Best) != 0) SendBest(e, i, CallbackType.New);
			}
		}

		private void SendBest(REngine e, Instr i, CallbackType type)
		{
			var ctx = e.Subs[i.Exchange + "|" + i.Symbol].Value;
			if (i.Bids.Count > 0) { var b = Level<BidInfo>(i, i.Bids.Last(), ctx, type); e.Post(c => c.BestBidQuote(b)); }
			if (i.Asks.Count > 0) { var a = Level<AskInfo>(i, i.Asks.First(), ctx, type); e.Post(c => c.BestAskQuote(a)); }
		}

		private static T Level<T>(Instr i, KeyValuePair<double, int> l, object ctx, CallbackType type) where T : BidInfo, new()
		{
			var q = new T { Price = l.Key, Size = l.Value, NumOrders = l.Value > 0 ? 1 : 0, Context = ctx, CallbackType = type };
			Stamp(q);
			return q;
		}

		internal void Book(REngine e, string exchange, string symbol, object ctx)
		{
			lock (Sync)
			{
				var i = Get(exchange, symbol);
				var book = new OrderBookInfo { Context = ctx, RpCode = i == null ? 7 : 0 };
				if (i != null)
				{
					book.Asks.AddRange(i.Asks.Select(l => Level<AskInfo>(i, l, ctx, CallbackType.New)));
					book.Bids.AddRange(i.Bids.Reverse().Select(l => Level<BidInfo>(i, l, ctx, CallbackType.New)));
				}
				e.Post(c => c.LimitOrderBook(book));
			}
		}

		private IEnumerable<KeyValuePair<REngine, object>> Subscribers(Instr i, SubscriptionFlags flag)
		{
			foreach (var e in _engines)
				if (e.Subs.TryGetValue(i.Exchange + "|" + i.Symbol, out var s) && (s.Key & flag) != 0) yield return new KeyValuePair<REngine, object>(e, s.Value);
		}

		/// <summary>Sets one book level (size 0 removes it): depth subscribers get the level, best subscribers a changed best; crossing orders fill.</summary>
		public void Quote(string exchange, string symbol, bool bid, double price, int size)
		{
			lock (Sync)
			{
				var i = Get(exchange, symbol);
				var side = bid ? i.Bids : i.Asks;
				var best = side.Count > 0 ? (bid ? side.Last() : side.First()) : default(KeyValuePair<double, int>);
				if (size > 0) side[price] = size; else side.Remove(price);
				var level = new KeyValuePair<double, int>(price, size);
				foreach (var s in Subscribers(i, SubscriptionFlags.Quotes))
				{
					if (bid) { var b = Level<BidInfo>(i, level, s.Value, CallbackType.Update); s.Key.Post(c => c.BidQuote(b)); }
					else { var a = Level<AskInfo>(i, level, s.Value, CallbackType.Update); s.Key.Post(c => c.AskQuote(a)); }
				}
				var now = side.Count > 0 ? (bid ? side.Last() : side.First()) : default(KeyValuePair<double, int>);
				if (!now.Equals(best))
					foreach (var s in Subscribers(i, SubscriptionFlags.Best))
					{
						if (bid) { var b = Level<BidInfo>(i, now, s.Value, CallbackType.Update); s.Key.Post(c => c.BestBidQuote(b)); }
						else { var a = Level<AskInfo>(i, now, s.Value, CallbackType.Update); s.Key.Post(c => c.BestAskQuote(a)); }
					}
				Match();
			}
		}

		/// <summary>A trade print: goes to print subscribers and pulls the triggers of stops it reaches.</summary>
		public void Print(string exchange, string symbol, double price, int size, string aggressorSide)
		{
			lock (Sync)
			{
				var i = Get(exchange, symbol);
				i.Last = price;
				foreach (var s in Subscribers(i, SubscriptionFlags.Prints))
				{
					var t = new TradeInfo { Price = price, Size = size, AggressorSide = aggressorSide, Context = s.Value, CallbackType = CallbackType.Update };
					Stamp(t);
					s.Key.Post(c => c.TradePrint(t));
				}
				foreach (var o in _orders.Where(o => o.Status == Constants.LINE_STATUS_TRIGGER_PENDING && o.P.Exchange == exchange && o.P.Symbol == symbol
					&& (Buy(o) ? price >= o.P.TriggerPrice : price <= o.P.TriggerPrice)).ToList())
				{
					o.Type = o.Type == Constants.ORDER_TYPE_STOP_LIMIT ? Constants.ORDER_TYPE_LIMIT : Constants.ORDER_TYPE_MARKET;
					o.Status = Constants.LINE_STATUS_OPEN;
					Line(o);
				}
				Match();
			}
		}

		private static bool Buy(Ord o) => o.P.BuySellType == Constants.BUY_SELL_TYPE_BUY;

		private LineInfo Snapshot(Ord o, object ctx)
		{
			var p = o.P;
			var l = new LineInfo { Account = p.Account, OrderNum = o.Num, Symbol = p.Symbol, Exchange = p.Exchange, BuySellType = p.BuySellType, OrderType = o.Type, Status = o.Status,
				EntryType = p.EntryType, OrderDuration = p.Duration, Text = p.UserMsg, ExchOrdId = o.Num, PriceToFill = p.Price,
				TriggerPrice = p.TriggerPrice, QuantityToFill = p.Qty, Filled = o.Filled, Context = ctx };
			Stamp(l);
			return l;
		}

		private void ToOrderSubscribers(Ord o, Action<REngine, object> send)
		{
			foreach (var e in _engines.Where(e => e.OrderAccounts.Contains(o.P.Account.AccountId))) send(e, o.P.Context);
		}

		private void Line(Ord o) => ToOrderSubscribers(o, (e, ctx) => { var l = Snapshot(o, ctx); e.Post(c => c.LineUpdate(l)); });

		private T Report<T>(Ord o, object ctx, string text) where T : OrderReport, new()
		{
			var r = new T { Account = o.P.Account, OrderNum = o.Num, Symbol = o.P.Symbol, Exchange = o.P.Exchange, BuySellType = o.P.BuySellType, ReportId = (++_ids).ToString(), Text = text, Context = ctx };
			Stamp(r);
			return r;
		}

		/// <summary>Orders of one call form an OCA list when there are several: a fill or cancel of one cancels the others.</summary>
		internal void Send(REngine e, BaseOrderParams[] ps)
		{
			lock (Sync)
			{
				var list = new List<Ord>();
				foreach (var p in ps)
				{
					var o = new Ord { P = p, Num = (++_ids).ToString(), Type = p.OrderType };
					var why = !_accounts.Values.Any(a => a.Any(x => x.AccountId == p.Account?.AccountId)) ? "unknown account" : Get(p.Exchange, p.Symbol) == null ? "unknown instrument"
						: p.Qty <= 0 ? "bad quantity" : o.Type != Constants.ORDER_TYPE_MARKET && o.Type != Constants.ORDER_TYPE_STOP_MARKET && double.IsNaN(p.Price) ? "no price"
						: o.Type != Constants.ORDER_TYPE_MARKET && o.Type != Constants.ORDER_TYPE_LIMIT && double.IsNaN(p.TriggerPrice) ? "no trigger price" : null;
					if (why != null) { var f = Report<OrderFailureReport>(o, p.Context, why); e.Post(c => c.FailureReport(f)); continue; }
					o.Status = o.Type == Constants.ORDER_TYPE_STOP_MARKET || o.Type == Constants.ORDER_TYPE_STOP_LIMIT ? Constants.LINE_STATUS_TRIGGER_PENDING : Constants.LINE_STATUS_OPEN;
					_orders.Add(o);
					list.Add(o);
					Line(o);
				}
				if (list.Count > 1) foreach (var o in list) o.Oca = list.ToArray();
				Match();
			}
		}

		private bool Working(Ord o) => o.Status == Constants.LINE_STATUS_OPEN || o.Status == Constants.LINE_STATUS_TRIGGER_PENDING;

		internal void Modify(REngine e, BaseModifyOrderParams m)
		{
			lock (Sync)
			{
				var o = _orders.FirstOrDefault(x => x.Num == m.OrderNum && x.P.Account.AccountId == m.Account?.AccountId);
				if (o == null || !Working(o) || m.Qty <= o.Filled)
				{
					var n = o == null ? new OrderNotModifiedReport { Account = m.Account, OrderNum = m.OrderNum, Text = "order not found", Context = m.Context }
						: Report<OrderNotModifiedReport>(o, m.Context, "order not working");
					e.Post(c => c.NotModifiedReport(n));
					return;
				}
				if (!double.IsNaN(m.Price)) o.P.Price = m.Price;
				if (!double.IsNaN(m.TriggerPrice)) o.P.TriggerPrice = m.TriggerPrice;
				if (m.Qty > 0) o.P.Qty = m.Qty;
				var r = Report<OrderModifyReport>(o, m.Context, "modified");
				e.Post(c => c.ModifyReport(r));
				Line(o);
				Match();
			}
		}

		internal void Cancel(REngine e, AccountInfo account, string orderNum, object ctx)
		{
			lock (Sync)
			{
				var o = _orders.FirstOrDefault(x => x.Num == orderNum && x.P.Account.AccountId == account?.AccountId);
				if (o == null || !Working(o))
				{
					var n = o == null ? new OrderNotCancelledReport { Account = account, OrderNum = orderNum, Text = "order not found", Context = ctx }
						: Report<OrderNotCancelledReport>(o, ctx, "order not working");
					e.Post(c => c.NotCancelledReport(n));
					return;
				}
				Finish(o, ctx);
			}
		}

		private void Finish(Ord o, object ctx)
		{
			o.Status = Constants.LINE_STATUS_COMPLETE;
			ToOrderSubscribers(o, (e, c0) => { var r = Report<OrderCancelReport>(o, ctx ?? c0, "cancelled"); e.Post(c => c.CancelReport(r)); });
			Line(o);
			CancelOca(o);
		}

		private void CancelOca(Ord o)
		{
			foreach (var x in o.Oca ?? new Ord[0]) if (x != o && Working(x)) Finish(x, null);
		}

		/// <summary>Working market and limit orders that reach the opposite best fill whole at that price.</summary>
		private void Match()
		{
			foreach (var o in _orders.Where(x => x.Status == Constants.LINE_STATUS_OPEN).ToList())
			{
				var i = Get(o.P.Exchange, o.P.Symbol);
				var side = Buy(o) ? i.Asks : i.Bids;
				if (side.Count == 0 || o.Status != Constants.LINE_STATUS_OPEN) continue;
				var best = Buy(o) ? side.First().Key : side.Last().Key;
				if (o.Type == Constants.ORDER_TYPE_LIMIT && (Buy(o) ? o.P.Price < best : o.P.Price > best)) continue;
				Fill(o, i, best);
			}
		}

		private void Fill(Ord o, Instr i, double price)
		{
			var qty = o.P.Qty - o.Filled;
			o.Filled = o.P.Qty;
			o.Status = Constants.LINE_STATUS_COMPLETE;
			var fill = Report<OrderFillReport>(o, null, "filled");
			fill.FillPrice = price; fill.FillSize = qty;
			_fills.Add(fill);
			ToOrderSubscribers(o, (e, ctx) =>
			{
				var f = Report<OrderFillReport>(o, ctx, "filled");
				f.ReportId = fill.ReportId; f.FillPrice = price; f.FillSize = qty;
				e.Post(c => c.FillReport(f));
			});
			Line(o);
			var key = o.P.Account.AccountId + "|" + i.Exchange + "|" + i.Symbol;
			if (!_pos.TryGetValue(key, out var pos)) _pos[key] = pos = new Pos { Account = o.P.Account, I = i };
			var s = Buy(o) ? qty : -qty;
			if (pos.Qty == 0 || Math.Sign(pos.Qty) == Math.Sign(s)) pos.Avg = (pos.Avg * Math.Abs(pos.Qty) + price * qty) / (Math.Abs(pos.Qty) + qty);
			else
			{
				var closed = Math.Min(qty, Math.Abs(pos.Qty));
				var gain = (price - pos.Avg) * closed * Math.Sign(pos.Qty) * i.PointValue;
				pos.Closed += gain;
				_closed.TryGetValue(o.P.Account.AccountId, out var c0);
				_closed[o.P.Account.AccountId] = c0 + gain;
				if (Math.Abs(s) > Math.Abs(pos.Qty)) pos.Avg = price;
			}
			pos.Qty += s;
			if (pos.Qty == 0) pos.Avg = 0;
			foreach (var e in _engines.Where(e => e.PnlAccounts.Contains(o.P.Account.AccountId)))
				foreach (var p in new[] { Pnl(pos), AccountPnl(o.P.Account) }) e.Post(c => c.PnlUpdate(p));
			CancelOca(o);
		}

		private PnlInfo Pnl(Pos p)
		{
			var last = double.IsNaN(p.I.Last) ? p.Avg : p.I.Last;
			return new PnlInfo { Account = p.Account, Symbol = p.I.Symbol, Exchange = p.I.Exchange, Position = new IntData { Value = p.Qty },
				AvgOpenFillPrice = new DoubleData { Use = p.Qty != 0, Value = p.Avg }, OpenPnl = new DoubleData { Use = true, Value = (last - p.Avg) * p.Qty * p.I.PointValue },
				ClosedPnl = new DoubleData { Use = true, Value = p.Closed } };
		}

		/// <summary>The account record: the balance is what was realized.</summary>
		private PnlInfo AccountPnl(AccountInfo a)
		{
			_closed.TryGetValue(a.AccountId, out var closed);
			return new PnlInfo { Account = a, AccountBalance = new DoubleData { Use = true, Value = closed }, ClosedPnl = new DoubleData { Use = true, Value = closed } };
		}

		internal void ReplayOrders(REngine e, AccountInfo a, object ctx)
		{
			lock (Sync)
			{
				var r = new OrderReplayInfo { Context = ctx };
				r.Orders.AddRange(_orders.Where(o => o.P.Account.AccountId == a.AccountId).Select(o => Snapshot(o, null)));
				e.Post(c => c.OrderReplay(r));
			}
		}

		internal void ReplayFills(REngine e, AccountInfo a, object ctx)
		{
			lock (Sync)
			{
				var r = new ExecutionReplayInfo { Context = ctx };
				r.Executions.AddRange(_fills.Where(f => f.Account.AccountId == a.AccountId));
				e.Post(c => c.ExecutionReplay(r));
			}
		}

		internal void ReplayPnl(REngine e, AccountInfo a, object ctx)
		{
			lock (Sync)
			{
				var r = new PnlReplayInfo { Context = ctx };
				r.PnlInfoList.Add(AccountPnl(a));
				r.PnlInfoList.AddRange(_pos.Values.Where(p => p.Account.AccountId == a.AccountId).Select(Pnl));
				e.Post(c => c.PnlReplay(r));
			}
		}

		internal void Routes(REngine e, object ctx)
		{
			lock (Sync)
			{
				var r = new TradeRouteListInfo { Context = ctx };
				r.TradeRoutes.AddRange(_routes);
				e.Post(c => c.TradeRouteList(r));
			}
		}
	}
}
