using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;
using SyveFen.ConnectionWindows;
using SyveFen.Properties;
using ChartWindows;
using System.Text.RegularExpressions;

namespace ChartWindows
{
	public sealed class CQGConnectionWindow : StyledWindow, IComponentConnector
	{
		private CQGConnectionParams connectionParams;

		private CQGRequestParam currentRequest;

		private bool isBusy;

		private bool isNew = true;

		internal TabItem LoginTab;

		internal Button CancelButton;

		internal Button ConnectButton;

		internal Grid LoginGrid;

		internal Image LoginLogoImage;

		internal Label LoginLabel;

		internal Label PasswordLabel;

		internal TextBox LoginTextBox;

		internal PasswordBox PasswordBox;

		internal Label ServerLabel;

		internal ComboBox HostComboBox;

		internal ComboBox LogLevelComboBox;

		internal TabItem RegisterTab;

		internal Button RegisterCancelButton;

		internal Button RegisterButton;

		internal Grid RegisterGrid;

		internal Image RegisterLogoImage;

		internal Label FirstNameLabel;

		internal Label LastNameLabel;

		internal TextBox FirstNameTextBox;

		internal TextBox LastNameTextBox;

		internal Label EmailLabel;

		internal TextBox EmailTextBox;

		internal ProgressBar LoginProgressBar;

		private bool _contentLoaded;

		public CQGConnectionWindow(CQGConnectionParams e, bool g)
		{
			AppSession.GetSoundPlayer().SubscribeOrderResult(OnRegisterResult);
			isNew = g;
			connectionParams = e;
			InitializeComponent();
			if (!g)
			{
				RegisterTab.Visibility = Visibility.Collapsed;
				LoginTextBox.Text = e.Login;
				PasswordBox.Password = e.Password;
				LogLevelComboBox.SelectedIndex = (int)e.LogLevel;
				foreach (object item in HostComboBox.Items)
				{
					if ((string)((ComboBoxItem)item).Tag == e.Host)
					{
						HostComboBox.SelectedItem = item;
					}
				}
			}
			else if (!AppSession.IsReady())
			{
				RegisterTab.Visibility = Visibility.Collapsed;
			}
		}

		private void OnRegisterResult(CQGRequestParam e, CQGResult g)
		{
			var handler = new LoginResultHandler();
			handler.Request = e;
			handler.Result = g;
			handler.Owner = this;
			base.Dispatcher.GuiAsync(handler.HandleResult);
		}

		private void WaitAndClose()
		{
			isBusy = true;
			DateTime now = DateTime.Now;
			while (DateTime.Now < now.AddSeconds(60.0))
			{
				var reporter = new ProgressReporter();
				reporter.Owner = this;
				Thread.Sleep(50);
				reporter.Progress = (DateTime.Now - now).TotalSeconds * 100.0 / 60.0;
				base.Dispatcher.GuiAsync(reporter.UpdateProgress);
			}
			isBusy = false;
			base.Dispatcher.GuiAsync(Close);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs args)
		{
			Close();
		}

		private void ConnectButton_Click(object sender, RoutedEventArgs args)
		{
			ConnectionsWindow connectionsWindow = (ConnectionsWindow)base.Owner;
			if (isNew)
			{
				CQGConnectionParams cQGConnectionParams = new CQGConnectionParams();
				cQGConnectionParams.Login = LoginTextBox.Text;
				cQGConnectionParams.Password = PasswordBox.Password;
				cQGConnectionParams.Host = (string)((ComboBoxItem)HostComboBox.SelectedItem).Tag;
				cQGConnectionParams.LogLevel = (LoggingLevel)LogLevelComboBox.SelectedIndex;
				connectionsWindow.SaveConnection(cQGConnectionParams, isNew);
			}
			else
			{
				connectionParams.Login = LoginTextBox.Text;
				connectionParams.Password = PasswordBox.Password;
				connectionParams.Host = (string)((ComboBoxItem)HostComboBox.SelectedItem).Tag;
				connectionParams.LogLevel = (LoggingLevel)LogLevelComboBox.SelectedIndex;
				connectionsWindow.SaveConnection(connectionParams, isNew);
			}
			Close();
		}

		private void RegisterButton_Click(object sender, RoutedEventArgs args)
		{
			if (FirstNameTextBox.Text == string.Empty || !IsAscii(FirstNameTextBox.Text))
			{
				WPFMessageBox.Show(this, SyveFen.Properties.Resources.mze(), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (LastNameTextBox.Text == string.Empty || !IsAscii(LastNameTextBox.Text))
			{
				WPFMessageBox.Show(this, SyveFen.Properties.Resources.mzf(), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (EmailTextBox.Text == string.Empty)
			{
				WPFMessageBox.Show(this, SyveFen.Properties.Resources.mzd(), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (!IsValidEmail(EmailTextBox.Text))
			{
				WPFMessageBox.Show(this, SyveFen.Properties.Resources.mon(), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			isBusy = true;
			RegisterGrid.IsEnabled = (CancelButton.IsEnabled = (ConnectButton.IsEnabled = (RegisterCancelButton.IsEnabled = (RegisterButton.IsEnabled = false))));
			LoginTab.Visibility = Visibility.Collapsed;
			currentRequest = new CQGRequestParam
			{
				Email = EmailTextBox.Text,
				FirstName = FirstNameTextBox.Text,
				LastName = LastNameTextBox.Text
			};
			AppSession.GetSoundPlayer().SendRequest(currentRequest);
		}

		private static bool IsAscii(string e)
		{
			bool result = true;
			foreach (char c in e.ToCharArray())
			{
				if (Convert.ToInt32(c) > 128)
				{
					result = false;
					break;
				}
			}
			return result;
		}

		public static bool IsValidEmail(string e)
		{
			Match match = Regex.Match(e, ResourceStrings.LookupString(-1879456850), RegexOptions.IgnoreCase);
			return match.Success;
		}

		private void Window_Closing(object sender, CancelEventArgs args)
		{
			if (isBusy)
			{
				args.Cancel = true;
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Application.LoadComponent(this, new Uri(ResourceStrings.LookupString(-1879456921), UriKind.Relative));
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((CQGConnectionWindow)target).Closing += Window_Closing;
				break;
			case 2:
				LoginTab = (TabItem)target;
				break;
			case 3:
				CancelButton = (Button)target;
				CancelButton.Click += CancelButton_Click;
				break;
			case 4:
				ConnectButton = (Button)target;
				ConnectButton.Click += ConnectButton_Click;
				break;
			case 5:
				LoginGrid = (Grid)target;
				break;
			case 6:
				LoginLogoImage = (Image)target;
				break;
			case 7:
				LoginLabel = (Label)target;
				break;
			case 8:
				PasswordLabel = (Label)target;
				break;
			case 9:
				LoginTextBox = (TextBox)target;
				LoginTextBox.KeyDown += delegate
				{
				};
				break;
			case 10:
				PasswordBox = (PasswordBox)target;
				break;
			case 11:
				ServerLabel = (Label)target;
				break;
			case 12:
				HostComboBox = (ComboBox)target;
				break;
			case 13:
				LogLevelComboBox = (ComboBox)target;
				break;
			case 14:
				RegisterTab = (TabItem)target;
				break;
			case 15:
				RegisterCancelButton = (Button)target;
				RegisterCancelButton.Click += delegate
				{
					Close();
				};
				break;
			case 16:
				RegisterButton = (Button)target;
				RegisterButton.Click += RegisterButton_Click;
				break;
			case 17:
				RegisterGrid = (Grid)target;
				break;
			case 18:
				RegisterLogoImage = (Image)target;
				break;
			case 19:
				FirstNameLabel = (Label)target;
				break;
			case 20:
				LastNameLabel = (Label)target;
				break;
			case 21:
				FirstNameTextBox = (TextBox)target;
				break;
			case 22:
				LastNameTextBox = (TextBox)target;
				break;
			case 23:
				EmailLabel = (Label)target;
				break;
			case 24:
				EmailTextBox = (TextBox)target;
				break;
			case 25:
				LoginProgressBar = (ProgressBar)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}

		private sealed class LoginResultHandler
		{
			public CQGConnectionWindow Owner;

			public CQGRequestParam Request;

			public CQGResult Result;

			public void HandleResult()
			{
				if (Request != Owner.currentRequest)
				{
					return;
				}
				if (Result.Message != string.Empty)
				{
					WPFMessageBox.Show(Owner, Result.Message, ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
					Owner.isBusy = false;
					Owner.RegisterGrid.IsEnabled = (Owner.CancelButton.IsEnabled = (Owner.ConnectButton.IsEnabled = (Owner.RegisterCancelButton.IsEnabled = (Owner.RegisterButton.IsEnabled = true))));
					Owner.LoginTab.Visibility = Visibility.Visible;
				}
				else
				{
					ConnectionsWindow connectionsWindow = (ConnectionsWindow)((Window)Owner).Owner;
					Owner.HostComboBox.SelectedIndex = 0;
					CQGConnectionParams cQGConnectionParams = new CQGConnectionParams();
					cQGConnectionParams.Login = Result.Login;
					cQGConnectionParams.Password = Result.Password;
					cQGConnectionParams.Host = (string)((ComboBoxItem)Owner.HostComboBox.SelectedItem).Tag;
					connectionsWindow.SaveConnection(cQGConnectionParams, Owner.isNew);
					Owner.LoginProgressBar.Visibility = Visibility.Visible;
					ThreadPool.QueueUserWorkItem(RunWaitAndClose);
				}
			}

			private void RunWaitAndClose(object e)
			{
				Owner.WaitAndClose();
			}
		}

		private sealed class ProgressReporter
		{
			public double Progress;

			public CQGConnectionWindow Owner;

			public void UpdateProgress()
			{
				Owner.LoginProgressBar.Value = Progress;
			}
		}
	}
}
