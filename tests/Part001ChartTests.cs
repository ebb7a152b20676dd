using System;
using System.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Indicators.IndicatorsParameters;
using Xunit;

namespace Tests.Part001
{
    // Indicator math of 001 as a chart runs it from its bars. Drawing needs WPF; OBVENO.Indicators.Technical
    // (SMA/EMA/RSI/ATR/LinearReg/BollingerBands) cannot load under Mono: ValueDataSeries holds a WPF Color field.
    // Indicators that read a ChartCore (ATR, cluster statistics, OI/big-trade clusters, big trades, tape, market power,
    // divergence, DOM, dynamic levels, profile, swing volume, P&F, bar timer, BlackBox) cannot: ChartCore.Owner is a WPF Window;
    // nor speed of tape: its CalculateBar reads WPF colours of SpeedOfTapeIndicatorSettings.
    public class ChartIndicatorTests
    {
        private static CandleCreator Bars(params int[] closes)
        {
            var c = new CandleCreator(1m, null);
            c.AddCandles(closes.Select(x => new SyveFen.Candle { Open = x, High = x + 1, Low = x - 1, Close = x }).ToList());
            return c;
        }

        private static readonly DateTime Day = new DateTime(2024, 1, 2, 10, 0, 0);

        private static Tick T(DateTime t, int price, int vol, TradeDirection d) =>
            new Tick { Time = t, Print = new MarketData { Price = price, Volume = vol }, Direction = d };

        // Bars as the chart's tick-count builder makes them: 3 ticks a bar, a new bar on a new day.
        private static CandleCreator TickBars() => Feed(new TickCountCandleBuilder(3, 1m, null),
            T(Day, 100, 5, TradeDirection.Buy), T(Day, 101, 2, TradeDirection.Sell), T(Day, 102, 1, TradeDirection.Buy),
            T(Day.AddMinutes(1), 101, 4, TradeDirection.Sell), T(Day.AddMinutes(1), 100, 3, TradeDirection.Sell), T(Day.AddMinutes(1), 100, 2, TradeDirection.Buy));

        private static CandleCreator Feed(CandleCreator c, params Tick[] ticks)
        {
            foreach (var t in ticks) c.AddTick(t);
            return c;
        }

        // Live ticks after history: a new day's bar opens (Buy 3), then is updated (Sell 1).
        private static void NextDay(CandleCreator c) =>
            Feed(c, T(Day.AddDays(1), 99, 3, TradeDirection.Buy), T(Day.AddDays(1), 99, 1, TradeDirection.Sell));

        private static double[] Line(SyveFen.Indicators.Indicator ind, int series, int bars) =>
            Enumerable.Range(0, bars).Select(i => ind.DataSerieses[series].GetValue(i).value).ToArray();

        [Fact]
        public void MovingAverageFamilyFromBars()
        {
            var bars = Bars(10, 12, 14, 16, 18);
            var sma = new SmaIndicator(bars, "sma", new SMASettings { period = 3 });
            sma.Init();
            // Growing mean before a full period, then the oldest close swapped for the newest.
            Assert.Equal(new[] { 10d, 11, 12, 14, 16 }, Line(sma, 1, 5));

            var ema = new EmaIndicator(bars, "ema", new EMASettings { period = 3 });
            ema.Init();
            Assert.Equal(new[] { 10d, 11, 12.5, 14.25, 16.125 }, Line(ema, 1, 5));

            var lr = new LinearRegressionIndicator(bars, "lr", new LinRegSettings { period = 3 });
            lr.Init();
            // End of the least-squares line through 14, 16, 18.
            Assert.Equal(18d, lr.DataSerieses[1].GetValue(4).value, 9);
            Assert.Equal(2d, MovingCalculations.CalcLinearRegressionSlope(4, lr.DataSerieses[0], lr.DataSerieses[1], 3), 9);
        }

        [Fact]
        public void RsiSeedsAtPeriodThenSmoothsAsWilder()
        {
            var rsi = new RsiIndicator(Bars(10, 12, 11, 13), "rsi", new RSISettings { period = 3 });
            rsi.Init();
            var line = Line(rsi, 7, 4);
            Assert.Equal(0d, line[0]);
            Assert.Equal(100d, line[1]);          // no loss yet
            Assert.Equal(100 - 100 / (1 + (4 / 9d) / (1 / 3d)), line[2], 9);
            Assert.Equal(81.25, line[3], 9);
        }

        [Fact]
        public void AdaptiveEmaWeighsMedianByEfficiency()
        {
            var ema = new EmaIndicator2(Bars(10, 11, 12, 13, 14, 13, 15), "a", new adEMASettings { period = 3 });
            ema.Init();
            var l = Line(ema, 1, 7);
            Assert.Equal(new[] { 0d, 14 }, new[] { l[3], l[4] }); // seeded at bar Period + 1 with the median
            var e5 = 14 - (2 / 3d) * 0.1;                         // ratio |13-13|/2 = 0: efficiency 1 + (0 - 1)/3
            Assert.Equal(e5, l[5], 9);
            Assert.Equal(e5 + (15 - e5) * (5 / 9d) * 0.1, l[6], 9); // ratio 1/3: 2/3 + (1/3 - 2/3)/3
        }

        [Fact]
        public void VwapAndBandsRestartEachSession()
        {
            var bars = Feed(new TickCountCandleBuilder(1, 1m, null), T(Day, 100, 10, TradeDirection.Buy),
                T(Day.AddMinutes(1), 102, 30, TradeDirection.Sell), T(Day.AddDays(1), 90, 5, TradeDirection.Buy));
            var v = new VwapIndicator(bars, "v", new VWAPSettings(), new ChartWindows.Instrument2("ES", "ES", 0, 1, 2, "F", DateTime.MaxValue, false));
            v.Init();
            Assert.Equal(new[] { 100d, 101.5, 90 }, Line(v, 6, 3)); // (1000 + 3060) / 40, then reset
            var dev = Math.Sqrt((0 + 0.25) / 2);                     // RMS of close - VWAP over the session
            Assert.Equal(101.5 + dev, Line(v, 2, 3)[1], 9);          // StDev 1
            Assert.Equal(101.5 - 2 * dev, Line(v, 5, 3)[1], 9);      // StDev1 2
            Assert.Equal(90d, Line(v, 5, 3)[2]);
        }

        [Fact]
        public void BollingerBandsDeviateOverThePeriod()
        {
            var bb = new BollingerBandsIndicator(Bars(10, 12, 14, 13), "bb", new BBandsSetting { period = 2 });
            bb.Init();
            Assert.Equal(new[] { 10d, 11, 13, 13.5 }, Line(bb, 1, 4)); // growing mean, then the last 2 closes
            double[] up = Line(bb, 2, 4), mid = Line(bb, 1, 4), low = Line(bb, 3, 4);
            Assert.Equal((10d, 11d, 10d, 11d), (up[0], up[1], low[0], low[1])); // flat on the middle before a full period
            // Then mean +- 2 sigma over the same closes as the mean (14, 12 then 13, 14).
            Assert.Equal((15d, 14.5, 11d, 12.5), (up[2], up[3], low[2], low[3]));
        }

        [Fact]
        public void DeltaFamilyFromTicks()
        {
            var bars = TickBars();
            var delta = new DeltaIndicator(bars, "d", new BidAskSettings());
            var v2 = new DeltaV2Indicator(bars, "d2", new DeltaV2Settings());
            var vol = new VolumeDeltaIndicator(bars, "vd", new VolumeIndicatorSettings());
            var session = new SessionDeltaIndicator(bars, new SessionDeltaIndicatorSettings(),
                new ChartWindows.Instrument2("ES", "ES", 0, 1, 2, "F", DateTime.MaxValue, false));
            foreach (var i in new SyveFen.Indicators.Indicator[] { delta, v2, vol, session }) i.Init();
            NextDay(bars);
            Assert.Equal(new[] { 6d, 2, 3 }, Line(delta, 0, 3));
            Assert.Equal(new[] { -2d, -7, -1 }, Line(delta, 1, 3));
            Assert.Equal(new[] { 4d, -5, 2 }, Line(v2, 1, 3));
            var r = (PriceBar)v2.DataSerieses[0].GetValue(1).AdditionalObj;
            Assert.Equal((-4d, -7d), (r.High, r.Low)); // the bar's delta range
            Assert.Equal(new[] { 8d, 9, 4 }, Line(vol, 0, 3));
            // Running delta 4, 4 - 5; the new day restarts at that bar's own delta.
            Assert.Equal(new[] { 4d, -1, 2 }, Line(session, 1, 3));
            var b = (PriceBar)session.DataSerieses[1].GetValue(1).AdditionalObj;
            Assert.Equal((4d, 0d, -3d), (b.Open, b.High, b.Low));
            Assert.True(session.DataSerieses[1].GetValue(2).IsStartOfLine);
            session.CalculateBar(0); // worked out again, as the live bar is while it is the only one: no carry-over
            Assert.Equal(4d, Line(session, 1, 3)[0]);
        }

        [Fact]
        public void TickCounterCountsTicksPerBar()
        {
            var bars = TickBars();
            var tc = new TickCounterIndicator(bars, "t", new TickCounterIndicatorSettings());
            tc.Init();
            NextDay(bars);
            Assert.Equal(new[] { 3d, 3, 2 }, Line(tc, 0, 3));
        }

        [Fact]
        public void OpenInterestCumulativeHeldAtLimit()
        {
            var c = new CandleCreator(1m, null);
            c.AddCandles(new[] { 100, 200 }.Select(oi => new SyveFen.Candle { Open = 10, High = 11, Low = 9, Close = 10, OI = oi }).ToList());
            var ind = new SyveFen.Indicators.OtherIndicatorsSource.OpenInterestIndicator(c, "oi",
                new OpenInterestIndicatorSettings { Mode = OpenInterestIndicatorSettings.OpenInterestMode.Cumulative, Limit = 150 }, null);
            ind.Init();
            Assert.Equal(new[] { 100d, 150 }, Line(ind, 0, 2));
        }

        [Fact]
        public void DailyChangeFromPreviousCloseOrTodaysOpen()
        {
            var c = new CandleCreator(1m, null);
            c.AddCandles(new[] { (0, 100, 105), (1, 105, 110), (1440, 112, 108) }
                .Select(x => new SyveFen.Candle(Day.AddMinutes(x.Item1)) { Open = x.Item2, Close = x.Item3 }).ToList());
            (int, double) Change(DailyChangeIndicatorSettings.CalculationType t)
            {
                var d = new DailyChangeIndicator(c, "dc", new DailyChangeIndicatorSettings { СalculationType = t }, null);
                d.Init();
                object F(string n) => typeof(DailyChangeIndicator).GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(d);
                return ((int)F("_delta"), (double)F("_percent"));
            }
            Assert.Equal((-2, -200 / 110d), Change(DailyChangeIndicatorSettings.CalculationType.PrevDayClose));
            Assert.Equal((-4, -400 / 112d), Change(DailyChangeIndicatorSettings.CalculationType.CurrDayOpen));
        }

        [Fact]
        public void PeriodWindowsAndChange()
        {
            var s = new SyveFen.Indicators.other.DataSeries();
            foreach (var (v, i) in new[] { 3d, 0, 7, 5 }.Select((v, i) => (v, i))) s.SetValue(new SyveFen.Indicators.other.Value { value = v }, i);
            Assert.Equal((7d, 5d, 12d), (MovingCalculations.MaxOverPeriod(s, 3, 3), MovingCalculations.MinOverPeriod(s, 3, 3), MovingCalculations.SumOverPeriod(s, 3, 3)));
            Assert.Equal(7d, MovingCalculations.MinOverPeriod(s, 3, 2)); // 0 counts as unset: the later 7 replaces it
            Assert.Equal(0.5, MovingCalculations.CalcAverageChange(3, s, 4)); // (5-3)/4 over the bars there are
        }
    }
}
