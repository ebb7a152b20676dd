using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using OBVENO.OecConnector;
using OBVENO.View;

namespace ChartWindows
{
	public sealed class OecConnectionWindow : StyledWindow, IComponentConnector
	{
		private OECConnectionParams connectionParams;

		internal Button cancelButton;

		internal Button connectButton;

		internal Grid contentGrid;

		internal Image logoImage;

		internal Label titleLabel;

		internal Label loginLabel;

		internal Label passwordLabel;

		internal TextBox loginTextBox;

		internal PasswordBox passwordBox;

		internal ComboBox accountTypeComboBox;

		internal ComboBox logLevelComboBox;

		private bool _contentLoaded;

		private bool isNew = true;

		public OecConnectionWindow(OECConnectionParams e, bool g)
		{
			connectionParams = e;
			isNew = g;
			InitializeComponent();
			if (!g)
			{
				loginTextBox.Text = e.Login;
				passwordBox.Password = e.Password;
				accountTypeComboBox.SelectedIndex = (int)e.AccountType;
				logLevelComboBox.SelectedIndex = (int)e.LogLevel;
			}
		}

		private void OnCancelClick(object sender, RoutedEventArgs args)
		{
			base.Close();
		}

		private void OnConnectClick(object sender, RoutedEventArgs args)
		{
			ConnectionsWindow connectionsWindow = (ConnectionsWindow)base.Owner;
			if (isNew)
			{
				connectionsWindow.SaveConnection(new OECConnectionParams
				{
					Login = loginTextBox.Text,
					Password = passwordBox.Password,
					AccountType = (OecConnector.OecAccountType)accountTypeComboBox.SelectedIndex,
					LogLevel = (LoggingLevel)logLevelComboBox.SelectedIndex
				}, isNew);
			}
			else
			{
				connectionParams.Login = loginTextBox.Text;
				connectionParams.Password = passwordBox.Password;
				connectionParams.AccountType = (OecConnector.OecAccountType)accountTypeComboBox.SelectedIndex;
				connectionParams.LogLevel = (LoggingLevel)logLevelComboBox.SelectedIndex;
				connectionsWindow.SaveConnection(connectionParams, isNew);
			}
			base.Close();
		}

		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879456248), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				cancelButton = (Button)target;
				cancelButton.Click += OnCancelClick;
				break;
			case 2:
				connectButton = (Button)target;
				connectButton.Click += OnConnectClick;
				break;
			case 3:
				contentGrid = (Grid)target;
				break;
			case 4:
				logoImage = (Image)target;
				break;
			case 5:
				titleLabel = (Label)target;
				break;
			case 6:
				loginLabel = (Label)target;
				break;
			case 7:
				passwordLabel = (Label)target;
				break;
			case 8:
				loginTextBox = (TextBox)target;
				break;
			case 9:
				passwordBox = (PasswordBox)target;
				break;
			case 10:
				accountTypeComboBox = (ComboBox)target;
				break;
			case 11:
				logLevelComboBox = (ComboBox)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
