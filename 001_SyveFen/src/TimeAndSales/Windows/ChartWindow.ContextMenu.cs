/*
 * Sets up the chart window's right-click menu and handles the actions it triggers.
 * BuildContextMenu works on menu items already held in fields: it wires Click handlers and sets
 * text, image, Name and Size on each one. It then adds the items to a top-level strip whose
 * submenus cover period, chart mode, drawing tools with nested chart markers, and indicators. Most
 * entries forward to other window methods, often passing null sender and arguments.
 * OnOrderMenuClick turns a clicked price item into a buy or sell order of limit or stop type.
 * RefreshAsync and FocusChartIfActive are small helpers that check subscription state or window
 * activity first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using Candle = SyveFen.Candle;
using MenuItem = System.Windows.Controls.MenuItem;

namespace TimeAndSales.Windows {
    public sealed partial class ChartWindow : Window {
        /// <summary>
        /// Configures every item in one pass and creates none of them. Because handlers are
        /// attached with +=, a second run would attach each handler again and make a single click
        /// fire twice, so this should run once per window. The outer catch is empty: any exception
        /// stops setup at the failing line without a message and leaves every later item
        /// unconfigured.
        /// </summary>
        private void BuildContextMenu() {
            try {
                // Both items share OnOrderMenuClick, which reads the clicked item's Text and Tag
                // only at click time. Neither is assigned here, so both must hold a recognised
                // caption and a boxed decimal price before the user clicks.
                buyOrderItem.Click += this.OnOrderMenuClick;
                contextDetachItem.Click += this.OnOrderMenuClick;

                contextTitleItem.Width = 100;

                // Hidden rather than Collapsed, so the grid is out of sight but still keeps its
                // space in the WPF layout.
                chartTraderGrid.Visibility = Visibility.Hidden;

                // The title item doubles as the compact-mode toggle, with its matching icon and
                // the fixed width of 100 set above.
                contextTitleItem.Click += ToggleCompactMode;
                contextTitleItem.Image = SyveFen.Properties.Resources.CompactMode;

                // This item exports the chart's candles to CSV. Its caption is looked up in
                // ResourceStrings by numeric key, and the handler below does the saving.
                contextNewDepthItem.Text = ResourceStrings.Get(-1745238986);
                contextNewDepthItem.Click += delegate(object sender, EventArgs args) {
                    try
                    {
                        // Snapshot of chartBox.Candles taken when the item is clicked. If the list
                        // is null, Select throws and the empty catch below ends the export without
                        // any message.
                        List<Candle> candles = chartBox.Candles;
                        // One line per candle with no header row: seven comma-separated fields in
                        // the order t, _o, _h, _l, _c, buy, sell, each written with its default
                        // ToString. An empty candle list produces a file with no lines.
                        List<string> lines = candles.Select(x => x.t.ToString() + "," + x._o +","+ x._h+","+ x._l+","+ x._c +","+ x.buy+","+ x.sell).ToList();

                        // The dialog only suggests SavedChart.csv; the user may choose any folder
                        // and name.
                        var dialog = new SaveFileDialog() { FileName = "SavedChart.csv" };

                        // Nothing is written unless the user confirms, so cancelling leaves the
                        // built lines unused.
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // WriteAllLines replaces any existing file at the chosen path, and
                            // Encoding.UTF8 writes a byte-order mark before the text.
                            System.IO.File.WriteAllLines(dialog.FileName, lines, Encoding.UTF8);
                        }
                    }
                    catch {
                    }

                };

                // Despite its field name, this item carries the change-layout text, handler and
                // icon.
                this.contextNewTickItem.Text = SyveFen.Properties.Resources.ChangeLayout;
                contextNewTickItem.Click += OnChangeLayoutClick;
                this.contextNewTickItem.Image = SyveFen.Properties.Resources.Do2EDIT;
                this.contextNewSpreadItem.Image = SyveFen.Properties.Resources.baseline_pie_chart_white_48;
                this.contextNewSpreadItem.Text = SyveFen.Properties.Resources.ChangeInstrument;
                // The change-instrument entry calls OpenOwnedDialog with null for both sender and
                // arguments, so that method receives nothing about which item was clicked.
                contextNewSpreadItem.Click += delegate(object sender, EventArgs args) {
                    OpenOwnedDialog(null, null);
                };
                // Sets the top-level order the user sees: the two order items, a separator, then
                // Indicators, Period, Mode and Tools. After another separator come the indicators
                // submenu, a separator, Templates and Visual settings. A final separator precedes
                // change instrument, compact mode and change layout. The items are added before
                // most of their texts and submenus are filled, which works because the strip holds
                // the item objects themselves, so later property changes still show.
                contextMenu.Items.AddRange(new ToolStripItem[] {
                    this.buyOrderItem,
                    this.contextDetachItem,
                    this.contextSeparator4,
                    this.contextCloseItem,
                    this.contextReverseItem,
                    this.contextZoomItem,
                    this.contextPrintItem,
                    this.contextSeparator3,
                    this.contextOptionsItem,
                    this.contextSeparator5,
                    this.contextLayoutItem,
                    this.contextTemplateItem,
                    this.contextSeparator6,
                    this.contextNewSpreadItem,
                    this.contextTitleItem,
                    this.contextNewTickItem
                });
                // The item in contextCloseItem is the top-level Indicators entry. Items share one
                // width per level: 183 at the top level, 116 in Period, 180 in Mode, 219 in Tools,
                // 162 in chart markers and 139 in the indicators submenu. Separators are 6 high
                // and slightly narrower.
                this.contextCloseItem.Name = "menuF";
                this.contextCloseItem.Size = new System.Drawing.Size(183, 22);
                this.contextCloseItem.Text = SyveFen.Properties.Resources.Indicators;
                this.contextCloseItem.Image = SyveFen.Properties.Resources.OIndicator48;
                this.contextCloseItem.Click += OnIndicatorsClick;
                // Period submenu: the fixed captions 0000, 0005, 0015, 0030, EOD and RTH, then the
                // frame entry, then a custom entry that opens the chart dialog.
                this.contextReverseItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.contextFlattenItem,
                    this.contextCancelAllItem,
                    this.contextCancelBuyItem,
                    this.contextCancelSellItem,
                    this.contextMoveStopItem,
                    this.contextMoveTargetItem,
                    this.contextPanelsItem,
                    this.contextSettingsItem
                });
                this.contextReverseItem.Image = SyveFen.Properties.Resources.Hourglass;
                this.contextReverseItem.Name = "periods";
                this.contextReverseItem.Size = new System.Drawing.Size(183, 22);
                this.contextReverseItem.Text = SyveFen.Properties.Resources.Period;
                this.contextFlattenItem.Name = "tooZm11";
                this.contextFlattenItem.Size = new System.Drawing.Size(116, 22);
                this.contextFlattenItem.Text = "0000";
                // Some period items call SetTimeFrame directly with a new WPF MenuItem whose only
                // set property is Name. That Name string, which is the same literal this item is
                // named with, is the only data SetTimeFrame receives from the click.
                contextFlattenItem.Click += delegate(object sender, EventArgs args) {
                    SetTimeFrame(new MenuItem() { Name = "tooZm11" }, null);
                };
                this.contextCancelAllItem.Name = "tooZm111";
                this.contextCancelAllItem.Size = new System.Drawing.Size(116, 22);
                this.contextCancelAllItem.Text = "0005";
                // The 0005, 0030, EOD and RTH entries go through named handlers instead, while
                // 0000, 0015 and the frame entry build the MenuItem inline.
                contextCancelAllItem.Click += OnPeriod0005Click;
                this.contextCancelBuyItem.Name = "tooZm1111";
                this.contextCancelBuyItem.Size = new System.Drawing.Size(116, 22);
                this.contextCancelBuyItem.Text = "0015";
                contextCancelBuyItem.Click += delegate(object sender, EventArgs args) {
                    SetTimeFrame(new MenuItem() { Name = "tooZm1111" }, null);
                };
                this.contextCancelSellItem.Name = "tooZm1112";
                this.contextCancelSellItem.Size = new System.Drawing.Size(116, 22);
                this.contextCancelSellItem.Text = "0030";
                contextCancelSellItem.Click += OnPeriod0030Click;
                this.contextMoveStopItem.Name = "tooZm1113";
                this.contextMoveStopItem.Size = new System.Drawing.Size(116, 22);
                this.contextMoveStopItem.Text = "EOD";
                contextMoveStopItem.Click += OnPeriodEodClick;
                this.contextMoveTargetItem.Name = "tooZm1114";
                this.contextMoveTargetItem.Size = new System.Drawing.Size(116, 22);
                this.contextMoveTargetItem.Text = "RTH";
                contextMoveTargetItem.Click += OnPeriodRthClick;
                this.contextPanelsItem.Name = "tooZm1115";
                this.contextPanelsItem.Size = new System.Drawing.Size(116, 22);
                this.contextPanelsItem.Text = SyveFen.Properties.Resources.Frame;
                contextPanelsItem.Click += delegate(object sender, EventArgs args) {
                    SetTimeFrame(new MenuItem() { Name = "tooZm1115" }, null);
                };
                this.contextSettingsItem.Name = "manual";
                this.contextSettingsItem.Size = new System.Drawing.Size(116, 22);
                this.contextSettingsItem.Text = SyveFen.Properties.Resources.Custom;
                // The custom period does not set a fixed frame; it opens the chart dialog with
                // null arguments.
                contextSettingsItem.Click += delegate(object sender, EventArgs args) {
                    OpenChartDialog(null, null);
                };
                // Mode submenu choosing how price is drawn: bars, candles, transparent candles,
                // line chart, clusters and market profile, in that order.
                this.contextZoomItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.contextColorItem,
                    this.contextFontItem,
                    this.contextAlertItem,
                    this.contextSoundItem,
                    this.contextExportItem,
                    this.contextImportItem
                });
                this.contextZoomItem.Name = "menuM";
                this.contextZoomItem.Size = new System.Drawing.Size(183, 22);
                this.contextZoomItem.Text = SyveFen.Properties.Resources.Mode;
                this.contextZoomItem.Image = SyveFen.Properties.Resources.NewColored;
                this.contextColorItem.Image = SyveFen.Properties.Resources.gerbababa;
                this.contextColorItem.Name = "menuM111";
                this.contextColorItem.Size = new System.Drawing.Size(180, 22);
                this.contextColorItem.Text = SyveFen.Properties.Resources.Bars;
                contextColorItem.Click += delegate(object sender, EventArgs args) {
                    OnBarsType4Clicked(null, null);
                };
                // These icons come from IconLibrary calls rather than from the resource class, so
                // each image is produced when this line runs.
                this.contextFontItem.Image = IconLibrary.CandlesIcon();
                this.contextFontItem.Name = "menuM1112";
                this.contextFontItem.Size = new System.Drawing.Size(180, 22);
                this.contextFontItem.Text = SyveFen.Properties.Resources.Candles;
                contextFontItem.Click += OnCandlesModeClick;
                this.contextAlertItem.Image = IconLibrary.TransparentCandlesIcon();
                this.contextAlertItem.Name = "menuM1113";
                this.contextAlertItem.Size = new System.Drawing.Size(180, 22);
                this.contextAlertItem.Text = SyveFen.Properties.Resources.Transparentcandles;
                contextAlertItem.Click += OnTransparentCandlesModeClick;
                this.contextSoundItem.Image = IconLibrary.LineChartIcon();
                this.contextSoundItem.Name = "menuM1114";
                this.contextSoundItem.Size = new System.Drawing.Size(180, 22);
                this.contextSoundItem.Text = SyveFen.Properties.Resources.LineChart;
                contextSoundItem.Click += delegate(object sender, EventArgs args) {
                    OnBarsType3Clicked(null, null);
                };
                this.contextExportItem.Image = IconLibrary.ClustersIcon();
                this.contextExportItem.Name = "menuM1115";
                this.contextExportItem.Size = new System.Drawing.Size(180, 22);
                this.contextExportItem.Text = SyveFen.Properties.Resources.Clusters;
                contextExportItem.Click += OnClustersModeClick;
                this.contextImportItem.Image = IconLibrary.MarketProfileIcon();
                this.contextImportItem.Name = "menuM1116";
                this.contextImportItem.Size = new System.Drawing.Size(180, 22);
                this.contextImportItem.Text = SyveFen.Properties.Resources.MarketProfile;
                // The market-profile mode entry is handled by OnVolumeHistogramClicked. The Tools
                // submenu also has an entry with the MarketProfile text, but that one calls
                // OnAddHistogramClicked instead.
                contextImportItem.Click += delegate(object sender, EventArgs args) {
                    OnVolumeHistogramClicked(null, null);
                };
                // Tools submenu: trend, vertical and horizontal lines, Fibonacci retracements,
                // ruler, triangle, rectangle and market profile, then the chart-markers submenu.
                // Delete all sits between two separators, followed by copy all, copy selected and
                // paste.
                this.contextPrintItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.contextTrailingItem,
                    this.contextBreakEvenItem,
                    this.contextStopLossItem,
                    this.contextTakeProfitItem,
                    this.contextOcoItem,
                    this.contextBracketItem,
                    this.contextReverseOrderItem,
                    this.contextFlattenOrderItem,
                    this.contextOpenItem,
                    this.contextSeparator2,
                    this.contextCloseAllItem,
                    this.contextSeparator1,
                    this.contextNewTapeItem,
                    this.contextBuyItem,
                    this.contextSellItem
                });
                this.contextPrintItem.Image = global::SyveFen.Properties.Resources.pen;
                this.contextPrintItem.Name = "menuEC";
                this.contextPrintItem.Size = new System.Drawing.Size(183, 22);
                this.contextPrintItem.Text = SyveFen.Properties.Resources.Tools;
                this.contextTrailingItem.Image = global::SyveFen.Properties.Resources.image;
                this.contextTrailingItem.Name = "menuEC111";
                this.contextTrailingItem.Size = new System.Drawing.Size(219, 22);
                this.contextTrailingItem.Text = SyveFen.Properties.Resources.TrendLine;
                // Drawing-tool entries forward to the chart's add methods with null sender and
                // arguments, so those methods get no information about the clicked item.
                contextTrailingItem.Click += delegate(object sender, EventArgs args) {
                    OnAddTrendLineClicked(null, null);
                };
                this.contextBreakEvenItem.Image = IconLibrary.VerticalLineIcon();
                this.contextBreakEvenItem.Name = "menuEC1112";
                this.contextBreakEvenItem.Size = new System.Drawing.Size(219, 22);
                this.contextBreakEvenItem.Text = SyveFen.Properties.Resources.VerticalLine;
                contextBreakEvenItem.Click += OnVerticalLineClick;
                this.contextStopLossItem.Image = IconLibrary.HorizontalLineIcon();
                this.contextStopLossItem.Name = "menuEC1113";
                this.contextStopLossItem.Size = new System.Drawing.Size(219, 22);
                this.contextStopLossItem.Text = SyveFen.Properties.Resources.HorizontalLine;
                contextStopLossItem.Click += OnHorizontalLineClick;
                this.contextTakeProfitItem.Image = IconLibrary.FibonacciIcon();
                this.contextTakeProfitItem.Name = "menuEC1114";
                this.contextTakeProfitItem.Size = new System.Drawing.Size(219, 22);
                this.contextTakeProfitItem.Text = SyveFen.Properties.Resources.FibonacciRetracements;
                contextTakeProfitItem.Click += delegate(object sender, EventArgs args) {
                    OnAddFiboRetracementClicked(null, null);
                };
                this.contextOcoItem.Image = global::SyveFen.Properties.Resources.image__7_;
                this.contextOcoItem.Name = "menuEC1117";
                this.contextOcoItem.Size = new System.Drawing.Size(219, 22);
                this.contextOcoItem.Text = SyveFen.Properties.Resources.Ruler;
                contextOcoItem.Click += OnRulerClick;
                this.contextBracketItem.Image = global::SyveFen.Properties.Resources.image__8_;
                this.contextBracketItem.Name = "menuEC11166";
                this.contextBracketItem.Size = new System.Drawing.Size(219, 22);
                this.contextBracketItem.Text = SyveFen.Properties.Resources.Triangle;
                contextBracketItem.Click += delegate(object sender, EventArgs args) {
                    OnAddTriangleClicked(null, null);
                };
                this.contextReverseOrderItem.Image = global::SyveFen.Properties.Resources.image__9_;
                this.contextReverseOrderItem.Name = "menuEC1119";
                this.contextReverseOrderItem.Size = new System.Drawing.Size(219, 22);
                this.contextReverseOrderItem.Text = SyveFen.Properties.Resources.Rectangle;
                contextReverseOrderItem.Click += OnRectangleClick;
                this.contextFlattenOrderItem.Image = global::SyveFen.Properties.Resources.image__10_;
                this.contextFlattenOrderItem.Name = "menuEC11110";
                this.contextFlattenOrderItem.Size = new System.Drawing.Size(219, 22);
                this.contextFlattenOrderItem.Text = SyveFen.Properties.Resources.MarketProfile;
                contextFlattenOrderItem.Click += delegate(object sender, EventArgs args) {
                    OnAddHistogramClicked(null, null);
                };
                // Chart-markers submenu nested inside Tools: text, label, right and left price
                // labels, a separator, then dot, diamond, square, up-arrow and down-arrow markers.
                this.contextOpenItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.contextRefreshItem,
                    this.contextResetItem,
                    this.contextPinItem,
                    this.contextUnpinItem,
                    this.contextSeparator7,
                    this.contextLockItem,
                    this.contextUnlockItem,
                    this.contextHideItem,
                    this.contextShowItem,
                    this.contextMinimizeItem
                });
                this.contextOpenItem.Image = global::SyveFen.Properties.Resources.Annotation_32;
                this.contextOpenItem.Name = "menuEC11111";
                this.contextOpenItem.Size = new System.Drawing.Size(219, 22);
                this.contextOpenItem.Text = SyveFen.Properties.Resources.ChartMarkers;
                this.contextRefreshItem.Image = global::SyveFen.Properties.Resources.text;
                this.contextRefreshItem.Name = "menuEC111111";
                this.contextRefreshItem.Size = new System.Drawing.Size(162, 22);
                this.contextRefreshItem.Text = SyveFen.Properties.Resources.TextTxt;
                contextRefreshItem.Click += delegate(object sender, EventArgs args) {
                    OnAddTextMetkaClicked(null, null);
                };
                this.contextResetItem.Image = global::SyveFen.Properties.Resources.abc_case;
                this.contextResetItem.Name = "menuEC111112";
                this.contextResetItem.Size = new System.Drawing.Size(162, 22);
                this.contextResetItem.Text = SyveFen.Properties.Resources.Label;
                contextResetItem.Click += delegate(object sender, EventArgs args) {
                    OnAddLabelClicked(null, null);
                };
                this.contextPinItem.Image = global::SyveFen.Properties.Resources.drawFlatt;
                this.contextPinItem.Name = "menuEC111113";
                this.contextPinItem.Size = new System.Drawing.Size(162, 22);
                this.contextPinItem.Text = SyveFen.Properties.Resources.RightPriceLabel;
                contextPinItem.Click += delegate(object sender, EventArgs args) {
                    OnAddRightPriceMetkaClicked(null, null);
                };
                this.contextUnpinItem.Image = SyveFen.Properties.Resources.drawFlatt__1_;
                this.contextUnpinItem.Name = "menuEC111114";
                this.contextUnpinItem.Size = new System.Drawing.Size(162, 22);
                this.contextUnpinItem.Text = SyveFen.Properties.Resources.LeftPriceLabel;
                contextUnpinItem.Click += OnLeftPriceLabelClick;
                this.contextSeparator7.Name = "menuEC111115";
                this.contextSeparator7.Size = new System.Drawing.Size(159, 6);
                this.contextLockItem.Image = global::SyveFen.Properties.Resources.light;
                this.contextLockItem.Name = "menuEC111116";
                this.contextLockItem.Size = new System.Drawing.Size(162, 22);
                this.contextLockItem.Text = SyveFen.Properties.Resources.DotTxt;
                contextLockItem.Click += delegate(object sender, EventArgs args) {
                    OnAddDotClicked(null, null);
                };
                this.contextUnlockItem.Image = global::SyveFen.Properties.Resources.alert;
                this.contextUnlockItem.Name = "menuEC111117";
                this.contextUnlockItem.Size = new System.Drawing.Size(162, 22);
                this.contextUnlockItem.Text = SyveFen.Properties.Resources.DiamondTxt;
                contextUnlockItem.Click += delegate(object sender, EventArgs args) {
                    OnAddDiamondClicked(null, null);
                };
                this.contextHideItem.Image = global::SyveFen.Properties.Resources.left_align;
                this.contextHideItem.Name = "menuEC111118";
                this.contextHideItem.Size = new System.Drawing.Size(162, 22);
                this.contextHideItem.Text = SyveFen.Properties.Resources.SquareTxt;
                contextHideItem.Click += OnSquareClick;
                this.contextShowItem.Image = global::SyveFen.Properties.Resources.upArr;
                this.contextShowItem.Name = "menuEC111119";
                this.contextShowItem.Size = new System.Drawing.Size(162, 22);
                this.contextShowItem.Text = SyveFen.Properties.Resources.UpArrow;
                contextShowItem.Click += OnUpArrowClick;
                this.contextMinimizeItem.Image = global::SyveFen.Properties.Resources.downArr;
                this.contextMinimizeItem.Name = "menuEC1111110";
                this.contextMinimizeItem.Size = new System.Drawing.Size(162, 22);
                this.contextMinimizeItem.Text = SyveFen.Properties.Resources.DownArrow;
                contextMinimizeItem.Click += OnDownArrowClick;
                this.contextSeparator2.Name = "menuEC111112";
                this.contextSeparator2.Size = new System.Drawing.Size(216, 6);
                this.contextCloseAllItem.Image = global::SyveFen.Properties.Resources.clearhd;
                this.contextCloseAllItem.Name = "menuEC111113";
                this.contextCloseAllItem.Size = new System.Drawing.Size(219, 22);
                this.contextCloseAllItem.Text = SyveFen.Properties.Resources.DeleteAll;
                // Delete all uses a named handler and is set apart by separators from the drawing
                // entries above and the copy and paste entries below.
                contextCloseAllItem.Click += OnDeleteAllClick;
                this.contextSeparator1.Name = "menuEC1112";
                this.contextSeparator1.Size = new System.Drawing.Size(216, 6);
                this.contextNewTapeItem.Image = global::SyveFen.Properties.Resources.copyy;
                this.contextNewTapeItem.Name = "menuEC111111";
                this.contextNewTapeItem.Size = new System.Drawing.Size(219, 22);
                this.contextNewTapeItem.Text = SyveFen.Properties.Resources.CopyAll;
                // Copy all uses a named handler, while copy selected and paste forward to their
                // methods with null arguments.
                contextNewTapeItem.Click += OnCopyAllClick;
                this.contextBuyItem.Image = global::SyveFen.Properties.Resources.copyy1;
                this.contextBuyItem.Name = "menuEC11152";
                this.contextBuyItem.Size = new System.Drawing.Size(219, 22);
                this.contextBuyItem.Text = SyveFen.Properties.Resources.CopySelected;
                contextBuyItem.Click += delegate(object sender, EventArgs args) {
                    OnCopySelectedClicked(null, null);
                };
                this.contextSellItem.Image = global::SyveFen.Properties.Resources._goto;
                this.contextSellItem.Name = "menuEC111115";
                this.contextSellItem.Size = new System.Drawing.Size(219, 22);
                this.contextSellItem.Text = SyveFen.Properties.Resources.Paste;
                contextSellItem.Click += delegate(object sender, EventArgs args) {
                    OnPasteClicked(null, null);
                };
                this.contextSeparator3.Name = "menuEC11116";
                this.contextSeparator3.Size = new System.Drawing.Size(180, 6);
                // Indicators submenu with three entries: format indicator, refresh settings and
                // add indicator.
                this.contextOptionsItem.DropDownItems.AddRange(new ToolStripItem[] {
                    this.contextAboutItem,
                    this.contextHelpItem,
                    this.contextExitItem
                });
                this.contextOptionsItem.Image = global::SyveFen.Properties.Resources.indicator;
                this.contextOptionsItem.Name = "menuEC111115";
                this.contextOptionsItem.Size = new System.Drawing.Size(183, 22);
                this.contextOptionsItem.Text = SyveFen.Properties.Resources.IndicatorsMenu;
                this.contextAboutItem.Name = "menuFormatIndicatorToolStripMenuItem";
                this.contextAboutItem.Size = new System.Drawing.Size(139, 22);
                this.contextAboutItem.Text = SyveFen.Properties.Resources.FormatIndicator;
                contextAboutItem.Click += OnFormatIndicatorClick;
                this.contextHelpItem.Name = "menuRefreshSettingsToolStripMenuItem";
                this.contextHelpItem.Size = new System.Drawing.Size(139, 22);
                this.contextHelpItem.Text = SyveFen.Properties.Resources.RefreshSettings;
                // The entry with the refresh-settings caption calls OpenTapeWindow, so go by this
                // call rather than the caption when changing its behaviour.
                contextHelpItem.Click += delegate(object sender, EventArgs args) {
                    OpenTapeWindow(null, null);
                };
                this.contextExitItem.Name = "menuA";
                this.contextExitItem.Size = new System.Drawing.Size(139, 22);
                this.contextExitItem.Text = SyveFen.Properties.Resources.AddIndicator;
                contextExitItem.Click += OnAddIndicatorClick;
                this.contextSeparator5.Name = "menuEC11117";
                this.contextSeparator5.Size = new System.Drawing.Size(180, 6);
                this.contextLayoutItem.Image = global::SyveFen.Properties.Resources.template;
                this.contextLayoutItem.Name = "menuEC111116";
                this.contextLayoutItem.Size = new System.Drawing.Size(183, 22);
                this.contextLayoutItem.Text = SyveFen.Properties.Resources.Templates;
                // Templates and visual settings are top-level entries with their own handlers, not
                // submenus.
                contextLayoutItem.Click += OnTemplatesClick;
                this.contextTemplateItem.Image = global::SyveFen.Properties.Resources.display;
                this.contextTemplateItem.Name = "menuEC111117";
                this.contextTemplateItem.Size = new System.Drawing.Size(183, 22);
                this.contextTemplateItem.Text = SyveFen.Properties.Resources.VisualSettings;
                contextTemplateItem.Click += OnVisualSettingsClick;

                // Last separator, placed before the change-instrument, compact-mode and
                // change-layout entries.
                this.contextSeparator6.Name = "menuEC1112222";
                this.contextSeparator6.Size = new System.Drawing.Size(180, 6);
            }
            catch {
            }
        }

        /// <summary>
        /// Places orders from a clicked price item. The sender must be a ToolStripMenuItem and its
        /// Tag a boxed decimal; any other Tag type fails the unboxing cast with
        /// InvalidCastException, and this method has no catch.
        /// </summary>
        private void OnOrderMenuClick(object sender, EventArgs args)
        {
            var item = (ToolStripMenuItem)sender;

            // The starting value of 1m is always replaced. When isSpread is set, the tick size
            // comes from spreadInstrument, otherwise from instrument, in both cases converted
            // through double to decimal.
            decimal tickSize = 1m;
            if (isSpread)
            {
                tickSize = (decimal)(double)spreadInstrument.TickSize;
            }
            else
            {
                tickSize = (decimal)(double)instrument.TickSize;
            }

            // The Tag price is divided by the tick size, so the result counts ticks rather than
            // price units. Example: a Tag of 4250.25 with a tick size of 0.25 gives 17001. A tick
            // size of zero throws DivideByZeroException.
            var price = (decimal)item.Tag / tickSize;

            // The four caption checks are separate if statements, not else-if, each using Contains
            // against a resource string looked up by numeric key. The cases in order are buy
            // limit, sell limit, buy stop and sell stop. A caption matching none places no order;
            // a caption matching several places one order per match.
            if (item.Text.Contains(ResourceStrings.Get(-1745232334)))
            {
                PlaceOrder(OrderDirections.Buy, OrderTypes.Limit, price, null, string.Empty);
            }
            if (item.Text.Contains(ResourceStrings.Get(-1745231934)))
            {
                PlaceOrder(OrderDirections.Sell, OrderTypes.Limit, price, null, string.Empty);
            }

            if (item.Text.Contains(ResourceStrings.Get(-1745231919)))
            {
                PlaceOrder(OrderDirections.Buy, OrderTypes.Stop, price, null, string.Empty);
            }

            if (item.Text.Contains(ResourceStrings.Get(-1745231902)))
            {
                PlaceOrder(OrderDirections.Sell, OrderTypes.Stop, price, null, string.Empty);
            }
        }

        /// <summary>
        /// Does nothing unless isSubscribed is set. Otherwise it passes res and this window to
        /// ApplyRefresh through the Dispatcher's GuiAsync, so the refresh does not run inline.
        /// isSubscribed is read when RefreshAsync is called, not when the delegate later runs.
        /// </summary>
        void RefreshAsync(bool res)
        {
            if (!isSubscribed)
                return;

            this.Dispatcher.GuiAsync(delegate
            {
                ApplyRefresh(res, this);
            });
        }
        
        /// <summary>
        /// Moves keyboard focus into chartBox only while this window is the active one, so an
        /// inactive window's chart does not take focus. Any exception from the check or from Focus
        /// is swallowed by the empty catch.
        /// </summary>
        private void FocusChartIfActive(object sender, EventArgs args) {
            try
            {
                if (this.IsActive)
                {
                    this.chartBox.Focus();
                }
            }
            catch {
            }
        }
    }
}
