using System;
using System.Windows;
using OBVENO.DataFeedsCore;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Describes one market data connection that can be connected, shown in a dialog and chosen as
    /// the data feed source.
    /// </summary>
    public interface IConnectionParams
    {
        /// <summary>
        /// The callback receives the new connection state as a bool once the change is known.
        /// </summary>
        void Connect(Action<bool> connectionChanged);
        void Disconnect(Action<bool> connectionChanged);

        IDataFeedConnector GetDataFeedConnector();
        /// <summary>
        /// Pass true to open the dialog for a new connection, false to edit this one.
        /// </summary>
        void ShowConnectionWindow(Window parent, bool changeConnection);
        string Type { get; }
        string ID { get; }
        bool IsDataFeedSource { get; set; }
        bool ConnectOnStartUp { get; set; }
        string ConnectionState { get; set; }
    }
}
