using System;

using OBVENO.Types;

using Candle = SyveFen.Candle;

/// <summary>
/// Bars of a fixed number of seconds, aligned to multiples of Period counted from midnight; a new
/// session also starts a new bar.
/// </summary>
public sealed class SecondsCandleCreator : CandleCreator
{
    public int Period = 10;
    private readonly object sObj = new object();

    public SecondsCandleCreator(int seconds, decimal tickSize, ChartWindows.Instrument2 instrument)
        : base(tickSize, instrument)
    {
        this.Period = seconds;
    }

    public override void AddTick(Tick item)
    {
        lock (this.sObj)
        {
            if (this.RawCandles.Count == 0
                || IsNewSession(this.RawCandles[this.RawCandles.Count - 1].BeginTime, item.Time, true)
                || item.Time >= this.RawCandles[this.RawCandles.Count - 1].BeginTime.AddSeconds(this.Period))
            {
                bool first = this.RawCandles.Count == 0;
                this.AddCandle(new Candle(this.BarStart(item.Time)));
                var bar = this.RawCandles[this.RawCandles.Count - 1];
                bar.Open = bar.Low = bar.High = bar.Close = item.Print.Price;
                if (!first)
                    this.UpdateLastCandle(bar);
            }

            this.RawCandles[this.RawCandles.Count - 1].CalculateTick(item);
            this.ChangeLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
        }
    }

    /// <summary>Start of the bar holding time: 10:37:42.5 with 10-second bars gives 10:37:40.</summary>
    private DateTime BarStart(DateTime time)
    {
        var seconds = (long)time.TimeOfDay.TotalSeconds;
        return time.Date.AddSeconds(seconds - seconds % this.Period);
    }
}
