/*
 * Static helpers that return one indicator value for a bar index of a DataSeries, reading only
 * bars up to that index. The two averages are recursive: they read their own earlier results from
 * signal, so bars must be computed in increasing index order. The window helpers cover the
 * inclusive range that ends at index, with its start clamped to zero.
 */
using SyveFen.Indicators.other;
using System;

public sealed class MovingCalculations
{
    public static double CalcSmoothedAverage(int index, DataSeries source, DataSeries signal, int period)
    {
        if (index == 0)
        {
            return source.Values[0].value;
        }
        // Multiplying the previous average by its count (index while the window is filling, then
        // period) rebuilds the running sum. With period 3 and values 2,4,6,8, the results are 2,
        // 3, 4, then (4*3 + 8 - 2)/3 = 6.
        double num = signal.GetValue(index - 1).value * (double)Math.Min(index, period);
        double result;
        if (index >= period)
        {
            result = (num + source.Values[index].value - source.Values[index - period].value) / (double)Math.Min(index, period);
        }
        else
        {
            result = (num + source.Values[index].value) / ((double)Math.Min(index, period) + 1.0);
        }
        return result;
    }

    public static double CalcExponentialAverage(int index, DataSeries source, DataSeries signal, int period)
    {
        double result;
        if (index == 0)
        {
            result = source.Values[0].value;
        }
        else
        {
            // The weight is 2/(period+1). With period 3 the weight is 0.5, so a previous 4 and a
            // new 8 give 6.
            result = source.Values[index].value * (2.0 / (double)(1 + period)) + (1.0 - 2.0 / (double)(1 + period)) * signal.GetValue(index - 1).value;
        }
        return result;
    }

    public static double CalcLinearRegressionEnd(int index, DataSeries source, DataSeries lwma, int period)
    {
        // num is the sum of the weights 0..period-1, and num2 is num squared minus period times
        // the sum of their squares. Weight 0 falls on the newest bar. Example: period 3 with
        // values 1,2,3 (oldest to newest) gives num 3, num2 -6, weighted sum 4, slope 1, start 1
        // and end 3. With period 1, num2 is zero.
        double num = (double)period * (double)(period - 1) * 0.5;
        double num2 = num * num - (double)period * (double)period * (double)(period - 1) * (double)(2 * period - 1) / 6.0;
        double sum = 0.0;
        int weight = -1;
        for (int j = index; j > index - period; j--)
        {
            // Until index exceeds period, this loop adds nothing and the weighted sum stays zero.
            if (index - period <= 0)
            {
                break;
            }
            weight++;
            sum += (double)weight * source.Values[j].value;
        }
        double num4 = ((double)period * sum - num * SumOverPeriod(source, period, index)) / num2;
        double num5 = (SumOverPeriod(source, period, index) - num4 * num) / (double)period;
        return num5 + num4 * (double)(period - 1);
    }

    public static double CalcLinearRegressionSlope(int index, DataSeries source, DataSeries lwma, int period)
    {
        double num = (double)period * (double)(period - 1) * 0.5;
        double sum = 0.0;
        int weight = -1;
        double num2 = num * num - (double)period * (double)period * (double)(period - 1) * (double)(2 * period - 1) / 6.0;
        for (int j = index; j > index - period; j--)
        {
            if (index - period <= 0)
            {
                break;
            }
            weight++;
            sum += (double)weight * source.Values[j].value;
        }
        return ((double)period * sum - num * SumOverPeriod(source, period, index)) / num2;
    }

    public static double MaxOverPeriod(DataSeries series, int period, int index)
    {
        int num = Math.Max(0, index - period + 1);
        double result = 0.0;
        for (int j = num; j <= index; j++)
        {
            // The maximum starts from 0, so a window of only negative values returns 0.
            result = Math.Max(result, series.Values[j].value);
        }
        return result;
    }

    public static double MinOverPeriod(DataSeries series, int period, int index)
    {
        int num = Math.Max(0, index - period + 1);
        double num2 = 0.0;
        for (int j = num; j <= index; j++)
        {
            // Zero marks "no value yet", so a zero inside the window is replaced by the next
            // value.
            if (num2 == 0.0 || series.Values[j].value < num2)
            {
                num2 = series.Values[j].value;
            }
        }
        return num2;
    }

    public static double SumOverPeriod(DataSeries series, int period, int index)
    {
        int num = Math.Max(0, index - period + 1);
        double num2 = 0.0;
        for (int j = num; j <= index; j++)
        {
            num2 += series.Values[j].value;
        }
        return num2;
    }

    public static double CalcAverageChange(int index, DataSeries series, int period)
    {
        // Near the start, the older bar clamps to index 0 but the divisor stays period: index 2
        // with period 4 gives (v2 - v0)/4.
        return (series.Values[index].value - series.Values[Math.Max(0, index - period)].value) / (double)period;
    }
}
