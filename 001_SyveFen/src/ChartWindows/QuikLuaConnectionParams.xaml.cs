/*
 * Dialog for entering or editing the fields of a QuikLuaConnectionParams: login, password,
 * executable path, host, port and log level. For an existing connection the controls are filled
 * from it, and on confirm that same object is updated in place. For a new one a fresh object is
 * built. Either way the result goes to SaveConnection on the owning window, so the owner must be a
 * ConnectionsWindow.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using OBVENO.Common;
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using SyveFen;

namespace ChartWindows
{
    public sealed partial class QuikLuaConnectionWindow : OBVENO.View.StyledWindow
    {
        private readonly QuikLuaConnectionParams _QuikLuaConnectionParams;
        private readonly bool _NewConnection;

        public QuikLuaConnectionWindow(QuikLuaConnectionParams connection, bool newconnection)
        {
            _QuikLuaConnectionParams = connection;
            _NewConnection = newconnection;
            InitializeComponent();
            if (!newconnection)
            {
                // The combo box index and the LoggingLevel value convert one to one, so the items
                // must follow the enum's numeric order starting at zero.
                LogLevelComboBox.SelectedIndex = (int)connection.LogLevel;
                LoginTextBox.Text = connection.Login;
                PasswordBox.Password = connection.Password;
                PathTextBox.Text = connection.Path;
                HostTextBox.Text = connection.Host;
                PortUpDown.Value = connection.Port;
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Owner must be a ConnectionsWindow, or the cast or the later SaveConnection call
            // fails.
            ConnectionsWindow _WindowMainWindow = (ConnectionsWindow)Owner;
            if (_NewConnection)
            {
                _WindowMainWindow.SaveConnection(new QuikLuaConnectionParams()
                {
                    Login = this.LoginTextBox.Text,
                    Password = PasswordBox.Password,
                    Path = PathTextBox.Text,
                    Host = HostTextBox.Text,
                    Port = PortUpDown.Value ?? 0,
                    LogLevel = (LoggingLevel)LogLevelComboBox.SelectedIndex
                }, _NewConnection);
            }
            else
            {
                // Updating the passed object in place lets SaveConnection merely refresh the list
                // view, because the list already holds this instance.
                _QuikLuaConnectionParams.Login = this.LoginTextBox.Text;
                _QuikLuaConnectionParams.Password = PasswordBox.Password;
                _QuikLuaConnectionParams.Path = PathTextBox.Text;
                _QuikLuaConnectionParams.Host = HostTextBox.Text;
                // An empty port box, where Value is null, is stored as port 0.
                _QuikLuaConnectionParams.Port = PortUpDown.Value ?? 0;
                _QuikLuaConnectionParams.LogLevel = (LoggingLevel)LogLevelComboBox.SelectedIndex;
                _WindowMainWindow.SaveConnection(_QuikLuaConnectionParams, _NewConnection);
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenSelect(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "qlua.exe";
            openFileDialog.Filter = "qlua.exe(*.exe)|*.exe";
            var openFilesResult = openFileDialog.ShowDialog();
            // Returns unless the dialog result was true, so cancelling leaves the path text
            // unchanged.
            if (!openFilesResult.GetValueOrDefault() || openFilesResult == null)
                return;
            PathTextBox.Text = openFileDialog.FileName;
        }
    }
}
