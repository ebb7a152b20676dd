/*
 * Edits one connection's login, password, path and host, then hands the result to the owning
 * ConnectionsWindow. When isConnect is true the window starts empty and builds a new params object
 * on confirm. Otherwise it fills its fields from the given object and writes the edits back into
 * that same instance. In both cases the window closes after SaveConnection returns.
 */
using System.Windows;
using SyveFen.ConnectionWindows;
using OBVENO.View;
using Microsoft.Win32;

namespace ChartWindows
{
    public sealed partial class QuikConnectionWindow : StyledWindow
    {
        #region Fields

        private QuikConnectionParams _quikConnectionParams;
        private bool _connect = true;

        public QuikConnectionWindow(QuikConnectionParams connectionParams, bool isConnect)
        {

            _quikConnectionParams = connectionParams;
            _connect = isConnect;
            InitializeComponent();
            // Only the edit path prefills the fields; in add mode the supplied params are stored
            // but never shown.
            if (isConnect) return;

            LoginBox.Text = connectionParams.Login;
            PasswordInput.Password = connectionParams.Password;
            PathBox.Text = connectionParams.Path;
            HostBox.Text = connectionParams.Host;
        }

        #endregion

        #region Event handlers

        private void OnConnectButtonClick(object sender, RoutedEventArgs e)
        {
            // The cast throws if the window's owner is some other window type, so this dialog must
            // be owned by a ConnectionsWindow.
            var owner = (ConnectionsWindow)Owner;
            if (_connect)
            {
                owner.SaveConnection(new QuikConnectionParams()
                {
                    Login = LoginBox.Text,
                    Password = PasswordInput.Password,
                    Path = PathBox.Text,
                    Host = HostBox.Text
                }, _connect);
            }
            else
            {
                // Edit mode changes the caller's own instance, so anything else holding that
                // object sees the new values even before SaveConnection runs.
                _quikConnectionParams.Login = LoginBox.Text;
                _quikConnectionParams.Password = PasswordInput.Password;
                _quikConnectionParams.Path = PathBox.Text;
                _quikConnectionParams.Host = HostBox.Text;
                owner.SaveConnection(_quikConnectionParams, _connect);
            }

            Close();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
            => Close();

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog()
            {
                DefaultExt = ResourceStrings.LookupString(-1879455568),
                Filter = ResourceStrings.LookupString(-1879455579)
            };

            // ShowDialog returns a nullable bool, and only true (a file was picked) replaces the
            // path; cancelling leaves the typed path unchanged.
            if (dialog.ShowDialog() == true)
            {
                PathBox.Text = dialog.FileName;
            }
        }

        #endregion
    }
}
