/*
 * A news window bound to the session's market data store that belongs to one named layout and
 * shows itself only while that layout is current. Its position, size, topmost flag and layout name
 * come in through a NewsWindowSetting and go back out through CreateSettings. A null setting keeps
 * the XAML defaults and the default layout name. The ILayoutItem members route to
 * UpdateVisibility, ApplyLayoutName and OpenLayoutInNewWindow, so saving, renaming and applying a
 * layout each end with a check against MainWindow.CurrentLayout.
 */
using System;
using System.Windows;
using SyveFen.View;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class NewsWindow : StyledWindow, ILayoutItem
    {
        private string layoutName = ResourceStrings.LookupString(-1879447386);

        public NewsWindow(NewsWindowSetting settings)
        {
            InitializeComponent();
            DataContext = AppSession.GetMarketDataStore();
            if (settings != null)
            {
                Left = settings.Left;
                Top = settings.Top;
                Width = settings.Width;
                Height = settings.Height;
                Topmost = settings.TopMost;
                // A null name in the settings keeps the value from the field initializer.
                LayoutName = settings.LayoutName ?? LayoutName;
                if (Topmost)
                {
                    topmostMenuItem.IsChecked = true;
                }
            }
            // The window registers itself in MainWindow.Rows on construction and removes itself
            // on Closed, so every instance must be closed to leave the list.
            MainWindow.Rows.Add(this);
        }

        public string LayoutName
        {
            get { return layoutName; }
            set { layoutName = value; }
        }

        public NewsWindowSetting CreateSettings()
        {
            var settings = new NewsWindowSetting();
            settings.Left = Left;
            settings.Top = Top;
            settings.Width = Width;
            settings.Height = Height;
            settings.TopMost = Topmost;
            settings.LayoutName = LayoutName;
            return settings;
        }

        private void NewsWindow_Closed(object sender, EventArgs e)
        {
            if (MainWindow.Rows.Contains(this))
            {
                MainWindow.Rows.Remove(this);
            }
        }

        public void UpdateVisibility()
        {
            // Windows of other layouts are hidden and dropped from the taskbar rather than closed,
            // so they stay in MainWindow.Rows and can be shown again when their layout becomes
            // current.
            if (LayoutName != MainWindow.CurrentLayout)
            {
                ShowInTaskbar = false;
                Hide();
                return;
            }
            ShowInTaskbar = true;
            Show();
        }

        public void ApplyLayoutName(string name)
        {
            LayoutName = name;
            UpdateVisibility();
        }

        public void OpenLayoutInNewWindow(string name)
        {
            // The new window copies this one's geometry and topmost state under the given name.
            // This window then rechecks its own visibility, which hides it unless its layout is
            // the current one.
            var settings = CreateSettings();
            settings.LayoutName = name;
            new NewsWindow(settings).Show();
            UpdateVisibility();
        }

        void ILayoutItem.Save()
        {
            UpdateVisibility();
        }

        void ILayoutItem.RenameLayout(string name)
        {
            ApplyLayoutName(name);
        }

        void ILayoutItem.ApplyLayout(string name)
        {
            OpenLayoutInNewWindow(name);
        }

        private void topmostMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (Topmost)
            {
                Topmost = false;
                topmostMenuItem.IsChecked = false;
                return;
            }
            Topmost = true;
            topmostMenuItem.IsChecked = true;
        }

        private void layoutsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner before ShowDialog keeps the modal picker over this window; the picker
            // calls back into this window through ILayoutItem.RenameLayout.
            var picker = new LayoutPickerWindow(this);
            picker.Owner = this;
            picker.ShowDialog();
        }
    }
}
