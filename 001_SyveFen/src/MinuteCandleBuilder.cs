/*
 * Groups ticks into time-based candles PeriodMinutes long, with each candle's start time aligned
 * to a multiple of the period. Each AddTick call runs under a lock. It opens a new candle when the
 * period has elapsed or, for most periods, when a new session starts. It then folds the tick into
 * the last candle and reports it through ChangeLastCandle.
 */
using System;
using System.Windows;

using OBVENO.Types;

using Candle = SyveFen.Candle;

public sealed class MinuteCandleBuilder : CandleCreator
{
    public int PeriodMinutes = 5;
    private readonly object sObj = new object();

    public MinuteCandleBuilder(int timeFrame, decimal tickSize, ChartWindows.Instrument2 instrument)
        : base(tickSize, instrument)
    {
        this.PeriodMinutes = timeFrame;
    }

    public override void AddTick(Tick item)
    {
        lock (this.sObj)
        {
            if (this.RawCandles.Count == 0)
            {
                this.AddCandle(new Candle(this.InitDTime(item.Time)));
                this.RawCandles[this.RawCandles.Count - 1].Open = this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Close = item.Print.Price;
            }

            // The session check applies only to periods of 1440 minutes or less, other than 240.
            // Longer periods close only when their time has elapsed.
            var tm1 = (this.PeriodMinutes <= 1440 && this.PeriodMinutes != 240 && this.PeriodMinutes != 240) && IsNewSession(this.RawCandles[this.RawCandles.Count - 1].BeginTime, item.Time, true);
            if (tm1 || item.Time >= this.RawCandles[this.RawCandles.Count - 1].BeginTime.AddMinutes(this.PeriodMinutes))
            {
                // The new candle starts at the tick's aligned time, not at the previous start plus
                // the period. Periods with no ticks therefore leave no empty candles.
                this.AddCandle(new Candle(this.InitDTime(item.Time)));
                this.RawCandles[this.RawCandles.Count - 1].Open = this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Close = item.Print.Price;
                this.UpdateLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }

            this.RawCandles[this.RawCandles.Count - 1].CalculateTick(item);
            this.ChangeLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
        }
    }

    private DateTime InitDTime(DateTime time)
    {
        var result = time;
        result = result.AddMilliseconds(-result.Millisecond);
        result = result.AddSeconds(-result.Second);

        // new DateTime() is 0001-01-01, so this is the minute count modulo the period. With period
        // 5, 10:07:42 becomes 10:07 and then 10:05. Because 1440 is a multiple of 5, these starts
        // line up with midnight.
        var deltaMin = Convert.ToInt32((result - new DateTime()).TotalMinutes % this.PeriodMinutes);
        var date = result.AddMinutes(-deltaMin).AddMilliseconds(-result.Millisecond).AddSeconds(-result.Second);
        return date;
    }
}
