/*
 * Plots a linear regression line over price. Series 0 is hidden and holds each bar's input price.
 * Series 1 is the visible line, whose value at each bar comes from
 * MovingCalculations.CalcLinearRegressionEnd over series 0 and series 1 with the configured
 * period.
 */
using System;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.Common.Logging;
using SyveFen.Indicators.other;

public sealed class LinearRegressionIndicator : Indicator
{
	public LinearRegressionIndicator(CandleCreator data, string name, LinRegSettings set)
		: base(data, name)
	{
		DataSerieses.Add(new DataSeries());
		DataSerieses.Add(new DataSeries());
		DataSerieses.Add(new DataSeries());

		DataSerieses[0].VisualType = VisualMode.Hide;
		DataSerieses[1].VisualType = VisualMode.Line;
		DataSerieses[1].LineDashStyle = set.Style;
		DataSerieses[1].ShowCurrentValue = false;
		DataSerieses[1].OverlayOnPrice = true;
		// Seeds bar 0 with a zero gray value.
		DataSerieses[1].SetValue(new Value { value = 0.0, Color = System.Drawing.Color.Gray }, 0);

		Settings = set.Clone();
		// A settings change reapplies only the dash style here; color and width are read again in
		// CalculateBar.
		Settings.OnChange += (_, __) =>
			{
				DataSerieses[1].LineDashStyle = ((LinRegSettings)Settings).Style;
				Refresh();
			};
	}

	public override void CalculateBar(int bar)
	{
		try
		{
			var set = (LinRegSettings)Settings;
			var xvalues = DataSerieses[0].GetValue(bar);
			var yvalues = DataSerieses[1].GetValue(bar);

			double price = GetPrice(set.InputType, bar);

			// The input price is stored before the regression call, since that call receives
			// series 0 as its source.
			xvalues.value = price;

			yvalues.value = MovingCalculations.CalcLinearRegressionEnd(bar, DataSerieses[0], DataSerieses[1], set.period);
			yvalues.Color = set.LineColor;
			DataSerieses[1].Width = set.width;
			CalculateMaxMin(bar);

		}
		catch (Exception e)
		{
			// Failures are logged at debug level and the bar is left as it was.
			LoggerHelper.LogDebug(this, e.Message);
		}
	}
}
