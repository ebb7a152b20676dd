using ChartControl = SyveFen.Chartingg.ChartControl;
namespace ChartWindows
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using OBVENO.Common.Logging;
    using OBVENO.Strategies;

    public sealed partial class ChartWindow : System.Windows.Markup.IComponentConnector {

        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.windowRoot = ((ChartWindow)(target));
            this.windowRoot.Closed += new EventHandler(this.OnWindowClosing);
            this.windowRoot.KeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.windowRoot.KeyUp += new KeyEventHandler(this.OnPreviewKeyUp);
            return;
            case 2:
            this.rootGrid = ((Grid)(target));
            return;
            case 3:
            this.fileMenu = ((MenuItem)(target));
            this.fileMenu.Click += new RoutedEventHandler(this.OnOpenDataDialogClick);
            return;
            case 4:
            this.editMenu = ((MenuItem)(target));
            return;
            case 5:
            this.viewMenu = ((MenuItem)(target));
            this.viewMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 6:
            this.toolsMenu = ((MenuItem)(target));
            this.toolsMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 7:
            this.themeMenu = ((MenuItem)(target));
            this.themeMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 8:
            this.languageMenu = ((MenuItem)(target));
            this.languageMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 9:
            this.reportMenu = ((MenuItem)(target));
            this.reportMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 10:
            this.accountMenu = ((MenuItem)(target));
            this.accountMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 11:
            this.notificationMenu = ((MenuItem)(target));
            this.notificationMenu.Click += new RoutedEventHandler(this.OnMenuItemClick);
            return;
            case 12:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnOpenColorsDialogClick);
            return;
            case 13:
            this.windowMenu = ((MenuItem)(target));
            return;
            case 14:
            this.previewBox = ((Viewbox)(target));
            return;
            case 15:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSelectBarsTypeTwo);
            return;
            case 16:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSelectBarsTypeThree);
            return;
            case 17:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSelectBarsTypeFour);
            return;
            case 18:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSelectBarsTypeOne);
            return;
            case 19:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSelectStandardView);
            return;
            case 20:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSelectVolumeHistogram);
            return;
            case 21:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddTrendLineClick);
            return;
            case 22:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddVerticalLineClick);
            return;
            case 23:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddHorizontalLineClick);
            return;
            case 24:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddFiboRetracementClick);
            return;
            case 25:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddRulerClick);
            return;
            case 26:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddTriangleClick);
            return;
            case 27:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddRectangleClick);
            return;
            case 28:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddCustomHistogramClick);
            return;
            case 29:
            ((MenuItem)(target)).Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                this.Chart.Data.AddDrawingObject(new SyveFen.DrawingObjects.EllipseObj(this.Chart));
            }
            );
            return;
            case 30:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddTextMarkClick);
            return;
            case 31:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddLabelClick);
            return;
            case 32:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddRightPriceMarkClick);
            return;
            case 33:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddLeftPriceMarkClick);
            return;
            case 34:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddDotClick);
            return;
            case 35:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddDiamondClick);
            return;
            case 36:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddSquareClick);
            return;
            case 37:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddUpArrowClick);
            return;
            case 38:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnAddDownArrowClick);
            return;
            case 39:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnDataCommandTwoClick);
            return;
            case 40:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnDataCommandOneClick);
            return;
            case 41:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnDataCommandFourClick);
            return;
            case 42:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnDataCommandThreeClick);
            return;
            case 43:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnDataCommandFiveClick);
            return;
            case 44:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnPaintChartClick);
            return;
            case 45:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnDataCommandSixClick);
            return;
            case 46:
            ((MenuItem)(target)).Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                DrawingObjectsListWindow dialog = new DrawingObjectsListWindow(this.Chart.Data.DrawingObjects, this.Chart);
                dialog.Owner = this;
                dialog.ShowDialog();
            }
            );
            return;
            case 47:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnOpenChartOptionsClick);
            return;
            case 48:
            this.zoomMenu = ((MenuItem)(target));
            return;
            case 49:
            this.templateComboBox = ((ComboBox)(target));
            this.templateComboBox.SelectionChanged += new SelectionChangedEventHandler(
            delegate (object sender, SelectionChangedEventArgs e) {
                try {
                    OBVENO.Types.AllPriceInterval interval = (OBVENO.Types.AllPriceInterval)4;
                    if (this.templateComboBox.SelectedIndex == 1) {
                        interval = (OBVENO.Types.AllPriceInterval)5;
                    }
                    if (this.templateComboBox.SelectedIndex == 2) {
                        interval = (OBVENO.Types.AllPriceInterval)3;
                    }
                    if (this.templateComboBox.SelectedIndex == 3) {
                        interval = (OBVENO.Types.AllPriceInterval)6;
                    }
                    if (this.templateComboBox.SelectedIndex == 4) {
                        interval = (OBVENO.Types.AllPriceInterval)2;
                    }
                    if (this.templateComboBox.SelectedIndex == 5) {
                        interval = (OBVENO.Types.AllPriceInterval)7;
                    }
                    if (this.templateComboBox.SelectedIndex == 6) {
                        interval = (OBVENO.Types.AllPriceInterval)1;
                    }
                    if (this.Chart.Data.GetPriceInterval() != (OBVENO.Types.AllPriceInterval)8) {
                        this.Chart.Data.UpdatePriceInterval(interval);
                    }
                    this.Chart.Parameters.priceInterval = interval;
                    this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.Histogram);
                }
                catch {
                }
            }
            );
            return;
            case 50:
            this.solidLineRadio = ((RadioButton)(target));
            this.solidLineRadio.Checked += new RoutedEventHandler(this.OnChartModeChecked);
            return;
            case 51:
            this.dashedLineRadio = ((RadioButton)(target));
            this.dashedLineRadio.Checked += new RoutedEventHandler(this.OnChartModeChecked);
            return;
            case 52:
            this.dottedLineRadio = ((RadioButton)(target));
            this.dottedLineRadio.Checked += new RoutedEventHandler(this.OnChartModeChecked);
            return;
            case 53:
            this.noLineRadio = ((RadioButton)(target));
            this.noLineRadio.Checked += new RoutedEventHandler(this.OnChartModeChecked);
            return;
            case 54:
            this.customLineRadio = ((RadioButton)(target));
            this.customLineRadio.Checked += new RoutedEventHandler(this.OnChartModeChecked);
            return;
            case 55:
            this.ShowVolumeCheckBox = ((CheckBox)(target));
            this.ShowVolumeCheckBox.Click += new RoutedEventHandler(this.OnShowVolumeChanged);
            return;
            case 56:
            this.showVolumeCheckBox = ((CheckBox)(target));
            this.showVolumeCheckBox.Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                try {
                    this.Chart.Parameters.showImbalance = this.showVolumeCheckBox.IsChecked ?? false;
                    this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
                }
                catch {
                }
            }
            );
            return;
            case 57:
            this.ShowProfileCheckBox = ((CheckBox)(target));
            this.ShowProfileCheckBox.Click += new RoutedEventHandler(this.OnShowProfileChanged);
            return;
            case 58:
            this.ShowHistogramCheckBox = ((CheckBox)(target));
            this.ShowHistogramCheckBox.Click += new RoutedEventHandler(this.OnShowHistogramChanged);
            return;
            case 59:
            ((MenuItem)(target)).Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                try {
                    this.Chart.Data.EndMarker.Selected = false;
                    this.Chart.Data.StartMarker.Selected = true;
                    this.Chart.Data.StartMarker.IsVisible = true;
                    this.Chart.Data.StartMarker.Pos = this.Chart.Parameters.bottomMargin;
                    this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
                }
                catch {
                }
            }
            );
            return;
            case 60:
            ((MenuItem)(target)).Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                try {
                    this.Chart.Data.StartMarker.Selected = false;
                    this.Chart.Data.EndMarker.Selected = true;
                    this.Chart.Data.EndMarker.IsVisible = true;
                    this.Chart.Data.EndMarker.Pos = this.Chart.Parameters.bottomMargin;
                    this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
                }
                catch {
                }
            }
            );
            return;
            case 61:
            this.ModeIconPath = ((Path)(target));
            return;
            case 62:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSetPaintingModeOutline);
            return;
            case 63:
            this.OutlineModeIconPath = ((Path)(target));
            return;
            case 64:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSetPaintingModeSolid);
            return;
            case 65:
            this.SolidModeIconPath = ((Path)(target));
            return;
            case 66:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSetPaintingModeLine);
            return;
            case 67:
            this.LineModeIconPath = ((Path)(target));
            return;
            case 68:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnOpenProfileDialogClick);
            return;
            case 69:
            this.sizeMenu = ((MenuItem)(target));
            this.sizeMenu.Click += new RoutedEventHandler(this.OnChartTraderToggleClick);
            return;
            case 70:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnTogglePropertyPanelClick);
            return;
            case 71:
            this.styleMenu = ((MenuItem)(target));
            this.styleMenu.Click += new RoutedEventHandler(this.OnShowStrategiesTabClick);
            return;
            case 72:
            this.periodUpDown = ((Xceed.Wpf.Toolkit.IntegerUpDown)(target));
            return;
            case 73:
            this.enableAlertsCheckBox = ((CheckBox)(target));
            return;
            case 74:
            ((Button)(target)).Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                try {
                    this.Chart.Parameters.ChartScale = Convert.ToInt32(this.periodUpDown.Value);
                    this.Chart.Parameters.ScaleByLowerValue = Convert.ToBoolean(this.enableAlertsCheckBox.IsChecked);
                    this.LoadChart(true, null);
                }
                catch (Exception) {
                }
            }
            );
            return;
            case 75:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnNewTickWindowClick);
            return;
            case 76:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnNewTapeWindowClick);
            return;
            case 77:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnNewSpreadTapeWindowClick);
            return;
            case 78:
            this.alertsMenu = ((MenuItem)(target));
            return;
            case 79:
            ((MenuItem)(target)).Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                try {
                    this.Chart.Parameters.linkedWindowsMode = default(OBVENO.Types.LinkedWindowsMode);
                    this.Chart.Data.UpdateVisibleRange();
                    this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
                }
                catch {
                }
            }
            );
            return;
            case 80:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnSetLinkedWindowsModeClick);
            return;
            case 81:
            this.legacyHost = ((System.Windows.Forms.Integration.WindowsFormsHost)(target));
            return;
            case 82:
            this.ScrollBar = ((ScrollBar)(target));
            this.ScrollBar.Scroll += new ScrollEventHandler(this.OnChartScrolled);
            return;
            case 83:
            this.MainMenu = ((Menu)(target));
            return;
            case 84:
            this.indicatorsMenu = ((MenuItem)(target));
            this.indicatorsMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 85:
            this.oscillatorsMenu = ((MenuItem)(target));
            this.oscillatorsMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 86:
            this.overlaysMenu = ((MenuItem)(target));
            this.overlaysMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 87:
            this.volumeIndicatorsMenu = ((MenuItem)(target));
            this.volumeIndicatorsMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 88:
            this.customIndicatorsMenu = ((MenuItem)(target));
            this.customIndicatorsMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 89:
            this.strategiesMenu = ((MenuItem)(target));
            this.strategiesMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 90:
            this.backtestMenu = ((MenuItem)(target));
            this.backtestMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 91:
            this.optimizeMenu = ((MenuItem)(target));
            this.optimizeMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 92:
            this.alertsSubMenu = ((MenuItem)(target));
            this.alertsSubMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 93:
            this.orderMenu = ((MenuItem)(target));
            this.orderMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 94:
            this.buyMenu = ((MenuItem)(target));
            this.buyMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 95:
            this.sellMenu = ((MenuItem)(target));
            this.sellMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 96:
            this.stopMenu = ((MenuItem)(target));
            this.stopMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 97:
            this.targetMenu = ((MenuItem)(target));
            this.targetMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 98:
            this.trailingMenu = ((MenuItem)(target));
            this.trailingMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 99:
            this.bracketMenu = ((MenuItem)(target));
            this.bracketMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 100:
            this.positionMenu = ((MenuItem)(target));
            this.positionMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 101:
            this.closePositionMenu = ((MenuItem)(target));
            this.closePositionMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 102:
            this.reversePositionMenu = ((MenuItem)(target));
            this.reversePositionMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 103:
            this.marketMenu = ((MenuItem)(target));
            this.marketMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 104:
            this.limitMenu = ((MenuItem)(target));
            this.limitMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 105:
            this.stopLimitMenu = ((MenuItem)(target));
            this.stopLimitMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 106:
            this.ocoMenu = ((MenuItem)(target));
            this.ocoMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 107:
            this.icebergMenu = ((MenuItem)(target));
            this.icebergMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 108:
            this.twapMenu = ((MenuItem)(target));
            this.twapMenu.Click += new RoutedEventHandler(this.OnClusterTypeSelected);
            return;
            case 109:
            this.ContentGrid = ((Grid)(target));
            return;
            case 110:
            this.canvasHost = ((DesignerCanvas)(target));
            return;
            case 111:
            ((MenuItem)(target)).Click += new RoutedEventHandler(this.OnIgnoredClick);
            return;
            case 112:
            this.footerMenu = ((MenuItem)(target));
            this.footerMenu.Click += new RoutedEventHandler(
            delegate (object sender, RoutedEventArgs e) {
                this.canvasHost.DesignMode = this.footerMenu.IsChecked;
            }
            );
            return;
            case 113:
            this.okButton = ((Button)(target));
            this.okButton.Click += new RoutedEventHandler(this.OnBuyMarketClick);
            return;
            case 114:
            this.cancelButton = ((Button)(target));
            this.cancelButton.Click += new RoutedEventHandler(this.OnSellMarketClick);
            return;
            case 115:
            this.applyButton = ((Button)(target));
            this.applyButton.Click += new RoutedEventHandler(this.OnBuyAskClick);
            return;
            case 116:
            this.resetButton = ((Button)(target));
            this.resetButton.Click += new RoutedEventHandler(this.OnSellAskClick);
            return;
            case 117:
            this.addButton = ((Button)(target));
            this.addButton.Click += new RoutedEventHandler(this.OnBuyBidClick);
            return;
            case 118:
            this.removeButton = ((Button)(target));
            this.removeButton.Click += new RoutedEventHandler(this.OnSellBidClick);
            return;
            case 119:
            this.upButton = ((Button)(target));
            this.upButton.Click += new RoutedEventHandler(this.OnCancelBidsClick);
            return;
            case 120:
            this.downButton = ((Button)(target));
            this.downButton.Click += new RoutedEventHandler(this.OnCancelAsksClick);
            return;
            case 121:
            this.editButton = ((Button)(target));
            this.editButton.Click += new RoutedEventHandler(this.OnCancelAllClick);
            return;
            case 122:
            this.refreshButton = ((Button)(target));
            this.refreshButton.Click += new RoutedEventHandler(this.OnReverseClick);
            return;
            case 123:
            this.helpButton = ((Button)(target));
            this.helpButton.Click += new RoutedEventHandler(this.OnFlattenClick);
            return;
            case 124:
            this.titleLabel = ((Label)(target));
            return;
            case 125:
            this.subtitleLabel = ((Label)(target));
            return;
            case 126:
            this.foregroundColorPicker = ((ValueDisplay)(target));
            return;
            case 127:
            this.backgroundColorPicker = ((ValueDisplay)(target));
            return;
            case 128:
            this.accentColorPicker = ((ValueDisplay)(target));
            return;
            case 129:
            this.colorGrid = ((Grid)(target));
            return;
            case 130:
            this.colorPreviewRect = ((Rectangle)(target));
            return;
            case 131:
            this.widthLabel = ((Label)(target));
            return;
            case 132:
            this.heightLabel = ((Label)(target));
            return;
            case 133:
            this.accountBox = ((ComboBox)(target));
            this.accountBox.KeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.accountBox.KeyUp += new KeyEventHandler(this.OnPreviewKeyUp);
            this.accountBox.PreviewMouseWheel += new MouseWheelEventHandler(this.OnPreviewMouseWheel);
            this.accountBox.SelectionChanged += new SelectionChangedEventHandler(this.OnAccountSelectionChanged);
            return;
            case 134:
            this.widthUpDown = ((Xceed.Wpf.Toolkit.IntegerUpDown)(target));
            this.widthUpDown.PreviewMouseWheel += new MouseWheelEventHandler(this.OnPreviewMouseWheel);
            this.widthUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(
            delegate (object sender, RoutedPropertyChangedEventArgs<object> e) {
                try {
                    if (this.widthUpDown.Value.HasValue == false) {
                        return;
                    }
                    this.Chart.TradingManager.Volume = this.widthUpDown.Value.Value;
                }
                catch {
                }
            }
            );
            this.widthUpDown.KeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.widthUpDown.KeyUp += new KeyEventHandler(this.OnPreviewKeyUp);
            return;
            case 135:
            this.opacityLabel = ((Label)(target));
            return;
            case 136:
            this.colorLabel = ((Label)(target));
            return;
            case 137:
            this.fontComboBox = ((ComboBox)(target));
            this.fontComboBox.KeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.fontComboBox.KeyUp += new KeyEventHandler(this.OnPreviewKeyUp);
            this.fontComboBox.PreviewMouseWheel += new MouseWheelEventHandler(this.OnPreviewMouseWheel);
            this.fontComboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnTifSelectionChanged);
            return;
            case 138:
            this.previewBorder = ((Border)(target));
            this.previewBorder.MouseUp += new MouseButtonEventHandler(
            delegate (object sender, MouseButtonEventArgs e) {
                if (e.ChangedButton != MouseButton.Left) {
                    return;
                }
                this.Chart.TradingManager.ChangeOCOState();
            }
            );
            return;
            case 139:
            this.previewText = ((TextBlock)(target));
            return;
            case 140:
            this.lineBorder = ((Border)(target));
            return;
            case 141:
            this.lineLabel = ((Label)(target));
            return;
            case 142:
            this.StrategyBox = ((ComboBox)(target));
            this.StrategyBox.KeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.StrategyBox.KeyUp += new KeyEventHandler(this.OnPreviewKeyUp);
            this.StrategyBox.PreviewMouseWheel += new MouseWheelEventHandler(this.OnPreviewMouseWheel);
            this.StrategyBox.SelectionChanged += new SelectionChangedEventHandler(
            delegate (object sender, SelectionChangedEventArgs e) {
                try {
                    if (this.StrategyBox.SelectedIndex == 0) {
                        if ((this.Chart.TradingManager.SelectedStrategy != null) && (this.Chart.TradingManager.SelectedStrategy.Portfolio == this.Chart.TradingManager.SelectedPortfolio) && (this.Chart.TradingManager.SelectedStrategy.Security == this.Chart.TradingManager.Security)) {
                            this.Chart.TradingManager.SelectedStrategy.Deactivate();
                        }
                        this.Chart.TradingManager.SelectedStrategy = null;
                    }
                    else if (this.StrategyBox.SelectedIndex == 1) {
                        Action<IStrategy> chosenHandler = new Action<IStrategy>(this.UpdateStrategyOnUi);
                        Action<IStrategy> confirmedHandler = new Action<IStrategy>(this.UpdateSelectedStrategyOnUi);
                        StrategySelectionWindow selectionWindow = new StrategySelectionWindow();
                        selectionWindow.Owner = this;
                        selectionWindow.SelectedStrategy = this.Chart.TradingManager.SelectedStrategy;
                        selectionWindow.AddStrategyChosenHandler(chosenHandler);
                        selectionWindow.AddStrategyConfirmedHandler(confirmedHandler);
                        selectionWindow.ShowDialog();
                        selectionWindow.RemoveStrategyConfirmedHandler(confirmedHandler);
                        selectionWindow.RemoveStrategyChosenHandler(chosenHandler);
                    }
                    if (this.StrategyBox.SelectedIndex > 1) {
                        IStrategy strategy = ((IStrategy)(this.StrategyBox.SelectedItem));
                        if ((this.Chart.TradingManager.SelectedStrategy != null) && (this.Chart.TradingManager.SelectedStrategy != strategy) && (this.Chart.TradingManager.SelectedStrategy.Portfolio == this.Chart.TradingManager.SelectedPortfolio) && (this.Chart.TradingManager.SelectedStrategy.Security == this.Chart.TradingManager.Security)) {
                            this.Chart.TradingManager.SelectedStrategy.Deactivate();
                        }
                        this.Chart.TradingManager.SelectedStrategy = strategy;
                        strategy.SetActiveOrders(AppSession.GetFeedClient().Orders
                            .Where(order => order.Portfolio == this.Chart.TradingManager.SelectedPortfolio && order.Security == this.Chart.TradingManager.Security)
                            .ToList());
                        strategy.SetTrades(AppSession.GetFeedClient().MyTrades.ToList());
                        LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879441689), new object[] {
                                strategy});
                        if (this.strategies.Contains(strategy) == false) {
                            this.strategies.Add(strategy);
                        }
                    }
                }
                catch (Exception exception) {
                    LoggerHelper.LogError(this, string.Empty, exception);
                }
            }
            );
            return;
            case 143:
            ((Image)(target)).MouseLeftButtonUp += new MouseButtonEventHandler(
            delegate (object sender, MouseButtonEventArgs e) {
                try {
                    if (this.StrategyBox.SelectedIndex < 2) {
                        return;
                    }
                    if (this.Chart.TradingManager.SelectedStrategy != null) {
                        PropertyBrowser settingsWindow = new PropertyBrowser(this.Chart.TradingManager.SelectedStrategy);
                        settingsWindow.Owner = this;
                        settingsWindow.ShowDialog();
                    }
                }
                catch (Exception) {
                }
            }
            );
            ((Image)(target)).ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(
            delegate (object sender, ExceptionRoutedEventArgs e) {
            }
            );
            return;
            case 144:
            this.alertBorder = ((Border)(target));
            return;
            case 145:
            this.enableToggle = ((OBVENO.View.ToggleSwitch)(target));
            this.enableToggle.Checked += new RoutedEventHandler(this.OnOrderPlacerToggled);
            this.enableToggle.Unchecked += new RoutedEventHandler(this.OnOrderPlacerToggled);
            return;
            case 146:
            this.toggleBorder = ((Border)(target));
            return;
            case 147:
            this.timeframeComboBox = ((ComboBox)(target));
            this.timeframeComboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnRouteSelectionChanged);
            return;
            case 148:
            this.PropertyPanel = ((Grid)(target));
            return;
            case 149:
            this.mainTabControl = ((TabControl)(target));
            this.mainTabControl.KeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.mainTabControl.KeyUp += new KeyEventHandler(this.OnPreviewKeyUp);
            return;
            case 150:
            this.generalTab = ((TabItem)(target));
            return;
            case 151:
            this.SettingsGrid = ((Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)(target));
            return;
            case 152:
            this.buttonPanel = ((WrapPanel)(target));
            return;
            case 153:
            this.saveButton = ((Button)(target));
            this.saveButton.Click += new RoutedEventHandler(this.OnResetDefaultsClick);
            return;
            case 154:
            this.closeButton = ((Button)(target));
            this.closeButton.Click += new RoutedEventHandler(this.HideContentGrid);
            return;
            case 155:
            this.appearanceTab = ((TabItem)(target));
            return;
            case 156:
            this.ClusterSettingsGrid = ((Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)(target));
            return;
            case 157:
            this.advancedTab = ((TabItem)(target));
            return;
            case 158:
            this.TradingSettingsGrid = ((Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid)(target));
            return;
            case 159:
            ((Button)(target)).Click += new RoutedEventHandler(this.HideContentGrid);
            return;
            }
            this.isComponentInitialized = true;
        }
    }
}
