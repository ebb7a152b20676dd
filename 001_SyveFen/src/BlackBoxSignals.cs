/*
 * Scans a list of candles bar by bar and returns a BlackBoxItem whenever a trend-momentum reading
 * and the latest close move in opposite directions. The scan builds thirteen parallel numeric
 * series from the closes. Indicators2 supplies the rolling math and reads earlier output slots
 * from the same Series it is filling, so bars must be computed in index order. Series grows on
 * demand and pads indices not yet written with zero-valued Samples, which is what earlier slots
 * read as during warm-up. Both public methods run identical steps under one lock and return a new
 * list per call.
 */
using System;
using System.Collections.Generic;
using OBVENO.Types;

public sealed class BlackBoxSignals
{
    /// <summary>
    /// Serializes calls to the two collection methods on one instance; every Series they build is
    /// local to a single call.
    /// </summary>
    private readonly object syncRoot = new object();
    private Indicators2 indicators = new Indicators2();

    /// <summary>
    /// Items are emitted only for bars after index 90, so fewer than 92 candles give an empty list,
    /// and an empty candle list skips the loop entirely. Candle index i and series index i always
    /// refer to the same bar.
    /// </summary>
    public System.Collections.Generic.List<OBVENO.Types.BlackBoxItem> CollectBlackBoxItems(System.Collections.Generic.List<TimeStamped> candles, int period)
    {
        lock (syncRoot)
        {
            List<BlackBoxItem> eom = new List<BlackBoxItem>();
            // Slot roles: 0 closes, 1 regression-line values, 2 momentum, 4 and 5 fast and slow
            // averages, 6 their difference, 7 and 8 rises and falls of that difference, 9 and 10
            // their smoothed forms, 11 the 0 to 100 ratio, 12 its five-bar average.
            List<Series> aml = new List<Series>{
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series()
            };
            // These assignments replace the Settings2 field defaults, so the fast and slow periods
            // used here are 10 and 40, not 50 and 89.
            var p = new Settings2();
            p.FastPeriod = 10;
            p.SlowPeriod = 40;
            p.SlopePeriod = 8;
            p.MomentumPeriod = 8;
            p.SignalPeriod = 5;
            for (var i = 0; i < candles.Count; i++)
            {
                // ValueAt pads the list up to i and returns the stored Sample, so setting Value
                // writes into the series in place.
                aml[0].ValueAt(i).Value = candles[i].Close;
                var bar = aml[1].ValueAt(i);
                // With a period of 8 the regression loop only runs once i exceeds 8; before that
                // its weighted total stays zero.
                bar.Value = this.indicators.LinearRegressionSlope(i, aml[0], aml[1], p.SlopePeriod);
                // Everything below starts at bar 10, so slots 2 and 4 through 12 hold zero padding
                // for bars 0 to 9 when those bars are read as previous values.
                if (i >= 10)
                {
                    // Momentum of the regression line; for example at i 20 it is (slot1[20] -
                    // slot1[12]) / 8. Its sign decides which signal family can fire.
                    var ccci = this.indicators.Momentum(i, aml[1], p.MomentumPeriod);
                    aml[2].SetValueAt(new Sample { Value = ccci }, i);
                    if (i > 0)
                    {
                        // RollingAverage reads output[i-1], which is zero padding at i 10. So the
                        // fast average starts at (close10 - close0) / 10 and the slow one at
                        // close10 / 11, and both converge as bars accumulate.
                        var dmp = this.indicators.RollingAverage(i, aml[0], aml[4], p.FastPeriod);
                        var dmn = this.indicators.RollingAverage(i, aml[0], aml[5], p.SlowPeriod);
                        aml[4].SetValueAt(new Sample { Value = dmp }, i);
                        aml[5].SetValueAt(new Sample { Value = dmn }, i);
                        aml[6].SetValueAt(new Sample { Value = dmp - dmn }, i);
                        var len = p.SignalPeriod;

                        // Change in the fast-minus-slow gap since the previous bar. Slot 7 keeps a
                        // rise and slot 8 keeps a fall as a positive number; tr of -0.4 stores 0
                        // and 0.4.
                        var tr = aml[6].ValueAt(i).Value - aml[6].ValueAt(i - 1).Value;
                        aml[7].SetValueAt(new Sample { Value = Math.Max(tr, 0) }, i);
                        aml[8].SetValueAt(new Sample { Value = Math.Max(-tr, 0) }, i);

                        if (i + 1 == len)
                        {
                            aml[9].SetValueAt(new Sample { Value = this.indicators.RollingAverage(i, aml[8], aml[9], len) }, i);
                            aml[10].SetValueAt(new Sample { Value = this.indicators.RollingAverage(i, aml[7], aml[10], len) }, i);
                        }
                        else
                        {
                            // Smoothing step: new = (previous * (len - 1) + current) / len. With
                            // previous 2, current 7 and len 5 this gives (8 + 7) / 5 = 3.
                            aml[9].SetValueAt(new Sample { Value = (aml[9].ValueAt(i - 1).Value * (len - 1) + aml[8].ValueAt(i).Value) / len }, i);
                            aml[10].SetValueAt(new Sample { Value = (aml[10].ValueAt(i - 1).Value * (len - 1) + aml[7].ValueAt(i).Value) / len }, i);
                        }
                        // Maps smoothed rises against smoothed falls onto 0 to 100: up 3 and down
                        // 1 give 100 - 100 / 4 = 75. A smoothed fall below 0.000001 yields 100
                        // outright, so the division never runs with a near-zero divisor.
                        var adx = Math.Abs(aml[9].ValueAt(i).Value) < 0.000001 ? 100 : 100 - 100 / (1 + aml[10].ValueAt(i).Value / aml[9].ValueAt(i).Value);
                        aml[11].ValueAt(i).Value = adx;
                        // Five-bar rolling average of that ratio; ap is the value tested against
                        // the thresholds 90 and 10 below.
                        aml[12].ValueAt(i).Value = this.indicators.RollingAverage(i, aml[11], aml[12], 5);
                        var ap = aml[12].ValueAt(i).Value;


                        // Signals begin at bar 91, which gives the averages and the smoothing a
                        // warm-up span.
                        if (i > 90)
                        {
                            // Positive momentum with a lower close gives Type 3 when ap is above
                            // 90, else Type 1. Level carries the momentum and Time carries the
                            // bar's time.
                            if (ccci > 0)
                            {
                                if (candles[i].Close < candles[i - 1].Close)
                                {
                                    eom.Add(ap > 90
                                    ? new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 3,
                                        Time = candles[i].Time
                                    }
                                    : new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 1,
                                        Time = candles[i].Time
                                    });
                                }
                            }
                            // -0 equals 0, so this tests for momentum below zero; a higher close
                            // then gives Type 2 when ap is under 10, else Type 0. Momentum of
                            // exactly zero emits nothing, and a bar yields at most one item.
                            if (ccci < -0)
                            {
                                if (candles[i].Close > candles[i - 1].Close)
                                {
                                    eom.Add(ap < 10
                                    ? new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 2,
                                        Time = candles[i].Time
                                    }
                                    : new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 0,
                                        Time = candles[i].Time
                                    });
                                }
                            }
                        }
                    }
                }
            }
            return eom;
        }
    }

    /// <summary>
    /// Runs the same steps as CollectBlackBoxItems, so equal candle lists give equal results.
    /// </summary>
    public List<BlackBoxItem> CollectBlackBoxItemsVariant(List<TimeStamped> candles, int period)
    {
        lock (syncRoot)
        {
            List<BlackBoxItem> eom = new List<BlackBoxItem>();
            List<Series> aml = new List<Series>{
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series(),
                new Series()
            };
            var p = new Settings2();
            p.FastPeriod = 10;
            p.SlowPeriod = 40;
            p.SlopePeriod = 8;
            p.MomentumPeriod = 8;
            p.SignalPeriod = 5;
            for (var i = 0; i < candles.Count; i++)
            {
                aml[0].ValueAt(i).Value = candles[i].Close;
                var bar = aml[1].ValueAt(i);
                bar.Value = this.indicators.LinearRegressionSlope(i, aml[0], aml[1], p.SlopePeriod);
                if (i >= 10)
                {
                    var ccci = this.indicators.Momentum(i, aml[1], p.MomentumPeriod);
                    aml[2].SetValueAt(new Sample { Value = ccci }, i);
                    if (i > 0)
                    {
                        var dmp = this.indicators.RollingAverage(i, aml[0], aml[4], p.FastPeriod);
                        var dmn = this.indicators.RollingAverage(i, aml[0], aml[5], p.SlowPeriod);
                        aml[4].SetValueAt(new Sample { Value = dmp }, i);
                        aml[5].SetValueAt(new Sample { Value = dmn }, i);
                        aml[6].SetValueAt(new Sample { Value = dmp - dmn }, i);
                        var len = p.SignalPeriod;

                        var tr = aml[6].ValueAt(i).Value - aml[6].ValueAt(i - 1).Value;
                        aml[7].SetValueAt(new Sample { Value = Math.Max(tr, 0) }, i);
                        aml[8].SetValueAt(new Sample { Value = Math.Max(-tr, 0) }, i);

                        if (i + 1 == len)
                        {
                            aml[9].SetValueAt(new Sample { Value = this.indicators.RollingAverage(i, aml[8], aml[9], len) }, i);
                            aml[10].SetValueAt(new Sample { Value = this.indicators.RollingAverage(i, aml[7], aml[10], len) }, i);
                        }
                        else
                        {
                            aml[9].SetValueAt(new Sample { Value = (aml[9].ValueAt(i - 1).Value * (len - 1) + aml[8].ValueAt(i).Value) / len }, i);
                            aml[10].SetValueAt(new Sample { Value = (aml[10].ValueAt(i - 1).Value * (len - 1) + aml[7].ValueAt(i).Value) / len }, i);
                        }
                        var adx = Math.Abs(aml[9].ValueAt(i).Value) < 0.000001 ? 100 : 100 - 100 / (1 + aml[10].ValueAt(i).Value / aml[9].ValueAt(i).Value);
                        aml[11].ValueAt(i).Value = adx;
                        aml[12].ValueAt(i).Value = this.indicators.RollingAverage(i, aml[11], aml[12], 5);
                        var ap = aml[12].ValueAt(i).Value;


                        if (i > 90)
                        {
                            if (ccci > 0)
                            {
                                if (candles[i].Close < candles[i - 1].Close)
                                {
                                    eom.Add(ap > 90
                                    ? new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 3,
                                        Time = candles[i].Time
                                    }
                                    : new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 1,
                                        Time = candles[i].Time
                                    });
                                }
                            }
                            if (ccci < -0)
                            {
                                if (candles[i].Close > candles[i - 1].Close)
                                {
                                    eom.Add(ap < 10
                                    ? new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 2,
                                        Time = candles[i].Time
                                    }
                                    : new BlackBoxItem
                                    {
                                        Level = ccci,
                                        Type = 0,
                                        Time = candles[i].Time
                                    });
                                }
                            }
                        }
                    }
                }
            }
            return eom;
        }
    }

    /// <summary>
    /// Holds the periods used by the collection methods; both methods overwrite the FastPeriod and
    /// SlowPeriod defaults.
    /// </summary>
    public sealed class Settings2
    {
        public int SlopePeriod = 8;
        public int MomentumPeriod = 8;
        public int FastPeriod = 50;
        public int SlowPeriod = 89;
        public int SignalPeriod = 5;
    }

    public sealed class Series
    {
        public System.Collections.Generic.List<Sample> Values = new System.Collections.Generic.List<Sample>();
        /// <summary>
        /// Appends zero-valued Samples until index exists, then returns the stored object so
        /// callers can write through it; ValueAt(3) on an empty series adds four samples. A
        /// negative index throws inside the try, is caught, and returns a new detached Sample whose
        /// writes are lost.
        /// </summary>
        public Sample ValueAt(int index)
        {
            try
            {
                while (index > Values.Count - 1)
                    Values.Add(new Sample());
                return Values[index];
            }
            catch
            {
                return new Sample();
            }
        }
        /// <summary>
        /// Pads the list like ValueAt, then replaces the object at index. Any exception, including
        /// one from a negative index, is swallowed and leaves the series unchanged.
        /// </summary>
        public void SetValueAt(Sample candleValue, int index)
        {
            try
            {
                while (index > Values.Count - 1)
                    Values.Add(new Sample());
                Values[index] = candleValue;
            }
            catch
            {
            }
        }
        public bool IsEnabled = true;
        public int Multiplier = 1;
        public bool IsFlagged;
    }

    /// <summary>
    /// Holds no state. The methods read input values through Values directly, so each requested
    /// index must already exist in the input series or the exception propagates to the caller.
    /// </summary>
    public sealed class Indicators2
    {
        /// <summary>
        /// Below len this returns the mean of all bars so far; from len on it returns a sliding
        /// mean of the last len bars. With len 5 at i 2, prev = output[1] * 2 and the result is
        /// (prev + input[2]) / 3; at i 7 it drops input[2] and divides by 5. output[i-1] must
        /// already hold this same average.
        /// </summary>
        public double RollingAverage(int i, Series input, Series output, int len)
        {
            if (i == 0) return input.Values[0].Value;
            var prev = output.ValueAt(i - 1).Value * Math.Min(i, len);
            return i < len ? (prev + input.Values[i].Value) / (Math.Min(i, len) + 1) : (prev + input.Values[i].Value - input.Values[i - len].Value) / Math.Min(i, len);
        }
        /// <summary>
        /// Uses weight 2 / (1 + len): len 9 gives 0.2 * current + 0.8 * output[i-1]. Bar 0 returns
        /// the input value itself.
        /// </summary>
        public double ExponentialAverage(int i, Series input, Series output, int len)
        {
            var result = i == 0 ? input.Values[0].Value : input.Values[i].Value * (2.0 / (1 + len)) + (1.0 - 2.0 / (1 + len)) * output.ValueAt(i - 1).Value;
            return result;
        }
        /// <summary>
        /// Fits a least-squares line to the last len values and returns the line's value at bar i,
        /// not its slope. The x weight counts bars back from i, starting at 0 at i.
        /// </summary>
        public double LinearRegressionSlope(int i, Series src, Series output, int len)
        {
            var weightSum = len * (len - 1) * 0.5;
            var weightSum2 = weightSum * weightSum;
            // d = (sum of x)^2 - len * (sum of x^2), which is negative: for len 8 it is 28^2 - 8 *
            // 140 = 784 - 1120 = -336.
            var d = weightSum2 - len * len * (len - 1) * (2 * len - 1) / 6.0;

            double total = 0;
            var decr = -1;
            int j;
            // The loop runs only when i - len > 0; otherwise total stays 0 while SumRange still
            // sums the window clipped at index 0.
            for (j = i; j > i - len & (i - len > 0); j--)
            {
                decr += 1;
                total += decr * src.Values[j].Value;
            }

            // Because x counts backwards and d is negative, b is the slope per bar forward in time
            // and a is the line's value at the oldest bar. Trace: for values 1 to 8 ending at i,
            // total is 84 and the sum is 36, so b = (672 - 1008) / -336 = 1, a = (36 - 28) / 8 =
            // 1, and the result is 1 + 7 = 8.
            var b = (len * total - weightSum * this.SumRange(src, len, i)) / d;
            var a = (this.SumRange(src, len, i) - b * weightSum) / len;

            return a + b * (len - 1);
        }
        /// <summary>
        /// Sums from index - len + 1 through index, clipped at 0: index 3 with len 8 sums indices 0
        /// to 3.
        /// </summary>
        public double SumRange(Series src, int len, int index)
        {
            var start = Math.Max(0, index - len + 1);
            double t = 0;
            for (var j = start; j <= index; j++)
            {
                t += src.Values[j].Value;
            }
            return t;
        }
        /// <summary>
        /// Average change per bar: (value[index] - value[index - len]) / len, with the older index
        /// clipped at 0.
        /// </summary>
        public double Momentum(int index, Series src, int len)
        {
            var res = (src.Values[index].Value - src.Values[Math.Max(0, index - len)].Value) / len;
            return res;
        }
    }

    /// <summary>
    /// Sample is a reference type, so the object ValueAt returns is the same one the series stores.
    /// </summary>
    public sealed class Sample
    {
        public double Value;
    }
}
