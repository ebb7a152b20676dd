// Stand-in for the Rithmic R|API engine (com.omnesys.rapi.REngine): it logs in to an in-process RithmicSystem found at the domain server address and calls back what that system answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace com.omnesys.rapi
{
	public class REngine
	{
		private readonly REngineParams _params;
		private BlockingCollection<Action> _queue;
		private RithmicSystem _sys;
		private readonly List<ConnectionId> _plants = new List<ConnectionId>();
		internal RCallbacks Callbacks;
		internal string User;
		/// <summary>Market data streams by "exchange|symbol".</summary>
		internal readonly Dictionary<string, KeyValuePair<SubscriptionFlags, object>> Subs = new Dictionary<string, KeyValuePair<SubscriptionFlags, object>>();
		internal readonly HashSet<string> OrderAccounts = new HashSet<string>(), PnlAccounts = new HashSet<string>();

		public REngine(REngineParams p) { _params = p; }

		/// <summary>Callbacks run in order on the engine's own thread.</summary>
		internal void Post(Action<RCallbacks> call) => _queue?.Add(() => call(Callbacks));

		/// <summary>Plants named "host:port" are reached only on this machine; bare names are plants of the domain.</summary>
		private static bool Local(string point) =>
			!point.Contains(":") || new[] { "127.0.0.1", "localhost" }.Contains(point.Substring(point.IndexOf("//") + 1).TrimStart('/').Split(':')[0]);

		public void login(RCallbacks callbacks, string mdUser, string mdPassword, string mdCnnctPt, string tsUser, string tsPassword, string tsCnnctPt, string pnlCnnctPt, string ihCnnctPt)
		{
			Callbacks = callbacks;
			var q = _queue = new BlockingCollection<Action>();
			new Thread(() => { foreach (var a in q.GetConsumingEnumerable()) try { a(); } catch { } }) { IsBackground = true }.Start();
			_sys = RithmicSystem.Find(_params?.DmnSrvrAddr);
			User = tsUser;
			Login(ConnectionId.MarketData, mdCnnctPt, mdUser, mdPassword);
			Login(ConnectionId.History, ihCnnctPt, mdUser, mdPassword);
			Login(ConnectionId.PnL, pnlCnnctPt, tsUser, tsPassword);
			if (Login(ConnectionId.TradingSystem, tsCnnctPt, tsUser, tsPassword))
			{
				var list = new AccountListInfo { Accounts = _sys.Accounts(tsUser) };
				Post(c => c.AccountList(list));
			}
		}

		private bool Login(ConnectionId id, string point, string user, string password)
		{
			if (string.IsNullOrEmpty(point)) return false;
			var why = _sys == null ? "no domain server at " + _params?.DmnSrvrAddr : !Local(point) ? "cannot connect to " + point
				: !_sys.Check(user, password) ? "permission denied" : null;
			if (why == null) lock (_plants) _plants.Add(id);
			if (why == null && id == ConnectionId.TradingSystem) _sys.Attach(this);
			var alert = new AlertInfo { ConnectionId = id, AlertType = why == null ? AlertType.LoginComplete : AlertType.LoginFailed, Message = why ?? "login complete" };
			Post(c => c.Alert(alert));
			return why == null;
		}

		private RithmicSystem Sys(ConnectionId id)
		{
			lock (_plants) if (_sys == null || !_plants.Contains(id)) throw new InvalidOperationException("Not logged in to the " + id + " plant");
			return _sys;
		}

		public void logout()
		{
			_sys?.Detach(this);
			lock (_plants)
			{
				foreach (var id in _plants) { var a = new AlertInfo { ConnectionId = id, AlertType = AlertType.ConnectionClosed, Message = "logged out" }; Post(c => c.Alert(a)); }
				_plants.Clear();
			}
		}

		public void shutdown() { logout(); _queue?.CompleteAdding(); }

		public void getPriceIncrInfo(string exchange, string symbol, object context) => Sys(ConnectionId.MarketData).PriceIncr(this, exchange, symbol, context);
		public void getRefData(string exchange, string symbol, object context) => Sys(ConnectionId.MarketData).RefData(this, exchange, symbol, context);
		public void subscribe(string exchange, string symbol, SubscriptionFlags flags, object context) => Sys(ConnectionId.MarketData).Subscribe(this, exchange, symbol, flags, context);
		public void unsubscribe(string exchange, string symbol) => Sys(ConnectionId.MarketData).Subscribe(this, exchange, symbol, 0, null);
		public void rebuildBook(string exchange, string symbol, object context) => Sys(ConnectionId.MarketData).Book(this, exchange, symbol, context);
		public void listTradeRoutes(object context) => Sys(ConnectionId.TradingSystem).Routes(this, context);
		public void replayAllOrders(AccountInfo account, int start, int end, object context) => Sys(ConnectionId.TradingSystem).ReplayOrders(this, account, context);
		public void replayExecutions(AccountInfo account, int start, int end, object context) => Sys(ConnectionId.TradingSystem).ReplayFills(this, account, context);
		public void replayPnl(AccountInfo account, object context) => Sys(ConnectionId.PnL).ReplayPnl(this, account, context);
		public void subscribeOrder(AccountInfo account) { lock (Sys(ConnectionId.TradingSystem).Sync) OrderAccounts.Add(account.AccountId); }
		public void subscribePnl(AccountInfo account) { lock (Sys(ConnectionId.PnL).Sync) PnlAccounts.Add(account.AccountId); }
		public void sendOrder(BaseOrderParams p) => Sys(ConnectionId.TradingSystem).Send(this, new[] { p });
		public void sendOcaList(string name, IList<OrderParams> orders) => Sys(ConnectionId.TradingSystem).Send(this, orders.Select(o => o.Params).ToArray());
		public void modifyOrder(BaseModifyOrderParams p) => Sys(ConnectionId.TradingSystem).Modify(this, p);
		public void cancelOrder(AccountInfo account, string orderNum, string entryType, string tag, string userMsg, object context) =>
			Sys(ConnectionId.TradingSystem).Cancel(this, account, orderNum, context);
	}
}
