/*
 * Shows a window of buttons, one per name in MainWindow.layoutNameList, each asking the host
 * window to load that layout. It opens at the stored cursor position and reports its geometry
 * until closed. SetHost must run before any button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyveFen;

namespace TimeAndSales.Windows
{
public sealed partial class PickerWindow : System.Windows.Window {

    private MainWindow host;

    public bool IsBusy;

    /// <summary>
    /// Hides Window.IsLoaded and is set only by the Loaded handler.
    /// </summary>
    public new bool IsLoaded;

    public bool IsClosed;

    public PickerWindow() {
        this.InitializeComponent();
        var loc = SettingsStorage.GetCursorPosition();
        this.Top  = loc.Y;
        this.Left = loc.X;
    }

    #region ADDITIONS
    public LayoutsPanelSettings GetPanelSettings() {
        // Once closed, default settings are returned in place of the window's geometry.
        if (IsClosed)
            return new LayoutsPanelSettings();

        return new LayoutsPanelSettings() {
            Visible = true,
            Left   = this.Left,
            Top    = this.Top,
            Width  = this.Width,
            Height = this.Height
        };
    }

    public void SetHost(MainWindow panel)
        => host = panel; 

    public void RebuildButtons() {
        string name;
        Button btn;
        // Clearing first keeps repeated rebuilds from duplicating buttons.
        this.ButtonPanel.Children.Clear();
        foreach(var keyVal in MainWindow.layoutNameList) {
            name = keyVal;
            var _btn = new Button(); 
            _btn.Content = name;
            _btn.Width  = 100;
            _btn.Height = 25;
            btn = _btn;
            btn.Click += (object sender, RoutedEventArgs args) => {
                try {
                    var layoutName = (string)((Button)sender).Content;
                    // The name comes from the clicked button, and names removed from the list
                    // since the last rebuild are ignored.
                    if(!MainWindow.layoutNameList.Contains(layoutName)) return;
                    host.LoadLayout(layoutName);
                } catch {}
            };
            ButtonPanel.Children.Add(btn);
        }
    }

    private void ione__Loaded(object sender, RoutedEventArgs e) {
        IsLoaded = true;
        this.Icon = MainWindow.LoadIconFrame();
    }

    private void ione__Closed(object sender, EventArgs e) {
        this.IsClosed = true;
    }
    #endregion
}
}
