/*
 * Builds price-step candles from ticks. A candle stays open until a tick moves more than PriceStep
 * past its own open. From the third candle of a session, the tick must also pass the previous
 * candle's open. The breaking tick closes the candle at the step boundary and opens the next
 * candle at its own price. Updates go through ChangeLastCandle and new candles through
 * UpdateLastCandle. A session break, as judged by IsNewSession, always starts a fresh candle.
 */
using SyveFen;

public sealed class PriceStepCandleBuilder : CandleCreator
{
    /// <summary>
    /// Candle count right after the current session's first candle was added. It is compared with
    /// the current count to tell how far into the session the builder is.
    /// </summary>
    private int sessionCandleCount;
    public int PriceStep = 4;
    private readonly object syncRoot = new object();
    public PriceStepCandleBuilder(int e, decimal g, ChartWindows.Instrument2 i) : base(g, i)
    {
        PriceStep = e;
    }
    public override void AddTick(OBVENO.Types.Tick e)
    {
        bool f;
        // Serializes AddTick calls on this instance, so checking and appending the last candle
        // happen as one step.
        lock (syncRoot)
        {
            if (RawCandles.Count == 0)
            {
                f = true;
            }
            else
            {
                f = IsNewSession(RawCandles[RawCandles.Count - 1].BeginTime, e.Time, true);
            }
            if (f)
            {
                AddCandle(new Candle(e.Time));
                RawCandles[Candles.Count - 1].High = RawCandles[Candles.Count - 1].Low = RawCandles[Candles.Count - 1].Close = RawCandles[Candles.Count - 1].Open = e.Print.Price;
                RawCandles[RawCandles.Count - 1].CalculateTick(e);
                sessionCandleCount = RawCandles.Count;
                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
                return;
            }
            // The reference open n is the current open. Once the session holds at least three
            // candles, n becomes the previous candle's open, so a move must clear both opens.
            int n = RawCandles[RawCandles.Count - 1].Open;
            if (RawCandles.Count > sessionCandleCount + 1)
            {
                if (RawCandles.Count > 2)
                {
                    n = RawCandles[RawCandles.Count - 2].Open;
                }
            }
            // For example, with PriceStep 4, open 100 and previous open 104, a tick at 106 stays
            // in the candle. A tick at 109 clears both 104 and 108, so it closes the candle at 108
            // with high 109 and opens the next candle at 109.
            if (e.Print.Price > RawCandles[RawCandles.Count - 1].Open + PriceStep & e.Print.Price > (n + PriceStep))
            {
                var m = RawCandles[RawCandles.Count - 1].Open + PriceStep;
                if ((n + PriceStep) > (RawCandles[RawCandles.Count - 1].Open + PriceStep))
                {
                    m = n + PriceStep;
                }
                RawCandles[RawCandles.Count - 1].Close = m;
                RawCandles[RawCandles.Count - 1].High = e.Print.Price;
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
                AddCandle(new Candle(e.Time));
                RawCandles[RawCandles.Count - 1].High = RawCandles[RawCandles.Count - 1].Low = RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Open = e.Print.Price;
                RawCandles[RawCandles.Count - 1].CalculateTick(e);
                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else if (e.Print.Price < RawCandles[RawCandles.Count - 1].Open - PriceStep & e.Print.Price < (n - PriceStep))
            {
                var m = RawCandles[RawCandles.Count - 1].Open - PriceStep;
                if ((RawCandles[RawCandles.Count - 1].Open - PriceStep) > (n - PriceStep))
                {
                    m = n - PriceStep;
                }
                RawCandles[RawCandles.Count - 1].Close = m;
                RawCandles[RawCandles.Count - 1].Low = e.Print.Price;
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
                AddCandle(new Candle(e.Time));
                RawCandles[RawCandles.Count - 1].High = RawCandles[RawCandles.Count - 1].Low = RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Open = e.Print.Price;
                RawCandles[RawCandles.Count - 1].CalculateTick(e);
                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else
            {
                RawCandles[RawCandles.Count - 1].CalculateTick(e);
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
            }
        }
    }
}
