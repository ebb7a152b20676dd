using OBVENO.Common;
using OBVENO.DataFeedsCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using OBVENO.PlazaConnector.Schemas;

/// <summary>
///     Класс, в котором формируется очередь глубины рынка. Помимо этого, данный класс делает собственный кэш данных
/// </summary>
internal sealed class DepthManager
{
    /// <summary>
    ///     Кэш данных
    /// </summary>
    private readonly Dictionary<Security, SecurityBook> _cache = new Dictionary<Security, SecurityBook>();

    /// <summary>
    ///     Набор инструментов, по которым есть изменения в кэше
    /// </summary>
    private readonly HashSet<Security> _changedCache = new HashSet<Security>();

    /// <summary>
    ///     Набор инструментов, по которым отдаются данные стакана
    /// </summary>
    private readonly HashSet<Security> _enabledSecurities = new HashSet<Security>();

    /// <summary>
    ///     Событие о получении актуальных данных
    /// </summary>
    private Action<IEnumerable<MarketDepth>> _depthReceived;

    /// <summary>
    ///     Добавляет обработчик события о получении актуальных данных
    /// </summary>
    /// <param name="handler"></param>
    public void AddDepthHandler(Action<IEnumerable<MarketDepth>> handler)
    {
        // Lock-free subscription. The combined delegate is stored only if no other thread changed
        // the field in the meantime; otherwise the loop retries from the value it saw.
        Action<IEnumerable<MarketDepth>> wasHandler = _depthReceived;
        Action<IEnumerable<MarketDepth>> prevHandler;
        do
        {
            prevHandler = wasHandler;
            Action<IEnumerable<MarketDepth>> newHandler = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(prevHandler, handler);
            // CompareExchange returns the field as it was before the call. Equality with
            // prevHandler means this thread's swap took effect.
            wasHandler = Interlocked.CompareExchange(ref _depthReceived, newHandler, prevHandler);
        }
        while (wasHandler != prevHandler);
    }

    /// <summary>
    ///     Убирает обработчик события о получении актуальных данных
    /// </summary>
    /// <param name="handler"></param>
    public void RemoveDepthHandler(Action<IEnumerable<MarketDepth>> handler)
    {
        Action<IEnumerable<MarketDepth>> wasHandler = _depthReceived;
        Action<IEnumerable<MarketDepth>> prevHandler;
        do
        {
            prevHandler = wasHandler;
            // Same retry scheme as adding. Removing a handler that was never added leaves the
            // delegate unchanged, so one pass ends the loop.
            Action<IEnumerable<MarketDepth>> newHandler = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(prevHandler, handler);
            wasHandler = Interlocked.CompareExchange(ref _depthReceived, newHandler, prevHandler);
        }
        while (wasHandler != prevHandler);
    }

    /// <summary>
    ///     Очищает набор инструментов, по которым есть изменения в кэше
    /// </summary>
    public void ClearDirtySecurities() => _changedCache.Clear();

    /// <summary>
    ///     Отдает изменения стакана по тем инструментам, по которым были обновления цен и которые включены
    /// </summary>
    public void PublishChanges()
    {
        Security security = null;
        List<MarketDepth> depth = new List<MarketDepth>();

        // Every changed book is drained, enabled or not, so pending lists never grow for
        // instruments that are not being published.
        foreach (Security sec in _changedCache)
        {
            security = sec;
            // Every instrument in the changed set has a book: ApplyDepthUpdate creates one before
            // marking, and RetireOldLevels marks only cached keys. Any other instrument would make
            // this indexer throw.
            SecurityBook book = _cache[security];

            if (_enabledSecurities.Contains(security))
            {
                // Removals go ahead of additions, so a level replaced under the same id reaches
                // subscribers zeroed before its new value.
                depth.AddRange(book.GetRemovedLevels());
                depth.AddRange(book.GetAddedLevels());
            }

            // AddRange copied the references, so clearing these lists does not empty the batch
            // being published.
            book.GetRemovedLevels().Clear();
            book.GetAddedLevels().Clear();
        }

        // No event is raised for an empty batch. The changed set is kept here and is emptied only
        // by ClearDirtySecurities.
        if (depth.Count > 0)
            _depthReceived.SafeInvoke(depth);
    }

    /// <summary>
    ///     Включает инструмент и отдает текущий стакан по нему
    /// </summary>
    /// <param name="security"></param>
    public void EnableSecurity(Security security)
    {
        // Enabling is recorded even when no book exists yet, so the instrument's later updates are
        // published.
        _enabledSecurities.Add(security);

        SecurityBook book = _cache.TryGetValue(security);

        if (book == null)
            return;

        // Only current entries are sent. Pending added and removed levels stay for the next
        // PublishChanges, so some levels may reach subscribers twice.
        List<DepthEntry> depth = book.GetEntriesById().Select((e) => e.Value).ToList();
        if (depth.Count > 0)
            _depthReceived.SafeInvoke(depth);
    }

    /// <summary>
    ///     Удаляет устаревшие данные
    /// </summary>
    /// <param name="firstRev">Номер первый ревизии, которая еще актуальна</param>
    public void RetireOldLevels(long firstRev)
    {
        // The inner loop removes from each book's dictionary, so it iterates a copy of the
        // matching entries rather than the dictionary itself.
        foreach (KeyValuePair<Security, SecurityBook> kvp in _cache.ToList())
        {
            Security security = kvp.Key;
            Dictionary<long, DepthEntry> dict = kvp.Value.GetEntriesById();
            List<MarketDepth> deletes = kvp.Value.GetRemovedLevels();

            // Every cached instrument is marked, even when nothing is retired. PublishChanges then
            // only clears its lists.
            _changedCache.Add(security);

            // Помещаем на удаление записи с меньшим номером ревизии
            foreach (KeyValuePair<long, DepthEntry> kvp2 in dict.Where((entry) => entry.Value.GetSequence() < firstRev).ToList())
            {
                // Keys are order ids, not revisions. The comparison is on the entry's stored
                // revision; for example, with firstRev 100 a revision-99 entry goes and a
                // revision-100 entry stays.
                long rev = kvp2.Key;
                dict.Remove(rev);
                // Queued zeroed, as removals in ApplyDepthUpdate are.
                kvp2.Value.Volume = 0;
                deletes.Add(kvp2.Value);
            }
        }
    }

    /// <summary>
    ///     Обновляет данные
    /// </summary>
    /// <param name="security">Инструмент из FORTS</param>
    /// <param name="orderDbId">Идентификатор записи</param>
    /// <param name="rootOrderDbId">Идентификатор корневой записи</param>
    /// <param name="revision">Номер ревизии</param>
    /// <param name="time">Время</param>
    /// <param name="price">Цена</param>
    /// <param name="volume">Объем</param>
    /// <param name="type">Тип</param>
    public void ApplyDepthUpdate(Security security, long orderDbId, long rootOrderDbId, long revision, DateTime time, decimal price, int volume, MarketDataType type)
    {
        // A book is created on the first update for an instrument, even when that update is a
        // removal of an unknown id.
        SecurityBook book = _cache.SafeGet(security, _ => new SecurityBook());

        // Only a root record with nonzero price and nonzero volume is an insert or update. Every
        // other record removes the id.
        if (rootOrderDbId == 0 && price != 0.0m && volume != 0)
        {
            DepthEntry depth = book.GetEntriesById().TryGetValue(orderDbId);
            // A changed type or price under the same id retires the old level with volume 0 first.
            // With the same type and price, only the new entry is published.
            if (depth != null && (depth.Type != type || depth.Price != price))
            {
                depth.Volume = 0;
                book.GetRemovedLevels().Add(depth);
            }

            // The revision stored here is what RetireOldLevels compares against firstRev.
            DepthEntry newDepth = new DepthEntry(revision)
            {
                Security = security,
                Time = time,
                Price = price,
                Volume = volume,
                Type = type
            };

            book.GetAddedLevels().Add(newDepth);
            // Overwrites any earlier entry under this id, so each id maps to at most one level.
            book.GetEntriesById()[orderDbId] = newDepth;
        }
        else
        {
            DepthEntry depth = book.GetEntriesById().TryGetValue(orderDbId);
            if (depth != null)
            {
                depth.Volume = 0;
                book.GetRemovedLevels().Add(depth);
                book.GetEntriesById().Remove(orderDbId);
            }
        }
        // The instrument is marked even when the removal found no entry.
        _changedCache.Add(security);
    }

    /// <summary>
    ///     Стакан по одному инструменту
    /// </summary>
    private sealed class SecurityBook
    {
        private readonly Dictionary<long, DepthEntry> _entries = new Dictionary<long, DepthEntry>();
        private readonly List<MarketDepth> _added = new List<MarketDepth>();
        private readonly List<MarketDepth> _removed = new List<MarketDepth>();

        public Dictionary<long, DepthEntry> GetEntriesById()
        {
            return _entries;
        }

        public List<MarketDepth> GetAddedLevels()
        {
            return _added;
        }

        public List<MarketDepth> GetRemovedLevels()
        {
            return _removed;
        }
    }

    /// <summary>
    ///     Запись стакана с номером ревизии
    /// </summary>
    private sealed class DepthEntry : MarketDepth
    {
        /// <summary>
        /// Set only in the constructor, so an entry's revision never changes after creation.
        /// </summary>
        private long _sequence;

        public DepthEntry(long sequence)
        {
            SetSequence(sequence);
        }

        public long GetSequence()
        {
            return _sequence;
        }

        private void SetSequence(long value)
        {
            _sequence = value;
        }

        public override string ToString()
        {
            return string.Format(ResourceStrings.GetString(-1381759644), Type, Price, Volume);
        }
    }
}
