/*
 * Draws four block series over price from running per-session state: the session's high, its low,
 * the midpoint between them, and the midpoint the previous session ended with. CalculateBar
 * updates the running high and low bar by bar and resets them when the chart data reports a new
 * session, so results depend on bars being calculated in ascending index order. A settings change
 * clears all running state and reapplies the width before Refresh.
 */
using System;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

public sealed class HighLowTapeIndicator : SyveFen.Indicators.Indicator
{
    private ChartCore chart;
    /// <summary>
    /// Running session extremes, where 0 means no value yet, so the next bar's high or low is taken
    /// as it is.
    /// </summary>
    private int currentHigh;
    private int currentLow;
    /// <summary>
    /// Midpoint of the session before the current one, which stays 0 until the first session
    /// boundary has been seen.
    /// </summary>
    private int prevDayMedian;
    private DateTime lastDate = default(DateTime);

    public HighLowTapeIndicator(string name, SyveFen.Indicators.IndicatorsParameters.HighLowSettings param, ChartCore chartCore): base(chartCore.Data.CandleCreator, name)
    {
        chart = chartCore;
        this.Settings = param.Clone();
        // Series 0 to 3 hold the high, the low, the current median and the previous session's
        // median, in that order.
        DataSerieses.Add(new DataSeries {OverlayOnPrice = true, VisualType = VisualMode.Blocks, Width=param.Width, ShowCurrentValue = false});
        DataSerieses.Add(new DataSeries {OverlayOnPrice = true, VisualType = VisualMode.Blocks, Width=param.Width, ShowCurrentValue = false});
        DataSerieses.Add(new DataSeries {OverlayOnPrice = true, VisualType = VisualMode.Blocks, Width=param.Width, ShowCurrentValue = false});
        DataSerieses.Add(new DataSeries {OverlayOnPrice = true, VisualType = VisualMode.Blocks, Width=param.Width, ShowCurrentValue = false});
        Settings.OnChange +=  (s,e) => 
        {
            // Clears the running values and the session marker, then copies the new width to all
            // four series before calling Refresh.
            currentHigh = currentLow = 0;
            prevDayMedian = 0;
            lastDate = default(DateTime);
            DataSerieses[0].Width = DataSerieses[1].Width = DataSerieses[2].Width = DataSerieses[3].Width =((HighLowSettings)Settings).Width;
            Refresh();
        };
    }
	
    private int GetLongMedian()
    {
        // Integer division truncates, so a low of 100 and a high of 107 give 100 + 7/2 = 103.
        return currentLow + (currentHigh - currentLow)/2;
    }	
    public override void CalculateBar(int i)
    {
        try
        {
            var param = (HighLowSettings)Settings;
            
            if (i > 0)
            {
                // The reset runs only when this check reports a new session between the two bar
                // start times, and lastDate keeps it to once per distinct start time.
                if (chart.Data.IsNewSession(this.Candles[i-1].BeginTime,this.Candles[i].BeginTime,true))
                {
                    if (lastDate != Candles[i].BeginTime)
                    {
                        lastDate = Candles[i].BeginTime;
                        // Taken before the reset, so it holds the finished session's midpoint.
                        prevDayMedian = GetLongMedian();
                        currentLow = 0;
                        currentHigh = 0;
                    }  
                }
            }
			
            // Because 0 marks an unset value, a real price of 0 is never kept as the high or low.
            if (Candles[i].High > currentHigh || currentHigh == 0) currentHigh = Candles[i].High;
            if (Candles[i].Low < currentLow || currentLow == 0) currentLow = Candles[i].Low;
            
            if (param.ShowHighLow)
            {
                DataSerieses[0].SetValue(new Value {value = currentHigh, Color = param.color}, i);
                DataSerieses[1].SetValue(new Value {value = currentLow, Color = param.color}, i);
            }
            else
            {
                DataSerieses[0].SetValue(new Value {value = 0, Color = param.color}, i);
                DataSerieses[1].SetValue(new Value {value = 0, Color = param.color}, i);
            }
           
            if (param.ShowMedian)
                DataSerieses[2].SetValue(new Value {value = GetLongMedian(), Color = param.meduanaColor}, i);
            else
                DataSerieses[2].SetValue(new Value {value = 0, Color = param.meduanaColor}, i);		
            
            if (param.ShowYesterdayMedian)
                DataSerieses[3].SetValue(new Value {value = prevDayMedian, Color = param.yesterdaymeduanaColor}, i);
            else
                DataSerieses[3].SetValue(new Value {value = 0, Color = param.yesterdaymeduanaColor}, i);		
        }
        catch (Exception e)
        {
			// The exception is logged by its message only, and the bar keeps whatever values were
			// written before it.
			OBVENO.Common.Logging.LoggerHelper.LogDebug(this, e.Message);
        }
    }
}
