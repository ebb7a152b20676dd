/*
 * Dialog for entering or editing the login and password of a TT connection. When OK is clicked,
 * the owning ConnectionsWindow receives the connection through SaveConnection, together with the
 * new-or-existing flag. A new entry gets a fresh params object, while an existing one has the
 * object passed to the constructor changed in place.
 */
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using System.Windows;

using ChartWindows;
namespace TimeAndSales.Windows
{
	public sealed partial class TTConnectionWindow : Window
	{
		private TTConnectionParams m_connParams;

		private bool m_new = true;

		public TTConnectionWindow(TTConnectionParams cp, bool isNew)
		{
			m_new = isNew;
			m_connParams = cp;
			InitializeComponent();
			Icon = MainWindow.LoadIconFrame();
			// Fields are prefilled only when editing, so a new entry starts blank.
			if (!isNew)
			{
				LoginTextBox.Text = cp.Login;
				PasswordInput.Password = cp.Password;
			}
		}

		private void _cancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void _okButtonClick(object sender, RoutedEventArgs e)
		{
			// The Owner must be set to a ConnectionsWindow before OK is clicked, or this cast
			// throws.
			var owner = (ConnectionsWindow)Owner;
			if (m_new)
			{
				var connParams = new TTConnectionParams();
				connParams.Login = LoginTextBox.Text;
				connParams.Password = PasswordInput.Password;
				owner.SaveConnection(connParams, m_new);
			}
			else
			{
				m_connParams.Login = LoginTextBox.Text;
				m_connParams.Password = PasswordInput.Password;
				owner.SaveConnection(m_connParams, m_new);
			}
			Close();
		}
	}
}
