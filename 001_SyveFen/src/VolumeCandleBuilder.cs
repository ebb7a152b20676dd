/*
 * Builds candles that close by volume rather than time. Each tick extends the last candle until
 * that candle has reached MaxCandleVolume or the tick starts a new session; then a fresh candle
 * opens at the tick's price. All of this runs under _syncRoot.
 */
using SyveFen;
using OBVENO.Types;
using ChartWindows;

public sealed class VolumeCandleBuilder : CandleCreator
{
    /// <summary>
    /// 144 is only a default; the constructor overwrites it.
    /// </summary>
    public int MaxCandleVolume = 144;
    private readonly object _syncRoot = new object();

    public VolumeCandleBuilder(int maxCandleVolume, decimal tickSize, Instrument2 security)
        : base(tickSize, security)
    {
        MaxCandleVolume = maxCandleVolume;
    }

    public override void AddTick(Tick tick)
    {
        lock (_syncRoot)
        {
            // The very first tick seeds a candle at its price and then falls through to the normal
            // path below.
            if (RawCandles.Count == 0)
            {
                AddCandle(new Candle(tick.Time));
                var firstCandle = RawCandles[RawCandles.Count - 1];
                firstCandle.High = firstCandle.Low = firstCandle.Close = firstCandle.Open = tick.Print.Price;
            }

            var lastCandle = RawCandles[RawCandles.Count - 1];
            var isNewSession = IsNewSession(RawCandles[RawCandles.Count - 1].BeginTime, tick.Time, true);
            // Volume is checked before the tick is added, so the tick that crosses the limit stays
            // in the old candle. With a limit of 144, a candle at 140 takes a tick of 10 and
            // reaches 150, and the next tick opens a new candle.
            if (isNewSession || lastCandle.Volume >= MaxCandleVolume)
            {
                AddCandle(new Candle(tick.Time));
                RawCandles[RawCandles.Count - 1].High = RawCandles[RawCandles.Count - 1].Low = RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Open = tick.Print.Price;
                RawCandles[RawCandles.Count - 1].CalculateTick(tick);
                // A new candle is reported through UpdateLastCandle, while growth of the existing
                // candle is reported through ChangeLastCandle below.
                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else
            {
                RawCandles[RawCandles.Count - 1].CalculateTick(tick);
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
            }
        }
    }
}
