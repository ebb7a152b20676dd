// The indicators dialog (opened from the chart's menu and a panel's settings, written nowhere): adds an offered indicator
// in a panel of its own, edits the indicators of the chosen panel (all panels without one) and removes them.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OBVENO.View;
using SyveFen.Chartingg;
using SyveFen.Chartingg.ChartControl;
using SyveFen.Indicators.other;
using OBVENO.Indicators;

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
			ListBox types = new ListBox { ItemsSource = AppSession.GetFeedClient().Indicators.Types, DisplayMemberPath = "Name" };
			Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid grid = new Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid();
			indicators.SelectionChanged += (s, e) => grid.SelectedObject = (indicators.SelectedItem as Tuple<IPanel, object>)?.Item2;
			grid.PropertyValueChanged += (s, e) => chart.DrawNow(ChartChangedArgs.Indicators);
			Button add = new Button { Content = "Add" };
			add.Click += (s, e) => { if (types.SelectedItem is IndicatorTypeInfo info) Add(info); };
			Button remove = new Button { Content = "Remove" };
			remove.Click += (s, e) => { if (indicators.SelectedItem is Tuple<IPanel, object> item) Remove(item); };
			Grid root = new Grid();
			for (int i = 0; i < 3; i++) root.ColumnDefinitions.Add(new ColumnDefinition());
			root.Children.Add(Column(types, add, 0));
			root.Children.Add(Column(indicators, remove, 1));
			Grid.SetColumn(grid, 2);
			root.Children.Add(grid);
			Content = root;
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
			target.AddIndicator(indicator);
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
