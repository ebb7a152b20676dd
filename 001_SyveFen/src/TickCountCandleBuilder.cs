/*
 * Groups ticks into candles of TicksPerCandle ticks each, and starts a new candle early when a new
 * session begins. Candles begin at the exact time of their first tick, with no alignment. AddTick
 * runs under a lock so that concurrent ticks cannot interleave.
 */
using OBVENO.Types;

using Candle = SyveFen.Candle;

public sealed class TickCountCandleBuilder : CandleCreator
{
    public int TicksPerCandle = 144;
    private readonly object sObj = new object();

    public TickCountCandleBuilder(int ntick, decimal tickSize, ChartWindows.Instrument2 instrument)
        : base(tickSize, instrument)
    {
        this.TicksPerCandle = ntick;
    }

    public override void AddTick(Tick item)
    {
        lock (this.sObj)
        {
            if (this.RawCandles.Count == 0)
            {
                this.AddCandle(new Candle(item.Time));
                this.RawCandles[this.RawCandles.Count - 1].Open = this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Close = item.Print.Price;
            }

            var tm1 = IsNewSession(this.RawCandles[this.RawCandles.Count - 1].BeginTime, item.Time, true);
            // Uses equality: once the last candle's Ticks count reaches TicksPerCandle, the next
            // tick opens a new candle. With 144, ticks 1 to 144 fill one candle and tick 145
            // starts the next.
            if (tm1 || this.RawCandles[this.RawCandles.Count - 1].Ticks == this.TicksPerCandle)
            {
                this.AddCandle(new Candle(item.Time));
                this.RawCandles[this.RawCandles.Count - 1].Open = this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Close = item.Print.Price;
                // Here the tick is added before UpdateLastCandle, so listeners see the new candle
                // already holding its first tick. ChangeLastCandle is not called for this tick.
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(item);
                this.UpdateLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
            else
            {
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(item);
                this.ChangeLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
        }
    }
}
