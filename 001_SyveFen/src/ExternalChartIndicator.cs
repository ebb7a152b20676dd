/*
 * Draws higher-period boxes over a chart. Consecutive candles whose shifted time falls in the same
 * ExternalPeriod-minute bucket share one rectangle that spans their low and high. CalculateAll
 * rebuilds the rectangles from bar 0, CalculateBar extends the last rectangle for newer bars, and
 * a settings change clears the list and rebuilds it. All of these paths and Draw use the
 * rectangles list under syncRoot. Because Monitor locks are reentrant, the lock that CalculateAll
 * takes again inside Recalculate and CalculateBar does not block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.DrawingObjects;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;

internal sealed class ExternalChartIndicator : Indicator
{
	private readonly ChartCore chart;

	private readonly bool isTimeBased;

	/// <summary>
	/// This is the length of one chart candle in seconds. It is set only for time-frame and seconds
	/// creators; for any other creator it stays 0 and isTimeBased stays false.
	/// </summary>
	private readonly int candleSeconds;

	private readonly List<RectangleObj> rectangles = new List<RectangleObj>();

	private readonly object syncRoot = new object();

	/// <summary>
	/// Holds the index of the last bar processed by CalculateAll. CalculateBar skips bars below it.
	/// </summary>
	private int lastCalculatedBar;

	private bool isFirstCalculation = true;

	public ExternalChartIndicator(CandleCreator creator, ExternalChartSettings settings, ChartCore chartCore)
		: base(creator, settings.ToString())
	{
		Type type = creator.GetType();
		if (type == typeof(TimeFrameCandleCreator))
		{
			TimeFrameCandleCreator timeFrameCandleCreator = (TimeFrameCandleCreator)(object)creator;
			isTimeBased = true;
			// TimeFrame is taken as minutes, so a TimeFrame of 5 gives 300 seconds.
			candleSeconds = 60 * (int)timeFrameCandleCreator.TimeFrame;
		}
		if (type == typeof(SecondsCandleCreator))
		{
			SecondsCandleCreator secondsCandleCreator = (SecondsCandleCreator)(object)creator;
			isTimeBased = true;
			candleSeconds = secondsCandleCreator.Period;
		}
		chart = chartCore;
		Settings = settings.Clone();
		// OnChange is subscribed on the Settings object assigned just above, and each change
		// triggers a full rebuild of the rectangles.
		Settings.OnChange += delegate
		{
			Recalculate();
		};
	}

	private void Recalculate()
	{
		lock (syncRoot)
		{
			lastCalculatedBar = 0;
			rectangles.Clear();
			CalculateAll();
		}
	}

	private RectangleObj CreateRectangle(ExternalChartSettings settings, Candle candle, int bar)
	{
		DateTime dateTime = GetPeriodStart(candle.BeginTime, settings.ExternalPeriod);
		return new RectangleObj(chart)
		{
			SetDefaults = false,
			IsUnderCursor = false,
			ShowGrid = settings.ShowGrid,
			GridColor = settings.gridColor,
			_firstTime = candle.BeginTime,
			_secondTime = dateTime.AddMinutes(settings.ExternalPeriod).AddMilliseconds(-1.0),
			FirstPrice = candle.Low,
			SecondPrice = candle.High,
			Style = settings.Style,
			Width = settings.Width,
			_color = settings.LineColor,
			AreaColor = settings.AreaColor,
			AreaOpacility = settings.AreaOpacility,
			FirstPos = bar,
			SecondPos = bar,
			UseAdditionalProportion = true,
			Colordown = settings.DownColor,
			DrawAsCandle = settings.CandleMode,
			UseColorDirection = true
		};
	}

	private void CalculateAll()
	{
		lock (syncRoot)
		{
			ExternalChartSettings externalChartSettings = (ExternalChartSettings)(object)Settings;
			for (int num = 0; num < Candles.Count; num++)
			{
				CalculateCandle(num, externalChartSettings);
				lastCalculatedBar = num;
			}
		}
	}

	private void CalculateCandle(int bar, ExternalChartSettings settings)
	{
		try
		{
			if (rectangles.Count == 0)
			{
				rectangles.Add(CreateRectangle(settings, Candles[bar], bar));
			}
			DateTime dateTime = GetPeriodStart(Candles[bar].BeginTime, settings.ExternalPeriod);
			// A new rectangle starts once the candle's bucket start reaches the last rectangle's
			// end, which is the bucket start plus ExternalPeriod minutes minus 1 ms. With a
			// 60-minute period, a candle at 11:00 closes the 10:00 box that ends at 10:59:59.999.
			if (dateTime >= rectangles[rectangles.Count - 1]._secondTime)
			{
				if (rectangles.Count != 0 && bar > 0)
				{
					// The closed box now ends at the previous bar and stops using the additional
					// proportion; only the open box keeps it.
					rectangles[rectangles.Count - 1].SecondPos = bar - 1;
					rectangles[rectangles.Count - 1].UseAdditionalProportion = false;
				}
				rectangles.Add(CreateRectangle(settings, Candles[bar], bar));
			}
			if (Candles[bar].Low < rectangles[rectangles.Count - 1].FirstPrice)
			{
				rectangles[rectangles.Count - 1].FirstPrice = Candles[bar].Low;
			}
			if (Candles[bar].High > rectangles[rectangles.Count - 1].SecondPrice)
			{
				rectangles[rectangles.Count - 1].SecondPrice = Candles[bar].High;
			}
			rectangles[rectangles.Count - 1].SecondPos = bar;
			TimeSpan timeSpan = Candles[rectangles[rectangles.Count - 1].SecondPos].BeginTime - Candles[rectangles[rectangles.Count - 1].FirstPos].BeginTime;
			double num = timeSpan.TotalSeconds;
			if (rectangles[rectangles.Count - 1].FirstPos == rectangles[rectangles.Count - 1].SecondPos)
			{
				timeSpan = Candles[rectangles[rectangles.Count - 1].SecondPos].LastTime - Candles[rectangles[rectangles.Count - 1].FirstPos - 1].BeginTime;
				num = timeSpan.TotalSeconds;
			}
			// Progress is elapsed seconds as a percentage of the period's seconds. For time-based
			// candles, the number of candles times their length is used instead: three 300-second
			// candles in a 60-minute period give 900 * 100 / 3600 = 25.
			double num2 = num * 100.0 / (double)(settings.ExternalPeriod * 60);
			if (isTimeBased)
			{
				int num3 = rectangles[rectangles.Count - 1].SecondPos - rectangles[rectangles.Count - 1].FirstPos + 1;
				num2 = (double)(num3 * candleSeconds) * 100.0 / (double)(settings.ExternalPeriod * 60);
			}
			// The percentage is clamped to the range 1 to 100.
			if (num2 > 100.0)
			{
				num2 = 100.0;
			}
			if (num2 < 1.0)
			{
				num2 = 1.0;
			}
			rectangles[rectangles.Count - 1].PercentComplete = num2;
		}
		catch
		{
		}
	}

	public override void CalculateBar(int bar)
	{
		try
		{
			lock (syncRoot)
			{
				if (isFirstCalculation)
				{
					isFirstCalculation = false;
					CalculateAll();
				}
				else if (bar >= lastCalculatedBar)
				{
					// After the first call, a bar is processed only when it is not before
					// lastCalculatedBar; processing either extends the last rectangle or starts a
					// new one.
					CalculateCandle(bar, (ExternalChartSettings)(object)Settings);
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	private DateTime GetPeriodStart(DateTime time, int periodMinutes)
	{
		// The time is shifted by the chart's time-zone hours first, so bucket boundaries are
		// computed on the shifted time.
		time = time.AddHours(chart.Data.TimeZone);
		DateTime dateTime = time;
		dateTime = dateTime.AddMilliseconds(-dateTime.Millisecond);
		dateTime = dateTime.AddSeconds(-dateTime.Second);
		// Counts whole minutes since DateTime.MinValue, which begins at midnight, so for periods
		// that divide a day the remainder is the offset into the bucket. With 60 minutes, 10:37:45
		// becomes 10:37 and then 10:00.
		int minutes = Convert.ToInt32((dateTime - DateTime.MinValue).TotalMinutes % periodMinutes);
		return dateTime.AddMinutes(-minutes);
	}

	public override void Draw(Graphics graphics, IPanel panel, ChartLayout layout, TimeAndSalesSettings settings)
	{
		// Reads the rectangles under syncRoot, like the calculation paths.
		lock (syncRoot)
		{
			foreach (RectangleObj item in rectangles)
			{
				item.Draw(graphics);
			}
		}
	}
}
