/*
 * Lets the user pick a connection name from a list, then opens that connection's creating window
 * and closes itself. For feeds with trading functions, it first warns in turn about missing server
 * OCO support and missing stop order support. Each warning the user accepts is stored as
 * suppressed under a key made from the connection name plus a suffix, so it is not shown again for
 * that connection. Exceptions during this are only logged at debug level, and the window stays
 * open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OBVENO.Common;
using OBVENO.Common.Logging;
using SyveFen.ConnectionWindows;

// ReSharper disable once CheckNamespace
namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for DownloadChunkDataWindow.xaml
    /// </summary>
    public sealed partial class DownloadChunkDataWindow : Window
    {
        /// <summary>
        /// Maps the names shown in the list to their connection params; a selected name missing
        /// here makes Continue do nothing.
        /// </summary>
        private readonly Dictionary<string, IConnectionParams> _connectionsLookup;
        public DownloadChunkDataWindow(string[] connections, Dictionary<string, IConnectionParams> connectionsLookup)
        {
            _connectionsLookup = connectionsLookup;
            InitializeComponent();

            foreach (var connection in connections)
            {
                ConnectionList.Items.Add(connection);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected this is null, and ContainsKey then throws, which ends in
                // the debug log below.
                var selectedConnection = (string)ConnectionList.SelectedItem;
                if (!_connectionsLookup.ContainsKey(selectedConnection))
                    return;

                var provider = _connectionsLookup[selectedConnection];

                if (provider.DataFeed().IsSupportedTradingFunctions)
                {
                    if (!provider.DataFeed().IsSupportedServerOCO && !DialogSuppressionStore.IsSuppressed(selectedConnection + "action.confirmationoco"))
                    {
                        var argConfirmationOCO = new TextInputDialog(selectedConnection + "action.confirmationoco", string.Format(SyveFen.Properties.Resources.ConnectionUnsupportedOCO, selectedConnection, AppState.AppFolders.AppFolderName));
                        argConfirmationOCO.Owner = this;
                        var dialogResult = argConfirmationOCO.ShowDialog();
                        // Only an explicit false result stops here; any other result marks the
                        // warning as suppressed.
                        if (dialogResult == false)
                            return;
                        DialogSuppressionStore.DontShowAgain(selectedConnection + "action.confirmationoco");
                    }

                    // Checked only after the OCO prompt is accepted or skipped; cancelling either
                    // prompt aborts before anything is opened.
                    if (!provider.DataFeed().IsSupportedStopOrders && !DialogSuppressionStore.IsSuppressed(selectedConnection + "action.brackets"))
                    {
                        var argBrackets = new TextInputDialog(selectedConnection + "action.brackets",
                                                                 SyveFen.Properties.Resources.ConnectionUnsupportedStop);
                        argBrackets.Owner = this;
                        var dialogResult = argBrackets.ShowDialog();
                        if (dialogResult == false)
                            return;
                        DialogSuppressionStore.DontShowAgain(selectedConnection + "action.brackets");
                    }
                }

                // This window's own Owner is passed instead of this window, since this window
                // closes right after.
                _connectionsLookup[selectedConnection].ShowCreatingWindow(Owner, true);

                Close();
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }
    }
}
