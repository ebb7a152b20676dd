/*
 * Builds price-move candles from ticks: a candle ends when price leaves a band around it. After
 * each session start, ticks are dropped until one lands on a multiple of _xValue, and that tick
 * opens a candle with a band of ±_xDifference around it. Ticks inside the band are fed to the
 * current candle. A tick outside the band closes the candle at the band edge and opens the next
 * candle there. Band and level state persist across calls and are guarded by one lock.
 */
using System;

using SyveFen;

public sealed class CandleAggregator : CandleCreator
{
    #region Fields

    /// <summary>
    /// Current price band, where a tick strictly beyond either bound closes the candle; both bounds
    /// are reset whenever a candle opens.
    /// </summary>
    private int _upperLimitState;
    private int _lowerLimitState;

    public int Multiplier = 4;

    /// <summary>
    /// Serialises AddTick so the band state and candle list change one tick at a time.
    /// </summary>
    private readonly object _sync = new object();

    /// <summary>
    /// Price step a session's first candle must open on; zero accepts any price.
    /// </summary>
    private int _xValue = 4;
    private int _xDifference = 2;
    /// <summary>
    /// Band distance against the last move, so a reversal must travel this far instead of
    /// _xDifference.
    /// </summary>
    private int _reverseDifferenceValue = 6;

    private bool _isFirst = true;
    /// <summary>
    /// False from a session start until a tick lands on the level; all ticks before that are
    /// ignored.
    /// </summary>
    private bool _newOnLevel = true;

    #endregion

    #region Constructors

    public CandleAggregator(int xValue,
        int xDifference,
        int reverseDifferenceValue,
        decimal minPriceStep,
        ChartWindows.Instrument2 instrument)
        : base(minPriceStep, instrument)
    {
        _xValue = xValue;
        _xDifference = xDifference;
        _reverseDifferenceValue = reverseDifferenceValue;
    }

    #endregion

    #region Methods

    public override void AddTick(OBVENO.Types.Tick tick)
    {
        lock (_sync)
        {
            var needNewCandle = RawCandles.Count == 0 || IsNewSession(RawCandles[RawCandles.Count - 1].BeginTime, tick.Time, true);

            if (needNewCandle)
                _newOnLevel = false;

            if (!_newOnLevel)
            {
                if (_xValue == 0)
                {
                    _newOnLevel = true;
                }
                else
                {
                    // Example: with _xValue 4, prices 101 and 103 are skipped and 104 opens the
                    // candle.
                    var modulo = tick.Print.Price % _xValue;
                    if (modulo == 0)
                        _newOnLevel = true;
                }
            }

            if (!_newOnLevel)
            {
                return;
            }

            if (needNewCandle)
            {
                AddCandle(new Candle(tick.Time));
                var prev = RawCandles[RawCandles.Count - 1];

                prev.High =
                    prev.Low =
                        prev.Close =
                            prev.Open = tick.Print.Price;
                prev.CalculateTick(tick);

                _upperLimitState = tick.Print.Price + _xDifference;
                _lowerLimitState = tick.Print.Price - _xDifference;
                _isFirst = false; // these limits stand: no earlier candle to take them from

                UpdateLastCandle(prev);
                return;
            }

            if (_isFirst)
            {
                _isFirst = false;

                var lastPrice = RawCandles[RawCandles.Count - 2].Close;

                var sign = RawCandles[RawCandles.Count - 2].Close > RawCandles[RawCandles.Count - 2].Open ? 1 : -1;

                _upperLimitState = lastPrice + (sign > 0
                    ? _xDifference
                    : _reverseDifferenceValue);

                _lowerLimitState = lastPrice - (sign > 0
                    ? _reverseDifferenceValue
                    : _xDifference);
            }

            var lastCandle = RawCandles[RawCandles.Count - 1];
            var priceAboveUpperLimit = tick.Print.Price > _upperLimitState;
            var priceBelowLowerLimit = tick.Print.Price < _lowerLimitState;

            if (priceAboveUpperLimit || priceBelowLowerLimit)
            {
                // The price is already past the bound, so this always yields the bound itself; the
                // candle closes at the band edge, not at the tick price.
                var limit = priceAboveUpperLimit
                    ? Math.Min(tick.Print.Price, _upperLimitState)
                    : Math.Max(tick.Print.Price, _lowerLimitState);

                var sign = priceAboveUpperLimit ? 1 : -1;

                lastCandle.High = priceAboveUpperLimit
                    ? limit
                    : lastCandle.High;

                lastCandle.Low = priceBelowLowerLimit
                    ? limit
                    : lastCandle.Low;

                lastCandle.Close = limit;

                // Example: _xDifference 2 and _reverseDifferenceValue 6, breakout up at 102: the
                // new band is 96 to 104, so continuing up needs 2 more but reversing needs a drop
                // below 96.
                _upperLimitState = limit + (sign > 0
                    ? _xDifference
                    : _reverseDifferenceValue);
                _lowerLimitState = limit - (sign > 0
                    ? _reverseDifferenceValue
                    : _xDifference);

                // Order matters: the finished candle is reported before the next is added, and
                // then the new candle is reported as last.
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
                AddCandle(new Candle(tick.Time));

                var nextCandle = RawCandles[RawCandles.Count - 1];
                // The breaking tick is counted in the new candle, but its prices are then
                // overwritten so the candle opens flat at the limit.
                nextCandle.CalculateTick(tick);
                nextCandle.Open = limit;
                nextCandle.High = limit;
                nextCandle.Low = limit;
                nextCandle.Close = limit;

                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else
            {
                var candle = RawCandles[RawCandles.Count - 1];
                candle.CalculateTick(tick);
                ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
            }
        }
    }

    #endregion
}
