/*
 * Collects a login, password and host, prefilling them from the passed parameters when editing,
 * and on OK hands the result to the owning ConnectionsWindow's SaveConnection and closes.
 */
namespace ChartWindows
{
	public sealed partial class SBEConnectionWindow : OBVENO.View.StyledWindow
	{
		public SBEConnectionWindow(SyveFen.ConnectionWindows.SBEConnectionParams connectionParams, bool isNewConnection)
		{
			this._isNewConnection = isNewConnection;
			this._connectionParams = connectionParams;
			this.InitializeComponent();
			// The controls exist only after InitializeComponent, so prefilling has to follow it; a
			// new connection starts with empty fields.
			if (!isNewConnection)
			{
				this.LoginTextBox.Text = connectionParams.Login;
				this.PasswordBox.Password = connectionParams.Password;
				this.HostTextBox.Text = connectionParams.Host;
			}
		}

		private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.Close();
		}

		private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Owner must be a ConnectionsWindow: any other owner type throws InvalidCastException
			// here.
			ConnectionsWindow display = (ConnectionsWindow)base.Owner;
			if (this._isNewConnection)
			{
				display.SaveConnection(new SyveFen.ConnectionWindows.SBEConnectionParams
				{
					Login = this.LoginTextBox.Text,
					Password = this.PasswordBox.Password,
					Host = this.HostTextBox.Text
				}, this._isNewConnection);
			}
			else
			{
				// The caller's own parameters object is changed in place before it is passed back.
				this._connectionParams.Login = this.LoginTextBox.Text;
				this._connectionParams.Password = this.PasswordBox.Password;
				this._connectionParams.Host = this.HostTextBox.Text;
				display.SaveConnection(this._connectionParams, this._isNewConnection);
			}
			base.Close();
		}

		private readonly bool _isNewConnection = true;

		private readonly SyveFen.ConnectionWindows.SBEConnectionParams _connectionParams;
	}
}
