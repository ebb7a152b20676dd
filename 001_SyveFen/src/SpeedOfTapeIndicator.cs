/*
 * Measures tape speed for each bar as the chosen quantity summed over a trailing window of Sec
 * seconds and scaled to that window length, then marks bars where the speed exceeds a threshold.
 * The threshold is either the fixed Trades value or, with AutoFilter, 1.5 times a smoothed average
 * of the speed. Series 0 holds the speed, 1 the fixed value or the average, 2 the threshold line,
 * and 3 the bar paint at the close over price.
 */
using System;
using System.Linq;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

public sealed class SpeedOfTapeIndicator : Indicator
{
    public SpeedOfTapeIndicator(CandleCreator candleCreator, string instrument, SyveFen.Indicators.IndicatorsParameters.SpeedOfTapeIndicatorSettings param, ChartCore chart): base(candleCreator, instrument, chart)
    {
        this.DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries() { VisualType = VisualMode.Histogram });
        DataSerieses.Add(new DataSeries() { VisualType = VisualMode.Line });
        DataSerieses.Add(new DataSeries() { VisualType = VisualMode.PaintBars });
        DataSerieses.Last().OverlayOnPrice = true;
        this.Settings = param.Clone();
        Settings.OnChange += ParametersChanged;
    }
    
    public override void CalculateBar(int i)
    {
        try
        {
            var param = (SpeedOfTapeIndicatorSettings)Settings;
            
            // Returns without writing any series when i is past the last candle.
            if (i >= Candles.Count) return;
            
            int longCurrent = 0;
            var LastTime = i;
            
            // Walks back from bar i while bars begin within Sec seconds of it, and on the first
            // bar outside the window scales the sum by Sec over that gap. With Sec 10 and volumes
            // of 5 at times 0, 4, 8 and 12, and i at 12, the sum reaches 15 and the bar at 0 is 12
            // s away, so 15*10/12 = 12.5, which Convert.ToInt32 rounds to 12. If every bar back to
            // 0 fits, the plain sum is kept.
            for (int j = 0; j <= i; j++)
            {
                var diff = Candles[i].BeginTime - Candles[LastTime].BeginTime;
				if (diff.TotalSeconds < param.Sec) 
                {
                    if (param.type == SpeedOfTapeType.Volume)
                        longCurrent += Candles[LastTime].Volume;
                    if (param.type == SpeedOfTapeType.Ticks)
                        longCurrent += Candles[LastTime].Ticks;
                    if (param.type == SpeedOfTapeType.Buys)
                        longCurrent += Candles[LastTime].Ask;
                    if (param.type == SpeedOfTapeType.Sells)
                        longCurrent += Candles[LastTime].Bid;
                    if (param.type == SpeedOfTapeType.Delta)
                        longCurrent += (Candles[LastTime].Ask - Candles[LastTime].Bid);
                }
                else
                {
                    longCurrent = Convert.ToInt32(longCurrent*param.Sec/diff.TotalSeconds);
                    break;
                }
                LastTime--;
            }
            var value = new Value() { value = longCurrent, Color = OBVENO.Types.ColorHelper.To(param.MainColor) };

            // Cleared first, so a bar that no longer qualifies loses its paint.
            DataSerieses[3].SetValue(new Value(), i);
            // The fixed test compares absolute values, so a large negative delta also counts.
            if (!param.AutoFilter && Math.Abs(longCurrent) > Math.Abs(param.Trades))
            {
                if (param.paintBars)
                    DataSerieses[3].SetValue(new Value { Color = OBVENO.Types.ColorHelper.To(param.MaxSpeedColor), value = Candles[i].Close }, i);
                value.Color = OBVENO.Types.ColorHelper.To(param.MaxSpeedColor);
            }

			DataSerieses[0].Values[i] = value;
            // In fixed mode this average is computed and then replaced by Trades.
            DataSerieses[1].Values[i] = new Value { value = MovingCalculations.CalcSmoothedAverage(i, DataSerieses[0], DataSerieses[1], param.AutoFilterPeriod) };
            if (!param.AutoFilter) DataSerieses[1].Values[i] = new Value { value = param.Trades };
            
            double delta = 1.5;
            if (!param.AutoFilter) delta = 1;
            
            
            if (i > 1)
            {
                // Holds the previous threshold while the speed was above it on the prior bar and
                // is not falling, so a threshold of 150 with speeds of 200 and then 220 stays at
                // 150.
                if (DataSerieses[0].Values[i - 1].value > DataSerieses[2].Values[i - 1].value &&
                    DataSerieses[0].Values[i].value >= DataSerieses[0].Values[i - 1].value)
                    this.DataSerieses[2].Values[i] = this.DataSerieses[2].Values[i - 1];
                else
                    DataSerieses[2].Values[i] = new Value()
                    {
                        value = DataSerieses[1].Values[i].value*delta, 
                        Color = param.sMAColor
                    };
            }
            else
                DataSerieses[2].Values[i] = new Value
                {
                    value = DataSerieses[1].Values[i].value*delta, 
                    Color = param.sMAColor
                };
                        
            DataSerieses[2].Width = param.Width;
                       
            // The AutoFilter test compares signed values.
            if ( param.AutoFilter && (DataSerieses[2].Values[i].value < DataSerieses[0].Values[i].value))
            {
                if (param.paintBars)
                    DataSerieses[3].SetValue(new Value { Color = OBVENO.Types.ColorHelper.To(param.MaxSpeedColor), value = Candles[i].Close }, i);
                DataSerieses[0].Values[i].Color = OBVENO.Types.ColorHelper.To(param.MaxSpeedColor);
            }	                                 
            
            CalculateMaxMin(i);
            
        }
        catch (Exception e)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, e.Message);
        }
    }
    private void ParametersChanged(object sender, EventArgs e)
    {
        Refresh();
    }
}
