/*
 * Plots each candle's tick count as a coloured value. The colour follows the sign of the candle's
 * delta or, when delta colouring is off, whether the candle closed above, below or at its open.
 * Series 0 holds the counts, and series 1 is a zero, transparent line shown with its current
 * value. Any settings edit triggers a full refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;

public sealed class TickCounterIndicator : Indicator
{
	public TickCounterIndicator(CandleCreator chart, string name, TickCounterIndicatorSettings settings) : base(chart, name)
	{
		base.Settings = settings.Clone();
		base.DataSerieses.Add(new DataSeries());
		List<DataSeries> dataSerieses = base.DataSerieses;
		DataSeries dataSeries = new DataSeries
		{
			ShowCurrentValue = true,
			VisualType = VisualMode.Line
		};
		dataSerieses.Add(dataSeries);
		base.Settings.OnChange += this.OnSettingsChanged;
	}

	public override void CalculateBar(int i)
	{
		try
		{
			TickCounterIndicatorSettings tickCounterIndicatorSettings = (TickCounterIndicatorSettings)base.Settings;
			// Indexes past the last candle are ignored.
			bool outOfRange = i >= base.Candles.Count;
			if (!outOfRange)
			{
				Value value = new Value();
				value.value = (double)base.Candles[i].Ticks;
				// A positive delta takes the buy colour, a negative one the sell colour, and zero
				// the between colour.
				if (tickCounterIndicatorSettings.DeltaColored)
				{
					if (base.Candles[i].Delta > 0)
					{
						value.Color = tickCounterIndicatorSettings.BuyColor;
					}
					else if (base.Candles[i].Delta < 0)
					{
						value.Color = tickCounterIndicatorSettings.SellColor;
					}
					else
					{
						value.Color = tickCounterIndicatorSettings.BetweenColor;
					}
				}
				else
				{
					// The three comparisons are exclusive, so exactly one colour is set: a close
					// above the open is buy and a close below it is sell.
					if (base.Candles[i].Open == base.Candles[i].Close)
					{
						value.Color = tickCounterIndicatorSettings.BetweenColor;
					}
					if (base.Candles[i].Open > base.Candles[i].Close)
					{
						value.Color = tickCounterIndicatorSettings.SellColor;
					}
					if (base.Candles[i].Open < base.Candles[i].Close)
					{
						value.Color = tickCounterIndicatorSettings.BuyColor;
					}
				}
				base.DataSerieses[0].Values[i] = value;
				base.DataSerieses[1].Values[i] = new Value
				{
					Color = Color.Transparent,
					value = 0.0
				};
				// Runs only after both series hold this bar's values.
				base.CalculateMaxMin(i);
			}
		}
		catch (Exception ex)
		{
			// Errors are only logged, and the bar keeps whatever the series held before.
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	private void OnSettingsChanged(object sender, EventArgs args)
	{
		this.Refresh();
	}
}
