/*
 * Exports price bars to a text file. Clicking Export reads the TimeWindowSettings from the
 * property grid, stores them and queues a bars request with the count, the time window and a
 * ChangeNotifier. The notifier's handler formats each returned bar as a line. On the UI thread it
 * then re-enables the button and writes the lines to the path given by the stored settings'
 * GetLabel. A date listener on the calculator shows the last update time in the status label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace ChartWindows
{
  [System.Runtime.InteropServices.GuidAttribute("ABEAE3D6-234E-4551-9224-7D8333EB8320")]
  public sealed partial class BarExportWindow : System.Windows.Window
  {
	private SpreadCalculator spreadCalculator;
	private ChangeNotifier changeNotifier;
	/// <summary>
	/// Kept from the click so the notifier handler, which runs later, writes to the path chosen for
	/// that request.
	/// </summary>
	private TimeWindowSettings exportSettings;

	public BarExportWindow(SpreadCalculator calculator)
	{
	  InitializeComponent();
	  this.spreadCalculator = calculator;
	  calculator.AddDateListener((time) => {
		// BeginInvoke queues the label update on the window's dispatcher thread, the thread that
		// owns the control.
		Dispatcher.BeginInvoke(new Action(() => {
		  StatusLabel.Content = "Last updated " + time.ToString(CultureInfo.InvariantCulture);
		}));
	  });
	  changeNotifier = new ChangeNotifier();
	  changeNotifier.AddHandler((data, index) => {
		try {
		  var lines = new List<string>();

		  foreach (var bar in (List<SerializedBar>)data) {
			var line = $"{bar.Time.ToString("HH:mm:ss.fff")}@{bar.Open.ToString(CultureInfo.InvariantCulture)}x{bar.High.ToString(CultureInfo.InvariantCulture)} {bar.Low.ToString(CultureInfo.InvariantCulture)} {bar.Close.ToString(CultureInfo.InvariantCulture)}";
			lines.Add(line);
		  }

		  Dispatcher.BeginInvoke(new Action(() => {
			StatusLabel.Content = "Loaded, version 23.12.2080";
			ExportButton.IsEnabled = true;
			try {
			  System.IO.File.WriteAllLines(exportSettings.GetLabel(), lines);
			} catch (Exception ex) {
			  StatusLabel.Content = "Export failed: " + ex.Message;
			}
		  }));
		} catch {
		}
	  });
	}

	private void ExportButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  var settings = (TimeWindowSettings)OptionsGrid.SelectedObject;
	  exportSettings = settings;
	  // Stays disabled until the notifier handler re-enables it, so a second request cannot be
	  // queued while one is pending.
	  ExportButton.IsEnabled = false;
	  AppSession.GetChartSettings()
	  .EnqueueBarsRequest(new TradeMarkerItem(spreadCalculator, settings.GetCount(), changeNotifier, settings.GetWindowStart(), settings.GetWindowEnd(), 0, 0, 0, 0));
	}

	private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
	{
	  OptionsGrid.SelectedObject = new TimeWindowSettings();
	}
  }
}
