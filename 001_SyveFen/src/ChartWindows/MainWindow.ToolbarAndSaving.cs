/*
 * Handles the main window's toolbar buttons and saves the workspace. Each button handler opens a
 * modal SupportWindow of one WindowType, owned by this window. The chart and all-price buttons
 * instead show a modal SlideshowWindow when the account permission is TAS. SaveWorkspace gathers
 * the layout list, the current layout, the layouts panel settings and settings from each tracked
 * window collection into one WorkSpace. It serializes that to JSON and writes it either to
 * SettingsStorage or to a file, and any failure is logged and reported through ShowErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using SyveFen;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.View;

namespace ChartWindows
{
	public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// ShowDialog blocks until the opened window closes, and setting Owner first ties the
		/// dialog to this window.
		/// </summary>
		private void OnChartClick(object sender, RoutedEventArgs e)
		{
			// For TAS accounts the slideshow replaces the chart support window, and the return
			// skips the support window entirely.
			if (AppSession.GetAccountPermission() == AccountPermission.TAS)
			{
				new SlideshowWindow
				{
					Owner = this
				}.ShowDialog();
				return;
			}
			new SupportWindow(SyveFen.ViewModel.Support.WindowType.Chart)
			{
				Owner = this
			}.ShowDialog();
		}

		/// <summary>
		/// WPF's DragMove throws InvalidOperationException when the left mouse button is not down,
		/// and the empty catch drops that so a header click cannot fail.
		/// </summary>
		private void OnHeaderMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DragMove();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same permission branch as OnChartClick, with the AllPrice window type for other
		/// accounts.
		/// </summary>
		private void OnAllPriceClick(object sender, RoutedEventArgs e)
		{
			if (AppSession.GetAccountPermission() == AccountPermission.TAS)
			{
				new SlideshowWindow
				{
					Owner = this
				}.ShowDialog();
				return;
			}
			new SupportWindow(SyveFen.ViewModel.Support.WindowType.AllPrice)
			{
				Owner = this
			}.ShowDialog();
		}

		/// <summary>
		/// This handler and the three below it have no permission check and open their
		/// SupportWindow for every account.
		/// </summary>
		private void OnTapeClick(object sender, RoutedEventArgs e)
		{
			new SupportWindow(SyveFen.ViewModel.Support.WindowType.Tape)
			{
				Owner = this
			}.ShowDialog();
		}

		private void OnSpreadTapeClick(object sender, RoutedEventArgs e)
		{
			new SupportWindow(SyveFen.ViewModel.Support.WindowType.SpreadTape)
			{
				Owner = this
			}.ShowDialog();
		}

		private void OnTickClusterClick(object sender, RoutedEventArgs e)
		{
			new SupportWindow(SyveFen.ViewModel.Support.WindowType.TickCluster)
			{
				Owner = this
			}.ShowDialog();
		}

		private void OnSmartDomClick(object sender, RoutedEventArgs e)
		{
			new SupportWindow(SyveFen.ViewModel.Support.WindowType.SmartDom)
			{
				Owner = this
			}.ShowDialog();
		}

		/// <summary>
		/// Serializes every open, undisposed window and the current layout state into one WorkSpace
		/// JSON, then writes it to settings storage or to a file. Any exception is logged at debug
		/// level and reported to the user through the error message, but never reaches the caller.
		/// </summary>
		public void SaveWorkspace(string path, string name, bool useStorage)
		{
			try
			{
				// Logs the target path, with a message prefix taken from the resource string
				// table.
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879459134) + path, new object[0]);
				WorkSpace workSpace = new WorkSpace();
				// ToList copies Layouts, so the workspace holds its own list rather than the live
				// collection.
				List<string> layouts = Layouts.ToList<string>();
				workSpace.Layouts = layouts;
				workSpace.LayoutName = CurrentLayout;
				// Panel settings are read only once the layouts panel has loaded; otherwise
				// LayoutsSettings is left unset here.
				if (layoutsPanel.GetIsLoaded())
				{
					LayoutsPanelSettings layoutsSettings = layoutsPanel.GetPanelSettings();
					workSpace.LayoutsSettings = layoutsSettings;
				}
				// Each filter delegate is created on the first save and cached in its field, so
				// later saves reuse it.
				if (chartFilter == null)
				{
					chartFilter = new Func<IChartWindow, bool>(IsLayoutValid);
				}
				// Each source collection is narrowed by its predicate and materialized before any
				// window settings are read.
				List<IChartWindow> charts = ConnectionProfiles.Where(chartFilter).ToList<IChartWindow>();
				if (tickChartFilter == null)
				{
					tickChartFilter = new Func<TickClusterWindow, bool>(IsChildValid);
				}
				List<TickClusterWindow> list = SecurityGroups.Where(tickChartFilter).ToList<TickClusterWindow>();
				if (sTapeFilter == null)
				{
					sTapeFilter = new Func<ToolWindow, bool>(IsToolValid);
				}
				List<ToolWindow> sTapes = PanelLayouts.Where(sTapeFilter).ToList<ToolWindow>();
				if (aPriceFilter == null)
				{
					aPriceFilter = new Func<DialogWindow, bool>(IsDialogValid);
				}
				List<DialogWindow> aPrices = AllPriceWindows.Where(aPriceFilter).ToList<DialogWindow>();
				if (ltapeFilter == null)
				{
					ltapeFilter = new Func<AccountItem, bool>(IsDockAlive);
				}
				List<AccountItem> ltapes = AccountItems.Where(ltapeFilter).ToList<AccountItem>();
				// Windows from ConnectorItems are kept only while they are not disposed.
				List<ActiveWindow> TradingDOMs = (from rx in ConnectorItems
												  where !rx.IsDisposed
												  select rx).ToList<ActiveWindow>();
				foreach (IChartWindow chart in charts)
				{
					workSpace.charts.Add(chart.GetSettings());
				}
				foreach (TickClusterWindow tickChart in list)
				{
					workSpace.tickCharts.Add(tickChart.GetSettings());
				}
				foreach (ToolWindow item in sTapes)
				{
					workSpace.sTapes.Add(item.GetWindowSettings());
				}
				foreach (DialogWindow item2 in aPrices)
				{
					workSpace.aPrices.Add(item2.SaveSettings());
				}
				IEnumerable<ActiveWindow> enumerable = (from dom in TradingDOMs
														where !dom.IsDisposed
														select dom).ToList<ActiveWindow>();
				foreach (ActiveWindow tradingDom in enumerable)
				{
					workSpace.TradingDOMs.Add(tradingDom.CreateSettings());
				}
				IEnumerable<AccountItem> enumerable2 = from fy in ltapes
													   where !fy.IsDisposed
													   select fy;
				foreach (AccountItem ltape in enumerable2)
				{
					workSpace.ltapes.Add(ltape.CaptureWindowSettings());
				}
				foreach (NewsWindow newsWindow in Rows)
				{
					workSpace.NewsWindows.Add(newsWindow.CreateSettings());
				}
				foreach (StyledWindow styledWindow in from window in OpenWindows
													  where !window.IsDisposed
													  select window)
				{
					workSpace.WindowSettings.Add(styledWindow.Save());
				}
				// Alert window settings are stored only while the alert window is visible, and
				// ShowAlert is set to true alongside them.
				if (AppSession.Alerts.IsVisible)
				{
					workSpace.ShowAlert = true;
					workSpace.AlertWindow = AppSession.Alerts.GetWindowSettings();
				}
				// A null, empty or whitespace-only result counts as a failed save: the error is
				// shown and nothing is written.
				string text = JSONHelper.Serialize<WorkSpace>(workSpace);
				if (string.IsNullOrWhiteSpace(text))
				{
					base.Dispatcher.GuiAsync(new Action(ShowErrorMessage));
					return;
				}
				// useStorage picks the destination. With it, path and name go to SettingsStorage;
				// without it, path is a file path and name is not used.
				if (useStorage)
				{
					SettingsStorage.Save(path, name, text);
				}
				else
				{
					// File.WriteAllText creates the file or overwrites an existing one at path.
					File.WriteAllText(path, text);
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is logged. The error display is handed to the
				// dispatcher through GuiAsync, and the exception is not rethrown.
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
				base.Dispatcher.GuiAsync(new Action(ShowErrorMessage));
			}
		}
	}
}
