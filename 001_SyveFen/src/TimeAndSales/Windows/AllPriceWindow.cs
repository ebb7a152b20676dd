namespace TimeAndSales.Windows
{
    using SyveFen;
    using ChartWindows;
    using Instrument = ChartWindows.Instrument2;
    using CustomStrategies;
    using OBVENO.DataFeedsCore;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using Xceed.Wpf.Toolkit;

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public sealed partial class AllPriceWindow : Window, IChartHost, IInstrumentObserver, IComponentConnector
    {
        public bool IsShutdownRequested;
        private string layoutName = StringTable.aba(-1745239451);
        private TradePrintsViewModel viewModel;
        private Instrument instrument;
        internal AllPriceWindow RootWindow;
        internal Border HeaderBorder;
        internal TextBlock StatusText;
        internal Image LoadingImage;
        internal Border PanelBorder;
        internal Grid MainGrid;
        internal System.Windows.Controls.Label PriceLabel;
        internal System.Windows.Controls.Label VolumeLabel;
        internal IntegerUpDown PeriodUpDown;
        internal ListView TradesList;
        internal MenuItem PanelMenuItem;
        internal MenuItem TopmostMenuItem;
        internal MenuItem ColumnsMenuItem;
        internal GridViewColumn TimeColumn;
        internal GridViewColumn PriceColumn;
        internal GridViewColumn VolumeColumn;
        internal GridViewColumn SideColumn;
        internal GridViewColumn BidColumn;
        internal GridViewColumn AskColumn;
        internal GridViewColumn ExchangeColumn;
        internal GridViewColumn TotalColumn;
        private bool contentLoaded;

        public AllPriceWindow(Instrument instrument, AllPriceWindowSettings settings)
        {
            Action<IDataFeedConnector> action = null;
            Action<IDataFeedConnector> action2 = null;
            this.instrument = instrument;
            this.InitializeComponent();
            this.LayoutName = MainWindow.CurrentLayout;
            this.viewModel = new TradePrintsViewModel(this.instrument);
            if (settings != null)
            {
                this.LayoutName = settings.LayoutName;
                base.Left = settings.Left;
                base.Top = settings.Top;
                base.Width = settings.Width;
                base.Height = settings.Height;
                this.viewModel.PriceScale = settings.PriceScale;
                this.viewModel.SelectedDatePeriod = settings.SelectedDatePeriod;
            }
            base.DataContext = this.viewModel;
            this.RefreshLoadingImage();
            AppSession.GetFeedClient().AddConnectorAddedHandler(action ?? (action = new Action<IDataFeedConnector>(x => this.RefreshLoadingImage())));
            AppSession.GetFeedClient().AddConnectorRemovedHandler(action2 ?? (action2 = new Action<IDataFeedConnector>(y => this.RefreshLoadingImage())));
            base.Closed += delegate {
                AppSession.GetFeedClient().RemoveConnectorAddedHandler(action);
                AppSession.GetFeedClient().RemoveConnectorRemovedHandler(action2);
            };
            this.StatusText.Text = AppSession.Login;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.aba(-1745256835), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        internal Delegate CreateEventDelegate(Type delegateType, string handler) => 
            Delegate.CreateDelegate(delegateType, this, handler);

        public void UpdateInstrument(Instrument instrument, bool isNew)
        {
            this.instrument = instrument;
            this.viewModel.SetDataSource(instrument);
        }

        public string LayoutName
        {
            get
            {
                return this.layoutName;
            }
            set
            {
                this.layoutName = value;
            }
        }

        public void UpdateVisibility()
        {
            if (this.LayoutName != MainWindow.CurrentLayout)
            {
                base.ShowInTaskbar = false;
                this.Hide();
            }
            else
            {
                base.ShowInTaskbar = true;
                base.Show();
            }
        }

        public string GetLayoutName() => this.LayoutName;

        public void ApplyLayout(string layout)
        {
            this.LayoutName = layout;
            this.UpdateVisibility();
        }

        private void RefreshLoadingImage()
        {
            this.Dispatcher.BeginInvoke(new Action(this.UpdateLoadingImage), new object[0]);
        }

        private void UpdateLoadingImage()
        {
            this.LoadingImage.Visibility = Visibility.Hidden;
            if (AppSession.GetFeedClient().HasActiveConnector() && !this.instrument.IsRussianMarket())
            {
                this.LoadingImage.Visibility = Visibility.Visible;
            }
        }

        private void OnHeaderMouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            this.viewModel.ReloadPrints();
        }

        private void OnPanelClick(object sender, RoutedEventArgs e)
        {
            if (this.PanelBorder.Visibility != Visibility.Collapsed)
            {
                this.PanelBorder.Visibility = Visibility.Collapsed;
                this.PanelMenuItem.IsChecked = false;
                return;
            }
            this.PanelMenuItem.IsChecked = true;
            this.PanelBorder.Visibility = Visibility.Visible;
        }

        private void OnTopmostClick(object sender, RoutedEventArgs e)
        {
            bool topmost = !base.Topmost;
            base.Topmost = topmost;
            this.TopmostMenuItem.IsChecked = topmost;
        }

        public AllPriceWindowSettings SaveSettings()
        {
            AllPriceWindowSettings settings = new AllPriceWindowSettings();
            settings.LayoutName = this.LayoutName;
            settings.Left = this.Left;
            settings.Top = this.Top;
            settings.Width = base.Width;
            settings.Height = base.Height;
            settings.instrument = this.instrument.Name;
            settings.PriceScale = this.viewModel.PriceScale;
            settings.SelectedDatePeriod = this.viewModel.SelectedDatePeriod;
            return settings;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            this.IsShutdownRequested = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.Icon = MainWindow.LoadIconFrame();
        }

        private void OnInstrumentClick(object sender, RoutedEventArgs e)
        {
            InstrumentWindow window;
            (window = new InstrumentWindow(this)).Owner = this;
            window.ShowDialog();
        }

        private void OnOptionsClick(object sender, RoutedEventArgs e)
        {
            PropertyBrowser window = new PropertyBrowser(this.viewModel);
            window.Show();
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            int num = connectionId;
            switch (num)
            {
                case 1:
                    this.RootWindow = (AllPriceWindow) target;
                    break;

                case 2:
                    this.HeaderBorder = (Border) target;
                    break;

                case 3:
                    this.StatusText = (TextBlock) target;
                    break;

                case 4:
                    this.LoadingImage = (Image) target;
                    break;

                case 5:
                    this.PanelBorder = (Border) target;
                    break;

                case 6:
                    this.MainGrid = (Grid) target;
                    break;

                case 7:
                    this.PriceLabel = (System.Windows.Controls.Label) target;
                    break;

                case 8:
                    this.VolumeLabel = (System.Windows.Controls.Label) target;
                    break;

                case 9:
                    this.PeriodUpDown = (IntegerUpDown) target;
                    break;

                case 10:
                    this.TradesList = (ListView) target;
                    break;

                case 11:
                    this.PanelMenuItem = (MenuItem) target;
                    break;

                case 12:
                    this.TopmostMenuItem = (MenuItem) target;
                    break;

                case 13:
                    this.ColumnsMenuItem = (MenuItem) target;
                    break;

                case 14:
                    this.TimeColumn = (GridViewColumn) target;
                    break;

                case 15:
                    this.PriceColumn = (GridViewColumn) target;
                    break;

                case 0x10:
                    this.VolumeColumn = (GridViewColumn) target;
                    break;

                case 0x11:
                    this.SideColumn = (GridViewColumn) target;
                    break;

                case 0x12:
                    this.BidColumn = (GridViewColumn) target;
                    break;

                case 0x13:
                    this.AskColumn = (GridViewColumn) target;
                    break;

                case 20:
                    this.ExchangeColumn = (GridViewColumn) target;
                    break;

                case 0x15:
                    this.TotalColumn = (GridViewColumn) target;
                    break;

                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
