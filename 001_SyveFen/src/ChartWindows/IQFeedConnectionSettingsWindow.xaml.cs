/*
 * A login dialog that collects an IQFeed login and password and passes them to the owning
 * ConnectionsWindow through SaveConnection. When getCreds is false, the fields are prefilled from
 * the given parameters and that same object is updated in place. When getCreds is true, a new
 * parameters object is built instead. The window's Owner must be a ConnectionsWindow, or the cast
 * in OkButton_Click throws.
 */
using SyveFen.ConnectionWindows;
using OBVENO.View;
using System.Windows;

namespace ChartWindows
{
	public sealed partial class IQFeedLoginWindow : StyledWindow
	{
		public IQFeedLoginWindow(IQFeedConnectionParams connectionParameters, bool getCreds)
		{
			this.getCreds = getCreds;
			connectionParams = connectionParameters;
			InitializeComponent();
			// The fields are prefilled only for an existing connection. In credential-gathering
			// mode they start blank.
			if (!getCreds)
			{
				loginTextBox.Text = connectionParameters.Login;
				passwordBox.Password = connectionParameters.Password;
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			ConnectionsWindow connectionsWindow = (ConnectionsWindow)this.Owner;
			if (this.getCreds)
			{
				connectionsWindow.SaveConnection(new IQFeedConnectionParams
				{
					Login = this.loginTextBox.Text,
					Password = this.passwordBox.Password
				}, this.getCreds);
			}
			else
			{
				this.connectionParams.Login = this.loginTextBox.Text;
				this.connectionParams.Password = this.passwordBox.Password;
				connectionsWindow.SaveConnection(this.connectionParams, this.getCreds);
			}
			base.Close();
		}

		private IQFeedConnectionParams connectionParams;

		private bool getCreds = true;
	}
}
