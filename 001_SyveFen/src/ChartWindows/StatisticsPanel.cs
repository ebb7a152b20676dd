/*
 * Shows trading statistics held by a DbStatisticsManager as an equity chart, filter lists and
 * trade history, and lets the user add, import, remove, export and comment trades. Radio buttons
 * and pickers lead to UpdateStatistics, which picks a date range and calls LoadStatistics2. That
 * method clears the chart, has the manager reload for the range and filters, then redraws the
 * equity series. Incoming, typed and imported trades all go to the manager's Process method. Feed
 * client events refresh the filter lists and drive a timer for the empty-trades label. Most
 * handlers use the manager without a null check, so SetStatisticsManager must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Statistics;
using OBVENO.Indicators;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBVENO.Types;
using Calabonga.Xml.Exports;
using OBVENO.Common;
using OBVENO.View.WPFMessageBox;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using Xceed.Wpf.Toolkit;

namespace ChartWindows
{
	public sealed partial class StatisticsPanel : UserControl
	{
		/// <summary>
		/// Guards _showLabel and _showLabelTimer, which feed event callbacks and dispatcher timer
		/// ticks both touch.
		/// </summary>
		private readonly object _syncRoot = new object();
		private DbStatisticsManager _statistics;
		/// <summary>
		/// Null whenever no label timer is running.
		/// </summary>
		private DispatcherTimer _showLabelTimer;
		private bool _showLabel;
		/// <summary>
		/// True when the fixed seven-day range is used instead of the date pickers.
		/// </summary>
		private bool _isAll;
		/// <summary>
		/// Set once UpdateChart has drawn a series; ProcessTrade skips redrawing while it is true.
		/// </summary>
		private bool _chartIsActual;


		public StatisticsPanel()
		{
			InitializeComponent();
			_isAll = true;

			// Default custom span runs from yesterday to tomorrow, so on the 10th it covers the
			// 9th to the 11th.
			StartDatePicker.Value = DateTime.Today.AddDays(-1);
			EndDatePicker.Value = DateTime.Today.AddDays(1);

			// Filter lists only matter in custom-range mode, so new securities refresh them only
			// then, on the UI thread via GuiAsync.
			AppSession.GetFeedClient().NewSecurities += securities =>
			{
				if (!_isAll)
				{
					if (GetStatisticsManager() == null)
						return;

					this.Dispatcher.GuiAsync(OnNewSecurity);
				}
			};
			AppSession.GetFeedClient().NewPortfolios += portfolios =>
			{
				if (!_isAll)
				{
					if (GetStatisticsManager() == null)
						return;

					this.Dispatcher.GuiAsync(OnNewPortfolios);
				}
			};
			// New positions schedule a check of the empty-trades label thirty seconds later.
			AppSession.GetFeedClient().NewPositions += delegate
			{
				StartShowLabelTimer(TimeSpan.FromSeconds(30));
			};
		}

		public static readonly RoutedCommand DeleteTradeCommand = new RoutedCommand();

		public DbStatisticsManager GetStatisticsManager() => _statistics;

		/// <summary>
		/// Reassigning the same instance does nothing; DataContext follows the manager so XAML
		/// bindings read from it.
		/// </summary>
		public void SetStatisticsManager(DbStatisticsManager manager)
		{
			if (_statistics == manager)
				return;

			_statistics = manager;
			DataContext = manager;
		}

		/// <summary>
		/// Each call sets _showLabel, but only one timer exists and its interval comes from the
		/// call that created it. A tick clears the flag, recomputes the label and stops the timer
		/// unless another call set the flag meanwhile, so bursts of calls keep it running.
		/// </summary>
		private void StartShowLabelTimer(TimeSpan span)
		{
			lock (_syncRoot)
			{
				_showLabel = true;

				if (_showLabelTimer != null || GetStatisticsManager() == null)
					return;

				_showLabelTimer = new DispatcherTimer(span, DispatcherPriority.DataBind, delegate
				{
					lock (_syncRoot)
						_showLabel = false;
					// Runs outside the lock, so feed callbacks can set the flag again while the
					// open-trade check runs.
					EmptyTradesLabel.Visibility = HasOpenTrades() ? Visibility.Visible : Visibility.Collapsed;

					lock (_syncRoot)
					{
						if (_showLabel)
							return;

						_showLabelTimer.Stop();
						_showLabelTimer = null;
					}
				}, Dispatcher);
			}
		}

		/// <summary>
		/// Reloads in whatever mode is current, without changing _isAll.
		/// </summary>
		private void OnSelectAllClick(object sender, RoutedEventArgs e)
		{
			UpdateStatistics();
		}

		private void OnSelectedClick(object sender, RoutedEventArgs e)
		{
			_isAll = true;
			UpdateStatistics();
		}

		private void OnCustomRangeChecked(object sender, RoutedEventArgs e)
		{
			_isAll = false;
			PortfolioList.ItemsSource = GetStatisticsManager().Cache.GetPortfolios();
			SecurityList.ItemsSource = GetStatisticsManager().Cache.GetPositionSecurities();
			UpdateStatistics();
		}

		/// <summary>
		/// Default mode spans from seven days before today (the 3rd when today is the 10th) to
		/// DateTime.MaxValue. Custom mode needs both pickers to hold a value, or nothing reloads.
		/// </summary>
		private void UpdateStatistics()
		{
			DateTime from;
			DateTime to;

			if (_isAll)
			{
				var today = DateTime.Today;

				from = today.AddDays(-7);
				to = DateTime.MaxValue;
			}
			else
			{
				if (StartDatePicker.Value == null || EndDatePicker.Value == null)
					return;

				from = StartDatePicker.Value.Value;
				to = EndDatePicker.Value.Value;
			}

			LoadStatistics2(from, to);
		}

		public void LoadStatistics2(DateTime from, DateTime to)
		{
			if (GetStatisticsManager() == null)
				return;

			// Selected portfolios and securities filter the load only in custom-range mode with
			// the matching checkbox ticked; otherwise null is passed.
			var portfolios = CustomRangeRadio.IsChecked == true && PortfolioFilterCheckBox.IsChecked == true ? PortfolioList.SelectedItems.OfType<Portfolio>()
				.Select(p => p.AccountID)
				.ToArray() : null;

			var securities = CustomRangeRadio.IsChecked == true && SecurityFilterCheckBox.IsChecked == true ? SecurityList.SelectedItems.OfType<Security>()
				.Select(s => s.SecurityId)
				.ToArray() : null;

			// The chart is hidden and cleared before loading; UpdateChart may leave it hidden if
			// there is too little equity data.
			ResetChart();

			// Only the date parts of the range reach the manager.
			GetStatisticsManager().LoadStatistics(from.Date, to.Date, portfolios, securities);

			UpdateChart();
		}

		public void ProcessOrder(Order order)
		{
			GetStatisticsManager().Process(order);
		}

		/// <summary>
		/// After processing, the chart is redrawn on the UI thread only when no current series has
		/// been drawn.
		/// </summary>
		public void ProcessTrade(MyTrade trade)
		{
			GetStatisticsManager().Process(trade);

			if (_chartIsActual)
				return;

			this.Dispatcher.GuiAsync(UpdateChart);
		}

		public void RefreshStatistics()
		{
			GetStatisticsManager().Statistics.Refresh();
		}

		private void ResetChart()
		{
			// Clearing the flag lets the next processed trade trigger a redraw.
			_chartIsActual = false;

			StatisticsChart.Visibility = Visibility.Hidden;
			StatisticsChart.Series.Clear();
		}

		private void UpdateChart()
		{
			// With fewer than two equity points the chart stays hidden and _chartIsActual stays
			// false.
			if (GetStatisticsManager().Equity.Count < 2)
				return;

			StatisticsChart.Series.Add(new AreaSeries
			{
				DependentValuePath = "Value",
				IndependentValuePath = "Key",
				ItemsSource = GetStatisticsManager().Equity,
				DataPointStyle = (System.Windows.Style)FindResource("AreaSeriesStyle")
			});


			var min = (double)GetStatisticsManager().Equity.Min(k => k.Value);
			var max = (double)GetStatisticsManager().Equity.Max(k => k.Value);

			var axis = StatisticsChart.Axes.OfType<LinearAxis>().First();

			// Pads the range by 15% of each bound's magnitude: min 100 and max 200 become 85 and
			// 230, and min -50 becomes -57.5.
			min -= Math.Abs(min) * 0.15;
			max += Math.Abs(max) * 0.15;

			// When the new minimum is above the axis's current maximum, Maximum is set first, so
			// the axis never holds a minimum above its maximum between the two assignments.
			if (min > axis.Maximum)
			{
				axis.Maximum = max;
				axis.Minimum = min;
			}
			else
			{
				axis.Minimum = min;
				axis.Maximum = max;
			}

			_chartIsActual = true;
			StatisticsChart.Visibility = Visibility.Visible;
		}

		private void OnSelectClick(object sender, RoutedEventArgs e)
		{
			var importTradesWindow = new PositionTradesWindow
			{
				Owner = Application.Current.MainWindow
			};

			// Trades are processed only when the dialog is confirmed; the label is then checked
			// after one second.
			if (importTradesWindow.ShowDialog() != true)
				return;

			foreach (var t in importTradesWindow.Trades)
			{
				GetStatisticsManager().Process(t);
			}

			StartShowLabelTimer(TimeSpan.FromSeconds(1));
		}

		/// <summary>
		/// Builds a window it never shows, only to load open trades and test whether any exist.
		/// </summary>
		private static bool HasOpenTrades()
		{
			var window = new PositionTradesWindow();
			window.LoadOpenTrades();
			return window.Trades.Any();
		}

		private void OnRemoveRecordCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Deletion is offered only when the command parameter is a MyTrade.
			e.CanExecute = e.Parameter is MyTrade;
		}

		private void OnRemoveRecordCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var result = WPFMessageBox.Show(Application.Current.MainWindow,
				"Do you really want to remove this trade",
				"Remove trade",
				MessageBoxButton.YesNo,
				MessageBoxImage.Question);

			if (result != MessageBoxResult.Yes)
				return;

			GetStatisticsManager().Remove((MyTrade)e.Parameter);

			// Reloads in the current mode so the removed trade leaves the chart and lists.
			UpdateStatistics();
		}

		private void OnMenuButtonChecked(object sender, RoutedEventArgs e)
		{
			ImportTradesMenuItem.IsEnabled = HasOpenTrades();
		}

		private void OnAddTradeClick(object sender, RoutedEventArgs e)
		{
			var now = DateTime.Now;

			// Time and both ids come from the same moment, with the ids formatted from resource
			// strings and that time.
			var trade = new MyTrade
			{
				Time = now,
				Id = string.Format(ResourceStrings.LookupString(-1879498717), now),
				OrderId = string.Format(ResourceStrings.LookupString(-1879498739), now)
			};

			var editWindow = new TradeDialog
			{
				Trade = trade,
				Owner = Application.Current.MainWindow
			};

			// The trade reaches the manager only if the edit dialog is confirmed.
			if (editWindow.ShowDialog() == true)
				GetStatisticsManager().Process(trade);
		}

		private void OnImportPositionsClick(object sender, RoutedEventArgs e)
		{
			var positionsWindow = new PositionTradesWindow
			{
				Owner = Application.Current.MainWindow
			};

			positionsWindow.SetButtonsVisible(false);
			positionsWindow.LoadOpenTrades();

			// When the loaded trades validate, they are imported without showing the window;
			// otherwise the user must confirm it.
			if (!positionsWindow.ValidateTrades(false))
			{
				if (positionsWindow.ShowDialog() != true)
					return;
			}

			var trades = positionsWindow.Trades.ToArray();

			// A non-empty import processes each trade, reports the count and schedules a label
			// check; an empty one shows a different message.
			if (CollectionChecks.HasElements(trades))
			{
				foreach (var trade in trades)
				{
					GetStatisticsManager().Process(trade);
				}

				WPFMessageBox.Show(Application.Current.MainWindow,
					string.Format(ResourceStrings.LookupString(-1879497791), trades.Length),
					ResourceStrings.LookupString(-1879489761),
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk);

				StartShowLabelTimer(TimeSpan.FromSeconds(1));
				return;
			}

			WPFMessageBox.Show(Application.Current.MainWindow,
				ResourceStrings.LookupString(-1879497840),
				ResourceStrings.LookupString(-1879489761),
				MessageBoxButton.OK,
				MessageBoxImage.Asterisk);
		}

		private void OnExportClick(object sender, RoutedEventArgs e)
		{
			// Default mode names the file after the current time, while custom mode uses the
			// manager's TimeFrom and TimeTo.
			var fileName = _isAll
				? string.Format(ResourceStrings.LookupString(-1879497976), ResourceStrings.LookupString(-1879455329), DateTime.Now)
				: string.Format(ResourceStrings.LookupString(-1879497925), ResourceStrings.LookupString(-1879455329), GetStatisticsManager().TimeFrom, GetStatisticsManager().TimeTo);

			var dialog = new SaveFileDialog
			{
				FileName = fileName,
				DefaultExt = ResourceStrings.LookupString(-1879498023),
				Filter = ResourceStrings.LookupString(-1879498034)
			};

			if (dialog.ShowDialog() != true)
				return;

			// The XML is produced and written only after a file name is confirmed.
			var text = StatisticsExporter.ExportToXml(GetStatisticsManager());
			File.WriteAllText(dialog.FileName, text);
		}

		private void OnResetClick(object sender, RoutedEventArgs e)
		{
			var result = WPFMessageBox.Show(Application.Current.MainWindow,
				ResourceStrings.LookupString(-1879497769),
				ResourceStrings.LookupString(-1879489761),
				MessageBoxButton.YesNo,
				MessageBoxImage.Question);

			if (result != MessageBoxResult.Yes)
				return;

			// After confirmation, stored statistics are removed and the view is reloaded in the
			// current mode.
			GetStatisticsManager().RemoveStatistics();
			UpdateStatistics();
		}

		private void OnHistoryDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only HistoryMyTrade rows can be commented; anything else is ignored.
			var trade = HistoryListView.SelectedItem as HistoryMyTrade;

			if (trade == null)
				return;

			var commentWindow = new TextInputWindow
			{
				Owner = Application.Current.MainWindow,
				Text = trade.Comment
			};

			if (commentWindow.ShowDialog() != true)
				return;

			trade.Comment = commentWindow.Text;
			// The edited comment is saved through the manager's cache.
			GetStatisticsManager().Cache.Save(trade, false);
		}

		/// <summary>
		/// Runs on the UI thread through GuiAsync from the feed events above.
		/// </summary>
		private void OnNewSecurity()
		{
			SecurityList.ItemsSource = GetStatisticsManager().Cache.GetPositionSecurities();
		}

		private void OnNewPortfolios()
		{
			PortfolioList.ItemsSource = GetStatisticsManager().Cache.GetPortfolios();
		}
	}
}
