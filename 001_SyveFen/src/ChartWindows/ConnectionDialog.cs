/*
 * Dialog for creating or editing a connection's host, port and client ID, which passes the result
 * to the owning ConnectionsWindow through SaveConnection and then closes. In edit mode it prefills
 * the controls from the given parameters and writes changes back into that same object; otherwise
 * it builds a new one. OK expects Owner to be a ConnectionsWindow.
 */
namespace ChartWindows
{
	/// <summary>
	/// Взаимодействие с ConnectionDialog.xaml
	/// </summary>
	public sealed partial class ConnectionDialog : OBVENO.View.StyledWindow
	{
		// Класс для хранения параметров подключения
		private SyveFen.ConnectionWindows.IBConnectionParams connectionParams;
		// Логические поля и флаги
		private bool isNewConnection = true;
		// Конструктор окна
		public ConnectionDialog(SyveFen.ConnectionWindows.IBConnectionParams connectionParams, bool isNewConnection)
		{
			this.isNewConnection = isNewConnection;
			this.connectionParams = connectionParams;
			// Инициализация компонентов окна
			InitializeComponent();
			// Only editing prefills the fields; a new connection keeps the controls' XAML
			// defaults.
			if (!isNewConnection)
			{
				hostTextBox.Text = connectionParams.Host;
				portUpDown.Value = connectionParams.Port;
				clientIdUpDown.Value = connectionParams.ClientID;
			}
		}

		// Методы событий
		private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Закрытие окна
			base.Close();
		}

		private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ConnectionsWindow owner = (ConnectionsWindow)base.Owner;
			// An empty up-down stops here and leaves the dialog open, so nothing is saved.
			if (!portUpDown.Value.HasValue || !clientIdUpDown.Value.HasValue)
			{
				System.Windows.MessageBox.Show(this, "Port and client ID must be specified.");
				return;
			}
			if (isNewConnection)
			{
				SyveFen.ConnectionWindows.IBConnectionParams newParams = new SyveFen.ConnectionWindows.IBConnectionParams();
				newParams.Host = hostTextBox.Text;
				// Value is nullable; empty up-downs are rejected above.
				newParams.Port = portUpDown.Value.Value;
				newParams.ClientID = clientIdUpDown.Value.Value;
				owner.SaveConnection(newParams, isNewConnection);
			}
			else
			{
				// The caller's object is changed in place, so its holders see the edits.
				connectionParams.Host = hostTextBox.Text;
				connectionParams.Port = portUpDown.Value.Value;
				connectionParams.ClientID = clientIdUpDown.Value.Value;
				owner.SaveConnection(connectionParams, isNewConnection);
			}
			// Закрытие окна
			base.Close();
		}
	}
}
