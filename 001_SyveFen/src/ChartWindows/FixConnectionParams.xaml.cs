using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SyveFen.ConnectionWindows;
using OBVENO.View;

namespace ChartWindows
{
	public sealed class FixConnectionWindow : StyledWindow, IComponentConnector
	{
		private FixConnectionParams connectionParams;

		internal Button cancelButton;

		internal Button connectButton;

		internal Grid contentGrid;

		internal TextBlock headerText;

		internal Label hostLabel;

		internal Label portLabel;

		internal Label loginLabel;

		internal TextBox hostTextBox;

		internal Xceed.Wpf.Toolkit.IntegerUpDown portUpDown;

		internal TextBox loginTextBox;

		internal PasswordBox passwordBox;

		internal Label passwordLabel;

		internal Label targetExecutorLabel;

		internal TextBox targetExecutorTextBox;

		internal TextBox targetMarketDataTextBox;

		private bool _contentLoaded;

		private bool isNew = true;

		public FixConnectionWindow(FixConnectionParams e, bool g)
		{
			InitializeComponent();
			isNew = g;
			connectionParams = e;
			if (!g)
			{
				hostTextBox.Text = e.Host;
				((Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>)portUpDown).Value = e.Port;
				loginTextBox.Text = e.Login;
				passwordBox.Password = e.Password;
				targetExecutorTextBox.Text = e.TargetExecutor;
				targetMarketDataTextBox.Text = e.TargetMarketData;
			}
		}

		private void OnConnectClick(object sender, RoutedEventArgs args)
		{
			ConnectionsWindow connectionsWindow = (ConnectionsWindow)base.Owner;
			if (!((Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>)portUpDown).Value.HasValue)
			{
				return;
			}
			if (isNew)
			{
				connectionsWindow.SaveConnection(new FixConnectionParams
				{
					Host = hostTextBox.Text,
					Port = ((Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>)portUpDown).Value.Value,
					Login = loginTextBox.Text,
					Password = passwordBox.Password,
					TargetExecutor = targetExecutorTextBox.Text,
					TargetMarketData = targetMarketDataTextBox.Text
				}, isNew);
			}
			else
			{
				connectionParams.Host = hostTextBox.Text;
				connectionParams.Port = ((Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>)portUpDown).Value.Value;
				connectionParams.Login = loginTextBox.Text;
				connectionParams.Password = passwordBox.Password;
				connectionParams.TargetExecutor = targetExecutorTextBox.Text;
				connectionParams.TargetMarketData = targetMarketDataTextBox.Text;
				connectionsWindow.SaveConnection(connectionParams, isNew);
			}
			base.Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs args)
		{
			base.Close();
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879455909), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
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
				headerText = (TextBlock)target;
				break;
			case 5:
				hostLabel = (Label)target;
				break;
			case 6:
				portLabel = (Label)target;
				break;
			case 7:
				loginLabel = (Label)target;
				break;
			case 8:
				hostTextBox = (TextBox)target;
				break;
			case 9:
				portUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
				break;
			case 10:
				loginTextBox = (TextBox)target;
				break;
			case 11:
				passwordBox = (PasswordBox)target;
				break;
			case 12:
				passwordLabel = (Label)target;
				break;
			case 13:
				targetExecutorLabel = (Label)target;
				break;
			case 14:
				targetExecutorTextBox = (TextBox)target;
				break;
			case 15:
				targetMarketDataTextBox = (TextBox)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
