/*
 * Builds price-range candles from ticks. Each tick either extends the last candle or, once the
 * price moves more than PriceOffset past both the last candle's open and a reference open, starts
 * a new candle. A new session also forces a new candle. All work runs under one lock; new candles
 * go through AddCandle then UpdateLastCandle, and in-place updates through ChangeLastCandle.
 */
using System;
using SyveFen;

public sealed class TickCandleBuilder : CandleCreator
{
    /// <summary>
    /// The default of 4 is always replaced by the constructor argument.
    /// </summary>
    public int PriceOffset = 4;

    private readonly object syncRoot = new object();

    public TickCandleBuilder(int bars_type_value, decimal symbol_tick_size, ChartWindows.Instrument2 symbol)
        : base(symbol_tick_size, symbol)
    {
        PriceOffset = bars_type_value;
    }

    public override void AddTick(OBVENO.Types.Tick tick)
    {
        lock (syncRoot)
        {
            // The first tick seeds a candle with open, high, low and close all set to its price.
            if (RawCandles.Count == 0)
            {
                AddCandle(new Candle(tick.Time));
                RawCandles[RawCandles.Count - 1].Close = (RawCandles[RawCandles.Count - 1].Open = (RawCandles[RawCandles.Count - 1].Low = (RawCandles[RawCandles.Count - 1].High = tick.Print.Price)));
            }
            bool isNewSession = IsNewSession(RawCandles[RawCandles.Count - 1].BeginTime, tick.Time, true);
            int price;
            // With at most two candles the reference is the last candle's open; otherwise it is
            // the open of the candle before it.
            if (RawCandles.Count <= 2)
            {
                price = RawCandles[RawCandles.Count - 1].Open;
            }
            else
            {
                price = RawCandles[RawCandles.Count - 2].Open;
            }
            // For example, with PriceOffset 4, last open 100 and reference open 98, a price must
            // exceed both 104 and 102, so 105 starts a candle.
            if (isNewSession || (tick.Print.Price > RawCandles[RawCandles.Count - 1].Open + PriceOffset && tick.Print.Price > price + PriceOffset))
            {
                AddCandle(new Candle(tick.Time));
                RawCandles[RawCandles.Count - 1].High = (RawCandles[RawCandles.Count - 1].Low = (RawCandles[RawCandles.Count - 1].Close = (RawCandles[RawCandles.Count - 1].Open = tick.Print.Price)));
                RawCandles[RawCandles.Count - 1].CalculateTick(tick);
                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else if (tick.Print.Price < RawCandles[RawCandles.Count - 1].Open - PriceOffset && tick.Print.Price < price - PriceOffset)
            {
                AddCandle(new Candle(tick.Time));
                RawCandles[RawCandles.Count - 1].High = (RawCandles[RawCandles.Count - 1].Low = (RawCandles[RawCandles.Count - 1].Close = (RawCandles[RawCandles.Count - 1].Open = tick.Print.Price)));
                RawCandles[RawCandles.Count - 1].CalculateTick(tick);
                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else
            {
                // Otherwise the tick is folded into the current candle.
                RawCandles[RawCandles.Count - 1].CalculateTick(tick);
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
            }
        }
    }
}
