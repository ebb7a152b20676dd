using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BLToolkit.DataAccess;
using OBVENO.DataFeedsCore.Database;

namespace OBVENO.DataFeedsCore.Statistics
{
	/// <summary>A closed part of a position as stored: the opening trade's side against the closing trade's.</summary>
	[TableName("HistoryMyTrade")]
	public class HistoryMyTrade
	{
		[PrimaryKey(1)] public string EnterId { get; set; }
		[PrimaryKey(2)] public string ExitId { get; set; }
		public string AccountID { get; set; }
		public string SecurityId { get; set; }
		public DateTime OpenTime { get; set; }
		public decimal OpenPrice { get; set; }
		public int OpenVolume { get; set; }
		public DateTime CloseTime { get; set; }
		public decimal ClosePrice { get; set; }
		public int CloseVolume { get; set; }
		/// <summary>Price gain per unit in the position's favour.</summary>
		public decimal PricePnL { get; set; }
		public decimal TicksPnL { get; set; }
		public decimal PnL { get; set; }
		public string Comment { get; set; }
		/// <summary>The closed position was long (opened by a buy).</summary>
		public bool IsLong { get; set; }
	}

	/// <summary>One row of the statistics table: its value over all, long and short closed trades.</summary>
	public class StatisticsItem
	{
		public string Name { get; set; }
		public object Total { get; set; }
		public object Long { get; set; }
		public object Short { get; set; }
	}

	/// <summary>The statistics rows, rebuilt from the closed trades by Refresh.</summary>
	public class StatisticsCollection : ObservableCollection<StatisticsItem>
	{
		private readonly Func<IEnumerable<HistoryMyTrade>> _source;
		private readonly Func<HistoryMyTrade, bool> _isLong;

		public StatisticsCollection(Func<IEnumerable<HistoryMyTrade>> source, Func<HistoryMyTrade, bool> isLong)
		{
			_source = source;
			_isLong = isLong;
		}

		public void Refresh()
		{
			var all = _source().ToList();
			var sets = new[] { all, all.Where(_isLong).ToList(), all.Where(t => !_isLong(t)).ToList() };
			Clear();
			Add("Net profit", l => l.Sum(t => t.PnL));
			Add("Gross profit", l => l.Where(t => t.PnL > 0).Sum(t => t.PnL));
			Add("Gross loss", l => l.Where(t => t.PnL < 0).Sum(t => t.PnL));
			Add("Trades", l => l.Count);
			Add("Winning trades", l => l.Count(t => t.PnL > 0));
			Add("Losing trades", l => l.Count(t => t.PnL < 0));
			Add("Percent profitable", l => l.Count == 0 ? 0 : Math.Round(100m * l.Count(t => t.PnL > 0) / l.Count, 2));
			Add("Average trade", l => l.Count == 0 ? 0 : Math.Round(l.Average(t => t.PnL), 2));
			Add("Largest winning trade", l => l.Where(t => t.PnL > 0).Select(t => t.PnL).DefaultIfEmpty().Max());
			Add("Largest losing trade", l => l.Where(t => t.PnL < 0).Select(t => t.PnL).DefaultIfEmpty().Min());

			void Add(string name, Func<List<HistoryMyTrade>, object> f) => base.Add(new StatisticsItem { Name = name, Total = f(sets[0]), Long = f(sets[1]), Short = f(sets[2]) });
		}
	}

	/// <summary>
	/// Trade statistics over the cache: each trade closes the oldest open opposite trades of its account and
	/// security (FIFO), the closed parts are stored as HistoryMyTrade, and statistics and the equity curve are
	/// built from the closed parts of the loaded period.
	/// </summary>
	public class DbStatisticsManager
	{
		private readonly List<MyTrade> _opened = new List<MyTrade>();
		private readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();
		private string[] _portfolios;
		private string[] _securities;

		public DbStatisticsManager(Cache cache)
		{
			Cache = cache;
			Statistics = new StatisticsCollection(() => HistoryMyTrades, h => h.IsLong);
		}

		public Cache Cache { get; }
		public DateTime TimeFrom { get; private set; }
		public DateTime TimeTo { get; private set; }
		public ObservableCollection<MyTrade> MyTrades { get; } = new ObservableCollection<MyTrade>();
		public ObservableCollection<HistoryMyTrade> HistoryMyTrades { get; } = new ObservableCollection<HistoryMyTrade>();
		/// <summary>Cumulative P&L at each close time of the loaded period.</summary>
		public ObservableCollection<KeyValuePair<DateTime, decimal>> Equity { get; } = new ObservableCollection<KeyValuePair<DateTime, decimal>>();
		public StatisticsCollection Statistics { get; }

		/// <summary>Takes the open trades from the cache and loads the last seven days.</summary>
		public void Init()
		{
			lock (_opened)
			{
				_opened.Clear();
				_opened.AddRange(Cache.GetOpenedMyTrades());
			}
			LoadStatistics(DateTime.Today.AddDays(-7), DateTime.MaxValue, null, null);
		}

		/// <summary>Loads trades and closed trades of [from, to], of the given accounts and securities only (null: all).</summary>
		public void LoadStatistics(DateTime from, DateTime to, string[] portfolios, string[] securities)
		{
			TimeFrom = from;
			TimeTo = to;
			_portfolios = portfolios;
			_securities = securities;
			MyTrades.Clear();
			HistoryMyTrades.Clear();
			Equity.Clear();
			foreach (var t in Cache.Select<MyTrade>(t => t.Time >= from && t.Time <= to).Where(t => Selected(t.AccountID, t.SecurityId)).OrderBy(t => t.Time))
				MyTrades.Add(t);
			foreach (var h in Cache.Select<HistoryMyTrade>(h => h.CloseTime >= from && h.CloseTime <= to).OrderBy(h => h.CloseTime))
				AddHistory(h);
			Statistics.Refresh();
		}

		private bool Selected(string account, string security)
			=> (_portfolios == null || _portfolios.Contains(account)) && (_securities == null || _securities.Contains(security));

		private bool InRange(DateTime time) => time >= TimeFrom && time <= TimeTo;

		private void AddHistory(HistoryMyTrade h)
		{
			if (!Selected(h.AccountID, h.SecurityId))
				return;
			HistoryMyTrades.Add(h);
			Equity.Add(new KeyValuePair<DateTime, decimal>(h.CloseTime, (Equity.Count == 0 ? 0 : Equity[Equity.Count - 1].Value) + h.PnL));
		}

		/// <summary>Remembers the order so its trades take its route.</summary>
		public void Process(Order order)
		{
			if (order?.Id != null)
				lock (_orders)
					_orders[order.Id] = order;
		}

		/// <summary>Stores the trade, closing the oldest open opposite trades of its account and security first.</summary>
		public void Process(MyTrade trade)
		{
			if (trade.AccountID == null && trade.Portfolio != null)
				trade.AccountID = trade.Portfolio.AccountID;
			if (trade.SecurityId == null && trade.Security != null)
				trade.SecurityId = trade.Security.SecurityId;
			Order order = trade.Order;
			if (order == null && trade.OrderId != null)
				lock (_orders)
					_orders.TryGetValue(trade.OrderId, out order);
			if (trade.Route == null)
				trade.Route = order?.Route;
			trade.OpenVolume = trade.Volume;

			var closed = new List<HistoryMyTrade>();
			lock (_opened)
			{
				foreach (var o in _opened.Where(o => o.AccountID == trade.AccountID && o.SecurityId == trade.SecurityId && o.OrderDirection != trade.OrderDirection).OrderBy(o => o.Time).ToList())
				{
					if (trade.OpenVolume == 0)
						break;
					var vol = Math.Min(o.OpenVolume, trade.OpenVolume);
					o.OpenVolume -= vol;
					trade.OpenVolume -= vol;
					if (o.OpenVolume == 0)
						_opened.Remove(o);
					Cache.Save(o, false);
					closed.Add(Close(o, trade, vol));
				}
				if (trade.OpenVolume > 0)
					_opened.Add(trade);
			}
			Cache.Save(trade, false);
			foreach (var h in closed)
				Cache.Save(h, false);

			if (InRange(trade.Time) && Selected(trade.AccountID, trade.SecurityId))
				MyTrades.Add(trade);
			foreach (var h in closed.Where(h => InRange(h.CloseTime)))
				AddHistory(h);
			Statistics.Refresh();
		}

		private HistoryMyTrade Close(MyTrade open, MyTrade exit, int vol)
		{
			var isLong = open.OrderDirection == OrderDirections.Buy;
			var diff = (exit.Price - open.Price) * (isLong ? 1 : -1);
			var sec = open.Security ?? exit.Security;
			var ticks = sec != null && sec.TickSize != 0 ? diff / sec.TickSize : 0;
			return new HistoryMyTrade
			{
				EnterId = open.Id, ExitId = exit.Id, AccountID = open.AccountID, SecurityId = open.SecurityId,
				OpenTime = open.Time, OpenPrice = open.Price, OpenVolume = vol,
				CloseTime = exit.Time, ClosePrice = exit.Price, CloseVolume = vol,
				PricePnL = diff, TicksPnL = ticks, IsLong = isLong,
				// Money per tick where the security gives it, else the price gain times the volume.
				PnL = (sec != null && sec.TickCost != 0 ? ticks * sec.TickCost : diff) * vol - (open.Commission * vol / Math.Max(open.Volume, 1) + exit.Commission * vol / Math.Max(exit.Volume, 1)),
			};
		}

		/// <summary>Removes the trade and the closed parts it made from the cache and the loaded lists.</summary>
		public void Remove(MyTrade trade)
		{
			var id = trade.Id;
			lock (_opened)
				_opened.Remove(trade);
			Cache.Delete<MyTrade>(t => t.Id == id && t.OrderId == trade.OrderId, false);
			Cache.Delete<HistoryMyTrade>(h => h.EnterId == id || h.ExitId == id, false);
			MyTrades.Remove(trade);
			foreach (var h in HistoryMyTrades.Where(h => h.EnterId == id || h.ExitId == id).ToList())
				HistoryMyTrades.Remove(h);
			Statistics.Refresh();
		}

		/// <summary>Deletes every stored trade and closed trade.</summary>
		public void RemoveStatistics()
		{
			lock (_opened)
				_opened.Clear();
			Cache.Delete<MyTrade>(t => true, false);
			Cache.Delete<HistoryMyTrade>(h => true, true);
			MyTrades.Clear();
			HistoryMyTrades.Clear();
			Equity.Clear();
			Statistics.Refresh();
		}
	}
}
