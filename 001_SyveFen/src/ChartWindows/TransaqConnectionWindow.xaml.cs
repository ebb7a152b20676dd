/*
 * Edits the connection parameters for one Transaq connection and hands them to the owning
 * ConnectionsWindow through SaveConnection. The constructor fills the host list and loads any
 * existing values into the controls. Connect either builds a new parameter object or overwrites
 * the source object in place, depending on the creatingNewConnection flag. Change-password opens a
 * child dialog on the source connector, and the constructor only shows its button while that
 * connector is connected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using OBVENO.View;
using TransaqConnector;

namespace ChartWindows
{
  /// <summary>
  /// Interaction logic for TransaqConnectionWindow.xaml
  /// </summary>
  public sealed partial class TransaqConnectionWindow
  {
    private readonly bool _creatingNewConnection;
    private readonly TransaqConnectionParams _sourceConnectionParams;

    public TransaqConnectionWindow
      (TransaqConnectionParams sourceConnectionParams, bool creatingNewConnection)
    {
      this.InitializeComponent();

      _creatingNewConnection = creatingNewConnection;
      _sourceConnectionParams = sourceConnectionParams;

      // The host combo displays Item1, the label, and uses Item2, the host name, as its value.
      HostBox.DisplayMemberPath = nameof(Tuple<string, string, int>.Item1);
      HostBox.SelectedValuePath = nameof(Tuple<string, string, int>.Item2);
      // Picking a host copies that entry's default port (Item3) into the port box.
      HostBox.SelectionChanged += (sender, args) => PortBox.Value = ((Tuple<string, string, int>)HostBox.SelectedItem).Item3;

      HostBox.ItemsSource =
        new[]
        {
          new Tuple<string, string, int>("Moscow", "tr1.finam.ru", 3939),
          new Tuple<string, string, int>("Moscow Demo", "tr1demo.finam.ru", 3900),
          new Tuple<string, string, int>("London, saint Petersburg, Almaty", "tr1demo.finam.ru", 3900)
        };
      if (!creatingNewConnection)
      {
        // Setting the host fires SelectionChanged, which loads the list's default port, so the
        // saved port must be applied afterwards to win.
        HostBox.SelectedValue = sourceConnectionParams.Host;
        PortBox.Value = sourceConnectionParams.Port;
        LoginBox.Text = sourceConnectionParams.Login;

        PasswordBox.Password = sourceConnectionParams.Password;
        LoggingLevelBox.Value = sourceConnectionParams.TransaqLoggingLevel;
        LogLevelBox.SelectedIndex = (int)sourceConnectionParams.LogLevel;
        ConnectionTypeBox.SelectedItem = sourceConnectionParams.ConnectionType;
      }
      else
      {
        ConnectionTypeBox.SelectedIndex = 0;
      }
      // If the saved host matches no entry, index 1 is selected instead, and its SelectionChanged
      // replaces the port loaded above with that entry's port.
      if (HostBox.SelectedItem == null)
      {
        HostBox.SelectedIndex = 1;
      }

      // While connected, the password box shrinks to one column to make room for the
      // change-password button.
      if (sourceConnectionParams.Connector.IsConnected)
      {
        Grid.SetColumnSpan(PasswordBox, 1);
        ConnectorButton.Visibility = Visibility.Visible;
      }
    }

    private void Connect_OnClick(object sender, RoutedEventArgs e)
    {
      // The cast requires the window to have been opened with a ConnectionsWindow as Owner.
      var mainWindow = (ConnectionsWindow)Owner;
      if (_creatingNewConnection)
      {
        // Empty numeric boxes fall back to port 0 and Transaq logging level 2. LogLevel is cast
        // from the combo index, so the combo's items must follow the LoggingLevel enum order.
        var connectionParrams = new TransaqConnectionParams
                                {
                                  Host = (string)HostBox.SelectedValue, 
                                  Port = PortBox.Value ?? 0, 
                                  Login = LoginBox.Text, 
                                  Password = PasswordBox.Password, 
                                  TransaqLoggingLevel = LoggingLevelBox.Value ?? 2, 
                                  LogLevel = (LoggingLevel)LogLevelBox.SelectedIndex, 
                                  ConnectionType = (TransaqConnectionType)ConnectionTypeBox.SelectedItem
                                };
        mainWindow.SaveConnection(connectionParrams, _creatingNewConnection);
      }
      else
      {
        // When editing, the caller's existing parameter object is changed directly rather than
        // replaced.
        _sourceConnectionParams.Host = (string)HostBox.SelectedValue;
        _sourceConnectionParams.Port = PortBox.Value ?? 0;
        _sourceConnectionParams.Login = LoginBox.Text;
        _sourceConnectionParams.Password = PasswordBox.Password;
        _sourceConnectionParams.TransaqLoggingLevel = LoggingLevelBox.Value ?? 2;
        _sourceConnectionParams.LogLevel = (LoggingLevel)LogLevelBox.SelectedIndex;
        _sourceConnectionParams.ConnectionType = (TransaqConnectionType)ConnectionTypeBox.SelectedItem;

        mainWindow.SaveConnection(_sourceConnectionParams, _creatingNewConnection);
      }

      Close();
    }

    private void CancelOnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void ChangePassword_OnClick(object sender, RoutedEventArgs e)
    {
      // Owning the child window keeps it above this window while it is shown modally.
      var window = new ChangePasswordWindow(_sourceConnectionParams.Connector) {Owner = this};
      window.ShowDialog();
    }
  }
}
