namespace TimeAndSales.Windows
{
    using ChartWindows;
    using OBVENO.View;
    using SyveFen;
    using SyveFen.other;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public sealed class ScreenerWindow : Window, IComponentConnector
    {
        public static HotKeysViewModel ViewModel;
        internal ListBox ItemList;
        internal ContentControl DetailsHost;
        internal Button CloseButton;
        internal Button RefreshButton;
        internal Button ReloadButton;
        private bool contentLoaded;

        public ScreenerWindow()
        {
            ViewModel = new HotKeysViewModel();
            this.InitializeComponent();
            base.DataContext = ViewModel;
            base.Icon = MainWindow.LoadIconFrame();
            POINT cursorPosition = SettingsStorage.GetCursorPosition();
            base.Top = (double) cursorPosition.y;
            base.Left = (double) cursorPosition.x;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.aba(-1745256568), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((ScreenerWindow) target).Closed += new EventHandler(this.OnClosed);
                    return;
                case 2:
                    this.ItemList = (ListBox) target;
                    this.ItemList.SelectionChanged += delegate (object sender, SelectionChangedEventArgs args) {
                        if (this.ItemList.SelectedItem == null) { return; }
                        if (this.ItemList.SelectedItem.ToString().Contains(StringTable.aba(-1745266139)))
                        {
                            this.DetailsHost.Content = new GeneralSettingsControl();
                        }
                        if (this.ItemList.SelectedItem.ToString().Contains(StringTable.aba(-1745256457)))
                        {
                            this.DetailsHost.Content = new StatusLabelsControl();
                        }
                    };
                    return;
                    case 3:
                    this.DetailsHost = (ContentControl) target;
                    return;

                    case 4:
                    this.CloseButton = (Button) target;
                    this.CloseButton.Click += new RoutedEventHandler(this.OnCloseClick);
                    return;

                    case 5:
                    this.RefreshButton = (Button) target;
                    this.RefreshButton.Click += delegate (object sender, RoutedEventArgs e) {
                        ViewModel.RestoreDefaultKeys();
                    };
                    return;

                    case 6:
                    this.ReloadButton = (Button) target;
                    this.ReloadButton.Click += new RoutedEventHandler(this.OnReloadClick);
                    return;

                    default:
                    break;
            }
            this.contentLoaded = true;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            HotKeysViewModel.SaveKeys();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearKeys();
        }
    }
}
