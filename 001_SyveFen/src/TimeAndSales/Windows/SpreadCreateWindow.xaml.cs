/*
 * Builds spread settings from the form and rejects formulas that fail the check. It then
 * subscribes a new spread instrument on a pool thread. Once the subscription is done, a callback
 * initializes the instrument and blocks until its result arrives. Back on the UI thread, it either
 * opens a chart window for the spread or reports an error. The Create button stays disabled while
 * a spread is pending and is re-enabled on every outcome.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SyveFen;
using SyveFen.Spreads;

using ChartWindows;
namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for SpreadCreateWindow.xaml
    /// </summary>
    public partial class SpreadCreateWindow : Window
    {
        public SpreadCreateWindow()
        {
            InitializeComponent();
            // The window opens at the stored cursor position.
            var pos = SettingsStorage.GetCursorPosition();
            Top = pos.y;
            Left = pos.x;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = MainWindow.LoadIconFrame();
        }

        private void TickSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 1 shows the custom tick size box and any other index hides it. Index 0
                // selects automatic tick size when the settings are built.
                if (TickSizeComboBox.SelectedIndex == 1)
                    CustomTickSizeBox.Visibility = Visibility.Visible;
                else
                    CustomTickSizeBox.Visibility = Visibility.Collapsed;
            }
            catch
            {
            }
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled so a second spread cannot be started while one is pending.
            // Each failure path turns it back on.
            CreateButton.IsEnabled = false;
            Init();
        }


        private void Init()
        {
            // Type is cast straight from the combo box index, so the item order must match the
            // SpreadType enum order.
            var settings = new SpreadSettings
            {
                Formula = FormulaBox.Text,
                Type = (SpreadSettings.SpreadType)TypeComboBox.SelectedIndex,
                IsCalculationByPointValue = CalculationComboBox.SelectedIndex == 1,
                AutoTickSize = TickSizeComboBox.SelectedIndex == 0,
                CustomTickSize = CustomTickSizeBox.Value.Value
            };

            // A rejected formula shows a message, re-enables the button and creates no instrument.
            var formulaCheck = SpreadInstrument.CheckFormula(FormulaBox.Text);
            if (!formulaCheck)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show("Spread formula is wrong. It`s forbidden to use '/'.", "Spread Error", MessageBoxButton.OK, MessageBoxImage.Error);
                CreateButton.IsEnabled = true;
                return;
            }

            var spreadInstrument = new SpreadInstrument(settings);
            // The handler is attached before the subscription starts, so the Subscribed event
            // cannot be missed.
            spreadInstrument.Subscribed += () => CreateSpreadWaitCallback(spreadInstrument);
            ThreadPool.QueueUserWorkItem(o => spreadInstrument.SubscribeToAllInstruments());
        }

        private void CreateSpreadWaitCallback(SpreadInstrument spreadInstrument)
        {
            // The handler stores the result and signals the event, and WaitOne blocks this thread
            // until InitResult fires.
            var objInitResult = new AutoResetEvent(false);
            var initResult = false;

            void _InitResult(bool result)
            {
                initResult = result;
                objInitResult.Set();
            }

            // The handler is attached before Init, so a result raised during Init still releases
            // the wait.
            spreadInstrument.InitResult += _InitResult;
            spreadInstrument.Init();
            objInitResult.WaitOne();
            spreadInstrument.InitResult -= _InitResult;

            // The remaining steps touch controls and open windows, so they are queued onto the
            // window's dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (initResult)
                {
                    try
                    {
                        // The result is discarded, and the conversion acts only as a range check.
                        // A TickSize of 0.25 gives 4 and passes. A TickSize of 0 gives infinity,
                        // and a TickSize of 1e-10 gives 1e10, which exceeds the int range, so
                        // Convert.ToInt32 throws.
                        Convert.ToInt32(1d / spreadInstrument.TickSize);
                    }
                    catch (Exception)
                    {
                        OBVENO.View.WPFMessageBox.WPFMessageBox.Show("Spread instrument calculation error!", "Spread Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                        // The instrument is deinitialized and the window stays open, so the user
                        // can adjust the form and try again.
                        spreadInstrument.Deinit();
                        CreateButton.IsEnabled = true;
                        return;
                    }
                    

                    CreateButton.IsEnabled = true;

                    // The chart is built, shown and recalculated, then kept in MainWindow.ConnectionProfiles.
                    var chartWindow = new ChartWindow(null, spreadInstrument, null, false);
                    chartWindow.Init();
                    chartWindow.Show();
                    chartWindow.Recalculate();

                    MainWindow.ConnectionProfiles.Add(chartWindow);
                }
                else
                {
                    OBVENO.View.WPFMessageBox.WPFMessageBox.Show("Spread instrument subscription error.", "Spread Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                    CreateButton.IsEnabled = true;
                }
                // The window closes after a success or a subscription error, but not after the
                // tick size check fails, because that path returns early.
                Close();
            }));
        }
    }
}
