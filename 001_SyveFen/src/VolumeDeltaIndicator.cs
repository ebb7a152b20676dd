/*
 * Draws a per-bar volume histogram: each bar's value is Ask plus Bid plus Betweens, colored either
 * by the sign of the bar's delta or by whether the candle closed above or below its open. A second
 * line series stays at zero and transparent. The settings are cloned at construction, and any
 * later change to that clone reruns the calculation through Refresh.
 */
using OBVENO.Common.Logging;

using System;
using System.Drawing;

using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

using VisualMode = SyveFen.Indicators.other.VisualMode;

public sealed class VolumeDeltaIndicator : Indicator
{
	public VolumeDeltaIndicator(CandleCreator candleManager, string nm, VolumeIndicatorSettings param) 
		: base(candleManager, nm)
	{
		Settings = param.Clone();

		DataSerieses.Add(new DataSeries());

		DataSerieses.Add(new DataSeries
		{
			ShowCurrentValue = true,
			VisualType = VisualMode.Line
		});

		Settings.OnChange += SettingsOnOnChange;
	}

	public override void CalculateBar(int bar)
	{
		try
		{
			if (bar >= Candles.Count)
				return;

			var settings = (VolumeIndicatorSettings)Settings;

			var value = new Value();
			// Total traded volume, for example Ask 120, Bid 80 and Betweens 5 give 205.
			value.value = Candles[bar].Ask + Candles[bar].Bid + Candles[bar].Betweens;
			var val = value;

			if (settings.DeltaColored)
			{
				if (Candles[bar].Delta > 0)
					val.Color = (settings.BuyColor);
				else if (Candles[bar].Delta < 0)
					val.Color = (settings.SellColor);
				else
					val.Color = (settings.BetweenColor);
			}
			else
			{
				if (Candles[bar].Open == Candles[bar].Close)
					val.Color = (settings.BetweenColor);
				else if (Candles[bar].Open > Candles[bar].Close)
					val.Color = (settings.SellColor);
				else
					val.Color = (settings.BuyColor);
			}

			DataSerieses[0].Values[bar] = val;

			// A zero, transparent point keeps the second series filled for every bar.
			DataSerieses[1].Values[bar] = new Value
			{
				Color = Color.Transparent,
				value = 0
			};
			
			CalculateMaxMin(bar);
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	private void SettingsOnOnChange(object sender, EventArgs e)
	{
		Refresh();
	}
}
