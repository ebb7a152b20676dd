/*
 * Describes one candle-data request for an instrument and gathers its answer. The constructor
 * turns a requested end time and day count into a UTC start/end window of exchange working
 * sessions. BuildKey turns the settings into a text key and Serialize turns them into a byte
 * request. Answered candles arrive through TryAppendCandles into the CandleGroup entries of
 * Series, and CollectCandles joins them, loading closed groups from display settings.
 */
using ChartWindows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using SyveFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public sealed class TradeSession
{
    public Instrument2 instrument;

    public int period;

    public DateTime startTime;

    public DateTime endTime;

    public int interval;

    public ChartPeriod periodKind;

    public int reversalSize;

    public bool includeHistory;

    public int rangeSize;

    public int rangeStep;

    public int barLimit;

    public bool realtime;

    public bool paused;

    public int candleCount;

    /// <summary>
    /// Filled through TryAppendCandles. CollectCandles reads these groups in list order.
    /// </summary>
    public List<CandleGroup> Series = new List<CandleGroup>();

    public TradeSession(Instrument2 source, int sessionPeriod, int days, DateTime time, int barInterval, ChartPeriod kind, int reversal, bool history, int range, int step, int limit, bool isRealtime)
    {
        this.instrument = source;
        // When auto-connect is on, a requested date at or past the instrument's current date is
        // clamped to just before the day before that date.
        if (AppSession.IsAutoConnect())
        {
            DateTime date = time.Date;
            if (date >= this.instrument.CurrentTime.Date)
            {
                date = this.instrument.CurrentTime.Date;
                time = date.AddDays(-1.0).AddMilliseconds(-1.0);
            }
        }
        if (!AppSession.IsTradingEnabled())
        {
            // Without trading enabled, at most 7 days are requested.
            days = Math.Min(days, 7);
        }
        this.period = sessionPeriod;
        Tuple<DateTime, DateTime> workingDateTime;
        while (true)
        {
            // Looks for the working session containing the moment just before time, stepping back
            // one hour per try. Below year 2000 it logs and gives up, which leaves startTime and
            // endTime at their defaults and skips the day count below.
            workingDateTime = instrument.Exchange.GetWorkingDateTime(time.AddMilliseconds(-1.0), true);
            if (workingDateTime != null)
            {
                break;
            }
            time = time.AddHours(-1.0);
            if (time.Year < 2000)
            {
                LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879446884));
                break;
            }
        }
        if (workingDateTime != null)
        {
            endTime = instrument.Exchange.ToUtcTime(workingDateTime.Item2);
            startTime = instrument.Exchange.ToUtcTime(workingDateTime.Item1);
        }
        int num = 0;
        // Starting one day past the session end and stepping back a day minus a millisecond each
        // time, every day that has a working session moves startTime earlier. With days = 3, three
        // working sessions are counted and weekends are skipped. Unless no session was found above,
        // the loop only ends after that many sessions are found.
        DateTime dateTime = endTime.AddDays(1.0);
        while (workingDateTime != null && num < days)
        {
            dateTime = dateTime.AddDays(-1.0).AddMilliseconds(-1.0);
            Tuple<DateTime, DateTime> workingDateTime2 = instrument.Exchange.GetWorkingDateTime(dateTime, true);
            if (workingDateTime2 != null)
            {
                startTime = instrument.Exchange.ToUtcTime(workingDateTime2.Item1);
                num++;
            }
        }
        interval = barInterval;
        periodKind = kind;
        reversalSize = reversal;
        includeHistory = history;
        // A range of 0 or less becomes 1.
        rangeSize = Math.Max(range, 1);
        rangeStep = step;
        barLimit = limit;
        realtime = isRealtime;
    }

    public string BuildKey()
    {
        // Fallback text for an instrument with no exchange. Otherwise the key carries a hash of
        // the exchange JSON, so different exchange settings give different keys.
        string json = ResourceStrings.LookupString(-1879446919);
        if (this.instrument.Exchange != null)
        {
            json = JSONHelper.Serialize<OBVENO.DataFeedsCore.Exchange>(this.instrument.Exchange);
        }
        string text = string.Format(ResourceStrings.LookupString(-1879446930), new object[]
        {
            this.instrument.Name,
            (int)this.periodKind,
            this.includeHistory,
            this.interval,
            this.barLimit,
            this.realtime,
            json.GetHashCode()
        });
        // Only reversal and range charts add their extra parameters, so other kinds get the same
        // key whatever those fields hold.
        if (this.periodKind == ChartPeriod.ReversalX)
        {
            text += ResourceStrings.LookupString(-1879446964) + this.reversalSize;
        }
        if (this.periodKind == ChartPeriod.RangeUS)
        {
            text += string.Format(ResourceStrings.LookupString(-1879446988), this.rangeSize, this.rangeStep);
        }
        return text;
    }

    public List<byte> Serialize()
    {
        // Byte 2 starts the message, and the fields follow in a fixed order a reader must match.
        // Each BitConverter field uses the machine's byte order.
        List<byte> list = new List<byte>
        {
            2
        };
        list.AddRange(BitConverter.GetBytes(this.instrument.InstrumentId));
        list.Add((byte)(this.includeHistory ? 1 : 0));
        list.AddRange(BitConverter.GetBytes(this.barLimit));
        list.Add((byte)(this.realtime ? 1 : 0));
        list.AddRange(BitConverter.GetBytes(this.period));
        list.AddRange(BitConverter.GetBytes((int)this.periodKind));
        list.AddRange(BitConverter.GetBytes(this.interval));
        // Optional fields appear only for the matching chart kind, so the message length depends
        // on periodKind.
        if (this.periodKind == ChartPeriod.ReversalX)
        {
            list.AddRange(BitConverter.GetBytes(this.reversalSize));
        }
        if (this.periodKind == ChartPeriod.RangeUS)
        {
            list.AddRange(BitConverter.GetBytes(this.rangeSize));
            list.AddRange(BitConverter.GetBytes(this.rangeStep));
        }
        list.AddRange(BitConverter.GetBytes(OBVENO.Types.TimeHelper.ConvertTime(this.startTime)));
        list.AddRange(BitConverter.GetBytes(OBVENO.Types.TimeHelper.ConvertTime(this.endTime)));
        // Servers above protocol 1.4 get the exchange JSON as a 4-byte length followed by its
        // UTF-8 bytes. Older servers get a single byte 1 instead.
        if (DataFeedClient.ServerProtocolVersion > 1.4)
        {
            string json = ResourceStrings.LookupString(-1879446919);
            if (this.instrument.Exchange != null)
            {
                json = JSONHelper.Serialize<OBVENO.DataFeedsCore.Exchange>(this.instrument.Exchange);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            list.AddRange(BitConverter.GetBytes(bytes.Count<byte>()));
            list.AddRange(bytes);
        }
        else
        {
            list.Add(1);
        }
        return list;
    }

    public TradeSession Clone()
    {
        // MemberwiseClone is shallow: the copy shares the Series list and the instrument with this
        // session.
        return (TradeSession)base.MemberwiseClone();
    }

    public bool TryAppendCandles(CandleGroup group, List<Candle> candles, bool isFinal, Instrument2 instr)
    {
        bool result;
        if (isFinal)
        {
            // A lone final daily candle whose LastTime is before the window start is discarded.
            if (candles.Count == 1 && group.Source.periodKind == ChartPeriod.TimeFrame && group.Source.interval == 1440 && candles[0].LastTime < group.Source.startTime)
            {
                candles.Clear();
            }
        }
        // For a final single candle over a window longer than 22 hours, other groups starting on
        // that candle's date are removed from Series, and the candle skips the range filter.
        // Otherwise, candles outside start..end are dropped; for example, a 09:00-17:00 window
        // drops a candle beginning at 17:30.
        if (isFinal && candles.Count == 1 && (group.Source.endTime - group.Source.startTime).TotalHours > 22.0)
        {
            this.Series.RemoveAll((CandleGroup w) => w != group && w.Source.startTime == candles[0].BeginTime.Date);
        }
        else
        {
            candles.RemoveAll((Candle _) => _.BeginTime > group.Source.endTime || _.BeginTime < group.Source.startTime);
        }
        group.CandleList.AddRange(candles);
        this.candleCount += candles.Count;
        if (isFinal)
        {
            // A final batch is saved and its group locked. The result is true only when every
            // group in Series is closed or locked.
            AppSession.GetDisplaySettings().SaveCandles(group.CandleList, group.Source, instr);
            group.IsLocked = true;
            using (List<CandleGroup>.Enumerator enumerator = this.Series.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CandleGroup current = enumerator.Current;
                    if (!current.IsClosed && !current.IsLocked)
                    {
                        result = false;
                        return result;
                    }
                }
                return true;
            }
        }
        // A non-final batch always returns false.
        result = false;
        return result;
    }

    public List<Candle> CollectCandles()
    {
        List<Candle> list = new List<Candle>();
        foreach (CandleGroup current in this.Series)
        {
            // Closed groups are read back from display settings by their start date instead of
            // from memory.
            if (current.IsClosed)
            {
                list.AddRange(AppSession.GetDisplaySettings().LoadCandles(this, current.Source.startTime.Date));
            }
            else
            {
                list.AddRange(current.CandleList);
            }
        }
        return list;
    }
}
