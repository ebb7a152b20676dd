/*
 * Modal text prompt: Text reads and writes the input box, and the two buttons close the window
 * with a true or false DialogResult.
 */
using OBVENO.View;
using System.Windows;
using System.Windows.Controls;

namespace ChartWindows
{
    /// <summary>
    /// Interaction logic for TextInputWindow.xaml
    /// </summary>
    public sealed partial class TextInputWindow : StyledWindow
    {
        public string Text { get => InputTextBox.Text; set => InputTextBox.Text = value; }
        public TextInputWindow()
        {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs args)
        {
            // A true result tells the caller of ShowDialog to accept the entered Text.
            DialogResult = true;
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs args)
        {
            DialogResult = false;
            Close();
        }
    }
}
