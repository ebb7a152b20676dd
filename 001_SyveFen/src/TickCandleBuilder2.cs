/*
 * Builds candles from trade ticks by price rather than time. A candle continues while buys and
 * sells stay at their recorded prices, and a new price starts a new candle. When that happens, the
 * current candle is replaced in place unless some price level in it has reached the breakthrough
 * volume, in which case it is kept and a new one is appended. High and low are pushed one level
 * past the trade price, and open/close are set by whether Bid or Ask dominates. All state is
 * changed under one lock, so AddTick calls are serialized.
 */
using OBVENO.DataFeedsCore;
using Candle = SyveFen.Candle;
using Tick = OBVENO.Types.Tick;

public sealed class TickCandleBuilder2 : CandleCreator
{
    /// <summary>
    /// These hold the last sell and buy price in the current candle, with 0 meaning none yet; they
    /// decide when a new candle starts.
    /// </summary>
    private int _currentCandleSellVolume;
    private int _currentCandleBuyVolume;
    private int _breakthrough;
    /// <summary>
    /// Set when a price level in the current candle reaches _breakthrough. It is cleared each time
    /// a new candle starts.
    /// </summary>
    private bool _lastWasHuge;
    private readonly object _locker = new object();

    public TickCandleBuilder2(int breakThrought, decimal priceLevelSize)
        : base(priceLevelSize, null)
    {
        _breakthrough = breakThrought;
    }

    public override void AddTick(Tick args)
    {
        lock (_locker)
        {
            // Ticks with no buy or sell side are ignored entirely.
            if (args.Direction == TradeDirection.Between)
            {
                return;
            }

            var isSell = args.Direction == TradeDirection.Sell;
            if (RawCandles.Count == 0)
            {
                AddCandle(new Candle(args.Time) {
                    Open = args.Print.Price,
                    Close = args.Print.Price,
                    Low = args.Print.Price,
                    High = args.Print.Price
                });
                if (isSell)
                {
                    _currentCandleSellVolume = args.Print.Price;
                }
                else
                {
                    _currentCandleBuyVolume = args.Print.Price;
                }

                RawCandles[RawCandles.Count - 1].CalculateTick(args);
                if (isSell)
                {
                    // A sell extends High one level above the trade price and a buy extends Low
                    // one level below it, so even a single-price candle has a visible range.
                    RawCandles[RawCandles.Count - 1].High = args.Print.Price + 1;
                }
                else
                {
                    RawCandles[RawCandles.Count - 1].Low = args.Print.Price - 1;
                }

                // When Bid exceeds Ask the body runs High to Low (down); when Ask exceeds Bid it
                // runs Low to High (up); when they are equal, open and close stay at the trade
                // price.
                if (RawCandles[RawCandles.Count - 1].Bid > RawCandles[RawCandles.Count - 1].Ask)
                {
                    RawCandles[RawCandles.Count - 1].Open = RawCandles[RawCandles.Count - 1].High;
                    RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Low;
                }
                else
                {
                    if (RawCandles[RawCandles.Count - 1].Bid < RawCandles[RawCandles.Count - 1].Ask)
                    {
                        RawCandles[RawCandles.Count - 1].Open = RawCandles[RawCandles.Count - 1].Low;
                        RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].High;
                    }
                }

                UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
            }
            else
            {
                // A new candle starts on a sell at a price other than the recorded sell, a buy at
                // a price other than the recorded buy, or either side trading at the other side's
                // recorded price. Example: buy recorded at 100 and no sell yet; a buy at 100
                // continues, a buy at 101 or a sell at 100 starts a new candle, and a sell at 99
                // continues and records 99.
                if ((isSell && (_currentCandleSellVolume != 0) && (_currentCandleSellVolume != args.Print.Price)) || ((!isSell && (_currentCandleBuyVolume != 0) && (_currentCandleBuyVolume != args.Print.Price)) || ((isSell && (args.Print.Price == _currentCandleBuyVolume)) || (!isSell && (args.Print.Price == _currentCandleSellVolume)))))
                {
                    // Only a candle that hit the breakthrough is kept; otherwise the current
                    // candle is overwritten and the sub-threshold one disappears.
                    if (_lastWasHuge)
                    {
                        AddCandle(new Candle(args.Time));
                    }
                    else
                    {
                        RawCandles[RawCandles.Count - 1] = new Candle(args.Time);
                    }

                    RawCandles[RawCandles.Count - 1].High = RawCandles[RawCandles.Count - 1].Low =
                                RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Open =
                                    args.Print.Price;
                    // Both recorded prices reset so the new candle tracks only its own first tick.
                    _currentCandleBuyVolume = _currentCandleSellVolume = 0;
                    if (isSell)
                    {
                        _currentCandleSellVolume = args.Print.Price;
                    }
                    else
                    {
                        _currentCandleBuyVolume = args.Print.Price;
                    }

                    RawCandles[RawCandles.Count - 1].CalculateTick(args);
                    if (isSell)
                    {
                        RawCandles[RawCandles.Count - 1].High = args.Print.Price + 1;
                    }
                    else
                    {
                        RawCandles[RawCandles.Count - 1].Low = args.Print.Price - 1;
                    }

                    if (RawCandles[RawCandles.Count - 1].Bid > RawCandles[RawCandles.Count - 1].Ask)
                    {
                        RawCandles[RawCandles.Count - 1].Open = RawCandles[RawCandles.Count - 1].High;
                        RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Low;
                    }
                    else
                    {
                        if (RawCandles[RawCandles.Count - 1].Bid < RawCandles[RawCandles.Count - 1].Ask)
                        {
                            RawCandles[RawCandles.Count - 1].Open = RawCandles[RawCandles.Count - 1].Low;
                            RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].High;
                        }
                    }

                    // Listeners are told about the new candle only when it was appended; an
                    // in-place replacement makes no notification here.
                    if (_lastWasHuge)
                    {
                        UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
                    }

                    _lastWasHuge = false;
                }
                else
                {
                    if (isSell)
                    {
                        _currentCandleSellVolume = args.Print.Price;
                    }
                    else
                    {
                        _currentCandleBuyVolume = args.Print.Price;
                    }

                    RawCandles[RawCandles.Count - 1].CalculateTick(args);
                    if (isSell)
                    {
                        RawCandles[RawCandles.Count - 1].High = args.Print.Price + 1;
                    }
                    else
                    {
                        RawCandles[RawCandles.Count - 1].Low = args.Print.Price - 1;
                    }

                    if (RawCandles[RawCandles.Count - 1].Bid > RawCandles[RawCandles.Count - 1].Ask)
                    {
                        RawCandles[RawCandles.Count - 1].Open = RawCandles[RawCandles.Count - 1].High;
                        RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Low;
                    }
                    else
                    {
                        if (RawCandles[RawCandles.Count - 1].Bid < RawCandles[RawCandles.Count - 1].Ask)
                        {
                            RawCandles[RawCandles.Count - 1].Open = RawCandles[RawCandles.Count - 1].Low;
                            RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].High;
                        }
                    }

                    ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
                }

                // The per-price volume at this tick's price is checked after the update, so the
                // tick that crosses the threshold marks the candle to be kept when the price next
                // changes.
                if (RawCandles[RawCandles.Count - 1][args.Print.Price].Vol >= _breakthrough)
                {
                    _lastWasHuge = true;
                }
            }
        }
    }
}
