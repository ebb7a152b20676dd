/*
 * Shows a small window whose title and message text come from the constructor, using the main
 * window's icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TimeAndSales.Windows;

namespace SyveFen {
public sealed partial class Message : System.Windows.Window {

    public Message(string e, string g) {
        // InitializeComponent must run first so that MessageText exists before its text is set.
        this.InitializeComponent();
        this.Title = e;
        this.MessageText.Text = g;
        this.Icon = (System.Windows.Media.ImageSource)MainWindow.LoadIconFrame();
    }
}
}
