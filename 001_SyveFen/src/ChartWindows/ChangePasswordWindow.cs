/*
 * Dialog that passes the old, new and confirmation passwords to the Transaq connector and shows
 * connector errors in a message box.
 */
using System.Windows;
using System.Windows.Controls;
using OBVENO.DataFeedsCore;
using OBVENO.View.WPFMessageBox;
using TransaqConnector;

namespace ChartWindows
{
  public sealed partial class ChangePasswordWindow : OBVENO.View.StyledWindow
  {
	private TransaqConnector.TransaqConnector connector;

	public ChangePasswordWindow(TransaqConnector.TransaqConnector connector)
	{
	  InitializeComponent();
	  this.connector = connector;
	}

	private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  Close();
	}

	private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  // The Error handler is attached only while ChangePassword runs, so only errors raised before
	  // that call returns are shown, and the window stays open either way.
	  connector.Error += Connector_Error;
	  connector.ChangePassword(OldPasswordBox.Password, NewPasswordBox.Password, ConfirmPasswordBox.Password);
	  connector.Error -= Connector_Error;
	}

	private void Connector_Error(System.Exception error)
	{
	  var result = WPFMessageBox.Show(this, error.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
	}
  }
}
