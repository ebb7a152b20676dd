using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SyveFen.ConnectionWindows;
using OBVENO.View;

namespace ChartWindows
{
	public sealed class RithmicPlusConnectionWindow : StyledWindow, IComponentConnector
	{
		private RithmicPlusConnectionParams connectionParams;

		internal Button cancelButton;

		internal Button connectButton;

		internal Grid contentGrid;

		internal Image logoImage;

		internal Label titleLabel;

		internal Label serverLabel;

		internal Label passwordLabel;

		internal TextBox loginTextBox;

		internal PasswordBox passwordBox;

		internal ComboBox serverComboBox;

		private bool _contentLoaded;

		private bool isNew = true;

		public RithmicPlusConnectionWindow(RithmicPlusConnectionParams e, bool g)
		{
			isNew = g;
			connectionParams = e;
			InitializeComponent();
			if (!g)
			{
				loginTextBox.Text = e.Login;
				passwordBox.Password = e.Password;
				serverComboBox.SelectedIndex = e.Server;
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
				connectionsWindow.SaveConnection(new RithmicPlusConnectionParams
				{
					Login = loginTextBox.Text,
					Password = passwordBox.Password,
					Server = serverComboBox.SelectedIndex
				}, isNew);
			}
			else
			{
				connectionParams.Login = loginTextBox.Text;
				connectionParams.Password = passwordBox.Password;
				connectionParams.Server = serverComboBox.SelectedIndex;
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
				Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879454941), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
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
				logoImage.MouseUp += delegate
				{
					System.Diagnostics.Process.Start(ResourceStrings.LookupString(-1879454756));
				};
				break;
			case 5:
				titleLabel = (Label)target;
				break;
			case 6:
				serverLabel = (Label)target;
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
				serverComboBox = (ComboBox)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
