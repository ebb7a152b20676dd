/*
 * Shows a Settings object in a property grid titled with its Caption, where the user can store it
 * as default, reset it, or close. Set and Reset keep the window open and call the grid's Update
 * after changing the object, while Save stores the default and closes. Escape closes without
 * storing anything, and Enter acts as Save.
 */
using System.Windows;
using System.Windows.Input;
using SyveFen;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class SettingsWindow2 : StyledWindow
    {
        private Settings settings;

        public SettingsWindow2(Settings settings)
        {
            this.InitializeComponent();
            this.settings = settings;
            base.Title = this.settings.Caption;
            // A title containing the first looked-up string hides only the set button. One
            // containing the second hides both set and reset.
            if (base.Title.IndexOf(ResourceStrings.LookupString(-1879483838)) != -1)
            {
                this.setDefaultButton.Visibility = Visibility.Hidden;
            }
            if (base.Title.IndexOf(ResourceStrings.LookupString(-1879457667)) != -1)
            {
                this.setDefaultButton.Visibility = Visibility.Hidden;
                this.resetDefaultButton.Visibility = Visibility.Hidden;
            }
            this.settingsGrid.SelectedObject = settings;
        }

        private void SetDefaultButton_Click(object sender, RoutedEventArgs args)
        {
            this.settings.SetAsDefault();
            this.settingsGrid.Update();
        }

        private void SaveDefaultButton_Click(object sender, RoutedEventArgs args)
        {
            this.settings.SetAsDefault();
            base.Close();
        }

        private void ResetDefaultButton_Click(object sender, RoutedEventArgs args)
        {
            this.settings.ResetDefault();
            this.settingsGrid.Update();
        }

        private void Window_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Escape)
            {
                base.Close();
            }
            if (args.Key == Key.Return)
            {
                // Passing null is harmless because SaveDefaultButton_Click never reads its
                // arguments.
                this.SaveDefaultButton_Click(sender, null);
            }
        }
    }
}
