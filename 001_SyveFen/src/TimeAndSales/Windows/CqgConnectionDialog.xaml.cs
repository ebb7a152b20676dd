/*
 * A WPF dialog with two jobs: saving a login, password and server as a connection, or sending a
 * registration request built from first name, last name and email. In connect mode it builds new
 * parameters. In edit mode it prefills the fields from the passed parameters and hides the server
 * tab. The registration result comes back through the handler subscribed in the constructor. That
 * handler matches it by reference against the stored request. On success it saves a connection
 * built from the returned credentials and closes the dialog.
 */
using System.Windows;
using OBVENO.Common;
using OBVENO.Types;
using SyveFen.ConnectionWindows;
using Res = SyveFen.Properties.Resources;

using ChartWindows;
namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for CqgConnectionDialog.xaml
    /// </summary>
    public sealed partial class CqgConnectionDialog : Window
    {
        private CQGConnectionParams _params;
        private CQGRequestParam _cqgRequest;
        private bool _isConnect = true;

        public CqgConnectionDialog(CQGConnectionParams p, bool isConnect)
        {
            // The handler is subscribed before any controls exist, but its body runs through the
            // window's Dispatcher, so it touches controls only after being queued there.
            AppSession.GetSoundPlayer().SubscribeOrderResult(ClientInfoLoader_DataUpdatedEvent);

            _isConnect = isConnect;
            _params = p;
            InitializeComponent();

            Icon = MainWindow.LoadIconFrame();

            if (!isConnect)
            {
                ServerTabItem.Visibility = Visibility.Collapsed;

                LoginTextBox.Text = p.Login;
                PasswordBox.Password = p.Password;
                // Selects the server whose Tag equals the saved host; if none matches, the default
                // selection stays, and if several match, the last one wins.
                foreach (System.Windows.Controls.ComboBoxItem item in ServerComboBox.Items)
                {
                    if ((string)item.Tag == p.Host)
                    {
                        ServerComboBox.SelectedItem = item;
                    }
                }
            }
        }

        void ClientInfoLoader_DataUpdatedEvent(CQGRequestParam e, CQGResult n)
        {
            this.Dispatcher.GuiAsync(() =>
                {
                    // Matching is by reference, so a result is handled only if it belongs to the
                    // request stored by the last OnOKClick; before any request, _cqgRequest is
                    // null.
                    if (e != _cqgRequest)
                        return;

                    // A non-empty message means failure and is only shown; the dialog stays open.
                    if(n.Message !=string.Empty)
                        OBVENO.View.WPFMessageBox.WPFMessageBox.Show(n.Message, Res.jxt(), MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                    {
                        // Owner must be a ConnectionsWindow, or this cast throws
                        // InvalidCastException.
                        var owner = (ConnectionsWindow)Owner;
                        // Resetting to the first item makes the saved Host the first server's Tag,
                        // whatever was selected before.
                        ServerComboBox.SelectedIndex = 0;
                        // A new parameter object is built even in edit mode, with _isConnect
                        // passed on to the owner.
                        owner.SaveConnection(new CQGConnectionParams
                        {
                            Login = n.Login,
                            Password = n.Password,
                            Host = (string)((System.Windows.Controls.ComboBoxItem)(ServerComboBox.SelectedItem)).Tag
                        }, _isConnect);

                        Close();
                    }
                });
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnConnectClick(object sender, RoutedEventArgs e)
        {
            // Both branches read the selected item's Tag, so a server item must be selected when
            // this runs.
            var owner = (ConnectionsWindow)Owner;
            if (_isConnect)
            {
                owner.SaveConnection(new CQGConnectionParams
                {
                    Login = LoginTextBox.Text,
                    Password = PasswordBox.Password,
                    Host = (string)((System.Windows.Controls.ComboBoxItem)(ServerComboBox.SelectedItem)).Tag
                }, _isConnect);
            }
            else
            {
                // Edit mode writes into the object given to the constructor, so the caller's
                // instance sees the new values before SaveConnection is called.
                _params.Login = LoginTextBox.Text;
                _params.Password = PasswordBox.Password;
                _params.Host = (string)((System.Windows.Controls.ComboBoxItem)(ServerComboBox.SelectedItem)).Tag;
                owner.SaveConnection(_params, _isConnect);
            }
            Close();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure, so each click shows at most one
            // message.
            if (FirstNameTextBox.Text == string.Empty)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(Res.kgu(), Res.jxt(), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (LastNameTextBox.Text == string.Empty)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(Res.kgv(), Res.jxt(), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (EmailTextBox.Text == string.Empty)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(Res.kgt(), Res.jxt(), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if(!IsValidEmail(EmailTextBox.Text))
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(Res.jxj(), Res.jxt(), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Disabling the button before sending keeps a second click from sending another
            // request while this one is pending.
            SubmitButton.IsEnabled = false;
            // The request is kept so the result handler can tell its own response from others.
            _cqgRequest = new CQGRequestParam
            {
                Email = EmailTextBox.Text,
                FirstName = FirstNameTextBox.Text,
                LastName = LastNameTextBox.Text
            };
            AppSession.GetSoundPlayer().SendRequest(_cqgRequest);
        }

        public static bool IsValidEmail(string email)
        {
            var match = System.Text.RegularExpressions.Regex.Match(email, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return match.Success;
        }
    }
}
