/*
 * Builds the chart window's right-click menu: it sets each ToolStrip item's text, icon, name and
 * size, attaches its click to a chart action, and nests items into submenus for period, chart
 * mode, drawing tools, markers and help. Most clicks go to the window's own handlers, many through
 * lambdas that drop the sender and event arguments and pass null instead. The CSV export item
 * carries its own logic: it reads candles from Chart.Data and writes them through a save dialog.
 * All of this runs inside one try whose catch does nothing, so an exception stops setup at the
 * failing step and leaves later items as they were.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SyveFen.Properties;
using MenuItem = System.Windows.Controls.MenuItem;

namespace ChartWindows
{
    public sealed partial class ChartWindow
    {
        /// <summary>
        /// Meant to run once per window, because handlers are attached with += and items are added
        /// with Add and AddRange. A second call would attach every handler again, so one click
        /// would run it twice, and it would add the items again.
        /// </summary>
        private void BuildMenus()
        {
            // An exception thrown by any statement below goes to the empty catch at the end of the
            // method. Nothing is logged or shown, and every item after the failing statement keeps
            // its earlier text, icon and handler.
            try
            {
                closeMenu.Text = SyveFen.Properties.Resources.Day();
                // closeMenu gets its handler here whatever the trading settings are, but it only
                // reaches the menu through the conditional Add further down.
                closeMenu.Click += OnOpenTradingClick;
                closeMenu.Image = SyveFen.Properties.Resources.ic_day;

                exitMenu.Click += OnSaveLayoutClick;
                exitMenu.Image = SyveFen.Properties.Resources.icons8_clone;


                // buyOrderItem and licenseMenu share OnOpenOrderMenuClick, so inside the handler
                // only the sender argument tells the two apart. The two are also the first two
                // entries of the context menu.
                buyOrderItem.Click += OnOpenOrderMenuClick;
                licenseMenu.Click += OnOpenOrderMenuClick;

                addIndicatorMenu.Width = 100;
                addIndicatorMenu.Click += TogglePanels;
                addIndicatorMenu.Image = SyveFen.Properties.Resources.Settings;

                duplicateMenu.Text = SyveFen.Properties.Resources.Route;
                // The lambda ignores both event arguments, so LoadChart always receives the fixed
                // pair true and null, whichever way the click arrived.
                duplicateMenu.Click += (e, g) => { LoadChart(true, null); };
                duplicateMenu.Image = SyveFen.Properties.Resources.folder_20;


                moveDownMenu.Text = @"Export to *.CSV";
                // Produces one text line per candle, in the order of Chart.Data.Candles. Each line
                // has five fields separated by a comma and a space, and no header line is written.
                // An empty candle collection gives an empty file.
                moveDownMenu.Click += (e, g) =>
                {
                    // This catch covers building the rows, showing the dialog and writing the
                    // file. A write that fails, for example on a locked or read-only target,
                    // leaves no file and shows no message.
                    try
                    {
                        // BeginTime is formatted by its own ToString before string.Format runs, so
                        // it uses the current culture: the / and : in the pattern become that
                        // culture's date and time separators. The prices, by contrast, go through
                        // InvariantCulture, which keeps their decimal separator a dot and apart
                        // from the comma field separator, so a step result of 10312.5 is never
                        // written as 10312,5.
                        var saveFileDialog = new SaveFileDialog()
                        {
                            FileName = "SyveFen.csv",
                            DefaultExt = ".csv",
                            Filter = "CSV file|*.csv"
                        };
                        // The rows are built before the dialog opens, so the file holds the
                        // candles as they were at the click, even if more arrive while the dialog
                        // is open. Prices are stored as counts of the chart's price step (tick
                        // size times chart scale) and multiplied by it; for example, a Close of
                        // 41250 with a step of 0.25 is written as 10312.5.
                        var rows =
                            new List<string>(
                                this.Chart.Data.Candles.Select(candle => string.Format(CultureInfo.InvariantCulture,
                                    "{0}, {1}, {2}, {3}, {4}",
                                    candle.BeginTime.ToString("yy/MM/dd HH:mm:ss"),
                                    candle.Open * Chart.Parameters.minPriceStep,
                                    candle.High * Chart.Parameters.minPriceStep,
                                    candle.Low * Chart.Parameters.minPriceStep,
                                    candle.Close * Chart.Parameters.minPriceStep)));

                        // When the user cancels or closes the dialog, the result is not OK, so
                        // nothing is written and the rows built above are discarded.
                        var result = saveFileDialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            var filename = saveFileDialog.FileName;
                            // WriteAllLines creates the file or overwrites an existing one and
                            // ends every row with a line break. With Encoding.UTF8 it also writes
                            // a byte-order mark at the start.
                            File.WriteAllLines(filename, rows, Encoding.UTF8);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                };
                moveDownMenu.Image = SyveFen.Properties.Resources.ico_save_txt;


                moveUpMenu.Text = SyveFen.Properties.Resources.ChangeLayout;
                // The picker receives this window both as constructor argument and as Owner.
                // ShowDialog makes the picker modal, so the chart window takes no input until the
                // picker closes.
                moveUpMenu.Click += (e, g) => { new LayoutPickerWindow(this) { Owner = this }.ShowDialog(); };
                moveUpMenu.Image = SyveFen.Properties.Resources.objects;

                deleteMenu.Image = SyveFen.Properties.Resources.mountain__2_;
                deleteMenu.Text = SyveFen.Properties.Resources.ChangeInstrument;
                // The dialog handler is called directly with null sender and null arguments, so it
                // must not depend on either when reached from here.
                deleteMenu.Click += (e, g) => { OnOpenDataDialogClick(null, null); };

                // The array order is the order shown from top to bottom. The items appended after
                // this call always land below moveDownMenu: duplicateMenu and closeMenu when
                // allowed, then exitMenu.
                chartContextMenu.Items.AddRange(new ToolStripItem[]
                {
                    buyOrderItem, licenseMenu, templateSeparator, importMenu, resetMenu, logScaleMenu, backgroundColorMenu, drawingSeparator, undoMenu, loadSeparator, loadTemplateMenu, deleteTemplateMenu, copySeparator, deleteMenu, addIndicatorMenu, moveUpMenu, moveDownMenu
                });

                // The condition is checked only once, while the menu is built. If trading or
                // auto-connect changes later, duplicateMenu and closeMenu are neither added nor
                // removed by this code.
                if (AppSession.IsTradingEnabled() && !AppSession.IsAutoConnect())
                {
                    chartContextMenu.Items.Add(duplicateMenu);
                    chartContextMenu.Items.Add(closeMenu);
                }

                // exitMenu is added last on both paths, so it is always the bottom entry. Its text
                // is set after the Add, which works because a ToolStripItem accepts property
                // changes at any time.
                chartContextMenu.Items.Add(exitMenu);
                exitMenu.Text = SyveFen.Properties.Resources.Clone;

                importMenu.Name = "iiu";
                importMenu.Size = new System.Drawing.Size(183, 22);
                importMenu.Text = SyveFen.Properties.Resources.Indicators;
                importMenu.Image = SyveFen.Properties.Resources.analysis__4_;
                importMenu.Click += OnIndicatorsMenuClick;
                // Period submenu with eight entries, from 5 seconds up to the custom choice; the
                // array order is the display order.
                resetMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    lockMenu,
                    unlockMenu,
                    minuteMenu,
                    hideLegendMenu,
                    zoomInMenu,
                    zoomOutMenu,
                    fitToScreenMenu,
                    autoScaleMenu
                });
                resetMenu.Image = SyveFen.Properties.Resources.timer;
                resetMenu.Name = "icPeriod";
                resetMenu.Size = new System.Drawing.Size(183, 22);
                resetMenu.Text = SyveFen.Properties.Resources.Period;
                lockMenu.Name = "ic5Seconds";
                lockMenu.Size = new System.Drawing.Size(116, 22);
                lockMenu.Text = @"5 seconds";
                // Instead of a dedicated handler, the click builds a throwaway WPF MenuItem (the
                // MenuItem alias at the top of the file) with only its Name set, and passes it as
                // sender to OnMenuItemClick. The string passed is ic5Sec, not this item's own Name
                // ic5Seconds, so OnMenuItemClick only ever sees ic5Sec.
                lockMenu.Click += (e, g) =>
                {
                    OnMenuItemClick(new MenuItem { Name = "ic5Sec" }, null);
                };

                unlockMenu.Name = "ic15Seconds";
                unlockMenu.Size = new System.Drawing.Size(116, 22);
                unlockMenu.Text = @"15 seconds";
                unlockMenu.Click += On15SecondsMenuClick;

                minuteMenu.Name = "ic1Min";
                minuteMenu.Size = new System.Drawing.Size(116, 22);
                minuteMenu.Text = @"1 minute";
                // Uses the same throwaway-MenuItem pattern as the 5-second entry. Here the passed
                // Name, ic1Min, matches the item's own Name.
                minuteMenu.Click += (e, g) =>
                {
                    OnMenuItemClick(new MenuItem { Name = "ic1Min" }, null);
                };

                hideLegendMenu.Name = "ic5Min";
                hideLegendMenu.Size = new System.Drawing.Size(116, 22);
                hideLegendMenu.Text = @"5 minutes";
                hideLegendMenu.Click += On5MinutesMenuClick;

                zoomInMenu.Name = "ic15Min";
                zoomInMenu.Size = new System.Drawing.Size(116, 22);
                zoomInMenu.Text = @"15 minutes";
                zoomInMenu.Click += On15MinutesMenuClick;

                zoomOutMenu.Name = "ic1Hour";
                zoomOutMenu.Size = new System.Drawing.Size(116, 22);
                zoomOutMenu.Text = @"1 hour";
                zoomOutMenu.Click += On1HourMenuClick;

                fitToScreenMenu.Name = "icDaily";
                // autoScaleMenu's Name is set here among the daily entry's settings; its size,
                // text and click follow after the daily entry.
                autoScaleMenu.Name = "ic1Custom";
                fitToScreenMenu.Size = new System.Drawing.Size(116, 22);
                fitToScreenMenu.Text = SyveFen.Properties.Resources.Daily;
                fitToScreenMenu.Click += (e, g) =>
                {
                    OnMenuItemClick(new MenuItem { Name = "icDaily" }, null);
                };

                autoScaleMenu.Size = new System.Drawing.Size(116, 22);
                autoScaleMenu.Text = SyveFen.Properties.Resources.Custom;
                // Unlike the daily and the 5-second and 1-minute entries, which pass a Name to
                // OnMenuItemClick, the custom period entry calls OnOpenColorsDialogClick with null
                // arguments.
                autoScaleMenu.Click += (e, g) => { OnOpenColorsDialogClick(null, null); };

                // Mode submenu with six chart styles in display order. Five of them take their
                // icons from Resources2 accessor methods; only gridMenu uses a Resources property.
                logScaleMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    gridMenu,
                    volumeMenu,
                    crosshairMenu,
                    timeAxisMenu,
                    priceAxisMenu,
                    colorsMenu
                });
                logScaleMenu.Name = "icMode";
                logScaleMenu.Size = new System.Drawing.Size(183, 22);
                logScaleMenu.Text = SyveFen.Properties.Resources.Mode;
                logScaleMenu.Image = SyveFen.Properties.Resources.chart_bars;
                gridMenu.Image = SyveFen.Properties.Resources.protractor;
                gridMenu.Name = "icBars";
                gridMenu.Size = new System.Drawing.Size(180, 22);
                gridMenu.Text = SyveFen.Properties.Resources.Bars;
                gridMenu.Click += (e, g) => { OnSelectBarsTypeTwo(null, null); };
                volumeMenu.Image = Resources2.GetBitmap27();
                volumeMenu.Name = "icCandles";
                volumeMenu.Size = new System.Drawing.Size(180, 22);
                volumeMenu.Text = SyveFen.Properties.Resources.Candles;
                volumeMenu.Click += OnCandlesMenuClick;
                crosshairMenu.Image = Resources2.GetBitmap25();
                crosshairMenu.Name = "icTransparentCandle";
                crosshairMenu.Size = new System.Drawing.Size(180, 22);
                crosshairMenu.Text = SyveFen.Properties.Resources.Transparentcandles;
                crosshairMenu.Click += OnTransparentCandlesMenuClick;
                timeAxisMenu.Image = Resources2.GetBitmap19();
                timeAxisMenu.Name = "icLine";
                timeAxisMenu.Size = new System.Drawing.Size(180, 22);
                timeAxisMenu.Text = SyveFen.Properties.Resources.LineChart;
                timeAxisMenu.Click += (e, g) => { OnSelectBarsTypeOne(null, null); };
                priceAxisMenu.Image = Resources2.GetBitmap08();
                priceAxisMenu.Name = "icCluster";
                priceAxisMenu.Size = new System.Drawing.Size(180, 22);
                priceAxisMenu.Text = SyveFen.Properties.Resources.Clusters;
                priceAxisMenu.Click += OnClustersMenuClick;
                colorsMenu.Image = Resources2.GetBitmap22();
                colorsMenu.Name = "icMarketProfile";
                colorsMenu.Size = new System.Drawing.Size(180, 22);
                colorsMenu.Text = SyveFen.Properties.Resources.MarketProfile;
                colorsMenu.Click += (e, g) => { OnSelectVolumeHistogram(null, null); };
                // Tools submenu with fifteen entries in display order: eight drawing tools, then
                // the nested markers submenu (copyMenu), a separator, delete-all, another
                // separator, and three copy and paste entries.
                backgroundColorMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    gridColorMenu, candleColorMenu, textColorMenu, fontMenu, fontSizeMenu, lineWidthMenu, precisionMenu, timeframeMenu, copyMenu, historySeparator, historyMenu, addIndicatorSeparator,
                    removeMenu, renameMenu, exportMenu
                });
                backgroundColorMenu.Image = SyveFen.Properties.Resources.scripts;
                backgroundColorMenu.Name = "icToolsList";
                backgroundColorMenu.Size = new System.Drawing.Size(183, 22);
                backgroundColorMenu.Text = SyveFen.Properties.Resources.Tools;
                gridColorMenu.Image = SyveFen.Properties.Resources.Trend_Line;
                gridColorMenu.Name = "icTrendLine";
                gridColorMenu.Size = new System.Drawing.Size(219, 22);
                gridColorMenu.Text = SyveFen.Properties.Resources.TrendLine;
                gridColorMenu.Click += OnTrendLineMenuClick;
                candleColorMenu.Image = Resources2.GetBitmap17();
                candleColorMenu.Name = "icVerticalLine";
                candleColorMenu.Size = new System.Drawing.Size(219, 22);
                candleColorMenu.Text = SyveFen.Properties.Resources.VerticalLine;
                candleColorMenu.Click += (e, g) => { OnAddVerticalLineClick(null, null); };
                textColorMenu.Image = Resources2.GetBitmap15();
                textColorMenu.Name = "icHorizontalLine";
                textColorMenu.Size = new System.Drawing.Size(219, 22);
                textColorMenu.Text = SyveFen.Properties.Resources.HorizontalLine;
                textColorMenu.Click += OnHorizontalLineMenuClick;
                fontMenu.Image = Resources2.GetBitmap12();
                fontMenu.Name = "icFibonacci";
                fontMenu.Size = new System.Drawing.Size(219, 22);
                fontMenu.Text = SyveFen.Properties.Resources.FibonacciRetracements;
                fontMenu.Click += (e, g) => { OnAddFiboRetracementClick(null, null); };
                fontSizeMenu.Image = SyveFen.Properties.Resources.Measure;
                fontSizeMenu.Name = "icRuler";
                fontSizeMenu.Size = new System.Drawing.Size(219, 22);
                fontSizeMenu.Text = SyveFen.Properties.Resources.Ruler;
                fontSizeMenu.Click += (e, g) => { OnAddRulerClick(null, null); };
                lineWidthMenu.Image = SyveFen.Properties.Resources.triangle_6;
                lineWidthMenu.Name = "icTriangle";
                lineWidthMenu.Size = new System.Drawing.Size(219, 22);
                lineWidthMenu.Text = SyveFen.Properties.Resources.Triangle;
                lineWidthMenu.Click += (e, g) => { OnAddTriangleClick(null, null); };
                precisionMenu.Image = SyveFen.Properties.Resources.rectangle_8;
                precisionMenu.Name = "icRectangle";
                precisionMenu.Size = new System.Drawing.Size(219, 22);
                precisionMenu.Text = SyveFen.Properties.Resources.Rectangle;
                precisionMenu.Click += OnRectangleMenuClick;
                timeframeMenu.Image = SyveFen.Properties.Resources.performance_10;
                // This item and colorsMenu in the Mode submenu both carry the Name icMarketProfile
                // and the MarketProfile text. They sit in different submenus and run different
                // handlers: OnCustomHistogramMenuClick here, OnSelectVolumeHistogram there.
                timeframeMenu.Name = "icMarketProfile";
                timeframeMenu.Size = new System.Drawing.Size(219, 22);
                timeframeMenu.Text = SyveFen.Properties.Resources.MarketProfile;
                timeframeMenu.Click += OnCustomHistogramMenuClick;
                // Markers submenu with ten entries: four text and price-label markers, a
                // separator, then five shape and arrow markers.
                copyMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    pasteMenu, cutMenu, selectAllMenu, printMenu, helpSeparator, helpMenu, aboutMenu, feedbackMenu, shortcutsMenu, tutorialMenu
                });
                copyMenu.Image = SyveFen.Properties.Resources.toolbars;
                copyMenu.Name = "icMarkers";
                copyMenu.Size = new System.Drawing.Size(219, 22);
                copyMenu.Text = SyveFen.Properties.Resources.ChartMarkers;
                pasteMenu.Image = SyveFen.Properties.Resources.element;
                pasteMenu.Name = "icText";
                pasteMenu.Size = new System.Drawing.Size(162, 22);
                pasteMenu.Text = SyveFen.Properties.Resources.TextTxt;
                pasteMenu.Click += OnTextMenuClick;
                cutMenu.Image = SyveFen.Properties.Resources.FBLabel;
                cutMenu.Name = "icLabel";
                cutMenu.Size = new System.Drawing.Size(162, 22);
                cutMenu.Text = SyveFen.Properties.Resources.Label;
                cutMenu.Click += OnLabelMenuClick;
                selectAllMenu.Image = SyveFen.Properties.Resources.A_left_1x;
                selectAllMenu.Name = "icRightPriceLabel";
                selectAllMenu.Size = new System.Drawing.Size(162, 22);
                selectAllMenu.Text = SyveFen.Properties.Resources.RightPriceLabel;
                // Like the other lambda-wired markers, this click reaches its handler with null
                // sender and null arguments.
                selectAllMenu.Click += (e, g) => { OnAddRightPriceMarkClick(null, null); };
                printMenu.Image = SyveFen.Properties.Resources.A_right_1x;
                printMenu.Name = "icLeftPriceLabel";
                printMenu.Size = new System.Drawing.Size(162, 22);
                printMenu.Text = SyveFen.Properties.Resources.LeftPriceLabel;
                printMenu.Click += OnLeftPriceLabelMenuClick;
                helpSeparator.Name = "toolStripSeparator4";
                helpSeparator.Size = new System.Drawing.Size(159, 6);
                helpMenu.Image = SyveFen.Properties.Resources.bullet_orange;
                helpMenu.Name = "icDotMarker";
                helpMenu.Size = new System.Drawing.Size(162, 22);
                helpMenu.Text = SyveFen.Properties.Resources.DotTxt;
                helpMenu.Click += OnDotMenuClick;
                aboutMenu.Image = SyveFen.Properties.Resources.circle;
                aboutMenu.Name = "icDiamondMarker";
                aboutMenu.Size = new System.Drawing.Size(162, 22);
                aboutMenu.Text = SyveFen.Properties.Resources.DiamondTxt;
                aboutMenu.Click += OnDiamondMenuClick;
                feedbackMenu.Image = SyveFen.Properties.Resources.icons8_rectangle_50_1_;
                feedbackMenu.Name = "icSquareMarker";
                feedbackMenu.Size = new System.Drawing.Size(162, 22);
                feedbackMenu.Text = SyveFen.Properties.Resources.SquareTxt;
                feedbackMenu.Click += (e, g) => { OnAddSquareClick(null, null); };
                shortcutsMenu.Image = SyveFen.Properties.Resources.A_up;
                shortcutsMenu.Name = "icUpArrow";
                shortcutsMenu.Size = new System.Drawing.Size(162, 22);
                shortcutsMenu.Text = SyveFen.Properties.Resources.UpArrow;
                shortcutsMenu.Click += (e, g) => { OnAddUpArrowClick(null, null); };
                tutorialMenu.Image = SyveFen.Properties.Resources.A_down;
                tutorialMenu.Name = "icDownMarker";
                tutorialMenu.Size = new System.Drawing.Size(162, 22);
                tutorialMenu.Text = SyveFen.Properties.Resources.DownArrow;
                tutorialMenu.Click += (e, g) => { OnAddDownArrowClick(null, null); };
                historySeparator.Name = "toolStripSeparator3";
                historySeparator.Size = new System.Drawing.Size(216, 6);


                // Delete-all sits between two separators, which sets it apart from the drawing
                // tools above and the copy entries below.
                historyMenu.Image = SyveFen.Properties.Resources.trash_12;
                historyMenu.Name = "icDeleteAll";
                historyMenu.Size = new System.Drawing.Size(219, 22);
                historyMenu.Text = SyveFen.Properties.Resources.DeleteAll;
                historyMenu.Click += OnDeleteAllMenuClick;
                addIndicatorSeparator.Name = "toolStripSeparator12";
                addIndicatorSeparator.Size = new System.Drawing.Size(216, 6);
                removeMenu.Image = SyveFen.Properties.Resources.Copy_1_;
                removeMenu.Name = "icCopyAll";
                removeMenu.Size = new System.Drawing.Size(219, 22);
                removeMenu.Text = SyveFen.Properties.Resources.CopyAll;
                removeMenu.Click += OnCopyAllMenuClick;
                renameMenu.Image = SyveFen.Properties.Resources._3dots;
                renameMenu.Name = "icCopySelected";
                renameMenu.Size = new System.Drawing.Size(219, 22);
                renameMenu.Text = SyveFen.Properties.Resources.CopySelected;
                // Copy selected runs OnDataCommandFiveClick with null arguments, so the label
                // shown comes from resources while the action comes from this handler.
                renameMenu.Click += (e, g) => { OnDataCommandFiveClick(null, null); };
                exportMenu.Image = SyveFen.Properties.Resources.select_TemplateBoxSelected;
                exportMenu.Name = "icPaste";
                exportMenu.Size = new System.Drawing.Size(219, 22);
                exportMenu.Text = SyveFen.Properties.Resources.Paste;
                // Clicking Paste runs OnPaintChartClick with null sender and null arguments.
                exportMenu.Click += (e, g) => { OnPaintChartClick(null, null); };
                drawingSeparator.Name = "toolStripSeparator1";
                drawingSeparator.Size = new System.Drawing.Size(180, 6);
                // Help submenu with three entries in display order: report a bug, tutorial and
                // about.
                undoMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    redoMenu, clearDrawingsMenu, saveTemplateMenu
                });
                undoMenu.Image = SyveFen.Properties.Resources.AttentionHS;
                undoMenu.Name = "icHelp";
                undoMenu.Size = new System.Drawing.Size(183, 22);
                undoMenu.Text = SyveFen.Properties.Resources.Help;
                redoMenu.Name = "icReportBug";
                redoMenu.Size = new System.Drawing.Size(139, 22);
                redoMenu.Text = SyveFen.Properties.Resources.ReportaBug;
                redoMenu.Click += OnReportBugMenuClick;
                clearDrawingsMenu.Name = "icTutorial";
                clearDrawingsMenu.Size = new System.Drawing.Size(139, 22);
                clearDrawingsMenu.Text = SyveFen.Properties.Resources.Tutorial;
                // The Tutorial entry opens OnNewTapeWindowClick and, just below, About opens
                // OnNewSpreadTapeWindowClick, both with null arguments.
                clearDrawingsMenu.Click += (e, g) => { OnNewTapeWindowClick(null, null); };
                saveTemplateMenu.Name = "icAbout";
                saveTemplateMenu.Size = new System.Drawing.Size(139, 22);
                saveTemplateMenu.Text = SyveFen.Properties.Resources.About;
                saveTemplateMenu.Click += (e, g) => { OnNewSpreadTapeWindowClick(null, null); };
                loadSeparator.Name = "toolStripSeparator2";
                loadSeparator.Size = new System.Drawing.Size(180, 6);
                loadTemplateMenu.Image = SyveFen.Properties.Resources.mini_help;
                // loadTemplateMenu uses the same Name, icHelp, as undoMenu; both are top-level
                // entries of chartContextMenu.
                loadTemplateMenu.Name = "icHelp";
                loadTemplateMenu.Size = new System.Drawing.Size(183, 22);
                loadTemplateMenu.Text = SyveFen.Properties.Resources.Templates;
                loadTemplateMenu.Click += (e, g) => { OnOpenProfileDialogClick(null, null); };
                deleteTemplateMenu.Image = SyveFen.Properties.Resources.browse_update;
                deleteTemplateMenu.Name = "icVisualSettings";
                deleteTemplateMenu.Size = new System.Drawing.Size(183, 22);
                deleteTemplateMenu.Text = SyveFen.Properties.Resources.VisualSettings;
                // The Visual settings entry, unlike Templates just above, uses a method group, so
                // its handler receives the real sender and event arguments.
                deleteTemplateMenu.Click += OnVisualSettingsMenuClick;
                copySeparator.Name = "toolStripSeparator6";
                copySeparator.Size = new System.Drawing.Size(180, 6);
            }
            catch
            {
            }
        }
    }
}
