/*
 * Edits a settings object in a property grid, in a window opened at the cursor and titled with the
 * settings caption. OK saves the values as defaults and closes. Set Default saves them and stays
 * open. Reset restores the defaults. Both of those refresh the grid afterwards. Some captions hide
 * the default buttons.
 */
using System.Windows;
using SyveFen.other;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class TapeLimitSettingsWindow : Window
    {
        private SyveFen.Settings settings;

        public TapeLimitSettingsWindow(SyveFen.Settings size)
        {
            InitializeComponent();
            var pos = SettingsStorage.GetCursorPosition();
            Top = pos.y;
            Left = pos.x;
            settings = size;
            Title = settings.Caption;
            // A caption containing the first table string hides only Set Default; one containing
            // the second hides Set Default and Reset.
            if (Title.IndexOf(StringTable.aba(-1745262485)) != -1)
                setDefaultButton.Visibility = Visibility.Hidden;
            if (Title.IndexOf(StringTable.aba(-1745234390)) != -1)
            {
                setDefaultButton.Visibility = Visibility.Hidden;
                resetButton.Visibility = Visibility.Hidden;
            }

            // The grid edits the caller's own object, so changes apply as they are made. OK only
            // adds a SetAsDefault call.
            propertyGrid.SelectedObject = size;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            settings.SetAsDefault();
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = MainWindow.LoadIconFrame();
        }

        private void SetDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            settings.SetAsDefault();
            // Update makes the grid show values again after SetAsDefault or ResetDefault has run.
            propertyGrid.Update();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            settings.ResetDefault();
            propertyGrid.Update();
        }
    }
}
