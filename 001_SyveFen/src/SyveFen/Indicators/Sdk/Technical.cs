using System;
using System.Linq;

namespace OBVENO.Indicators.Technical
{
    /// <summary>An indicator with a look-back period over the bar's close.</summary>
    public abstract class PeriodIndicator : Indicator
    {
        private int _period = 10;

        protected PeriodIndicator(string name) : base(name) { }

        public int Period
        {
            get => _period;
            set { _period = Math.Max(1, value); OnPropertyChanged(nameof(Period)); }
        }

        protected ValueDataSeries Main => (ValueDataSeries)DataSeries[0];

        /// <summary>Closes of the last Period bars up to bar (fewer at the start).</summary>
        protected decimal[] Closes(int bar) =>
            Enumerable.Range(Math.Max(0, bar - Period + 1), Math.Min(Period, bar + 1)).Select(i => GetCandle(i).Close).ToArray();
    }

    public class SMA : PeriodIndicator
    {
        public SMA() : base("SMA") { DataSeries.Add(new ValueDataSeries("SMA")); }

        protected override void OnCalculate(int bar, decimal value) => Main[bar] = Closes(bar).Average();
    }

    public class EMA : PeriodIndicator
    {
        public EMA() : base("EMA") { DataSeries.Add(new ValueDataSeries("EMA")); }

        protected override void OnCalculate(int bar, decimal value) =>
            Main[bar] = bar == 0 ? value : Main[bar - 1] + 2m / (Period + 1) * (value - Main[bar - 1]);
    }

    /// <summary>End point of the least-squares line through the last Period closes.</summary>
    public class LinearReg : PeriodIndicator
    {
        public LinearReg() : base("LinearReg") { DataSeries.Add(new ValueDataSeries("LinearReg")); }

        protected override void OnCalculate(int bar, decimal value)
        {
            var y = Closes(bar);
            int n = y.Length;
            if (n < 2) { Main[bar] = value; return; }
            decimal sx = n * (n - 1) / 2m, sxx = (n - 1) * n * (2 * n - 1) / 6m, sy = y.Sum(), sxy = 0;
            for (int i = 0; i < n; i++) sxy += i * y[i];
            decimal slope = (n * sxy - sx * sy) / (n * sxx - sx * sx);
            Main[bar] = (sy - slope * sx) / n + slope * (n - 1);
        }
    }

    /// <summary>Average of the closes with bands Width standard deviations above and below.</summary>
    public class BollingerBands : PeriodIndicator
    {
        private decimal _width = 2;

        public BollingerBands() : base("BollingerBands")
        {
            DataSeries.Add(new ValueDataSeries("Bollinger"));
            DataSeries.Add(new ValueDataSeries("Upper"));
            DataSeries.Add(new ValueDataSeries("Lower"));
            DataSeries.Add(new RangeDataSeries("Range"));
        }

        public decimal Width
        {
            get => _width;
            set { _width = value; OnPropertyChanged(nameof(Width)); }
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var y = Closes(bar);
            decimal mid = y.Average();
            decimal dev = Width * (decimal)Math.Sqrt((double)y.Select(v => (v - mid) * (v - mid)).Average());
            Main[bar] = mid;
            ((ValueDataSeries)DataSeries[1])[bar] = mid + dev;
            ((ValueDataSeries)DataSeries[2])[bar] = mid - dev;
            ((RangeDataSeries)DataSeries[3])[bar] = new RangeValue { Upper = mid + dev, Lower = mid - dev };
        }
    }

    /// <summary>Average true range, smoothed as Wilder does.</summary>
    public class ATR : PeriodIndicator
    {
        public ATR() : base("ATR") { DataSeries.Add(new ValueDataSeries("ATR")); Panel = IndicatorDataProvider.NewPanelAtBottom; }

        protected override void OnCalculate(int bar, decimal value)
        {
            var c = GetCandle(bar);
            decimal tr = c.High - c.Low;
            if (bar > 0)
            {
                decimal prev = GetCandle(bar - 1).Close;
                tr = Math.Max(tr, Math.Max(Math.Abs(c.High - prev), Math.Abs(c.Low - prev)));
            }
            Main[bar] = bar == 0 ? tr : (Main[bar - 1] * (Period - 1) + tr) / Period;
        }
    }

    /// <summary>Relative strength index of the closes, averages smoothed as Wilder does.</summary>
    public class RSI : PeriodIndicator
    {
        private readonly ValueDataSeries _gain = new ValueDataSeries("Gain");
        private readonly ValueDataSeries _loss = new ValueDataSeries("Loss");

        public RSI() : base("RSI") { DataSeries.Add(new ValueDataSeries("RSI")); Panel = IndicatorDataProvider.NewPanelAtBottom; }

        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar == 0) { _gain[0] = _loss[0] = 0; Main[0] = 50; return; }
            decimal change = value - GetCandle(bar - 1).Close;
            _gain[bar] = (_gain[bar - 1] * (Period - 1) + Math.Max(change, 0)) / Period;
            _loss[bar] = (_loss[bar - 1] * (Period - 1) + Math.Max(-change, 0)) / Period;
            Main[bar] = _loss[bar] == 0 ? (_gain[bar] == 0 ? 50 : 100) : 100 - 100 / (1 + _gain[bar] / _loss[bar]);
        }
    }
}
