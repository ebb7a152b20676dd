using ChartControl = SyveFen.Chartingg.ChartControl;
namespace ChartWindows {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.Types;
    using SyveFen;
    using SyveFen.Chartingg;
    using SyveFen.DrawingObjects;
    
    
    /// <summary>
    /// ChartWindow
    /// </summary>
    public sealed partial class ChartWindow : OBVENO.View.StyledWindow, System.Windows.Markup.IComponentConnector, IChartWindow, IInstrumentObserver, OBVENO.Common.Logging.ILoggerSource, ILayoutItem, System.ComponentModel.INotifyPropertyChanged {
        private void OnDataCommandOneClick(object sender, RoutedEventArgs e) {
            Chart.Data.ClearDrawingObjects();
        }

        private void OnDataCommandTwoClick(object sender, RoutedEventArgs e) {
            Chart.Data.RemoveSelectedObjects();
        }

        private void OnDataCommandThreeClick(object sender, RoutedEventArgs e) {
            Chart.Data.SaveUnownedObjects();
        }

        private void OnDataCommandFourClick(object sender, RoutedEventArgs e) {
            Chart.Data.ToggleSelection();
        }

        private void OnDataCommandFiveClick(object sender, RoutedEventArgs e) {
            Chart.Data.SaveSelectedObjects();
        }

        private void OnPaintChartClick(object sender, RoutedEventArgs e) {
            Chart.Data.RestoreDrawingObjects(Chart);
        }

        private void OnDataCommandSixClick(object sender, RoutedEventArgs e) {
            Chart.Data.RestoreBackupObjects();
        }

        private void OnChartModeChecked(object sender, RoutedEventArgs e) {
            try {
                if (chartRefresher == null) {
                    return;
                }
                RadioButton radioButton = (RadioButton)sender;
                Chart.Parameters.ApplyClusterType(radioButton.Name);
                Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            } catch {
            }
        }

        private void OnShowVolumeChanged(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.showDelta = ShowVolumeCheckBox.IsChecked == true;
                Chart.DrawNow(ChartControl.ChartChangedArgs.Histogram);
            } catch {
            }
        }

        private void OnShowProfileChanged(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.showCluster = ShowProfileCheckBox.IsChecked == true;
                Chart.DrawNow(ChartControl.ChartChangedArgs.Histogram);
            } catch {
            }
        }

        private void OnShowHistogramChanged(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.showGrid = ShowHistogramCheckBox.IsChecked == true;
                Chart.DrawNow(ChartControl.ChartChangedArgs.Histogram);
            } catch {
            }
        }

        private void OnOpenChartOptionsClick(object sender, RoutedEventArgs e) {
            try {
                TimeAndSales.Windows.IndicatorsWindow dialog = new TimeAndSales.Windows.IndicatorsWindow(Chart);
                dialog.Owner = this;
                dialog.ShowDialog();
            } catch {
            }
        }

        private void OnTogglePropertyPanelClick(object sender, RoutedEventArgs e) {
            try {
                if (PropertyPanel.Visibility == Visibility.Visible) {
                    PropertyPanel.Visibility = Visibility.Collapsed;
                    return;
                }
                ClusterSettingsGrid.SelectedObject = Chart.Parameters.ClusterSettings;
                SettingsGrid.SelectedObject = Chart.Parameters.Settings;
                TradingSettingsGrid.SelectedObject = Chart.TradingManager.TradingSettings;
                PropertyPanel.Visibility = Visibility.Visible;
                Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            } catch {
            }
        }

        private void OnOpenProfileDialogClick(object sender, RoutedEventArgs e) {
            try {
                TemplateManagerWindow dialog = new TemplateManagerWindow(this);
                dialog.Owner = this;
                dialog.ShowDialog();
            } catch {
            }
        }

        private void OnOpenDataDialogClick(object sender, RoutedEventArgs e) {
            try {
                if (Chart.Data.HasLiveSource()) {
                    return;
                }
                TimeAndSales.Windows.InstrumentWindow dialog = new TimeAndSales.Windows.InstrumentWindow((IInstrumentObserver)this);
                dialog.Owner = this;
                dialog.ShowDialog();
            } catch {
            }
        }

        private void OnMenuItemClick(object sender, RoutedEventArgs e) {
            try {
                MenuItem menuItem = (MenuItem)sender;
                OnDataUpdated();
                string timeFrame = menuItem.Name;
                Chart.Parameters.SetTimeFrame(timeFrame, Chart.Data);
                if (LoadChart(true, null)) {
                    Chart.Data.Candles = new List<Candle>();
                }
                Chart.Data.IsHistoryOnly = false;
            } catch {
            }
        }

        private void OnOpenColorsDialogClick(object sender, RoutedEventArgs e) {
            try {
                AdvancedChartSettingsWindow dialog = new AdvancedChartSettingsWindow(this);
                dialog.Owner = this;
                dialog.ShowDialog();
            } catch {
            }
        }

        private void OnSetPaintingModeOutline(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.paintingMode = PaintingMode.Outline;
                UpdatePaintingModeIcons();
            } catch {
            }
        }

        private void OnSetPaintingModeSolid(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.paintingMode = PaintingMode.Solid;
                UpdatePaintingModeIcons();
            } catch {
            }
        }

        private void OnSetPaintingModeLine(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.paintingMode = PaintingMode.Line;
                UpdatePaintingModeIcons();
            } catch {
            }
        }

        private void UpdatePaintingModeIcons() {
            try {
                if (Chart.Parameters.paintingMode == PaintingMode.Outline) {
                    ModeIconPath.Data = OutlineModeIconPath.Data;
                } else if (Chart.Parameters.paintingMode == PaintingMode.Solid) {
                    ModeIconPath.Data = SolidModeIconPath.Data;
                } else {
                    ModeIconPath.Data = LineModeIconPath.Data;
                }
            } catch {
            }
        }

        private void OnNewTickWindowClick(object sender, RoutedEventArgs e) {
            try {
                CountOpenedWindows = CountOpenedWindows + 1;
                TickClusterWindow window = new TickClusterWindow(Chart.Data.Instrument, (TickWindowSetting)null);
                window.Show();
                window.LinkToChart(this);
                openedWindows.Add(window);
            } catch {
            }
        }

        private void OnNewTapeWindowClick(object sender, RoutedEventArgs e) {
            try {
                CountOpenedWindows = CountOpenedWindows + 1;
                TapeWindow window = new TapeWindow();
                window.LinkToChart(this, (TapeWindowSetting)null);
                window.Show();
                indicatorPanels.Add(window);
            } catch {
            }
        }

        private void OnNewSpreadTapeWindowClick(object sender, RoutedEventArgs e) {
            try {
                CountOpenedWindows = CountOpenedWindows + 1;
                SpreadTapeWindow window = new SpreadTapeWindow(this, (SpreadTapeWindowSettings)null);
                window.Show();
                spreadTapeWindows.Add(window);
            } catch {
            }
        }

        private void OnSetLinkedWindowsModeClick(object sender, RoutedEventArgs e) {
            try {
                Chart.Parameters.linkedWindowsMode = LinkedWindowsMode.Linked;
                Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            } catch {
            }
        }

        public void RestoreWindowState() {
            try {
                if (LayoutName != MainWindow.CurrentLayout) {
                    ShowInTaskbar = false;
                    Chart.IsVisible = false;
                    Hide();
                } else {
                    Chart.IsVisible = true;
                    ShowInTaskbar = true;
                    base.Show();
                }
                foreach (TickClusterWindow window in openedWindows) {
                    if (!window.IsDisposed) {
                        window.UpdateVisibility();
                    }
                }
                foreach (TapeWindow window in indicatorPanels) {
                    if (!window.IsDisposed) {
                        window.UpdateVisibility();
                    }
                }
                foreach (SpreadTapeWindow window in spreadTapeWindows) {
                    if (!window.IsDisposed) {
                        window.UpdateVisibility();
                    }
                }
            } catch (Exception ex) {
                LoggerHelper.LogError(this, string.Empty, ex);
            }
            Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
        }

        public void PropagateLayoutName(string layoutName) {
            try {
                LayoutName = layoutName;
                RestoreWindowState();
                foreach (TickClusterWindow window in openedWindows) {
                    window.ApplyLayout(layoutName);
                }
                foreach (TapeWindow window in indicatorPanels) {
                    window.ApplyLayout(layoutName);
                }
                foreach (SpreadTapeWindow window in spreadTapeWindows) {
                    window.ApplyLayout(layoutName);
                }
            } catch {
            }
        }

        public void SaveLayoutAs(string layoutName) {
            ChartWindowSetting settings = GetWindowSettings();
            if (layoutName != settings.LayoutName) {
                settings.LayoutName = layoutName;
            } else {
                settings.WindowPosition.Placement.normalPosition.left = settings.WindowPosition.Placement.normalPosition.left + 20;
                settings.WindowPosition.Placement.normalPosition.top = settings.WindowPosition.Placement.normalPosition.top + 20;
            }
            string json = JSONHelper.Serialize<ChartWindowSetting>(settings);
            settings = JSONHelper.Deserialize<ChartWindowSetting>(json);
            MainWindow.Instance.OpenChartWindow(settings);
            RestoreWindowState();
        }

        public void FocusInputBoxAsync() {
            Dispatcher.GuiAsync(new Action(() => chartRefresher.Focus()));
        }

        public void HideMainMenu() {
            try {
                MainMenu.Visibility = Visibility.Collapsed;
                InitializeChartDrawing();
            } catch {
            }
        }

        private void InitializeChartDrawing() {
            Chart.Data.CrossHair = new PressedCrossHair(Chart.Parameters);
            Chart.Data.UnsubscribeInstrumentEvents();
            InitializeData();
        }
    }
}
