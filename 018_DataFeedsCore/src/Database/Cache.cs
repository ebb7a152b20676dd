using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider;
using LinqToDB.Mapping;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore.Statistics;
using BL = BLToolkit;

namespace OBVENO.DataFeedsCore.Database
{
	/// <summary>A stored key/value setting (MainSettings JSON, alert flags ...).</summary>
	public class CacheValue
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}

	/// <summary>
	/// The local SQLite store of the model (orders, trades, positions, portfolios, securities, exchanges,
	/// closed trades, settings). Writes run in order on a background chain; a true wait flag blocks until done.
	/// </summary>
	public class Cache
	{
		private static readonly Type[] Tables = { typeof(Order), typeof(MyTrade), typeof(Position), typeof(Portfolio), typeof(Security), typeof(Exchange), typeof(CommissionGroup), typeof(HistoryMyTrade), typeof(CacheValue) };
		private readonly DataOptions _options;
		private readonly object _db = new object();
		private readonly object _chain = new object();
		private readonly ManualResetEventSlim _initialized = new ManualResetEventSlim();
		private Task _last = Task.FromResult(0);

		public Cache(IDataProvider provider, string connectionString)
		{
			_options = new DataOptions().UseConnectionString(provider, connectionString).UseMappingSchema(BuildSchema());
		}

		public bool IsInitialized { get; private set; }

		/// <summary>Maps the model by its BLToolkit attributes: table name, plain-typed columns, keys (else the first column).</summary>
		private static MappingSchema BuildSchema()
		{
			var ms = new MappingSchema();
			var b = new FluentMappingBuilder(ms);
			foreach (var t in Tables)
			{
				b.HasAttribute(t, new TableAttribute(t.GetCustomAttribute<BL.DataAccess.TableNameAttribute>()?.Name ?? t.Name) { IsColumnAttributeRequired = true });
				var cols = t.GetProperties().Where(p => p.CanRead && p.CanWrite && IsPlain(p.PropertyType) && !p.IsDefined(typeof(BL.Mapping.MapIgnoreAttribute))).ToList();
				var keyed = cols.Any(p => p.IsDefined(typeof(BL.DataAccess.PrimaryKeyAttribute)));
				foreach (var p in cols)
				{
					var pk = p.GetCustomAttribute<BL.DataAccess.PrimaryKeyAttribute>();
					var isPk = pk != null || !keyed && p == cols[0];
					b.HasAttribute(p, new ColumnAttribute(p.GetCustomAttribute<BL.Mapping.MapFieldAttribute>()?.MapName ?? p.Name) { IsPrimaryKey = isPk, PrimaryKeyOrder = Math.Max(pk?.Order ?? 0, 0), CanBeNull = !isPk });
				}
			}
			b.Build();
			return ms;
		}

		private static bool IsPlain(Type t)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan);
		}

		private T Use<T>(Func<DataConnection, T> f)
		{
			lock (_db)
				using (var db = new DataConnection(_options))
					return f(db);
		}

		private void Write(Action<DataConnection> a, bool wait)
		{
			Task t;
			lock (_chain)
				t = _last = _last.ContinueWith(_ =>
				{
					try { Use(db => { a(db); return 0; }); }
					catch (Exception ex) { Logger.LogError("Cache write failed", ex); }
				});
			if (wait)
				t.Wait();
		}

		/// <summary>Creates the missing tables, then marks the cache initialized; WaitInitialized ends when set-up has run, failed or not.</summary>
		public void Init(bool wait)
		{
			Write(db =>
			{
				Create<Order>(db); Create<MyTrade>(db); Create<Position>(db); Create<Portfolio>(db); Create<Security>(db);
				Create<Exchange>(db); Create<CommissionGroup>(db); Create<HistoryMyTrade>(db); Create<CacheValue>(db);
				IsInitialized = true;
			}, wait);
			lock (_chain)
				_last = _last.ContinueWith(_ => _initialized.Set());
		}

		private static void Create<T>(DataConnection db) where T : class => db.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);

		public void WaitInitialized() => _initialized.Wait();

		/// <summary>Blocks until every queued write has run.</summary>
		public void Wait()
		{
			Task t;
			lock (_chain)
				t = _last;
			t.Wait();
		}

		private void Put<T>(T item, bool wait) where T : class
		{
			if (item != null)
				Write(db => db.InsertOrReplace(item), wait);
		}

		public void Save(Order order, bool wait) => Put(order, wait);
		public void Save(MyTrade trade, bool wait) => Put(trade, wait);
		public void Save(Position position, bool wait) => Put(position, wait);
		public void Save(Exchange exchange, bool wait) => Put(exchange, wait);
		public void Save(HistoryMyTrade trade, bool wait) => Put(trade, wait);

		public void Save(IEnumerable<Security> securities, bool wait)
		{
			var list = securities.ToArray();
			Write(db => { foreach (var s in list) db.InsertOrReplace(s); }, wait);
		}

		/// <summary>A new portfolio is inserted (or replaces one of its id); an existing one is updated.</summary>
		public void Save(Portfolio portfolio, bool isNew, bool wait)
		{
			if (isNew)
				Put(portfolio, wait);
			else
				Write(db => db.Update(portfolio), wait);
		}

		public void Delete<T>(Expression<Func<T, bool>> where, bool wait) where T : class => Write(db => db.GetTable<T>().Delete(where), wait);

		public List<T> Select<T>(Expression<Func<T, bool>> where) where T : class => Use(db => db.GetTable<T>().Where(where).ToList());

		public string GetValue(string key) => Use(db => db.GetTable<CacheValue>().FirstOrDefault(v => v.Key == key))?.Value;

		public void SetValue(string key, string value, bool wait) => Put(new CacheValue { Key = key, Value = value }, wait);

		public Exchange TryGetExchange(string code) => Use(db => db.GetTable<Exchange>().FirstOrDefault(e => e.ExchangeCode == code));

		/// <summary>The exchange of an instrument: the stored exchange of its exchange code (null when unknown).</summary>
		public Exchange TryGetInstrumentExchange(string instrument, string exchangeCode) => TryGetExchange(exchangeCode);

		public ICollection<Portfolio> GetPortfolios() => Select<Portfolio>(p => true);

		public ICollection<Security> GetSecurities() => Select<Security>(s => true);

		/// <summary>Securities that some stored position holds.</summary>
		public ICollection<Security> GetPositionSecurities() => Use(db => db.GetTable<Security>().Where(s => db.GetTable<Position>().Any(p => p.SecurityId == s.SecurityId)).ToList());

		public ICollection<Position> GetPositions(string accountId) => Select<Position>(p => p.AccountID == accountId);

		/// <summary>Trades not yet fully closed, oldest first.</summary>
		public IEnumerable<MyTrade> GetOpenedMyTrades() => Use(db => db.GetTable<MyTrade>().Where(t => t.OpenVolume > 0).OrderBy(t => t.Time).ToList());
	}
}
