// The instrument dialog (opened by the chart and the tape, written nowhere): hands the picked instrument to its observer.
using System.Windows;
using System.Windows.Controls;
using OBVENO.View;

namespace ChartWindows
{
	public sealed class DataDialog : StyledWindow
	{
		public DataDialog(IInstrumentObserver observer)
		{
			ListBox list = new ListBox { ItemsSource = AppSession.Instruments };
			CheckBox continuous = new CheckBox { Content = "Continuous" };
			Button ok = new Button { Content = "OK", IsDefault = true };
			RoutedEventHandler pick = (s, e) =>
			{
				if (!(list.SelectedItem is Instrument2 instrument)) return;
				observer.UpdateInstrument(instrument, continuous.IsChecked == true);
				DialogResult = true;
			};
			ok.Click += pick;
			list.MouseDoubleClick += (s, e) => pick(s, e);
			DockPanel panel = new DockPanel();
			DockPanel.SetDock(ok, Dock.Bottom);
			DockPanel.SetDock(continuous, Dock.Bottom);
			panel.Children.Add(ok);
			panel.Children.Add(continuous);
			panel.Children.Add(list);
			Content = panel;
		}
	}
}
