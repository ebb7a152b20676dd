/*
 * Collects spread settings (formula, type, calculation mode, tick size), builds a SpreadCalculator
 * from them and opens a chart for it. Clicking OK disables the start button and checks the formula
 * text. The calculator's refresh then runs on the thread pool. When the calculator reports
 * completion, a callback starts the calculation and blocks until a result arrives. It then returns
 * to the UI thread to open a chart or show an error, and re-enables the button on every outcome.
 */
#pragma warning disable 1591

using System;
using System.Threading;
using System.Windows;

namespace ChartWindows
{
    public sealed partial class SpreadDialog : OBVENO.View.StyledWindow
    {
        public SpreadDialog()
        {
            this.InitializeComponent();
        }
        private void BtnOk_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // In auto mode (index 0), an empty box gets 0.0001 so the Value access below cannot
            // throw; in custom mode, an empty box makes the click do nothing.
            if (this.TickSizeModeBox.SelectedIndex == 0 && !this.TickSizeBox.Value.HasValue)
            {
                this.TickSizeBox.Value = 0.0001;
            }

            if (!this.TickSizeBox.Value.HasValue)
            {
                return;
            }

            // Blocks repeat clicks while the calculation runs.
            this.StartButton.IsEnabled = false;

            this.CheckSpreadFormula();
        }
        private void CheckSpreadFormula()
        {
            // SpreadType is cast straight from the combo index, so the combo's item order must
            // match the enum's order.
            var settings = new SyveFen.Spreads.SpreadSettings
            {
                Formula = this.FormulaTextBox.Text,
                Type = (SyveFen.Spreads.SpreadSettings.SpreadType)this.SpreadTypeBox.SelectedIndex,
                IsCalculationByPointValue = this.CalculationModeBox.SelectedIndex == 1,
                AutoTickSize = this.TickSizeModeBox.SelectedIndex == 0,
                CustomTickSize = this.TickSizeBox.Value.Value
            };

            var isParsing = SpreadCalculator.IsValidNameStart(this.FormulaTextBox.Text);
            // If the check fails, the dialog stays open so the formula can be edited.
            if (!isParsing)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this,
                    "The formula is incorrect. Use it with references \"A\" and \"B\"",
                    "The formula is incorrect. Use it with references \"A\" and \"B\"",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                this.StartButton.IsEnabled = true;
                return;
            }

            SpreadCalculator spreadCalculator = new SpreadCalculator(settings);

            // Refresh is queued only after this handler is registered. The handler may block, so
            // it must not run on the UI thread.
            spreadCalculator.AddCompletedHandler(() =>
            {
                var handDone = new AutoResetEvent(false);
                var isDownloadedData = false;

                void Hand(bool success, SpreadCalculator cascade)
                {
                    // Ignores callbacks that carry a different calculator.
                    if (cascade != spreadCalculator)
                        return;

                    isDownloadedData = success;
                    handDone.Set();
                }

                // The listener is attached before StartCalculation so its result is not missed.
                // WaitOne below holds this thread until Hand sets the event.
                spreadCalculator.AddResultListener(Hand);

                spreadCalculator.StartCalculation();

                handDone.WaitOne();

                spreadCalculator.RemoveResultListener(Hand);

                // Message boxes and the chart window must be created on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (isDownloadedData)
                    {
                        try
                        {
                            // Throws when 1/TickSize does not fit in Int32. For example, a tick of
                            // 1e-10 gives 1e10, which is above Int32.MaxValue, so control goes to
                            // the catch.
                            Convert.ToInt32(1 / spreadCalculator.TickSize);
                        }
                        catch (Exception)
                        {
                            OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, "The value of the tick size is too small to display on the chart", "The value of the tick size is too small to display on the chart",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);

                            // No chart will use this calculator, so its subscriptions are dropped.
                            // The dialog stays open.
                            spreadCalculator.UnsubscribeAll();

                            this.StartButton.IsEnabled = true;

                            return;
                        }

                        this.StartButton.IsEnabled = true;
                        var chartWindow = new ChartWindow(null, spreadCalculator, null, false);
                        chartWindow.HideMainMenu();
                        chartWindow.Show();
                        chartWindow.RestoreWindowState();
                        MainWindow.ConnectionProfiles.Add(chartWindow);
                    }
                    else
                    {
                        OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, "The formula is incorrect. Use it with references \"A\" and \"B\"", "The formula is incorrect. Use it with references \"A\" and \"B\"",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.StartButton.IsEnabled = true;
                    }
                    // Reached after both a successful chart and a failed calculation.
                    this.Close();
                }));
            });

            ThreadPool.QueueUserWorkItem(obj => spreadCalculator.Refresh());
        }
        private void TickSizeType_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire during InitializeComponent, before TickSizeBox exists.
            if (this.TickSizeBox == null)
            {
                return;
            }
            // The box is shown only for custom tick size (index 1).
            this.TickSizeBox.Visibility = this.TickSizeModeBox.SelectedIndex == 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}

#pragma warning restore 1591
