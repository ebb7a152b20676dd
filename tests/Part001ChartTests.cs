using System.Linq;
using SyveFen.Indicators.IndicatorsParameters;
using Xunit;

namespace Tests.Part001
{
    // Indicator math of 001 as a chart runs it from its bars (issue 19). Drawing needs WPF; OBVENO.Indicators.Technical
    // (SMA/EMA/RSI/ATR/LinearReg/BollingerBands) cannot load under Mono: ValueDataSeries holds a WPF Color field.
    public class ChartIndicatorTests
    {
        private static CandleCreator Bars(params int[] closes)
        {
            var c = new CandleCreator(1m, null);
            c.AddCandles(closes.Select(x => new SyveFen.Candle { Open = x, High = x + 1, Low = x - 1, Close = x }).ToList());
            return c;
        }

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
