// The indicators dialog (opened from the chart's menu and a panel's settings, written nowhere): adds an offered indicator
// (the manager's types and the chart settings the old indicators window offered) in a panel of its own, edits the
// indicators of the chosen panel (all panels without one) and removes them.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OBVENO.View;
using SyveFen.Chartingg;
using SyveFen.Chartingg.ChartControl;
using SyveFen.Indicators.other;
using OBVENO.Indicators;
using SyveFen.Indicators.IndicatorsParameters;

namespace ChartWindows
{
	public sealed class ChartOptionsDialog : StyledWindow
	{
		private readonly ChartCore chart;
		private readonly IPanel panel;
		private readonly ListBox indicators = new ListBox { DisplayMemberPath = "Item2" };

		public ChartOptionsDialog(ChartCore chart, IPanel panel)
		{
			this.chart = chart;
			this.panel = panel;
			// As the old indicators window listed them; its licence-gated entries (market group, retail OI) stay out.
			var offered = new IndicatorSettings[] { new MaxLevelSettings(), new ClusterPatternsSettings(), new DynamicLevelsSettings(),
				new ClusterStatisticSettings(), new MarketProfiliesSettings(), new BigTradesSettings(), new OrderFlowIndicatorSettings(),
				new SpreadVolumesIndicatorSettings(), new SpeedOfTapeIndicatorSettings(), new MarketPowerSettings(), new MultiMarketPowerSettings(),
				new OpenInterestIndicatorSettings(), new TapePatternsSettings(), new BidAskSettings(), new DeltaV2Settings(),
				new SessionDeltaIndicatorSettings(), new TickCounterIndicatorSettings(), new VolumeIndicatorSettings(), new BlackBoxSettings(),
				new DOMSettings(), new DOMPowerSetting(), new ExternalChartSettings(), new HRangesSettings(), new adEMASettings(), new LRSSettings(),
				new MCPNFSettings(), new HighLowSettings(), new DailyChangeIndicatorSettings(), new VWAPSettings() }.Where(s => s.IsAvailableForChartBox(chart));
			ListBox types = new ListBox { DisplayMemberPath = "Item2", ItemsSource = AppSession.GetFeedClient().Indicators.Types
				.Select(t => Tuple.Create((object)t, t.Name)).Concat(offered.Select(s => Tuple.Create((object)s, s.ToString()))).ToList() };
			Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid grid = new Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid();
			indicators.SelectionChanged += (s, e) => grid.SelectedObject = (indicators.SelectedItem as Tuple<IPanel, object>)?.Item2;
			grid.PropertyValueChanged += (s, e) => chart.DrawNow(ChartChangedArgs.Indicators);
			Button add = new Button { Content = "Add" };
			add.Click += (s, e) => { object o = (types.SelectedItem as Tuple<object, string>)?.Item1; if (o is IndicatorTypeInfo info) Add(info); else if (o is IndicatorSettings set) Add(set); };
			Button remove = new Button { Content = "Remove" };
			remove.Click += (s, e) => { if (indicators.SelectedItem is Tuple<IPanel, object> item) Remove(item); };
			Grid root = new Grid();
			for (int i = 0; i < 3; i++) root.ColumnDefinitions.Add(new ColumnDefinition());
			root.Children.Add(Column(types, add, 0));
			root.Children.Add(Column(indicators, remove, 1));
			Grid.SetColumn(grid, 2);
			root.Children.Add(grid);
			Content = root;
			// As the old window's OK did: chart settings' indicators reload what their edited settings ask for.
			Closed += (s, e) => { foreach (var p in chart.Data.Panels.ToArray()) if (p.GetType() == typeof(SyveFen.Indicators.other.Panel)) ((SyveFen.Indicators.other.Panel)p).Indicator.Apply(); };
			Refresh();
		}

		private static DockPanel Column(ListBox list, Button button, int column)
		{
			DockPanel dock = new DockPanel();
			DockPanel.SetDock(button, Dock.Bottom);
			dock.Children.Add(button);
			dock.Children.Add(list);
			Grid.SetColumn(dock, column);
			return dock;
		}

		private void Refresh()
		{
			var panels = panel != null ? new[] { panel } : chart.Data.Panels.ToArray();
			indicators.ItemsSource = panels.SelectMany(p => p.GetListOfObjects.Select(o => Tuple.Create(p, o))).ToList();
		}

		private void Add(IndicatorTypeInfo info)
		{
			Indicator indicator = info.CreateIndicator();
			indicator.DataProvider = chart.Data.CreateDataProvider(null);
			IndicatorPanel target = new IndicatorPanel((chart.Data.Panels.Count + 1).ToString());
			indicator.Panel = target.Id; // saved with the indicator: a loaded template rebuilds its panel under this id
			target.AddIndicator(indicator);
			chart.Data.AddPanel(target);
			chart.DrawNow(ChartChangedArgs.Panels);
			Refresh();
		}

		// A chart setting builds its own panel, as a template's settings do.
		private void Add(IndicatorSettings settings)
		{
			SyveFen.Indicators.other.Panel target = settings.GetPanel(chart);
			target.Indicator.Init();
			chart.Data.AddPanel(target);
			chart.DrawNow(ChartChangedArgs.Panels);
			Refresh();
		}

		private void Remove(Tuple<IPanel, object> item)
		{
			item.Item1.RemoveIndicator(item.Item2);
			if (item.Item1.IsEmpty) chart.Data.RemovePanel(item.Item1);
			chart.DrawNow(ChartChangedArgs.Panels);
			Refresh();
		}
	}
}
