/*
 * Builds range bars from ticks under a lock. Each tick extends the last candle until its price
 * leaves RangeSize around that candle's high and low, or a new session begins; then a candle
 * starts at the tick's price.
 */
using OBVENO.Types;
using SyveFen;

public sealed class RangeBarBuilder : CandleCreator
{
    public int RangeSize = 4;
    private readonly object _syncRoot = new object();

    public RangeBarBuilder(int rangeSize, decimal step, ChartWindows.Instrument2 instrument)
        : base(step, instrument)
    {
        RangeSize = rangeSize;
    }

    public override void AddTick(Tick tick)
    {
        lock (_syncRoot)
        {
            // The very first tick seeds a candle whose four prices equal its own, then falls
            // through to the range test below.
            if (RawCandles.Count == 0)
            {
                AddCandle(new Candle(tick.Time));
                Candle first = RawCandles[RawCandles.Count - 1];
                first.Open = first.Close = first.Low = first.High = tick.Print.Price;
            }

            Candle last = RawCandles[RawCandles.Count - 1];
            bool newSession = IsNewSession(last.BeginTime, tick.Time, true);

            // RangeSize is compared directly with prices. Example: low 100, high 102 and RangeSize
            // 4, so 104.5 > 104 starts a new bar, as does 97.5 < 98.
            if (newSession || tick.Print.Price > last.Low + RangeSize || tick.Print.Price < last.High - RangeSize)
            {
                StartCandle(tick);
            }
            else
            {
                last.CalculateTick(tick);
                ChangeLastCandle(last);
            }
        }
    }

    private void StartCandle(Tick tick)
    {
        AddCandle(new Candle(tick.Time));
        Candle candle = RawCandles[RawCandles.Count - 1];
        candle.High = candle.Low = candle.Close = candle.Open = tick.Print.Price;
        candle.CalculateTick(tick);
        UpdateLastCandle(candle);
    }
}
