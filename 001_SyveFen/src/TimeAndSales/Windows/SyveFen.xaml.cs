/*
 * A dialog for managing a chart's indicators. The user picks chart settings or indicator types
 * from a tree, previews and edits them in a property grid, adds them to the chart's panels,
 * reorders or removes them, and applies them on OK. The constructor fills the tree and the list of
 * objects already on the chart. Selecting a tree node goes through UpdateSelectedSetting, which
 * puts either a settings object or a new preview indicator in the grid, and AddButton_Click turns
 * that grid object into chart panels. Removing and moving change chart.Data.Panels while holding a
 * lock on that collection, and every change ends with a DrawNow call.
 */
namespace TimeAndSales.Windows
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using ChartWindows;
    using OBVENO.Common.Logging;
    using OBVENO.Indicators;
    using SyveFen.Chartingg;
    using SyveFen.Chartingg.ChartControl;
    using SyveFen.Indicators.IndicatorsParameters;
    using SyveFen.Indicators.other;
    using Xceed.Wpf.Toolkit.PropertyGrid;
    using Panel = SyveFen.Indicators.other.Panel;

    public sealed partial class IndicatorsWindow : Window
    {
        /// <summary>
        /// The chart whose Data.Panels this window reads and changes; its panels are renumbered
        /// when the window opens and again when it closes.
        /// </summary>
        private readonly ChartCore chart;
        /// <summary>
        /// Starts as a fresh object that equals no tree item, so the first selection always gets
        /// past the same-item check in UpdateSelectedSetting; AddButton_Click resets it the same
        /// way so the same node can be previewed again after an add.
        /// </summary>
        private object lastSelectedSetting = new object();
        /// <summary>
        /// An indicator built only to show an indicator type in the grid; it is disposed when the
        /// tree selection moves on or when it is added, since the chart receives a separate copy.
        /// </summary>
        private Indicator previewIndicator;

        /// <summary>
        /// Builds the settings tree from fixed groups of chart settings and the registry's
        /// indicator types; each group node is added only when at least one of its entries is
        /// available for this chart. Opened for one panel, the list selects that panel's first object.
        /// </summary>
        public IndicatorsWindow(ChartCore symbol, IPanel panel = null)
        {
            InitializeComponent();
            Icon = (ImageSource)MainWindow.LoadIconFrame();
            this.chart = symbol;
            // Renumbering runs before the list is built, so the list reflects the panel ids as
            // they stand after renumbering.
            this.chart.Data.RenumberPanels();
            // With no panel, or a panel holding no objects, this passes null and the list opens
            // with nothing selected.
            RefreshIndicatorList(panel?.GetListOfObjects.FirstOrDefault());

            var chartSettings = new List<IndicatorSettings>
            {
                new MaxLevelSettings(),
                new ClusterPatternsSettings(),
                new DynamicLevelsSettings(),
                new ClusterStatisticSettings(),
                new MarketProfiliesSettings()
            };
            // This group is sorted by each entry's ToString text before the availability filter;
            // the other groups keep the order they are listed in.
            var available = chartSettings
                .OrderBy(x => x.ToString())
                .ToList()
                .Where(x => x.IsAvailableForChartBox(symbol))
                .ToList();
            // A group heading is added only when the filter leaves at least one entry, so the tree
            // never shows an empty heading.
            if (available.Count != 0)
            {
                var treeViewItem = new TreeViewItem();
                treeViewItem.Header = ResourceStrings.aba(-1745227262);
                treeViewItem.IsExpanded = true;
                // Headings are plain TreeViewItem objects, which UpdateSelectedSetting ignores, so
                // selecting a heading leaves the grid empty.
                chartSettingsItem.Items.Add(treeViewItem);
                foreach (var indicatorSettings in available)
                {
                    // The settings object itself is the tree item, so selecting it hands that very
                    // instance to the property grid and on to AddButton_Click.
                    treeViewItem.Items.Add(indicatorSettings);
                }
            }

            var orderFlowSettings = new List<IndicatorSettings>
            {
                new BigTradesSettings(),
                new OrderFlowIndicatorSettings(),
                new SpreadVolumesIndicatorSettings(),
                new SpeedOfTapeIndicatorSettings(),
                new MarketPowerSettings(),
                new MultiMarketPowerSettings(),
                new OpenInterestIndicatorSettings(),
                new TapePatternsSettings()
            };
            // Retail open interest is offered only at the licence's futures level (the old session's
            // LicenseLevel.Futures); the live session holds no such level, so it is not added.
            available = orderFlowSettings.Where(x => x.IsAvailableForChartBox(symbol)).ToList();
            if (available.Count != 0)
            {
                var treeViewItem2 = new TreeViewItem();
                treeViewItem2.Header = ResourceStrings.aba(-1745227231);
                treeViewItem2.IsExpanded = true;
                chartSettingsItem.Items.Add(treeViewItem2);
                foreach (var indicatorSettings in available)
                {
                    treeViewItem2.Items.Add(indicatorSettings);
                }
            }

            var volumeSettings = new List<IndicatorSettings>
            {
                new BidAskSettings(),
                new DeltaV2Settings(),
                new SessionDeltaIndicatorSettings(),
                new TickCounterIndicatorSettings(),
                new VolumeIndicatorSettings()
            };
            available = volumeSettings.Where(x => x.IsAvailableForChartBox(symbol)).ToList();
            if (available.Count != 0)
            {
                var treeViewItem3 = new TreeViewItem();
                treeViewItem3.Header = ResourceStrings.aba(-1745227216);
                treeViewItem3.IsExpanded = true;
                chartSettingsItem.Items.Add(treeViewItem3);
                foreach (var indicatorSettings in available)
                {
                    treeViewItem3.Items.Add(indicatorSettings);
                }
            }

            // The market group (MarketInterest, MarketDivergence, MarketSpreader, MarketStop) is
            // offered only under the old session's licence flag (AppFolders.bsz); the live session
            // holds no such flag, so the group stays empty.
            var marketSettings = new List<IndicatorSettings>();
            // The Count check comes first, so the empty list never reaches the [0] index; when
            // entries exist, only the first one's availability decides for the whole group.
            if (marketSettings.Count != 0 && marketSettings[0].IsAvailableForChartBox(symbol))
            {
                var treeViewItem4 = new TreeViewItem();
                treeViewItem4.Header = ResourceStrings.aba(-1745226797);
                treeViewItem4.IsExpanded = true;
                chartSettingsItem.Items.Add(treeViewItem4);
                foreach (var indicatorSettings in marketSettings)
                {
                    treeViewItem4.Items.Add(indicatorSettings);
                }
            }

            var otherSettings = new List<IndicatorSettings>
            {
                new BlackBoxSettings(),
                new DOMSettings(),
                new DOMPowerSetting(),
                new ExternalChartSettings(),
                new HRangesSettings(),
                new adEMASettings(),
                new LRSSettings(),
                new MCPNFSettings()
            };
            available = otherSettings.Where(x => x.IsAvailableForChartBox(symbol)).ToList();
            if (available.Count != 0)
            {
                var treeViewItem5 = new TreeViewItem();
                treeViewItem5.Header = ResourceStrings.aba(-1745226784);
                treeViewItem5.IsExpanded = true;
                chartSettingsItem.Items.Add(treeViewItem5);
                foreach (var indicatorSettings in available)
                {
                    treeViewItem5.Items.Add(indicatorSettings);
                }
            }

            // Registry types and three local settings objects are merged into one object list and
            // sorted by ToString, so both kinds appear interleaved in a single alphabetical
            // branch.
            var indicatorTypes = AppSession.GetFeedClient().Indicators.Types;
            var types = indicatorTypes.Cast<object>().ToList();
            types.Add(new HighLowSettings());
            types.Add(new DailyChangeIndicatorSettings());
            types.Add(new VWAPSettings());
            types = types.OrderBy(x => x.ToString()).ToList();
            foreach (var item in types)
            {
                indicatorTypesItem.Items.Add(item);
            }
        }

        /// <summary>
        /// Clears and rebuilds the list from every panel's objects, inserting each at index 0, so
        /// the list shows them in reverse order. Example: panels A{a1,a2} then B{b1} give the list
        /// b1, a2, a1.
        /// </summary>
        private void RefreshIndicatorList(object selectedItem)
        {
            indicatorList.Items.Clear();
            lock (chart.Data.Panels)
            {
                foreach (var panel in chart.Data.Panels)
                {
                    foreach (var item in panel.GetListOfObjects)
                    {
                        indicatorList.Items.Insert(0, item);
                    }
                }
            }
            if (selectedItem != null)
            {
                indicatorList.SelectedItem = selectedItem;
            }
        }

        /// <summary>
        /// Returns ids of panels that accept several indicators, leaving out the chart's candles
        /// panel. The result is a materialised list, so callers can enumerate
        /// it more than once.
        /// </summary>
        private IEnumerable<string> GetPanelIds()
        {
            // Filters on IsSupportedMultiIndicators and leaves out the candles panel id; the fixed
            // new-at-bottom id is not a real panel and so is not produced here either.
            return chart.Data.Panels
                .Where(panel => panel.IsSupportedMultiIndicators && panel.Id != IndicatorDataProvider.CandlesPanel)
                .Select(panel => panel.Id)
                .ToList();
        }

        /// <summary>
        /// Runs on both MouseUp and SelectedItemChanged, so one click can call it twice; the
        /// reference check against lastSelectedSetting turns the second call into a no-op.
        /// </summary>
        private void UpdateSelectedSetting()
        {
            // Add is enabled for any selected node, headings included; AddButton_Click then works
            // from whatever the grid holds.
            addButton.IsEnabled = settingsTree.SelectedItem != null;
            if (settingsTree.SelectedItem == null)
            {
                return;
            }
            var selectedItem = settingsTree.SelectedItem;
            if (selectedItem == lastSelectedSetting)
            {
                return;
            }
            lastSelectedSetting = selectedItem;
            // The old preview is disposed before the type checks, so even selecting a heading
            // discards it.
            if (previewIndicator != null)
            {
                previewIndicator.Dispose();
                previewIndicator = null;
            }
            if (selectedItem.GetType() == typeof(TreeViewItem))
            {
                return;
            }
            // An exact type match is needed; any other type, including subclasses, falls through
            // to the plain branch at the end.
            if (selectedItem.GetType() == typeof(IndicatorTypeInfo))
            {
                var indicatorTypeInfo = (IndicatorTypeInfo)selectedItem;
                // The preview's data provider is built from a separate candle creator that copies
                // only the chart creator's name, instead of from the chart's own creator.
                var candleCreator = new CandleCreator(1m, null);
                candleCreator.Name = chart.Data.CandleCreator.Name;
                var indicatorDataProvider = chart.Data.CreateDataProvider(candleCreator);
                // The preview provider lists the same multi-indicator panel ids as the chart,
                // taken from GetPanelIds.
                foreach (var text in GetPanelIds())
                {
                    lock (indicatorDataProvider.Panels)
                    {
                        indicatorDataProvider.Panels.Add(text);
                    }
                }
                var indicator = indicatorTypeInfo.CreateIndicator();
                previewIndicator = indicator;
                indicator.DataProvider = indicatorDataProvider;
                propertyGrid.SelectedObject = indicator;
                return;
            }
            // Settings objects and the three local settings types go to the grid unchanged.
            propertyGrid.SelectedObject = selectedItem;
        }

        private void ShowSelectedIndicator()
        {
            var selectedItem = indicatorList.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            // The interface is looked up by simple name only. A null result means the item is
            // treated as an Indicator and its panel list is synced; the cast throws if the item is
            // not one.
            var settingsInterface = selectedItem.GetType().GetInterface(typeof(SyveFen.Indicators.IBaseIndicator).Name);
            if (settingsInterface == null)
            {
                var indicator = (Indicator)selectedItem;
                var panelIds = GetPanelIds();
                // Missing ids are added first and stale ones removed second. Example: the provider
                // holds {candles, 2, 5} and the chart's multi-indicator panels are {2, 3}; adding
                // gives {candles, 2, 5, 3}, and removing gives {candles, 2, 3}.
                foreach (var text in panelIds)
                {
                    if (!indicator.DataProvider.Panels.Contains(text))
                    {
                        indicator.DataProvider.Panels.Add(text);
                    }
                }
                // Copied to a list first because entries are removed from the same collection
                // while it is walked. The chart's two fixed panel ids stay even though GetPanelIds
                // leaves them out.
                var list = indicator.DataProvider.Panels.ToList();
                foreach (var text2 in list)
                {
                    if (text2 != IndicatorDataProvider.CandlesPanel && text2 != IndicatorDataProvider.NewPanelAtBottom && !panelIds.Contains(text2))
                    {
                        indicator.DataProvider.Panels.Remove(text2);
                    }
                }
            }
            // The Remove button is turned on here for any selection and is not turned off anywhere
            // else in this window.
            removeButton.IsEnabled = true;
            propertyGrid.SelectedObject = selectedItem;
        }

        private void IndicatorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedIndicator();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (indicatorList.SelectedItem == null)
                {
                    return;
                }
                // Empty panels are gathered during the scan and removed afterwards, because
                // removing them from chart.Data.Panels inside the foreach would change the
                // collection being enumerated.
                var emptyPanels = new List<IPanel>();
                lock (chart.Data.Panels)
                {
                    foreach (var item in chart.Data.Panels)
                    {
                        // RemoveIndicator is called on every panel, not just the one that owns the
                        // item, so each panel gets a chance to drop it.
                        item.RemoveIndicator(indicatorList.SelectedItem);
                        if (item.IsEmpty)
                        {
                            emptyPanels.Add(item);
                        }
                    }
                    foreach (var panel in emptyPanels)
                    {
                        chart.Data.RemovePanel(panel);
                    }
                }
                // Because the tree selection has not changed, UpdateSelectedSetting mostly just
                // refreshes the Add button here; the grid keeps the removed object until something
                // else is selected.
                indicatorList.Items.Remove(indicatorList.SelectedItem);
                UpdateSelectedSetting();
                chart.DrawNow(ChartChangedArgs.Panels);
            }
            catch
            {
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedObject = propertyGrid.SelectedObject;
            if (selectedObject == null)
            {
                return;
            }
            object selectedItem = null;
            // Settings objects build their own panel through GetPanel; any other grid object is
            // handled as an Indicator in the else branch.
            if (selectedObject.GetType().GetInterface(typeof(SyveFen.Indicators.IBaseIndicator).Name) != null)
            {
                var indicatorSettings = (IndicatorSettings)selectedObject;
                if (!indicatorSettings.IsAvailableForChartBox(chart))
                {
                    return;
                }
                var panel = indicatorSettings.GetPanel(chart);
                // Init runs before the panel joins the chart.
                panel.Indicator.Init();
                chart.Data.AddPanel(panel);
                // Each object is added and selected in turn, so the last one ends up selected and
                // becomes the selection passed to RefreshIndicatorList.
                foreach (var item in panel.GetListOfObjects)
                {
                    indicatorList.Items.Add(item);
                    indicatorList.SelectedItem = item;
                    selectedItem = indicatorList.SelectedItem;
                }
            }
            else
            {
                var indicatorDataProvider = chart.Data.CreateDataProvider(null);
                foreach (var text in GetPanelIds())
                {
                    lock (indicatorDataProvider.Panels)
                    {
                        indicatorDataProvider.Panels.Add(text);
                    }
                }
                var indicator = (Indicator)selectedObject;
                var panelId = indicator.Panel;
                // The added indicator is a new instance, made by saving and reloading the grid
                // object with a fresh data provider; its Panel value is restored from the original
                // afterwards.
                var indicator2 = AppSession.GetFeedClient().Indicators.Load(AppSession.GetFeedClient().Indicators.Save(indicator), indicatorDataProvider);
                indicator2.Panel = panelId;
                // Only the preview is disposed; the saved copy added below lives on independently.
                if (indicator == previewIndicator)
                {
                    indicator.Dispose();
                    previewIndicator = null;
                }
                // The two fixed ids create a new panel, while any other id joins an existing panel
                // with that id.
                if (panelId == IndicatorDataProvider.CandlesPanel || panelId == IndicatorDataProvider.NewPanelAtBottom)
                {
                    IndicatorPanel chartPanel;
                    if (panelId == IndicatorDataProvider.CandlesPanel)
                    {
                        chartPanel = new IndicatorPanel(IndicatorDataProvider.CandlesPanel);
                    }
                    else
                    {
                        // A new bottom panel gets an id one above the largest numeric id. Ids that
                        // Convert.ToInt32 cannot parse throw and are skipped. Example: ids
                        // candles, 1 and 3 give 3, so the new id is "4"; with no numeric ids it
                        // becomes "1".
                        var num = 0;
                        lock (chart.Data.Panels)
                        {
                            foreach (var existing in chart.Data.Panels)
                            {
                                try
                                {
                                    var id = Convert.ToInt32(existing.Id);
                                    if (id > num)
                                    {
                                        num = id;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        num++;
                        chartPanel = new IndicatorPanel();
                        chartPanel.Id = num.ToString();
                    }
                    // The provider must list the new panel's id before the indicator is moved onto
                    // that panel.
                    if (!indicator2.DataProvider.Panels.Contains(chartPanel.Id))
                    {
                        indicator2.DataProvider.Panels.Add(chartPanel.Id);
                    }
                    indicator2.Panel = chartPanel.Id;
                    chartPanel.AddIndicator(indicator2);
                    chart.Data.AddPanel(chartPanel);
                }
                else
                {
                    // If no panel has this id, the indicator joins no panel, and the
                    // RefreshIndicatorList call below drops it from the list again.
                    var target = chart.Data.Panels.FirstOrDefault(p => p.Id == panelId);
                    if (target != null)
                    {
                        target.AddIndicator(indicator2);
                    }
                }
                indicatorList.Items.Add(indicator2);
                indicatorList.SelectedItem = indicator2;
                selectedItem = indicatorList.SelectedItem;
            }
            // The rebuild replaces the items added above and restores the selection by reference.
            RefreshIndicatorList(selectedItem);
            chart.DrawNow(ChartChangedArgs.Panels);
            ShowSelectedIndicator();
            addButton.IsEnabled = false;
            // With the selection reset, the same tree node can be selected again and get a new
            // preview.
            lastSelectedSetting = new object();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Apply runs only on panels whose exact type is Panel; panels of other types are left
            // as they are.
            foreach (var current in chart.Data.Panels)
            {
                if (current.GetType() == typeof(Panel))
                {
                    ((Panel)current).Indicator.Apply();
                }
            }
            // Close raises Window_Closing, which renumbers the panels.
            Close();
        }

        private void PropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            try
            {
                // Grid edits redraw the indicators at once; a failure is only logged at debug
                // level, so editing carries on.
                chart.DrawNow(ChartChangedArgs.Indicators);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message, new object[0]);
            }
        }

        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = indicatorList.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            var moved = false;
            lock (chart.Data.Panels)
            {
                // Any stops at the first panel whose MoveIndicator returns true; false is the
                // upward direction. If no panel can move the item within itself, the whole panel
                // that holds it shifts one place earlier.
                if (chart.Data.Panels.Any(p => p.MoveIndicator(selectedItem, false)))
                {
                    moved = true;
                }
                if (!moved)
                {
                    var panel = chart.Data.Panels.FirstOrDefault(p => p.ContainsIndicator(selectedItem));
                    if (panel != null)
                    {
                        var num = chart.Data.Panels.IndexOf(panel);
                        // A panel already at index 0 stays put; otherwise, for example, index 2
                        // becomes index 1.
                        if (num > 0)
                        {
                            chart.Data.Panels.RemoveAt(num);
                            chart.Data.Panels.Insert(num - 1, panel);
                            // The later refresh that selects the moved item replaces this one, so
                            // the indicator stays selected.
                            RefreshIndicatorList(panel);
                        }
                    }
                }
            }
            RefreshIndicatorList(selectedItem);
            chart.DrawNow(ChartChangedArgs.Panels);
        }

        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = indicatorList.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            var moved = false;
            lock (chart.Data.Panels)
            {
                // Mirrors MoveUpButton_Click with true as the downward direction; when no panel
                // moves the item, its panel shifts one place later.
                if (chart.Data.Panels.Any(p => p.MoveIndicator(selectedItem, true)))
                {
                    moved = true;
                }
                if (!moved)
                {
                    var panel = chart.Data.Panels.FirstOrDefault(p => p.ContainsIndicator(selectedItem));
                    if (panel != null)
                    {
                        var num = chart.Data.Panels.IndexOf(panel);
                        // The last panel cannot move further down and is left where it is.
                        if (num < chart.Data.Panels.Count - 1)
                        {
                            chart.Data.Panels.RemoveAt(num);
                            chart.Data.Panels.Insert(num + 1, panel);
                        }
                    }
                }
            }
            RefreshIndicatorList(selectedItem);
            chart.DrawNow(ChartChangedArgs.Panels);
        }

        private void SettingsTree_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSelectedSetting();
        }

        private void SettingsTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click adds whatever the grid holds, exactly as the Add button does.
            AddButton_Click(null, null);
        }

        private void SettingsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateSelectedSetting();
        }

        private void IndicatorList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a list entry removes that indicator at once, without asking.
            RemoveButton_Click(null, null);
        }

        private void PropertyGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Every key release in the grid triggers a redraw, and unlike the PropertyValueChanged
            // handler this call has no try block.
            chart.DrawNow(ChartChangedArgs.Indicators);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Renumbering runs on every close, whether through OK or any other way of closing the
            // window.
            chart.Data.RenumberPanels();
        }
    }
}
