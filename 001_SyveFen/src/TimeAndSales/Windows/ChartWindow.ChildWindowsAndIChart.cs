/*
 * Handlers for the chart window's toolbar and menus that reconfigure the embedded chartBox
 * (interval, painting mode, topmost state), open modal dialogs and non-modal child windows, and
 * pass order actions either to a strategy or to the feed registry. Child tick, tape and
 * spread-tape windows are kept in three lists, so Recalculate and PropagateToChildren can push
 * visibility and layout changes to them after this window itself is shown or hidden. DisableMenus
 * and EnableMenus act as a pair around a chart reload, toggling toolBarTray, ToolsParameters and
 * fullInit on the dispatcher. Most handlers wrap their body in an empty catch, so a failure leaves
 * the window unchanged and silent. ClosePosition and ModifyOrder instead report the error message
 * in a dialog.
 */
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OBVENO.DataFeedsCore;
using SyveFen;
using SyveFen.Chartingg;

namespace TimeAndSales.Windows
{
    public sealed partial class ChartWindow : Window, IChartHost, ILoggerSource, IChartHost2, IChart
    {
        #region event handlers        

        /// <summary>
        /// Opens the chart template window over chartBox as a modal dialog, and ShowDialog blocks
        /// until it closes. No Owner is set here, unlike the other dialogs in this class.
        /// </summary>
        void OpenSettingsDialog(object sender, RoutedEventArgs e)
        {
            try
            {
                var dd = new ChartTemplateWindow(chartBox);
                dd.ShowDialog();
            }
            catch { }

        }

        /// <summary>
        /// The instrument window receives this window and is also given it as Owner, so the modal
        /// dialog stays above the chart.
        /// </summary>
        void OpenOwnedDialog(object sender, RoutedEventArgs e)
        {
            try
            {
                InstrumentWindow instrumentWindow = new InstrumentWindow(this);
                instrumentWindow.Owner = this;
                instrumentWindow.ShowDialog();
            }
            catch { }
        }

        // Переключение таймфрейма по имени пункта меню
        void SetTimeFrame(object sender, RoutedEventArgs e)
        {
            try
            {
                // The toolbar is turned off by DisableMenus below. While it stays off, further
                // timeframe clicks are ignored.
                if (!toolBarTray.IsEnabled)
                    return;

                var item = (MenuItem)sender;
                // Called before reconfiguring, so the toolbar and parameters stay off during the
                // reload. A later EnableMenus call is needed to turn them back on.
                DisableMenus();
                // The menu item's Name selects the branch. A name that matches none of them keeps
                // the previous MinuteInterval and DaysToLoad, but the reload below still runs.
                var name = item.Name;

                // Each branch pairs an interval with a number of days of history to load. In
                // order, the counts are 1, 3, 6, 10, 10, 10 and 70.
                if (name == StringTable.aba(-1745232043))
                {
                    chartBox.MinuteInterval = TF.M1;
                    chartBox.DaysToLoad = 1;
                }
                else if (name == StringTable.aba(-1745232020))
                {
                    chartBox.MinuteInterval = TF.M5;
                    chartBox.DaysToLoad = 3;
                }
                else if (name == StringTable.aba(-1745232029))
                {
                    chartBox.MinuteInterval = TF.M10;
                    chartBox.DaysToLoad = 6;
                }
                else if (name == StringTable.aba(-1745232007))
                {
                    chartBox.MinuteInterval = TF.M15;
                    chartBox.DaysToLoad = 10;
                }
                else if (name == StringTable.aba(-1745232113))
                {
                    chartBox.MinuteInterval = TF.M30;
                    chartBox.DaysToLoad = 10;
                }
                else if (name == StringTable.aba(-1745232123))
                {
                    chartBox.MinuteInterval = TF.H1;
                    chartBox.DaysToLoad = 10;
                }
                else if (name == StringTable.aba(-1745232101))
                {
                    chartBox.MinuteInterval = TF.D1;
                    chartBox.DaysToLoad = 70;
                }

                // The loaded range ends at the instrument's last date and reaches back DaysToLoad
                // days. For example, with DaysToLoad = 10, BeginDate is
                // EndDateOfInstrument.AddDays(-10).
                chartBox.ChartType = ChartPeriod.TimeFrame;
                chartBox.Enddate = chartBox.EndDateOfInstrument;
                chartBox.BeginDate = chartBox.EndDateOfInstrument.AddDays(-chartBox.DaysToLoad);
                // When Reload(true, null) returns true, the candle list is replaced with an empty
                // one. Historical is reset to false in either case.
                if (chartBox.Reload(true, null))
                    chartBox.Candles = new List<Candle>();
                chartBox.Historical = false;
            }
            catch { }
        }

        void OpenChartDialog(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog receives chartBox and is owned by this window, so it opens modally on
                // top of the chart.
                var chartDialog = new dje_qY8A5V8L4YNSWX4FBZZGUL58BRVDFU8WWR6PQ8NAV9RJ8S5NY6YL4Y4A6YNNCD7CMRV5UPNDK3KP6D_ejd(chartBox);
                chartDialog.Owner = this;
                chartDialog.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// Each of the three painting-mode handlers sets chartBox.PaintingMode and then calls
        /// RefreshIcons, so the toolbar icon matches the new mode.
        /// </summary>
        void UsePaintingModeOne(object sender, RoutedEventArgs e)
        {
            try
            {
                chartBox.PaintingMode = PaintingMode.Clusters;
                RefreshIcons();
            }
            catch { }
        }

        void UsePaintingModeZero(object sender, RoutedEventArgs e)
        {
            try
            {
                chartBox.PaintingMode = PaintingMode.Default;
                RefreshIcons();
            }
            catch { }
        }

        void UsePaintingModeTwo(object sender, RoutedEventArgs e)
        {
            try
            {
                chartBox.PaintingMode = PaintingMode.Profile;
                RefreshIcons();
            }
            catch { }
        }

        void ToggleTopmost(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips the window's Topmost state. RefreshIcons then picks the sellIcon image
                // from the new value.
                Topmost = !Topmost;
                RefreshIcons();
            }
            catch { }
        }

        // Обновляет иконки панели инструментов
        void RefreshIcons()
        {
            try
            {
                // sellIcon shows one of two images depending on Topmost. buyIcon shows one of
                // three depending on PaintingMode, and any mode other than Clusters or Default
                // gets the last image. A new BitmapImage is built from a URI on every call.
                if (Topmost)
                    sellIcon.Source = new BitmapImage(new Uri(StringTable.aba(-1745232081)));
                else
                    sellIcon.Source = new BitmapImage(new Uri(StringTable.aba(-1745232680)));

                if (chartBox.PaintingMode == PaintingMode.Clusters)
                    buyIcon.Source = new BitmapImage(new Uri(StringTable.aba(-1745232767)));
                else if (chartBox.PaintingMode == PaintingMode.Default)
                    buyIcon.Source = new BitmapImage(new Uri(StringTable.aba(-1745232718)));
                else
                    buyIcon.Source = new BitmapImage(new Uri(StringTable.aba(-1745232799)));
            }
            catch { }
        }

        void OpenTickWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each child-window opener raises chartBox.CountOpenedWindows and records the new
                // window in its list, so Recalculate and PropagateToChildren can reach it later.
                chartBox.CountOpenedWindows++;
                // The tick window is built from the instrument rather than from chartBox, and it
                // is linked to the chart only after Show.
                TickWindow tickWindow = new TickWindow(instrument, null);
                tickWindow.Show();
                tickWindow.LinkToChart(chartBox);
                tickWindows.Add(tickWindow);
            }
            catch { }
        }

        void OpenTapeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                chartBox.CountOpenedWindows++;
                // Tape and spread-tape windows take chartBox directly in their constructors.
                TapeWindow tapeWindow = new TapeWindow(chartBox, null);
                tapeWindow.Show();
                tapeWindows.Add(tapeWindow);
            }
            catch { }
        }

        // SHOW new window SPREAD TICK 
        void OpenSpreadTapeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                chartBox.CountOpenedWindows++;
                SpreadTapeWindow spreadTickWindow = new SpreadTapeWindow(chartBox, null);
                spreadTickWindow.Show();
                spreadTapeWindows.Add(spreadTickWindow);
            }
            catch { }
        }


        public void ClosePosition(Position p)
        {
            try
            {
                // A position with Volume 0 has nothing to close, so no order is produced.
                if (p.Volume == 0)
                    return;
                // The feed registry builds the closing order from the position, and that order
                // then goes through SubmitOrder like any other.
                Order order_cl = AppState.FeedRegistry.gpw(p);
                SubmitOrder(order_cl);
            }
            catch (Exception ex)
            {
                // The inner try stops a failure while showing the error dialog from escaping the
                // handler.
                try
                {
                    Dialogs.dld(ex.Message, StringTable.aba(-1745232857),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch { }
            }
        }

        public void ModifyOrder(Order oldOrder, Order changes)
        {
            try
            {
                // When a strategy is attached, the change is routed through it instead of going
                // straight to the feed registry.
                if (strategy != null)
                {
                    strategy.CallModifyOrder(oldOrder, changes);
                }
                else
                {
                    AppState.FeedRegistry.ModifyOrder(oldOrder, changes);
                }
            }
            catch (Exception ex)
            {

                try
                {
                    Dialogs.dld(ex.Message, StringTable.aba(-1745232857),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch { }
            }
        }
        #endregion


        public void Recalculate()
        {
            try
            {
                // The window is shown only when its caption equals MainWindow.layoutName.
                // Otherwise chartBox is marked invisible, and the window leaves the taskbar and
                // hides.
                if (GetCaptionText() != MainWindow.layoutName)
                {
                    chartBox.IsVisible = false;
                    ShowInTaskbar = false;
                    Hide();
                }
                else
                {
                    chartBox.IsVisible = true;
                    ShowInTaskbar = true;
                    Show();
                }


                // Child windows are visited after the parent's own state is set. Tick and tape
                // windows are skipped when IsDisposed is set, and spread-tape windows when
                // isClosed is set.
                foreach (var tickWindow in tickWindows)
                {
                    if (!tickWindow.IsDisposed)
                        tickWindow.UpdateVisibility();
                }

                foreach (var tapeWindow in tapeWindows)
                {
                    if (!tapeWindow.IsDisposed)
                        tapeWindow.UpdateVisibility();
                }

                foreach (var tickWindow in spreadTapeWindows)
                {
                    if (!tickWindow.isClosed)
                        tickWindow.UpdateVisibility();
                }
            }
            catch { }


        }

        public void PropagateToChildren(string accaunt)
        {
            try
            {
                // The caption is set first because Recalculate compares it with the layout name to
                // decide visibility.
                SetCaptionText(accaunt);
                Recalculate();

                // Every child gets ApplyLayout with the same value. Unlike in Recalculate, these
                // loops do not check for disposed or closed windows.
                foreach (var tickWindow in tickWindows)
                {
                    tickWindow.ApplyLayout(accaunt);
                }

                foreach (var tapeWindow in tapeWindows)
                {
                    tapeWindow.ApplyLayout(accaunt);
                }

                foreach (var tickWindow in spreadTapeWindows)
                {
                    tickWindow.ApplyLayout(accaunt);
                }
            }
            catch { }
        }

        /// <summary>
        /// Установить фокус на окно
        /// </summary>
        public void SetFocus()
        {
            // The focus call is handed to the window's Dispatcher rather than run inline.
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => chartBox.Focus());
        }

        /// <summary>
        /// Инициализация окна
        /// </summary>
        public void Init()
        {
            try
            {
                mainMenu.Visibility = System.Windows.Visibility.Collapsed;


                // The chart-type handler is subscribed before chartBox.Init runs, so a type change
                // raised during Init already reaches UpdateClustersVisibility.
                chartBox.OnChangeChartType += UpdateClustersVisibility;
                // fullInit is passed with its current value. DisableMenus and EnableMenus change
                // it later.
                chartBox.Init(instrument, spreadInstrument, this, fullInit);

            }
            catch { }
        }

        #region interface IChart

        public void UpdateMaxScroll(int Maximum, bool isTicks)
        {
            Extensions.GuiAsync(Dispatcher, () =>
            {
                try
                {
                    // The horizontal scrollbar is hidden when Maximum is 0, or when a tick-based
                    // maximum arrives while the chart is in timeframe mode. Maximum 0 hides it
                    // whatever isTicks says. Any other case shows it and sets its Maximum.
                    if ((isTicks && chartBox.ChartType == ChartPeriod.TimeFrame) || Maximum == 0)
                    {
                        ScrolBarH.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ScrolBarH.Visibility = Visibility.Visible;
                        ScrolBarH.Maximum = Maximum;
                    }
                }
                catch { }
            });
        }

        #endregion

        public void ShowContextMenu(int x, int y)
        {
            try
            {
                // cur is ТекущаяЦенаНаКоторуюНаведенаМышь multiplied by chartBox.Step, with both
                // cast to decimal. A value of 12345 with a Step of 0.25 gives 3086.25. The
                // comparisons below use the unscaled value against _lastPrice.
                var cur = (decimal)chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь * (decimal)chartBox.Step;
                var lcur = chartBox._lastPrice;

                // Above _lastPrice, one set of texts is used and the two items get swapped images.
                // At or below it, the other set is used. In both cases the formatted text and the
                // Tag of both items carry cur.
                if (chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь > lcur)
                {
                    buyOrderItem.Text = string.Format(StringTable.aba(-1745232837), cur);
                    buyOrderItem.Tag = cur;
                    buyOrderItem.Image = SyveFen.Properties.Resources.kdh();


                    contextDetachItem.Text = string.Format(StringTable.aba(-1745232445), cur);
                    contextDetachItem.Tag = cur;
                    contextDetachItem.Image = SyveFen.Properties.Resources.jqp();
                }

                if (chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь <= lcur)
                {
                    buyOrderItem.Text = string.Format(StringTable.aba(-1745232403), cur);
                    buyOrderItem.Tag = cur;
                    buyOrderItem.Image = SyveFen.Properties.Resources.jqp();

                    contextDetachItem.Text = string.Format(StringTable.aba(-1745232394), cur);
                    contextDetachItem.Tag = cur;
                    contextDetachItem.Image = SyveFen.Properties.Resources.kdh();
                }

                // The title item's text and image follow the current compactMode, which
                // ToggleCompactMode flips.
                if (compactMode)
                {
                    contextTitleItem.Text = SyveFen.Properties.Resources.kfn();
                    contextTitleItem.Image = SyveFen.Properties.Resources.keh();
                }
                else
                {
                    contextTitleItem.Text = SyveFen.Properties.Resources.jwq();
                    contextTitleItem.Image = SyveFen.Properties.Resources.jwo();
                }
                // The menu opens at the given coordinates relative to chartBox.
                contextMenu.Show(chartBox, x, y);
            }
            catch { }
        }

        void ToggleCompactMode(object sender, EventArgs a)
        {
            try
            {
                // After the flag is flipped, UpdateToolBarVisibility applies it to the toolbar.
                compactMode = !compactMode;
                UpdateToolBarVisibility();
            }
            catch { }
        }

        public void UpdateValueScroll(int val)
        {
            Extensions.GuiAsync(Dispatcher, () =>
            {
                try
                {
                    // The scrollbar position is updated only while
                    // containerForCountOpenedTempWindow is 0. Any other value leaves it where it
                    // is.
                    if (containerForCountOpenedTempWindow == 0)
                        ScrolBarH.Value = val;
                }
                catch { }
            }
            );
        }

        public void DisableMenus()
        {
            Extensions.GuiAsync(Dispatcher, () =>
            {

                // Returns early if the toolbar is already off, so repeated calls do not clear
                // _quotes or debugText again. EnableMenus has the same guard for the on state.
                if (toolBarTray.IsEnabled == false)
                    return;
                // Turning the menus off also clears fullInit and empties _quotes. EnableMenus
                // restores fullInit and the enabled flags but does not refill _quotes.
                fullInit = false;

                ToolsParameters.IsEnabled = false;
                _quotes.Clear();

                toolBarTray.IsEnabled = false;
                debugText.Text = "";

            });
        }

        public void EnableMenus()
        {
            Extensions.GuiAsync(Dispatcher, () =>
            {
                if (toolBarTray.IsEnabled == true)
                    return;
                fullInit = true;
                ToolsParameters.IsEnabled = true;

                toolBarTray.IsEnabled = true;
                debugText.Text = "";

            });

        }

        public void ApplyTemplate(ChartTemplate template)
        {
            try
            {
                // Copies the template's values into the window's controls and into Topmost.
                scaleUpDown.Value = template.ChartScale;
                autoCloseCheckBox.IsChecked = template.ScaleByLowerValue;
                Topmost = template.AlwaysOnTop;
                // histogramInterval maps to combo indexes 1 through 6, so LastWeek selects index
                // 3. Any other value leaves the current selection unchanged.
                if (template.histogramInterval == AllPriceInterval.LastDay)
                    instrumentComboBox.SelectedIndex = 1;
                if (template.histogramInterval == AllPriceInterval.CurrentWeek)
                    instrumentComboBox.SelectedIndex = 2;
                if (template.histogramInterval == AllPriceInterval.LastWeek)
                    instrumentComboBox.SelectedIndex = 3;

                if (template.histogramInterval == AllPriceInterval.CurrentMonth)
                    instrumentComboBox.SelectedIndex = 4;

                if (template.histogramInterval == AllPriceInterval.LastMonth)
                    instrumentComboBox.SelectedIndex = 5;

                if (template.histogramInterval == AllPriceInterval.None)
                    instrumentComboBox.SelectedIndex = 6;


                opacityCheck.IsChecked = template.UseOpacility;
                mouseTextCheck.IsChecked = template.ShowTxtMouse;
                showGridCheckBox.IsChecked = template.ShowValueArea;

                // When ShowHistogram is false, only histogramOffRadio is checked. When it is true,
                // the radio matching typeHistogram is checked, and a type not listed here checks
                // none.
                if (template.ShowHistogram)
                {
                    if (template.typeHistogram == ClusterType.RightVolume) buyModeRadio.IsChecked = true;
                    if (template.typeHistogram == ClusterType.LeftBidAskDifference) clusterBidAskRadio.IsChecked = true;
                    if (template.typeHistogram == ClusterType.RightVolumeProfile) clusterDeltaRadio.IsChecked = true;
                    if (template.typeHistogram == ClusterType.RightDelta) clusterVolumeRadio.IsChecked = true;
                }
                else histogramOffRadio.IsChecked = true;

                // The property grids are bound to chartBox's settings objects, not to the
                // template.
                clusterPropertyGrid.SelectedObject = chartBox.ClusterSettings;
                generalPropertyGrid.SelectedObject = chartBox.Settings;

                // Cluster controls are refreshed for the current BarsType. Icons are redrawn
                // because Topmost may have changed above.
                UpdateClustersVisibility(chartBox.BarsType);

                RefreshIcons();
            }
            catch { }
        }
    }
}
