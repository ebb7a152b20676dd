/*
 * Lets the user edit the chart type, period and load range of one ChartBox, then applies them to
 * it. The constructor fills the chart-type and minute-interval lists from the box's current state,
 * copies the box's settings into the inputs, and records the end date shown when the window opens.
 * UpdateControls shows or collapses the inputs that belong to the selected chart type, and runs
 * again whenever the type or interval selection changes. OnSaveClick writes the inputs back into
 * the box, empties its candles, reloads it and closes the window, while OnCloseClick closes
 * without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyveFen;
using SyveFen.Chartingg.ChartControl;
using SyveFen.other;
using OBVENO.Common.Logging;
using OBVENO.Types;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class ChartSettingsWindow
    {
        /// <summary>
        /// The chart being edited: its settings are read in the constructor and written back in
        /// OnSaveClick.
        /// </summary>
        private readonly ChartBox chartBox;
        /// <summary>
        /// End date shown when the window opened; on save, a day earlier than this one switches the
        /// chart to historical mode.
        /// </summary>
        private DateTime initialDate;

        public ChartSettingsWindow(ChartBox box)
        {
            InitializeComponent();
            // Opens the window at the stored cursor position.
            var position = SettingsStorage.GetCursorPosition();
            Top = position.y;
            Left = position.x;
            Icon = (ImageSource)MainWindow.LoadIconFrame();
            chartBox = box;
            chartPeriodBox.Items.Clear();
            chartPeriodBox.Items.Add(ChartPeriod.TimeFrame);
            chartPeriodBox.Items.Add(ChartPeriod.Seconds);
            // Spread charts get no Tick, Volume, Delta, OrderFlow or CumulativeTrades entries, so
            // a spread can only use the time, seconds, range and reversal types.
            if (!chartBox.IsSpread)
            {
                chartPeriodBox.Items.Add(ChartPeriod.Tick);
            }

            if (!chartBox.IsSpread)
            {
                chartPeriodBox.Items.Add(ChartPeriod.Volume);
            }

            if (!chartBox.IsSpread)
            {
                chartPeriodBox.Items.Add(ChartPeriod.Delta);
            }

            chartPeriodBox.Items.Add(ChartPeriod.Range);
            chartPeriodBox.Items.Add(ChartPeriod.RangeX);
            chartPeriodBox.Items.Add(ChartPeriod.RangeXV);
            chartPeriodBox.Items.Add(ChartPeriod.RangeUS);
            chartPeriodBox.Items.Add(ChartPeriod.RangeZ);
            chartPeriodBox.Items.Add(ChartPeriod.ReversalX);
            if (!chartBox.IsSpread)
            {
                chartPeriodBox.Items.Add(ChartPeriod.OrderFlow);
            }

            if (!chartBox.IsSpread)
            {
                chartPeriodBox.Items.Add(ChartPeriod.CumulativeTrades);
            }

            // Selects the entry that equals the box's current chart type. If that type is not in
            // the list, for example Tick on a spread, nothing is selected, so the cast in
            // UpdateControls throws and its catch logs the message.
            foreach (var item in chartPeriodBox.Items)
            {
                if (!(((ChartPeriod)item) == chartBox.ChartType))
                {
                    continue;
                }

                chartPeriodBox.SelectedItem = item;
                break;
            }

            daysToLoadUpDown.Value = chartBox.DaysToLoad;
            // The end date shown depends on the source: a spread uses the start of its current
            // day, a historical chart its stored Enddate, and a live chart the start of the
            // instrument's current day shifted by its TimeZone hours and cut to the date.
            if (chartBox.IsSpread)
            {
                endDatePicker.SelectedDate = chartBox._spread.GetBeginTimeOfCurrentDay();
            }
            else if (chartBox.Historical)
            {
                endDatePicker.SelectedDate = chartBox.Enddate;
            }
            else
            {
                endDatePicker.SelectedDate = chartBox.Instrument.CurrDay.BeginTime.AddHours(chartBox.Instrument.TimeZone).Date;
            }

            initialDate = endDatePicker.SelectedDate.Value;
            // Order matters: TF.Second is added eighth, at index 7, and UpdateControls checks that
            // index to decide whether to show the custom interval input.
            minuteIntervalBox.Items.Add(TF.Minute);
            minuteIntervalBox.Items.Add(TF.M5);
            minuteIntervalBox.Items.Add(TF.M10);
            minuteIntervalBox.Items.Add(TF.M15);
            minuteIntervalBox.Items.Add(TF.M30);
            minuteIntervalBox.Items.Add(TF.Hour);
            minuteIntervalBox.Items.Add(TF.Day);
            minuteIntervalBox.Items.Add(TF.Second);
            minuteIntervalBox.SelectedItem = chartBox.MinuteInterval;
            // The three RangeUS inputs are filled only here; UpdateControls changes the visibility
            // of the open offset input but never resets these values.
            openOffsetUpDown.Value = chartBox.OpenOffset;
            tickTrendUpDown.Value = chartBox.TickTrend;
            tickReversalUpDown.Value = chartBox.TickReversal;
            // Sets the initial visibility once both lists are filled and the stored values are
            // loaded.
            UpdateControls();
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Without an activated session nothing is written and the window stays open.
            if (!AppSession.IsActivated())
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show("Error activation", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var period = (ChartPeriod)chartPeriodBox.SelectedItem;
            if (endDatePicker.SelectedDate != null)
            {
                // Choosing a day before the one shown at open time makes the chart historical; the
                // same day or a later one makes it live.
                chartBox.Historical = endDatePicker.SelectedDate.Value.Date < initialDate.Date;
            }

            chartBox.MinuteInterval = (TF)minuteIntervalBox.SelectedItem;
            // Only the TF.Second interval stores the custom interval value.
            if (chartBox.MinuteInterval == TF.Second)
            {
                chartBox.CustomMinuteInterval = customIntervalUpDown.Value.Value;
            }

            if (endDatePicker.SelectedDate != null)
            {
                // Enddate becomes the last second of the chosen day, shifted back by the box's
                // TimeZone hours. A day picked at midnight gives 23:59:59, and with a TimeZone of
                // 3 that becomes 20:59:59.
                chartBox.Enddate = endDatePicker.SelectedDate.Value.AddDays(1).Date.AddSeconds(-1).AddHours(-chartBox.TimeZone);
            }

            if (daysToLoadUpDown.Value != null)
            {
                chartBox.DaysToLoad = daysToLoadUpDown.Value.Value;
            }

            if (endDatePicker.SelectedDate != null)
            {
                // This runs after DaysToLoad is stored, so the new count is used: with 5 days,
                // BeginDate has the same clock time as Enddate, five days earlier.
                chartBox.BeginDate = chartBox.Enddate.AddDays(-chartBox.DaysToLoad);
            }

            chartBox.ChartType = period;
            // Every per-type value below is skipped when periodUpDown is empty. That includes the
            // OrderFlow, CumulativeTrades and RangeUS values, even though they come from other
            // inputs.
            if (periodUpDown.Value != null)
            {
                // Only the fields of the chosen type are written, and the other types keep their
                // earlier values on the box. Tick, Volume, Delta, Seconds and ReversalX all read
                // the same periodUpDown input.
                if (period == ChartPeriod.Tick)
                {
                    chartBox.TickPeriod = periodUpDown.Value.Value;
                }
                else if (period == ChartPeriod.Volume)
                {
                    chartBox.VolumePeriod = periodUpDown.Value.Value;
                }
                else if (period == ChartPeriod.Delta)
                {
                    chartBox.DeltaPeriod = periodUpDown.Value.Value;
                }
                else if (period == ChartPeriod.Seconds)
                {
                    chartBox.SecondsBarsValue = periodUpDown.Value.Value;
                }
                else if (period == ChartPeriod.ReversalX)
                {
                    chartBox.ReversalBarsValue = periodUpDown.Value.Value;
                    chartBox.ReversalBarsProveValue = reversalProveUpDown.Value.Value;
                    chartBox.ChartType = ChartPeriod.ReversalX;
                }
                else if (period == ChartPeriod.OrderFlow)
                {
                    chartBox.ChartType = ChartPeriod.OrderFlow;
                    chartBox.OrderFlowFilter = filterUpDown.Value.Value;
                }
                else if (period == ChartPeriod.CumulativeTrades)
                {
                    chartBox.ChartType = ChartPeriod.CumulativeTrades;
                    chartBox.CumulativeTradesFilter = filterUpDown.Value.Value;
                    chartBox.MaxCumulativeTradesFilter = maxTradesUpDown.Value.Value;
                }
                else if (period == ChartPeriod.RangeUS)
                {
                    chartBox.OpenOffset = openOffsetUpDown.Value.Value;
                    chartBox.TickTrend = tickTrendUpDown.Value.Value;
                    chartBox.TickReversal = tickReversalUpDown.Value.Value;
                }
            }

            // RangePeriod is written for every chart type whenever its input has a value, not only
            // for range types.
            if (rangePeriodUpDown.Value != null)
            {
                chartBox.RangePeriod = rangePeriodUpDown.Value.Value;
            }

            // The candles are emptied before the reload, so bars built under the old settings do
            // not stay in the list.
            chartBox.Candles = new List<Candle>();
            chartBox.Reload(true, null);
            // Close is passed to the box's BeginInvoke instead of being called directly, and
            // OnCloseClick does the same.
            chartBox.BeginInvoke(new Action(Close));
        }

        private void UpdateControls()
        {
            // Returns while chartBox is still unassigned, which is the case until the constructor
            // reaches its assignment.
            if (chartBox == null)
            {
                return;
            }

            try
            {
                var period = (ChartPeriod)chartPeriodBox.SelectedItem;
                // Starts by making these inputs visible; each branch below then collapses the ones
                // its type does not use.
                daysLabel.Visibility = secondaryUpDown.Visibility = filterUpDown.Visibility = maxTradesUpDown.Visibility = Visibility.Visible;
                rangePeriodUpDown.Value = chartBox.RangePeriod;
                // TickPeriod is the default shown in the shared period input. Volume, Delta and
                // Seconds replace it with their own stored value here, and ReversalX replaces it
                // further down.
                periodUpDown.Value = chartBox.TickPeriod;
                if (period == ChartPeriod.Volume)
                {
                    periodUpDown.Value = chartBox.VolumePeriod;
                }

                if (period == ChartPeriod.Delta)
                {
                    periodUpDown.Value = chartBox.DeltaPeriod;
                }

                if (period == ChartPeriod.Seconds)
                {
                    periodUpDown.Value = chartBox.SecondsBarsValue;
                }

                openOffsetUpDown.Visibility = Visibility.Collapsed;
                // OrderFlow and CumulativeTrades show only the filter inputs and return early, so
                // the reversal and switch handling below are skipped; CumulativeTrades also shows
                // the max-trades input.
                if (period == ChartPeriod.OrderFlow || period == ChartPeriod.CumulativeTrades)
                {
                    periodUpDown.Visibility = rangePeriodUpDown.Visibility = minuteIntervalBox.Visibility = Visibility.Collapsed;
                    tradesFilterLabel.Visibility = reversalProveUpDown.Visibility = secondaryUpDown.Visibility = customIntervalUpDown.Visibility = Visibility.Collapsed;
                    filterLabel.Visibility = reversalProveLabel.Visibility = Visibility.Collapsed;
                    filterUpDown.Value = chartBox.OrderFlowFilter;
                    valueLabel.Visibility = Visibility.Visible;
                    // Hidden keeps the label's layout space, unlike the Collapsed set a few lines
                    // above.
                    tradesFilterLabel.Visibility = Visibility.Hidden;
                    if (period == ChartPeriod.CumulativeTrades)
                    {
                        filterUpDown.Value = chartBox.CumulativeTradesFilter;
                        maxTradesUpDown.Value = chartBox.MaxCumulativeTradesFilter;
                        maxTradesUpDown.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        maxTradesUpDown.Visibility = Visibility.Collapsed;
                    }

                    return;
                }
                else
                {
                    maxTradesUpDown.Visibility = Visibility.Collapsed;
                    valueLabel.Visibility = Visibility.Hidden;
                    tradesFilterLabel.Visibility = Visibility.Visible;
                    filterLabel.Visibility = Visibility.Visible;
                }

                if (period == ChartPeriod.ReversalX)
                {
                    periodUpDown.Visibility = Visibility.Visible;
                    rangePeriodUpDown.Visibility = minuteIntervalBox.Visibility = Visibility.Collapsed;
                    reversalProveLabel.Visibility = reversalProveUpDown.Visibility = Visibility.Visible;
                    periodUpDown.Value = chartBox.ReversalBarsValue;
                    reversalProveUpDown.Value = chartBox.ReversalBarsProveValue;
                }
                else
                {
                    reversalProveLabel.Visibility = reversalProveUpDown.Visibility = Visibility.Collapsed;
                }

                // For any type other than TimeFrame the custom interval input is hidden; for
                // TimeFrame, the switch below decides from the interval selection.
                if (period != ChartPeriod.TimeFrame)
                {
                    customIntervalUpDown.Visibility = Visibility.Collapsed;
                }

                switch (period)
                {
                    case ChartPeriod.TimeFrame:
                        periodUpDown.Visibility = rangePeriodUpDown.Visibility = Visibility.Collapsed;
                        minuteIntervalBox.Visibility = Visibility.Visible;
                        // Index 7 is TF.Second, the eighth interval added in the constructor. Only
                        // then is the custom interval input shown, filled from the box.
                        if (minuteIntervalBox.SelectedIndex == 7)
                        {
                            customIntervalUpDown.Visibility = Visibility.Visible;
                            customIntervalUpDown.Value = chartBox.CustomMinuteInterval;
                        }
                        else
                        {
                            customIntervalUpDown.Visibility = Visibility.Collapsed;
                        }

                        break;
                    case ChartPeriod.Tick:
                    case ChartPeriod.Volume:
                    case ChartPeriod.Delta:
                    case ChartPeriod.Seconds:
                        periodUpDown.Visibility = Visibility.Visible;
                        rangePeriodUpDown.Visibility = minuteIntervalBox.Visibility = Visibility.Collapsed;
                        break;
                    case ChartPeriod.RangeX:
                    case ChartPeriod.RangeXV:
                    case ChartPeriod.RangeZ:
                    case ChartPeriod.Range:
                    case ChartPeriod.RangeUS:
                        periodUpDown.Visibility = minuteIntervalBox.Visibility = Visibility.Collapsed;
                        // RangeUS replaces the range input with the open offset input and hides
                        // the filter inputs, the secondary input and their labels.
                        if (!(period == ChartPeriod.RangeUS))
                        {
                            rangePeriodUpDown.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            openOffsetUpDown.Visibility = Visibility.Visible;
                            tradesFilterLabel.Visibility = valueLabel.Visibility = secondaryUpDown.Visibility = filterUpDown.Visibility = rangePeriodUpDown.Visibility =
                                Visibility.Collapsed;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null selection, is only logged at debug level, and the
                // controls stay as far as they had been updated.
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Both selection handlers rerun UpdateControls so the visible inputs follow the current
        /// type and interval.
        /// </summary>
        private void OnChartPeriodChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateControls();
        }

        private void OnMinuteIntervalChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateControls();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            chartBox.BeginInvoke(new Action(Close));
        }
    }
}
