/*
 * Asks whether to save a demo connection and hands the answer to the owning connections window.
 * Button 1 saves, and button 2 closes without saving.
 */
using System.Windows;
using SyveFen.ConnectionWindows;

namespace ChartWindows
{
    public sealed partial class ConnectionChoiceWindow 
    {
        private readonly bool _isNew = true;
        private readonly DemoParams _param;

        public ConnectionChoiceWindow(DemoParams param, bool isNew)
        {
            _isNew = isNew;
            _param = param;

            InitializeComponent();
        }

        private void OnButton1Click(object sender, RoutedEventArgs e)
        {
            // Owner must be a ConnectionsWindow; otherwise the cast or the call throws.
            var owner = (ConnectionsWindow)Owner;
            // A new connection gets a fresh DemoParams and ignores the passed one.
            owner.SaveConnection
                (
                    _isNew ? new DemoParams() : _param, _isNew
                );

            Close();
        }

        private void OnButton2Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
