/*
 * Runs the login screen: it restores saved credentials and the server choice, connects a data feed
 * client in the background, and opens the main window once the connection succeeds and instruments
 * arrive. Window_Loaded fills the server and account lists from ServerNames, from saved settings
 * and from file names in the data folder. Connect_Click builds the feed and market data clients,
 * subscribes to their callbacks and queues the connect call on the thread pool. The callbacks set
 * isConnected and instrumentsReceived, and TryOpenMainWindow checks both under a lock so that
 * OpenMainWindow is queued only once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using SyveFen;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
	public sealed partial class LoginWindow : StyledWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets the window as its own DataContext so bindings can reach ConnectionState. Makes this
		/// window the application's main window with OnMainWindowClose, so closing it before login
		/// ends the app. Any startup exception is logged, not rethrown, and the window still opens.
		/// </summary>
		public LoginWindow()
		{
			base.DataContext = this;
			try
			{
				this.InitializeComponent();
				Application application = Application.Current;
				application.MainWindow = this;
				application.ShutdownMode = ShutdownMode.OnMainWindowClose;
				TradingApplication.ApplyUserTheme(this);
			}
			catch (Exception ex)
			{
				global::OBVENO.Common.Logging.Logger.LogDebug(ResourceStrings.LookupString(-1879505660), new object[]
				{
					ex
				});
			}
		}

		public string ConnectionState
		{
			get
			{
				return this.connectionState;
			}
			set
			{
				// Raises PropertyChanged before changing the grid's visibility. An empty string
				// hides the status grid; any other value, null included, shows it.
				this.connectionState = value;
				this.RaisePropertyChanged(ResourceStrings.LookupString(-1879505770));
				this.StatusGrid.Visibility = ((this.connectionState == string.Empty) ? Visibility.Collapsed : Visibility.Visible);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			bool isDefaultAccount = false;
			bool isDefaultFolder = false;
			string accountName;
			// The combo box holds display names, the dictionary values, in the dictionary's
			// enumeration order; the keys are what goes in ServerTextBox.
			foreach (KeyValuePair<string, string> keyValuePair in LoginWindow.ServerNames)
			{
				this.ServerComboBox.Items.Add(keyValuePair.Value);
			}
			this.ServerComboBox.SelectedIndex = 0;
			try
			{
				// The saved login is read as at least four ';'-separated fields: login, password,
				// server key, account. Fewer fields, a failed load or a bad Remember value throw
				// into the catch below, which takes the default-folder path.
				string[] array = SettingsStorage.Load(ResourceStrings.LookupString(-1879459273)).Split(new char[]
				{
					';'
				});
				string text = SettingsStorage.Load(ResourceStrings.LookupString(-1879475745));
				if (text != string.Empty)
				{
					this.RememberCheckBox.IsChecked = new bool?(Convert.ToBoolean(text));
				}
				// Saves the Remember flag straight back, so a missing value is stored as the
				// checkbox's current state.
				SettingsStorage.Save(ResourceStrings.LookupString(-1879475745), this.RememberCheckBox.IsChecked.ToString());
				this.LoginTextBox.Text = array[0];
				this.PasswordBox.Password = array[1];
				string text2 = array[2];
				if (text2 == ResourceStrings.LookupString(-1879505792))
				{
					text2 = ResourceStrings.LookupString(-1879505722);
				}
				if (text2 == ResourceStrings.LookupString(-1879505795))
				{
					text2 = ResourceStrings.LookupString(-1879505814);
				}
				if (text2 == ResourceStrings.LookupString(-1879505850))
				{
					text2 = ResourceStrings.LookupString(-1879455809);
				}
				if (text2 == ResourceStrings.LookupString(-1879505814))
				{
					text2 = ResourceStrings.LookupString(-1879505671);
				}
				this.ServerComboBox.SelectedIndex = 0;
				// A known key selects its display name. Any other text selects the fourth entry,
				// the one that makes the address box editable.
				this.ServerComboBox.SelectedItem = (LoginWindow.ServerNames.ContainsKey(text2) ? LoginWindow.ServerNames[text2] : LoginWindow.ServerNames[ResourceStrings.LookupString(-1879455843)]);
				// Set after the selection, whose handler fills in the chosen entry's default address.
				this.ServerTextBox.Text = text2;
				// A special account marker in the fourth field sets isDefaultAccount and copies
				// one stored setting into another before picking the default account name.
				if (array[3] == ResourceStrings.LookupString(-1879451629))
				{
					isDefaultAccount = true;
					string text3 = SettingsStorage.Load(ResourceStrings.LookupString(-1879505871), string.Empty);
					SettingsStorage.Save(ResourceStrings.LookupString(-1879505875), ResourceStrings.LookupString(-1879460791), text3);
					accountName = ResourceStrings.LookupString(-1879459228);
				}
				else
				{
					accountName = array[3];
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
				// isDefaultFolder makes the account selection below prefer the fallback account
				// name, and the data path is stored as a setting.
				isDefaultFolder = true;
				string defaultDataFolder = SettingsStorage.GetDataPath();
				SettingsStorage.Save(ResourceStrings.LookupString(-1879505917), ResourceStrings.LookupString(-1879460791), defaultDataFolder);
				accountName = ResourceStrings.LookupString(-1879504903);
			}
			object[] serverInfo = SettingsStorage.GetServerInfo();
			// serverInfo[1] is cast to bool. When true, the form is disabled and a modal details
			// dialog is shown.
			if ((bool)serverInfo[1])
			{
				this.RootGrid.IsEnabled = false;
				new DetailsWindow(ResourceStrings.LookupString(-1879504942), ResourceStrings.LookupString(-1879505131), ResourceStrings.LookupString(-1879505260), string.Empty, string.Empty).ShowDialog();
			}
			// The integer in serverInfo[0] is divided by 100. For example, 250 gives 2.5, and the
			// update window opens only when that value is nonzero and greater than the refresh
			// interval plus a small tolerance.
			double num2 = (double)((int)serverInfo[0]) / 100.0;
			if (Math.Abs(num2) > 1E-05 && num2 > AppSession.GetRefreshInterval() + 1E-07)
			{
				new UpdateDownloadWindow
				{
					Owner = this
				}.Show();
			}
			try
			{
				string folder = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879460791));
				// Account names are the file names, without extension, in the data folder. The
				// special default name is added first and the rest follow in GetFiles order.
				List<string> list = Directory.GetFiles(folder).Select(new Func<string, string>(System.IO.Path.GetFileNameWithoutExtension)).ToList<string>();
				if (list.Contains(ResourceStrings.LookupString(-1879459228)))
				{
					this.AccountComboBox.Items.Add(ResourceStrings.LookupString(-1879459228));
				}
				foreach (string text4 in list)
				{
					if (!(text4 == ResourceStrings.LookupString(-1879459228)))
					{
						this.AccountComboBox.Items.Add(text4);
					}
				}
				if (this.AccountComboBox.Items.Count != 0)
				{
					this.AccountComboBox.SelectedIndex = 0;
				}
				// Selection priority: first the default account when the saved login named it,
				// then the fallback name after a load failure, then the saved account name.
				// Otherwise the first item stays selected.
				if (isDefaultAccount && this.AccountComboBox.Items.Contains(ResourceStrings.LookupString(-1879505266)))
				{
					this.AccountComboBox.SelectedItem = ResourceStrings.LookupString(-1879459228);
				}
				else if (isDefaultFolder && this.AccountComboBox.Items.Contains(ResourceStrings.LookupString(-1879504903)))
				{
					this.AccountComboBox.SelectedItem = ResourceStrings.LookupString(-1879504903);
				}
				else if (this.AccountComboBox.Items.Contains(accountName))
				{
					this.AccountComboBox.SelectedItem = accountName;
				}
			}
			catch (Exception ex2)
			{
				global::OBVENO.Common.Logging.Logger.LogDebug(ResourceStrings.LookupString(-1879505305), new object[]
				{
					ex2
				});
			}
		}

		private void Connect_Click(object sender, RoutedEventArgs e)
		{
			// Disables the form so that Enter (see Window_KeyDown) cannot start a second attempt.
			// Each failure path re-enables it.
			this.RootGrid.IsEnabled = false;
			this.ConnectionState = ResourceStrings.LookupString(-1879456270);
			try
			{
				// The server URL is set before the address is parsed, so it is already stored if
				// parsing fails.
				AppSession.SetServerUrl(LoginWindow.ServerNames.ContainsKey(this.ServerTextBox.Text) ? LoginWindow.ServerNames[this.ServerTextBox.Text] : this.ServerTextBox.Text);
				AppSession.Login = this.LoginTextBox.Text.Trim();
				AppSession.Password = this.PasswordBox.Password.Trim();
				AppSession.SetLicenseKey(this.ServerTextBox.Text);
				// IPAddress.Parse throws FormatException when ServerTextBox does not hold an IP
				// address. The handler below reports this and re-enables the form.
				this.feedClient = new DataFeedClient(IPAddress.Parse(this.ServerTextBox.Text));
				this.marketDataClient = new MarketDataClient
				{
					ServerAddress = IPAddress.Parse(this.ServerTextBox.Text)
				};
				// Callbacks are subscribed before ConnectInBackground is queued, so no result or
				// instrument event can come before its handler is attached.
				this.feedClient.SubscribeConnectionResult(new Action<ConnectionResult>(this.OnConnectionResult));
				this.feedClient.SubscribeInstrumentsUpdated(new Action<List<Instrument2>>(this.OnInstrumentsReceived));
				this.feedClient.SubscribeInstrumentAdded(new Action<Instrument2>(this.OnInstrumentAdded));
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConnectInBackground));
			}
			catch (FormatException)
			{
				WPFMessageBox.Show(this, ResourceStrings.LookupString(-1879505319), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
				this.ConnectionState = ResourceStrings.LookupString(-1879505319);
				this.RootGrid.IsEnabled = true;
			}
		}

		private void OnInstrumentsReceived(List<Instrument2> instruments)
		{
			// Only sets the flag; TryOpenMainWindow opens the main window once isConnected is also
			// true.
			this.instrumentsReceived = true;
			this.TryOpenMainWindow();
		}

		private void OnConnectionResult(ConnectionResult result)
		{
			// The result is passed to the UI thread through a helper object, because HandleResult
			// touches controls.
			LoginWindow.ConnectionResultHandler handler = new LoginWindow.ConnectionResultHandler();
			handler.Result = result;
			handler.Window = this;
			Extensions.GuiAsync(base.Dispatcher, new Action(handler.HandleResult));
		}

		private void TryOpenMainWindow()
		{
			object syncRoot = LoginWindow.SyncRoot;
			// SyncRoot is static, so the lock is shared by every LoginWindow instance. The
			// activation flag comes from the password prefix and is set again on every call.
			lock (syncRoot)
			{
				AppSession.SetActivated(AppSession.Password.StartsWith(ResourceStrings.LookupString(-1879505360)) || AppSession.Password.StartsWith(ResourceStrings.LookupString(-1879505373)));
				if (this.isConnected)
				{
					if (this.instrumentsReceived)
					{
						if (!this.mainWindowOpened)
						{
							// The flag is set inside the lock, so a second caller that gets
							// through both checks still cannot queue OpenMainWindow twice.
							this.mainWindowOpened = true;
							Extensions.GuiAsync(base.Dispatcher, delegate
							{
								// The status text is handed to the dispatcher before
								// OpenMainWindow.
								this.ConnectionState = ResourceStrings.LookupString(-1879504524);
							});
							Thread.Sleep(10);
							Extensions.GuiAsync(base.Dispatcher, new Action(this.OpenMainWindow));
						}
					}
				}
			}
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				base.Close();
			}
			// Enter stands for the Connect button, so it connects only while the form is enabled,
			// not while an attempt is in progress.
			if (e.Key == Key.Return && this.RootGrid.IsEnabled)
			{
				// Passes null event args, which Connect_Click never reads.
				this.Connect_Click(sender, null);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[MethodId]
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void ServerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The address box starts hidden and read-only and is shown only for the entry whose
			// display name is the fourth ServerNames value.
			this.ServerTextBox.IsEnabled = false;
			this.ServerTextBox.Visibility = Visibility.Collapsed;
			string selectedName = (string)this.ServerComboBox.SelectedItem;
			if (selectedName != ResourceStrings.LookupString(-1879458388))
			{
				foreach (KeyValuePair<string, string> keyValuePair in LoginWindow.ServerNames)
				{
					// The loop puts the key of a matching display name into the address box; if
					// several entries share a display name, the last one wins.
					if (keyValuePair.Value == selectedName)
					{
						this.ServerTextBox.Text = keyValuePair.Key;
					}
				}
				return;
			}
			// The custom entry puts its own key in the box as editable starting text.
			this.ServerTextBox.Text = ResourceStrings.LookupString(-1879455843);
			this.ServerTextBox.IsEnabled = true;
			this.ServerTextBox.Visibility = Visibility.Visible;
		}

		private void OnInstrumentAdded(Instrument2 instrument)
		{
			// Each added instrument shows its name in the status line through the dispatcher.
			LoginWindow.SessionStatusUpdater updater = new LoginWindow.SessionStatusUpdater();
			updater.Session = instrument;
			updater.Owner = this;
			Extensions.GuiAsync(base.Dispatcher, new Action(updater.UpdateStatus));
		}

		/// <summary>
		/// Runs on a thread-pool thread. Only exceptions from Connect are handled here; connection
		/// results come back through OnConnectionResult.
		/// </summary>
		private void ConnectInBackground(object state)
		{
			try
			{
				this.feedClient.Connect(AppSession.Login, AppSession.Password);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, string.Empty, ex);
				Extensions.GuiAsync(base.Dispatcher, delegate
				{
					WPFMessageBox.Show(this, ResourceStrings.LookupString(-1879504413), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
					this.ConnectionState = ResourceStrings.LookupString(-1879504493);
					this.RootGrid.IsEnabled = true;
				});
			}
		}

		private void OpenMainWindow()
		{
			this.mainWindowOpened = true;
			string accountName = string.Empty;
			// Index 0 is the default account and is passed on as an empty name; so is no selection
			// at all.
			if (this.AccountComboBox.SelectedIndex > 0)
			{
				accountName = this.AccountComboBox.Text;
			}
			AppSession.SetOffline(SettingsStorage.IsOfflineLogin(this.LoginTextBox.Text));
			// Live accounts are always marked ready; for other account types the stored readiness
			// is used.
			if (AppSession.AccountType == AccountType.Live)
			{
				AppSession.SetReady(true);
			}
			else
			{
				AppSession.SetReady(SettingsStorage.IsReady());
			}
			MainWindow timeWindow = new MainWindow(this.feedClient, accountName, this.marketDataClient);
			timeWindow.Show();
			Application application = Application.Current;
			// The new window becomes MainWindow before this window closes, so the
			// OnMainWindowClose shutdown set in the constructor does not end the app.
			application.MainWindow = timeWindow;
			application.ShutdownMode = ShutdownMode.OnMainWindowClose;
			try
			{
				// The saved account field holds a fixed default string when the first account is
				// selected.
				string text = ResourceStrings.LookupString(-1879504554);
				if (this.AccountComboBox.SelectedIndex != 0)
				{
					text = this.AccountComboBox.Text;
				}
				// Credentials are saved only when Remember is checked, in the four-field format
				// that Window_Loaded splits. The Remember flag itself is always saved.
				if (this.RememberCheckBox.IsChecked.GetValueOrDefault())
				{
					string value = string.Format(ResourceStrings.LookupString(-1879459235), new object[]
					{
						this.LoginTextBox.Text,
						this.PasswordBox.Password,
						this.ServerTextBox.Text,
						text
					});
					SettingsStorage.Save(ResourceStrings.LookupString(-1879459273), value);
				}
				SettingsStorage.Save(ResourceStrings.LookupString(-1879475745), this.RememberCheckBox.IsChecked.ToString());
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			}
			base.Close();
			try
			{
				// Unsubscribing happens after Close, and any failure here is only logged.
				this.feedClient.UnsubscribeConnectionResult(new Action<ConnectionResult>(this.OnConnectionResult));
			}
			catch (Exception ex2)
			{
				LoggerHelper.LogDebug(this, ex2.Message, new object[0]);
			}
			this.RootGrid.IsEnabled = true;
		}

		private string connectionState;

		private DataFeedClient feedClient;

		private MarketDataClient marketDataClient;

		/// <summary>
		/// Maps the server key used in ServerTextBox and saved settings to the combo box display
		/// name. The fourth pair is the editable, custom-address entry and also the fallback for
		/// unknown keys.
		/// </summary>
		public static Dictionary<string, string> ServerNames = new Dictionary<string, string>
		{
			{
				ResourceStrings.LookupString(-1879505671),
				ResourceStrings.LookupString(-1879505708)
			},
			{
				ResourceStrings.LookupString(-1879505722),
				ResourceStrings.LookupString(-1879505742)
			},
			{
				ResourceStrings.LookupString(-1879455809),
				ResourceStrings.LookupString(-1879505756)
			},
			{
				ResourceStrings.LookupString(-1879455843),
				ResourceStrings.LookupString(-1879458388)
			}
		};

		private static readonly object SyncRoot = new object();

		private bool mainWindowOpened;

		private bool isConnected;

		private bool instrumentsReceived;

		/// <summary>
		/// Ensures marketDataClient.Start runs at most once per window, even if several successful
		/// results arrive.
		/// </summary>
		private bool startMarketData = true;

		/// <summary>
		/// Limits the demo account message box to one showing per window.
		/// </summary>
		private bool showDemoMessage = true;

		private sealed class SessionStatusUpdater
		{
			public Instrument2 Session;

			public LoginWindow Owner;

			public void UpdateStatus()
			{
				this.Owner.ConnectionState = string.Format(ResourceStrings.LookupString(-1879506306), this.Session.Name);
			}
		}

		private sealed class ConnectionResultHandler
		{
			public LoginWindow Window;

			public ConnectionResult Result;

			/// <summary>
			/// Every result other than Connected re-enables the form, DublicatedDemo included, even
			/// though that result still continues as a successful connection.
			/// </summary>
			public void HandleResult()
			{
				if (this.Result != ConnectionResult.Connected)
				{
					this.Window.RootGrid.IsEnabled = true;
				}
				if (this.Result == ConnectionResult.Connected || this.Result == ConnectionResult.DublicatedDemo)
				{
					if (this.Result == ConnectionResult.DublicatedDemo)
					{
						// A duplicated demo sets auto-connect and shows the demo message only for
						// Demo accounts, and only once.
						this.Window.ConnectionState = ResourceStrings.LookupString(-1879506345);
						AppSession.SetAutoConnect(true);
						if (this.Window.showDemoMessage)
						{
							this.Window.showDemoMessage = false;
							if (AppSession.AccountType == AccountType.Demo)
							{
								WPFMessageBox.Show(this.Window, SyveFen.Properties.Resources.DemoAccountMessage(), SyveFen.Properties.Resources.DemoAccountCaption(), MessageBoxButton.OK);
							}
						}
					}
					else
					{
						this.Window.ConnectionState = ResourceStrings.LookupString(-1879453885);
					}
					if (this.Window.startMarketData)
					{
						this.Window.marketDataClient.Start();
						this.Window.startMarketData = false;
					}
					// isConnected is set before TryOpenMainWindow, which still waits for
					// instrumentsReceived.
					this.Window.isConnected = true;
					this.Window.TryOpenMainWindow();
					return;
				}
				string text = ResourceStrings.LookupString(-1879484887);
				// An outdated program shows the details dialog and returns without the error box
				// or a status update.
				if (this.Result == ConnectionResult.ProgramIsOutdated)
				{
					new DetailsWindow(ResourceStrings.LookupString(-1879506367), ResourceStrings.LookupString(-1879505464), ResourceStrings.LookupString(-1879484922), ResourceStrings.LookupString(-1879505542), ResourceStrings.LookupString(-1879505590)).ShowDialog();
					return;
				}
				if (this.Result == ConnectionResult.Disconnected)
				{
					// Disconnected gets its own message text; every other failure uses the generic
					// text set above.
					text = ResourceStrings.LookupString(-1879457724);
				}
				WPFMessageBox.Show(this.Window, text, ResourceStrings.LookupString(-1879505620), MessageBoxButton.OK, MessageBoxImage.Hand);
				this.Window.ConnectionState = text;
			}
		}
	}
}
