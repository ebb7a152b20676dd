/*
 * Stores candles on disk and keeps an in-memory index of the stored days. Each settings key gets
 * its own folder, and each trading day gets one binary file named by its date. The constructor
 * rebuilds the index from the folders already on disk. SaveCandles groups candles by trading
 * session and writes one file per session, and FillCacheGaps turns a requested range into a series
 * of per-day groups, each either already stored or still to be fetched. LoadCandles reads one
 * stored day back candle by candle. SaveCandles and FillCacheGaps each lock a different object,
 * while RemoveCache and LoadCandles take no lock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common.Collections;
using OBVENO.DataFeedsCore;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;
using Candle = SyveFen.Candle;
using ChartPeriod = SyveFen.ChartPeriod;

public sealed class CandleCache
{
    private readonly object _syncRoot = new object();
    /// <summary>
    /// Root folder of the store; each subfolder is named by a TradeSession.BuildKey() value.
    /// </summary>
    private readonly string _cachePath = Path.Combine(SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879446690)), "Cache", 5.ToString());
    /// <summary>
    /// Maps a settings key to its stored days, each a midnight date paired with the file path for
    /// that day.
    /// </summary>
    private readonly SyncDictionary<string, List<Tuple<DateTime, string>>> _cache =
        new SyncDictionary<string, List<Tuple<DateTime, string>>>();
    /// <summary>
    /// Locked only by FillCacheGaps; SaveCandles locks _syncRoot, so the two do not exclude each
    /// other.
    /// </summary>
    private readonly object _synq = new object();
    /// <summary>
    /// Every file name under a key folder must parse as yyyy-MM-dd; otherwise ParseExact throws and
    /// construction fails.
    /// </summary>
    public CandleCache()
    {
        if (!Directory.Exists(_cachePath))
        {
            Directory.CreateDirectory(_cachePath);
        }
        foreach (var path in Directory.GetDirectories(_cachePath))
        {
            var directoryInfo = new DirectoryInfo(path);
            _cache.Add(directoryInfo.Name, new List<Tuple<DateTime, string>>());
            foreach (var fileName in Directory.GetFiles(path))
            {
                var fileInfo = new FileInfo(fileName);
                _cache[directoryInfo.Name].Add(
                    new Tuple<DateTime, string>(DateTime.ParseExact(fileInfo.Name, "yyyy-MM-dd",
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault), fileName));
            }
        }
    }

    /// <summary>
    /// Needs instance.Exchange and writes nothing without it; range is the working session that
    /// contains the instrument's current time.
    /// </summary>
    public void SaveCandles(List<Candle> candles, TradeSession settings, Instrument2 instance)
    {
        lock (_syncRoot)
        {
            if (instance.Exchange == null)
            {
                this.LogError("Exchange was not found for {0}", instance.Name);
                return;
            }
            var range = instance.Exchange.GetWorkingDateTime(instance.CurrentTime, true);
            string cacheKey;
            string cacheFolder;
            cacheKey = settings.BuildKey();

            cacheFolder = Path.Combine(_cachePath, cacheKey);
            if (!Directory.Exists(cacheFolder))
            {
                Directory.CreateDirectory(cacheFolder);
            }
            if (!_cache.ContainsKey(cacheKey))
            {
                _cache.Add(cacheKey, new List<Tuple<DateTime, string>>());
            }

            // Keyed by the UTC start of each candle's session; candles from the same session have
            // their bytes appended in list order.
            var data = new Dictionary<DateTime, List<byte>>();

            foreach (var candle in candles)
            {
                var candleRange = instance.Exchange.GetWorkingDateTime(candle.BeginTime, true);

                var date = candle.BeginTime.Date;

                if (candleRange == null)
                {
                    this.LogError("Failed to get range for {0} with time {1}", instance.Name, candle.BeginTime);
                    continue;
                }

                // Files go by session start, not calendar day, so a candle after midnight in a
                // session that opened the evening before lands in that earlier day's file.
                date = instance.Exchange.ToUtcTime(candleRange.Item1);

                // if we reached current trading day then stop cache
                if (settings.periodKind == ChartPeriod.TimeFrame 
                    && settings.interval >= 1440 
                    && candle.LastTime.Date == instance.CurrentTime.Date
                    || range != null && candleRange.Item1 == range.Item1)
                    break;

                if (!data.ContainsKey(date))
                    data.Add(date, candle.GetBytes());
                else
                    data[date].AddRange(candle.GetBytes());
            }

            foreach (var candle in data)
            {
                // A file holds a whole session and is overwritten in full, so saving a day again
                // replaces it rather than appending.
                var fileName = Path.Combine(cacheFolder, candle.Key.ToString("yyyy-MM-dd"));
                System.IO.File.WriteAllBytes(fileName, candle.Value.ToArray());

                var trackedFiles = _cache[cacheKey];
                // The index gets an entry only for days it does not already track, which keeps one
                // entry per day.
                if (trackedFiles.FirstOrDefault(x => x.Item1 == candle.Key.Date) == null)
                    trackedFiles.Add(new Tuple<DateTime, string>(candle.Key.Date, fileName));
            }
        }
    }

    /// <summary>
    /// Drops the index entry first and then deletes the key folder with all its files.
    /// </summary>
    public void RemoveCache(TradeSession settings)
    {
        string cacheKey = settings.BuildKey();

        if (_cache.ContainsKey(cacheKey))
        {
            _cache.Remove(cacheKey);
        }

        var path = Path.Combine(_cachePath, cacheKey);
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    public void FillCacheGaps(TradeSession settings)
    {
        lock (_synq)
        {
            Exchange exchange = settings.instrument.Exchange;
            Dictionary<DateTime, Tuple<bool, DateTime, DateTime>> cachedDays = 
                new Dictionary<DateTime, Tuple<bool, DateTime, DateTime>>();
            string cacheKey;

            cacheKey = settings.BuildKey();

            // Falls back to one group for the whole request, marked as not stored, when the key
            // has no stored days, the timeframe is longer than a day, or caching is off in
            // settings.
            if (!_cache.ContainsKey(cacheKey) 
                || settings.periodKind == ChartPeriod.TimeFrame && settings.interval > 1440 
                || !SyveFen.Properties.Settings.Default.UseCache)
            {
                settings.Series.Add(new CandleGroup(settings.Clone(), false));
                return;
            }

            var cachedRanges = _cache[settings.BuildKey()];
            // Starting one day early makes the first step land on startTime. With start Monday
            // 00:00 and end Wednesday 00:00, the days checked are Monday, Tuesday and Wednesday.
            var currentDate = settings.startTime.AddDays(-1);
            while (currentDate < settings.endTime)
            {
                currentDate = currentDate.AddDays(1);

                var range = exchange.GetWorkingDateTime(currentDate, true);
                if (range == null)
                {
                    continue;
                }

                var keyDate = exchange.ToUtcTime(range.Item1);
                // When several calendar days resolve to the same session, that session is recorded
                // only once.
                if (cachedDays.ContainsKey(keyDate))
                    continue;

                var isCached = cachedRanges.Any(x => x.Item1.Date == keyDate.Date);

                cachedDays.Add(keyDate, new Tuple<bool, DateTime, DateTime>(isCached, range.Item1, range.Item2));
            }

            TradeSession rangeSettings = null;
            // Consecutive unstored days merge into one group that starts at the first day's
            // session open, and its end moves forward with each further day. A stored day ends the
            // run and gets its own stored group.
            foreach (var cache in cachedDays)
            {
                if (!cache.Value.Item1)
                {
                    if (rangeSettings == null)
                    {
                        rangeSettings = settings.Clone();
                        rangeSettings.startTime = exchange.ToUtcTime(cache.Value.Item2);

                        // The fetch group gets a new value from DataFeedClient.NextSequence()
                        // instead of the value cloned from settings.
                        rangeSettings.period = DataFeedClient.NextSequence();
                        settings.Series.Add(new CandleGroup(rangeSettings, false));
                    }

                    rangeSettings.endTime = exchange.ToUtcTime(cache.Value.Item3);

                    // Once an unstored run reaches the requested end date, the loop stops and
                    // later entries get no groups.
                    if (rangeSettings.endTime.Date == settings.endTime.Date)
                        break;

                    continue;
                }

                if (rangeSettings != null)
                {
                    rangeSettings = null;
                }

                var cachedRangeSettings = settings.Clone();
                cachedRangeSettings.startTime = exchange.ToUtcTime(cache.Value.Item2);
                cachedRangeSettings.endTime = exchange.ToUtcTime(cache.Value.Item3);
                settings.Series.Add(new CandleGroup(cachedRangeSettings, true));
            }
        }
    }
    /// <summary>
    /// Matching is exact, so date must be the midnight date under which the day was stored; an
    /// unknown key or day returns an empty list.
    /// </summary>
    public List<Candle> LoadCandles(TradeSession settings, DateTime date)
    {
        var cacheKey = settings.BuildKey();
        if (!_cache.ContainsKey(cacheKey))
        {
            return new List<Candle>();
        }
        var cacheList = _cache[cacheKey];
        var cachedRange = cacheList.FirstOrDefault(x => x.Item1 == date);
        if (cachedRange == null)
            return new List<Candle>();

        return OpenCache(cachedRange.Item2);
    }

    /// <summary>
    /// Reads candles until the stream reaches the file length measured when the file was opened.
    /// The share flags let other handles keep writing to or deleting the file meanwhile, and a
    /// missing file gives an empty list.
    /// </summary>
    private List<Candle> OpenCache(string path)
    {
        var candles = new List<Candle>();

        if (!File.Exists(path))
            return candles;

        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Write | System.IO.FileShare.Delete);

        BinaryReader reader = new BinaryReader(fs);

        var info = new FileInfo(path);

        var maxLength = info.Length;

        while (fs.Position < maxLength)
        {
            var candle = new Candle(reader, true);

            candles.Add(candle);
        }

        reader.Close();
        fs.Close();

        return candles;
    }
}
