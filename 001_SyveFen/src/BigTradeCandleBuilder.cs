/// <summary>
/// Turns big-trade events into candles, one per trade whose CumulativeVol lies in [minVolume,
/// maxVolume), where a maxVolume of 0 means no upper bound. OnBigTrade appends a candle.
/// OnBigTradeUpdate rebuilds the last candle in place when the update is for the trade remembered
/// in lastTrade, or removes that candle once the trade reaches maxVolume. An update for any other
/// trade goes to OnBigTrade. Both paths run under one private lock and share lastTrade.
/// </summary>
public sealed class BigTradeCandleBuilder : CandleCreator
{
    public BigTradeCandleBuilder(int minVolume, int maxVolume, decimal step) : base(step, null)
    {
        this.minVolume = minVolume;
        this.maxVolume = maxVolume;
    }
    /// <summary>
    /// Feeds every entry of Prints through CalculateTick, then the trade's second print list, each
    /// entry converted to a Tick that carries the trade's Direction.
    /// </summary>
    private SyveFen.Candle BuildCandle(OBVENO.Types.BigTrade trade)
    {
        SyveFen.Candle candle = new SyveFen.Candle();
        foreach (OBVENO.Types.Tick tick in trade.Prints)
        {
            candle.CalculateTick(tick);
        }
        foreach (OBVENO.Types.ZenFireTick zenTick in trade.ZenPrints)
        {
            OBVENO.Types.Tick tick = new OBVENO.Types.Tick(zenTick, trade.Direction);
            candle.CalculateTick(tick);
        }
        return candle;
    }
    public override void OnBigTrade(OBVENO.Types.BigTrade trade)
    {
        lock (this.sync)
        {
            // With minVolume 100 and maxVolume 500, volumes 100 and 499 qualify and 500 does not;
            // with maxVolume 0 any volume of 100 or more qualifies.
            if (trade.CumulativeVol >= this.minVolume && (trade.CumulativeVol < this.maxVolume || this.maxVolume == 0))
            {
                SyveFen.Candle candle = this.BuildCandle(trade);
                // A candle with Open 0 is not added, and lastTrade keeps its previous value.
                if (candle.Open != 0)
                {
                    this.AddCandle(candle);
                    this.UpdateLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
                    // Remembered only with its candle, so a later update replaces that candle and
                    // never another trade's.
                    this.lastTrade = trade;
                }
            }
        }
    }
    public override void OnBigTradeUpdate(OBVENO.Types.BigTrade trade)
    {
        try
        {
            lock (this.sync)
            {
                // Only the lower bound is tested here; reaching the upper bound is handled below
                // by removal.
                if (trade.CumulativeVol >= this.minVolume)
                {
                    SyveFen.Candle candle = this.BuildCandle(trade);
                    // Both ID and Time must match for the last candle in RawCandles to count as
                    // this trade's candle.
                    if (this.lastTrade != null && this.lastTrade.ID == trade.ID && this.lastTrade.Time == trade.Time)
                    {
                        // After removal lastTrade is null, so later updates for this trade reach
                        // OnBigTrade, which rejects them by the same upper bound.
                        if (trade.CumulativeVol >= this.maxVolume && this.maxVolume != 0)
                        {
                            SyveFen.Candle removed = this.RawCandles[this.RawCandles.Count - 1];
                            this.RemoveCandleAt(this.RawCandles.Count - 1);
                            this.NotifyCandleRemoved(removed);
                            this.lastTrade = null;
                        }
                        else
                        {
                            // The candle is replaced rather than appended, and unlike OnBigTrade
                            // no Open check is applied.
                            this.RawCandles[this.RawCandles.Count - 1] = candle;
                            this.ChangeLastCandle(candle);
                            this.lastTrade = trade;
                        }
                    }
                    else
                    {
                        // The lock is already held here; a C# lock is reentrant on the same
                        // thread, so OnBigTrade's own lock does not block.
                        this.OnBigTrade(trade);
                    }
                }
            }
        }
        catch
        {
        }
    }
    private readonly object sync = new object();

    /// <summary>
    /// Inclusive lower bound on CumulativeVol.
    /// </summary>
    private int minVolume;

    /// <summary>
    /// Exclusive upper bound; 0 disables it.
    /// </summary>
    private int maxVolume;

    /// <summary>
    /// The trade whose candle is last in RawCandles, or null when none is tracked.
    /// </summary>
    private OBVENO.Types.BigTrade lastTrade;
}
