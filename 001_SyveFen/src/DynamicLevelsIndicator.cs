/*
 * Builds a session candle for each hourly, daily, weekly or monthly period and plots, for each
 * bar, that candle's strongest price level along with two value-area series. History is added bar
 * by bar through CalculateBar until the last bar sets busy. After that, live ticks from the
 * instrument handler feed the same session candle. CalculateDataSerie starts a new candle at each
 * period boundary. AddNewValues then writes the five series, places labels and raises alerts. All
 * of this shared state is changed under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using SyveFen;
using SyveFen.Alerts;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.Types;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using ChartWindows;

public sealed class DynamicLevelsIndicator : Indicator
{
	/// <summary>
	/// False while history is being built. Once set, CalculateBar returns early and the tick
	/// handler does the work.
	/// </summary>
	private bool busy;
	/// <summary>
	/// Bar of the last new-level alert, which limits that alert to one per bar.
	/// </summary>
	private int lastalert;
	private Candle sessioncandle = new Candle();
	private LabelStyle GammaCore;
	/// <summary>
	/// Last bar checked for a period boundary. Repeated calls for the same bar therefore never
	/// reset the session candle.
	/// </summary>
	private int lastsessionid = -1;
	private string instrumentname = string.Empty;
	private ChartCore Indcore;
	private DynamicLevelsSettings st;
	private int laststatsduration;
	/// <summary>
	/// Level price of the last approximation alert. The same level does not alert twice in a row.
	/// </summary>
	private int lastApproximationAlertLevelPrice;

	public DynamicLevelsIndicator(ChartCore core, string name, DynamicLevelsSettings set)
		: base(core.Data.CandleCreator, name)
	{
		Indcore = core;
		instrumentname = core.Data.Instrument.Name;
		// Subscribes to the instrument's ticks; Delete removes the handler.
		core.Data.Instrument.AddTicksHandler(new Instrument2.HandlerWrapper(Instrument_PropertyChanged));
		DataSerieses.Add(new DataSeries
			{
				VisualType = VisualMode.Blocks,
				OverlayOnPrice = true
			});
		DataSerieses.Add(new DataSeries
			{
				VisualType = set.ShowValueArea ? VisualMode.LevelLine : VisualMode.Hide,
				OverlayOnPrice = true
			});
		DataSerieses.Add(new DataSeries
			{
				VisualType = set.ShowValueArea ? VisualMode.LevelLineArea : VisualMode.Hide,
				OverlayOnPrice = true
			});
		DataSerieses.Add(new DataSeries
			{
				VisualType = set.ShowValueArea ? VisualMode.Line : VisualMode.Hide,
				OverlayOnPrice = true
			});
		DataSerieses.Add(new DataSeries
			{
				VisualType = set.ShowValueArea ? VisualMode.Line : VisualMode.Hide,
				OverlayOnPrice = true
			});
		Settings = set.Clone();
		st = Settings as DynamicLevelsSettings;
		sessioncandle = new Candle();
		// On a settings change the series visibility is reapplied. Clearing busy re-enables
		// CalculateBar, and a new empty session candle drops all accumulated levels.
		Settings.OnChange += delegate
			{
				lock (this)
				{
					DataSerieses[1].VisualType = st.ShowValueArea ? VisualMode.LevelLine : VisualMode.Hide;
					DataSerieses[2].VisualType = st.ShowValueArea ? VisualMode.LevelLineArea : VisualMode.Hide;
					DataSerieses[3].VisualType = st.ShowValueArea ? VisualMode.Line : VisualMode.Hide;
					DataSerieses[4].VisualType = st.ShowValueArea ? VisualMode.Line : VisualMode.Hide;

					busy = false;
					sessioncandle = new Candle();
					GammaCore = null;
					Refresh();
				}
			};
	}
	/// <summary>
	/// Does nothing until history is complete. It checks the last bar for a period boundary, adds
	/// each tick (rescaled when ChartScale is not 1) to the session candle, and rewrites the last
	/// bar's values.
	/// </summary>
	private void Instrument_PropertyChanged(List<OBVENO.Types.Tick> ticks)
	{
		lock (this)
		{
			try
			{
				if (!busy)
					return;

				CalculateDataSerie(Candles.Count - 1, false);

				foreach (var t in ticks)
				{
					Tick tick = t;

					if (Indcore.Parameters.ChartScale != 1)
						tick = t.ScaleIt(Indcore.Parameters.ChartScale, Indcore.Parameters.ScaleByLowerValue);

					sessioncandle.CalculateTick(tick);
				}

				AddNewValues(sessioncandle, Candles.Count - 1);
			}
			catch
			{
			}
		}
	}

	public override void CalculateBar(int bar)
	{
		lock (this)
		{
			if (busy)
				return;
			if (instrumentname == null)
				return;
			try
			{
				CalculateDataSerie(bar, true);

				// Adds this bar's data to the running session totals before the values are derived
				// from them.
				sessioncandle.AddCandle(Candles[bar]);
				AddNewValues(sessioncandle, bar);

				if (bar == Candles.Count - 1)
					busy = true;
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}
	}

	private void CalculateDataSerie(int bar, bool candlecalc)
	{
		if (lastsessionid == bar) return;
		lastsessionid = bar;

		// Bar 0 has no previous bar to compare with, so the session simply continues.
		if (bar <= 0) return;

		if (st.period == DynamicLevelsSettings.Period.Daily)
		{
			if (Indcore.Data.IsNewSession(Candles[bar - 1].BeginTime, Candles[bar].BeginTime, true))
			{
				sessioncandle = new Candle();
			}
		}
		else if (st.period == DynamicLevelsSettings.Period.Weekly)
		{
			if (Indcore.Data.Instrument.IsNewWeek(Candles[bar - 1].BeginTime, Candles[bar].BeginTime, true))
			{
				sessioncandle = new Candle();
			}
		}
		else if (st.period == DynamicLevelsSettings.Period.Hourly)
		{
			var time = Candles[bar].BeginTime;
			// Only the hour field is compared, so 10:59 followed by 11:00 starts a new candle.
			if (time.Hour != Candles[bar - 1].BeginTime.Hour)
			{
				sessioncandle = new Candle();
			}
		}
		else if (st.period == DynamicLevelsSettings.Period.Monthly)
		{
			if (Indcore.Data.Instrument.IsNewMonth(Candles[bar - 1].BeginTime, Candles[bar].BeginTime, true))
			{
				sessioncandle = new Candle();
			}
		}
	}

	private void AddNewValues(Candle sessioncandle, int bar)
	{
		var gammaTop = DataSerieses[0];
		var valueAreaUpper = DataSerieses[3];
		var valueAreaUpperLines = DataSerieses[4];
		var width = st.LineWidth;
		valueAreaUpperLines.Width = width;
		gammaTop.Width = width;
		valueAreaUpper.Width = width;

		var value_area = sessioncandle.GetValueArea();
		// Volume is the default. Each Type branch below replaces both the level and the count it
		// is measured by.
		PriceInfo maxLevel = sessioncandle.MaxVolLevel;
		int maxLvl = maxLevel.Vol;

		string gammaText = string.Empty;

		if (st.Type == MiddleClusterType.Tick)
		{
			maxLevel = sessioncandle.MaxTickLevel;
			maxLvl = maxLevel.Ticks;
		}
		if (st.Type == MiddleClusterType.Bid)
		{
			maxLevel = sessioncandle.MaxBidLevel;
			maxLvl = maxLevel.Bid;
		}
		if (st.Type == MiddleClusterType.Ask)
		{
			maxLevel = sessioncandle.MaxAskLevel;
			maxLvl = maxLevel.Ask;
		}
		if (st.Type == MiddleClusterType.Time)
		{
			maxLevel = sessioncandle.MaxTimeLevel;
			maxLvl = (int)maxLevel.Time;
		}

		if (st.Type == MiddleClusterType.Delta)
		{
			// Delta picks the side with the larger magnitude, and ties go to the positive side.
			// For example, -120 against 80 gives a red block with maxLvl 120.
			if (Math.Abs(sessioncandle.MaxNegativeDeltaLevel.Delta) > Math.Abs(sessioncandle.MaxPositiveDeltaLevel.Delta))
			{
				maxLevel = sessioncandle.MaxNegativeDeltaLevel;
				gammaText = maxLevel.Delta.ToString();
				maxLvl = Math.Abs(maxLevel.Delta);
				DataSerieses[0].SetValue(new Value { Color = Color.Red, value = maxLevel.Price }, bar);
			}
			else
			{
				maxLevel = sessioncandle.MaxPositiveDeltaLevel;
				gammaText = maxLevel.Delta.ToString();
				maxLvl = Math.Abs(maxLevel.Delta);
				DataSerieses[0].SetValue(new Value { Color = Color.Green, value = maxLevel.Price }, bar);
			}
		}
		else
		{
			gammaText = maxLvl.ToString();
			// A count below Filter writes 0.0, so no block is drawn for this bar.
			DataSerieses[0].SetValue(maxLvl < st.Filter ? new Value { Color = st.colorValue, value = 0.0 } : new Value { Color = st.colorValue, value = maxLevel.Price }, bar);
		}


		if (bar > 0)
		{
			var gamalvl = DataSerieses[0].GetValue(bar - 1).value;

			// A new level is taken to appear when the previous bar had a nonzero level, that level
			// differs from the current price, and the count exceeds Filter. A count equal to
			// Filter is plotted but gets no label.
			if (Math.Abs(gamalvl) > 0.0001 && Math.Abs(gamalvl - maxLevel.Price) > 0.00001 && maxLvl > st.Filter)
			{
				if (st.ShowVolumes)
					GammaCore = AddText(bar.ToString(CultureInfo.InvariantCulture), gammaText, gamalvl < maxLevel.Price, bar, maxLevel.Price,
					                    0, 0, Color.Black, Color.Black, st.colorValue, 10f, LabelStyle.TextAlign.Left);

				if (st.UseAlerts && bar > lastalert && !Historical)
				{
					lastalert = bar;
					var alert = new Alert(Indcore.Parameters.Layout)
						{
							Instrument = instrumentname,
							Time = DateTime.Now,
							Message = string.Format("New price level appeared: {0}",
													string.Format(Indcore.Parameters.Format,
													              maxLevel.Price*Indcore.Parameters.TickSize)),
							ForeGround = st.AlertForeColor,
							BackGround = st.AlertBGColor,
							SoundPath = st.AlertFile
						};

					AppSession.Alerts.ShowAlert(alert);
				}
			}
			else if (st.ShowVolumes && st.VizualizationType == DynamicLevelsSettings.VolumeVizualizationType.Accumulated &&
			         GammaCore != null && maxLvl != laststatsduration)
			{
				// When no new level appeared, accumulated mode refreshes the existing label's
				// subtitle with the current count.
				GammaCore.subtitle = maxLvl.ToString(CultureInfo.InvariantCulture);
			}
		}
		var valueAreaLower = DataSerieses[1];
		valueAreaLower.SetValue(new Value { value = value_area[1], Color = st.vaColor}, bar);
		var valueAreaHigh = DataSerieses[2];
		valueAreaHigh.SetValue(new Value { value = value_area[0], Color = st.vaColor }, bar);
		var valueAreaLowerLines = DataSerieses[3];
		valueAreaLowerLines.SetValue(new Value { value = value_area[1], Color = st.vaLinesColor }, bar);
		var valueAreaHighLines = DataSerieses[4];
		valueAreaHighLines.SetValue(new Value { value = value_area[0], Color = st.vaLinesColor }, bar);

		// Raises an alert when the close comes within ApproximationFilter of the level. For
		// example, close 1002, level 1000 and filter 3 give a distance of 2, which is at most 3,
		// so the alert fires. It stays quiet until the level price changes.
		if (st.UseApproximationAlert && !Historical && maxLevel.Price != lastApproximationAlertLevelPrice)
			if (Math.Abs(Candles[bar].Close - maxLevel.Price) <= st.ApproximationFilter)
			{
				lastApproximationAlertLevelPrice = maxLevel.Price;
				var alert = new Alert(Indcore.Parameters.Layout)
					{
						Instrument = instrumentname,
						Time = DateTime.Now,
						Message = string.Format("Price moving to have close within {0}",
												string.Format(Indcore.Parameters.Format,
												              maxLevel.Price*Indcore.Parameters.TickSize)),
						ForeGround = st.AlertForeColor,
						BackGround = st.AlertBGColor,
						SoundPath = st.AlertFile
					};

				AppSession.Alerts.ShowAlert(alert);
			}

		// Updates the indicator's max and min after all series have been written for this bar.
		CalculateMaxMin(bar);
	}

	/// <summary>
	/// Detaches the tick handler after base cleanup; exceptions from the removal are ignored.
	/// </summary>
	public override void Delete()
	{
		base.Delete();
		try
		{
			Indcore.Data.Instrument.RemoveTicksHandler(new Instrument2.HandlerWrapper(Instrument_PropertyChanged));
		}
		catch
		{
		}
	}
}
