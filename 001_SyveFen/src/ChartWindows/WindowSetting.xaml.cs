/*
 * A dialog for changing the period settings of a ChartWindow's chart and then reloading that
 * chart. The constructor fills the period and time-frame lists, copying the current parameters
 * into the controls. For Renko data, the Tick, Volume, Delta, OrderFlow and CumulativeTrades
 * periods are left out. UpDown_ValueChanged runs after construction and whenever either combo box
 * changes. It shows only the inputs that the selected period uses and reloads their values from
 * the parameters. ButtonOK_Click writes the inputs back into the chart's shared Parameters, turns
 * the start date into lastUpdate, empties the candles, calls LoadChart and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.View;
using SyveFen;

namespace ChartWindows
{
	/// <summary>
	/// Interaction logic for WindowSetting.xaml
	/// </summary>
	public sealed partial class AdvancedChartSettingsWindow : StyledWindow
	{
		/// <summary>
		/// The chart window whose Chart.Parameters are read here and overwritten on OK.
		/// UpDown_ValueChanged returns early while this is still null.
		/// </summary>
		readonly ChartWindow _theme;

		public AdvancedChartSettingsWindow(ChartWindow theme)
		{
			InitializeComponent();

			_theme = theme;
			chartPeriodComboBox.Items.Clear();
			chartPeriodComboBox.Items.Add(ChartPeriod.TimeFrame);
			chartPeriodComboBox.Items.Add(ChartPeriod.Seconds);

			// Renko data checks are repeated per item, so the list order stays the same with or
			// without the Renko-only removals.
			if (!_theme.Chart.Data.IsRenko())
				chartPeriodComboBox.Items.Add(ChartPeriod.Tick);
			if (!_theme.Chart.Data.IsRenko())
				chartPeriodComboBox.Items.Add(ChartPeriod.Volume);
			if (!_theme.Chart.Data.IsRenko())
				chartPeriodComboBox.Items.Add(ChartPeriod.Delta);

			chartPeriodComboBox.Items.Add(ChartPeriod.Range);
			chartPeriodComboBox.Items.Add(ChartPeriod.RangeX);
			chartPeriodComboBox.Items.Add(ChartPeriod.RangeXV);
			chartPeriodComboBox.Items.Add(ChartPeriod.RangeUS);
			chartPeriodComboBox.Items.Add(ChartPeriod.RangeZ);
			chartPeriodComboBox.Items.Add(ChartPeriod.ReversalX);

			if (!_theme.Chart.Data.IsRenko())
				chartPeriodComboBox.Items.Add(ChartPeriod.OrderFlow);

			if (!_theme.Chart.Data.IsRenko())
				chartPeriodComboBox.Items.Add(ChartPeriod.CumulativeTrades);

			// Selects the stored period if it is in the list. If it was dropped for Renko data,
			// nothing is selected.
			foreach (ChartPeriod item in chartPeriodComboBox.Items)
			{
				if (item == theme.Chart.Parameters.chartPeriod)
				{
					chartPeriodComboBox.SelectedItem = item;
					break;
				}
			}

			barCountUpDown.Value = theme.Chart.Parameters.timeFrameUnit;

			// Start date choice: for Renko, the day after the last candle's BeginTime (this needs
			// at least one candle). When FirstCandletimeinUTC is set, the saved lastUpdate.
			// Otherwise, the start of the instrument's session on its last trading day.
			if (_theme.Chart.Data.IsRenko())
			{
				startDatePicker.SelectedDate = _theme.Chart.Data.Candles.Last().BeginTime.AddDays(1);
			}
			else if (_theme.Chart.Data.FirstCandletimeinUTC)
			{
				startDatePicker.SelectedDate = theme.Chart.Parameters.lastUpdate;
			}
			else
			{
				startDatePicker.SelectedDate = theme.Chart.Data.Instrument.LastTradingDayStart.AddHours(theme.Chart.Data.Instrument.SessionBeginHour);
			}

			timeFrameComboBox.Items.Add(TF.M1);
			timeFrameComboBox.Items.Add(TF.M5);
			timeFrameComboBox.Items.Add(TF.M10);
			timeFrameComboBox.Items.Add(TF.M15);
			timeFrameComboBox.Items.Add(TF.M30);
			timeFrameComboBox.Items.Add(TF.H1);
			timeFrameComboBox.Items.Add(TF.Day);
			timeFrameComboBox.Items.Add(TF.Custom);
			// TF.Custom must stay the eighth item, because UpDown_ValueChanged checks
			// SelectedIndex 7 to show the custom-minutes box.
			timeFrameComboBox.SelectedItem = _theme.Chart.Parameters.timeFrame;

			rangeXUpDown.Value = _theme.Chart.Parameters.rangeUsBars;
			rangeYUpDown.Value = _theme.Chart.Parameters.reversalBoxes;
			rangeZUpDown.Value = _theme.Chart.Parameters.reversalStep;

			// Called with null arguments, which the handler ignores, to set the first visibility
			// state for the selected period.
			UpDown_ValueChanged(null, null);
		}

		void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Nothing is saved unless the data server is connected; the user is warned and the
				// dialog stays open.
				var insytem = AppSession.GetSoundPlayer().IsConnected();

				if (!insytem)
				{
					OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, SyveFen.Properties.Resources.InstrumentNotSelected, SyveFen.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

				// The picked date is shifted back by the chart's TimeZone hours before any
				// period-specific adjustment.
				var selectePeriod = (ChartPeriod)chartPeriodComboBox.SelectedItem;

				_theme.Chart.Parameters.timeFrame = (TF)timeFrameComboBox.SelectedItem;
				if (_theme.Chart.Parameters.timeFrame == TF.Custom)
				{
					if (lastValueUpDown.Value == null)
					{
						OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, SyveFen.Properties.Resources.PeriodNotValid, SyveFen.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
					_theme.Chart.Parameters.timeFrameMinutes = lastValueUpDown.Value.Value;
				}

				if (startDatePicker.SelectedDate != null)
				{
					// Example with TimeZone 3: a picked day at 00:00 becomes 21:00 of the previous
					// day.
					var time = startDatePicker.SelectedDate.Value.AddHours(-_theme.Chart.Data.TimeZone);

					if (!_theme.Chart.Data.IsRenko())
					{
						// If the picked day is on or after the date of the latest session start,
						// that session start is used as is and FirstCandletimeinUTC is cleared.
						// Earlier days set the flag, which makes the constructor show lastUpdate
						// next time.
						var sessionStart = _theme.Chart.Data.Instrument.LastTradingDayStart.AddHours(_theme.Chart.Data.Instrument.SessionBeginHour);

						if (sessionStart.Date <= startDatePicker.SelectedDate.Value)
						{
							time = _theme.Chart.Data.Instrument.LastTradingDayStart.AddHours(_theme.Chart.Data.Instrument.SessionBeginHour);
							_theme.Chart.Data.FirstCandletimeinUTC = false;
						}
						else
						{
							_theme.Chart.Data.FirstCandletimeinUTC = true;

							// The offset is the time of day of the session start. With
							// SessionBeginHour 9 and TimeZone 3, a past picked day at 00:00 ends
							// up at 06:00 of that day.
							var offset = _theme.Chart.Data.Instrument.LastTradingDayStart.AddHours(_theme.Chart.Data.Instrument.SessionBeginHour) - _theme.Chart.Data.Instrument.LastTradingDayStart.AddHours(_theme.Chart.Data.Instrument.SessionBeginHour).Date;
							time += offset;
						}
					}
					else
					{
						// Renko takes the last second of the picked day, 23:59:59, minus TimeZone
						// hours.
						time = startDatePicker.SelectedDate.Value.AddDays(1).Date.AddSeconds(-1).AddHours(-_theme.Chart.Data.TimeZone);
					}

					if (_theme.Chart.Data.Instrument != null && _theme.Chart.Data.Instrument.Exchange != null)
					{
						// When the instrument has an exchange, the time is replaced by the second
						// item of GetWorkingDateTime, passed through ToUtcTime. A null result
						// keeps the computed time.
						var workingTime = _theme.Chart.Data.Instrument.Exchange.GetWorkingDateTime(time, true);

						if (workingTime != null)
							time = _theme.Chart.Data.Instrument.Exchange.ToUtcTime(workingTime.Item2);
					}

					_theme.Chart.Parameters.lastUpdate = time;
				}

				if (barCountUpDown.Value.HasValue)
					_theme.Chart.Parameters.timeFrameUnit = barCountUpDown.Value.Value;

				_theme.Chart.Parameters.chartPeriod = selectePeriod;

				// The period-specific values are saved only when valueUpDown has a value.
				// ReversalX, OrderFlow, CumulativeTrades and RangeUS also read other boxes with
				// .Value.Value. An empty box there throws, and the catch below logs it with the
				// parameters assigned so far kept and the dialog left open.
				if (valueUpDown.Value.HasValue)
				{
					if (selectePeriod == ChartPeriod.Tick)
						_theme.Chart.Parameters.tickPeriod = valueUpDown.Value.Value;
					else if (selectePeriod == ChartPeriod.Volume)
						_theme.Chart.Parameters.volumePeriod = valueUpDown.Value.Value;
					else if (selectePeriod == ChartPeriod.Delta)
						_theme.Chart.Parameters.deltaPeriod = valueUpDown.Value.Value;
					else if (selectePeriod == ChartPeriod.Seconds)
						_theme.Chart.Parameters.secondsPeriod = valueUpDown.Value.Value;
					else if (selectePeriod == ChartPeriod.ReversalX)
					{
						_theme.Chart.Parameters.reversalCount = valueUpDown.Value.Value;
						_theme.Chart.Parameters.reversalSize = reversalUpDown.Value.Value;
						_theme.Chart.Parameters.chartPeriod = ChartPeriod.ReversalX;
					}
					else if (selectePeriod == ChartPeriod.OrderFlow)
					{
						_theme.Chart.Parameters.chartPeriod = ChartPeriod.OrderFlow;
						_theme.Chart.Parameters.orderFlowBars = flowUpDown.Value.Value;
					}
					else if (selectePeriod == ChartPeriod.CumulativeTrades)
					{
						// CumulativeTrades always sets timeFrameUnit to 1, overriding the bar
						// count saved just above.
						_theme.Chart.Parameters.timeFrameUnit = 1;
						_theme.Chart.Parameters.chartPeriod = ChartPeriod.CumulativeTrades;
						_theme.Chart.Parameters.cumulativeFirst = flowUpDown.Value.Value;
						_theme.Chart.Parameters.cumulativeSecond = cumulativeUpDown.Value.Value;
					}
					else if (selectePeriod == ChartPeriod.RangeUS)
					{
						_theme.Chart.Parameters.rangeUsBars = rangeXUpDown.Value.Value;
						_theme.Chart.Parameters.reversalBoxes = rangeYUpDown.Value.Value;
						_theme.Chart.Parameters.reversalStep = rangeZUpDown.Value.Value;
					}
				}

				if (rangeUpDown.Value.HasValue)
					_theme.Chart.Parameters.rangePeriod = rangeUpDown.Value.Value;

				// The candles are replaced with an empty list so that LoadChart(true, null)
				// rebuilds the chart from nothing under the new parameters. Close is queued on the
				// dispatcher rather than run inline.
				_theme.Chart.Data.Candles = new List<Candle>();
				_theme.LoadChart(true, null);

				Extensions.GuiAsync(Dispatcher, Close);
			}
			catch (Exception ex)
			{
				// Any failure is logged and the window stays open.
				this.LogError(string.Empty, ex);
			}
		}

		/// <summary>
		/// Each run first shows the shared controls and reloads rangeUpDown and valueUpDown from
		/// the parameters. valueUpDown gets tickPeriod, replaced by the volume, delta or seconds
		/// value for those periods. Values typed but not yet saved in these boxes are lost when the
		/// period or time frame changes. The later branches then hide whatever the selected period
		/// does not use.
		/// </summary>
		void UpDown_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (_theme == null)
					return;

				var key = (ChartPeriod)chartPeriodComboBox.SelectedItem;

				intervalLabel.Visibility = lowerUpDown.Visibility = flowUpDown.Visibility = cumulativeUpDown.Visibility = Visibility.Visible;

				rangeUpDown.Value = _theme.Chart.Parameters.rangePeriod;
				valueUpDown.Value = _theme.Chart.Parameters.tickPeriod;

				if (key == ChartPeriod.Volume)
					valueUpDown.Value = _theme.Chart.Parameters.volumePeriod;

				if (key == ChartPeriod.Delta)
					valueUpDown.Value = _theme.Chart.Parameters.deltaPeriod;

				if (key == ChartPeriod.Seconds)
					valueUpDown.Value = _theme.Chart.Parameters.secondsPeriod;

				rangeXUpDown.Visibility = Visibility.Collapsed;

				// OrderFlow and CumulativeTrades both use flowUpDown, holding orderFlowBars or
				// cumulativeFirst. Only CumulativeTrades also shows cumulativeUpDown for
				// cumulativeSecond. The early return skips the branches below.
				if (key == ChartPeriod.OrderFlow || key == ChartPeriod.CumulativeTrades)
				{
					valueUpDown.Visibility = Visibility.Collapsed;
					rangeUpDown.Visibility = Visibility.Collapsed;
					timeFrameComboBox.Visibility = Visibility.Collapsed;
					tradesLabel.Visibility = reversalUpDown.Visibility = lowerUpDown.Visibility = lastValueUpDown.Visibility = Visibility.Collapsed;

					flowLabel.Visibility = Visibility.Collapsed;
					reversalValueLabel.Visibility = Visibility.Collapsed;
					flowUpDown.Value = _theme.Chart.Parameters.orderFlowBars;

					reversalLabel.Visibility = Visibility.Visible;
					tradesLabel.Visibility = Visibility.Hidden;

					if (key == ChartPeriod.CumulativeTrades)
					{
						flowUpDown.Value = _theme.Chart.Parameters.cumulativeFirst;
						cumulativeUpDown.Value = _theme.Chart.Parameters.cumulativeSecond;
						cumulativeUpDown.Visibility = Visibility.Visible;
					}
					else
						cumulativeUpDown.Visibility = Visibility.Collapsed;

					return;
				}

				cumulativeUpDown.Visibility = Visibility.Collapsed;
				reversalLabel.Visibility = Visibility.Hidden;
				tradesLabel.Visibility = Visibility.Visible;
				flowLabel.Visibility = Visibility.Visible;

				// For ReversalX, valueUpDown holds reversalCount and reversalUpDown holds
				// reversalSize, matching what ButtonOK_Click reads back.
				if (key == ChartPeriod.ReversalX)
				{
					valueUpDown.Visibility = Visibility.Visible;
					rangeUpDown.Visibility = Visibility.Collapsed;
					timeFrameComboBox.Visibility = Visibility.Collapsed;
					reversalValueLabel.Visibility = Visibility.Visible;
					reversalUpDown.Visibility = Visibility.Visible;

					valueUpDown.Value = _theme.Chart.Parameters.reversalCount;
					reversalUpDown.Value = _theme.Chart.Parameters.reversalSize;
				}
				else
				{
					reversalValueLabel.Visibility = Visibility.Collapsed;
					reversalUpDown.Visibility = Visibility.Collapsed;
				}

				if (key != ChartPeriod.TimeFrame)
					lastValueUpDown.Visibility = Visibility.Collapsed;

				if (key == ChartPeriod.TimeFrame)
				{
					valueUpDown.Visibility = Visibility.Collapsed;
					rangeUpDown.Visibility = Visibility.Collapsed;
					timeFrameComboBox.Visibility = Visibility.Visible;

					// Index 7 is TF.Custom, given the order in which the constructor adds the
					// items. Only then is the custom-minutes box shown, filled with
					// timeFrameMinutes.
					if (timeFrameComboBox.SelectedIndex == 7)
					{
						lastValueUpDown.Visibility = Visibility.Visible;
						lastValueUpDown.Value = _theme.Chart.Parameters.timeFrameMinutes;
					}
					else
						lastValueUpDown.Visibility = Visibility.Collapsed;
				}
				else if (key == ChartPeriod.Tick || key == ChartPeriod.Volume || key == ChartPeriod.Delta || key == ChartPeriod.Seconds)
				{
					valueUpDown.Visibility = Visibility.Visible;
					rangeUpDown.Visibility = Visibility.Collapsed;
					timeFrameComboBox.Visibility = Visibility.Collapsed;
				}
				else if (key == ChartPeriod.RangeX || key == ChartPeriod.RangeXV || key == ChartPeriod.RangeZ || key == ChartPeriod.Range || key == ChartPeriod.RangeUS)
				{
					valueUpDown.Visibility = Visibility.Collapsed;
					timeFrameComboBox.Visibility = Visibility.Collapsed;

					// RangeUS uses the three range boxes (rangeUsBars, reversalBoxes,
					// reversalStep) instead of rangeUpDown, and hides the trade and flow controls.
					if (key != ChartPeriod.RangeUS)
						rangeUpDown.Visibility = Visibility.Visible;
					else
					{
						rangeXUpDown.Visibility = Visibility.Visible;
						tradesLabel.Visibility = reversalLabel.Visibility = lowerUpDown.Visibility = flowUpDown.Visibility = rangeUpDown.Visibility = Visibility.Collapsed;
					}
				}
			}
			catch (Exception ex)
			{
				// Failures here are logged only as a debug message, leaving whatever visibility
				// was set before the error.
				this.LogDebug(ex.Message);
			}
		}

		void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();

			// Enter runs the same path as the OK button, including its connection check and
			// validation.
			if (e.Key == Key.Return)
				ButtonOK_Click(sender, null);
		}

		void ChartPeriodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpDown_ValueChanged(null, null);
		}

		void TimeFrameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpDown_ValueChanged(null, null);
		}

		void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			var date = startDatePicker.SelectedDate;

			// A cleared date, or a year before the floor year, is reset to January 1 of that year.
			// The reset raises this handler again, but the new value passes the check, so it stops
			// there.
			if (!date.HasValue || date.Value.Year < 2010)
				startDatePicker.SelectedDate = new DateTime(2010, 1, 1);
		}

		void Button_Click(object sender, RoutedEventArgs e)
		{
			// Closes without writing anything to the chart parameters.
			Close();
		}
	}
}
