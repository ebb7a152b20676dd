/*
 * A dialog for creating or editing the parameters of a TT connection, with separate credentials
 * and endpoints for orders and prices. When editing an existing entry, the constructor copies the
 * passed parameters into the controls; for a new one, the controls keep their XAML defaults. OK
 * writes the controls either into a fresh TTConnectionParams or into the passed instance in place.
 * It then hands that object to the owning ConnectionsWindow along with the isNew flag and closes.
 * The owner has to be a ConnectionsWindow, because okButton_Click casts it to that type.
 */
using System.Windows;
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class TTSetting : StyledWindow
    {
        private readonly TTConnectionParams connectionParams;
        private readonly bool isNew;

        public TTSetting(TTConnectionParams connectionParams, bool isNew)
        {
            this.isNew = isNew;
            this.connectionParams = connectionParams;
            InitializeComponent();
            if (!isNew)
            {
                loginTextBox.Text = connectionParams.Login;
                passwordBox.Password = connectionParams.Password;
                ordersPasswordBox.Password = connectionParams.OrdersPassword;
                pricePasswordBox.Password = connectionParams.PricePassword;
                ordersHostTextBox.Text = connectionParams.OrdersHost;
                priceHostTextBox.Text = connectionParams.PriceHost;
                ordersSenderCompIdTextBox.Text = connectionParams.OrdersSenderCompID;
                priceSenderCompIdTextBox.Text = connectionParams.PriceSenderCompID;
                ordersTargetCompIdTextBox.Text = connectionParams.OrdersTargetCompID;
                priceTargetCompIdTextBox.Text = connectionParams.PriceTargetCompID;
                accountTextBox.Text = connectionParams.Account;
                // The combo box index is treated as the LoggingLevel's integer value, so the item
                // order in XAML has to follow the enum; okButton_Click casts the index back the
                // same way.
                logLevelComboBox.SelectedIndex = (int)connectionParams.LogLevel;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            var owner = (ConnectionsWindow)Owner;
            // When editing, the caller's object is changed field by field before SaveConnection
            // runs. For a new entry, the passed connectionParams is left untouched.
            var target = isNew ? new TTConnectionParams() : connectionParams;

            target.Login = loginTextBox.Text;
            target.Password = passwordBox.Password;
            target.OrdersPassword = ordersPasswordBox.Password;
            target.OrdersHost = ordersHostTextBox.Text;
            target.OrdersSenderCompID = ordersSenderCompIdTextBox.Text;
            target.OrdersTargetCompID = ordersTargetCompIdTextBox.Text;
            target.PricePassword = pricePasswordBox.Password;
            target.PriceHost = priceHostTextBox.Text;
            target.PriceSenderCompID = priceSenderCompIdTextBox.Text;
            target.PriceTargetCompID = priceTargetCompIdTextBox.Text;
            target.Account = accountTextBox.Text;
            target.LogLevel = (LoggingLevel)logLevelComboBox.SelectedIndex;

            owner.SaveConnection(target, isNew);
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void detailsToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Visible, including Hidden, counts as closed, so the first click
            // expands the panel; the button caption alternates between two resource strings.
            if (detailsPanel.Visibility != Visibility.Visible)
            {
                detailsPanel.Visibility = Visibility.Visible;
                detailsToggleButton.Content = ResourceStrings.LookupString(-1879457765);
                return;
            }

            detailsPanel.Visibility = Visibility.Collapsed;
            detailsToggleButton.Content = ResourceStrings.LookupString(-1879457772);
        }
    }
}
