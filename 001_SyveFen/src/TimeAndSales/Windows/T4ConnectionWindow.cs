/*
 * Collects T4 connection settings and hands them to the owning ConnectionsWindow through
 * SaveConnection. In add mode the form starts empty, and the connect button builds a new
 * T4ConnectionParams. In edit mode the fields are prefilled from the passed object, which the
 * connect button overwrites in place before passing it back. Cancel closes without touching that
 * object, because values are copied out only on connect.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SyveFen.ConnectionWindows;

using ChartWindows;
namespace TimeAndSales.Windows
{
	public sealed class T4ConnectionWindow : Window, IComponentConnector
	{
		private T4ConnectionParams connectionParams;

		internal Button CancelButton;

		internal Button ConnectButton;

		internal Grid FormGrid;

		internal Image LogoImage;

		internal Label TitleLabel;

		internal Label SubtitleLabel;

		internal TextBox LoginTextBox;

		internal PasswordBox PasswordInput;

		internal Label LoginLabel;

		internal Label PasswordLabel;

		internal Label FirmLabel;

		internal Label AppNameLabel;

		internal TextBox FirmTextBox;

		internal TextBox AppNameTextBox;

		internal TextBox LicCodeTextBox;

		internal TextBox HostTextBox;

		private bool _contentLoaded;

		/// <summary>
		/// True means a new connection is being added; false means connectionParams is being
		/// edited. The constructor always replaces this initial value.
		/// </summary>
		private bool isAdd = true;

		public T4ConnectionWindow(T4ConnectionParams _params, bool isAdd)
		{
			this.isAdd = isAdd;
			connectionParams = _params;
			// Prefilling must come after InitializeComponent, because the text boxes are assigned
			// in Connect while the XAML loads and are null before that.
			InitializeComponent();
			Icon = MainWindow.LoadIconFrame();

			if (!isAdd)
			{
				LoginTextBox.Text = _params.Login;
				PasswordInput.Password = _params.Password;
				FirmTextBox.Text = _params.Firm;
				AppNameTextBox.Text = _params.AppName;
				LicCodeTextBox.Text = _params.LicCode;
				HostTextBox.Text = _params.Host;
			}
		}

		private void ConnectButton_Click(object sender, RoutedEventArgs e)
		{
			// Owner must be set to a ConnectionsWindow. No try block guards this cast or the
			// SaveConnection call, so any failure escapes the click handler.
			var windowAdd = (ConnectionsWindow)Owner;

			if (isAdd)
			{
				windowAdd.SaveConnection(new T4ConnectionParams
				{
					Login = LoginTextBox.Text,
					Password = PasswordInput.Password,
					AppName = AppNameTextBox.Text,
					Firm = FirmTextBox.Text,
					LicCode = LicCodeTextBox.Text,
					Host = HostTextBox.Text
				}, isAdd);
			}
			else
			{
				// Editing changes the caller's object directly, so anything holding the same
				// reference sees the new values even before SaveConnection runs.
				connectionParams.Login = LoginTextBox.Text;
				connectionParams.Password = PasswordInput.Password;
				connectionParams.AppName = AppNameTextBox.Text;
				connectionParams.Firm = FirmTextBox.Text;
				connectionParams.LicCode = LicCodeTextBox.Text;
				connectionParams.Host = HostTextBox.Text;

				windowAdd.SaveConnection(connectionParams, isAdd);
			}

			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.aba(-1745229512), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					CancelButton = (Button)target;
					CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
					return;
				case 2:
					ConnectButton = (Button)target;
					ConnectButton.Click += new RoutedEventHandler(ConnectButton_Click);
					return;
				// Ids 3 to 6 and 9 to 12 only store references to layout and label elements; no
				// handlers are attached to them.
				case 3:
					FormGrid = (Grid)target;
					return;
				case 4:
					LogoImage = (Image)target;
					return;
				case 5:
					TitleLabel = (Label)target;
					return;
				case 6:
					SubtitleLabel = (Label)target;
					return;
				case 7:
					LoginTextBox = (TextBox)target;
					return;
				case 8:
					PasswordInput = (PasswordBox)target;
					return;
				case 9:
					LoginLabel = (Label)target;
					return;
				case 10:
					PasswordLabel = (Label)target;
					return;
				case 11:
					FirmLabel = (Label)target;
					return;
				case 12:
					AppNameLabel = (Label)target;
					return;
				case 13:
					FirmTextBox = (TextBox)target;
					return;
				case 14:
					AppNameTextBox = (TextBox)target;
					return;
				case 15:
					LicCodeTextBox = (TextBox)target;
					return;
				case 16:
					HostTextBox = (TextBox)target;
					return;
			}
			_contentLoaded = true;
		}
	}
}
