/*
 * Edits one PlazaConnectionParams in a WPF dialog. In edit mode the constructor copies every field
 * into the controls. In new mode only Servers is filled in. On save the handler writes the
 * controls back, either into a fresh object or into the one passed in. It then hands that object
 * to the owning ConnectionsWindow through SaveConnection, along with the same isNew flag, and
 * closes. The Owner must be a ConnectionsWindow, or the cast in the save handler throws.
 */
using System;
using System.Windows;
using OBVENO.View;
using SyveFen.ConnectionWindows;

namespace ChartWindows
{
    public sealed partial class ConnectionSettingsWindow : StyledWindow
    {
		private readonly PlazaConnectionParams _connectionParams;

		/// <summary>
		/// Decides both how the constructor fills the controls and whether save builds a new object
		/// or changes the caller's object.
		/// </summary>
		private readonly bool _isNew;

		public ConnectionSettingsWindow(PlazaConnectionParams connectionParams, bool isNew)
		{
			_connectionParams = connectionParams;
			_isNew = isNew;
			InitializeComponent();
			// In new mode every control except ServersTextBox keeps its default value.
			if (!isNew)
			{
				AppNameTextBox.Text = connectionParams.AppName;
				OnlySystemToggle.IsChecked = connectionParams.OnlySystem;
				// Depth maps to a combo index: 5 gives 0, 20 gives 1, 50 gives 2. Any other value
				// leaves the default selection, so Fortsdepth 10 shows whatever item is
				// preselected.
				if (connectionParams.Fortsdepth == 5)
				{
					DepthComboBox.SelectedIndex = 0;
				}
				if (connectionParams.Fortsdepth == 20)
				{
					DepthComboBox.SelectedIndex = 1;
				}
				if (connectionParams.Fortsdepth == 50)
				{
					DepthComboBox.SelectedIndex = 2;
				}
				UseOrderLogToggle.IsChecked = connectionParams.UseOrderLog;
				IntegratedRouterToggle.IsChecked = connectionParams.IntegratedRouter;
				AddressTextBox.Text = connectionParams.Address;
				// The enum value is used as the combo index, and save casts the index back, so the
				// item order must match the LoggingLevel order.
				LogLevelComboBox.SelectedIndex = (int)connectionParams.LogLevel;
				PasswordBox.Password = connectionParams.Password;
				LoginTextBox.Text = connectionParams.Login;
				RouterPasswordBox.Password = connectionParams.RouterPassword;
				ServersTextBox.Text = connectionParams.Servers;
				UseMicexToggle.IsChecked = connectionParams.UseMicex;
				UseTransactionsToggle.IsChecked = connectionParams.UseTransactions;
			}
			else
			{
				ServersTextBox.Text = connectionParams.Servers;
			}
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OnSaveClick(object sender, RoutedEventArgs e)
		{
			ConnectionsWindow connectionsWindow = (ConnectionsWindow)base.Owner;
			if (_isNew)
			{
				PlazaConnectionParams plazaConnectionParams = new PlazaConnectionParams();
				plazaConnectionParams.Address = AddressTextBox.Text;
				plazaConnectionParams.AppName = AppNameTextBox.Text;
				plazaConnectionParams.IntegratedRouter = IntegratedRouterToggle.IsChecked.Value;
				// Depth is parsed from the combo's shown text, so 20 saves as 20. Text that is not
				// numeric makes Convert.ToInt32 throw before SaveConnection runs. IsChecked.Value
				// also throws if a toggle is indeterminate.
				plazaConnectionParams.Fortsdepth = Convert.ToInt32(DepthComboBox.Text);
				plazaConnectionParams.OnlySystem = OnlySystemToggle.IsChecked.Value;
				plazaConnectionParams.UseOrderLog = UseOrderLogToggle.IsChecked.Value;
				plazaConnectionParams.Password = PasswordBox.Password;
				plazaConnectionParams.Login = LoginTextBox.Text;
				plazaConnectionParams.RouterPassword = RouterPasswordBox.Password;
				plazaConnectionParams.Servers = ServersTextBox.Text;
				plazaConnectionParams.UseMicex = UseMicexToggle.IsChecked.Value;
				plazaConnectionParams.LogLevel = (OBVENO.Common.Logging.LoggingLevel)LogLevelComboBox.SelectedIndex;
				plazaConnectionParams.UseTransactions = UseTransactionsToggle.IsChecked.Value;
				connectionsWindow.SaveConnection(plazaConnectionParams, _isNew);
			}
			else
			{
				// Edit mode changes the caller's object in place, so the caller sees the new
				// values even before SaveConnection runs.
				_connectionParams.Address = AddressTextBox.Text;
				_connectionParams.AppName = AppNameTextBox.Text;
				_connectionParams.IntegratedRouter = IntegratedRouterToggle.IsChecked.Value;
				_connectionParams.Fortsdepth = Convert.ToInt32(DepthComboBox.Text);
				_connectionParams.OnlySystem = OnlySystemToggle.IsChecked.Value;
				_connectionParams.UseOrderLog = UseOrderLogToggle.IsChecked.Value;
				_connectionParams.Password = PasswordBox.Password;
				_connectionParams.Login = LoginTextBox.Text;
				_connectionParams.RouterPassword = RouterPasswordBox.Password;
				_connectionParams.Servers = ServersTextBox.Text;
				_connectionParams.UseMicex = UseMicexToggle.IsChecked.Value;
				_connectionParams.LogLevel = (OBVENO.Common.Logging.LoggingLevel)LogLevelComboBox.SelectedIndex;
				_connectionParams.UseTransactions = UseTransactionsToggle.IsChecked.Value;
				connectionsWindow.SaveConnection(_connectionParams, _isNew);
			}
			// This line is reached only if every conversion above succeeded; otherwise the
			// exception leaves the dialog open.
			Close();
		}
	}
}
