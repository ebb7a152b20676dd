/*
 * Handles the chart window's toolbar, menu and check-box events by writing the chosen options onto
 * the chartBox control and then asking it to repaint, mostly through DrawNow(false) or, for scale
 * changes, Reload(true). Each handler reads its input from a WPF control or from the clicked
 * RadioButton's Name and sets one or more chartBox properties, and most of them wrap the work in a
 * try block that discards any exception. The bar-type handlers share one pattern: clear
 * ИзменилиШиринуВРучную, pick a BarsType, sometimes fix ШиринаБаров, and toggle mainMenu.
 * compactMode decides whether the toolbar tray and the scroll bar are shown, and isClosing is
 * raised before the close callback runs.
 */
namespace TimeAndSales.Windows
{
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.Types;
    using Xceed.Wpf.Toolkit.Primitives;
    using OBVENO.Indicators;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using Microsoft.Win32;

    public sealed partial class ChartWindow : Window, SyveFen.Chartingg.IChart, ILoggerSource, IChartHost, IChartEvents
    {
        /// <summary>
        /// Shows or hides the toolbar tray and the chart scroll bar together. In compact mode both
        /// are Collapsed and take no layout space, and otherwise both are Visible, so this method
        /// never leaves the pair split.
        /// </summary>
        private void UpdateToolBarVisibility()
        {
            try
            {
                if (this.compactMode)
                {
                    this.toolBarTray.Visibility = Visibility.Collapsed;
                    this.chartScrollBar.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.toolBarTray.Visibility = Visibility.Visible;
                    this.chartScrollBar.Visibility = Visibility.Visible;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pushes the scale value and the check box state into chartBox and then reloads it. While
        /// the toolbar tray is disabled it does nothing, so events fired in that state leave the
        /// chart untouched.
        /// </summary>
        private void ApplyScaleSettings(object e, RoutedEventArgs g)
        {
            try
            {
                if (!this.toolBarTray.IsEnabled)
                {
                    return;
                }
                this.chartBox.ChartScale = Convert.ToInt32(this.scaleUpDown.Value);
                // IsChecked is a nullable bool that reaches Convert.ToBoolean boxed as an object,
                // so an unset (null) state becomes false. ScaleByLowerValue is true only when the
                // box is checked.
                this.chartBox.ScaleByLowerValue = Convert.ToBoolean(this.autoCloseCheckBox.IsChecked);
                // Scale changes go through Reload(true), while the display handlers below use
                // DrawNow(false).
                this.chartBox.Reload(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once the window has closed. isClosing is set before closedCallback is invoked
        /// through SafeInvoke, so code reached from the callback already sees the window as
        /// closing.
        /// </summary>
        private void OnWindowClosed(object e, EventArgs g)
        {
            try
            {
                this.isClosing = true;
                this.closedCallback.SafeInvoke();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches to the NotAligned bar type: it hides mainMenu, clears ИзменилиШиринуВРучную and
        /// resets ШиринаБаров to 5, then redraws. The Candilee and Simple handlers below repeat
        /// these steps with a different BarsType.
        /// </summary>
        private void OnBarsType3Clicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.mainMenu.Visibility = Visibility.Collapsed;
                this.chartBox.ИзменилиШиринуВРучную = false;
                this.chartBox.BarsType = SyveFen.BarsType.NotAligned;
                this.chartBox.ШиринаБаров = 5;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same steps as the NotAligned handler, with BarsType set to Candilee.
        /// </summary>
        private void OnBarsType4Clicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.mainMenu.Visibility = Visibility.Collapsed;
                this.chartBox.ИзменилиШиринуВРучную = false;
                this.chartBox.BarsType = SyveFen.BarsType.Candilee;
                this.chartBox.ШиринаБаров = 5;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same steps again, with BarsType set to Simple.
        /// </summary>
        private void OnBarsType0Clicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.mainMenu.Visibility = Visibility.Collapsed;
                this.chartBox.ИзменилиШиринуВРучную = false;
                this.chartBox.BarsType = SyveFen.BarsType.Simple;
                this.chartBox.ШиринаБаров = 5;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Selects the Dashboard bar type. Unlike the three handlers above, it leaves ШиринаБаров
        /// at its current value, so the width from the previous mode carries over.
        /// </summary>
        private void OnBarsType2Clicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.mainMenu.Visibility = Visibility.Collapsed;
                this.chartBox.ИзменилиШиринуВРучную = false;
                this.chartBox.BarsType = SyveFen.BarsType.Dashboard;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches to the Ticks bar type with the VolumeHistogtram cluster view and a ШиринаБаров
        /// of 141. It also makes mainMenu visible, the reverse of the bar-type handlers above,
        /// which collapse it.
        /// </summary>
        private void OnVolumeHistogramClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.ИзменилиШиринуВРучную = false;
                this.chartBox.ШиринаБаров = 141;
                this.chartBox.BarsType = SyveFen.BarsType.Ticks;
                this.chartBox.ClusterVisualizationType = SyveFen.ClusterVisualizationType.VolumeHistogtram;
                this.mainMenu.Visibility = Visibility.Visible;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like the volume histogram handler but uses ШиринаБаров 100 and leaves
        /// ClusterVisualizationType unchanged, so the cluster view chosen last stays in effect.
        /// </summary>
        private void OnBarWidth100Clicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.ИзменилиШиринуВРучную = false;
                this.chartBox.ШиринаБаров = 100;
                this.chartBox.BarsType = SyveFen.BarsType.Ticks;
                this.mainMenu.Visibility = Visibility.Visible;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each add handler from here on creates a new drawing object of one kind with its
        /// parameterless constructor and hands it to chartBox.AddDrawingObject. These handlers have
        /// no try block, so an exception from AddDrawingObject propagates out of the handler.
        /// </summary>
        private void OnAddTrendLineClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.TrendLine());
        }

        private void OnAddVerticalLineClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.VerticalLine());
        }

        private void OnAddHorizontalLineClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.HLine());
        }

        private void OnAddFiboRetracementClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.FiboRetracement());
        }

        private void OnAddRulerClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.Ruler());
        }

        private void OnAddTriangleClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.Triangle());
        }

        private void OnAddRectangleClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.RectangleObj());
        }

        private void OnAddHistogramClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.CustomHistogramm());
        }

        private void OnAddTextMetkaClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.TextMetka());
        }

        private void OnAddLabelClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.Label());
        }

        private void OnAddRightPriceMetkaClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.RightPriceMetka());
        }

        private void OnAddLeftPriceMetkaClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.LeftPriceMetka());
        }

        private void OnAddDotClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.Dot());
        }

        private void OnAddDiamondClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.Diamond());
        }

        private void OnAddSquareClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.Square());
        }

        private void OnAddUpArrowClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.UpArrow());
        }

        private void OnAddDownArrowClicked(object e, RoutedEventArgs g)
        {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.DownArrow());
        }

        /// <summary>
        /// The edit handlers from here through Undo each forward one click to a single chartBox
        /// method and discard any exception that method throws.
        /// </summary>
        private void OnDeleteAllClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.DeleteAllObjects();
            }
            catch
            {
            }
        }

        private void OnDeleteSelectedClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.DeleteSelectedObjects();
            }
            catch
            {
            }
        }

        private void OnCopyAllClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.CopyAllObjects();
            }
            catch
            {
            }
        }

        private void OnSelectAllClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.SelectAllObjects();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies only the selected objects, in contrast to CopyAllObjects above.
        /// </summary>
        private void OnCopySelectedClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.CopySelectedObjects();
            }
            catch
            {
            }
        }

        private void OnPasteClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.PasteObjects();
            }
            catch
            {
            }
        }

        private void OnUndoClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.Undo();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps the clicked RadioButton's Name to a histogram setting. Five names turn
        /// ShowHistogram on with a matching ClusterType, one name turns it off, and any other name
        /// changes nothing. DrawNow runs in every case that gets past the null check.
        /// </summary>
        private void OnHistogramTypeChanged(object e, RoutedEventArgs g)
        {
            try
            {
                // If chartBox has not been assigned yet, returning here skips both the mapping and
                // the redraw.
                if (this.chartBox == null)
                {
                    return;
                }
                // The cast expects the sender to be a RadioButton. Any other sender throws inside
                // the try block, and no setting is changed.
                string name = ((RadioButton)e).Name;
                string text = name;
                if (text != null)
                {
                    // Names are compared exactly, including case. A radio button renamed in markup
                    // without updating its string here falls through every branch and changes
                    // nothing.
                    if (text == ("rMoTeDf0RadioButton"))
                    {
                        this.chartBox.ShowHistogram = true;
                        this.chartBox.TypeHistogram = ClusterType.Block;
                    }
                    else
                    {
                        if (text == ("rBidTeDfAskRadioButton"))
                        {
                            this.chartBox.ShowHistogram = true;
                            this.chartBox.TypeHistogram = ClusterType.BidXAsk;
                        }
                        else
                        {
                            if (text == ("rTeDfDeltaTeDfAkkumPoData1st2ndbardAtajuTeDfstrPoTeDfPlusMnus0RadioButton"))
                            {
                                this.chartBox.ShowHistogram = true;
                                this.chartBox.TypeHistogram = ClusterType.Delta;
                            }
                            else
                            {
                                if (text == ("rTeDfDeltaPoData1st2ndstrAkkumPoData1st2ndbardAtajuTeDfstrPoTeDfPlusMnus0RadioButton"))
                                {
                                    this.chartBox.ShowHistogram = true;
                                    this.chartBox.TypeHistogram = ClusterType.DeltaVolume;
                                }
                                else
                                {
                                    // This name is not a literal but comes from
                                    // ResourceStrings.aba; a match selects the Imbalance type.
                                    if (text == ResourceStrings.aba(-1745232049))
                                    {
                                        this.chartBox.ShowHistogram = true;
                                        this.chartBox.TypeHistogram = ClusterType.Imbalance;
                                    }
                                    else
                                    {
                                        if (text == ("rTeDfVolumeTeDfTeDfObjobTeDfZnak0RadioButton"))
                                        {
                                            // This branch hides the histogram without touching
                                            // TypeHistogram, so the previously chosen type is kept
                                            // while the histogram is off.
                                            this.chartBox.ShowHistogram = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Redraws even when no name matched, so an unrecognised sender still repaints the
                // current state.
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        private void OnOpacityChanged(object e, RoutedEventArgs g)
        {
            try
            {
                bool? flag = this.opacityCheck.IsChecked;
                // The expression is true only when IsChecked is true. If IsChecked is null,
                // GetValueOrDefault() is false and the result is false without HasValue being
                // read; false also gives false.
                this.chartBox.UseOpacility = (flag.GetValueOrDefault() ? flag.HasValue : false);
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        private void OnMouseTextChanged(object e, RoutedEventArgs g)
        {
            try
            {
                bool? flag = this.mouseTextCheck.IsChecked;
                // Applies the same null-to-false rule as the opacity handler, here to
                // ShowTxtMouse.
                this.chartBox.ShowTxtMouse = (flag.GetValueOrDefault() ? flag.HasValue : false);
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        private void OnValueAreaChanged(object e, RoutedEventArgs g)
        {
            try
            {
                bool? flag = this.showGridCheckBox.IsChecked;
                // Reads showGridCheckBox and writes ShowValueArea, using the same null-to-false
                // rule.
                this.chartBox.ShowValueArea = (flag.GetValueOrDefault() ? flag.HasValue : false);
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Places the first historical line at НомерВыделенногоМышьюТрейда and makes it the
        /// selected, visible line. The second line is deselected first, so after either of the two
        /// handlers runs at most one line is marked selected.
        /// </summary>
        private void OnFirstHistoricalLineClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.SecondHistoricalLine.Selected = false;
                this.chartBox.FirstHistoricalLine.Selected = true;
                this.chartBox.FirstHistoricalLine.Visible = true;
                this.chartBox.FirstHistoricalLine.Pos = this.chartBox.НомерВыделенногоМышьюТрейда;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirrors the handler above, with the roles of the two lines swapped.
        /// </summary>
        private void OnSecondHistoricalLineClicked(object e, RoutedEventArgs g)
        {
            try
            {
                this.chartBox.FirstHistoricalLine.Selected = false;
                this.chartBox.SecondHistoricalLine.Selected = true;
                this.chartBox.SecondHistoricalLine.Visible = true;
                this.chartBox.SecondHistoricalLine.Pos = this.chartBox.НомерВыделенногоМышьюТрейда;
                this.chartBox.DrawNow(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens IndicatorsWindow for this chart as a modal dialog. Owner ties it to this window,
        /// and ShowDialog blocks this handler until the dialog closes.
        /// </summary>
        private void OnShowSettingsDialogClicked(object e, RoutedEventArgs g)
        {
            try
            {
                IndicatorsWindow indicatorsWindow = new IndicatorsWindow(this.chartBox);
                indicatorsWindow.Owner = this;
                indicatorsWindow.ShowDialog();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toggles the property panel. Opening it rebinds all three property grids to the
        /// ClusterSettings, Settings and TradingSettings objects that chartBox holds at that
        /// moment, while closing it only hides the panel. Both branches then redraw the chart.
        /// </summary>
        private void OnTogglePropertyPanelClicked(object e, RoutedEventArgs g)
        {
            try
            {
                if (this.propertyGridPanel.Visibility == Visibility.Visible)
                {
                    this.propertyGridPanel.Visibility = Visibility.Collapsed;
                    this.chartBox.DrawNow(false);
                }
                else
                {
                    this.clusterPropertyGrid.SelectedObject = this.chartBox.ClusterSettings;
                    this.generalPropertyGrid.SelectedObject = this.chartBox.Settings;
                    this.advancedPropertyGrid.SelectedObject = this.chartBox.TradingSettings;
                    this.propertyGridPanel.Visibility = Visibility.Visible;
                    this.chartBox.DrawNow(false);
                }
            }
            catch
            {
            }
        }
    }
}
