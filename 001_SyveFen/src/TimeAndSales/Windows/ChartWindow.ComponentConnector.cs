/*
 * Connects the chart window's markup elements to fields and event handlers while WPF loads the
 * window. WPF calls Connect once per connection id with the created element, and each case either
 * stores that element in a field, attaches handlers to it, or does both, and then returns. Several
 * handlers are inline lambdas that turn control state into chart or trading state. These lambdas
 * share window fields such as chartBox, portfolio, security, strategy and orderTypeComboBox, and
 * they swallow any exception. The account, order-type and time-in-force combo boxes feed each
 * other through those shared fields and through selection changes made in code.
 */
namespace TimeAndSales.Windows
{
    using SyveFen;
    using SyveFen.Chartingg.ChartControl;
    using OBVENO.Types;
    using CustomStrategies;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Xceed.Wpf.Toolkit;

    public sealed partial class ChartWindow : Window, IComponentConnector
    {
        /// <summary>
        /// WPF calls this while the window's markup loads, once for each element that carries a
        /// name or an event hookup. connectionId identifies the element and target is the created
        /// instance. Each case casts target to the control type for that id, so the ids and types
        /// here must match the markup. A type that doesn't match throws InvalidCastException during
        /// loading. Cases that store a field make the control reachable from other code. Cases that
        /// only attach a handler leave the element without a field.
        /// </summary>
        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids run from 1 to 0x99 (153), written as a mix of decimal and hex literals of one
            // sequence. For example, 0x10 is 16, and case 20 follows case 0x13 (19).
            int num = connectionId;
            switch (num)
            {
                // Id 1 is the window itself. Closing the window and key presses on it go to
                // OnWindowClosed, HandleKeyDown and HandleKeyUp. The same key handlers are
                // attached again to the order-entry controls further down, so they receive events
                // from several sources.
                case 1:
                    ((ChartWindow) target).Closed += new EventHandler(this.OnWindowClosed);
                    ((ChartWindow) target).KeyDown += new KeyEventHandler(this.HandleKeyDown);
                    ((ChartWindow) target).KeyUp += new KeyEventHandler(this.HandleKeyUp);
                    // Every case ends with return, so at most one case runs per call, and a known
                    // id never reaches the line after the switch.
                    return;

                case 2:
                    // The Windows Forms host is only stored, and no events are attached to it.
                    this.chartHost = (WindowsFormsHost) target;
                    return;

                case 3:
                    // The scroll bar is stored so the lambda below can read its Maximum each time
                    // it scrolls.
                    this.chartScrollBar = (ScrollBar) target;
                    // The scroll position is passed to chartBox.Scroll as whole numbers. NewValue
                    // and Maximum are doubles cast to int, which truncates toward zero, so
                    // NewValue 42.7 with Maximum 100 becomes Scroll(42, 100).
                    this.chartScrollBar.Scroll += delegate (object o, ScrollEventArgs p) {
                        // Any exception from the call is caught and dropped, including one raised
                        // when chartBox is null. A failed scroll therefore leaves the chart as it
                        // was and reports nothing.
                        try
                        {
                            this.chartBox.Scroll((int) p.NewValue, (int) this.chartScrollBar.Maximum);
                        }
                        catch
                        {
                        }
                    };
                    return;

                case 4:
                    // The main menu is only stored.
                    this.mainMenu = (System.Windows.Controls.Menu) target;
                    return;

                // Ids 5 through 0x1d (29) each store a menu item in its own field, and all of them
                // attach the same OnClusterTypeClick handler. Anything that should differ per item
                // has to be decided from the sender inside that handler.
                case 5:
                    this.fileMenuItem = (MenuItem) target;
                    this.fileMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 6:
                    this.openMenuItem = (MenuItem) target;
                    this.openMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 7:
                    this.saveMenuItem = (MenuItem) target;
                    this.saveMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 8:
                    this.viewMenuItem = (MenuItem) target;
                    this.viewMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 9:
                    this.panelsMenuItem = (MenuItem) target;
                    this.panelsMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 10:
                    this.settingsMenuItem = (MenuItem) target;
                    this.settingsMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 11:
                    this.toolsMenuItem = (MenuItem) target;
                    this.toolsMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 12:
                    this.tapeMenuItem = (MenuItem) target;
                    this.tapeMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 13:
                    this.tickMenuItem = (MenuItem) target;
                    this.tickMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 14:
                    this.depthMenuItem = (MenuItem) target;
                    this.depthMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 15:
                    this.windowMenuItem = (MenuItem) target;
                    this.windowMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x10:
                    this.helpMenuItem = (MenuItem) target;
                    // helpMenuItem, aboutMenuItem and exitMenuItem go through the shared
                    // OnClusterTypeClick handler as well; no separate handler is attached to them
                    // here.
                    this.helpMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x11:
                    this.aboutMenuItem = (MenuItem) target;
                    this.aboutMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x12:
                    this.exitMenuItem = (MenuItem) target;
                    this.exitMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x13:
                    this.layoutMenuItem = (MenuItem) target;
                    this.layoutMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 20:
                    this.templateMenuItem = (MenuItem) target;
                    this.templateMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x15:
                    this.zoomMenuItem = (MenuItem) target;
                    this.zoomMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x16:
                    this.gridMenuItem = (MenuItem) target;
                    this.gridMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x17:
                    this.colorMenuItem = (MenuItem) target;
                    this.colorMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x18:
                    this.fontMenuItem = (MenuItem) target;
                    this.fontMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x19:
                    this.alertMenuItem = (MenuItem) target;
                    this.alertMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x1a:
                    this.soundMenuItem = (MenuItem) target;
                    this.soundMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x1b:
                    this.exportMenuItem = (MenuItem) target;
                    this.exportMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x1c:
                    this.importMenuItem = (MenuItem) target;
                    this.importMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 0x1d:
                    this.printMenuItem = (MenuItem) target;
                    // printMenuItem is the last item that shares OnClusterTypeClick.
                    this.printMenuItem.Click += new RoutedEventHandler(this.OnClusterTypeClick);
                    return;

                case 30:
                    // The toolbar tray is only stored.
                    this.toolBarTray = (System.Windows.Controls.ToolBarTray) target;
                    return;

                // From id 0x1f (31) to 0x41 (65), every element except the image at 0x20 is a menu
                // item that is not kept in a field. Each gets its own Click handler, so later code
                // cannot reach these items through a field.
                case 0x1f:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnTogglePropertyPanelClicked);
                    return;

                // If this image's source fails to load, WPF raises ImageFailed and
                // HandleBindingError receives it.
                case 0x20:
                    ((System.Windows.Controls.Image) target).ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(this.HandleBindingError);
                    return;

                // These items choose the bar style. Ids 0x21 to 0x24 are wired to
                // OnBarsType4Clicked, OnBarsType0Clicked, OnBarsType2Clicked and
                // OnBarsType3Clicked, in that order, so the id order is not the type order.
                case 0x21:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnBarsType4Clicked);
                    return;

                case 0x22:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnBarsType0Clicked);
                    return;

                case 0x23:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnBarsType2Clicked);
                    return;

                case 0x24:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnBarsType3Clicked);
                    return;

                // Bar width and volume histogram items each have a dedicated handler.
                case 0x25:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnBarWidth100Clicked);
                    return;

                case 0x26:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnVolumeHistogramClicked);
                    return;

                // Ids 0x27 through 0x38 add chart objects: a marker, trend, vertical and
                // horizontal lines, a Fibonacci retracement, a ruler, shapes, text and price
                // labels, dots and arrows. Each item has its own handler, named after the object
                // it adds.
                case 0x27:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.AddAboveAskBelowBidMarker);
                    return;

                case 40:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddTrendLineClicked);
                    return;

                case 0x29:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddVerticalLineClicked);
                    return;

                case 0x2a:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddHorizontalLineClicked);
                    return;

                case 0x2b:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddFiboRetracementClicked);
                    return;

                case 0x2c:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddRulerClicked);
                    return;

                case 0x2d:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddTriangleClicked);
                    return;

                case 0x2e:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddRectangleClicked);
                    return;

                case 0x2f:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddHistogramClicked);
                    return;

                case 0x30:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddTextMetkaClicked);
                    return;

                case 0x31:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddLabelClicked);
                    return;

                case 50:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddRightPriceMetkaClicked);
                    return;

                case 0x33:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddLeftPriceMetkaClicked);
                    return;

                case 0x34:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddDotClicked);
                    return;

                case 0x35:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddDiamondClicked);
                    return;

                case 0x36:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddSquareClicked);
                    return;

                case 0x37:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddUpArrowClicked);
                    return;

                case 0x38:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnAddDownArrowClicked);
                    return;

                // Ids 0x39 through 0x3f are the editing commands: delete, select all, copy, paste
                // and undo. Each is bound to its own handler.
                case 0x39:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnDeleteSelectedClicked);
                    return;

                case 0x3a:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnDeleteAllClicked);
                    return;

                case 0x3b:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnSelectAllClicked);
                    return;

                case 60:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnCopyAllClicked);
                    return;

                case 0x3d:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnCopySelectedClicked);
                    return;

                case 0x3e:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnPasteClicked);
                    return;

                case 0x3f:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnUndoClicked);
                    return;

                // These two items open dialogs: the drawing objects dialog and the settings
                // dialog.
                case 0x40:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenDrawingObjectsDialog);
                    return;

                case 0x41:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnShowSettingsDialogClicked);
                    return;

                case 0x42:
                    // The toolbar's own menu is stored, separately from mainMenu.
                    this.toolBarMenu = (System.Windows.Controls.Menu) target;
                    return;

                case 0x43:
                    // This combo box chooses the price interval that chartBox uses for its
                    // histogram and default range.
                    this.instrumentComboBox = (ComboBox) target;
                    // The selected index maps to an interval. For example, index 3 gives LastWeek.
                    // If the chart's HistogramInterval is Custom, it stays Custom, but
                    // DefaultAllPriceInterval still becomes LastWeek, and the chart redraws.
                    this.instrumentComboBox.SelectionChanged += delegate (object o, SelectionChangedEventArgs s) {
                        // ToDay is the fallback. It covers index 0, the index -1 of an empty
                        // selection, and any index above 6.
                        AllPriceInterval allPrice = AllPriceInterval.ToDay;
                        try
                        {
                            // The checks are independent ifs, but SelectedIndex has one value, so
                            // at most one of them changes allPrice.
                            if (this.instrumentComboBox.SelectedIndex == 1)
                            {
                                allPrice = AllPriceInterval.ThisWeek;
                            }
                            if (this.instrumentComboBox.SelectedIndex == 2)
                            {
                                allPrice = AllPriceInterval.Session;
                            }
                            if (this.instrumentComboBox.SelectedIndex == 3)
                            {
                                allPrice = AllPriceInterval.LastWeek;
                            }
                            if (this.instrumentComboBox.SelectedIndex == 4)
                            {
                                allPrice = AllPriceInterval.CurrentMonth;
                            }
                            if (this.instrumentComboBox.SelectedIndex == 5)
                            {
                                allPrice = AllPriceInterval.LastMonth;
                            }
                            if (this.instrumentComboBox.SelectedIndex == 6)
                            {
                                allPrice = AllPriceInterval.Contract;
                            }
                            // When chartBox is null, the chosen interval is computed and then
                            // dropped, with no redraw.
                            if (this.chartBox != null)
                            {
                                // A Custom histogram interval is kept, so a user-defined range is
                                // not replaced by a preset.
                                if (this.chartBox.HistogramInterval != AllPriceInterval.Custom)
                                {
                                    this.chartBox.HistogramInterval = allPrice;
                                }
                                // The default interval is updated in every case, including when
                                // the histogram interval was left as Custom.
                                this.chartBox.DefaultAllPriceInterval = allPrice;
                                // The redraw comes after both properties are set, so one draw
                                // reflects the new values.
                                this.chartBox.DrawNow(false);
                            }
                        }
                        catch
                        {
                        }
                    };
                    return;

                case 0x44:
                    // Ids 0x44 to 0x48 are five radio buttons that share OnHistogramTypeChanged on
                    // Checked. Checked fires for the button that becomes selected, not for the one
                    // that is cleared.
                    this.buyModeRadio = (System.Windows.Controls.RadioButton) target;
                    this.buyModeRadio.Checked += new RoutedEventHandler(this.OnHistogramTypeChanged);
                    return;

                case 0x45:
                    this.clusterBidAskRadio = (RadioButton) target;
                    this.clusterBidAskRadio.Checked += new RoutedEventHandler(this.OnHistogramTypeChanged);
                    return;

                case 70:
                    this.clusterDeltaRadio = (RadioButton) target;
                    this.clusterDeltaRadio.Checked += new RoutedEventHandler(this.OnHistogramTypeChanged);
                    return;

                case 0x47:
                    this.clusterVolumeRadio = (RadioButton) target;
                    this.clusterVolumeRadio.Checked += new RoutedEventHandler(this.OnHistogramTypeChanged);
                    return;

                case 0x48:
                    this.histogramOffRadio = (RadioButton) target;
                    this.histogramOffRadio.Checked += new RoutedEventHandler(this.OnHistogramTypeChanged);
                    return;

                case 0x49:
                    // These check boxes use Click rather than Checked. Their handlers run on user
                    // clicks, but not when IsChecked is set from code.
                    this.opacityCheck = (System.Windows.Controls.CheckBox) target;
                    this.opacityCheck.Click += new RoutedEventHandler(this.OnOpacityChanged);
                    return;

                case 0x4a:
                    this.mouseTextCheck = (System.Windows.Controls.CheckBox) target;
                    this.mouseTextCheck.Click += new RoutedEventHandler(this.OnMouseTextChanged);
                    return;

                case 0x4b:
                    // showGridCheckBox is wired to OnValueAreaChanged. The handler decides what a
                    // click does, not the field name.
                    this.showGridCheckBox = (System.Windows.Controls.CheckBox) target;
                    this.showGridCheckBox.Click += new RoutedEventHandler(this.OnValueAreaChanged);
                    return;

                // These two items toggle the first and second historical lines.
                case 0x4c:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnFirstHistoricalLineClicked);
                    return;

                case 0x4d:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OnSecondHistoricalLineClicked);
                    return;

                // Ids 0x4e to 0x50 open the tick, tape and spread tape windows.
                case 0x4e:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenTickWindow);
                    return;

                case 0x4f:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenTapeWindow);
                    return;

                case 80:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenSpreadTapeWindow);
                    return;

                case 0x51:
                    // The trading menu item is stored without a handler.
                    this.tradingMenuItem = (MenuItem) target;
                    return;

                // This item sets LinkedWindowsMode to its zero value and calls
                // OnHistDiapasonChanged before redrawing. Any exception is swallowed.
                case 0x52:
                    ((MenuItem) target).Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs s) {
                        try
                        {
                            this.chartBox.LinkedWindowsMode = 0;
                            // The Horizaontal item below redraws without this call, so only the
                            // zero-mode item raises this notification.
                            this.chartBox.OnHistDiapasonChanged();
                            this.chartBox.DrawNow(false);
                        }
                        catch
                        {
                        }
                    });
                    return;

                case 0x53:
                    ((MenuItem) target).Click += new RoutedEventHandler(delegate (object o, RoutedEventArgs s) {
                        try
                        {
                            // This sets the horizontal linked mode and redraws without further
                            // notification.
                            this.chartBox.LinkedWindowsMode = LinkedWindowsMode.Horizaontal;
                            this.chartBox.DrawNow(false);
                        }
                        catch
                        {
                        }
                    });
                    return;

                case 0x54:
                    // The buy icon image is only stored. The sell icon at id 0x59 is stored the
                    // same way.
                    this.buyIcon = (System.Windows.Controls.Image) target;
                    return;

                // Ids 0x55 to 0x57 map to UsePaintingModeOne, UsePaintingModeZero and
                // UsePaintingModeTwo, in that order.
                case 0x55:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.UsePaintingModeOne);
                    return;

                case 0x56:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.UsePaintingModeZero);
                    return;

                case 0x57:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.UsePaintingModeTwo);
                    return;

                // This item calls ToggleTopmost, which switches whether the window stays above
                // others.
                case 0x58:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.ToggleTopmost);
                    return;

                case 0x59:
                    this.sellIcon = (System.Windows.Controls.Image) target;
                    return;

                case 90:
                    // The order menu item is stored, and its click goes to HandlePlaceholderClick.
                    this.orderMenuItem = (MenuItem) target;
                    this.orderMenuItem.Click += new RoutedEventHandler(this.HandlePlaceholderClick);
                    return;

                case 0x5b:
                    // The scale spinner at 0x5b and the check box at 0x5c are stored without
                    // handlers, so editing them raises nothing here.
                    this.scaleUpDown = (IntegerUpDown) target;
                    return;

                case 0x5c:
                    this.autoCloseCheckBox = (System.Windows.Controls.CheckBox) target;
                    return;

                case 0x5d:
                    ((System.Windows.Controls.Button) target).Click += new RoutedEventHandler(this.ApplyScaleSettings);
                    return;

                case 0x5e:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenSettingsDialog);
                    return;

                case 0x5f:
                    // stopLossMenuItem is stored without a handler.
                    this.stopLossMenuItem = (MenuItem) target;
                    return;

                case 0x60:
                    // Ids 0x60 to 0x66 each store a menu item and attach the same SetTimeFrame
                    // handler. Any per-item behaviour has to come from the sender.
                    this.takeProfitMenuItem = (MenuItem) target;
                    this.takeProfitMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 0x61:
                    this.breakEvenMenuItem = (MenuItem) target;
                    this.breakEvenMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 0x62:
                    this.trailingMenuItem = (MenuItem) target;
                    this.trailingMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 0x63:
                    this.ocoMenuItem = (MenuItem) target;
                    this.ocoMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 100:
                    this.bracketMenuItem = (MenuItem) target;
                    this.bracketMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 0x65:
                    this.reverseMenuItem = (MenuItem) target;
                    this.reverseMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 0x66:
                    this.flattenMenuItem = (MenuItem) target;
                    this.flattenMenuItem.Click += new RoutedEventHandler(this.SetTimeFrame);
                    return;

                case 0x67:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenChartDialog);
                    return;

                case 0x68:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.OpenOwnedDialog);
                    return;

                case 0x69:
                    // cancelMenuItem's click goes to ToggleSettingsPanel.
                    this.cancelMenuItem = (MenuItem) target;
                    this.cancelMenuItem.Click += new RoutedEventHandler(this.ToggleSettingsPanel);
                    return;

                case 0x6a:
                    // The chart trader grid and the order panel canvas are stored. The order
                    // panel's DesignMode is driven by the menu item at id 0x6d.
                    this.chartTraderGrid = (Grid) target;
                    return;

                case 0x6b:
                    this.orderPanel = (DesigningCanvas) target;
                    return;

                case 0x6c:
                    ((MenuItem) target).Click += new RoutedEventHandler(this.ShowOrdersTab);
                    return;

                case 0x6d:
                    // The trading panel item copies its own IsChecked state into
                    // orderPanel.DesignMode on each click. It reads orderPanel, which is connected
                    // at id 0x6b before this item.
                    this.tradingPanelMenuItem = (MenuItem) target;
                    this.tradingPanelMenuItem.Click += delegate (object o, RoutedEventArgs s) {
                        this.orderPanel.DesignMode = this.tradingPanelMenuItem.IsChecked;
                    };
                    return;

                case 110:
                    // Ids 110 to 120 bind each button field to exactly one handler. The handler
                    // decides the action, so closeButton runs OnBuyVolumeClick and applyButton
                    // runs CancelAccountOrders.
                    this.buyButton = (System.Windows.Controls.Button) target;
                    this.buyButton.Click += new RoutedEventHandler(this.OnBuyMarketClick);
                    return;

                case 0x6f:
                    this.sellButton = (System.Windows.Controls.Button) target;
                    this.sellButton.Click += new RoutedEventHandler(this.OnSellMarketClick);
                    return;

                case 0x70:
                    this.closeButton = (System.Windows.Controls.Button) target;
                    this.closeButton.Click += new RoutedEventHandler(this.OnBuyVolumeClick);
                    return;

                case 0x71:
                    this.reverseButton = (System.Windows.Controls.Button) target;
                    this.reverseButton.Click += new RoutedEventHandler(this.OnSellVolumeClick);
                    return;

                case 0x72:
                    this.flattenButton = (System.Windows.Controls.Button) target;
                    this.flattenButton.Click += new RoutedEventHandler(this.OnBuyLotsClick);
                    return;

                case 0x73:
                    this.cancelAllButton = (System.Windows.Controls.Button) target;
                    this.cancelAllButton.Click += new RoutedEventHandler(this.OnSellLotsClick);
                    return;

                case 0x74:
                    this.cancelBuyButton = (System.Windows.Controls.Button) target;
                    this.cancelBuyButton.Click += new RoutedEventHandler(this.CancelOrdersForSecurity);
                    return;

                case 0x75:
                    this.cancelSellButton = (System.Windows.Controls.Button) target;
                    this.cancelSellButton.Click += new RoutedEventHandler(this.CancelBuyOrders);
                    return;

                case 0x76:
                    this.moveStopButton = (System.Windows.Controls.Button) target;
                    this.moveStopButton.Click += new RoutedEventHandler(this.CancelSellOrders);
                    return;

                case 0x77:
                    this.moveTargetButton = (System.Windows.Controls.Button) target;
                    this.moveTargetButton.Click += new RoutedEventHandler(this.ClosePosition2);
                    return;

                case 120:
                    this.applyButton = (System.Windows.Controls.Button) target;
                    this.applyButton.Click += new RoutedEventHandler(this.CancelAccountOrders);
                    return;

                case 0x79:
                    // The bid and ask labels are stored with no events, like the other labels
                    // below.
                    this.bidLabel = (System.Windows.Controls.Label) target;
                    return;

                case 0x7a:
                    this.askLabel = (System.Windows.Controls.Label) target;
                    return;

                case 0x7b:
                    // Ids 0x7b to 0x7d store three TraderPanel instances in separate fields.
                    this.spreadTraderPanel = (TraderPanel) target;
                    return;

                case 0x7c:
                    this.depthTraderPanel = (TraderPanel) target;
                    return;

                case 0x7d:
                    this.domTraderPanel = (TraderPanel) target;
                    return;

                case 0x7e:
                    // The account grid and the separator rectangle are only stored.
                    this.accountGrid = (Grid) target;
                    return;

                case 0x7f:
                    this.separatorRectangle = (Rectangle) target;
                    return;

                case 0x80:
                    // The account and volume labels are only stored.
                    this.accountLabel = (System.Windows.Controls.Label) target;
                    return;

                case 0x81:
                    this.volumeLabel = (System.Windows.Controls.Label) target;
                    return;

                case 130:
                    // The account combo box shares the window's key and mouse-wheel handlers. Its
                    // PreviewKeyDown goes to HandleShortcutKey.
                    this.accountComboBox = (ComboBox) target;
                    this.accountComboBox.KeyUp += new KeyEventHandler(this.HandleKeyUp);
                    this.accountComboBox.PreviewKeyDown += new KeyEventHandler(this.HandleShortcutKey);
                    this.accountComboBox.PreviewMouseWheel += new MouseWheelEventHandler(this.HandleMouseWheel);
                    // A change of account rebuilds the trading context in order. It sets the
                    // portfolio, then the security, then the strategy list and selection, then the
                    // chart's portfolio, and finally the positions. An exception at any step stops
                    // the rest, so fields set before that step keep their new values.
                    this.accountComboBox.SelectionChanged += delegate (object sender, SelectionChangedEventArgs args) {
                        try
                        {
                            // A null SelectedItem gives a null portfolio, which the null checks
                            // below depend on. An item of another type throws, and the whole
                            // update is abandoned.
                            this.portfolio = (OBVENO.DataFeedsCore.Portfolio) this.accountComboBox.SelectedItem;
                            // A spread window looks up its security from spreadInstrument alone.
                            // Other windows look it up from the instrument and the chosen
                            // portfolio.
                            if (!this.isSpread)
                            {
                                this.security = AppState.FeedRegistry.GetSecurity(this.instrument, this.portfolio);
                            }
                            else
                            {
                                this.security = AppState.FeedRegistry.GetSpreadSecurity(this.spreadInstrument);
                            }
                            // The filter keeps strategies whose Portfolio and Security equal the
                            // current ones. Where is lazy, so it is evaluated in the foreach
                            // below, after the list has been trimmed.
                            List<IStrategy> list = this.strategies;
                            Func<IStrategy, bool> predicate = null;
                            if (predicate == null)
                            {
                                predicate = candidate => candidate.Portfolio == this.portfolio && candidate.Security == this.security;
                            }
                            IEnumerable<IStrategy> enumerable = list.Where<IStrategy>(predicate);
                            // The first two entries are fixed: index 0 clears the strategy and
                            // index 1 opens the selection dialog, as in the handler for id 0x8a.
                            // All later entries are removed from the end, so a count of 5 drops
                            // indices 4, 3 and 2.
                            while (this.orderTypeComboBox.Items.Count > 2)
                            {
                                this.orderTypeComboBox.Items.RemoveAt(this.orderTypeComboBox.Items.Count - 1);
                            }
                            // The strategies that match the new portfolio and security are
                            // appended after the two fixed entries.
                            foreach (IStrategy strategy in enumerable)
                            {
                                this.orderTypeComboBox.Items.Add(strategy);
                            }
                            // Setting SelectedItem or SelectedIndex from code raises the
                            // order-type SelectionChanged handler. That handler then sets
                            // strategy, or clears it for index 0.
                            if ((this.portfolio != null) && (this.security != null))
                            {
                                // strategiesByPortfolio is a two-level lookup, first by portfolio
                                // and then by security. A remembered strategy is restored only
                                // when both keys exist.
                                if (this.strategiesByPortfolio.ContainsKey(this.portfolio) && this.strategiesByPortfolio[this.portfolio].ContainsKey(this.security))
                                {
                                    this.orderTypeComboBox.SelectedItem = this.strategiesByPortfolio[this.portfolio][this.security];
                                }
                                else
                                {
                                    // With no remembered strategy, the box selects index 0, which
                                    // clears the current strategy.
                                    this.orderTypeComboBox.SelectedIndex = 0;
                                }
                            }
                            // The chart receives the portfolio even when it is null, before the
                            // null check for the positions below.
                            this.chartBox.SetPortfolio(this.portfolio);
                            if ((this.portfolio != null) && (this.security != null))
                            {
                                // Positions are matched by account id and by instrument. Two
                                // position objects for the same account and instrument therefore
                                // both count.
                                List<OBVENO.DataFeedsCore.Position> list2 = AppState.FeedRegistry.Positions.Where<OBVENO.DataFeedsCore.Position>(entry => ((entry.Portfolio.AccountID == this.portfolio.AccountID) && (entry.Security.Instrument == this.security.Instrument))).ToList<OBVENO.DataFeedsCore.Position>();
                                // When no position matches, a blank Position carrying only the
                                // security and portfolio is added. The chart and ReceivePositions
                                // always receive at least one entry.
                                if (!CollectionHelpers.HasItems<OBVENO.DataFeedsCore.Position>(list2))
                                {
                                    list2.Add(new OBVENO.DataFeedsCore.Position { 
                                        Security = this.security,
                                        Portfolio = this.portfolio
                                    });
                                }
                                // Each position is passed to the chart's PnL display in turn.
                                // currentPosition ends up holding the last entry in the list.
                                foreach (OBVENO.DataFeedsCore.Position position in list2)
                                {
                                    this.currentPosition = position;
                                    this.chartBox.ReceivePnL(position);
                                }
                                // The whole list is passed on once, after the per-position chart
                                // updates.
                                this.ReceivePositions(list2);
                            }
                        }
                        catch
                        {
                        }
                    };
                    return;

                case 0x83:
                    // On this spinner, KeyDown goes to HandleShortcutKey and PreviewKeyDown goes
                    // to HandleKeyDown. This is the reverse of the pairing on the tif and
                    // order-type combo boxes.
                    this.volumeUpDown = (IntegerUpDown) target;
                    this.volumeUpDown.KeyDown += new KeyEventHandler(this.HandleShortcutKey);
                    this.volumeUpDown.KeyUp += new KeyEventHandler(this.HandleKeyUp);
                    this.volumeUpDown.PreviewKeyDown += new KeyEventHandler(this.HandleKeyDown);
                    this.volumeUpDown.PreviewMouseWheel += new MouseWheelEventHandler(this.HandleMouseWheel);
                    // Changes to the volume value are reported through ValueChanged.
                    this.volumeUpDown.ValueChanged += new RoutedPropertyChangedEventHandler<object>(this.OnVolumeValueChanged);
                    return;

                case 0x84:
                    // The time-in-force and OCO labels are only stored.
                    this.tifLabel = (Label) target;
                    return;

                case 0x85:
                    this.ocoLabel = (Label) target;
                    return;

                case 0x86:
                    // The time-in-force combo box uses the same key and wheel wiring as the
                    // order-type box.
                    this.tifComboBox = (ComboBox) target;
                    this.tifComboBox.KeyDown += new KeyEventHandler(this.HandleKeyDown);
                    this.tifComboBox.KeyUp += new KeyEventHandler(this.HandleKeyUp);
                    this.tifComboBox.PreviewKeyDown += new KeyEventHandler(this.HandleShortcutKey);
                    this.tifComboBox.PreviewMouseWheel += new MouseWheelEventHandler(this.HandleMouseWheel);
                    this.tifComboBox.SelectionChanged += delegate (object sender, SelectionChangedEventArgs args) {
                        ComboBoxItem item=null;
                        try
                        {
                            // A selection change that adds no item makes AddedItems[0] throw. The
                            // exception is swallowed and expiryType keeps its previous value.
                            item = (ComboBoxItem) args.AddedItems[0];
                            // The comparison is exact and case-sensitive, so "Custom" selects
                            // TimeInForce.Custom and any other text selects Default. A Content
                            // that is not a string throws and leaves expiryType unchanged.
                            this.expiryType = ((string) item.Content == "Custom") ? TimeInForce.Custom : TimeInForce.Default;
                        }
                        catch
                        {
                        }
                    };
                    return;

                case 0x87:
                    // The OCO group text box raises OnOcoGroupChanged on every edit of its text.
                    this.ocoGroupBox = (WatermarkTextBox) target;
                    this.ocoGroupBox.TextChanged += new TextChangedEventHandler(this.OnOcoGroupChanged);
                    return;

                case 0x88:
                    // The order-type grid and its label are only stored.
                    this.orderTypeGrid = (Grid) target;
                    return;

                case 0x89:
                    this.orderTypeLabel = (Label) target;
                    return;

                case 0x8a:
                    // The order-type combo box holds two fixed entries followed by strategies. The
                    // account handler above fills it, and its own SelectionChanged sets the active
                    // strategy.
                    this.orderTypeComboBox = (ComboBox) target;
                    this.orderTypeComboBox.KeyDown += new KeyEventHandler(this.HandleKeyDown);
                    this.orderTypeComboBox.KeyUp += new KeyEventHandler(this.HandleKeyUp);
                    this.orderTypeComboBox.PreviewKeyDown += new KeyEventHandler(this.HandleShortcutKey);
                    this.orderTypeComboBox.PreviewMouseWheel += new MouseWheelEventHandler(this.HandleMouseWheel);
                    // Index 0 clears the strategy, index 1 opens the strategy selection dialog,
                    // and any higher index activates the strategy at that position. An index of -1
                    // matches none of these and leaves strategy unchanged.
                    this.orderTypeComboBox.SelectionChanged += delegate (object sender, SelectionChangedEventArgs args) {
                        try
                        {
                            if (this.orderTypeComboBox.SelectedIndex == 0)
                            {
                                this.strategy = null;
                            }
                            if (this.orderTypeComboBox.SelectedIndex == 1)
                            {
                                Action<IStrategy> action = null;
                                if (action == null)
                                {
                                    action = new Action<IStrategy>(this.OnStrategyAdded);
                                }
                                // The dialog is modal and owned by this window. OnStrategyAdded is
                                // subscribed only while the dialog is open and is removed after
                                // ShowDialog returns.
                                StrategySelectionDialog dialog = new StrategySelectionDialog();
                                dialog.Owner = this;
                                dialog.AddStrategyHandler(action);
                                dialog.ShowDialog();
                                dialog.RemoveStrategyHandler(action);
                            }
                            if (this.orderTypeComboBox.SelectedIndex > 1)
                            {
                                // Items above index 1 are IStrategy instances added by the account
                                // handler or by OnStrategyAdded. Any other item type fails the
                                // cast and is swallowed.
                                IStrategy strategy = (IStrategy) this.orderTypeComboBox.SelectedItem;
                                this.strategy = strategy;
                                // pendingStrategies records strategies whose OnMessages is already
                                // routed to LogMessage. Selecting the same strategy again does not
                                // add a second subscription.
                                if (!this.pendingStrategies.Contains(strategy))
                                {
                                    this.strategy.OnMessages += new Action<string>(this.LogMessage);
                                    this.pendingStrategies.Add(strategy);
                                }
                            }
                        }
                        catch
                        {
                        }
                    };
                    return;

                case 0x8b:
                    ((System.Windows.Controls.Image) target).MouseLeftButtonUp += new MouseButtonEventHandler(this.OpenStrategyDialog);
                    ((System.Windows.Controls.Image) target).ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(this.HandleDataLoadError);
                    return;

                case 140:
                    // The settings group box is only stored.
                    this.settingsGroupBox = (GroupBox) target;
                    return;

                case 0x8d:
                    // The toggle's Checked and Unchecked events both call ToggleOrderPlacerActive,
                    // so the handler has to read the toggle's current state to know which way it
                    // switched.
                    this.activeToggle = (ToggleSwitch.HorizontalToggleSwitch) target;
                    this.activeToggle.Checked += new RoutedEventHandler(this.ToggleOrderPlacerActive);
                    this.activeToggle.Unchecked += new RoutedEventHandler(this.ToggleOrderPlacerActive);
                    return;

                case 0x8e:
                    // The property grid panel, tab control and tabs are stored. Each of the
                    // general, display and advanced tabs has its own PropertyGrid field.
                    this.propertyGridPanel = (Grid) target;
                    return;

                case 0x8f:
                    this.mainTabs = (TabControl) target;
                    return;

                case 0x90:
                    this.generalTab = (TabItem) target;
                    return;

                case 0x91:
                    this.generalPropertyGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid) target;
                    return;

                case 0x92:
                    this.buttonPanel = (System.Windows.Controls.WrapPanel) target;
                    return;

                case 0x93:
                    this.okButton = (System.Windows.Controls.Button) target;
                    // This button restores the chart settings to their defaults, then refreshes
                    // the general property grid so it shows the reset values, then redraws. Any
                    // exception is swallowed.
                    this.okButton.Click += delegate (object sender, RoutedEventArgs args) {
                        try
                        {
                            this.chartBox.Settings.ResetDefault();
                            this.generalPropertyGrid.Update();
                            this.chartBox.DrawNow(false);
                        }
                        catch
                        {
                        }
                    };
                    return;

                case 0x94:
                    this.cancelOptionsButton = (System.Windows.Controls.Button) target;
                    // The cancel button here and the apply button at id 0x99 share
                    // OnHideNoticeClick.
                    this.cancelOptionsButton.Click += new RoutedEventHandler(this.OnHideNoticeClick);
                    return;

                case 0x95:
                    this.displayTab = (TabItem) target;
                    return;

                case 150:
                    this.clusterPropertyGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid) target;
                    return;

                case 0x97:
                    this.advancedTab = (TabItem) target;
                    return;

                case 0x98:
                    this.advancedPropertyGrid = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid) target;
                    return;

                case 0x99:
                    this.applyOptionsButton = (System.Windows.Controls.Button) target;
                    this.applyOptionsButton.Click += new RoutedEventHandler(this.OnHideNoticeClick);
                    return;
            }
            // Every case returns, so this line runs only for an id outside 1 to 153.
            this.isInitialized = true;
        }
    }
}
