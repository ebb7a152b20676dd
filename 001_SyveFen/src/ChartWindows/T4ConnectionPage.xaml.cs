/*
 * Code-behind for a window that edits connection settings: login, password, firm, app name,
 * licence code, host and log level. When editing, it fills the fields from the given parameters.
 * On Connect it either builds a new parameter object or writes the fields back into the one it was
 * given, hands it to the owning ConnectionsWindow's SaveConnection, then closes.
 */
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using OBVENO.View;
using System.Windows;
using System.Windows.Controls;

namespace ChartWindows
{
	/// <summary>
	/// Interaction logic for T4ConnectionPage.xaml
	/// </summary>
	public sealed partial class T4ConnectionPage
	{
		T4ConnectionParams t4ConnectionParams;
		bool isNewAccount = true;

		public T4ConnectionPage(T4ConnectionParams connParams, bool addNew)
		{
			isNewAccount = addNew;
			t4ConnectionParams = connParams;
			InitializeComponent();
			if (!addNew)
			{
				// Combo item order must match LoggingLevel values, since the index and the enum
				// are cast into each other here and on save.
				this.cbLevel.SelectedIndex = (int)connParams.LogLevel;
				this.loginBox.Text = connParams.Login;
				this.passwordBox.Password = connParams.Password;
				this.firmBox.Text = connParams.Firm;
				this.appNameBox.Text = connParams.AppName;
				this.licCodeBox.Text = connParams.LicCode;
				this.hostBox.Text = connParams.Host;
			}
		}

		private void btnConnect_Click(object sender, RoutedEventArgs e)
		{
			// Owner must be a ConnectionsWindow, or this cast throws before anything is saved.
			var ownerWindow = (ConnectionsWindow)Owner;
			if (isNewAccount)
				ownerWindow.SaveConnection(new T4ConnectionParams
				{
					Login = this.loginBox.Text,
					Password = this.passwordBox.Password,
					AppName = this.appNameBox.Text,
					Firm = this.firmBox.Text,
					LicCode = this.licCodeBox.Text,
					LogLevel = (LoggingLevel)this.cbLevel.SelectedIndex,
					Host = this.hostBox.Text,
				}, isNewAccount);
			else
			{
				// Editing changes the passed-in object in place, so the caller's instance holds
				// the new values even before SaveConnection runs.
				t4ConnectionParams.Login = this.loginBox.Text;
				t4ConnectionParams.Password = this.passwordBox.Password;
				t4ConnectionParams.AppName = this.appNameBox.Text;
				t4ConnectionParams.Firm = this.firmBox.Text;
				t4ConnectionParams.LicCode = this.licCodeBox.Text;
				t4ConnectionParams.Host = this.hostBox.Text;
				t4ConnectionParams.LogLevel = (LoggingLevel)this.cbLevel.SelectedIndex;

				ownerWindow.SaveConnection(t4ConnectionParams, isNewAccount);
			}
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnDebug_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the details panel between Visible and Collapsed and keeps the button caption
			// in step.
			this.detailsPanel.Visibility = this.detailsPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
			this.detailsButton.Content = this.detailsPanel.Visibility == Visibility.Visible ? "Hide Debug" : "Show Debug";
		}
	}
}
