/*
 * Shows a titled message with two buttons, each of which sets DialogResult and closes the window.
 */
namespace ChartWindows {
    using System.Windows;
    using System.Windows.Controls;
    using OBVENO.View;
    
    
    public sealed partial class MessageWindow : OBVENO.View.StyledWindow {

        public MessageWindow(string title, string message) {
            this.InitializeComponent();
            this.MessageText.Text = message;
            this.Title = title;
        }

        private void OnOkButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog, whose return value it becomes.
            this.DialogResult = false;
            this.Close();
        }
        
        private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }
    }
}
